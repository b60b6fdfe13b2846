/*
 * Spawns, steers and culls sea creatures around players while the ocean is enabled. Tick tries a
 * shark spawn once every 720 ticks, drops creatures farther than DespawnDistance from every player
 * and advances the rest. Spawning is deterministic: a hash of the world seed, the tick and the
 * count of that kind alive chooses the anchor player, bearing and distance. Each tick a shark
 * homes on the nearest swimming player and bites on contact, and otherwise drifts. Movement keeps
 * creatures over ocean columns and between the seabed and the surface.
 */
using System.Numerics;

namespace GameSim;

public sealed class MarineCreature
{
    public int Id;
    public MarineKind Kind;
    public Vector3 Position;
    public Vector3 Velocity;
    public float Yaw;
    public int Seed;
    public int NextAttackTick;
}

public static class MarineLife
{
    /// <summary>
    /// With a limit of 0, TrySpawn for fish returns at once; Tick only requests sharks.
    /// </summary>
    public const int MaxFish = 0;
    public const int MaxSharks = 2;
    public const float DespawnDistance = 220f;

    public static void Tick(SimWorld world)
    {
        // With no ocean or no players, the list is emptied rather than frozen.
        if (!world.OceanEnabled || world.Players.Count == 0)
        {
            world.MarineCreatures.Clear();
            return;
        }
        // This fires once per 720-tick cycle, at phase 360.
        if (world.Tick % 720 == 360) TrySpawn(world, MarineKind.Shark);
        for (int i = world.MarineCreatures.Count - 1; i >= 0; i--)
        {
            var creature = world.MarineCreatures[i];
            // Dead players count here too, because NearAnyPlayer does not check Morto.
            if (!NearAnyPlayer(world, creature.Position, DespawnDistance))
            {
                world.MarineCreatures.RemoveAt(i);
                continue;
            }
            TickCreature(world, creature);
        }
    }

    private static void TrySpawn(SimWorld world, MarineKind kind)
    {
        int limit = kind == MarineKind.Fish ? MaxFish : MaxSharks;
        int alive = 0;
        for (int i = 0; i < world.MarineCreatures.Count; i++)
            if (world.MarineCreatures[i].Kind == kind) alive++;
        if (alive >= limit) return;

        var living = 0;
        foreach (var player in world.Players.Values) if (!player.Morto) living++;
        if (living == 0) return;
        // Mixing in alive*977 and kind*7919 makes attempts in the same tick with different counts
        // or kinds draw different values.
        uint origin = Hash((uint)world.SementeDoMundo, (uint)(world.Tick + alive * 977)
            + (byte)kind * 7919u);
        // The pick counts down over living players only, so the anchor is the pick-th living one
        // in dictionary enumeration order.
        int pick = (int)(origin % (uint)living);
        PlayerState? anchor = null;
        foreach (var player in world.Players.Values)
        {
            if (player.Morto) continue;
            if (pick-- == 0) { anchor = player; break; }
        }
        if (anchor == null) return;

        // Bits 8-23 give a 16-bit fraction of a full turn, so angle lies in [0, 2π).
        float angle = ((origin >> 8) & 0xffff) * (MathF.PI * 2f / 65536f);
        // Bits 24-28 give 0..31, which puts sharks 42 to 73 units away and fish 18 to 38.15.
        float distance = kind == MarineKind.Shark
            ? 42f + ((origin >> 24) & 31)
            : 18f + ((origin >> 24) & 31) * 0.65f;
        var lateral = new Vector2(anchor.Position.X, anchor.Position.Z)
            + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * distance;
        if (!OceanOccupancy.HasOceanColumn(world, lateral.X, lateral.Y)) return;

        var frame = world.OceanWeather.FrameAt(world.Tick);
        float surface = OceanCoast.SampleWorld(world, lateral, frame).Height;
        float seabed = world.SeabedAt(lateral.X, lateral.Y);
        float water = surface - seabed;
        // Requiring at least 5 units of water also keeps the clamp bounds below ordered, since
        // they need only 2.6.
        if (water < 5f) return;

        float margin = kind == MarineKind.Shark ? 3.5f : 2.2f + (origin & 7u);
        // Example: with surface 10, seabed 0 and shark margin 3.5, this gives 6.5, which lies
        // inside [1.4, 8.8].
        float y = Math.Clamp(surface - margin, seabed + 1.4f, surface - 1.2f);
        // The heading is the bearing plus π; velocity and Yaw use the sin/cos (X, Z) convention
        // that TickCreature also uses.
        float heading = angle + MathF.PI;
        float speed = kind == MarineKind.Shark ? 3.2f : 1.35f;
        world.MarineCreatures.Add(new MarineCreature
        {
            Id = world.NextMarineCreatureId++,
            Kind = kind,
            Position = new Vector3(lateral.X, y, lateral.Y),
            Velocity = new Vector3(MathF.Sin(heading), 0f, MathF.Cos(heading)) * speed,
            Yaw = heading,
            Seed = (int)origin
        });
    }

    private static void TickCreature(SimWorld world, MarineCreature creature)
    {
        float speed = creature.Kind == MarineKind.Shark ? 3.4f : 1.45f;
        float turn = creature.Kind == MarineKind.Shark ? 0.75f : 0.42f;

        // Tubarão caça de fato: alvo = jogador nadando mais próximo, vira na direção dele
        // todo tick e morde quando encosta. Sem presa, vagueia.
        PlayerState? prey = null;
        // Prey search reaches 80 units; squared distances are compared throughout.
        float preyDist = 80f * 80f;
        if (creature.Kind == MarineKind.Shark)
            foreach (var player in world.Players.Values)
            {
                if (player.Morto || !player.Swimming) continue;
                float d = Vector3.DistanceSquared(creature.Position, player.Position);
                if (d < preyDist) { preyDist = d; prey = player; }
            }
        float targetYaw;
        if (prey != null)
        {
            var to = prey.Position - creature.Position;
            // Atan2(X, Z) matches forward = (sin, cos), so a Yaw of 0 faces +Z.
            targetYaw = MathF.Atan2(to.X, to.Z);
            // A bite needs the prey within 1.8 units and the cooldown elapsed; it then deals 12
            // damage with a flat push direction.
            if (preyDist < 1.8f * 1.8f && world.Tick >= creature.NextAttackTick)
            {
                creature.NextAttackTick = world.Tick + 120;   // 2s entre mordidas, nada de matar em sequência
                var dir = new Vector3(to.X, 0f, to.Z);
                // The direction is normalized only when it is not near zero; otherwise the tiny
                // raw vector is passed.
                if (dir.LengthSquared() > 1e-3f) dir = Vector3.Normalize(dir);
                Combate.MachucaJogador(world, prey, 12f, false, dir);
            }
        }
        else
        {
            // Seed shifts the sine phase per creature; the yaw target is offset by at most 0.05
            // from the current yaw.
            float wander = MathF.Sin((world.Tick + creature.Seed * 0.013f) * SimConfig.Dt * 0.37f);
            targetYaw = creature.Yaw + wander * 0.05f;
        }
        // Turning is capped at turn*Dt radians per tick.
        creature.Yaw = ApproachAngle(creature.Yaw, targetYaw, turn * SimConfig.Dt);

        var forward = new Vector3(MathF.Sin(creature.Yaw), 0f, MathF.Cos(creature.Yaw));
        // Vertical velocity sways within ±0.22, and depth is clamped afterward.
        float depthSway = MathF.Sin((world.Tick + creature.Seed) * 0.035f) * 0.22f;
        creature.Velocity = forward * speed + Vector3.UnitY * depthSway;
        var next = creature.Position + creature.Velocity * SimConfig.Dt;
        var nextLateral = new Vector2(next.X, next.Z);
        // If the next step leaves the ocean, the creature turns by a fixed angle and stays put
        // this tick, while Velocity still holds the rejected step.
        if (!OceanOccupancy.HasOceanColumn(world, next.X, next.Z))
        {
            creature.Yaw += 2.261947f;
            return;
        }
        var frame = world.OceanWeather.FrameAt(world.Tick);
        float surface = OceanCoast.SampleWorld(world, nextLateral, frame).Height;
        float bed = world.SeabedAt(next.X, next.Z);
        // This keeps the creature 1.2 above the bed and 1.1 under the sampled surface.
        next.Y = Math.Clamp(next.Y, bed + 1.2f, surface - 1.1f);
        creature.Position = next;
    }

    private static bool NearAnyPlayer(SimWorld world, Vector3 point, float distance)
    {
        // Comparing squared values avoids a square root.
        float squared = distance * distance;
        foreach (var player in world.Players.Values)
            if (Vector3.DistanceSquared(point, player.Position) <= squared) return true;
        return false;
    }

    private static float ApproachAngle(float current, float target, float amount)
    {
        // IEEERemainder wraps the difference into [-π, π], so turns take the short way: current
        // 3.0 and target -3.0 give -6.0, which wraps to about 0.283.
        float delta = MathF.IEEERemainder(target - current, MathF.PI * 2f);
        return current + Math.Clamp(delta, -amount, amount);
    }

    private static uint Hash(uint a, uint b)
    {
        // Deterministic 32-bit mix of two inputs with shift-xor and multiply rounds, so the same
        // seed and tick always give the same spawn draw.
        uint h = a ^ (b + 0x9e3779b9u + (a << 6) + (a >> 2));
        h = (h ^ (h >> 16)) * 0x7feb352du;
        h = (h ^ (h >> 15)) * 0x846ca68bu;
        return h ^ (h >> 16);
    }
}
