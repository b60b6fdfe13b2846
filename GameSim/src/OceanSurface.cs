using System;
using System.Numerics;

namespace GameSim;

public readonly record struct OceanParametricSample(
    float Height,
    Vector2 HorizontalDisplacement,
    Vector2 HeightGradient,
    float JacobianXX,
    float JacobianXZ,
    float JacobianZX,
    float JacobianZZ,
    Vector2 HorizontalVelocity,
    float ParametricVerticalVelocity)
{
    public float JacobianDeterminant => JacobianXX * JacobianZZ - JacobianXZ * JacobianZX;

    public float MinimumJacobian
    {
        get
        {
            float trace = JacobianXX + JacobianZZ;
            // Smaller eigenvalue of the 2x2 map. Example: XX=1.2, ZZ=0.8, XZ=ZX=0.1 gives trace
            // 2.0, delta √0.2≈0.447, minimum ≈0.776. Max(0, …) keeps rounding from producing NaN.
            float delta = MathF.Sqrt(MathF.Max(0f, (JacobianXX - JacobianZZ) * (JacobianXX - JacobianZZ) + 4f * JacobianXZ * JacobianZX));
            return 0.5f * (trace - delta);
        }
    }
}

public readonly record struct OceanSurfaceSample(
    float Height,
    Vector3 Normal,
    float VerticalVelocity,
    float MinimumJacobian,
    Vector2 ParametricPosition,
    Vector2 HorizontalDisplacement,
    float HorizontalResidual);

public static partial class OceanSurface
{
    public const int InverseIterations = 3;

    /// <summary>
    /// Publishes H, N, v and J only. The lateral map is represented by the
    /// implicit function x = X + D(X,t); invert it locally rather than
    /// advecting a particle position as visual geometry.
    /// </summary>
    public static OceanSurfaceSample SampleWorld(float worldX, float worldZ, double tick, OceanWeatherState weather)
    {
        Vector2 target = new(worldX, worldZ);
        OceanWeatherFrame frame = weather.FrameAt(tick);
        return SampleWorld(target, in frame);
    }

    public static OceanSurfaceSample SampleWorld(
        Vector2 worldPosition,
        in OceanWeatherFrame frame)
    {
        // The origin is snapped once from the world position and reused for every iteration, so
        // all evaluations share one frame of reference even as the parametric point moves.
        Vector2 origin = OceanClock.SnappedOrigin(worldPosition);
        Vector2 parametric = worldPosition;
        for (int iteration = 0; iteration < InverseIterations; iteration++)
        {
            OceanParametricSample candidate = EvaluateParametric(parametric, origin, in frame);
            Vector2 residual = (parametric + candidate.HorizontalDisplacement) - worldPosition;
            float determinant = candidate.JacobianDeterminant;
            // Near a fold J is singular, so iteration stops and the last estimate is kept. The
            // final residual then reports how far off it is.
            if (MathF.Abs(determinant) < 1e-5f) break;
            // Newton step for X + D(X) = world: the step is J⁻¹ times the residual, using the
            // closed-form 2x2 inverse (1/det)[[ZZ,-XZ],[-ZX,XX]].
            Vector2 step = new(
                (candidate.JacobianZZ * residual.X - candidate.JacobianXZ * residual.Y) / determinant,
                (-candidate.JacobianZX * residual.X + candidate.JacobianXX * residual.Y) / determinant);
            parametric -= step;
        }

        OceanParametricSample sample = EvaluateParametric(parametric, origin, in frame);
        Vector2 finalResidual = (parametric + sample.HorizontalDisplacement) - worldPosition;
        float finalDeterminant = sample.JacobianDeterminant;
        Vector2 slope;
        Vector2 transportedVelocity;
        // When the mapping is degenerate, the parametric gradient is used as is and transport is
        // zeroed, which avoids dividing by a near-zero determinant.
        if (MathF.Abs(finalDeterminant) < 1e-5f)
        {
            slope = sample.HeightGradient;
            transportedVelocity = Vector2.Zero;
        }
        else
        {
            // Chain rule from parametric to world slope: the gradient is multiplied by the
            // transposed inverse of J, so ZX sits in the X row here, unlike the Newton step above.
            slope = new Vector2(
                (sample.JacobianZZ * sample.HeightGradient.X - sample.JacobianZX * sample.HeightGradient.Y) / finalDeterminant,
                (-sample.JacobianXZ * sample.HeightGradient.X + sample.JacobianXX * sample.HeightGradient.Y) / finalDeterminant);
            // Rate at which the parametric point must move to stay under a fixed world point,
            // equal to -J⁻¹ times the horizontal velocity.
            transportedVelocity = new Vector2(
                (-sample.JacobianZZ * sample.HorizontalVelocity.X + sample.JacobianXZ * sample.HorizontalVelocity.Y) / finalDeterminant,
                (sample.JacobianZX * sample.HorizontalVelocity.X - sample.JacobianXX * sample.HorizontalVelocity.Y) / finalDeterminant);
        }

        // The y component is 1, so the vector is never zero before normalizing.
        Vector3 normal = Vector3.Normalize(new Vector3(-slope.X, 1f, -slope.Y));
        // Vertical speed seen at a fixed world point: the parametric rate plus the gradient times
        // that transport, because the water column under the point changes as the surface slides
        // sideways.
        float verticalVelocity = sample.ParametricVerticalVelocity + Vector2.Dot(sample.HeightGradient, transportedVelocity);
        return new OceanSurfaceSample(
            sample.Height,
            normal,
            verticalVelocity,
            sample.MinimumJacobian,
            parametric,
            sample.HorizontalDisplacement,
            finalResidual.Length());
    }

    public static OceanParametricSample EvaluateParametric(
        Vector2 parametricPosition,
        in OceanWeatherFrame frame)
        => EvaluateParametric(parametricPosition, OceanClock.SnappedOrigin(parametricPosition), in frame);

    public static OceanParametricSample EvaluateParametric(
        Vector2 p,
        Vector2 origin,
        in OceanWeatherFrame frame)
    {
        Accumulator sum = default;
        float secondaryWeight = Math.Clamp(frame.SecondaryWeight, 0f, 1f);

        // Regional transport moves the sea-state itself. The result remains a
        // single analytic H/D surface rather than a raster of coastal elevations.
        // The regional peak is blended into both endpoints by its local influence.
        float regionalWeight = frame.RegionalInfluence(p);
        OceanSeaParameters primary = OceanSeaParameters.Lerp(frame.PrimaryParameters, frame.RegionalPeakParameters, regionalWeight);
        OceanSeaParameters secondary = OceanSeaParameters.Lerp(frame.SecondaryParameters, frame.RegionalPeakParameters, regionalWeight);

        // Primary and secondary weights always sum to 1, and the secondary bundle is skipped
        // entirely at weight 0.
        AddDefinition(ref sum, frame.Primary, primary, 1f - secondaryWeight, p, origin, frame.Tick);

        if (secondaryWeight > 0f)
            AddDefinition(ref sum, frame.Secondary, secondary, secondaryWeight, p, origin, frame.Tick);

        return sum.Build();
    }

    /// <summary>
    /// Adds one Gerstner term per wave of the definition, scaled by the sea parameters and the
    /// blend weight: height A·cos θ, displacement −Q·A·d·sin θ, and their derivatives in X and t.
    /// The phase at the snapped origin is taken in double; only the local offset is float.
    /// </summary>
    private static void AddDefinition(ref Accumulator sum, OceanDefinition definition, in OceanSeaParameters parameters, float weight, Vector2 p, Vector2 origin, double tick)
    {
        if (weight <= 0f) return;
        Vector2 local = p - origin;
        float chop = parameters.Chop;
        foreach (ref readonly OceanWave wave in definition.Waves)
        {
            float a = wave.Amplitude * parameters.AmplitudeScale * weight;
            float k = wave.Wavenumber;
            float omega = wave.AngularFrequency;
            Vector2 d = wave.Direction;
            float theta = OceanClock.PhaseAtOrigin(in wave, tick, origin) + k * Vector2.Dot(d, local);
            float s = MathF.Sin(theta);
            float c = MathF.Cos(theta);
            // Gerstner displacement is a gradient field, so its Jacobian is symmetric and
            // -Q·A·k·c·(d dᵀ) is all Build needs.
            float qakc = chop * a * k * c;
            sum.Height += a * c;
            sum.Displacement -= chop * a * s * d;
            sum.Gradient -= a * k * s * d;
            sum.Jxx -= qakc * d.X * d.X;
            sum.Jxz -= qakc * d.X * d.Y;
            sum.Jzz -= qakc * d.Y * d.Y;
            sum.HorizontalVelocity += chop * a * omega * c * d;
            sum.VerticalVelocity += a * omega * s;
        }
    }

    private struct Accumulator
    {
        public float Height;
        public Vector2 Displacement;
        public Vector2 Gradient;
        public float Jxx;
        public float Jxz;
        public float Jzz;
        public Vector2 HorizontalVelocity;
        public float VerticalVelocity;

        /// <summary>
        /// The accumulator holds only the derivatives of the displacement, so the identity is added
        /// here. Jxz fills both off-diagonals, which makes the matrix symmetric.
        /// </summary>
        public readonly OceanParametricSample Build()
            => new(
                Height,
                Displacement,
                Gradient,
                1f + Jxx,
                Jxz,
                Jxz,
                1f + Jzz,
                HorizontalVelocity,
                VerticalVelocity);
    }
}

public readonly record struct OceanBuoyancyTarget(
    float Height,
    float Pitch,
    float Roll,
    float MeanVerticalVelocity,
    float MaximumResidual);

/// <summary>
/// Samples the ship hull, not a detached marker beside it: the contact field is
/// evaluated at the four hull corners under the current ship rotation. The
/// result is a physical target for the caller to damp/deflect; no sea-level
/// value is assigned directly.
/// </summary>
public static class OceanBuoyancy
{
    public const float LengthFraction = 0.72f;
    public const float WidthFraction = 0.68f;
    public const float DefaultHeaveResponse = 5f;
    public const float DefaultAngularResponse = 4f;
    public const float MaximumAngle = 0.42f; // ~24 degrees, comfortable and bounded.
    public const int SampleCount = 4;

    public static OceanBuoyancyTarget Solve(ShipState ship, in OceanWeatherFrame frame) => Solve(null, ship, in frame);

    /// <summary>
    /// A null world samples open sea with no coast damping.
    /// </summary>
    public static OceanBuoyancyTarget Solve(SimWorld? world, ShipState ship, in OceanWeatherFrame frame)
    {
        // Samples sit inside the hull outline, at 72% of its length and 68% of its width.
        float halfLength = ship.HalfLen * LengthFraction;
        float halfWidth = ship.HalfWid * WidthFraction;
        Vector3 forward = ship.Forward;
        Vector3 right = ship.Right;

        OceanSurfaceSample bowRight = Sample(world, ship.Position + forward * halfLength + right * halfWidth, in frame);
        OceanSurfaceSample bowLeft = Sample(world, ship.Position + forward * halfLength - right * halfWidth, in frame);
        OceanSurfaceSample sternRight = Sample(world, ship.Position - forward * halfLength + right * halfWidth, in frame);
        OceanSurfaceSample sternLeft = Sample(world, ship.Position - forward * halfLength - right * halfWidth, in frame);

        float bowH = (bowRight.Height + bowLeft.Height) * 0.5f;
        float sternH = (sternRight.Height + sternLeft.Height) * 0.5f;
        float rightH = (bowRight.Height + sternRight.Height) * 0.5f;
        float leftH = (bowLeft.Height + sternLeft.Height) * 0.5f;

        // The span is the distance between sample rows. Example: HalfLen 10 gives 7.2 per side, so
        // with the bow 1 higher the pitch is atan2(1, 14.4)≈0.069 rad.
        float pitch = Math.Clamp(MathF.Atan2(bowH - sternH, 2f * halfLength), -MaximumAngle, MaximumAngle);
        float roll = Math.Clamp(MathF.Atan2(rightH - leftH, 2f * halfWidth), -MaximumAngle, MaximumAngle);
        // The target height sits the hull's draft below the mean sampled surface.
        float height = (bowH + sternH + rightH + leftH) * 0.25f - Casco.Calado(ship);
        float meanVerticalVelocity = (bowRight.VerticalVelocity + bowLeft.VerticalVelocity + sternRight.VerticalVelocity + sternLeft.VerticalVelocity) * 0.25f;
        float residual = MathF.Max(MathF.Max(bowRight.HorizontalResidual, bowLeft.HorizontalResidual),
                                   MathF.Max(sternRight.HorizontalResidual, sternLeft.HorizontalResidual));
        return new OceanBuoyancyTarget(height, pitch, roll, meanVerticalVelocity, residual);
    }

    public static OceanBuoyancyTarget Tick(ShipState ship, in OceanWeatherFrame frame, float dt = 1f / 60f)
        => Tick(null, ship, in frame, dt);

    public static OceanBuoyancyTarget Tick(SimWorld? world, ShipState ship, in OceanWeatherFrame frame, float dt = 1f / 60f)
    {
        OceanBuoyancyTarget target = Solve(world, ship, in frame);
        // The extra bow-down pitch grows to 0.10 rad by Naufragio 4. It is added after Solve's
        // clamp, so the pitch can exceed MaximumAngle.
        if (ship.Naufragio > 0f)
        {
            // Foundering sinks the hull and tips the bow over time.
            target = target with
            {
                Height = target.Height - Casco.AfundadoEm(ship.Naufragio),
                Pitch = target.Pitch - 0.10f * MathF.Min(1f, ship.Naufragio / 4f),
            };
        }
        // Non-finite settings fall back to the defaults, and finite ones are held to 0.1..30.
        float heave = float.IsFinite(SimConfig.OceanShipHeaveResponse)
            ? Math.Clamp(SimConfig.OceanShipHeaveResponse, 0.1f, 30f)
            : DefaultHeaveResponse;
        float angular = float.IsFinite(SimConfig.OceanShipAngularResponse)
            ? Math.Clamp(SimConfig.OceanShipAngularResponse, 0.1f, 30f)
            : DefaultAngularResponse;
        // Exponential integration is dt-robust; it does not damp waves or normals.
        float heaveStep = 1f - MathF.Exp(-heave * dt);
        float angularStep = 1f - MathF.Exp(-angular * dt);
        ship.Position.Y += (target.Height - ship.Position.Y) * heaveStep;
        ship.Pitch += (target.Pitch - ship.Pitch) * angularStep;
        ship.Roll += (target.Roll - ship.Roll) * angularStep;
        return target;
    }

    private static OceanSurfaceSample Sample(SimWorld? world, Vector3 position, in OceanWeatherFrame frame)
    {
        Vector2 p = new(position.X, position.Z);
        return world is null
            ? OceanSurface.SampleWorld(p, in frame)
            : OceanCoast.SampleWorld(world, p, in frame);
    }
}

/// <summary>
/// Coast/open-water response is a wave-strength field, not a shoreline raster.
/// Land/shallow columns damp a bundle to zero; natural distance from a shore
/// then lerps each authored scale to an exposed value. There is deliberately
/// no authored sheltered-cove factor. The nearest-Island SDF remains only the
/// interim stand-in for this deterministic physical exposure field.
/// </summary>
public static class OceanCoast
{
    public const float MinimumWaveScale = 0f;
    public const float CalmWaterDistance = 24f;
    public const float FullWaveDistance = 180f;
    public const float ShoreBreakDistance = 16f;

    /// <summary>Returns 0 over land/shallow and 1 beyond the exposure range.</summary>
    public static float Exposure(SimWorld world, System.Numerics.Vector2 position)
    {
        if (!OceanOccupancy.HasOceanColumn(world, position.X, position.Y))
            return 0f;

        // Starting at FullWaveDistance means a world with no islands yields full exposure.
        float nearest = FullWaveDistance;
        foreach (Island island in world.Islands)
        {
            float dx = position.X - island.Center.X;
            float dz = position.Y - island.Center.Z;
            // The absolute value gives distance to the island's rim from either side, inside or
            // outside the radius.
            float rawBoundaryDistance = MathF.Abs(MathF.Sqrt(dx * dx + dz * dz) - island.Radius);
            nearest = MathF.Min(nearest, rawBoundaryDistance);
        }
        // Example: nearest=102 gives (102-24)/156=0.5, which smoothstep keeps at 0.5. Nearest=63
        // gives 0.25, which becomes 0.156.
        float exposure = Math.Clamp((nearest - CalmWaterDistance) / (FullWaveDistance - CalmWaterDistance), 0f, 1f);
        exposure = exposure * exposure * (3f - 2f * exposure);
        return exposure;
    }

    /// <summary>
    /// Scales already-resolved wave-bundle strengths by natural exposure.
    /// </summary>
    public static float WaveFactor(SimWorld world, System.Numerics.Vector2 position)
        => Exposure(world, position);

    public static OceanWeatherFrame Apply(
        SimWorld world,
        System.Numerics.Vector2 position,
        in OceanWeatherFrame frame)
    {
        float exposure = Exposure(world, position);
        float marVivo = Mundo.MarVivo(position.X, position.Y);
        // Exposure and MarVivo both at full strength would leave the frame unchanged, so it is
        // returned as is.
        if (exposure >= 0.9999f && marVivo >= 0.9999f) return frame;

        OceanPreset calmPreset = OceanPreset.Calm;
        OceanTuning tuning = frame.EffectiveTuning;
        OceanSeaParameters calmPrimary = OceanSeaParameters.For(calmPreset, tuning);
        // All three parameter sets blend toward the same calm preset and are then scaled by
        // MarVivo, so exposure 0 gives pure calm regardless of weather.
        return frame with
        {
            PrimaryParameters = OceanSeaParameters
                .Lerp(calmPrimary, frame.PrimaryParameters, exposure)
                .WithWaveScale(marVivo),
            SecondaryParameters = OceanSeaParameters
                .Lerp(calmPrimary, frame.SecondaryParameters, exposure)
                .WithWaveScale(marVivo),
            RegionalPeakParameters = OceanSeaParameters
                .Lerp(calmPrimary, frame.RegionalPeakParameters, exposure)
                .WithWaveScale(marVivo),
        };
    }

    public static OceanSurfaceSample SampleWorld(SimWorld world, Vector2 position, in OceanWeatherFrame frame)
    {
        // Land is calm; only the shape amplitude vanishes exactly. The bundle
        // orientation and phase remain unchanged, so shorelines stay coherent.
        Vector2 renderPosition = position;
        // A coast frame is built per sampled position, so each hull corner gets its own damping.
        OceanWeatherFrame coastFrame = Apply(world, position, in frame);
        // Residual horizontal inversion is defined relative to the same
        // horizontal placement as the rest of the moving hull.
        return OceanSurface.SampleWorld(renderPosition, in coastFrame);
    }
}
