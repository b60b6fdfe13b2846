/*
 * Rebuilds shared ocean storms from nothing but a seed, a grid cell and a tick, so no storm state
 * has to be stored or synchronised. TryZone hashes each 2,600-unit cell's current lifecycle to
 * decide whether a storm exists there and, if so, where it sits, its size, heading, drift and
 * faded strength. Influence and WeatherAt sample the 3×3 cells around a point and keep the
 * strongest storm. CollectActive and TryLightningNear scan a wider square of cells sized from the
 * search radius. TryLightning derives short flashes per 300-tick bucket, and repeating a call with
 * the same inputs repeats its result.
 */
using System;
using System.Numerics;

namespace GameSim;

public readonly record struct OceanStormZone(
    Vector2 Center,
    float Radius,
    float Feather,
    float Strength,
    Vector2 Velocity,
    float Life01,
    int CellX,
    int CellZ)
{
    public float Influence(Vector2 position)
    {
        if (Strength <= 0f) return 0f;
        float distance = Vector2.Distance(position, Center);
        // Full strength inside core and a smoothstep falloff across Feather down to zero at
        // Radius; e.g. Radius 500, Feather 200, distance 400 gives (400-300)/200 = 0.5, edge 0.5,
        // 0.5·0.5·2 = 0.5 × Strength.
        float core = MathF.Max(0f, Radius - Feather);
        float edge = 1f - Math.Clamp((distance - core) / MathF.Max(0.001f, Feather), 0f, 1f);
        return Strength * edge * edge * (3f - 2f * edge);
    }
}

public readonly record struct OceanLocalWeather(
    float Storm,
    float CloudCover,
    float Rain,
    float LightningFlash)
{
    public static OceanLocalWeather FromStorm(float storm, float flash = 0f)
    {
        // NaN or infinite inputs become 0 rather than propagating into the derived fields.
        storm = float.IsFinite(storm) ? Math.Clamp(storm, 0f, 1f) : 0f;
        flash = float.IsFinite(flash) ? Math.Clamp(flash, 0f, 1f) : 0f;
        // Cloud cover ramps from storm 0.04 to 0.66 and rain from 0.16 to 0.86; storm 0.35 gives
        // cloud 0.5 and rain about 0.18.
        return new OceanLocalWeather(
            storm,
            Smooth01((storm - 0.04f) / 0.62f),
            Smooth01((storm - 0.16f) / 0.70f),
            flash);
    }

    private static float Smooth01(float value)
    {
        float clamped = Math.Clamp(value, 0f, 1f);
        return clamped * clamped * (3f - 2f * clamped);
    }
}

public readonly record struct OceanLightning(
    Vector2 Position,
    float Flash,
    int CellX,
    int CellZ)
{
    public bool Active => Flash > 0f;
}

/// <summary>
/// Shared simulated storm lifecycles. Clients may draw the same active set
/// and smoothly blend its strength, but never spawn or extend these cells.
/// </summary>
public static class OceanStormField
{
    public const float CellSize = 2_600f;
    public const float MinimumRadius = 450f;
    public const float MaximumRadius = 650f;
    public const float MinimumSpeed = 0.8f;
    public const float MaximumSpeed = 1.4f;
    public const int PeriodTicks = 72_000;
    public const int LightningBucketTicks = 300;

    private const float SpawnChance = 0.54f;
    private const float MaximumTravel = 1_680f;
    private const float MaximumCenterOffset = 1_041.6f;
    /// <summary>
    /// Equals MaximumCenterOffset plus MaximumRadius (1,041.6 + 650); it widens the search before
    /// converting it to a cell count.
    /// </summary>
    private const float SearchPadding = 1_691.6f;

    /// <summary>
    /// Return the strongest lifecycle intensity at a point.
    /// Overlaps are intentionally not added.
    /// </summary>
    public static float Influence(int oceanSeed, Vector2 position, double tick)
    {
        // The Vector2 Y component carries world Z throughout.
        int cellX = FloorCell(position.X);
        int cellZ = FloorCell(position.Y);
        float maximum = 0f;

        // Only the point's own cell and its eight neighbours are sampled.
        for (int z = cellZ - 1; z <= cellZ + 1; z++)
        for (int x = cellX - 1; x <= cellX + 1; x++)
        {
            if (!TryZone(oceanSeed, x, z, tick, out OceanStormZone zone)) continue;
            maximum = MathF.Max(maximum, zone.Influence(position));
        }

        return maximum;
    }

    public static OceanLocalWeather WeatherAt(
        int oceanSeed,
        Vector2 position,
        double tick)
    {
        float storm = Influence(oceanSeed, position, tick);
        // A search radius of 0 only accepts storms whose disc contains the point, and the bolt's
        // flash is further scaled by the local storm value.
        float flash = TryLightningNear(oceanSeed, position, tick, 0f, out OceanLightning lightning)
            ? lightning.Flash * storm
            : 0f;
        return OceanLocalWeather.FromStorm(storm, flash);
    }

    /// <summary>
    /// Fill output with active zones nearest the requested position.
    /// Returns zones written, in deterministic output order from the
    /// nearest radius boundary to the farthest.
    /// </summary>
    public static int CollectActive(
        int oceanSeed,
        Vector2 center,
        double tick,
        float searchRadius,
        Span<OceanStormZone> output)
    {
        // Empty output, a negative radius, NaN or infinity all yield zero zones.
        if (output.IsEmpty || searchRadius < 0f || !float.IsFinite(searchRadius)) return 0;

        // Parallel sort keys for output; filling with infinity lets any finite key claim an empty
        // slot.
        Span<float> insertionDistances = stackalloc float[output.Length];
        insertionDistances.Fill(float.PositiveInfinity);

        int activeCount = 0;
        int cellX = FloorCell(center.X);
        int cellZ = FloorCell(center.Y);
        // Radius 0 gives ceil(1,691.6/2,600) = 1, a 3×3 scan; radius 1,000 gives
        // ceil(2,691.6/2,600) = 2, a 5×5 scan.
        int cellRange = (int)MathF.Ceiling((searchRadius + SearchPadding) / CellSize);

        for (int z = cellZ - cellRange; z <= cellZ + cellRange; z++)
        for (int x = cellX - cellRange; x <= cellX + cellRange; x++)
        {
            if (!TryZone(oceanSeed, x, z, tick, out OceanStormZone zone)) continue;
            float centerDistance = Vector2.Distance(center, zone.Center);
            // Distance to the zone's rim, 0 when center lies inside it.
            float boundaryDistance = MathF.Max(0f, centerDistance - zone.Radius);
            if (boundaryDistance > searchRadius) continue;

            // Boundary distance, pulled forward by the zone's influence at
            // `center`. Sorting by it makes the returned span deterministic.
            float influence = zone.Influence(center);
            // Radius 1,000, boundary 0, influence 0.5 gives 0 - 0.5·1,650 = -825, so zones felt at
            // center sort ahead of zones merely touching it.
            float displacementBound = boundaryDistance
                - influence * (searchRadius + MaximumRadius);

            int insert = 0;
            // Insertion sort; >= places a tied key after existing ones, so ties keep the z-then-x
            // scan order.
            while (insert < output.Length
                && displacementBound >= insertionDistances[insert]) insert++;
            // With every slot holding a smaller or equal key, this zone is dropped.
            if (insert >= output.Length) continue;

            // Shifts entries down from the last used slot, or from the final slot when full so the
            // tail entry falls off.
            for (int moved = Math.Min(activeCount, output.Length - 1);
                 moved > insert;
                 moved--)
            {
                insertionDistances[moved] = insertionDistances[moved - 1];
                output[moved] = output[moved - 1];
            }
            insertionDistances[insert] = displacementBound;
            output[insert] = zone;
            activeCount = Math.Min(output.Length, activeCount + 1);
        }

        return activeCount;
    }

    public static bool TryLightningNear(
        int oceanSeed,
        Vector2 center,
        double tick,
        float searchRadius,
        out OceanLightning lightning)
    {
        lightning = default;
        if (searchRadius < 0f || !float.IsFinite(searchRadius)) return false;

        int cellX = FloorCell(center.X);
        int cellZ = FloorCell(center.Y);
        int cellRange = (int)MathF.Ceiling((searchRadius + SearchPadding) / CellSize);
        float best = 0f;

        for (int z = cellZ - cellRange; z <= cellZ + cellRange; z++)
        for (int x = cellX - cellRange; x <= cellX + cellRange; x++)
        {
            if (!TryZone(oceanSeed, x, z, tick, out OceanStormZone zone)) continue;
            float boundaryDistance = MathF.Max(0f, Vector2.Distance(center, zone.Center) - zone.Radius);
            if (boundaryDistance > searchRadius) continue;
            if (!TryLightning(oceanSeed, in zone, tick, out OceanLightning candidate)) continue;

            // Ranking only: flash is kept at 1× for a rim touching center, down to 0.65× at the
            // search radius; Max(1, …) keeps a zero radius from dividing by zero.
            float distanceFalloff = 1f - 0.35f
                * Math.Clamp(boundaryDistance
                    / MathF.Max(1f, searchRadius), 0f, 1f);
            float rankedFlash = candidate.Flash * distanceFalloff;
            // Strict comparison keeps the earlier candidate on ties; best starting at 0 rejects
            // zero flashes.
            if (rankedFlash <= best) continue;

            best = rankedFlash;
            lightning = candidate;
        }

        return lightning.Active;
    }

    /// <summary>
    /// Try to reconstruct the lifecycle for a grid cell. Cells without a storm return false.
    /// </summary>
    public static bool TryZone(
        int oceanSeed,
        int cellX,
        int cellZ,
        double tick,
        out OceanStormZone zone)
    {
        // A hashed per-cell phase in [0,1) staggers cells; e.g. tick 36,000 with phase 0.7 gives
        // position 1.2, lifecycle 1, progress 0.2.
        double lifecyclePosition = tick / PeriodTicks
            + Unit(Hash(oceanSeed, cellX, cellZ, 0x9E3779B9));
        long lifecycleIndex = (long)Math.Floor(lifecyclePosition);
        // Folds the 64-bit lifecycle index into 32 bits so every lifecycle gets fresh spawn,
        // placement and size rolls.
        int lifecycleSeed = unchecked(oceanSeed
            ^ ((int)lifecycleIndex ^ (int)(lifecycleIndex >> 32)) * unchecked((int)0x9E3779B9));
        float progress = (float)(lifecyclePosition - lifecycleIndex);

        // Each lifecycle of a cell spawns a storm with probability 0.54.
        bool spawns = Unit(Hash(
            lifecycleSeed,
            cellX,
            cellZ,
            0x51ED270B)) < SpawnChance;
        if (!spawns)
        {
            zone = default;
            return false;
        }

        // Keeps the lifecycle centre between 22% and 78% across the cell on each axis.
        float offsetX = 0.22f + Unit(Hash(lifecycleSeed, cellX, cellZ, 0xA341316C)) * 0.56f;
        float offsetZ = 0.22f + Unit(Hash(lifecycleSeed, cellX, cellZ, 0xC8013EA4)) * 0.56f;
        float radius = MinimumRadius + Unit(Hash(
            lifecycleSeed,
            cellX,
            cellZ,
            0xAD90777D)) * (MaximumRadius - MinimumRadius);
        // Feather is 36% to 48% of the radius.
        float feather = radius * (0.36f + Unit(Hash(lifecycleSeed, cellX, cellZ, 0x7E95761E)) * 0.12f);

        // Births and deaths fade global intensity. Strength 0 means no storm.
        float spawnEnvelope = Smooth01(progress / 0.14f);
        float deathEdge = Smooth01((progress - 0.80f) / 0.20f);
        float strength = spawnEnvelope * (1f - deathEdge);
        if (strength <= 0.0001f)
        {
            zone = default;
            return false;
        }

        // Heading 0 points along +Z; lateral is forward turned a quarter turn.
        float heading = Unit(Hash(lifecycleSeed, cellX, cellZ, 0xD3A2646C)) * MathF.Tau;
        var forward = new Vector2(MathF.Sin(heading), MathF.Cos(heading));
        Vector2 lateral = new(-forward.Y, forward.X);
        float speed = MinimumSpeed + Unit(Hash(
            lifecycleSeed,
            cellX,
            cellZ,
            0xB7E15162)) * (MaximumSpeed - MinimumSpeed);

        const float speedBaseline = 1_200f;
        float travelScale = speed * speedBaseline;
        // The centre moves from -0.5 to +0.5 of travelScale along forward (at most 1,680 units end
        // to end) while swaying sideways by up to 10% of it.
        float forwardDistance = (progress - 0.5f)
            * travelScale;
        float lateralDistance = MathF.Sin(progress * MathF.Tau)
            * travelScale
            * 0.10f;

        Vector2 lifecycleCenter = new((cellX + offsetX) * CellSize, (cellZ + offsetZ) * CellSize);
        Vector2 position = lifecycleCenter + forward * forwardDistance + lateral * lateralDistance;
        // Velocity is the derivative of position with respect to progress, divided by
        // speedBaseline, so its forward part is exactly speed.
        Vector2 velocity = forward * speed + lateral
            * (MathF.Cos(progress * MathF.Tau)
                * MathF.Tau
                * travelScale * 0.10f / speedBaseline);

        zone = new OceanStormZone(
            position,
            radius,
            feather,
            strength,
            velocity,
            progress,
            cellX,
            cellZ);
        return true;
    }

    private static bool TryLightning(
        int oceanSeed,
        in OceanStormZone zone,
        double tick,
        out OceanLightning lightning)
    {
        // Lightning uses 300-tick buckets, seeded by folding the bucket index into the ocean seed.
        long lightningIndex = (long)Math.Floor(tick / LightningBucketTicks);
        int lightningSeed = unchecked(oceanSeed
            ^ ((int)lightningIndex ^ (int)(lightningIndex >> 32)));
        float eventNoise = Unit(Hash(
            lightningSeed,
            zone.CellX,
            zone.CellZ,
            0x243F6A88));
        // Sparse and stable over space and time. Birth/death fade still
        // decides how much of a cell's bolt traffic survives.
        const float stormLightningChance = 0.34f;
        // A zone fires in a bucket with chance 0.34 × Strength; strength 0.5 gives 17%.
        if (eventNoise >= stormLightningChance * zone.Strength)
        {
            lightning = default;
            return false;
        }

        // The bolt starts between 8% and 80% into the bucket.
        float delayFraction = 0.08f + Unit(Hash(
            lightningSeed,
            zone.CellX,
            zone.CellZ,
            0x85A308D3)) * 0.72f;
        // Dividing by 60 puts a 300-tick bucket at 5 units of LightningPulse input, so a 0.52-unit
        // pulse covers about 31 ticks.
        float localTime = (float)((tick
            - lightningIndex * (double)LightningBucketTicks
            - delayFraction * LightningBucketTicks)
            / 60d);
        float flash = LightningPulse(localTime)
            * zone.Strength;
        if (flash <= 0.001f)
        {
            lightning = default;
            return false;
        }

        float flashHeading = Unit(Hash(lightningSeed, zone.CellX, zone.CellZ, 0x13198A2E))
            * MathF.Tau;
        // Square root spreads strikes evenly by area over a disc of 62% of the radius.
        float flashDistance = MathF.Sqrt(Unit(Hash(
            lightningSeed,
            zone.CellX,
            zone.CellZ,
            0x03707344))) * zone.Radius * 0.62f;
        Vector2 flashPosition = zone.Center + new Vector2(
            MathF.Sin(flashHeading),
            MathF.Cos(flashHeading)) * flashDistance;
        lightning = new OceanLightning(flashPosition, flash, zone.CellX, zone.CellZ);
        return true;
    }

    private static float LightningPulse(float seconds)
    {
        // Two overlapping triangles: a full peak at 0.035, then a 0.78 afterglow peaking at 0.21
        // and ending at 0.37.
        if (seconds < 0f || seconds > 0.52f) return 0f;
        float first = Triangle(seconds, 0.035f, 0.095f);
        float second = Triangle(seconds, 0.21f, 0.16f) * 0.78f;
        return MathF.Max(first, second);
    }

    private static float Triangle(float value, float center, float halfWidth)
        => Math.Clamp(1f - MathF.Abs(value - center) / halfWidth, 0f, 1f);

    /// <summary>
    /// Floor keeps negative coordinates in negative cells, so -1 maps to cell -1.
    /// </summary>
    private static int FloorCell(float value) => (int)MathF.Floor(value / CellSize);

    private static float Smooth01(float value)
    {
        float clamped = Math.Clamp(value, 0f, 1f);
        return clamped * clamped * (3f - 2f * clamped);
    }

    // Deterministic 24-bit hash mapping. No random(), clock, or identity salt.
    private static float Unit(uint value) => (value >> 8) * (1f / 16_777_216f);

    /// <summary>
    /// Each salt selects an independent stream for one property; coordinates are multiplied by odd
    /// constants, then xor-shift and multiply rounds mix the bits.
    /// </summary>
    private static uint Hash(int seed, int x, int z, uint salt)
    {
        unchecked
        {
            uint value = (uint)seed ^ salt
                ^ (uint)x * 0x8DA6B343u
                ^ (uint)z * 0xD8163841u;
            value = (value ^ (value >> 16)) * 0x7FEB352Du;
            value = (value ^ (value >> 15)) * 0x846CA68Bu;
            return value ^ (value >> 16);
        }
    }
}
