/*
 * Computes the ocean floor height at any world point by layering warped noise relief over a tuned
 * base depth, then lifting it toward each nearby island's own coastal relief. RawHeightAt gives
 * the continuous value, and HeightAt samples it at a 2-unit cell centre and rounds down to
 * half-unit steps. Island noise fields are built on first use and cached by island seed and
 * radius, so a Seabed instance carries mutable state between calls. Both results are capped at
 * HighestHeight.
 */
using System;
using System.Collections.Generic;

namespace GameSim;

/// Relevo do fundo do mar, gerado para todo o oceano. Perto das ilhas ele sobe
/// pela encosta delas, mas nunca passa de HighestHeight, abaixo da altura que o
/// navio navega.
public sealed class Seabed
{
    public const float CellSize = 2.0f;
    public const float HeightStep = 0.5f;
    public const float NaturalMeanDepth = 72.0f;
    public const float MaximumRelief = 22.0f;
    public const float IslandSlopeReach = 280.0f;
    public const float HighestHeight = -15.25f;

    const float WarpFrequency = 0.0017857143f;

    readonly Perlin _plain;
    readonly Perlin _warp;
    readonly Perlin _ridge;
    readonly Perlin _trench;
    /// <summary>
    /// Stored after OceanTuning.Sanitize, so every read below sees the sanitized values.
    /// </summary>
    readonly OceanTuning _tuning;
    /// <summary>
    /// Grows by one entry for each distinct (Seed, R) pair met within slope reach, and entries are
    /// never removed.
    /// </summary>
    readonly Dictionary<(int Seed, int R), IslandField> _islandFields = new();

    sealed class IslandField
    {
        public readonly Perlin Height;
        public readonly Perlin Warp;
        public readonly Perlin Control;
        public readonly FormaDaIlha Shape;

        /// <summary>
        /// Each noise gets its own variant of the island seed, and the shape comes from seed and
        /// radius, so the same pair always yields the same field.
        /// </summary>
        public IslandField(int seed, int radius)
        {
            Height = new Perlin(seed);
            Warp = new Perlin(seed ^ 0x5F3759DF);
            Control = new Perlin(seed ^ 0x1B873593);
            Shape = FormaDaIlha.De(seed, radius);
        }
    }

    public Seabed(int seed, in OceanTuning tuning)
    {
        _plain = new Perlin(seed ^ 0x051EABED);
        _warp = new Perlin(seed ^ 0x0073A11E);
        _ridge = new Perlin(seed ^ 0x002D0125);
        _trench = new Perlin(seed ^ 0x006C8E9F);
        _tuning = OceanTuning.Sanitize(tuning);
    }

    public float HeightAt(float x, float z, IReadOnlyList<Island> islands)
    {
        // Sampling at the cell centre makes every point in a cell return the same height: x = 3.1
        // gives Floor(1.55) = 1, so the centre is 3.0.
        float cx = CellCenter(x), cz = CellCenter(z);
        float height = RawHeightAt(cx, cz, islands);
        // Floor, not round, so -20.3 becomes -20.5 and the steps never sit above the continuous
        // floor.
        float inClient = MathF.Floor(height / HeightStep) * HeightStep;
        return MathF.Min(inClient, HighestHeight);
    }

    /// A rotina firme recebe o fundo contínuo para agua e costa, nunca o degrau
    /// de minecraft. A altura do caminhar continua vindo de HeightAt.
    public float RawHeightAt(float x, float z, IReadOnlyList<Island> islands)
    {
        float reliefScale = _tuning.SeabedReliefScale;
        float relief = Relief(x, z) * reliefScale;
        float floor = -_tuning.SeabedDepth + relief;

        foreach (var island in islands)
        {
            float dx = x - island.Center.X, dz = z - island.Center.Z;
            float reach = island.Radius + IslandSlopeReach;
            // Islands farther than their radius plus 280 add nothing, and comparing squared
            // distances avoids a square root.
            if (dx * dx + dz * dz > reach * reach) continue;

            var key = (island.Seed, island.R);
            if (!_islandFields.TryGetValue(key, out var field))
                _islandFields[key] = field = new IslandField(island.Seed, island.R);
            // The island relief is indexed in HeightStep units, so an offset of 3.2 becomes cell
            // 6.
            int cellX = (int)MathF.Round(dx / HeightStep);
            int cellZ = (int)MathF.Round(dz / HeightStep);
            float coast = Island.AlturaDoRelevo(field.Height, field.Warp, field.Control, island.R,
                                                cellX, cellZ, in field.Shape, out float oceanInfluence);
            // oceanInfluence blends the island profile back toward open-sea depth and relief, and
            // the highest of the floor and all island heights wins.
            float h = coast + (NaturalMeanDepth - _tuning.SeabedDepth) * oceanInfluence + relief * oceanInfluence;
            if (h > floor) floor = h;
        }

        return MathF.Min(floor, HighestHeight);
    }

    float Relief(float x, float z)
    {
        float wx = x * WarpFrequency * 0.55f;
        float wz = z * WarpFrequency * 0.55f;
        // This domain warp shifts points by up to 170 units, and the second lookup is offset so
        // the X and Z displacements differ.
        float mountainWarpedX = x + _warp.Fbm(wx, wz, 2, 0.5f, 2.0f) * 170.0f;
        float mountainWarpedZ = z + _warp.Fbm(wx + 17.3f, wz - 9.1f, 2, 0.5f, 2.0f) * 170.0f;

        float nx = mountainWarpedX * WarpFrequency;
        float nz = mountainWarpedZ * WarpFrequency;
        float mundo = _plain.Fbm(nx, nz, 4, 0.5f, 2.0f) * 13.0f;

        float montanhas = Math.Clamp((_ridge.Ridged(nx * 0.48f + 3.7f, nz * 0.48f - 5.2f, 3) - 0.67f) / 0.33f, 0.0f, 1.0f);
        // This yields m * m * 18, so only ridged values above 0.67 become peaks: 0.835 maps to
        // 0.5, which gives 4.5 units of height.
        montanhas *= montanhas * 18.0f;

        float trincheiras = Math.Clamp((MathF.Abs(_trench.Noise(nx * 0.38f - 11.0f, nz * 0.38f + 23.0f)) - 0.48f) / 0.30f, 0.0f, 1.0f);
        // Absolute noise above 0.48 carves trenches up to 16 deep, and squaring makes their edges
        // fade in.
        trincheiras *= trincheiras * 16.0f;

        // The combined relief always ends within -22 to MaximumRelief.
        return Math.Clamp(mundo + montanhas - trincheiras - 2.0f, -22.0f, MaximumRelief);
    }

    static float CellCenter(float value)
    {
        return (MathF.Floor(value / CellSize) + 0.5f) * CellSize;
    }
}
