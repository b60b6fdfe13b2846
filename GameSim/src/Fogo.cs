using System.Numerics;

namespace GameSim;

/// <summary>Uma brasinha no tabuado do navio, guardada na coordenada do próprio casco.</summary>
public sealed class FogoDeBordo
{
    public Vector3 Local;
    public float Idade;
}

/// <summary>
/// O fogo a bordo. Cada brasinha queima quem pisa perto dela, espalha outra de tempos em tempos
/// (até o teto) e, se ninguém apaga, rói o tabuado e fura o casco. O balde apaga a mais próxima.
/// </summary>
public static class Fogos
{
    public const float Raio = 1.5f;
    public const float DanoPorSegundo = 0.11f;
    public const float EspalhaCada = 9f;
    public const int Teto = 6;
    public const float ComeOTabuadoEm = 15f;
    public const float AlcanceDoBalde = 2.4f;

    private const float Dt = 1f / 60f;

    public static Vector3 NoMundo(ShipState sh, FogoDeBordo f) => sh.Position + Vector3.Transform(f.Local, sh.Rot);

    /// <summary>Acende uma brasinha na coordenada do mundo; falso se caiu fora do convés, perto de outra ou se já há fogo demais.</summary>
    public static bool Ateia(ShipState sh, Vector3 mundo)
    {
        if (sh.Fogos.Count >= Teto) return false;
        // The transpose undoes sh.Rot as long as it holds only a rotation, which turns the world
        // point into hull coordinates.
        Vector3 local = Vector3.Transform(mundo - sh.Position, Matrix4x4.Transpose(sh.Rot));
        // Keeps embers at least 0.5 in from bow and stern.
        if (MathF.Abs(local.Z) > sh.HalfLen - 0.5f) return false;
        // Keeps a 0.6 margin from the side, and no ember lands where the deck is 0.3 wide or less.
        float meia = ShipHull.Meia(sh.Spec, local.Z) - 0.6f;
        if (meia <= 0.3f) return false;
        local.X = Math.Clamp(local.X, -meia, meia);
        // Height always snaps to the deck floor, so the Y of the world point is ignored.
        local.Y = ShipHull.Piso(sh.Spec, local.Z);
        foreach (FogoDeBordo f in sh.Fogos)
            if (Vector3.DistanceSquared(f.Local, local) < 2.2f * 2.2f) return false;
        sh.Fogos.Add(new FogoDeBordo { Local = local });
        return true;
    }

    /// <summary>Apaga a brasinha mais perto onde se apontou; falso se não tinha nenhuma ali ao lado.</summary>
    public static bool Apaga(ShipState sh, Vector3 mundo)
    {
        int achado = -1;
        // Starting at the reach squared means only embers within 2.4 of the point can be picked.
        float melhor = AlcanceDoBalde * AlcanceDoBalde;
        for (int i = 0; i < sh.Fogos.Count; i++)
        {
            float d = Vector3.DistanceSquared(NoMundo(sh, sh.Fogos[i]), mundo);
            if (d < melhor) { melhor = d; achado = i; }
        }
        if (achado < 0) return false;
        sh.Fogos.RemoveAt(achado);
        return true;
    }

    /// <summary>
    /// Um passo do fogo: queima a cada meio segundo quem está em cima de uma brasinha, espalha a
    /// mais velha de tempos em tempos e, com o fogo acumulado, fura o casco sob a mais velha.
    /// </summary>
    public static void Tick(SimWorld w, ShipState sh)
    {
        // With no embers, both timers reset, so a fresh fire starts from zero.
        if (sh.Fogos.Count == 0) { sh.Brasa = 0f; sh.Espalha = 0f; return; }
        foreach (FogoDeBordo f in sh.Fogos) f.Idade += Dt;
        foreach ((int _, PlayerState p) in w.Players)
        {
            if (p.Morto) continue;
            bool perto = false;
            foreach (FogoDeBordo f in sh.Fogos)
            {
                Vector3 m = NoMundo(sh, f);
                float dx = m.X - p.Position.X, dz = m.Z - p.Position.Z;
                // A player is near when within 1.5 on the XZ plane and 2.2 vertically.
                if (MathF.Abs(m.Y - p.Position.Y) <= 2.2f && dx * dx + dz * dz <= Raio * Raio) { perto = true; break; }
            }
            // Stepping away resets the half-second count.
            if (!perto) { p.Chamusca = 0f; continue; }
            p.Chamusca += Dt;
            if (p.Chamusca >= 0.5f)
            {
                // Subtracting keeps the leftover time, and each hit is 5.5% of max health (0.11 ×
                // 0.5), e.g. 11 for a max of 200.
                p.Chamusca -= 0.5f;
                Combate.MachucaJogador(w, p, Ficha.VidaMax(in p.Atrib) * DanoPorSegundo * 0.5f, false, Vector3.Zero);
            }
        }
        sh.Espalha += Dt;
        // At the cap, Espalha keeps growing, so the spread fires on the first tick after an ember
        // goes out.
        if (sh.Espalha >= EspalhaCada && sh.Fogos.Count < Teto)
        {
            sh.Espalha = 0f;
            FogoDeBordo mais = sh.Fogos[0];
            foreach (FogoDeBordo f in sh.Fogos) if (f.Idade > mais.Idade) mais = f;
            // The step points outward on X, and its Z sign flips with each whole second of the
            // oldest ember's age. If Ateia refuses, this spread is lost because the timer is
            // already reset.
            Vector3 passo = new(mais.Local.X >= 0f ? 2.6f : -2.6f, 0f, mais.Idade % 2f < 1f ? 2.6f : -2.6f);
            Ateia(sh, sh.Position + Vector3.Transform(mais.Local + passo, sh.Rot));
        }
        // Burn builds once per ember: one ember holes the hull every 15 s, six every 2.5 s.
        sh.Brasa += Dt * sh.Fogos.Count;
        if (sh.Brasa >= ComeOTabuadoEm)
        {
            sh.Brasa = 0f;
            FogoDeBordo mais = sh.Fogos[0];
            foreach (FogoDeBordo f in sh.Fogos) if (f.Idade > mais.Idade) mais = f;
            // The hole is made at the hull bottom under the oldest ember.
            Vector3 mundo = sh.Position + Vector3.Transform(new Vector3(mais.Local.X, ShipHull.Fundo(sh.Spec, mais.Local.Z), mais.Local.Z), sh.Rot);
            Casco.Fura(sh, mundo);
        }
    }
}
