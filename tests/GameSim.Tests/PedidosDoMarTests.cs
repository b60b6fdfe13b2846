/*
 * Builds the shared class fixture and tests the requests a sailor makes on foot at sea and on
 * islands. IlhasDaClasse builds the berth island once per test class and, only when asked, the
 * nearest small island. Mar opens a fresh world around the berth and seeds combat and fauna on it;
 * ComIlhota adds the small island to a given world and seeds it the same way. Each test then moves
 * a sailor into place, sends a request through Pede, and checks both the Ok/Porque answer and the
 * change in the world.
 */
using System.Numerics;
using GameSim;
using static GameSim.Tests.MundoDeTeste;

namespace GameSim.Tests;

/// <summary>
/// O berço de uma classe de testes (as Pedidos*Tests), erguido uma vez, e a ilhota mais perto dele. Cada teste abre o
/// seu mar em volta deles como Servidor.Roda abre o dele, e os semeia (Combate.Semear, Fauna.Semear).
/// </summary>
public sealed class IlhasDaClasse
{
    /// <summary>
    /// Built once, when the fixture is created, and reused by every world this class opens.
    /// </summary>
    public readonly Island Berco = NovoBerco();
    readonly Lazy<Island> _ilhota;

    /// <summary>
    /// The Lazy defers building the small island to the first ComIlhota call, so classes that never
    /// ask for it skip the archipelago scan.
    /// </summary>
    public IlhasDaClasse() => _ilhota = new(() =>
    {
        var fichas = new List<FichaDeIlha>();
        // Collects the island records that lie within 4000 units of the berth centre for the test
        // seed.
        Arquipelago.EmVolta(Semente, Berco.Center, 4000f, fichas);
        // From those records, takes the Ilhota-role island whose centre lies closest to the berth.
        var f = fichas.Where(x => x.Papel == PapelDaIlha.Ilhota).MinBy(x => Vector3.Distance(x.Centro, Berco.Center));
        // NivelExtra is read from the world's level map at the island centre.
        return new Island(f.Semente, f.Centro, f.Raio, f.Papel, Semente) { NivelExtra = Mundo.NivelEm(f.Centro.X, f.Centro.Z) };
    });

    /// <summary>Um mar novo com o berço semeado; <paramref name="treino"/> libera as trapaças (--treino).</summary>
    public SimWorld Mar(bool treino = false)
    {
        // TrapacaLiberada decides whether cheat requests are accepted, so the training tests pass
        // treino as true.
        var w = Servidor(Berco);
        w.TrapacaLiberada = treino;
        Combate.Semear(w, Berco);
        Fauna.Semear(w, Berco);
        return w;
    }

    /// <summary>A ilhota entra no mar como a Residencia a traz: na lista e semeada.</summary>
    public Island ComIlhota(SimWorld w)
    {
        // The Lazy holds one Island object, so every world in this class that calls ComIlhota
        // receives that same instance, with its state.
        var il = _ilhota.Value;
        w.Islands.Add(il);
        Combate.Semear(w, il);
        Fauna.Semear(w, il);
        return il;
    }
}

/// <summary>Os pedidos do corpo no mar e na ilha: renascer, balde, voltar ao navio, colher, placa e náufrago.</summary>
public class PedidosDoMarTests : IClassFixture<IlhasDaClasse>
{
    readonly IlhasDaClasse m;
    readonly SimWorld w;
    readonly Island berco;

    /// <summary>
    /// Each test gets a new world with cheats off; the berth is the fixture's shared island.
    /// </summary>
    public PedidosDoMarTests(IlhasDaClasse m) { this.m = m; w = m.Mar(); berco = m.Berco; }

    /// <summary>Um ponto de mar aberto ao sul do berço, longe de toda terra.</summary>
    Vector3 MarAberto => berco.Center + new Vector3(0f, -2f, -(berco.Radius + 400f));

    [Fact]
    public void MortoSoPedeRenascerEVoltaAoCaisDoPorto()
    {
        var p = Marujo(w);
        // A living sailor cannot ask to respawn, and a dead one at sea cannot fill the bucket.
        Assert.False(Pede(w, p, TipoPedido.Renascer).Ok);
        p.Position = MarAberto;
        Combate.Mata(w, p);
        Assert.False(Pede(w, p, TipoPedido.BaldeEncher).Ok);

        Assert.True(Pede(w, p, TipoPedido.Renascer).Ok);
        // Without a ship, respawn lands at the port centre plus (2, 0, 2), 0.05 above the terrain
        // height there, with full health.
        var alvo = berco.Porto!.Centro + new Vector3(2f, 0f, 2f);
        Assert.Equal(new Vector3(alvo.X, berco.HeightAt(alvo.X, alvo.Z) + 0.05f, alvo.Z), p.Position);
        Assert.False(p.Morto);
        Assert.Equal(Ficha.VidaMax(p.Atrib), p.Vida);
    }

    [Fact]
    public void BaldeSoEncheComOMarAFrente()
    {
        var p = Marujo(w);
        // Where the sailor starts, the bucket refuses to fill. At the open-sea point, at water
        // level Y = 0, it fills to Balde.Volume, and a full bucket refuses a second fill.
        Assert.False(Pede(w, p, TipoPedido.BaldeEncher).Ok);
        p.Position = MarAberto with { Y = 0f };
        Assert.True(Pede(w, p, TipoPedido.BaldeEncher).Ok);
        Assert.True(p.BaldeCheio);
        Assert.Equal(Balde.Volume, p.BaldeAgua);
        Assert.False(Pede(w, p, TipoPedido.BaldeEncher).Ok);
    }

    [Fact]
    public void BaldeCheioJogaABaldada()
    {
        var p = Marujo(w);
        // An empty bucket cannot be thrown. After filling, one throw empties the bucket and adds
        // exactly one splash carrying the full volume.
        Assert.False(Pede(w, p, TipoPedido.BaldeJogar).Ok);
        p.Position = MarAberto with { Y = 0f };
        Pede(w, p, TipoPedido.BaldeEncher);
        int antes = w.Baldadas.Count;

        Assert.True(Pede(w, p, TipoPedido.BaldeJogar).Ok);
        Assert.False(p.BaldeCheio);
        Assert.Equal(antes + 1, w.Baldadas.Count);
        Assert.Equal(Balde.Volume, w.Baldadas[^1].Volume);
    }

    [Fact]
    public void SereiaTrazONadadorPerdidoDeVolta()
    {
        var p = Marujo(w);
        // Crossing back is refused while the sailor is not swimming. One player step in open sea
        // with no input makes the sailor swim, and the request then returns them to their spawn
        // point, out of the water.
        Assert.False(Pede(w, p, TipoPedido.Atravessar).Ok);
        p.Position = MarAberto;
        w.StepPlayerOnly(p, default);
        Assert.True(p.Swimming);

        Assert.True(Pede(w, p, TipoPedido.Atravessar).Ok);
        Assert.Equal(p.SpawnPosition, p.Position);
        Assert.False(p.Swimming);
    }

    [Fact]
    public void ColherOArbustoTiraAPlantaESoltaOFruto()
    {
        var p = Marujo(w);
        // The first bush on the berth, stood on from 0.6 units above its base; a target 7 units to
        // the side is refused.
        var pl = berco.Plantios.First(x => !x.EhArvore && x.Planta == TipoPlanta.Arbusto);
        p.Position = pl.Pos + new Vector3(0f, 0.6f, 0f);
        Assert.False(Pede(w, p, TipoPedido.Colher, onde: pl.Pos + new Vector3(7f, 0f, 0f)).Ok);
        int chao = w.NoChao.Count;

        // A harvest removes the plant, books its regrowth at the current tick plus
        // Island.RebrotaTicks, records a harvest at the plant's position, and drops only resource
        // items.
        Assert.True(Pede(w, p, TipoPedido.Colher, onde: pl.Pos).Ok);
        Assert.DoesNotContain(pl, berco.Plantios);
        Assert.Contains(berco.Colhidos, c => c.Pos == pl.Pos && c.Volta == w.Tick + Island.RebrotaTicks);
        Assert.Equal(pl.Pos, w.Colheitas[^1].Onde);
        Assert.True(w.NoChao.Count > chao);
        Assert.All(w.NoChao.Skip(chao), it => Assert.Equal(TipoItem.Recurso, it.Tipo));
    }

    [Fact]
    public void ArvoreSoCaiComMachadoNoCinto()
    {
        var p = Marujo(w);
        // A tree of grade 1 or less, 1.5 units away. Without an axe in tool slot 0 the request is
        // refused; with a stone axe the tree is felled and one fall is added.
        var pl = berco.Plantios.First(x => x.EhArvore && x.Grau <= 1);
        p.Position = pl.Pos + new Vector3(1.5f, 0.6f, 0f);
        Assert.False(Pede(w, p, TipoPedido.Colher, onde: pl.Pos).Ok);
        p.Ferramenta[0] = (int)TipoFerramenta.MachadoPedra;
        int tombos = w.Tombos.Count;

        Assert.True(Pede(w, p, TipoPedido.Colher, onde: pl.Pos).Ok);
        Assert.DoesNotContain(pl, berco.Plantios);
        Assert.Equal(tombos + 1, w.Tombos.Count);
    }

    [Fact]
    public void PlacaDaTorreErgueAPonte()
    {
        var ilhota = m.ComIlhota(w);
        var p = Marujo(w);
        // The small island carries exactly one plate. Standing 4 units off its cell is refused;
        // standing on the surface of the cell lights the plate for PlacaDaTorre.DuracaoTicks.
        var placa = Assert.Single(ilhota.Placas);
        var cume = ilhota.CellWorld(placa.Ix, placa.Iz);
        p.Position = cume + new Vector3(4f, ilhota.HeightAt(cume.X, cume.Z), 0f);
        Assert.False(Pede(w, p, TipoPedido.PlacaPisar).Ok);
        p.Position = cume with { Y = ilhota.HeightAt(cume.X, cume.Z) };

        Assert.True(Pede(w, p, TipoPedido.PlacaPisar).Ok);
        Assert.Equal(w.Tick + PlacaDaTorre.DuracaoTicks, placa.AtivaAte);
        // SolidBlock receives the bridge tuple's items in the order 1, 3, 2; while the plate is
        // lit, every bridge cell must be solid.
        Assert.All(placa.Ponte, c => Assert.True(ilhota.SolidBlock(c.Item1, c.Item3, c.Item2)));

        // the bridge falls when its time is up
        var nada = new Dictionary<int, InputCommand>();
        // Jumps to one tick before expiry. After one step the bridge still stands; after the next,
        // AtivaAte is back to -1 and the bridge blocks are gone.
        w.ForceTick(placa.AtivaAte - 1);
        w.Step(nada);
        Assert.All(placa.Ponte, c => Assert.True(ilhota.SolidBlock(c.Item1, c.Item3, c.Item2)));
        w.Step(nada);
        Assert.Equal(-1, placa.AtivaAte);
        Assert.All(placa.Ponte, c => Assert.False(ilhota.SolidBlock(c.Item1, c.Item3, c.Item2)));
    }

    [Fact]
    public void NaufragoResgatadoPagaUmaVezSo()
    {
        var ilhota = m.ComIlhota(w);
        var p = Marujo(w);
        p.Position = MarAberto;
        // In open sea, the rescue is refused with SEM ILHA AQUI.
        Assert.Equal((false, "SEM ILHA AQUI"), Pede(w, p, TipoPedido.ResgataNaufrago));
        var naufrago = Assert.Single(ilhota.NpcsSoltos, n => n.Papel == Papel.Naufrago);
        p.Position = naufrago.Pos;
        // The expected reward is read before the rescue and then compared with the message, the
        // coins and the reputation with that faction.
        var (moedas, org, rep) = Naufragos.Recompensa(ilhota);

        var (ok, porque) = Pede(w, p, TipoPedido.ResgataNaufrago);
        Assert.True(ok);
        Assert.Equal($"RESGATADO: +{moedas} MOEDAS E +{rep} DE NOME COM {Faccoes.Nome(org)}", porque);
        Assert.Equal(moedas, p.Moedas);
        Assert.Equal(rep, p.Reputacao[(int)org]);
        Assert.DoesNotContain(ilhota.NpcsSoltos, n => n.Papel == Papel.Naufrago);
        // The castaway leaves the island's list of loose NPCs, so a second rescue is refused.
        Assert.Equal((false, "JA FOI RESGATADO"), Pede(w, p, TipoPedido.ResgataNaufrago));
    }
}
