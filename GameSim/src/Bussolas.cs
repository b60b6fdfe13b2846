using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace GameSim;

public static class Bussolas
{
    public const int SubAchado = 1;
    public static bool TemOAchado(PlayerState p) => p.Mochila.Conta(TipoItem.Bussola, 1) > 0;
}

// A Bússola: a ilha atual, a base e o ponteiro.
public static class Bussola
{
    public static bool Tem(PlayerState p) => true;
    public static Island IlhaAtual(SimWorld w, PlayerState p)
    {
        // a ilha mais perto da posição.
        Island melhor = null; float melhorD = float.MaxValue;
        foreach (var isl in w.Islands)
        {
            float dx = isl.Center.X - p.Position.X, dz = isl.Center.Z - p.Position.Z;
            float d = dx * dx + dz * dz;
            if (d < melhorD) { melhorD = d; melhor = isl; }
        }
        return melhor;
    }
    // A BASE — a primeira ilha de índice 0 na cadeia.
    public static Island Base(SimWorld w)
    {
        // Returns the first island of index 0 in list order, or null if none has it.
        foreach (var i in w.Islands) if (i.Cadeia == 0) return i;
        return null;
    }
    // APONTA — o ponteiro da Bússola: a SECRETA (filtrada pelas já vistas) → a ILHA mais perto.
    // Devolve o alvo do ponteiro (ou falso se não há nada por achar).
    public static bool Aponta(SimWorld w, PlayerState p, int sementeDoMundo,
                              System.Collections.Generic.IReadOnlyCollection<int> jaVistas,
                              out Vector3 alvo, out float dist, out bool pronta)
    {
        alvo = default; dist = 0f; pronta = false;
        // Com o Achado, aponta a secreta mais perto.
        if (Bussolas.TemOAchado(p))
        if (Secretas.Aponta(sementeDoMundo, p, jaVistas, out var trilha))
        {
            alvo = trilha.Centro;
            float dxs = alvo.X - p.Position.X, dzs = alvo.Z - p.Position.Z;
            dist = MathF.Sqrt(dxs * dxs + dzs * dzs);
            // A secret target always marks the compass ready.
            pronta = true;
            return true;
        }
        var perto = new List<FichaDeIlha>();
        // Rings widen only while empty. The first ring with any candidate decides, and its nearest
        // unseen island wins.
        foreach (float r in new[] { 2500f, 6000f, 14000f, 30000f })
        {
            Arquipelago.EmVolta(sementeDoMundo, p.Position, r, perto, false);
            FichaDeIlha? alvoF = null;
            float melhor = float.MaxValue;
            foreach (var f in perto)
            {
                if (jaVistas.Contains(f.Semente)) continue;
                // These two roles are never pointed at.
                if (f.Papel is PapelDaIlha.Recife or PapelDaIlha.Ilhota) continue;
                float dx = f.Centro.X - p.Position.X, dz = f.Centro.Z - p.Position.Z;
                float d2 = dx * dx + dz * dz;
                float raio = f.RaioM + 60f; // você já está onde ela mora
                // Islands whose radius + 60 m already contains the player are skipped.
                if (d2 < raio * raio) continue;
                if (d2 < melhor) { melhor = d2; alvoF = f; }
            }
            if (alvoF.HasValue)
            {
                var f = alvoF.Value;
                alvo = f.Centro;
                dist = MathF.Sqrt(melhor);
                // estas ilhas deixam a bússola pronta
                pronta = f.Papel is PapelDaIlha.Covil or PapelDaIlha.Secreta or PapelDaIlha.Fortaleza;
                return true;
            }
        }
        return false; // sem destino à vista (sem secreta virgem e sem ilha perto)
    }
}
