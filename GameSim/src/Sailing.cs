/*
 * Runs one fixed 1/60 s step of a ship's handling, and resolves player collision against its hull.
 * Tick reads each player's input to steer, set the sails and work the anchor, and lets players
 * take free posts. It then pushes the hull off island terrain and derives a target speed from
 * wind, sail, anchor and damage. It moves and turns the ship, handles the mast and side ladders,
 * and finally carries deck players along with the ship. The ladder pass must come before the deck
 * pass, because the deck pass skips anyone the ladder pass marked OnLadder. CollideShip is a
 * separate per-player query in ship-local space that returns the supported deck height.
 */
using System.Numerics;

namespace GameSim;

/// <summary>
/// Per-cannon state. GunnerId -1 means the gun is free; Tick sets GunnerId and ManTick (the world
/// tick of taking the gun) when a player grabs it.
/// </summary>
public sealed class CannonState
{
    public float Yaw, Pitch;
    public int ReloadyAtTick;
    public byte Bala;
    public int GunnerId = -1;
    public int ManTick = -1;
}

/// <summary>
/// Manobras do navio: timão, velas, âncora, escadas e colisão do casco.
/// </summary>
public static class Sailing
{
    /// <summary>
    /// Reach for grabbing a post and for working the capstan, always compared as a squared
    /// distance.
    /// </summary>
    public const float BoardRange = 2.2f;

    public const float WheelRate  = 0.75f;
    /// <summary>
    /// The snap applies only with no steering input and |Wheel| ≤ 0.10. At 0.90 per second it moves
    /// 0.015 per tick, so a wheel at 0.10 recentres in 7 ticks.
    /// </summary>
    public const float WheelSnapZone = 0.10f;
    public const float WheelSnapRate = 0.90f;

    public const float MaxTrim = 1.15f;
    public const float TrimRate = 0.55f;

    /// <summary>
    /// A full open takes about 1.2 s (1/0.85) and a full furl about 4.5 s (1/0.22).
    /// </summary>
    public const float SailOpenRate = 0.85f, SailCloseRate = 0.22f;
    public const float ClimbRate = 2.1f;

    public const float CannonArc = 0.62f;
    public const float CannonPitchMin = -0.09f, CannonPitchMax = 0.52f;

    // velocidade inicial da bala
    public const float BallSpeed = 46f;
    /// <summary>
    /// 150 ticks is 2.5 s at the 1/60 step Tick uses.
    /// </summary>
    public const int ReloadTicks = 150;

    /// <summary>
    /// Tick also reuses 0.45 as the rebound factor in a rock crash and as how strongly hull damage
    /// cuts turning.
    /// </summary>
    public const float BonusVento = 0.45f;
    public const float RaioAbrigo = 60f;

    /// <summary>
    /// O que a vela de um mastro tira do vento: 1 sem ajuda, até 1 + BonusVento
    /// com o vento por trás da vela e a vela virada pra proa.
    /// </summary>
    public static float WindDrive(ShipState ship, Vector3 wind, int mast = 0)
    {
        // Builds a unit vector along the mast's trim yaw. The wind along it and that vector along
        // the bow are each floored at 0, multiplied and clamped to [0,1]. Example: a wind of
        // length 1 along +Z, with trim and bow also along +Z and VentoForca 1, gives 1.45. A sail
        // turned 90° from the bow gives 1.
        float yaw = ship.TrimYaw(mast);
        var to = new Vector3(MathF.Sin(yaw), 0, MathF.Cos(yaw));
        float met = Vector3.Dot(wind, to);
        float sopro = MathF.Max(0, met) * MathF.Max(0, Vector3.Dot(to, ship.Forward));
        return 1f + BonusVento * ship.VentoForca * Math.Clamp(sopro, 0f, 1f);
    }

    /// <summary>
    /// Abrigo das ilhas: mede o terreno mais alto em 8 direções até RaioAbrigo.
    /// 1 em mar aberto, 0 com terra alta por perto.
    /// </summary>
    public static float ForcaDoVento(SimWorld world, Vector3 pos)
    {
        // With no islands there is no shelter.
        if (world.Islands.Count == 0) return 1f;

        float acima = float.MinValue;
        // Samples terrain at distances 0, 30 and 60 along 8 bearings 45° apart (24 samples, the
        // centre repeated) and keeps the highest.
        for (int i = 0; i < 8; i++)
        {
            float bearing = i * MathF.PI / 4f;
            float sx = MathF.Sin(bearing), sz = MathF.Cos(bearing);
            for (int k = 0; k <= 2; k++)
            {
                float d = RaioAbrigo * k / 2f;
                float y = world.TerrainAt(pos.X + sx * d, pos.Z + sz * d);
                if (y > acima) acima = y;
            }
        }

        // The value is still float.MinValue only if every sample reported no terrain.
        if (acima <= float.MinValue) return 1f;
        // Maps the height as -height/14, clamped: terrain at -14 or lower gives 1, -7 gives 0.5,
        // and 0 or higher gives 0.
        return Math.Clamp(-acima / 14f, 0f, 1f);
    }

    public static float WindBonus(ShipState ship, Vector3 wind, int mast = 0)
        => WindDrive(ship, wind, mast) - 1f;

    /// <summary>
    /// Média, mastro por mastro, do pano aberto vezes o que o vento dá,
    /// com o bônus de vela das melhorias.
    /// </summary>
    public static float SailDrive(ShipState ship, Vector3 wind)
    {
        // Per mast, the upgrade bonus fills part of the gap below 1, so it has effect only when a
        // mast's drive is under 1. Example: two masts with Sail 1 and 0 and a drive of 1.45 each
        // average to 0.725.
        float drive = 0;
        for (int i = 0; i < ship.Sail.Length; i++)
        {
            float mast = WindDrive(ship, wind, i);
            mast += MathF.Max(0, 1f - mast) * Melhorias.BonusVela(ship);
            drive += ship.Sail[i] * mast;
        }
        return drive / ship.Sail.Length;
    }

    public static bool NearLadder(ShipState ship, PlayerState p)
    {
        // The transposed rotation inverts the ship rotation. |X| mirrors both sides onto one
        // ladder box of ±0.8 around LadderX+0.28, LadderZ, from 1.5 below to 2.8 above the ship
        // origin.
        var local = Vector3.Transform(p.Position - ship.Position, Matrix4x4.Transpose(ship.Rot));
        return MathF.Abs(MathF.Abs(local.X) - (ship.Spec.LadderX + 0.28f)) <= 0.8f
            && MathF.Abs(local.Z - ship.Spec.LadderZ) <= 0.8f
            && local.Y >= -1.5f && local.Y <= 2.8f;
    }

    public static void Tick(SimWorld world, ShipState ship, IReadOnlyDictionary<int, InputCommand> inputs)
    {
        float VelMaxDe(ShipState s) => s.Spec.MaxThrust * SimConfig.NavioEmpuxoMult;

        // Sets the player as standing at the ladder or nest pose just placed: zero velocity,
        // grounded, supported at the current height.
        void Agarra(PlayerState jogador)
        {
            jogador.Velocity = Vector3.Zero;
            jogador.State = MovementState.Grounded;
            jogador.SupportY = jogador.Position.Y;
        }

        // Every rate below is per second, applied as rate × dt.
        float dt = 1f / 60f;
        // This pose is read before the ship moves. Hull sampling and the deck pass use it, so deck
        // players are carried from the old pose to the new one.
        var shipPos = ship.Position;
        var rot = ship.Rot;

        // navio pirata: ninguém pega timão, velas, canhões nem âncora dele
        IReadOnlyDictionary<int, PlayerState> pessoas = ship.Pirata == null ? world.Players : SemJogadores;

        // escadas e convés valem pra todos os jogadores
        IReadOnlyDictionary<int, PlayerState> todos = world.Players;

        // Holds the player who left a post this tick, so the grab pass does not seat them again on
        // the same Interact press.
        int needsUngrab = -1;

        // timão
        if (ship.PilotId >= 0 && world.Players.TryGetValue(ship.PilotId, out var pilot))
        {
            // TryGetValue leaves pcmd at its default when the pilot sent no input.
            inputs.TryGetValue(ship.PilotId, out var pcmd);
            float side = pcmd.RawSide;
            // Side input beyond 0.25 turns the wheel at 0.75 turns/s, clamped to ±WheelTurns.
            // Without input the wheel keeps its angle unless it is within 0.10 of centre.
            if (MathF.Abs(side) > 0.25f)
                ship.Wheel = Math.Clamp(ship.Wheel + MathF.Sign(side) * WheelRate * dt,
                                        -ship.Spec.WheelTurns, ship.Spec.WheelTurns);
            else if (MathF.Abs(ship.Wheel) <= WheelSnapZone)
            {
                float step = WheelSnapRate * dt;
                // The last step lands exactly on 0 instead of overshooting.
                ship.Wheel = MathF.Abs(ship.Wheel) <= step ? 0f : ship.Wheel - MathF.Sign(ship.Wheel) * step;
            }

            if (pcmd.WasPressed(Buttons.Interact))
            {
                needsUngrab = ship.PilotId;
                ship.PilotId = -1;
                pilot.Position = ship.LocalToWorld(0, ship.Spec.HelmZ + 1.2f, 0);
                pilot.Velocity = Vector3.Zero;
                pilot.State = MovementState.Grounded;
                pilot.SupportY = pilot.Position.Y;
            }
        }
        else if (ship.PilotId >= 0 && !world.Players.ContainsKey(ship.PilotId))
            ship.PilotId = -1;

        // velas
        for (int i = 0; i < ship.RiggerId.Length; i++)
        {
            int who = ship.RiggerId[i];
            if (who < 0) continue;
            // A rigger whose player is gone frees the mast.
            if (!world.Players.TryGetValue(who, out var rigger)) { ship.RiggerId[i] = -1; continue; }

            inputs.TryGetValue(who, out var cmd);

            // a vela abre e fecha aos poucos, não é tudo ou nada
            float fwd = cmd.RawFwd;
            // Pulling back (negative forward) opens the sail and pushing forward furls it, both
            // past a 0.25 deadzone.
            if (MathF.Abs(fwd) > 0.25f)
                ship.Sail[i] = Math.Clamp(ship.Sail[i] + (fwd < 0 ? SailOpenRate : -SailCloseRate) * dt, 0f, 1f);

            // de lado vira a vela
            float side = -cmd.RawSide;
            if (MathF.Abs(side) > 0.25f)
                ship.SailAngle[i] = Math.Clamp(ship.SailAngle[i] + MathF.Sign(side) * TrimRate * dt, -1f, 1f);

            if (cmd.WasPressed(Buttons.Interact))
            {
                needsUngrab = who;
                ship.RiggerId[i] = -1;
                rigger.Position = ship.LocalToWorld(ship.Spec.Masts[i].RigX * TrimRate,
                                                    ship.Spec.Masts[i].Z + 1.6f, 0);
                rigger.Velocity = Vector3.Zero;
                rigger.State = MovementState.Grounded;
                rigger.SupportY = rigger.Position.Y;
            }
        }

        // pegar: o posto livre mais perto entre timão, velas e canhões, no botão de interagir
        foreach (var (who, p) in pessoas)
        {
            // Skips players who hold a post or just left one.
            if (who == needsUngrab || who == ship.PilotId || Array.IndexOf(ship.RiggerId, who) >= 0) continue;
            inputs.TryGetValue(who, out var cmd);
            // A grab needs an Interact press this tick and the player at least 0.4 above the ship
            // origin.
            if (!cmd.WasPressed(Buttons.Interact) || p.Position.Y < ship.Position.Y + 0.4f) continue;

            // Target codes are 0 for the helm, 1+j for mast j, 100+j for cannon j and -2 for the
            // capstan. The nearest within BoardRange wins, and ties go to the later test.
            float melhor = BoardRange * BoardRange;
            int alvo = -1;
            void Testa(Vector3 pos, int quem) { float d = Vector3.DistanceSquared(p.Position, pos); if (d <= melhor) { melhor = d; alvo = quem; } }

            if (ship.PilotId < 0) Testa(ship.HelmWorld, 0);
            for (int j = 0; j < ship.RiggerId.Length; j++) if (ship.RiggerId[j] < 0)
                Testa(ship.RigWorld(j), 1 + j);
            for (int j = 0; j < ship.Cannons.Length; j++) if (ship.Cannons[j].GunnerId < 0)
                Testa(ship.CannonWorld(j), 100 + j);
            // perto do molinete não se pega nada: ele é da âncora
            Testa(ship.CapstanWorld, -2);

            // A nearest capstan (-2) or no target (-1) assigns nothing.
            if (alvo == 0) ship.PilotId = who;
            else if (alvo >= 100) { ship.Cannons[alvo - 100].GunnerId = who; ship.Cannons[alvo - 100].ManTick = world.Tick; }
            else if (alvo >= 1) ship.RiggerId[alvo - 1] = who;
        }

        // âncora: segurar interagir perto do molinete, mais perto dele que do
        // timão e das velas
        bool crew = false;
        foreach (var (who, p) in pessoas)
        {
            if (who == ship.PilotId || Array.IndexOf(ship.RiggerId, who) >= 0) continue;
            inputs.TryGetValue(who, out var cmd);
            // Interact must be held, with the player at or above the ship origin.
            if (!cmd.IsHeld(Buttons.Interact) || p.Position.Y < ship.Position.Y) continue;

            // The capstan must be within reach and no farther than the helm or any mast post;
            // otherwise the hold counts for those.
            float dC = Vector3.DistanceSquared(p.Position, ship.CapstanWorld);
            if (dC > BoardRange * BoardRange) continue;
            if (dC > Vector3.DistanceSquared(p.Position, ship.HelmWorld)) continue;
            bool nearWheel = false;
            for (int i = 0; i < ship.RiggerId.Length; i++)
                if (dC > Vector3.DistanceSquared(p.Position, ship.RigWorld(i))) nearWheel = true;
            if (nearWheel) continue;

            if (cmd.WasPressed(Buttons.Interact))
            {
                // A fresh press picks the goal from the current depth. At 0.5 or deeper it raises
                // fully to 0; otherwise it drops fully to 1. AnchorDe records that goal for when
                // the crew lets go.
                ship.AnchorRaising = ship.Anchor >= 0.5f;
                ship.AnchorDe = ship.AnchorRaising ? 0f : 1f;
            }
            crew = true;
            // One crew member is enough; later players are not checked.
            break;
        }

        // sem ninguém no molinete, a âncora segue até onde foi mandada
        if (crew)
        {
            // The splash plays only on the tick a dropping anchor first reaches 1.
            if (!ship.AnchorRaising && ship.Anchor < 1f && ship.Anchor + ship.Spec.AnchorDropRate * dt >= 1f)
                world.Toca(IdSom.AncoraNagua, ship.Position, 0, 1f);
            ship.Anchor = ship.AnchorRaising
                ? MathF.Max(0f, ship.Anchor - ship.Spec.AnchorRaiseRate * Melhorias.FatorAncora(ship) * dt)
                : MathF.Min(1f, ship.Anchor + ship.Spec.AnchorDropRate * dt);
            // Reaching either end clears the goal to -1, which stops the unattended branch.
            if (ship.Anchor <= 0f || ship.Anchor >= 1f) ship.AnchorDe = -1f;
        }
        else if (ship.AnchorDe >= 0f && MathF.Abs(ship.Anchor - ship.AnchorDe) > 0.001f)
        {
            // Unattended, the anchor moves toward AnchorDe at the drop rate × 0.55 or the raise
            // rate × 0.75. The raise here does not use the capstan upgrade factor.
            float r = (ship.AnchorDe > ship.Anchor ? ship.Spec.AnchorDropRate * TrimRate : ship.Spec.AnchorRaiseRate * WheelRate) * dt;
            ship.Anchor = ship.AnchorDe > ship.Anchor
                ? MathF.Min(ship.AnchorDe, ship.Anchor + r)
                : MathF.Max(ship.AnchorDe, ship.Anchor - r);
            if (ship.Anchor > 0.02f && ship.Anchor < 0.98f)
                world.Toca(IdSom.CorrenteDaAncora, ship.Position, 0, TrimRate);
        }

        // casco contra a ilha: amostras na proa, na popa e nos dois bordos
        if (world.Islands.Count > 0)
        {
            float fundoCasco = shipPos.Y - 1f;
            var push = Vector3.Zero;
            int contatos = 0;
            bool pedra = false;

            // Each touching sample adds a horizontal push from the sample point toward the ship
            // centre, weighted by the terrain's rise above the keel line, capped at 1.5. Terrain
            // more than 0.6 above the origin marks rock.
            void Amostra(float px, float pz)
            {
                var pp = shipPos + Vector3.Transform(new Vector3(px, 0, pz), rot);
                float y = world.TerrainAt(pp.X, pp.Z);
                // float.MinValue marks a point with no terrain.
                if (y <= float.MinValue || y <= fundoCasco) return;

                contatos++;
                if (y > shipPos.Y + 0.6f) pedra = true;

                var afasta = new Vector3(shipPos.X - pp.X, 0, shipPos.Z - pp.Z);
                float m = afasta.Length();
                if (m > .05f) push += afasta / m * MathF.Min(y - fundoCasco, 1.5f);
            }

            // Samples just past the bow and stern, then pairs at the hull half-width every 1.5
            // units. Example: HalfLen 6 gives z = -5 … 5.5, which is 16 side samples plus 2.
            Amostra(0, ship.HalfLen + .3f);
            Amostra(0, -ship.HalfLen - .2f);
            for (float x = -ship.HalfLen + 1f; x < ship.HalfLen; x += 1.5f)
            {
                float hw = ShipHull.Meia(ship.Spec, x);
                Amostra(hw, x);
                Amostra(-hw, x);
            }

            if (contatos > 0)
            {
                // When the pushes cancel out, the ship backs off opposite its bow.
                var dir = push.LengthSquared() > 1e-6f ? Vector3.Normalize(push) : -ship.Forward;
                // The step grows with up to 4 contacts. Example: 3 rock contacts move the ship
                // 0.165 this tick.
                float passo = (pedra ? 0.055f : 0.022f) * MathF.Min(contatos, 4);
                ship.Position += dir * passo;

                // a velocidade contra a ilha se perde e o bico gira pra fora
                float bateu = Vector3.Dot(ship.Forward * ship.Speed, -dir);
                if (bateu > 0)
                {
                    float deFrente = Vector3.Dot(ship.Forward, -dir);
                    if (pedra && bateu > .3f)
                    {
                        // Rock hit faster than 0.3 throws the ship backwards at 45% of the impact
                        // speed, at least 1.6. Example: an impact of 5 gives -2.25.
                        ship.Speed = -MathF.Max(bateu * BonusVento, 1.6f);
                        ship.Position += dir * 0.35f;
                        ship.BatidaNoTick = world.Tick;
                        ship.BatidaForca = bateu;
                        // rombo no casco numa batida de frente e pra valer
                        if (deFrente > .5f && bateu > 1.5f && ship.Abalo <= 0f)
                        {
                            // A breach needs a bow-on hit (within 60°, cosine > 0.5) faster than
                            // 1.5, and no breach opens while Abalo is above 0. The point sits 0.7
                            // of the half-length forward and 0.5 down.
                            ship.Abalo = 3f;
                            var ponto = ship.Position + Vector3.Transform(new Vector3(0, -0.5f, ship.HalfLen * .7f), ship.Rot);
                            // While Prevendo is set, the hull is not changed.
                            if (!world.Prevendo && Casco.Fura(ship, ponto))
                                world.Toca(IdSom.RomboAbre, ponto, 0, 1f);
                        }
                    }
                    else
                        ship.Speed *= 1f - .09f * MathF.Min(contatos, 4);

                    // Turns the bow away from the ground in both the rock and sand cases, scaled
                    // by impact speed capped at 3.
                    ship.Yaw += Vector3.Dot(ship.Right, dir) * .012f * MathF.Min(bateu, 3f);
                }
            }

            // raspando pedra por muito tempo desgasta o casco
            if (contatos > 0 && pedra) ship.RaspandoPedra += dt;
            else ship.RaspandoPedra = MathF.Max(0, ship.RaspandoPedra - dt * 2);
            // After 0.7 s of continuous rock scraping, the hull wears every tick. The timer drains
            // at twice the rate it fills, and pirate ships are not worn.
            if (ship.RaspandoPedra > 0.7f)
            {
                if (ship.Pirata == null)
                {
                    if (!world.Prevendo) Casco.Desgasta(ship, 0.024f * dt);
                    world.Toca(IdSom.Encalha, ship.Position, 0, 1f);
                }
            }

            // Encalhado means sand only; any rock sample makes it false.
            ship.Encalhado = contatos > 0 && !pedra;
            if (ship.Encalhado && ship.Pirata == null && MathF.Abs(ship.Speed) > .8f)
            {
                // encalhado na areia em marcha também desgasta
                if (!world.Prevendo) Casco.Desgasta(ship, 0.012f * dt);
                world.Toca(IdSom.Encalha, ship.Position, 0, 1f);
            }
        }

        // força do vento no lugar do navio, suavizada de um tick pro outro
        float achado = ForcaDoVento(world, ship.Position) * Mundo.VentoNaBorda(ship.Position.X, ship.Position.Z);
        // Each tick closes 2% of the gap (1.2/60). Example: going from 0 toward 1 passes 0.5 after
        // about 35 ticks.
        ship.VentoForca += (achado - ship.VentoForca) * MathF.Min(1f, 1.2f * dt);

        var oceanFrame = world.OceanWeather.FrameAt(world.Tick);
        // The wind vector keeps the frame's 2D direction length, which WindDrive uses as a
        // magnitude.
        var wind = new Vector3(oceanFrame.WindDirection.X, 0f, oceanFrame.WindDirection.Y);

        if (ship.MastroCaido > 0f)
        {
            // Counts down in seconds and zeroes every sail each tick until it ends, so the sails
            // must be reopened afterwards.
            ship.MastroCaido = MathF.Max(0f, ship.MastroCaido - dt);
            // com o mastro caído as velas ficam recolhidas
            for (int i = 0; i < ship.Sail.Length; i++) ship.Sail[i] = 0;
        }
        // encalhado, destruído ou sem mastro: sem empuxo
        float velAlvo = ship.Encalhado || ship.Desgaste >= 1f || ship.MastroCaido > 0f
            ? 0f
            : VelMaxDe(ship) * SailDrive(ship, wind) * (1f - ship.Anchor) * Casco.FatorDeEmpuxo(ship);
        velAlvo *= Mundo.EmpuxoDoPano(ship.Position.X, ship.Position.Z);
        // The hull damage fraction cuts the target by up to 55%. Example: Fracao 0.5 gives ×
        // 0.725.
        float rasgo = Casco.Fracao(ship);
        velAlvo *= 1f - TrimRate * rasgo;

        // Each tick closes Accel × inertia multiplier / 60 of the gap to the target.
        ship.Speed += (velAlvo - ship.Speed) * ship.Spec.Accel * SimConfig.NavioInerciaMult * dt;

        if (ship.Encalhado)
        {
            // On sand, speed shrinks by e^(-0.1) ≈ 0.905 per tick, and anything below 0.4,
            // including a negative rebound, snaps to 0.
            ship.Speed *= MathF.Exp(-6f * dt);
            if (ship.Speed < 0.4f) ship.Speed = 0;
        }
        // Above 0.6 anchor, drag grows linearly up to a factor of e^(-7/60) per tick when fully
        // down.
        if (ship.Anchor > 0.6f)
            ship.Speed *= MathF.Exp(-7f * (ship.Anchor - 0.6f) / 0.4f * dt);

        // o giro cresce com a marcha e cai com o rasgo do casco
        ship.Yaw -= ship.Wheel / ship.Spec.WheelTurns * ship.Spec.TurnRate
                  * (0.25f + WheelRate * ship.Speed / VelMaxDe(ship))
                  * (1f - BonusVento * rasgo)
                  * Casco.FatorDeGiro(ship)
                  * Melhorias.FatorTimao(ship) * dt;
        // The turn above scales from 0.25 at rest to 1.0 at full speed. The move then follows the
        // updated heading.
        ship.Position += ship.Forward * ship.Speed * dt;
        OceanBuoyancy.Tick(world, ship, oceanFrame, dt);

        // Ladders are placed against the new pose.
        var inv = Matrix4x4.Transpose(ship.Rot);

        // escadas: a do mastro e a do costado. Antes do laço do convés, que
        // leria o estado de escada.
        foreach (var (who, player) in todos)
        {
            // OnLadder is cleared for everyone and set again only where a player stays on a
            // ladder. The previous value lets a player hold on without climbing input.
            bool estavaNaEscada = player.OnLadder;
            player.OnLadder = false;

            if (who == ship.PilotId || Array.IndexOf(ship.RiggerId, who) >= 0) continue;

            inputs.TryGetValue(who, out var cmd);
            var local = Vector3.Transform(player.Position - ship.Position, inv);

            float vert = cmd.RawFwd;
            bool climbing = MathF.Abs(vert) > 0.25f;

            // pular na escada salta pra longe dela
            if (estavaNaEscada && cmd.WasPressed(Buttons.Jump))
            {
                // Pushes opposite the facing, which on a ladder points at the rungs: 2.4 out and
                // 0.75 of jump speed up. The 30-tick cooldown (0.5 s) keeps the ladder from
                // catching the player at once.
                var encosta = new Vector3(MathF.Sin(player.FacingYaw), 0, MathF.Cos(player.FacingYaw));
                player.Velocity = -encosta * 2.4f + Vector3.UnitY * (SimConfig.JumpVelocity * WheelRate);
                player.State = MovementState.Airborne;
                player.LadderCooldownTick = world.Tick + 30;
                continue;
            }

            if (world.Tick < player.LadderCooldownTick) continue;

            // escada do mastro, na face de ré, do convés até o cesto
            int mastAcha = -1;
            for (int mi = 0; mi < ship.Spec.Masts.Length; mi++)
            {
                var m = ship.Spec.Masts[mi];
                // The mast ladder box spans 0.42 around the centreline, the 1-unit band behind the
                // mast's Z, and from the deck up to just under the nest.
                if (MathF.Abs(local.X) <= 0.42f
                    && local.Z >= m.Z - 1.05f
                    && local.Z <= m.Z - 0.05f
                    && local.Y >= ship.DeckY - 0.1f
                    && local.Y <= m.NestY - 0.1f)
                { mastAcha = mi; break; }
            }

            if (mastAcha >= 0)
            {
                var m = ship.Spec.Masts[mastAcha];
                float deb = ship.DeckY + 0.3f;
                // Up input or no input keeps a player on. Down input holds only while above deck +
                // 0.3, so climbing down to the foot releases the player.
                if ((climbing || estavaNaEscada) && (!climbing || vert > 0 || local.Y >= deb))
                {
                    if (!estavaNaEscada) player.LadderY = local.Y;
                    if (climbing) player.LadderY += (vert > 0 ? 2.3f : -2.6f) * dt;
                    // Passing 0.2 under the nest sets the player on top; OnLadder stays false
                    // there.
                    if (player.LadderY > m.NestY - 0.2f)
                    {
                        player.Position = ship.Position + Vector3.Transform(
                            new Vector3(0, m.NestY + 0.11f, m.Z), ship.Rot);
                    }
                    else
                    {
                        player.LadderY = MathF.Max(player.LadderY, ship.DeckY - 0.05f);
                        player.Position = ship.Position + Vector3.Transform(
                            new Vector3(0, player.LadderY, m.Z - 0.305f - SimConfig.PlayerRadius - .03f), ship.Rot);
                        player.OnLadder = true;
                        player.FacingYaw = ship.Yaw;
                    }
                    Agarra(player);
                }
                // Inside a mast box, the side ladder is never checked.
                continue;
            }

            float reach = ship.Spec.LadderX + 0.085f + SimConfig.PlayerRadius + 0.03f;
            var sideLocal = local.X >= 0 ? new Vector3(1, 0, 0) : new Vector3(-1, 0, 0);
            // side equals |X|, measured out along whichever side the player is on.
            float side = Vector3.Dot(local, sideLocal);
            bool against =
                MathF.Abs(side - reach) <= 0.8f &&
                MathF.Abs(local.Z - ship.Spec.LadderZ) <= 0.8f &&
                local.Y >= -1.5f &&
                local.Y <= 2.8f;

            if (!against) continue;
            if (!climbing && !estavaNaEscada) continue;
            // a escada do costado só se pega do lado de fora do casco
            if (!estavaNaEscada && MathF.Abs(local.X) < ship.HalfWid) continue;

            if (!estavaNaEscada) player.LadderY = MathF.Max(local.Y, -1.15f);
            if (climbing) player.LadderY += (vert > 0 ? ClimbRate : -2.4f) * dt;

            // Above 2.42 the player is set on the deck 2.05 out on that side, which ends the
            // climb.
            if (player.LadderY > 2.42f)
            {
                player.Position = ship.Position + Vector3.Transform(
                    new Vector3(sideLocal.X * 2.05f, ship.DeckY + .05f, ship.Spec.LadderZ), ship.Rot);
            }
            else
            {
                player.LadderY = MathF.Max(player.LadderY, -1.15f);
                player.Position = ship.Position + Vector3.Transform(
                    new Vector3(sideLocal.X * reach, player.LadderY, ship.Spec.LadderZ), ship.Rot);
                player.OnLadder = true;

                // Right × minus the side sign points toward the hull, so the climber faces the
                // rungs.
                var localFacing = ship.Right * -sideLocal.X;
                player.FacingYaw = MathF.Atan2(localFacing.X, localFacing.Z);
            }

            Agarra(player);
        }

        // quem está no convés vai junto com o navio; timoneiro e gajeiros
        // ficam presos aos postos
        var rotT = Matrix4x4.Transpose(rot);
        foreach (var (who, player) in todos)
        {
            // The pilot and riggers are pinned to their posts every tick and face the bow.
            int rigger = Array.IndexOf(ship.RiggerId, who);
            if (who == ship.PilotId || rigger >= 0)
            {
                player.Position = who == ship.PilotId ? ship.HelmWorld : ship.RigWorld(rigger);
                player.Velocity = Vector3.Zero;
                player.State = MovementState.Grounded;
                player.SupportY = player.Position.Y;
                player.FacingYaw = ship.Yaw;
                continue;
            }
            if (player.OnLadder) continue;

            var pl = Vector3.Transform(player.Position - shipPos, rotT);
            // A swimmer is taken aboard only from inside the hull volume, which ends swimming and
            // resets the submerged count.
            if (player.Swimming)
            {
                if (!ShipState.DentroDoCascoLocal(ship, pl)) continue;
                player.Swimming = false;
                player.Submerged = false;
                player.SubmergedTicks = 0;
            }
            // The deck area is the hull box padded 0.35 sideways and 0.5 lengthwise, plus a
            // 1.6-wide strip from the bow out to Z 13.2.
            bool noConves = (MathF.Abs(pl.X) < 0.8f && pl.Z > ship.HalfLen && pl.Z <= 13.2f)
                         || (!(MathF.Abs(pl.X) > ship.HalfWid + .35f) && !(MathF.Abs(pl.Z) > ship.HalfLen + .5f));
            if (!noConves || pl.Y < -3.5f || pl.Y > 12.6f) continue;

            // Horizontal carry always applies. Y follows only for grounded players within 0.15 of
            // their support, so jumping players keep their own height.
            var p = ship.Position + Vector3.Transform(pl, ship.Rot);
            player.Position.X = p.X;
            player.Position.Z = p.Z;
            if (player.State == MovementState.Grounded &&
                MathF.Abs(player.Position.Y - player.SupportY) <= 0.15f)
            {
                player.Position.Y = p.Y;
                player.SupportY = p.Y;
            }
        }
    }

    /// <summary>
    /// An empty map, so the post, sail and anchor passes see no players on pirate ships.
    /// </summary>
    static readonly IReadOnlyDictionary<int, PlayerState> SemJogadores = new Dictionary<int, PlayerState>();

    /// <summary>
    /// Se o jogador cabe em pé em cima da altura <paramref name="topo"/>, sem
    /// nenhum sólido do navio no espaço da cabeça.
    /// </summary>
    static bool CabeEmCima(ShipState ship, Vector3 lp, float topo)
    {
        // Tests a 0.02 circle against each solid that overlaps the body's height band above topo.
        // The 0.02 slack ignores solids whose top is at topo, such as the candidate itself.
        var em = new Vector3(lp.X, topo, lp.Z);
        foreach (var s in ship.LocalSolids)
        {
            if (s.Max.Y <= topo + .02f || s.Min.Y >= topo + SimConfig.PlayerHeight) continue;
            if (s.OverlapsCircleXZ(em, .02f)) return false;
        }
        return true;
    }

    static bool DentroDaPegada(ShipState ship, Vector3 lp)
        => MathF.Abs(lp.Z) <= ship.HalfLen && MathF.Abs(lp.X) <= ShipHull.Meia(ship.Spec, lp.Z);

    /// <summary>
    /// This is the footprint shrunk by the player radius: the player is well inside the hull.
    /// </summary>
    static bool DentroComFolga(ShipState ship, Vector3 lp)
        => MathF.Abs(lp.Z) <= ship.HalfLen - SimConfig.PlayerRadius
        && MathF.Abs(lp.X) <= ShipHull.Meia(ship.Spec, lp.Z) - SimConfig.PlayerRadius;

    /// <summary>Colisão do jogador com os sólidos do navio. Devolve o Y apoiado
    /// se estiver em cima de algum, senão float.MinValue.</summary>
    public static float CollideShip(ShipState ship, PlayerState p)
    {
        var rot = ship.Rot;
        var inv = Matrix4x4.Transpose(rot);

        var lp = Vector3.Transform(p.Position - ship.Position, inv);

        // Outside a loose box around the ship there is no contact, and the hold flag is cleared.
        if (MathF.Abs(lp.X) > ship.HalfWid + 2.0f || lp.Z < -(ship.HalfLen + 3.5f)
            || lp.Z > 13.2f
            || lp.Y > 13f || lp.Y < -3.5f)
        {
            p.NoPorao = false;
            return float.MinValue;
        }

        // no porão o jogador fica dentro do casco: se saiu, volta pras tábuas
        if (p.NoPorao && !p.OnLadder && !DentroDaPegada(ship, lp))
        {
            // A player in the hold who has left the footprint is clamped back inside: half-width
            // minus radius (at least 0.25), and 0.25 inside each end. Horizontal velocity is then
            // zeroed.
            float meia = MathF.Max(.25f, ShipHull.Meia(ship.Spec,
                Math.Clamp(lp.Z, -ship.HalfLen, ship.HalfLen)) - SimConfig.PlayerRadius);
            lp.X = Math.Clamp(lp.X, -meia, meia);
            lp.Z = Math.Clamp(lp.Z, -(ship.HalfLen - .25f), ship.HalfLen - .25f);
            var desloca = ship.Position + Vector3.Transform(lp, rot);
            p.Position.X = desloca.X;
            p.Position.Z = desloca.Z;
            p.Velocity.X = 0;
            p.Velocity.Z = 0;
        }

        var before = lp;
        var vel = Vector3.Transform(p.Velocity, inv);
        // The step-up window is the larger of StepUpHeight and this tick's fall plus 0.12.
        // Example: falling at 30 gives 0.62, so a fast fall still lands on a top it would pass in
        // one tick.
        float w = MathF.Max(SimConfig.StepUpHeight, -vel.Y * (1f / 60f) + .12f);
        float deck = float.MinValue;
        bool preso = false;

        foreach (var s in ship.LocalSolids)
        {
            if (!s.OverlapsCircleXZ(lp, SimConfig.PlayerRadius)) continue;
            // A top within the window with headroom is a floor candidate; the highest one whose
            // box, widened by ApoioMargem, contains the centre becomes the deck. Any other
            // overlapping solid is a wall and pushes the player out.
            if (s.Max.Y <= lp.Y + w && CabeEmCima(ship, lp, s.Max.Y))
            {
                float margem = SimConfig.ApoioMargem;
                if (s.Max.Y > deck && lp.X >= s.Min.X - margem && lp.X <= s.Max.X + margem
                    && lp.Z >= s.Min.Z - margem && lp.Z <= s.Max.Z + margem)
                    deck = s.Max.Y;
            }
            else if (s.ResolveCircle(ref lp, SimConfig.PlayerRadius, SimConfig.PlayerHeight, out var n))
            {
                preso = true;
                var nw = Vector3.TransformNormal(n, rot);
                // Removes only the horizontal velocity moving into the wall, using the normal
                // turned to world space.
                var rel = -(p.Velocity.X * nw.X + p.Velocity.Z * nw.Z);
                if (rel > 0)
                {
                    p.Velocity.X += nw.X * rel;
                    p.Velocity.Z += nw.Z * rel;
                }
            }
        }

        if (preso)
        {
            // uma parede não empurra pra fora do casco quem estava bem dentro dele
            if (!p.OnLadder && DentroComFolga(ship, before) && !DentroDaPegada(ship, lp))
                lp = before;
            var desloca = ship.Position + Vector3.Transform(lp, rot);
            p.Position.X = desloca.X;
            p.Position.Z = desloca.Z;
        }

        var spec = ship.Spec;
        // The player is in the hold when inside the footprint with radius + 0.05 margin, below
        // floor - 0.25 and above bottom - 0.25, and not on a ladder.
        p.NoPorao = !p.OnLadder && MathF.Abs(lp.Z) <= ship.HalfLen
                 && MathF.Abs(lp.X) < ShipHull.Meia(spec, lp.Z) - SimConfig.PlayerRadius - .05f
                 && lp.Y < ShipHull.Piso(spec, lp.Z) - .25f && lp.Y > ShipHull.Fundo(spec, lp.Z) - .25f;

        if (deck == float.MinValue) return float.MinValue;
        // The local deck height is turned back to a world Y.
        return (ship.Position + Vector3.Transform(new Vector3(lp.X, deck, lp.Z), rot)).Y;
    }
}
