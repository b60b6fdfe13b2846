using System.Numerics;

namespace GameSim;

/// <summary>
/// <see cref="Island.SoloAt"/> never returns negative values. Any column with
/// solo &lt;= shore (0.6) is genuine rideable ocean.
/// </summary>
public static class OceanOccupancy
{
    /// <summary>
    /// Strict empty sea threshold for an island's solo field.
    /// </summary>
    public const float ShoreLevel = 0.6f;

    /// <summary>True only on the empty rideable sea strip <c>solo &lt;= shore</c>.</summary>
    public static bool HasOceanColumn(Island island, float x, float z)
        => island.SoloAt(x, z) <= ShoreLevel;

    /// <summary>
    /// World water column. Returns <c>false</c> when the ocean is disabled or
    /// whenever ANY island at this column has <c>solo &gt; shore</c>.
    /// </summary>
    public static bool HasOceanColumn(SimWorld world, float x, float z)
    {
        if (!world.OceanEnabled) return false;
        // A single island above ShoreLevel vetoes water. With no islands, every column of an
        // enabled ocean is water.
        foreach (Island island in world.Islands)
            if (!HasOceanColumn(island, x, z)) return false;
        return true;
    }

    /// <summary>
    /// World-water occupancy: an ocean column, outside the liner hull and
    /// every pirate hull, and not under rock.
    /// </summary>
    public static bool ContainsWater(SimWorld world, Vector3 point)
    {
        // Hulls and rock only carve dry space out of columns that are already ocean.
        if (!HasOceanColumn(world, point.X, point.Z)) return false;
        ShipState? liner = world.Ship;
        if (liner != null && ShipState.DentroDoCasco(liner, point)) return false;
        foreach (ShipState pirata in world.Piratas)
            if (ShipState.DentroDoCasco(pirata, point)) return false;
        return !world.RochaAcima(point);
    }

    /// <summary>
    /// A player on a ladder, climbing, or standing on or above the liner deck
    /// is DRY. Otherwise water occupancy at the player's position decides.
    /// </summary>
    public static bool IsDryForPlayer(SimWorld world, PlayerState player)
    {
        // Ladders and climbing skip the water test entirely.
        if (player.OnLadder || player.Climbing) return true;
        ShipState? liner = world.Ship;
        // Down to 0.30 below the deck still counts as on it, so a player slightly under deck
        // height stays dry.
        if (liner != null && liner.TryDeckHeight(player.Position, out float deck)
            && player.Position.Y >= deck - 0.30f) return true;
        return !ContainsWater(world, player.Position);
    }
}
