/*
 * Models ocean weather as immutable state: a timed blend from one preset and wind yaw to another,
 * plus an optional circular regional storm, all round-tripped through OceanWeatherSnapshot. Every
 * change builds a new snapshot and passes it through the private constructor, which validates it,
 * sanitizes tuning and storm, and rebuilds the wind definitions. FrameAt samples the state at a
 * tick into an OceanWeatherFrame. The frame blends sea parameters and wind by a smoothstep weight
 * and gives per-position storm strength as the larger of the manual storm and OceanStormField.
 * OceanClock turns ticks into seconds and wave phases measured from origins snapped to a 512-unit
 * grid.
 */
using System;
using System.IO;
using System.Numerics;

namespace GameSim;

public readonly record struct OceanRegionalStorm(int Sequence, int StartTick, int DurationTicks, float CenterX, float CenterZ, float Radius, float Feather, OceanPreset PeakPreset)
{
    /// <summary>
    /// A default-constructed storm has zero duration and radius, so it counts as inactive.
    /// </summary>
    public bool Active => DurationTicks > 0 && Radius > 0f;

    public Vector2 Center => new Vector2(CenterX, CenterZ);

    public int EndTick => StartTick + DurationTicks;

    /// <summary>
    /// Inactive input collapses to default, discarding its other fields. Non-finite geometry or an
    /// undefined preset throws. Otherwise radius is clamped to 8..4096 and feather to 2..radius, so
    /// radius 2 with feather 10 becomes radius 8, feather 8.
    /// </summary>
    public static OceanRegionalStorm Sanitize(in OceanRegionalStorm value)
    {
        if (!value.Active)
        {
            return default;
        }
        if (!float.IsFinite(value.CenterX) || !float.IsFinite(value.CenterZ) || !float.IsFinite(value.Radius) || !float.IsFinite(value.Feather) || !Enum.IsDefined(value.PeakPreset))
        {
            throw new InvalidDataException("tempestade regional inválida");
        }
        // Radius is clamped first so feather's upper bound is at least 8, keeping the feather
        // clamp's minimum below its maximum.
        float radius = Math.Clamp(value.Radius, 8f, 4096f);
        return value with
        {
            Radius = radius,
            Feather = Math.Clamp(value.Feather, 2f, radius)
        };
    }
}

public readonly record struct OceanWeatherFrame(
    OceanDefinition Primary,
    OceanDefinition Secondary,
    OceanSeaParameters PrimaryParameters,
    OceanSeaParameters SecondaryParameters,
    float SecondaryWeight,
    double Tick,
    OceanRegionalStorm RegionalStorm = default,
    float RegionalEnvelope = 0f,
    OceanSeaParameters RegionalPeakParameters = default,
    OceanTuning Tuning = default)
{
    public OceanSeaParameters VisualParameters => OceanSeaParameters.Lerp(PrimaryParameters, SecondaryParameters, SecondaryWeight);

    public bool HasSecondary => SecondaryWeight > 0f;

    /// <summary>
    /// A WavelengthScale of zero, as in a default struct, is treated as unset and falls back to
    /// OceanTuning.Default.
    /// </summary>
    public OceanTuning EffectiveTuning => Tuning.WavelengthScale > 0f ? OceanTuning.Sanitize(Tuning) : OceanTuning.Default;

    /// <summary>
    /// Gives full envelope inside radius minus feather, then a smoothstep falloff to zero at the
    /// radius. With radius 100 and feather 20 the inner edge is 80, so distance 90 gives edge 0.5
    /// and half the envelope.
    /// </summary>
    public float ManualRegionalInfluence(Vector2 position)
    {
        if (!RegionalStorm.Active || RegionalEnvelope <= 0f)
        {
            return 0f;
        }
        float distance = Vector2.Distance(position, RegionalStorm.Center);
        float inner = MathF.Max(0f, RegionalStorm.Radius - RegionalStorm.Feather);
        // The 0.001 floor guards the division for a storm built directly, without Sanitize's
        // minimum feather of 2.
        float edge = 1f - Math.Clamp((distance - inner) / MathF.Max(0.001f, RegionalStorm.Feather), 0f, 1f);
        return RegionalEnvelope * edge * edge * (3f - 2f * edge);
    }

    public float RegionalInfluence(Vector2 position)
    {
        // Taking the maximum rather than the sum means overlapping storms never exceed the
        // stronger one.
        return MathF.Max(ManualRegionalInfluence(position), OceanStormField.Influence(Primary.Seed, position, Tick));
    }

    public OceanLocalWeather LocalWeather(Vector2 position)
    {
        OceanLocalWeather field = OceanStormField.WeatherAt(Primary.Seed, position, Tick);
        // Keeps the field's lightning flash but replaces its storm strength with the stronger of
        // the two sources.
        return OceanLocalWeather.FromStorm(MathF.Max(ManualRegionalInfluence(position), field.Storm), field.LightningFlash);
    }

    public Vector2 WindDirection
    {
        get
        {
            // Yaws become unit vectors (X from sine, Y from cosine) and are blended as vectors,
            // which avoids the wraparound of blending raw angles.
            Vector2 from = new Vector2(MathF.Sin(Primary.WindYaw), MathF.Cos(Primary.WindYaw));
            Vector2 to = new Vector2(MathF.Sin(Secondary.WindYaw), MathF.Cos(Secondary.WindYaw));
            Vector2 blended = Vector2.Lerp(from, to, SecondaryWeight);
            // Opposite yaws such as 0 and π cancel at weight 0.5; the fallback then picks the
            // nearer endpoint, here to.
            if (blended.LengthSquared() < 1e-06f)
            {
                return SecondaryWeight < 0.5f ? from : to;
            }
            return Vector2.Normalize(blended);
        }
    }
}

public sealed class OceanWeatherState
{
    public int OceanSeed { get; }

    public int Sequence { get; }

    public int TransitionStartTick { get; }

    public int TransitionDurationTicks { get; }

    public OceanPreset FromPreset { get; }

    public OceanPreset ToPreset { get; }

    public float FromWindYaw { get; }

    public float ToWindYaw { get; }

    public OceanTuning Tuning { get; }

    public OceanRegionalStorm RegionalStorm { get; }

    public OceanDefinition FromDefinition { get; }

    public OceanDefinition ToDefinition { get; }

    public int TransitionEndTick => TransitionStartTick + TransitionDurationTicks;

    /// <summary>
    /// Accepts only definition version 3. ToDefinition reuses FromDefinition when both yaws match
    /// modulo a full turn.
    /// </summary>
    private OceanWeatherState(in OceanWeatherSnapshot snapshot)
    {
        if (snapshot.DefinitionVersion != 3)
        {
            throw new InvalidDataException($"versão de oceano {snapshot.DefinitionVersion} não suportada");
        }
        if (snapshot.TransitionDurationTicks < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(snapshot), "duração da transição não pode ser negativa");
        }
        if (!Enum.IsDefined(snapshot.FromPreset) || !Enum.IsDefined(snapshot.ToPreset))
        {
            throw new InvalidDataException("preset de oceano inválido");
        }
        if (!float.IsFinite(snapshot.FromWindYaw) || !float.IsFinite(snapshot.ToWindYaw))
        {
            throw new InvalidDataException("vento do oceano não é finito");
        }
        OceanSeed = snapshot.OceanSeed;
        Sequence = snapshot.Sequence;
        TransitionStartTick = snapshot.TransitionStartTick;
        TransitionDurationTicks = snapshot.TransitionDurationTicks;
        FromPreset = snapshot.FromPreset;
        ToPreset = snapshot.ToPreset;
        FromWindYaw = snapshot.FromWindYaw;
        ToWindYaw = snapshot.ToWindYaw;
        // Tuning is sanitized before either definition is built, so both use the sanitized values.
        Tuning = OceanTuning.Sanitize(snapshot.Tuning);
        RegionalStorm = OceanRegionalStorm.Sanitize(snapshot.RegionalStorm);
        FromDefinition = OceanDefinition.Create(OceanSeed, FromWindYaw, Tuning);
        ToDefinition = SameAngle(FromWindYaw, ToWindYaw)
            ? FromDefinition
            : OceanDefinition.Create(OceanSeed, ToWindYaw, Tuning);
    }

    public static OceanWeatherState Initial(int oceanSeed, OceanPreset preset = OceanPreset.Normal, float windYaw = 0f, int sequence = 0, OceanTuning? tuning = null)
    {
        // Zero duration with matching from and to values makes FrameAt return the target preset
        // from tick 0.
        OceanWeatherSnapshot snapshot = new OceanWeatherSnapshot(oceanSeed, 3, sequence, 0, 0, preset, preset, windYaw, windYaw, OceanTuning.Sanitize(tuning ?? OceanTuning.Default), default(OceanRegionalStorm));
        return new OceanWeatherState(in snapshot);
    }

    public static OceanWeatherState Restore(in OceanWeatherSnapshot snapshot)
    {
        return new OceanWeatherState(in snapshot);
    }

    /// <summary>
    /// Always writes version 3, so Restore accepts any snapshot taken here.
    /// </summary>
    public OceanWeatherSnapshot Snapshot => new OceanWeatherSnapshot(OceanSeed, 3, Sequence, TransitionStartTick, TransitionDurationTicks, FromPreset, ToPreset, FromWindYaw, ToWindYaw, Tuning, RegionalStorm);

    /// <summary>
    /// The new blend starts from the current target preset and yaw, not from a mid-blend mix. It
    /// must therefore start at or after the running transition ends. Tuning and regional storm
    /// carry over.
    /// </summary>
    public OceanWeatherState TransitionTo(int startTick, int durationTicks, OceanPreset preset, float windYaw)
    {
        if (durationTicks <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(durationTicks));
        }
        if (startTick < TransitionEndTick)
        {
            throw new InvalidOperationException("uma transição climática não pode interromper outra");
        }
        OceanWeatherSnapshot snapshot = new OceanWeatherSnapshot(OceanSeed, 3, Sequence + 1, startTick, durationTicks, ToPreset, preset, ToWindYaw, windYaw, Tuning, RegionalStorm);
        return new OceanWeatherState(in snapshot);
    }

    public OceanWeatherState StartRegionalStorm(int startTick, int durationTicks, Vector2 center, float radius, float feather, OceanPreset peakPreset = OceanPreset.Storm)
    {
        // Storms shorter than 60 ticks, one second at OceanClock.TickRate, are rejected.
        if (durationTicks < 60)
        {
            throw new ArgumentOutOfRangeException(nameof(durationTicks));
        }
        if (!float.IsFinite(center.X) || !float.IsFinite(center.Y))
        {
            throw new ArgumentOutOfRangeException(nameof(center));
        }
        // Replaces any existing storm, numbering it one past the old storm's own sequence. A
        // radius of zero or less yields an inactive default storm, and a non-finite radius or
        // feather throws.
        OceanRegionalStorm storm = OceanRegionalStorm.Sanitize(new OceanRegionalStorm(RegionalStorm.Sequence + 1, startTick, durationTicks, center.X, center.Y, radius, feather, peakPreset));
        OceanWeatherSnapshot snapshot = Snapshot with
        {
            Sequence = Sequence + 1,
            RegionalStorm = storm
        };
        return new OceanWeatherState(in snapshot);
    }

    public OceanWeatherState ClearRegionalStorm()
    {
        OceanWeatherSnapshot snapshot = Snapshot with
        {
            Sequence = Sequence + 1,
            RegionalStorm = default(OceanRegionalStorm)
        };
        return new OceanWeatherState(in snapshot);
    }

    /// <summary>
    /// The only change here that leaves Sequence unchanged. The constructor rebuilds both
    /// definitions with the new tuning.
    /// </summary>
    public OceanWeatherState WithTuning(in OceanTuning tuning)
    {
        OceanWeatherSnapshot snapshot = Snapshot with
        {
            Tuning = OceanTuning.Sanitize(in tuning)
        };
        return new OceanWeatherState(in snapshot);
    }

    /// <summary>
    /// At or after the end, or with no transition, both slots hold the target. At or before the
    /// start, both hold the source. Between, the weight is a smoothstep of progress. With start
    /// 100, duration 200 and tick 150, progress is 0.25 and the weight 0.15625. With no active
    /// storm, peak parameters default to the Storm preset.
    /// </summary>
    public OceanWeatherFrame FrameAt(double tick)
    {
        float envelope = RegionalEnvelopeAt(tick);
        if (TransitionDurationTicks <= 0 || tick >= TransitionEndTick)
        {
            OceanSeaParameters target = OceanSeaParameters.For(ToPreset, Tuning);
            return new OceanWeatherFrame(ToDefinition, ToDefinition, target, target, 0f, tick, RegionalStorm, envelope,
                OceanSeaParameters.For(RegionalStorm.Active ? RegionalStorm.PeakPreset : OceanPreset.Storm, Tuning), Tuning);
        }
        if (tick <= TransitionStartTick)
        {
            OceanSeaParameters source = OceanSeaParameters.For(FromPreset, Tuning);
            return new OceanWeatherFrame(FromDefinition, FromDefinition, source, source, 0f, tick, RegionalStorm, envelope,
                OceanSeaParameters.For(RegionalStorm.Active ? RegionalStorm.PeakPreset : OceanPreset.Storm, Tuning), Tuning);
        }
        float progress = Math.Clamp((float)((tick - TransitionStartTick) / TransitionDurationTicks), 0f, 1f);
        float weight = progress * progress * (3f - 2f * progress);
        return new OceanWeatherFrame(FromDefinition, ToDefinition,
            OceanSeaParameters.For(FromPreset, Tuning),
            OceanSeaParameters.For(ToPreset, Tuning),
            weight, tick, RegionalStorm, envelope,
            OceanSeaParameters.For(RegionalStorm.Active ? RegionalStorm.PeakPreset : OceanPreset.Storm, Tuning), Tuning);
    }

    /// <summary>
    /// Zero at and beyond both ends. From each end the level ramps over the larger of 240 ticks and
    /// 12% of the duration, then passes through a smoothstep. A 300-tick storm ramps over 240
    /// ticks, so its midpoint level is 0.625 and its envelope peaks near 0.68, never reaching 1.
    /// </summary>
    private float RegionalEnvelopeAt(double tick)
    {
        if (!RegionalStorm.Active || tick <= RegionalStorm.StartTick || tick >= RegionalStorm.EndTick)
        {
            return 0f;
        }
        double sinceStart = tick - RegionalStorm.StartTick;
        double untilEnd = RegionalStorm.EndTick - tick;
        float ramp = MathF.Max(240f, RegionalStorm.DurationTicks * 0.12f);
        float level = Math.Clamp((float)Math.Min(sinceStart / ramp, untilEnd / ramp), 0f, 1f);
        return level * level * (3f - 2f * level);
    }

    private static bool SameAngle(float a, float b)
    {
        // IEEERemainder by 2π maps the difference into −π..π, so yaws that differ by whole turns
        // compare equal.
        return MathF.Abs(MathF.IEEERemainder(a - b, 6.2831855f)) < 1e-06f;
    }
}

public static class OceanClock
{
    public const int TickRate = 60;

    public const float PhaseCellSize = 512f;

    public static double SecondsAt(double tick)
    {
        return tick / TickRate;
    }

    /// <summary>
    /// Rounds each axis to the nearest multiple of 512. X=700 snaps to 512, and X=−300 snaps to
    /// −512 because floor(−0.086) is −1.
    /// </summary>
    public static Vector2 SnappedOrigin(Vector2 worldPosition)
    {
        return new Vector2(
            MathF.Floor(worldPosition.X / PhaseCellSize + 0.5f) * PhaseCellSize,
            MathF.Floor(worldPosition.Y / PhaseCellSize + 0.5f) * PhaseCellSize);
    }

    /// <summary>
    /// Computes seed phase minus angular frequency times seconds, plus wavenumber times the
    /// direction's dot product with the origin. The sum is formed in double and wrapped to −π..π
    /// before the float cast, so large ticks or origins keep precision.
    /// </summary>
    public static float PhaseAtOrigin(in OceanWave wave, double tick, Vector2 origin)
    {
        return (float)Math.IEEERemainder(
            wave.SeedPhase - wave.AngularFrequency * SecondsAt(tick) + wave.Wavenumber * ((double)wave.DirectionX * (double)origin.X + (double)wave.DirectionZ * (double)origin.Y),
            Math.Tau);
    }
}
