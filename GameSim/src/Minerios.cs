using System.Numerics;

namespace GameSim;

/// <summary>Placa da torre: ativa uma ponte por um tempo limitado.</summary>
public sealed class PlacaDaTorre
{
    public int Ix, Iy, Iz;
    public readonly List<(int, int, int)> Ponte = new();
    public int AtivaAte = -1;
    /// <summary>
    /// AtivaAte -1 means the bridge has not been activated.
    /// </summary>
    public const int DuracaoTicks = 15 * OceanClock.TickRate;
}

/// <summary>
/// Minérios de parede: cada veio vira o recurso do seu material.
/// </summary>
public static class Minerios
{
    /// <summary>
    /// Ores in the local vein weigh three times as much in the cave draw.
    /// </summary>
    private const float Afinidade = 3f;
    /// <summary>
    /// Depth effects saturate at 40; deeper rooms weigh the same as 40.
    /// </summary>
    private const float FunduraCheia = 40f;

    /// <summary>Nome no toast ao pegar.</summary>
    public static string Nome(Minerio m) => m switch
    {
        Minerio.Cobre     => "COBRE",
        Minerio.Ferro     => "FERRO",
        Minerio.Prata     => "PRATA",
        Minerio.Ouro      => "OURO",
        Minerio.Mitral    => "MITRAL",
        Minerio.Adamante  => "ADAMANTE",
        Minerio.FerroFrio => "FERRO FRIO",
        _ => "PEDRA",
    };

    /// <summary>Os raros (do mitral pra cima) brilham de longe.</summary>
    public static bool Brilha(Minerio m) => m >= Minerio.Mitral;

    /// <summary>Fração de material rico do bioma, por minério.</summary>
    public static float Riqueza(Minerio m) =>
        m is Minerio.Cobre or Minerio.Ferro ? 0.3f
            : m is Minerio.Prata or Minerio.Ouro ? 0.2f
            : 0.14f;

    public static List<Minerio> Zona(int seed, float alturaMax) => Zona(seed, alturaMax, false);

    public static List<Minerio> Zona(int seed, float alturaMax, bool rica)
    {
        // Draws happen conditionally and in order, so reordering them changes every zone for a
        // given seed.
        var r = new Rng(seed ^ 0x2E0A);
        // The first entry is always Cobre or Ferro, and SortearSuperficie depends on that.
        var zona = new List<Minerio> { r.Float() < 0.55f ? Minerio.Cobre : Minerio.Ferro };
        float p = r.Float();
        // Zones taller than 25 get silver or gold 75% of the time, otherwise 35%.
        if (alturaMax > 25f ? p < 0.75f : p < 0.35f)
            zona.Add(r.Float() < 0.6f ? Minerio.Prata : Minerio.Ouro);
        // Rich zones draw q in [0, 0.2), so they always get a rare metal: Mitral 40%, FerroFrio
        // 35%, Adamante 25%. A normal zone gets 8%, 7% and 5%, and none 80% of the time.
        float q = rica ? r.Float() * 0.2f : r.Float();
        if (q < 0.08f) zona.Add(Minerio.Mitral);
        else if (q < 0.15f) zona.Add(Minerio.FerroFrio);
        else if (q < 0.2f) zona.Add(Minerio.Adamante);
        // A rich zone always ends with silver or gold.
        if (rica && !zona.Contains(Minerio.Prata) && !zona.Contains(Minerio.Ouro))
            zona.Add(r.Float() < 0.6f ? Minerio.Prata : Minerio.Ouro);
        return zona;
    }

    /// <summary>
    /// Surface ore appears 7% of the time and is always the zone's first entry.
    /// </summary>
    public static Minerio SortearSuperficie(IReadOnlyList<Minerio> zona, ref Rng r)
        => r.Float() < 0.07f ? zona[0] : Minerio.Nenhum;

    /// <summary>Pesos do sorteio de minério na caverna.</summary>
    private static readonly (Minerio m, float peso)[] PesoNaCaverna =
    {
        (Minerio.Nenhum, 26f),
        (Minerio.Cobre, 26f),
        (Minerio.Ferro, 22f),
        (Minerio.Prata, 10f),
        (Minerio.Ouro, 7f),
        (Minerio.FerroFrio, 4.5f),
        (Minerio.Adamante, 3f),
        (Minerio.Mitral, 1.5f),
    };

    /// <param name="afinidade">Os minérios do veio do lugar: pesam mais no sorteio.</param>
    /// <param name="funduraM">Fundura da sala sorteada: quanto mais fundo, mais pesam os metais raros e menos cobre e ferro.</param>
    public static Minerio SortearCaverna(IReadOnlyList<Minerio> afinidade, float funduraM, ref Rng r)
    {
        // For example, depth 20 gives t = 0.5.
        float t = Math.Clamp(funduraM / FunduraCheia, 0f, 1f);
        Span<float> w = stackalloc float[PesoNaCaverna.Length];
        float tot = 0f;
        for (int i = 0; i < PesoNaCaverna.Length; i++)
        {
            var (m, peso) = PesoNaCaverna[i];
            float novoPeso = peso;
            switch (m)                                    // subida só do que VALE; demais inalterados
            {
                // At t = 1, Mitral becomes 1.5 × 3.5 = 5.25 and Cobre becomes 26 × 0.65 = 16.9.
                // Nenhum stays at 26.
                case Minerio.Mitral: case Minerio.Adamante: case Minerio.FerroFrio: novoPeso *= 1f + 2.5f * t; break;
                case Minerio.Prata: case Minerio.Ouro:   novoPeso *= 1f + 1.2f * t; break;
                case Minerio.Cobre: case Minerio.Ferro: novoPeso *= 1f - 0.35f * t; break;
            }
            peso = novoPeso;
            // The break applies affinity only once, even if an ore is listed twice.
            for (int a = 0; a < afinidade.Count; a++)
                if (afinidade[a] == m) { peso *= Afinidade; break; }
            w[i] = peso;
            tot += peso;
        }
        // Walks the cumulative weights; x lies in [0, tot).
        var x = r.Float() * tot;
        for (int i = 0; i < PesoNaCaverna.Length; i++)
        {
            x -= w[i];
            if (x <= 0f) return PesoNaCaverna[i].m;
        }
        return Minerio.Nenhum;   // nunca alcança, por segurança
    }

    /// <summary>
    /// Unknown ores become plain stone.
    /// </summary>
    public static BlocoVeg Veio(Minerio m) => m switch
    {
        Minerio.Cobre     => BlocoVeg.VeioCobre,
        Minerio.Ferro     => BlocoVeg.VeioFerro,
        Minerio.Prata     => BlocoVeg.VeioPrata,
        Minerio.Ouro      => BlocoVeg.VeioOuro,
        Minerio.Mitral    => BlocoVeg.VeioMitral,
        Minerio.Adamante  => BlocoVeg.VeioAdamante,
        Minerio.FerroFrio => BlocoVeg.VeioFerroFrio,
        _ => BlocoVeg.Pedra,
    };
}
