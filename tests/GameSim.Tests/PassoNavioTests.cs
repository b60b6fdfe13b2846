/*
 * Exercises the ship side of SimWorld.Step on a server world where the test player buys a sloop at
 * the first island's port. Posts (rig, helm, capstan, cannon) are taken with an Interact press
 * while standing at them. The tests cover sailing, steering, the anchor, grounding, fire and the
 * bucket, gunnery, cannon balls striking ground and animals, berth debt, and insured cargo
 * returned to the quay on sinking. Passos here clears Pressed after the first step, so a button
 * press is an edge seen once while Held stays down.
 */
using System.Numerics;
using GameSim;

namespace GameSim.Tests;

/// <summary>
/// What SimWorld.Step does by itself to the player's ship (sailing, fire, last port and
/// insurance, gunnery, berth rent, cannon balls, the bucket), on the world the server opens and with InputCommands as a client sends them. Flooding is CascoTests'.
/// </summary>
public class PassoNavioTests
{
    /// <summary>The server's world with a sloop bought at the cradle's port, its buyer on the quay.</summary>
    static (SimWorld w, ShipState sh, PlayerState p) ComNavio()
    {
        var w = MundoDeTeste.Servidor();
        var p = MundoDeTeste.Marujo(w);
        p.Moedas = Estaleiro.PrecoChalupa;
        // The player is given exactly the sloop price. A successful purchase sets w.Ship, which is
        // what the tuple returns.
        Assert.True(Estaleiro.Compra(w, p, w.Islands[0].Porto!, out _));
        return (w, w.Ship!, p);
    }

    /// <summary>n steps with the player's command; its Pressed edges go only on the first.</summary>
    static void Passos(SimWorld w, int n, PlayerState? p = null, InputCommand cmd = default)
    {
        var inputs = new Dictionary<int, InputCommand>();
        for (int i = 0; i < n; i++)
        {
            if (p != null) inputs[p.Id] = cmd;
            w.Step(inputs);
            cmd.Pressed = Buttons.None;
        }
    }

    /// <summary>
    /// Pressed and Held are set together, so the first step of Passos sees the edge and the later
    /// steps see only the hold.
    /// </summary>
    static InputCommand Aperta(Buttons b) => new() { Pressed = b, Held = b };

    /// <summary>Takes the post at <paramref name="posto"/> with one Interact press.</summary>
    static void Pega(SimWorld w, PlayerState p, Vector3 posto)
    {
        // Puts the player 0.1 above the post so that the Interact press finds it.
        p.Position = posto + new Vector3(0f, 0.1f, 0f);
        Passos(w, 1, p, Aperta(Buttons.Interact));
    }

    [Fact]
    public void NaVelaOPanoAbrePegaVentoEONavioAnda()
    {
        var (w, sh, p) = ComNavio();
        // One step has to run before TemUltimoPorto is set for the buyer.
        Passos(w, 1);
        Assert.True(p.TemUltimoPorto);   // the buyer on the quay remembers the port
        Pega(w, p, sh.RigWorld(0));
        Assert.Equal(p.Id, sh.RiggerId[0]);

        var inicio = sh.Position;
        // Holding RawFwd = -1 at the rig for 240 steps must open sail 0 fully. The ship must then
        // exceed speed 1 and move more than 2 units along its own Forward.
        Passos(w, 240, p, new InputCommand { RawFwd = -1f });
        Assert.Equal(1f, sh.Sail[0]);
        Assert.True(sh.Speed > 1f, $"speed {sh.Speed}");
        Assert.True(Vector3.Dot(sh.Position - inicio, sh.Forward) > 2f);
        Assert.Equal(sh.RigWorld(0), p.Position);   // the rigger rides at the post
    }

    [Fact]
    public void NoTimaoARodaViraONavioEmMarcha()
    {
        var (w, sh, p) = ComNavio();
        // All sails are forced open and the world runs 120 steps, so the ship is under way before
        // the helm is taken.
        Array.Fill(sh.Sail, 1f);
        Passos(w, 120);
        Pega(w, p, sh.HelmWorld);
        Assert.Equal(p.Id, sh.PilotId);

        float rumo = sh.Yaw;
        // RawSide = +1 must turn the wheel positive and lower Yaw by more than 0.05 rad.
        Passos(w, 120, p, new InputCommand { RawSide = 1f });
        Assert.True(sh.Wheel > 0f);
        Assert.True(sh.Yaw < rumo - 0.05f, $"{rumo} -> {sh.Yaw}");
        // A second Interact press at the helm releases it, and PilotId returns to -1.
        Passos(w, 1, p, Aperta(Buttons.Interact));
        Assert.Equal(-1, sh.PilotId);
    }

    [Fact]
    public void AncoraSoltaNoMolineteSegueAteOFimMandado()
    {
        var (w, sh, p) = ComNavio();
        sh.Anchor = 0f;
        // Hauls the anchor from 0 toward 1, then lets it back down to 0, each time from a single
        // press.
        foreach (float fim in new[] { 1f, 0f })
        {
            // a press at the capstan, held till the anchor is halfway, then let go
            p.Position = sh.CapstanWorld + new Vector3(0f, 0.1f, 0f);
            var cmd = Aperta(Buttons.Interact);
            // Interact stays held only while the anchor is more than 0.5 from its target, which
            // means until about halfway. The cap of 3600 steps bounds the loop.
            for (int t = 0; t < 60 * 60 && MathF.Abs(sh.Anchor - fim) > 0.5f; t++)
            {
                Passos(w, 1, p, cmd);
                cmd.Pressed = Buttons.None;
            }
            Assert.InRange(sh.Anchor, 0.4f, 0.6f);
            // With no input at all, the anchor still finishes the travel it was sent on.
            Passos(w, 60 * 60);
            Assert.Equal(fim, sh.Anchor, 2);
        }
    }

    [Fact]
    public void ProaContraAIlhaParaNaCosta()
    {
        var (w, sh, _) = ComNavio();
        var il = w.Islands[0];
        // From the berth toward the island's centre, the first spot where the ground is under the keel.
        var dir = Vector3.Normalize(new Vector3(il.Center.X - sh.Position.X, 0f, il.Center.Z - sh.Position.Z));
        var costa = sh.Position;
        while (w.TerrainAt(costa.X, costa.Z) < -1f) costa += dir;
        // Places the ship at sea level, facing that shore point, with its bow 6 units short of it,
        // then sets it moving at 6.
        sh.Position = new Vector3(costa.X, 0f, costa.Z) - dir * (sh.HalfLen + 6f);
        sh.Yaw = MathF.Atan2(dir.X, dir.Z);
        sh.Speed = 6f;

        Passos(w, 180);
        Assert.True(sh.Speed < 1f, $"speed {sh.Speed}");
        // The bow lies HalfLen ahead of the centre, so this allows it at most one unit past the
        // shore point.
        Assert.True(Vector3.Dot(costa - sh.Position, dir) > sh.HalfLen - 1f, "the bow went ashore");
    }

    [Fact]
    public void FogoABordoEspalhaQueimaQuemPisaEFuraOCasco()
    {
        var (w, sh, p) = ComNavio();
        // Lights a fire at the ship's local origin, converted to world space.
        Assert.True(Fogos.Ateia(sh, sh.LocalToWorld(0f, 0f)));
        p.Position = Fogos.NoMundo(sh, sh.Fogos[0]) + new Vector3(0f, 0.2f, 0f);
        float vida = p.Vida;

        // One spread period in ticks plus one step must give a second fire and hurt the player
        // standing on the first.
        Passos(w, (int)(Fogos.EspalhaCada * 60f) + 1);
        Assert.Equal(2, sh.Fogos.Count);
        Assert.True(p.Vida < vida);
        // Waits half of the time left before the planking burns, plus one second, then expects a
        // hole. For example, with a burn at 20 s and a spread every 4 s, that is 8*60 + 60 = 540
        // steps.
        Passos(w, (int)((Fogos.ComeOTabuadoEm - Fogos.EspalhaCada) / 2f * 60f) + 60);
        Assert.Contains(true, sh.Rombos);
    }

    [Fact]
    public void BaldadaApagaOFogoDoConves()
    {
        var (w, sh, p) = ComNavio();
        // The player stands on the deck facing the ship's heading, with the fire lit on that same
        // ship a short way off.
        p.Position = sh.LocalToWorld(0f, -1f, 0.05f);
        p.FacingYaw = sh.Yaw;
        Assert.True(Fogos.Ateia(sh, sh.LocalToWorld(0f, 0.2f)));
        p.BaldeCheio = true;
        p.BaldeAgua = Balde.Volume;

        // The throw request is accepted at once; the fire and the bucket are checked after two
        // steps.
        Assert.True(MundoDeTeste.Pede(w, p, TipoPedido.BaldeJogar).Ok);
        Passos(w, 2);
        Assert.Empty(sh.Fogos);
        Assert.False(p.BaldeCheio);
    }

    [Fact]
    public void CanhaoTripuladoAtiraEABalaFuraOPirata()
    {
        var (w, sh, p) = ComNavio();
        // Picks the first cannon on the positive side; bordo is the world direction that side
        // faces.
        int c = Array.FindIndex(sh.Spec.Cannons, k => k.Side > 0);
        var bordo = sh.Right * sh.Spec.Cannons[c].Side;
        // A pirate sloop, marked as such by its Tripulacao, is parked 25 units out on that side,
        // parallel to the player's ship.
        var pirata = new ShipState(ShipKind.Chalupa) { Position = sh.Position + bordo * 25f, Yaw = sh.Yaw, Pirata = new Tripulacao() };
        w.Piratas.Add(pirata);
        Pega(w, p, sh.CannonWorld(c));
        Assert.Equal(p.Id, sh.Cannons[c].GunnerId);

        int balas = sh.Balas[0];
        // Pressing Use while aimed along the side and slightly downward must spend one ball from
        // Balas[0] and put a ball owned by the player in flight.
        Passos(w, 1, p, new InputCommand { Pressed = Buttons.Use, Held = Buttons.Use, AimX = bordo.X, AimY = -0.05f, AimZ = bordo.Z });
        Assert.Equal(balas - 1, sh.Balas[0]);
        Assert.Contains(w.Balls, b => b.OwnerId == p.Id);
        // The aim is held for 60 more steps, letting the ball hole the pirate. The hull burst is
        // credited to the player.
        Passos(w, 60, p, new InputCommand { AimX = bordo.X, AimY = -0.05f, AimZ = bordo.Z });
        Assert.Contains(true, pirata.Rombos);
        Assert.Contains(w.Estouros, e => e.Tipo == TipoDeEstouro.Casco && e.Dono == p.Id);
    }

    [Fact]
    public void BalaBateNaTerraEFereOBicho()
    {
        var w = MundoDeTeste.Servidor();
        var il = w.Islands[0];
        MundoDeTeste.Marujo(w);
        var morro = il.Center;
        float chao = il.HeightAt(morro.X, morro.Z);
        // This ball starts 2 above the ground at the island centre and falls at 30 per second, so
        // it reaches the ground within a few steps.
        w.Balls.Add(new Cannonball { Position = new Vector3(morro.X, chao + 2f, morro.Z), Velocity = new Vector3(0f, -30f, 0f),
                                     Alive = true, DeathTick = int.MaxValue, OwnerId = 1 });
        // The deer stands 6 units east of the centre at ground height. The second ball starts 4
        // units west of it, 0.6 up, moving at 40 along X.
        var b = new Bicho { Tipo = TipoBicho.Veado, Pos = morro + new Vector3(6f, chao - morro.Y, 0f), Seed = 3 };
        b.Home = b.Pos;
        b.Vida = Fauna.VidaMax(b);
        w.Bichos.Add(b);
        w.Balls.Add(new Cannonball { Position = b.Pos + new Vector3(-4f, 0.6f, 0f), Velocity = new Vector3(40f, 0f, 0f),
                                     Alive = true, DeathTick = int.MaxValue, OwnerId = 1 });

        // Ten steps are enough for both balls to strike, and none may remain afterwards.
        Passos(w, 10);
        Assert.Empty(w.Balls);
        Assert.Contains(w.Estouros, e => e.Tipo == TipoDeEstouro.Terra);
        Assert.Contains(w.Estouros, e => e.Tipo == TipoDeEstouro.Corpo);
        Assert.True(b.Vida < Fauna.VidaMax(b));
    }

    [Fact]
    public void VagaCobraCadaDiaPassadoSoComFrotaDeDois()
    {
        var (w, _, _) = ComNavio();
        Passos(w, 1);
        // Jumping the clock three days ahead while the fleet has one hull leaves the berth debt at
        // zero.
        w.ForceTick(w.Tick + 3 * Ceu.TicksPorDia);
        Passos(w, 1);
        Assert.Equal(0, w.DividaDeVaga);   // one hull pays no berth

        w.Frota.Add(ShipKind.Brigue);
        // With a second ship in the fleet, the same three-day jump charges exactly three times the
        // rent.
        w.ForceTick(w.Tick + 3 * Ceu.TicksPorDia);
        Passos(w, 1);
        Assert.Equal(3 * SimWorld.AluguelDaVaga, w.DividaDeVaga);
    }

    [Fact]
    public void NavioSeguradoQueAfundaDevolveACargaAoCais()
    {
        var (w, sh, p) = ComNavio();
        var tesouro = new ItemNoChao { Tipo = TipoItem.Tesouro, Sub = (int)TipoTesouro.Ouro, Qtd = 1, NoNavio = true,
                                       LocalNavio = new Vector3(0f, sh.DeckY, 0f), MorreNoTick = int.MaxValue };
        // Without a chest on deck, the insurance request is refused with this reason.
        Assert.Equal((false, "NAO HA BAU NO CONVES PRA SEGURAR"), MundoDeTeste.Pede(w, p, TipoPedido.SeguroContratar));
        w.NoChao.Add(tesouro);
        p.Moedas = 1000;
        Assert.True(MundoDeTeste.Pede(w, p, TipoPedido.SeguroContratar).Ok);
        Assert.Equal((false, "A CARGA JA ESTA SEGURADA"), MundoDeTeste.Pede(w, p, TipoPedido.SeguroContratar));
        // The huge water amount sinks the hull. TempoDeAfundar seconds plus one step later, w.Ship
        // is null.
        Casco.Entra(sh, 1e6f);

        Passos(w, (int)(Casco.TempoDeAfundar * 60f) + 1);
        Assert.Null(w.Ship);
        Assert.False(p.Seguro);
        Assert.False(tesouro.NoNavio);
        // Only the horizontal position is checked against the insured port; the height is checked
        // after the item settles.
        Assert.True(Vector2.Distance(new(tesouro.Pos.X, tesouro.Pos.Z), new(p.SeguroPorto.X, p.SeguroPorto.Z)) < 0.1f);
        // it settles on the quay, where it can be picked up
        Passos(w, 60);
        // After 60 steps the treasure rests 0.06 above the terrain at that point.
        Assert.Equal(w.TerrainAt(tesouro.Pos.X, tesouro.Pos.Z) + 0.06f, tesouro.Pos.Y, 3);
    }
}
