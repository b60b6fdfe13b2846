/*
 * Runs the player's ocean swimming once per fixed 1/60 s step. PrepareMovement only drops the
 * swimming flags when the volume is dry; Tick samples the wave column, decides entry and exit, and
 * builds a 3D heading with DesiredDirection. It then either rides the surface or steers freely
 * underwater, eases velocity through ApproachVelocity and clamps to the seabed. Submersion is
 * tested before the move to pick the branch and after it to drive breath and the movement state.
 */
namespace GameSim;

/// <summary>
/// Swimming is the ocean's vertical mode.  Once the character sinks below the
/// local water line it switches into this controller, which moves freely in 3D
/// and picks the surface or underwater posture.
///
/// Walking across wide water keeps normal footing until the body is actually
/// in; the controller releases the player when the volume is dry or the player
/// rises well above the surface.
/// </summary>
public static class OceanSwimming
{
    /// <summary>
    /// Aiming below this while pushing forward (RawFwd above 0.01) counts as a deliberate dive, the
    /// same as holding the dive button.
    /// </summary>
    public const float DiveAimThreshold = -0.1f;
    /// <summary>
    /// The head point must sit more than this below the wave height to count as submerged, so a
    /// head right at the surface still breathes.
    /// </summary>
    public const float AirwayTolerance = 0.06f;
    /// <summary>
    /// While swimming, rising more than this above the wave height ends the mode, while entry needs
    /// the body down at the water line, so small bobs do not toggle it.
    /// </summary>
    public const float ExitHeight = 0.9f;

    /// <summary>
    /// The easing factors and the breath tick counts all assume one call per 1/60 s.
    /// </summary>
    private const float StepSeconds = 1f / 60f;

    /// <summary>
    /// Run before walk/dive locomotion.  Entry itself is decided in Tick.
    /// </summary>
    public static void PrepareMovement(SimWorld world, PlayerState player)
    {
        if (player.Swimming && DryVolume(world, player)) Leave(player);
    }

    public static System.Numerics.Vector3 DesiredDirection(in InputCommand input)
    {
        var target = new System.Numerics.Vector3(input.AimX, input.AimY, input.AimZ);
        if (target.LengthSquared() < 0.0001f)
            target = new System.Numerics.Vector3(input.MoveX, 0f, input.MoveZ);
        if (target.LengthSquared() < 0.0001f) target = System.Numerics.Vector3.UnitZ;
        else target = System.Numerics.Vector3.Normalize(target);

        var right = new System.Numerics.Vector3(-target.Z, 0f, target.X);
        if (right.LengthSquared() < 0.0001f) right = System.Numerics.Vector3.UnitX;
        else right = System.Numerics.Vector3.Normalize(right);

        // Third-person direct modes provide raw signed axes; prefer them to the
        // rougher world-space derivation when either axis has real input.
        float forward = input.RawFwd;
        float side = input.RawSide;
        // Example: aim (0,0,1), MoveX 1, MoveZ 0, raw axes zero: heading (0,1) gives forward 0 and
        // side -1, and right (-1,0,0) times -1 is (1,0,0), the stick's own direction. With no move
        // at all, forward and side stay 0 and the result is zero.
        if (MathF.Abs(forward) + MathF.Abs(side) < 0.001f && input.HasMove)
        {
            var heading = new System.Numerics.Vector2(target.X, target.Z);
            if (heading.LengthSquared() < 0.0001f) heading = System.Numerics.Vector2.UnitY;
            else heading = System.Numerics.Vector2.Normalize(heading);
            var wish = new System.Numerics.Vector2(input.MoveX, input.MoveZ);
            forward = System.Numerics.Vector2.Dot(wish, heading);
            side = System.Numerics.Vector2.Dot(wish,
                new System.Numerics.Vector2(-heading.Y, heading.X));
        }

        var direction = target * forward + right * side;
        if (direction.LengthSquared() > 1f) direction = System.Numerics.Vector3.Normalize(direction);
        return direction;
    }

    public static void Tick(SimWorld world, PlayerState player, in InputCommand input)
    {
        if (DryVolume(world, player)) { Leave(player); return; }

        var weather = world.OceanWeather.FrameAt(world.Tick);
        var column = OceanCoast.SampleWorld(world,
            new System.Numerics.Vector2(player.Position.X, player.Position.Z), in weather);
        float seabed = world.SeabedAt(player.Position.X, player.Position.Z);
        float waterLine = column.Height - Safe(SimConfig.SwimSurfaceDraft, 0.62f, 0.25f, 1.2f);

        // Entry needs Y at or below the water line, and it clears ladder and climbing so those
        // modes do not run alongside this one.
        if (!player.Swimming)
        {
            // Only enter this mode once the avatar's ribs are actually in.
            if (player.Position.Y > waterLine) return;
            player.Swimming = true;
            player.OnLadder = false;
            player.Climbing = false;
        }
        else if (player.Position.Y > column.Height + ExitHeight)
        {
            // Well above the local surface: back to land.
            Leave(player);
            return;
        }

        var direction = DesiredDirection(in input);
        bool hasDirection = direction.LengthSquared() > 0.0001f;
        bool manualDive = input.IsHeld(Buttons.Mergulha);
        bool manualUp = input.IsHeld(Buttons.Jump);
        bool aimedDive = input.RawFwd > 0.01f && input.AimY < DiveAimThreshold;
        // Jump is left out, so rising with it alone is still held at the water line by the
        // underwater branch.
        bool verticalControlled = manualDive || aimedDive;

        float head = player.Position.Y + Safe(SimConfig.SwimAirwayHeight, 1.52f, 0.8f, 2.2f);
        bool wasSubmerged = player.Submerged;
        // The surface branch needs this test and the previous tick's final state both to be above
        // water, so a swimmer coming up gets one more tick in the free branch first.
        player.Submerged = head < column.Height - AirwayTolerance;

        if (!player.Submerged && !verticalControlled && !wasSubmerged)
        {
            // Surface swimming rides the local water line smoothly.
            float response = Safe(SimConfig.SwimSurfaceResponse, 9f, 0.5f, 40f);
            // With the default response 9, approach = 1 - e^(-0.15) ≈ 0.14, so each step closes
            // about 14% of the gap to the water line.
            float approach = 1f - MathF.Exp(-response * StepSeconds);
            player.Position.Y += (waterLine - player.Position.Y) * approach;
            float speed = player.SprintActive ? Safe(SimConfig.SwimSprintSpeed, 5.4f, 0.1f, 20f)
                : Safe(SimConfig.SwimSpeed, 3.2f, 0.1f, 15f);
            var planarDirection = new System.Numerics.Vector3(direction.X, 0f, direction.Z);
            if (planarDirection.LengthSquared() > 1f)
                planarDirection = System.Numerics.Vector3.Normalize(planarDirection);
            ApproachVelocity(player,
                planarDirection * speed + System.Numerics.Vector3.UnitY * column.VerticalVelocity);
            // A supported transition is a descent onto water, not a jump arc.
            player.Position.Y = MathF.Min(player.Position.Y, waterLine + 0.08f);
        }
        else
        {
            float speed = player.SprintActive ? Safe(SimConfig.SwimSprintSpeed, 5.4f, 0.1f, 20f)
                : Safe(SimConfig.SwimSpeed, 3.2f, 0.1f, 15f);
            var target = direction * speed;
            // Jump sets a minimum upward speed and dive a maximum; dive is applied second, so it
            // wins with both held. With no direction and neither held, Y becomes a gentle buoyant
            // rise.
            if (manualUp) target.Y = MathF.Max(target.Y, Safe(SimConfig.SwimRiseSpeed, 3.4f, 0.1f, 12f));
            if (manualDive) target.Y = MathF.Min(target.Y, -Safe(SimConfig.SwimDiveSpeed, 2.8f, 0.1f, 12f));
            if (!hasDirection && !manualDive && !manualUp)
                target.Y = Safe(SimConfig.SwimBuoyancySpeed, 0.8f, 0f, 5f);
            ApproachVelocity(player, target);

            // Unless diving, Y is snapped to the water line and upward speed capped at the wave's,
            // which ends any rise from below at the surface.
            if (!verticalControlled && player.Position.Y > waterLine)
            {
                player.Position.Y = waterLine;
                if (player.Velocity.Y > column.VerticalVelocity)
                    player.Velocity.Y = column.VerticalVelocity;
            }
        }

        // The seabed floors every branch; only downward speed is zeroed, so rising off it still
        // works.
        if (player.Position.Y < seabed)
        {
            player.Position.Y = seabed;
            if (player.Velocity.Y < 0f) player.Velocity.Y = 0f;
        }

        head = player.Position.Y + Safe(SimConfig.SwimAirwayHeight, 1.52f, 0.8f, 2.2f);
        player.Submerged = head < column.Height - AirwayTolerance;
        if (player.Submerged) TickBreath(world, player);
        else player.SubmergedTicks = 0;
        player.State = player.Submerged ? MovementState.UnderwaterSwimming
            : MovementState.SurfaceSwimming;
        player.SupportY = player.Position.Y;
    }

    private static void ApproachVelocity(PlayerState player, System.Numerics.Vector3 target)
    {
        float acceleration = Safe(SimConfig.SwimAcceleration, 10f, 0.5f, 60f);
        float approach = 1f - MathF.Exp(-acceleration * StepSeconds);
        player.Velocity += (target - player.Velocity) * approach;
    }

    private static void TickBreath(SimWorld world, PlayerState player)
    {
        player.SubmergedTicks++;
        // Defaults: grace round(45 × 60) = 2700 ticks, interval 60 ticks, so the first 10 damage
        // lands at SubmergedTicks 2760 and then every 60 ticks; surfacing resets the counter in
        // Tick.
        int grace = Math.Max(1, (int)MathF.Round(
            Safe(SimConfig.SwimBreathSeconds, 45f, 3f, 300f) / StepSeconds));
        int interval = Math.Max(1, (int)MathF.Round(
            Safe(SimConfig.SwimDrownInterval, 1.0f, 0.1f, 10f) / StepSeconds));
        int timeUnderAir = player.SubmergedTicks - grace;
        if (timeUnderAir <= 0 || timeUnderAir % interval != 0) return;
        float damage = Safe(SimConfig.SwimDrownDamage, 10f, 0.1f, 1000f);
        player.Vida -= damage;
        player.HurtTime = MathF.Max(player.HurtTime, 0.4f);
        world.Danos.Add(new EventoDano(player.Position + System.Numerics.Vector3.UnitY * 1.25f,
            damage, false, true, player.Vida <= 0f));
        world.Toca(IdSom.Engasgo, player.Position);
        if (player.Vida <= 0f) Combate.Mata(world, player);
    }

    private static bool DryVolume(SimWorld world, PlayerState player) =>
        OceanOccupancy.IsDryForPlayer(world, player);

    private static void Leave(PlayerState player)
    {
        player.Swimming = false;
        player.Submerged = false;
        player.SubmergedTicks = 0;
    }

    /// <summary>
    /// Non-finite values take the fallback; finite ones are clamped, so a SwimSpeed of 50 becomes
    /// 15 and NaN becomes 3.2.
    /// </summary>
    private static float Safe(float value, float fallback, float min, float max) =>
        float.IsFinite(value) ? Math.Clamp(value, min, max) : fallback;
}
