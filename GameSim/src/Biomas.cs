using System.Numerics;

namespace GameSim;

/// <summary>
/// Biome names and the parameters that modulate placement and color.
///
/// Deliberately a free function of `seed` rather than a per-chunk struct - the same
/// seed always shows the same biome regardless of who asks or when.
/// </summary>
public static class Biomas
{
    /// <summary>
    /// Any biome not listed, Mata included, reads MATA.
    /// </summary>
    public static string Nome(Bioma b) => b switch
    {
        Bioma.Bosque => "BOSQUE",
        Bioma.Serra => "SERRA",
        Bioma.Campo => "CAMPO",
        Bioma.Gelo => "GELO",
        Bioma.Deserto => "DESERTO",
        Bioma.Montanha => "MONTANHA",
        _ => "MATA",
    };

    public static float LatitudeDoExtremo => SimConfig.BiomaLatitudeDoExtremo;

    public static float ForcaDoExtremo => SimConfig.BiomaForcaDoExtremo;

    /// <summary>
    /// Temperado only ever yields Mata, Bosque, Serra or Campo, so extreme biomes come only from
    /// Continentes.Clima.
    /// </summary>
    public static bool EhExtremo(Bioma b) =>
        b is Bioma.Montanha or Bioma.Gelo or Bioma.Deserto;

    /// <summary>Os biomas que trocam o chão.</summary>
    public static bool TrocaOChao(Bioma b) =>
        b is Bioma.Deserto or Bioma.Gelo;

    /// <summary>
    /// O raio mínimo, em blocos, para o mundo escolher o clima de um setor -
    /// ver <see cref="Escolher(int, int, float, float)"/>.
    /// </summary>
    public static float PorteMinimo => SimConfig.BiomaPorteMinimoEmBlocos;

    /// <summary>
    /// Which biome a chunk with this seed belongs to.
    /// </summary>
    public static Bioma Escolher(int seed, float alturaMax)
        => Temperado(seed, alturaMax);

    /// <param name="alturaMax">the chunk's own tallest block.</param>
    public static Bioma Escolher(int sementeDoMundo, int seed, float alturaMax,
        float raioEmBlocos)
    {
        // Sectors below PorteMinimo, or a world seed of 0, skip the continent climate.
        if (raioEmBlocos < PorteMinimo || sementeDoMundo == 0)
            return Temperado(seed, alturaMax);

        // When Clima gives no biome, the tempered choice is used.
        if (Continentes.Clima(sementeDoMundo, seed) is { } clima)
            return clima;

        return Temperado(seed, alturaMax);
    }

    /// <summary>
    /// O clima tirado só da semente do setor e da sua altura.
    /// </summary>
    static Bioma Temperado(int seed, float alturaMax)
    {
        // An independent stream mixed from the chunk's seed.
        var r = new Rng(seed * 7919 + 13);

        // The shares are Mata 40 %, Bosque 26 %, Serra 20 % and Campo 14 %. The order of draws
        // fixes every seed's biome, so reordering them changes existing worlds.
        Bioma baseBioma = r.Float() switch
        {
            < 0.40f => Bioma.Mata,
            < 0.66f => Bioma.Bosque,
            < 0.86f => Bioma.Serra,
            _ => Bioma.Campo,
        };

        // A little tempering by height: high ground tends to serra, low ground
        // to campo.
        float toque = r.Float();
        // The second draw is taken even when neither height rule applies. Above 30 it turns 35 %
        // to Serra, and below 14 it turns 45 % to Campo.
        if (alturaMax > 30f && toque < 0.35f) return Bioma.Serra;
        if (alturaMax < 14f && toque < 0.45f) return Bioma.Campo;
        return baseBioma;
    }

    /// <summary>
    /// Density for tree placement, as a multiplier of the per-chunk base rate.
    /// </summary>
    public static float DensidadeArvore(Bioma b) => b switch
    {
        Bioma.Mata => 1.6f,
        Bioma.Bosque => 1.1f,
        Bioma.Serra => 0.9f,
        Bioma.Gelo => 0.3f,
        Bioma.Deserto => 0.05f,
        Bioma.Montanha => 0.7f,
        _ => 0.18f,
    };

    public static float DensidadePlanta(Bioma b) => b switch
    {
        Bioma.Campo => 9f,
        Bioma.Bosque => 5f,
        Bioma.Gelo => 1.2f,
        Bioma.Deserto => 3.4f,
        Bioma.Montanha => 5.5f,
        _ => 4f,
    };

    public static TipoArvore Arvore(Bioma b, ref Rng r)
    {
        // Each call takes exactly one draw from the caller's stream.
        float x = r.Float();
        return b switch
        {
            Bioma.Gelo => x < 0.9f ? TipoArvore.Pinheiro : TipoArvore.Copada,
            Bioma.Deserto => x < 0.88f ? TipoArvore.Betula : TipoArvore.Pinheiro,
            Bioma.Montanha => x < 0.88f ? TipoArvore.Pinheiro : TipoArvore.Copada,
            Bioma.Mata => x < 0.75f ? TipoArvore.Betula : x < 0.92f ? TipoArvore.Copada : TipoArvore.Pinheiro,
            Bioma.Bosque => x < 0.7f ? TipoArvore.Copada : x < 0.93f ? TipoArvore.Betula : TipoArvore.Pinheiro,
            Bioma.Serra => x < 0.8f ? TipoArvore.Pinheiro : x < 0.93f ? TipoArvore.Copada : TipoArvore.Betula,
            _ => x < 0.55f ? TipoArvore.Betula : x < 0.85f ? TipoArvore.Copada : TipoArvore.Pinheiro,
        };
    }

    public static TipoPlanta Planta(Bioma b, ref Rng r)
    {
        float x = r.Float();
        return b switch
        {
            Bioma.Gelo => x < 0.62f ? TipoPlanta.Samambaia : x < 0.9f ? TipoPlanta.Arbusto : TipoPlanta.Moita,
            Bioma.Deserto => x < 0.46f ? TipoPlanta.Moita : x < 0.78f ? TipoPlanta.Arbusto : TipoPlanta.Samambaia,
            Bioma.Montanha => x < 0.70f ? TipoPlanta.Samambaia : x < 0.88f ? TipoPlanta.Moita : TipoPlanta.Arbusto,
            Bioma.Campo => x < 0.45f ? TipoPlanta.Moita : x < 0.85f ? TipoPlanta.Flor : TipoPlanta.Arbusto,
            Bioma.Serra => x < 0.55f ? TipoPlanta.Moita : x < 0.80f ? TipoPlanta.Arbusto : TipoPlanta.Samambaia,
            _ => x < 0.42f ? TipoPlanta.Arbusto : x < 0.76f ? TipoPlanta.Moita : x < 0.92f ? TipoPlanta.Flor : TipoPlanta.Samambaia,
        };
    }
}
