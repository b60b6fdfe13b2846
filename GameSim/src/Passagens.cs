using System;
using System.Numerics;

namespace GameSim;

/// <summary>
/// Uma passagem aberta no casco do naufragio: leva o jogador de volta ao navio.
/// So abre quando nenhum jogador vivo esta perto do navio, e fecha sozinha com o tempo.
/// </summary>
public sealed class PassagemDoNaufragio
{
    /// <summary>
    /// Abre always sets Y to 0.6.
    /// </summary>
    public Vector3 Pos;             // chao da brecha
    public int CriadaNoTick;
    public int MorreNoTick;

    /// <summary>Raio no plano em que a brecha pega o jogador.</summary>
    public const float Alcance = 4.5f;
    /// <summary>
    /// Lifetime in world ticks, counted from CriadaNoTick.
    /// </summary>
    public const int Duracao = 18000;

    /// <summary>Distancia do navio (m) a partir da qual a brecha abre.</summary>
    public const float LongeDemaisPraNadar = 120f;

    /// <summary>Perto no plano e a menos de 9 m de altura.</summary>
    public bool PertoDe(Vector3 p)
    {
        float dx = p.X - Pos.X, dz = p.Z - Pos.Z;
        // Horizontal reach is inclusive at 4.5 m; the height gap must be strictly under 9 m.
        return dx * dx + dz * dz <= Alcance * Alcance && MathF.Abs(p.Y - Pos.Y) < 9f;
    }
}

public static class Passagens
{
    /// <summary>
    /// Abre a brecha so se nenhum jogador vivo estiver a menos de 120 m do navio.
    /// </summary>
    public static bool AbreSePreciso(SimWorld w, Vector3 onde)
    {
        var navio = w.Ship;
        // Starting at MaxValue means that with no ship, or no living players, the check below
        // passes and the breach opens.
        float m = float.MaxValue;
        // Jogador morto nao conta como perto do navio.
        if (navio != null) foreach (var (_, pl) in w.Players) if (!pl.Morto)
            {
                float nx = pl.Position.X - navio.Position.X, nz = pl.Position.Z - navio.Position.Z;
                // Horizontal distance from each living player to the ship.
                m = MathF.Min(m, MathF.Sqrt(nx * nx + nz * nz));
            }

        // Any living player closer than 120 m blocks it; exactly 120 m still opens.
        if (m < PassagemDoNaufragio.LongeDemaisPraNadar) return false;

        Abre(w, onde);
        return true;
    }

    public static void Abre(SimWorld w, Vector3 onde)
    {
        // Replaces any breach already open, which restarts the timer; there is only ever one.
        w.Passagem = new PassagemDoNaufragio
        {
            Pos = new Vector3(onde.X, 0.6f, onde.Z),
            CriadaNoTick = w.Tick,
            MorreNoTick = w.Tick + PassagemDoNaufragio.Duracao,
        };
        w.Toca(IdSom.PonteAparece, w.Passagem.Pos);
    }

    /// <summary>
    /// True se o jogador estava na brecha: leva-o pro convés do navio.
    /// </summary>
    public static bool Atravessa(SimWorld w, PlayerState p)
    {
        var pa = w.Passagem;
        // Passing does not close the breach, so it stays usable until it expires.
        if (pa == null || p.Morto) return false;
        if (!pa.PertoDe(p.Position)) return false;

        // Navio na agua: em cima do convés. Sem navio: o ultimo porto; sem porto: o nascimento.
        Vector3 saida;
        var sh = w.Ship;
        if (sh != null) saida = new Vector3(sh.Position.X, sh.Position.Y + sh.Spec.DeckY + 0.6f, sh.Position.Z);
        else if (p.TemUltimoPorto) saida = new Vector3(p.UltimoPorto.X, 1.6f, p.UltimoPorto.Z);
        else saida = p.SpawnPosition;

        // Clearing velocity and the swim and submersion state keeps the teleported player from
        // carrying water state onto the deck. Airborne lets movement settle the landing.
        p.Position = saida;
        p.Velocity = System.Numerics.Vector3.Zero;
        p.Swimming = false;
        p.Submerged = false;
        p.SubmergedTicks = 0;
        p.State = MovementState.Airborne;
        w.Toca(IdSom.Respawn, saida);
        return true;
    }

    /// <summary>Fecha a porta quando o tempo esgota.</summary>
    public static void Tick(SimWorld w)
    {
        var pa = w.Passagem;
        if (pa == null) return;
        // Closes on the first tick at or past MorreNoTick, that is Duracao ticks after opening.
        if (w.Tick >= pa.MorreNoTick) w.Passagem = null;
    }
}
