using System.Numerics;

namespace GameSim;

/// <summary>Alavancas artísticas do oceano vindas do editor. Os limites vivem aqui, não na UI, para
/// qualquer futura porta WebGL/terceirizada chegar na mesma faixa segura e na mesma pose visual.</summary>
public readonly record struct OceanTuning(
    float WaveHeightScale,
    float WavelengthScale,
    float WaveSpeedScale,
    float ChopScale,
    float FoamScale,
    float SeabedDepth = 72f,
    float SeabedReliefScale = 1f)
{
    public static OceanTuning Default => new(1f, 1f, 1f, 1f, 1f);

    /// <summary>Instantâneo completo do ajuste, incluindo o fundo do mar. <see cref="Sanitize"/> troca
    /// qualquer valor não finito pelo default e fecha toda a faixa segura.</summary>
    public static OceanTuning FromSimConfig() => Sanitize(new(
        SimConfig.OceanWaveHeightScale,
        SimConfig.OceanWavelengthScale,
        SimConfig.OceanWaveSpeedScale,
        SimConfig.OceanChopScale,
        SimConfig.OceanFoamScale,
        SimConfig.OceanSeabedDepth,
        SimConfig.OceanSeabedReliefScale));

    public static OceanTuning Sanitize(in OceanTuning raw)
    {
        float height = FiniteOr(raw.WaveHeightScale, 1f, 0.05f, 2.5f);
        float wavelength = FiniteOr(raw.WavelengthScale, 1f, 0.35f, 3f);
        float speed = FiniteOr(raw.WaveSpeedScale, 1f, 0.1f, 3f);
        float chop = FiniteOr(raw.ChopScale, 1f, 0f, 2f);
        float foam = FiniteOr(raw.FoamScale, 1f, 0f, 2f);
        float seabedDepth = FiniteOr(raw.SeabedDepth, 72f, 30f, 120f);
        float seabedRelief = FiniteOr(raw.SeabedReliefScale, 1f, 0f, 2f);

        // Preserva o teto antigo de 1.3 como segurança real da inclinação/deslocamento horizontal.
        float slopeProxy = height * chop / wavelength;
        // Example: height 2, chop 1 and wavelength 1 give a proxy of 2, so chop drops to 0.65 and
        // the proxy lands on 1.3.
        if (slopeProxy > 1.3f) chop *= 1.3f / slopeProxy;

        return new(height, wavelength, speed, chop, foam,
            seabedDepth, seabedRelief);
    }

    static float FiniteOr(float value, float fallback, float min, float max)
        => float.IsFinite(value) ? System.Math.Clamp(value, min, max) : fallback;
}
