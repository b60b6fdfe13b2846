/*
 * The player's body step: turns one InputCommand into velocity and position. It walks, sprints,
 * jumps, falls, steps up and down blocks, climbs walls and mantles onto their ledge, keeps a roll
 * on its line and, while swimming, only integrates the velocity OceanSwimming set. Island cells,
 * plants, ship hulls and furniture stop the body. It runs between OceanSwimming.PrepareMovement
 * and OceanSwimming.Tick; the ship carries the player afterwards, in Sailing.Tick.
 */
using System.Numerics;

namespace GameSim;

/// <summary>
/// O passo do corpo do marujo. É o único que integra a posição a partir da entrada; o fôlego
/// (Stamina), o pulo guardado, o toque na parede e a escalada também são dele.
/// </summary>
public static class Movement
{
    /// <summary>
    /// Longest sub-step, in metres: under half a cell and under the body radius, so a fall at
    /// MaxFallSpeed or a dash never skips a block or a plank.
    /// </summary>
    private const float PassoMax = 0.2f;

    /// <summary>How squarely the stick must point into the wall (cosine) to hold on to it.</summary>
    private const float MiraNaParede = 0.5f;

    /// <summary>Speed into the wall that keeps a climber touching it, m/s.</summary>
    private const float Encosto = 1f;

    /// <summary>
    /// How long the climb-over onto a ledge shows, in seconds. Below 0.6375, the most the network
    /// byte carries.
    /// </summary>
    private const float DuracaoDaBorda = 0.35f;

    /// <summary>Furniture farther than this from the player (metres) is not tested.</summary>
    private const float AlcanceDosMoveis = 3f;

    /// <summary>
    /// How far above a body caught inside the ground the first height where it fits is looked
    /// for, in metres: from the server's world floor (GroundY, −1000) past any island top.
    /// </summary>
    private const float SaidaDoChao = 1200f;

    /// <summary>
    /// One tick of the player's own motion. The ladder is Sailing's, the roll's start Combate's,
    /// a swimmer's State and SupportY OceanSwimming's; the rest of the body's state is set here.
    /// </summary>
    public static void Step(SimWorld w, PlayerState p, in InputCommand cmd)
    {
        float dt = SimConfig.Dt;
        p.PrevPosition = p.Position;
        p.StateTime += dt;
        p.StunTempo = MathF.Max(0f, p.StunTempo - dt);
        p.StaminaHoldTick = MathF.Max(0f, p.StaminaHoldTick - dt);
        p.MantleTime = MathF.Max(0f, p.MantleTime - dt);

        // The stick is a world-plane wish, never longer than 1. A stunned player steers nothing.
        bool atordoado = p.StunTempo > 0f;
        var quer = atordoado ? Vector2.Zero : new Vector2(cmd.MoveX, cmd.MoveZ);
        if (quer.LengthSquared() > 1f) quer = Vector2.Normalize(quer);
        bool movendo = quer.LengthSquared() > 0.0001f;
        bool rolando = p.RollTime > 0f;

        // Climbing holds while Jump is held and the stick points into the wall touched last tick.
        // It starts in the air, once a jump has slowed to the climb speed, so the jump lifts first.
        var parede = new Vector2(-p.WallNormal.X, -p.WallNormal.Z);
        bool agarra = !p.OnLadder && !p.Swimming && !atordoado && !rolando && p.TouchingWall
            && cmd.IsHeld(Buttons.Jump) && Vector2.Dot(quer, parede) > MiraNaParede && p.Stamina > 0f;
        p.Climbing = agarra && (p.Climbing
            || p.State != MovementState.Grounded && p.Velocity.Y <= SimConfig.ClimbSpeed);

        // Sprint and climb drain stamina. It comes back only when neither runs, nothing spent it
        // lately and Sprint is not being asked for, so an empty sprint does not flicker on again.
        bool querCorrer = cmd.IsHeld(Buttons.Sprint) && movendo && !p.OnLadder && !p.Climbing;
        p.SprintActive = querCorrer && p.Stamina > 0f;
        if (p.SprintActive) p.Stamina -= (p.Swimming ? SimConfig.SwimSprintDrain : SimConfig.SprintDrain) * dt;
        else if (p.Climbing) p.Stamina -= SimConfig.ClimbDrain * dt;
        else if (!querCorrer && p.StaminaHoldTick <= 0f)
            p.Stamina += SimConfig.StaminaRegen * Habilidades.MultRegenEstamina(p) * dt;
        p.Stamina = Math.Clamp(p.Stamina, 0f, SimConfig.MaxStamina);

        // Sailing owns the ladder: it places the player and handles the jump off it.
        if (p.OnLadder) return;
        if (movendo && !rolando) p.FacingYaw = MathF.Atan2(quer.X, quer.Y);

        // Horizontal: a roll keeps its line and speed, a climber presses into the wall, a dash
        // keeps the speed Manobras gave it, a swimmer keeps OceanSwimming's velocity; otherwise
        // the velocity approaches the wish at the ground or air acceleration.
        if (rolando)
        {
            p.Velocity.X = p.RollDirX * SimConfig.RollSpeed;
            p.Velocity.Z = p.RollDirZ * SimConfig.RollSpeed;
        }
        else if (p.Climbing)
            p.Velocity = new Vector3(parede.X * Encosto, SimConfig.ClimbSpeed, parede.Y * Encosto);
        else if (!p.Swimming && p.InvestidaTempo <= 0f)
        {
            float vel = (p.SprintActive ? SimConfig.SprintSpeed : SimConfig.RunSpeed)
                      * Habilidades.MultVelocidade(p);
            float acel = (p.State == MovementState.Grounded ? SimConfig.GroundAccel : SimConfig.AirAccel) * dt;
            var agora = new Vector2(p.Velocity.X, p.Velocity.Z);
            var falta = quer * vel - agora;
            float f = falta.Length();
            agora += f <= acel ? falta : falta * (acel / f);
            p.Velocity.X = agora.X;
            p.Velocity.Z = agora.Y;
        }

        // Vertical: a press is kept InputBufferTicks, so one made just before landing still
        // jumps; otherwise gravity, down to MaxFallSpeed. Swimmers and climbers have neither.
        bool pulou = false;
        if (!p.Swimming && !p.Climbing)
        {
            if (cmd.WasPressed(Buttons.Jump)) p.JumpBufferedAtTick = w.Tick;
            if (p.State == MovementState.Grounded && !atordoado && p.JumpBufferedAtTick >= 0
                && w.Tick - p.JumpBufferedAtTick <= SimConfig.InputBufferTicks)
            {
                p.Velocity.Y = SimConfig.JumpVelocity;
                p.JumpBufferedAtTick = -1;
                pulou = true;
            }
            else p.Velocity.Y = MathF.Max(p.Velocity.Y - SimConfig.Gravity * dt, -SimConfig.MaxFallSpeed);
        }

        bool subir = (p.State == MovementState.Grounded && !pulou) || p.Climbing || p.Swimming;
        p.TouchingWall = false;
        bool pousou = Move(w, p, p.Velocity * dt, subir, out bool subiu);

        // OceanSwimming sets State and SupportY after this.
        if (p.Swimming) return;
        if (p.Climbing && (subiu || !p.TouchingWall))
        {
            // Stepping up while climbing is the climb-over onto the ledge.
            p.Climbing = false;
            if (subiu) { p.MantleTime = DuracaoDaBorda; p.Velocity = Vector3.Zero; }
        }
        // Walking off a step keeps the feet on the ground below, within StepDownHeight; the same
        // sets a climber down on the ledge it stepped onto.
        if (!pousou && (p.State == MovementState.Grounded || subiu) && !pulou && p.Velocity.Y <= 0f)
        {
            float antes = p.Position.Y;
            pousou = Move(w, p, new Vector3(0f, -SimConfig.StepDownHeight, 0f), false, out _);
            if (!pousou) p.Position.Y = antes;
        }

        var estado = pousou && !p.Climbing ? MovementState.Grounded : MovementState.Airborne;
        if (estado != p.State) p.StateTime = 0f;
        p.State = estado;
        if (estado == MovementState.Grounded)
        {
            p.Velocity.Y = 0f;
            p.SupportY = p.Position.Y;
        }
    }

    /// <summary>
    /// Moves the body by <paramref name="d"/> in sub-steps, X, then Z, then Y, against island
    /// cells and plants, ships and furniture. True when the feet came to rest on a support. A
    /// blocked side sets TouchingWall and WallNormal; <paramref name="subiu"/> tells that a step
    /// up was taken.
    /// </summary>
    private static bool Move(SimWorld w, PlayerState p, Vector3 d, bool subir, out bool subiu)
    {
        subiu = false;
        // A body already inside a block comes out on top of it, at the first height above where
        // it fits; one that fits nowhere above moves freely until it is out.
        bool preso = !Combate.CabeUmCorpo(w, p.Position) && !Sobe(w, p, p.Position, SaidaDoChao);
        List<Aabb>? moveis = null;
        foreach (var m in w.Moveis)
            if (Vector3.DistanceSquared(m.Pos, p.Position) < AlcanceDosMoveis * AlcanceDosMoveis)
                (moveis ??= new()).AddRange(m.Solidos());

        float maior = MathF.Max(MathF.Max(MathF.Abs(d.X), MathF.Abs(d.Z)), MathF.Abs(d.Y));
        int n = Math.Max(1, (int)MathF.Ceiling(maior / PassoMax));
        d /= n;
        bool pousou = false;
        for (int i = 0; i < n; i++)
        {
            subiu |= Anda(w, p, new Vector3(d.X, 0f, 0f), subir, preso);
            subiu |= Anda(w, p, new Vector3(0f, 0f, d.Z), subir, preso);
            float apoio = MathF.Max(Combate.ChaoPerto(w, p.Position, out _), Bordos(w, p, moveis));
            pousou = Vertical(w, p, d.Y, apoio, subir, preso);
        }
        return pousou;
    }

    /// <summary>
    /// One horizontal sub-step. A blocked body may climb onto the next cell tops up to
    /// StepUpHeight when <paramref name="subir"/>; otherwise it stops against the wall.
    /// </summary>
    private static bool Anda(SimWorld w, PlayerState p, Vector3 d, bool subir, bool preso)
    {
        if (d.X == 0f && d.Z == 0f) return false;
        var alvo = p.Position + d;
        if (preso || Combate.CabeUmCorpo(w, alvo)) { p.Position = alvo; return false; }
        if (subir && Sobe(w, p, alvo, SimConfig.StepUpHeight)) return true;
        p.TouchingWall = true;
        p.WallNormal = -Vector3.Normalize(d);
        if (d.X != 0f) p.Velocity.X = 0f; else p.Velocity.Z = 0f;
        return false;
    }

    /// <summary>
    /// Puts the body at <paramref name="onde"/> raised to the lowest cell top, up to
    /// <paramref name="subida"/> above the feet, where it fits. False when none does.
    /// </summary>
    private static bool Sobe(SimWorld w, PlayerState p, Vector3 onde, float subida)
    {
        float c = VoxelGrid.CellSize;
        for (float topo = (MathF.Floor(p.Position.Y / c + 0.02f) + 1f) * c;
             topo <= p.Position.Y + subida; topo += c)
        {
            if (!Combate.CabeUmCorpo(w, onde with { Y = topo })) continue;
            p.Position = onde with { Y = topo };
            return true;
        }
        return false;
    }

    /// <summary>
    /// One vertical sub-step. Falling stops on <paramref name="apoio"/> (ground, plant, deck or
    /// furniture top) or on the cell top the body would enter; a support a step above the feet
    /// lifts them when <paramref name="subir"/>; rising stops under a ceiling. True when resting.
    /// </summary>
    private static bool Vertical(SimWorld w, PlayerState p, float dy, float apoio, bool subir, bool preso)
    {
        float y = p.Position.Y, alvo = y + dy;
        if (apoio > float.MinValue && alvo <= apoio && apoio <= y + SimConfig.StepUpHeight && (dy <= 0f || subir))
        {
            p.Position.Y = apoio;
            if (p.Velocity.Y < 0f) p.Velocity.Y = 0f;
            return dy <= 0f;
        }
        if (preso || Combate.CabeUmCorpo(w, p.Position with { Y = alvo }))
        {
            p.Position.Y = alvo;
            return false;
        }
        if (dy > 0f)
        {
            // Head against a ceiling.
            p.Velocity.Y = 0f;
            return false;
        }
        // The top of the cell the feet would enter; CabeDePe lets them sink 0.01 into it first.
        float topo = (MathF.Floor(alvo / VoxelGrid.CellSize) + 1f) * VoxelGrid.CellSize;
        if (Combate.CabeUmCorpo(w, p.Position with { Y = topo })) p.Position.Y = topo;
        p.Velocity.Y = 0f;
        return true;
    }

    /// <summary>
    /// Ship hulls and furniture: pushes the body out of their sides and returns the highest top
    /// it stands over within a step of the feet, or float.MinValue. Pirate ships go first and
    /// keep NoPorao untouched, so it stays the player's own ship's.
    /// </summary>
    private static float Bordos(SimWorld w, PlayerState p, List<Aabb>? moveis)
    {
        float apoio = float.MinValue;
        bool porao = p.NoPorao;
        foreach (var pirata in w.Piratas) apoio = MathF.Max(apoio, Sailing.CollideShip(pirata, p));
        p.NoPorao = porao;
        if (w.Ship != null) apoio = MathF.Max(apoio, Sailing.CollideShip(w.Ship, p));
        if (moveis == null) return apoio;

        float raio = SimConfig.PlayerRadius, margem = SimConfig.ApoioMargem;
        foreach (var s in moveis)
        {
            if (!s.OverlapsCircleXZ(p.Position, raio)) continue;
            if (s.Max.Y <= p.Position.Y + SimConfig.StepUpHeight)
            {
                var c = p.Position;
                if (c.X >= s.Min.X - margem && c.X <= s.Max.X + margem
                    && c.Z >= s.Min.Z - margem && c.Z <= s.Max.Z + margem)
                    apoio = MathF.Max(apoio, s.Max.Y);
            }
            else if (s.ResolveCircle(ref p.Position, raio, SimConfig.PlayerHeight, out var normal))
            {
                // Only the velocity into the box is removed.
                float contra = -(p.Velocity.X * normal.X + p.Velocity.Z * normal.Z);
                if (contra > 0f) { p.Velocity.X += normal.X * contra; p.Velocity.Z += normal.Z * contra; }
            }
        }
        return apoio;
    }
}
