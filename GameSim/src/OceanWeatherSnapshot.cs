namespace GameSim;

/// Immutable weather state advertised by the server at tick
/// `TransitionStartTick`. Clients progress through the two presets'
/// shared phases from that tick. Messages may arrive ahead of the
/// server tick, so a later start tick cannot make clients render two
/// different storms.
public readonly record struct OceanWeatherSnapshot(
    int OceanSeed,
    int DefinitionVersion,
    int Sequence,
    int TransitionStartTick,
    int TransitionDurationTicks,
    OceanPreset FromPreset,
    OceanPreset ToPreset,
    float FromWindYaw,
    float ToWindYaw,
    OceanTuning Tuning,
    OceanRegionalStorm RegionalStorm = default);
