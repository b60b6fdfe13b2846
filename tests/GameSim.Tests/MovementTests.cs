using System.Numerics;
using GameSim;

namespace GameSim.Tests;

/// <summary>
/// Movement.Step through SimWorld.Step, on the cradle island built as the server builds it, with
/// InputCommands as a client sends them (a press arrives on one tick only, held buttons repeat).
/// </summary>
public class MovementTests
{
    const int Semente = 140140;

    /// <summary>The berço as Server builds it, built once; the tests only read its terrain.</summary>
    static readonly Lazy<Island> Berco = new(() =>
    {
        var forma = FormaDoMundo.DoSimConfig();
        Mundo.Aplica(in forma);
        var ficha = Arquipelago.FichaDoBerco(Semente);
        return new Island(ficha.Semente, ficha.Centro, ficha.Raio, ficha.Papel, Semente);
    });

    static SimWorld NovoMundo(bool comIlha = true)
    {
        var w = new SimWorld
        {
            SementeDoMundo = Semente, Forma = FormaDoMundo.DoSimConfig(), GroundY = -1000f, KillY = float.MinValue,
        };
        w.ConfigureOcean(Semente, OceanPreset.Normal, 0f);
        if (comIlha) w.Islands.Add(Berco.Value);
        return w;
    }

    /// <summary>Joins a player at a spot and lets it settle, as after a join.</summary>
    static PlayerState Entra(SimWorld w, Vector3 onde)
    {
        var p = w.AddPlayer(1, onde);
        p.SpawnPosition = p.Position;
        Passos(w, 20, default);
        return p;
    }

    /// <summary>n ticks of the same input; its Pressed edges go only on the first.</summary>
    static void Passos(SimWorld w, int n, InputCommand cmd, Action? aCada = null)
    {
        var inputs = new Dictionary<int, InputCommand>();
        for (int i = 0; i < n; i++)
        {
            inputs[1] = cmd;
            w.Step(inputs);
            cmd.Pressed = Buttons.None;
            aCada?.Invoke();
        }
    }

    static InputCommand Anda(Vector3 dir, Buttons held = Buttons.None, Buttons pressed = Buttons.None)
        => new() { MoveX = dir.X, MoveZ = dir.Z, Held = held | pressed, Pressed = pressed };

    /// <summary>
    /// The first strip of the berço three columns wide and <paramref name="n"/> long, along the
    /// grid's X, whose rows of heights each satisfy <paramref name="serve"/> and with no plant
    /// solid near it. Returns the first column's centre on its ground and the unit direction
    /// along the strip.
    /// </summary>
    static (Vector3 inicio, Vector3 dir) Faixa(int n, Func<float[], bool> serve)
    {
        var il = Berco.Value;
        var h = new float[n];
        var plantas = new List<Aabb>();
        for (int iz = 1; iz < il.Lado - 1; iz++)
            for (int ix = 0; ix + n <= il.Lado; ix++)
            {
                bool ok = true;
                for (int dz = -1; dz <= 1 && ok; dz++)
                {
                    for (int k = 0; k < n; k++)
                    {
                        var c = il.CellWorld(ix + k, iz + dz);
                        h[k] = il.HeightAt(c.X, c.Z);
                    }
                    ok = serve(h);
                }
                if (!ok) continue;
                var a = il.CellWorld(ix, iz);
                float y = il.HeightAt(a.X, a.Z);
                plantas.Clear();
                for (int k = 0; k < n; k++)
                    il.SolidosVegPerto(a.X + k * 0.5f, a.Z, plantas, y - 3f, y + 3f);
                if (plantas.Exists(s => s.Max.X > a.X - 1f && s.Min.X < a.X + n * 0.5f + 0.5f
                                        && s.Max.Z > a.Z - 1f && s.Min.Z < a.Z + 1f))
                    continue;
                return (new Vector3(a.X, y, a.Z), Vector3.Normalize(il.CellWorld(ix + 1, iz) - a));
            }
        throw new InvalidOperationException("no such strip on the berço");
    }

    static bool Plano(float[] h, int de, int ate, float y)
    {
        for (int k = de; k < ate; k++) if (h[k] != y) return false;
        return true;
    }

    static float Ao(Vector3 dir, Vector3 de, Vector3 p) => Vector3.Dot(p - de, dir);

    [Fact]
    public void JogadorDoServidorNasceEmPeEAndaPeloBerco()
    {
        var il = Berco.Value;
        var w = NovoMundo();
        // FindSpawnPoint of the server: beside the port's centre, or the island's, 0.6 above ground.
        var cais = il.Porto is Porto porto ? porto.Centro + new Vector3(2f, 0f, 2f) : il.Center;
        var p = Entra(w, new Vector3(cais.X, il.HeightAt(cais.X, cais.Z) + 0.6f, cais.Z));
        Assert.Equal(MovementState.Grounded, p.State);
        Assert.Equal(p.SupportY, p.Position.Y, 3);

        var (inicio, dir) = Faixa(16, h => h[0] > 1f && Plano(h, 0, 16, h[0]));
        p.Position = inicio + new Vector3(0f, 0.05f, 0f);
        Passos(w, 20, default);
        // The stick pulls the body up to speed at GroundAccel.
        Passos(w, 1, Anda(dir));
        Assert.Equal(SimConfig.GroundAccel * SimConfig.Dt, new Vector2(p.Velocity.X, p.Velocity.Z).Length(), 3);
        Passos(w, 29, Anda(dir));
        Assert.Equal(MovementState.Grounded, p.State);
        Assert.Equal(inicio.Y, p.Position.Y, 3);
        Assert.InRange(Ao(dir, inicio, p.Position), 2.5f, 3.5f);
        Assert.Equal(MathF.Atan2(dir.X, dir.Z), p.FacingYaw, 3);

        // Let go: GroundAccel stops the body within a quarter of a metre.
        var solto = p.Position;
        Passos(w, 20, default);
        Assert.InRange(Vector3.Distance(solto, p.Position), 0f, 0.3f);
        Assert.Equal(0f, new Vector2(p.Velocity.X, p.Velocity.Z).Length(), 3);
    }

    [Fact]
    public void QuemFicaDentroDoChaoSaiEmCimaDele()
    {
        // The island is built around a player who stood on the water there, as Residencia brings it.
        var w = NovoMundo(comIlha: false);
        var (chao, _) = Faixa(3, h => h[0] > 3f && Plano(h, 0, 3, h[0]));
        var p = w.AddPlayer(1, chao with { Y = 0.1f });
        w.Islands.Add(Berco.Value);
        Passos(w, 20, default);
        Assert.Equal(MovementState.Grounded, p.State);
        Assert.Equal(chao, p.Position);
    }

    [Fact]
    public void ParedeDeDoisBlocosParaOCorpo()
    {
        var (inicio, dir) = Faixa(7, h => h[0] > 1f && Plano(h, 0, 6, h[0]) && h[6] >= h[0] + 1f);
        var w = NovoMundo();
        var p = Entra(w, inicio + new Vector3(0f, 0.05f, 0f));
        Passos(w, 90, Anda(dir));
        // The wall face, two cells high, is 5.5 columns ahead; the body stops its radius short of
        // it.
        Assert.InRange(Ao(dir, inicio, p.Position), 2.75f - 0.36f - 0.2f, 2.75f - 0.35f);
        Assert.Equal(inicio.Y, p.Position.Y, 3);
        Assert.Equal(MovementState.Grounded, p.State);
        Assert.True(p.TouchingWall);
        Assert.Equal(-dir.X, p.WallNormal.X, 3);
        Assert.Equal(-dir.Z, p.WallNormal.Z, 3);
    }

    [Fact]
    public void SobeUmBlocoAndando()
    {
        var (inicio, dir) = Faixa(12, h => h[0] > 1f && Plano(h, 0, 6, h[0])
            && Plano(h, 6, 12, h[0] + 0.5f));
        var w = NovoMundo();
        var p = Entra(w, inicio + new Vector3(0f, 0.05f, 0f));
        Passos(w, 45, Anda(dir));
        Assert.True(Ao(dir, inicio, p.Position) > 3.2f);
        Assert.Equal(inicio.Y + 0.5f, p.Position.Y, 3);
        Assert.Equal(MovementState.Grounded, p.State);

        // Back down: the feet keep to the lower ground instead of falling off the block.
        bool caiu = false;
        Passos(w, 45, Anda(-dir), () => caiu |= p.State != MovementState.Grounded);
        Assert.False(caiu);
        Assert.Equal(inicio.Y, p.Position.Y, 3);
    }

    [Fact]
    public void EscalaAParedeAltaESobePelaBorda()
    {
        var (inicio, dir) = Faixa(8, h => h[0] > 1f && Plano(h, 0, 6, h[0])
            && h[6] >= h[0] + 2.5f && h[6] <= h[0] + 4f && Plano(h, 6, 8, h[6]));
        var il = Berco.Value;
        var cima = inicio + dir * 3.25f;
        float topo = il.HeightAt(cima.X, cima.Z);
        var w = NovoMundo();
        var p = Entra(w, inicio + new Vector3(0f, 0.05f, 0f));
        Passos(w, 40, Anda(dir));
        Assert.True(p.TouchingWall);

        // Jump at the wall holding Jump and the stick into it: the jump lifts, the climb goes on
        // and the climb-over puts the feet on the top.
        bool escalou = false;
        var inputs = new Dictionary<int, InputCommand> { [1] = Anda(dir, Buttons.None, Buttons.Jump) };
        for (int i = 0; i < 150 && p.MantleTime <= 0f; i++)
        {
            w.Step(inputs);
            inputs[1] = Anda(dir, Buttons.Jump);
            escalou |= p.Climbing;
        }
        Assert.True(escalou);
        Assert.True(p.MantleTime > 0f);
        Assert.True(p.Stamina < SimConfig.MaxStamina - SimConfig.ClimbDrain * 0.1f);
        Passos(w, 20, default);
        Assert.Equal(topo, p.Position.Y, 3);
        Assert.Equal(MovementState.Grounded, p.State);
    }

    [Fact]
    public void PulaCaiEPuloGuardadoSaiAoPousar()
    {
        var (inicio, _) = Faixa(3, h => h[0] > 1f && Plano(h, 0, 3, h[0]));
        var w = NovoMundo();
        var p = Entra(w, inicio + new Vector3(0f, 0.05f, 0f));

        float topo = p.Position.Y;
        Passos(w, 1, new InputCommand { Held = Buttons.Jump, Pressed = Buttons.Jump });
        Assert.Equal(MovementState.Airborne, p.State);
        // Fall until just above the ground, then press again while still in the air.
        var solto = new Dictionary<int, InputCommand> { [1] = default };
        for (int i = 0; i < 120 && (p.Velocity.Y > 0f || p.Position.Y > inicio.Y + 0.3f); i++)
        {
            w.Step(solto);
            topo = MathF.Max(topo, p.Position.Y);
        }
        // About JumpVelocity²/(2 Gravity) = 1.6, a little more in 60 Hz steps.
        Assert.InRange(topo - inicio.Y, 1.5f, 1.75f);
        Assert.Equal(MovementState.Airborne, p.State);

        bool pousou = false, pulouDeNovo = false;
        var pula = new InputCommand { Held = Buttons.Jump, Pressed = Buttons.Jump };
        Passos(w, SimConfig.InputBufferTicks, pula, () =>
        {
            pousou |= p.State == MovementState.Grounded;
            pulouDeNovo |= pousou && p.Velocity.Y > 5f;
        });
        Assert.True(pousou && pulouDeNovo);

        Passos(w, 60, default);
        Assert.Equal(MovementState.Grounded, p.State);
        Assert.Equal(inicio.Y, p.Position.Y, 3);
    }

    [Fact]
    public void CorreAteOFolegoAcabarEDescansaAoSoltar()
    {
        var (inicio, dir) = Faixa(16, h => h[0] > 1f && Plano(h, 0, 16, h[0]));
        var w = NovoMundo();
        var p = Entra(w, inicio + new Vector3(0f, 0.05f, 0f));
        p.Stamina = 3f;

        Passos(w, 10, Anda(dir, Buttons.Sprint));
        Assert.True(p.SprintActive);
        Assert.True(new Vector2(p.Velocity.X, p.Velocity.Z).Length() > SimConfig.RunSpeed + 1f);

        // 3 of stamina at SprintDrain 11/s last about 16 ticks; holding Sprint brings none back.
        Passos(w, 40, Anda(dir, Buttons.Sprint));
        Assert.False(p.SprintActive);
        Assert.Equal(0f, p.Stamina);
        Assert.Equal(SimConfig.RunSpeed * Habilidades.MultVelocidade(p),
            new Vector2(p.Velocity.X, p.Velocity.Z).Length(), 2);

        Passos(w, 30, default);
        Assert.True(p.Stamina > 10f);
    }

    [Fact]
    public void SaiDaPraiaNadando()
    {
        // A beach: four dry columns, then ground that only goes down (or a block up at most) into
        // the sea.
        var (inicio, dir) = Faixa(40, h =>
        {
            if (!(h[0] > 0.6f && h[0] < 3f && Plano(h, 0, 4, h[0]))) return false;
            for (int k = 4; k < h.Length; k++)
            {
                if (h[k] == float.MinValue || h[k] < -1.5f) return true;
                if (h[k] > h[k - 1] + 0.5f) return false;
            }
            return false;
        });
        var w = NovoMundo();
        var p = Entra(w, inicio + new Vector3(0f, 0.05f, 0f));
        Assert.False(p.Swimming);

        var nadar = Anda(dir);
        var inputs = new Dictionary<int, InputCommand> { [1] = nadar };
        for (int i = 0; i < 60 * 15 && !p.Swimming; i++) w.Step(inputs);
        Assert.True(p.Swimming);
        float entrou = Ao(dir, inicio, p.Position);
        Assert.True(entrou > 2f);
        // The velocity OceanSwimming steers (towards SwimSpeed) carries the swimmer on.
        Passos(w, 60, nadar);
        Assert.InRange(Ao(dir, inicio, p.Position) - entrou, 2f, SimConfig.RunSpeed);

        // No gravity while swimming: left alone, the swimmer rides the water line.
        Passos(w, 180, default);
        Assert.True(p.Swimming);
        Assert.Equal(MovementState.SurfaceSwimming, p.State);
        var mar = OceanCoast.SampleWorld(w, new Vector2(p.Position.X, p.Position.Z), w.OceanWeather.FrameAt(w.Tick));
        Assert.Equal(mar.Height - SimConfig.SwimSurfaceDraft, p.Position.Y, 0.15f);
    }

    [Fact]
    public void EmPeNoConvesAndaComONavioEOCostadoSegura()
    {
        var w = NovoMundo(comIlha: false);
        var ship = new ShipState(ShipKind.Chalupa) { Position = new Vector3(0f, 0f, -2000f) };
        w.Ship = ship;
        Passos(w, 60, default);
        // Away from the side ladder, where the bulwark has its boarding gap.
        var p = Entra(w, ship.LocalToWorld(1f, ship.Spec.LadderZ + 3f, 0.3f));
        Passos(w, 60, default);
        Assert.True(ship.TryDeckHeight(p.Position, out float conves));
        Assert.Equal(MovementState.Grounded, p.State);
        Assert.InRange(p.Position.Y - conves, -0.05f, 0.1f);

        // Walking at the side: the bulwark keeps the body on board, still standing.
        Passos(w, 120, Anda(ship.Right));
        var local = Vector3.Transform(p.Position - ship.Position, Matrix4x4.Transpose(ship.Rot));
        Assert.InRange(local.X, 1.5f, ship.HalfWid - SimConfig.PlayerRadius);
        Assert.Equal(MovementState.Grounded, p.State);
        Assert.False(p.Swimming);
    }
}
