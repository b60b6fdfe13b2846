/*
 * Seeded 2-D gradient noise. The seed shuffles a 256-entry permutation through Rng, so the same
 * seed gives the same field on the server and on every client. Noise is the single lattice layer,
 * Fbm sums octaves normalised back to [-1, 1], and Ridged folds each octave into ridges that reach
 * 1 where the noise crosses zero.
 */
namespace GameSim;

/// <summary>Ruído de gradiente 2-D com semente: função pura da semente e do ponto.</summary>
public sealed class Perlin
{
    /// <summary>O ganho e a lacunaridade das oitavas do Ridged.</summary>
    const float GanhoDaCrista = 0.5f, LacunaDaCrista = 2f;

    /// <summary>
    /// Com gradientes unitários o ruído 2-D vai até ±√2/2; este fator o leva a ±1.
    /// </summary>
    const float Escala = 1.4142135f;

    /// <summary>Oito gradientes unitários: os quatro eixos e as quatro diagonais.</summary>
    static readonly float[] GradX = { 1f, -1f, 0f, 0f, 0.70710678f, -0.70710678f, 0.70710678f, -0.70710678f };
    static readonly float[] GradZ = { 0f, 0f, 1f, -1f, 0.70710678f, 0.70710678f, -0.70710678f, -0.70710678f };

    /// <summary>A permutação embaralhada pela semente, repetida para não dar a volta no índice.</summary>
    readonly int[] _p = new int[512];

    public Perlin(int seed)
    {
        var r = new Rng(seed);
        for (int i = 0; i < 256; i++) _p[i] = i;
        // Fisher–Yates: every draw comes from the seed's own stream, so the order is fixed.
        for (int i = 255; i > 0; i--)
        {
            int j = r.Int(0, i + 1);
            (_p[i], _p[j]) = (_p[j], _p[i]);
        }
        for (int i = 0; i < 256; i++) _p[256 + i] = _p[i];
    }

    /// <summary>Uma camada de ruído no ponto, com média zero e em [-1, 1]; zero nos nós da grade.</summary>
    public float Noise(float x, float z)
    {
        float fx = MathF.Floor(x), fz = MathF.Floor(z);
        int xi = (int)fx & 255, zi = (int)fz & 255;
        float dx = x - fx, dz = z - fz;
        float u = Suaviza(dx), v = Suaviza(dz);
        int a = _p[xi] + zi, b = _p[xi + 1] + zi;
        float n00 = Grad(_p[a], dx, dz);
        float n10 = Grad(_p[b], dx - 1f, dz);
        float n01 = Grad(_p[a + 1], dx, dz - 1f);
        float n11 = Grad(_p[b + 1], dx - 1f, dz - 1f);
        float n0 = n00 + (n10 - n00) * u;
        float n1 = n01 + (n11 - n01) * u;
        return (n0 + (n1 - n0) * v) * Escala;
    }

    /// <summary>
    /// Soma de oitavas: cada uma multiplica a frequência por <paramref name="lacunarity"/> e o peso
    /// por <paramref name="persistence"/>; dividida pela soma dos pesos, fica em [-1, 1].
    /// </summary>
    public float Fbm(float x, float z, int octaves, float persistence, float lacunarity)
    {
        float soma = 0f, pesos = 0f, peso = 1f, freq = 1f;
        for (int o = 0; o < octaves; o++)
        {
            soma += Noise(x * freq, z * freq) * peso;
            pesos += peso;
            peso *= persistence;
            freq *= lacunarity;
        }
        return soma / pesos;
    }

    /// <summary>
    /// Cristas: cada oitava vale (1 − |ruído|)², 1 onde o ruído cruza o zero; a média pesada fica
    /// em [0, 1].
    /// </summary>
    public float Ridged(float x, float z, int octaves)
    {
        float soma = 0f, pesos = 0f, peso = 1f, freq = 1f;
        for (int o = 0; o < octaves; o++)
        {
            float c = 1f - MathF.Abs(Noise(x * freq, z * freq));
            soma += c * c * peso;
            pesos += peso;
            peso *= GanhoDaCrista;
            freq *= LacunaDaCrista;
        }
        return soma / pesos;
    }

    /// <summary>A curva 6t⁵ − 15t⁴ + 10t³: derivadas primeira e segunda nulas nos nós.</summary>
    static float Suaviza(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

    static float Grad(int h, float x, float z) => GradX[h & 7] * x + GradZ[h & 7] * z;
}
