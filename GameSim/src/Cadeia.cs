using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

// As Cadeias de Covis: cada covil-pai gera uma cadeia de ilhas consecutivas. O índice 0 é o pai;
// cada continuação soma 5 níveis (até 30).
public static class Cadeia
{
    public const float Distancia = 2200f;        // entre ilhas consecutivas
    public const int MaxIndice = 256;
    // 0..1 estável pela semente.
    static float H01(int x) { var h = ((x * -1640531535) ^ ((x * -1640531535) >>> 13)) * 1540483477; return (uint)((h ^ (h >>> 15)) & 0xFFFFFF) / 16777216f; }

    // Sementeia a ilha de índice i — i==0 é a semente-pai; os outros se derivam dela.
    public static int SementeDe(int semente0, int indice) => indice > 0 ? (semente0 ^ (indice * -1640531535) ^ 20922) : semente0;
    // O centro da ilha de índice i — parte do covil-pai e caminha Distancia por passo.
    public static Vector3 CentroDe(Vector3 centro0, int semente0, int indice)
    {
        var c = centro0;
        float a0 = H01(semente0) * MathF.PI * 2f;
        for (int k = 1; k <= indice; k++)
        {
            // cada passo desvia um pouco do rumo base.
            float a = a0 + (H01(unchecked(semente0 ^ (k * 7919))) - 0.5f) * 1.3f;
            c += new Vector3(MathF.Sin(a), 0, MathF.Cos(a)) * Distancia;
        }
        // Y is dropped, so every chain centre lies at height 0.
        return new Vector3(c.X, 0, c.Z);
    }
    /// <summary>
    /// Index 3 gives 15. Index 6 and above stay capped at 30.
    /// </summary>
    public static int NivelExtraDe(int indice) => Math.Clamp(indice * 5, 0, 30);
    // O índice da ilha na cadeia da semente-pai (0 pra pai) — ou -1.
    public static int IndiceDe(int semente0, int semente)
    {
        if (semente == semente0) return 0;
        // Linear search. Seeds beyond index 256 are not recognised and return -1.
        for (int i = 1; i <= MaxIndice; i++) if (SementeDe(semente0, i) == semente) return i;
        return -1;
    }
    // Carimba a Cadeia: a ilha com mais consecutivos vira o pai,
    // as outras recebem o índice e o nível extra.
    public static void Carimba(IReadOnlyList<Island> ilhas)
    {
        if (ilhas.Count == 0) return;
        Island pai = null; int melhorLetras = -1;
        foreach (var i in ilhas)
        {
            int letras = 0;
            // Counts how many other islands derive from this one's seed. This costs up to n²·256
            // seed computations.
            foreach (var outra in ilhas) if (!ReferenceEquals(outra, i) && IndiceDe(i.Seed, outra.Seed) > 0) letras++;
            // Strict > keeps the first island on a tie.
            if (letras > melhorLetras) { melhorLetras = letras; pai = i; }
        }
        if (pai == null) return;
        foreach (var i in ilhas)
        {
            int ind = IndiceDe(pai.Seed, i.Seed);
            // Islands outside the chosen chain keep their previous Cadeia and NivelExtra.
            if (ind >= 0) { i.Cadeia = ind; i.NivelExtra = NivelExtraDe(ind); }
        }
    }
}
