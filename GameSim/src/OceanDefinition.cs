namespace GameSim;

/// A single Gerstner wave packet. Amplitudes are scaled by the current
/// weather preset; directions rotate around the definition's wind heading.
public readonly record struct OceanWave(
    float DirectionX,
    float DirectionZ,
    float Wavelength,
    float Amplitude,
    float Wavenumber,
    float AngularFrequency,
    float SeedPhase)
{
    public System.Numerics.Vector2 Direction => new(DirectionX, DirectionZ);
    public float Period => System.MathF.Tau / AngularFrequency;
}

/// Weather controls high-level sea state. It does not move the wave basis, so a
/// storm can take over smoothly without changing the ocean's seed or directions.
public readonly record struct OceanSeaParameters(
    float AmplitudeScale,
    float Chop,
    float CrestFoam,
    float Roughness,
    float NormalDetail)
{
    public static OceanSeaParameters For(OceanPreset preset, in OceanTuning tuning) => preset switch
    {
        OceanPreset.Calm => Scale(new(0.34f, 0.35f, 0.00f, 0.10f, 0.45f), tuning),
        OceanPreset.Normal => Scale(new(1.00f, 0.85f, 0.65f, 0.15f, 0.75f), tuning),
        OceanPreset.Storm => Scale(new(1.75f, 1.15f, 1.00f, 0.23f, 1.00f), tuning),
        _ => throw new System.ArgumentOutOfRangeException(nameof(preset))
    };

    public static OceanSeaParameters For(OceanPreset preset) => For(preset, OceanTuning.Default);

    /// <summary>
    /// Roughness and NormalDetail ignore tuning.
    /// </summary>
    private static OceanSeaParameters Scale(in OceanSeaParameters value, in OceanTuning tuning) => new(
        value.AmplitudeScale * tuning.WaveHeightScale,
        value.Chop * tuning.ChopScale,
        value.CrestFoam * tuning.FoamScale,
        value.Roughness,
        value.NormalDetail);

    /// <summary>
    /// t is not clamped, so values outside 0 to 1 extrapolate. Halfway from untuned Calm to Storm
    /// gives amplitude 1.045.
    /// </summary>
    public static OceanSeaParameters Lerp(in OceanSeaParameters a, in OceanSeaParameters b, float t) => new(
        Mix(a.AmplitudeScale, b.AmplitudeScale, t),
        Mix(a.Chop, b.Chop, t),
        Mix(a.CrestFoam, b.CrestFoam, t),
        Mix(a.Roughness, b.Roughness, t),
        Mix(a.NormalDetail, b.NormalDetail, t));

    public OceanSeaParameters WithWaveScale(float scale)
    {
        // The clamp means this can only calm the sea. A non-finite scale leaves it unchanged, and
        // foam stays as it is.
        scale = float.IsFinite(scale) ? System.Math.Clamp(scale, 0f, 1f) : 1f;
        return this with { AmplitudeScale = AmplitudeScale * scale, Chop = Chop * scale };
    }

    private static float Mix(float a, float b, float t) => a + (b - a) * t;
}

/// Immutable ocean description. Created once per match from the
/// shared seed; mobility, hovering, bounds, items and gameplay
/// systems only ever sample it, never advance it.
///
/// The seed alone determines the wave set. Preset only rescales
/// amplitudes; wind yaw only rotates the directions.
public sealed class OceanDefinition
{
    public const int CurrentVersion = 3;

    /// Fixed wave packet count. Five distinct packets keep peaks,
    /// troughs, slopes and horizontal motion visibly varied.
    public const int WaveCount = 5;

    public const float WaveGravity = 9.81f; // m/s²

    private readonly OceanWave[] _waves;

    /// Definition schema version.
    public int Version => CurrentVersion;
    public int Seed { get; }

    /// Base wind yaw in radians. Wave directions are the reference
    /// headings below, rotated by this yaw, so the whole pattern
    /// turns with the shared wind without altering spacing ratios.
    public float WindYaw { get; }

    public System.ReadOnlySpan<OceanWave> Waves => _waves;
    public OceanWave this[int index] => _waves[index];

    private OceanDefinition(int seed, float windYaw, OceanWave[] waves)
    {
        Seed = seed;
        WindYaw = windYaw;
        _waves = waves;
    }

    /// Five Gerstner packets with fixed reference wavelengths and
    /// headings, rotated by `windYaw`. Seed-derived phases keep the
    /// pattern deterministic without every packet crowding the same
    /// upwind peak.
    public static OceanDefinition Create(int seed, float windYaw, in OceanTuning tuning)
    {
        var waves = new OceanWave[WaveCount];
        // All three tables must hold at least WaveCount entries.
        for (var i = 0; i < WaveCount; i++)
        {
            // Yaw 0 points along +Z, because X takes the sine and Z the cosine.
            var heading = windYaw + RelativeHeadingsDegrees[i] * (float)(System.Math.PI / 180);
            var dx = System.MathF.Sin(heading);
            var dz = System.MathF.Cos(heading);
            var wavelength = Wavelengths[i] * tuning.WavelengthScale;
            // WavelengthScale must be positive; zero makes the wavenumber infinite.
            var wavenumber = System.MathF.Tau / wavelength;
            // Deep-water dispersion, omega = sqrt(g * k). At the default tuning, 52 m gives k ≈
            // 0.1208 and omega ≈ 1.089 rad/s, a period of about 5.77 s.
            var angularFrequency = System.MathF.Sqrt(WaveGravity * wavenumber)
                                   * tuning.WaveSpeedScale;
            waves[i] = new OceanWave(
                dx, dz, wavelength, Amplitudes[i], wavenumber, angularFrequency,
                PhaseFromSeed(seed, i));
        }
        return new OceanDefinition(seed, windYaw, waves);
    }

    public static OceanDefinition Create(int seed, float windYaw) =>
        Create(seed, windYaw, OceanTuning.Default);

    /// Deterministic per-wave phase: no mutable RNG is exposed, and
    /// independent packet seeds avoid placing every wave crest in
    /// the current upwind direction.
    private static float PhaseFromSeed(int seed, int index)
    {
        unchecked
        {
            // The product wraps by design, and index + 1 keeps wave 0 from using the bare seed.
            var hash = seed + (index + 1) * unchecked((int)0x9E3779B9);
            // The logical shift brings in zeros, so negative hashes mix the same way as positive
            // ones.
            hash = (hash ^ (hash >>> 16)) * unchecked((int)0x7FEB352D);
            hash = (hash ^ (hash >>> 15)) * unchecked((int)0x846CA68B);
            hash = hash ^ (hash >>> 16);
            // The low 24 bits give 0 to 16777215, mapped onto 0 to Tau inclusive, so both ends
            // give the same angle; 8388608 maps to just over pi.
            return (hash & 0x00FFFFFF) * (System.MathF.Tau / 16777215f);
        }
    }

    private static readonly float[] Wavelengths = { 52f, 31f, 18f, 9.5f, 4.8f };
    private static readonly float[] Amplitudes = { 0.62f, 0.36f, 0.20f, 0.10f, 0.035f };
    private static readonly float[] RelativeHeadingsDegrees =
        { 0f, 14f, -23f, 38f, -57f };
}
