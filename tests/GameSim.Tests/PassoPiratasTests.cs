/*
 * Runs pirate behaviour through SimWorld.Step with an empty input map, on a server world whose
 * test player owns a sloop placed in open sea. A pirate is either summoned with Piratas.Invoca or
 * woken from a nearby outpost. The tests then check waking and respawn delay, chasing and firing,
 * ramming with boarders, despawning with the crew once far away, and the wreck passage a sunk
 * pirate leaves only when the player was away from the own ship.
 */
using System.Numerics;
using GameSim;

namespace GameSim.Tests;

/// <summary>
/// The pirates SimWorld.Step runs by itself: outposts waking near the player's ship, the chase and the broadside, ramming and boarding, despawning far away, and
/// the wreck passage a sunk pirate opens.
/// </summary>
public class PassoPiratasTests
{
    /// <summary>
    /// A single empty input map shared by every step; nothing here writes to it.
    /// </summary>
    static readonly Dictionary<int, InputCommand> Ninguem = new();

    /// <summary>The server's world with the player's sloop moved to <paramref name="mar"/> (open sea
    /// far from the cradle by default) and its owner on the quay.</summary>
    static (SimWorld w, ShipState sh, PlayerState p) NoMar(Vector3? mar = null)
    {
        var w = MundoDeTeste.Servidor();
        var p = MundoDeTeste.Marujo(w);
        p.Moedas = Estaleiro.PrecoChalupa;
        Assert.True(Estaleiro.Compra(w, p, w.Islands[0].Porto!, out _));
        // The default is the same far-sea point the sea tests use.
        w.Ship!.Position = mar ?? new Vector3(4300f, 0f, 900f);
        return (w, w.Ship, p);
    }

    static void Passos(SimWorld w, int n) { for (int i = 0; i < n; i++) w.Step(Ninguem); }

    static float DistXZ(Vector3 a, Vector3 b) => Vector2.Distance(new(a.X, a.Z), new(b.X, b.Z));

    [Fact]
    public void PostoPertoDoNavioAcordaSeuPirataQueAfundadoDemoraAVoltar()
    {
        // Starts at the berth of the cradle's port. Outposts within 4000 of the cradle are listed
        // next, and the first one is the one tested.
        var (w, sh, _) = NoMar(Estaleiro.Berco(MundoDeTeste.Berco.Porto!));
        var postos = new List<PostoDePirata>();
        Postos.PertoDe(MundoDeTeste.Semente, Mundo.Berco, 4000f, postos);
        var posto = postos[0];
        // Beside the outpost, on the side no other outpost wakes from.
        var perto = Enumerable.Range(0, 8)
            .Select(k => posto.Centro + new Vector3(MathF.Sin(k * MathF.PI / 4f), 0f, MathF.Cos(k * MathF.PI / 4f)) * (posto.Raio + 300f))
            .First(q => postos.All(o => o.Semente == posto.Semente || DistXZ(o.Centro, q) > Piratas.RaioDeAcordar));
        // One survey period plus one step, so at least one survey runs while the ship is at the
        // berth.
        Passos(w, Piratas.TicksDeVistoria + 1);
        Assert.Empty(w.Piratas);   // the cradle's berth is out of every outpost's reach

        sh.Position = perto;
        // After the ship moves, one survey period must wake exactly one pirate. It must come from
        // this outpost, sit inside its radius, and carry a full crew that is also listed in the
        // world's skeletons.
        Passos(w, Piratas.TicksDeVistoria);
        var pirata = Assert.Single(w.Piratas);
        Assert.Equal(posto.Semente, pirata.Pirata.Posto);
        Assert.True(DistXZ(pirata.Position, posto.Centro) <= posto.Raio);
        Assert.Equal(Piratas.Tripulacao, pirata.Pirata.Tripulantes.Count);
        Assert.All(pirata.Pirata.Tripulantes, e => Assert.Contains(e, w.Esqueletos));

        // Sunk, the outpost's pirate stays on the bottom for a while before another sails out.
        Casco.Entra(pirata, 1e6f);
        // Sinking takes TempoDeAfundar seconds; the extra survey period shows the outpost does not
        // send a new pirate straight away.
        Passos(w, (int)(Casco.TempoDeAfundar * 60f) + Piratas.TicksDeVistoria + 1);
        Assert.Empty(w.Piratas);
        // Skipping ahead by the respawn wait lets the next survey send a new pirate from the same
        // outpost.
        w.ForceTick(w.Tick + LivroDoMundo.TicksAteOutroPirata);
        Passos(w, Piratas.TicksDeVistoria);
        Assert.Equal(posto.Semente, Assert.Single(w.Piratas).Pirata.Posto);
    }

    [Fact]
    public void PirataPersegueOTeuNavioEAtiraDeBordada()
    {
        var (w, sh, _) = NoMar();
        Assert.True(Piratas.Invoca(w, sh));
        var pirata = w.Piratas[0];
        float longe = DistXZ(pirata.Position, sh.Position);

        // Runs up to two minutes of steps, stopping once any ball owned by the pirate side exists.
        for (int t = 0; t < 120 * 60 && !w.Balls.Exists(b => b.OwnerId == Piratas.OwnerId); t++) w.Step(Ninguem);
        Assert.Contains(w.Balls, b => b.OwnerId == Piratas.OwnerId);
        // When it fires, the pirate must be within shot range and either chasing or broadside.
        Assert.True(DistXZ(pirata.Position, sh.Position) <= Piratas.AlcanceDoTiro, $"{longe} -> {DistXZ(pirata.Position, sh.Position)}");
        Assert.Contains(pirata.Pirata.Estado, new[] { EstadoPirata.Persegue, EstadoPirata.Bordada });
    }

    [Fact]
    public void PirataQueAbalroaFuraOsDoisCascosEPulaABordo()
    {
        var (w, sh, _) = NoMar();
        Assert.True(Piratas.Invoca(w, sh));
        var pirata = w.Piratas[0];
        // The pirate is placed 5 units ahead, facing the ship head-on at speed 6, so the first
        // step is a collision.
        pirata.Position = sh.Position + sh.Forward * 5f;
        pirata.Yaw = sh.Yaw + MathF.PI;
        pirata.Speed = 6f;

        Passos(w, 1);
        Assert.Contains(true, pirata.Rombos);
        Assert.Contains(true, sh.Rombos);
        // Right after the ram, exactly one crew member is aboard, standing within half the ship's
        // length of its centre.
        var abordou = Assert.Single(pirata.Pirata.Tripulantes, e => e.Navio == sh);
        Assert.True(DistXZ(abordou.Pos, sh.Position) < sh.HalfLen);
        // One jump interval later, a second boarder is on the ship.
        Passos(w, (int)(Piratas.EntrePulos * 60f) + 1);
        Assert.Equal(2, pirata.Pirata.Tripulantes.Count(e => e.Navio == sh));
    }

    [Fact]
    public void PirataLongeDoNavioSomeComATripulacao()
    {
        var (w, sh, _) = NoMar();
        Assert.True(Piratas.Invoca(w, sh));
        // The crew list is copied before the despawn so the test can check the crew also leave
        // Esqueletos.
        var tripulacao = w.Piratas[0].Pirata.Tripulantes.ToList();
        Passos(w, 1);
        Assert.Single(w.Piratas);

        // Moving the player's ship beyond DistanciaDeSumir means one step removes the pirate.
        sh.Position += new Vector3(0f, 0f, -(Piratas.DistanciaDeSumir + 400f));
        Passos(w, 1);
        Assert.Empty(w.Piratas);
        Assert.DoesNotContain(w.Esqueletos, tripulacao.Contains);
    }

    [Fact]
    public void PirataAfundadoLongeDoTeuNavioAbreABrechaQueFechaComOTempo()
    {
        var (w, sh, p) = NoMar();
        Assert.True(Piratas.Invoca(w, sh));
        var pirata = w.Piratas[0];
        p.Position = pirata.LocalToWorld(0f, 0f, 0.1f);   // boarded it, far from the own ship
        Casco.Entra(pirata, 1e6f);

        // After sinking, treasure is left on the ground list and a passage opens where the pirate
        // was.
        Passos(w, (int)(Casco.TempoDeAfundar * 60f) + 1);
        Assert.Empty(w.Piratas);
        Assert.Contains(w.NoChao, it => it.Tipo == TipoItem.Tesouro);
        var brecha = Assert.IsType<PassagemDoNaufragio>(w.Passagem);
        Assert.True(DistXZ(brecha.Pos, pirata.Position) < 1f);
        // it takes the swimmer onto the own ship's deck
        p.Position = brecha.Pos;
        Assert.True(MundoDeTeste.Pede(w, p, TipoPedido.Atravessar).Ok);
        // Crossing puts the player 0.6 above the own ship's deck, over its centre.
        Assert.Equal(new Vector3(sh.Position.X, sh.Position.Y + sh.Spec.DeckY + 0.6f, sh.Position.Z), p.Position);

        // The passage still exists after the step run at MorreNoTick - 1, and is gone after the
        // next step.
        w.ForceTick(brecha.MorreNoTick - 1);
        Passos(w, 1);
        Assert.NotNull(w.Passagem);
        Passos(w, 1);
        Assert.Null(w.Passagem);
    }

    [Fact]
    public void PirataAfundadoPertoDoTeuNavioNaoAbreBrecha()
    {
        var (w, sh, p) = NoMar();
        Assert.True(Piratas.Invoca(w, sh));
        // Here the player stands on the own ship, so sinking the pirate must open no passage.
        p.Position = sh.LocalToWorld(0f, 0f, 0.1f);
        Casco.Entra(w.Piratas[0], 1e6f);

        Passos(w, (int)(Casco.TempoDeAfundar * 60f) + 1);
        Assert.Empty(w.Piratas);
        Assert.Null(w.Passagem);
    }
}
