/*
 * Runs ship cannons and the cannonballs they fire. Tick is called per ship: each manned cannon
 * pins its gunner to a seat beside it, turns the aim command into yaw and pitch clamped relative
 * to the broadside mount, and then either lets the gunner leave or fires balls into world.Balls.
 * TickBalls advances the balls with a fixed 1/60 step and tests them in order: bosses, creatures,
 * players, the world ship, pirate ships, water, then terrain. The first hit adds an Estouro to
 * world.Estouros and removes the ball.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>Um impacto de bala: posição, direção, tipo e quem atirou.</summary>
public readonly struct Estouro
{
    public readonly Vector3 Pos, Dir;
    public readonly TipoDeEstouro Tipo;
    public readonly int Dono; // quem atirou
    public Estouro(Vector3 pos, Vector3 dir, TipoDeEstouro tipo, int dono = -1) { Pos = pos; Dir = dir; Tipo = tipo; Dono = dono; }
}

public static class Gunnery
{
    /// <summary>
    /// Subtracted from vertical velocity on every step, so shots drop along a parabola.
    /// </summary>
    public const float Gravity = 13.5f;
    /// <summary>
    /// Base hit radius for creatures; for bosses, half the boss scale is added to it.
    /// </summary>
    public const float HitRadius = 1.1f;
    public const float DanoDeBala = 55f;
    public const float PosturaDeBala = 21f;
    /// <summary>
    /// Inputs are keyed by player id. A gunner with no entry gets the default command, so there is
    /// no aim and no button press that tick.
    /// </summary>
    public static void Tick(SimWorld world, ShipState ship, IReadOnlyDictionary<int, InputCommand> inputs)
    {
        for (int ci = 0; ci < ship.Cannons.Length; ci++)
        {
            var cannon = ship.Cannons[ci];
            if (cannon.GunnerId < 0) continue;
            // If the gunner is no longer among the players, the seat is freed so the cannon
            // doesn't stay manned by nobody.
            if (!world.Players.TryGetValue(cannon.GunnerId, out var gunner)) { cannon.GunnerId = -1; continue; }
            inputs.TryGetValue(cannon.GunnerId, out var cmd);
            var spec = ship.Spec.Cannons[ci];
            var seat = ship.LocalToWorld(spec.X - spec.Side * 1.35f, spec.Z, 0f);
            // Re-pinned on every tick with zero velocity and grounded state, so normal movement
            // cannot pull the gunner off the seat.
            gunner.Position = seat; gunner.Velocity = Vector3.Zero; gunner.State = MovementState.Grounded; gunner.SupportY = seat.Y;
            // The mount faces the broadside: a positive side adds 90° to the ship yaw, any other
            // side subtracts it.
            float mountYaw = ship.Yaw + (spec.Side > 0 ? MathF.PI / 2f : -MathF.PI / 2f);
            if (cmd.HasAim)
            {
                // IEEERemainder wraps the difference into [-π, π], so aim across the angle seam
                // doesn't jump. For example, an aim of 3.0 with a mount of -3.0 gives 6.0, which
                // wraps to about -0.28 and falls inside ±0.62.
                float relYaw = MathF.IEEERemainder(MathF.Atan2(cmd.AimX, cmd.AimZ) - mountYaw, 2 * MathF.PI);
                cannon.Yaw = Math.Clamp(relYaw, -0.62f, 0.62f);
                // AimY is read as the sine of the pitch. The clamp keeps Asin defined, and pitch
                // is then limited to -0.09..0.52 radians.
                float pitch = MathF.Asin(Math.Clamp(cmd.AimY, -1f, 1f));
                cannon.Pitch = Math.Clamp(pitch, -0.09f, 0.52f);
            }
            gunner.FacingYaw = mountYaw + cannon.Yaw;
            // Comparing against ManTick stops the same Interact press that seated the gunner from
            // also unseating them.
            if (cmd.WasPressed(Buttons.Interact) && world.Tick != cannon.ManTick) // não sai no mesmo tick em que sentou
            {
                cannon.GunnerId = -1;
                gunner.Position = ship.LocalToWorld(spec.X - spec.Side * 2f, spec.Z, 0f);
                gunner.SupportY = gunner.Position.Y;
            }
            else if (cmd.WasPressed(Buttons.Use) && world.Tick >= cannon.ReloadyAtTick)
            {
                // Clamping keeps the ammo index within the four barrels, even if cannon.Bala holds
                // an out-of-range value.
                var tipo = (TipoBala)Math.Clamp((int)cannon.Bala, 0, Balas.Tipos - 1);
                // Ships with a Pirata set fire without spending ammo. Other ships need a round in
                // that barrel; an empty barrel stamps SemBalaTick and skips the shot without
                // starting a reload.
                if (ship.Pirata == null)
                {
                    if (ship.Balas[(int)tipo] <= 0) { ship.SemBalaTick = world.Tick; continue; } // sem essa bala
                    ship.Balas[(int)tipo]--;
                }
                cannon.ReloadyAtTick = world.Tick + 150;
                float yaw = mountYaw + cannon.Yaw;
                // Metralha fires three balls at yaw offsets of -0.10, 0 and +0.10 rad, each at
                // 46×0.62 ≈ 28.5 speed and living 200 ticks. Other types fire one ball at 46 that
                // lives 480 ticks.
                int n = tipo == TipoBala.Metralha ? 3 : 1;
                for (int k = 0; k < n; k++)
                {
                    float dspr = n == 1 ? 0f : (k - 1) * 0.10f;
                    float spd = tipo == TipoBala.Metralha ? 46f * 0.62f : 46f;
                    var dir = new Vector3(MathF.Sin(yaw + dspr) * MathF.Cos(cannon.Pitch), MathF.Sin(cannon.Pitch), MathF.Cos(yaw + dspr) * MathF.Cos(cannon.Pitch));
                    // Balls spawn 1.2 units out along the aim direction and inherit the ship's
                    // forward speed.
                    world.Balls.Add(new Cannonball { Position = ship.CannonWorld(ci) + dir * 1.2f, Velocity = dir * spd + ship.Forward * ship.Speed, OwnerId = cannon.GunnerId, DeathTick = world.Tick + (tipo == TipoBala.Metralha ? 200 : 480), Alive = true, Tipo = tipo });
                }
                world.LastShotTick = world.Tick;
                world.Toca(IdSom.CanhaoTiro, ship.CannonWorld(ci), (byte)tipo); world.Toca(IdSom.CanhaoRecuo, ship.CannonWorld(ci), 0, 0.7f);
            }
        }
    }
    public static void TickBalls(SimWorld world)
    {
        const float dt = 1f / 60f;
        var balls = world.Balls;
        // Iterating backwards lets RemoveAt drop the current ball without skipping the next one.
        for (int i = balls.Count - 1; i >= 0; i--)
        {
            var ball = balls[i];
            if (!ball.Alive || world.Tick >= ball.DeathTick) { balls.RemoveAt(i); continue; }
            // Velocity is updated before position. prev is kept for the hull entry tests and the
            // terrain sweep.
            ball.Velocity.Y -= Gravity * dt;
            var prev = ball.Position; ball.Position += ball.Velocity * dt;
            bool feriu = false, feriuChefe = false;
            foreach (var chefe in world.Chefes) // o jogador atira no chefe de guerra
            {
                if (chefe.Estado == EstadoChefe.Morto) continue;
                // The boss hit sphere sits half the scale above Pos. For example, scale 4 gives a
                // centre 2 up and a radius of 1.1 + 2 = 3.1.
                var cz = chefe.Pos + new Vector3(0, Chefes.Da(chefe.Tipo).Escala * 0.5f, 0);
                float rmaior = HitRadius + Chefes.Da(chefe.Tipo).Escala * 0.5f;
                if (Vector3.DistanceSquared(cz, ball.Position) > rmaior * rmaior) continue;
                Chefes.Machuca(world, chefe, DanoDeBala, false, ball.OwnerId, PosturaDeBala);
                feriu = true; feriuChefe = true; break;
            }
            foreach (var b in world.Bichos) // o bicho a bala também acerta
            {
                if (feriu || b.Estado == EstadoBicho.Morto) continue; // a bala passa pelo corpo morto
                if (!Fauna.Acerta(b, ball.Position, HitRadius)) continue;
                Fauna.Machuca(world, b, DanoDeBala, false, ball.OwnerId);
                feriu = true; break;
            }
            if (feriu)
            {
                world.Estouros.Add(new Estouro(ball.Position, ball.Velocity, feriuChefe ? TipoDeEstouro.Chefe : TipoDeEstouro.Corpo, ball.OwnerId));
                balls.RemoveAt(i); continue;
            }
            foreach (var p in world.Players) // a bala também acerta gente
            {
                if (p.Key == ball.OwnerId) continue; // o dono não leva a própria bala em cheio — ela nasce do bocal dele
                // Players are tested as a 1.1 sphere, 0.9 above their position. Here the hit only
                // records an Estouro and removes the ball.
                if (Vector3.DistanceSquared(p.Value.Position + new Vector3(0, 0.9f, 0), ball.Position) > 1.1f * 1.1f) continue;
                world.Estouros.Add(new Estouro(ball.Position, ball.Velocity, TipoDeEstouro.Corpo, ball.OwnerId));
                feriu = true;
                break;
            }
            if (feriu) { balls.RemoveAt(i); continue; }
            var navio = world.Ship;
            if (navio != null)
            {
                // The transposed rotation takes the ball into ship-local space. There it is tested
                // against a box of half-width + 0.2, half-length, and height from -1 to DeckY +
                // 0.4.
                var local = Vector3.Transform(ball.Position - navio.Position, Matrix4x4.Transpose(navio.Rot));
                bool dentro = MathF.Abs(local.X) < navio.HalfWid + 0.2f && MathF.Abs(local.Z) < navio.HalfLen && local.Y > -1 && local.Y < navio.DeckY + 0.4f;
                var antA = Vector3.Transform(prev - navio.Position, Matrix4x4.Transpose(navio.Rot));
                bool antes = MathF.Abs(antA.X) < navio.HalfWid + 0.2f && MathF.Abs(antA.Z) < navio.HalfLen && antA.Y > -1 && antA.Y < navio.DeckY + 0.4f;
                // A hit counts only when the ball was outside the box at prev, so a ball already
                // inside moves on without another hit.
                if (dentro && !antes) // só conta ao entrar no casco
                {
                    world.Estouros.Add(new Estouro(ball.Position, ball.Velocity, TipoDeEstouro.Casco, ball.OwnerId));
                    // The breach sound plays only when Casco.Fura reports true.
                    if (Casco.Fura(navio, ball.Position)) world.Toca(IdSom.RomboAbre, ball.Position);
                    world.Toca(IdSom.BalaNoCasco, ball.Position);
                    balls.RemoveAt(i); continue;
                }
            }
            // A guerra de piratas — o canhão também acerta o casco deles.
            if (ball.OwnerId != -100)
            {
                bool feriuPirata = false;
                foreach (var inimigoP in world.Piratas)
                {
                    var loc = Vector3.Transform(ball.Position - inimigoP.Position, Matrix4x4.Transpose(inimigoP.Rot));
                    bool dentroP = MathF.Abs(loc.X) < inimigoP.HalfWid + 0.2f && MathF.Abs(loc.Z) < inimigoP.HalfLen && loc.Y > -1 && loc.Y < inimigoP.DeckY + 0.4f;
                    var antP = Vector3.Transform(prev - inimigoP.Position, Matrix4x4.Transpose(inimigoP.Rot));
                    bool antesP = MathF.Abs(antP.X) < inimigoP.HalfWid + 0.2f && MathF.Abs(antP.Z) < inimigoP.HalfLen && antP.Y > -1 && antP.Y < inimigoP.DeckY + 0.4f;
                    if (!dentroP || antesP) continue;
                    world.Estouros.Add(new Estouro(ball.Position, ball.Velocity, TipoDeEstouro.Casco, ball.OwnerId));
                    switch (ball.Tipo) // cada bala faz o estrago dela
                    {
                        // Fire first tries to ignite 1.5 units above the impact; only if Ateia
                        // returns false is the hull holed.
                        case TipoBala.Fogo: if (!Fogos.Ateia(inimigoP, ball.Position + new Vector3(0, 1.5f, 0))) Casco.Fura(inimigoP, ball.Position); break;
                        // A Metralha ball holes the hull only when tick + list index is even, so
                        // only part of a spread makes holes.
                        case TipoBala.Metralha: if (((world.Tick + i) & 1) == 0) Casco.Fura(inimigoP, ball.Position); break;
                        // Chain shot sets MastroCaido to 18, zeroes every sail and cuts speed to
                        // 40%.
                        case TipoBala.Corrente: inimigoP.MastroCaido = Balas.MastroCaidoS; for (int si = 0; si < inimigoP.Sail.Length; si++) inimigoP.Sail[si] = 0; inimigoP.Speed *= 0.4f; break;
                        default: Casco.Fura(inimigoP, ball.Position); break;
                    }
                    // Max keeps any stronger shake that is already running. Metralha raises Abalo
                    // to at least 2.5, others to 1.5.
                    inimigoP.Abalo = MathF.Max(inimigoP.Abalo, ball.Tipo == TipoBala.Metralha ? 2.5f : 1.5f);
                    feriuPirata = true;
                    break;
                }
                if (feriuPirata) { balls.RemoveAt(i); continue; }
            }
            // A splash needs the ball at or below 0.05, falling, over terrain no higher than 0.35.
            // The splash is placed at y = 0.05.
            if (ball.Position.Y <= 0.05f && ball.Velocity.Y < 0 && world.TerrainAt(ball.Position.X, ball.Position.Z) <= 0.35f)
            {
                world.Estouros.Add(new Estouro(new Vector3(ball.Position.X, 0.05f, ball.Position.Z), ball.Velocity, TipoDeEstouro.Agua, ball.OwnerId));
                world.Toca(IdSom.BalaNaAgua, new Vector3(ball.Position.X, 0.05f, ball.Position.Z));
                balls.RemoveAt(i); continue;
            }
            // The step is split into samples about 0.45 apart, clamped to 1..8. For example, speed
            // 46 moves about 0.77 per tick, giving 1 + 1 = 2 samples.
            var seg = ball.Position - prev; int passos = Math.Clamp((int)(seg.Length() / 0.45f) + 1, 1, 8);
            bool naTerra = false;
            for (int k = 1; k <= passos; k++) // varre o passo em sub-passos contra a terra
            {
                var p = prev + seg * (k / (float)passos);
                // The first solid sample records the Terra impact at that sample, while the sound
                // plays at the ball's end position.
                if (!world.SolidoEm(p)) continue;
                world.Estouros.Add(new Estouro(p, ball.Velocity, TipoDeEstouro.Terra, ball.OwnerId));
                world.Toca(IdSom.BalaNaTerra, ball.Position);
                balls.RemoveAt(i);
                naTerra = true;
                break;
            }
            if (naTerra) continue;
            // Only a ball still flying gets its updated state written back to the list.
            balls[i] = ball; // a bala viva grava o passo
        }
    }
}
