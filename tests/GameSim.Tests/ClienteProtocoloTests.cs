/*
 * Round-trips each NetProtocol message through its Write and matching Read or Apply, then checks
 * the client-side world built from the bytes. Snapshots go into a fresh SimWorld or into a world
 * built like the server's, and a later snapshot must also remove what the server no longer has.
 * VoaLocalmente, StepPlayerOnly and StepShipOnly are the client's prediction between snapshots;
 * they are run beside the server's Step on the same inputs and must end in identical state. The
 * class shares the MundoDeTeste collection with other tests.
 */
using System.Numerics;
using GameSim;

namespace GameSim.Tests;

/// <summary>
/// The client's side of NetProtocol: what the server's Write* produced, read back into the
/// client's own world, and the client's prediction between snapshots.
/// </summary>
[Collection(nameof(MundoDeTeste))]
public class ClienteProtocoloTests
{
    [Fact]
    public void RespostasCurtasDoServidorChegamAoCliente()
    {
        Assert.Equal((false, "SENHA ERRADA"), NetProtocol.ReadAuthResponse(NetProtocol.WriteAuthResponse(false, "SENHA ERRADA")));
        // A null message is written and read back as the empty string, so the client never
        // receives a null text.
        Assert.Equal((true, ""), NetProtocol.ReadResposta(NetProtocol.WriteResposta(true, null!)));
        Assert.Equal((false, "MOCHILA CHEIA"), NetProtocol.ReadResposta(NetProtocol.WriteResposta(false, "MOCHILA CHEIA")));
        // Names keep their order and their accented letters through the round trip.
        Assert.Equal(new List<(int, string)> { (3, "ANA"), (9, "ZÉ") }, NetProtocol.ReadNomes(NetProtocol.WriteNomes(new[] { (3, "ANA"), (9, "ZÉ") })));

        var bau = new Inventario();
        bau.Guarda(TipoItem.Minerio, (int)Minerio.Ferro, 5);
        var (id, itens) = NetProtocol.ReadBau(NetProtocol.WriteBau(7, bau));
        Assert.Equal(7, id);
        // The chest is always sent as 24 slots: the one stack lands in slot 0 and every other slot
        // reads back empty.
        Assert.Equal(24, itens.Length);
        Assert.Equal((TipoItem.Minerio, (int)Minerio.Ferro, 5), (itens[0].Tipo, itens[0].Sub, itens[0].Qtd));
        Assert.All(itens.Skip(1), s => Assert.True(s.Vazio));
    }

    [Fact]
    public void ApplyWorldPoeNumMundoNovoOMarDoServidor()
    {
        var srv = MundoDeTeste.Servidor();
        // The tick is forced to a known value so the client's copied tick can be compared exactly.
        srv.ForceTick(1234);
        var p = srv.AddPlayer(1, new Vector3(5310f, 4f, 2f));
        p.Vida = 61f;
        srv.AddPlayer(2, new Vector3(5320f, 4f, 2f));
        srv.Ship = new ShipState(ShipKind.Brigue) { Position = new Vector3(5000f, 0f, 100f), Yaw = 0.4f };
        srv.Ship.Sail[0] = 0.75f;
        srv.Balls.Add(new Cannonball { Position = new Vector3(1, 2, 3), Velocity = new Vector3(0, 5, 20) });
        // Opens a passage near the ship so the snapshot also carries Passagem.
        Passagens.Abre(srv, new Vector3(4990f, 0f, 90f));

        var cli = new SimWorld();
        var acks = new Dictionary<int, uint>();
        // ApplyWorld fills the caller's acks dictionary from the acknowledged input numbers
        // written into the snapshot; here player 1 was acked at 77.
        NetProtocol.ApplyWorld(cli, NetProtocol.WriteWorld(srv, new Dictionary<int, uint> { [1] = 77 }), acks);

        // The world seed and shape travel in the snapshot, so a blank SimWorld gets the server's
        // ocean and island layout from it.
        Assert.Equal((1234, MundoDeTeste.Semente, srv.Forma), (cli.Tick, cli.SementeDoMundo, cli.Forma));
        Assert.True(cli.OceanEnabled);
        Assert.Equal(srv.OceanWeather.Snapshot, cli.OceanWeather.Snapshot);
        Assert.Equal(77u, acks[1]);
        Assert.Equal(p.Position, cli.Players[1].Position);
        Assert.Equal(61f, cli.Players[1].Vida);
        Assert.Equal(ShipKind.Brigue, cli.Ship!.Spec.Kind);
        Assert.Equal((srv.Ship.Position, 0.4f, 0.75f), (cli.Ship.Position, cli.Ship.Yaw, cli.Ship.Sail[0]));
        Assert.Equal(new Vector3(1, 2, 3), Assert.Single(cli.Balls).Position);
        Assert.Equal(srv.Passagem!.Pos, cli.Passagem!.Pos);

        // The next snapshot without player 2 and without the ship takes them from the client.
        srv.RemovePlayer(2);
        srv.Ship = null;
        // WriteWorld is called without acks here, and the same acks dictionary is passed in again.
        NetProtocol.ApplyWorld(cli, NetProtocol.WriteWorld(srv), acks);
        // Player 2, missing from this snapshot, is removed rather than left stale on the client.
        Assert.Equal(new[] { 1 }, cli.Players.Keys);
        Assert.Null(cli.Ship);
    }

    [Fact]
    public void ApplyVivosRepoeOQueViveEVoaLocalmenteAvancaOsTiros()
    {
        var ilha = MundoDeTeste.NovoBerco();
        var srv = MundoDeTeste.Servidor(ilha);
        Combate.Semear(srv, ilha);
        Fauna.Semear(srv, ilha);
        srv.AddPlayer(1, ilha.Center);
        srv.NoChao.Add(new ItemNoChao { Tipo = TipoItem.Tesouro, Sub = 1, Qtd = 1, Pos = ilha.Center + new Vector3(1, 3, 1) });
        srv.Flechas.Add(new Flecha { Pos = new Vector3(0, 10, 0), Vel = new Vector3(20, 4, 0), Origem = Vector3.Zero });
        srv.Dardos.Add(new ProjetilMagico { Pos = new Vector3(0, 10, 0), Vel = new Vector3(0, 0, 15) });
        srv.Frota.Add(ShipKind.Chalupa);

        // The client is a second world built on the same island, so ApplyVivos replaces its own
        // seeded creatures instead of adding to them.
        var cli = MundoDeTeste.Servidor(ilha);
        NetProtocol.ApplyVivos(cli, NetProtocol.WriteVivos(srv));

        Assert.NotEmpty(cli.Bichos);
        // Bichos and Esqueletos are capped on the wire by MaxBichos and MaxEsqueletos, so the
        // client may hold fewer than the server.
        Assert.Equal(Math.Min(srv.Bichos.Count, NetProtocol.MaxBichos), cli.Bichos.Count);
        Assert.Equal(Math.Min(srv.Esqueletos.Count, NetProtocol.MaxEsqueletos), cli.Esqueletos.Count);
        Assert.Equal(srv.Chefes.Select(c => c.Tipo), cli.Chefes.Select(c => c.Tipo));
        Assert.Equal(TipoItem.Tesouro, Assert.Single(cli.NoChao).Tipo);
        Assert.Equal(new[] { ShipKind.Chalupa }, cli.Frota);

        // Between snapshots the client flies the arrow on its parabola and the dart straight.
        var flecha = Assert.Single(cli.Flechas);
        var dardo = Assert.Single(cli.Dardos);
        // The asserts expect 30 steps to span half a second: the dart at 15 m/s goes 7.5 m along
        // Z, and the arrow's 20 m/s gives about 10 m in X.
        for (int i = 0; i < 30; i++) NetProtocol.VoaLocalmente(cli, SimConfig.Dt);
        Assert.InRange(flecha.Pos.X, 9.9f, 10.1f);
        // Gravity acts only on the arrow: its vertical speed falls below the starting 4, while the
        // dart's position stays exactly on its line.
        Assert.True(flecha.Vel.Y < 4f && flecha.Pos.Y < 12f);
        Assert.NotEqual(flecha.Pos, flecha.Ant);
        Assert.Equal(new Vector3(0, 10, 7.5f), dardo.Pos);
    }

    [Fact]
    public void ColheitaDoServidorSomeDaIlhaDoCliente()
    {
        var ilha = MundoDeTeste.Berco;
        var planta = ilha.Plantios[0].Pos;
        // The harvest request carries only the island seed.
        Assert.Equal(ilha.Seed, NetProtocol.ReadPedidoDeColheita(NetProtocol.WritePedidoDeColheita(ilha.Seed)));

        // Kind 8 carries one harvest as it happens; the island's list answers the client's request.
        var srv = MundoDeTeste.Servidor();
        // The harvested plant is named by its position and island seed, so the client looks it up
        // on its own copy of the island.
        srv.Colheitas.Add(new EventoColheita(planta, ilha.Seed, 5000));
        srv.Danos.Add(new EventoDano(planta, 12f, true, false, false));
        var colhidos = new List<(Vector3, int)> { (ilha.Plantios[1].Pos, 5000), (ilha.Plantios[2].Pos, 10) };
        // Each listed harvest carries a tick, and tickAgora gives the current tick they are judged
        // against.
        var corpo = NetProtocol.WriteColheitaDaIlha(ilha.Seed, colhidos, tickAgora: 100);

        var daCliente = MundoDeTeste.NovoBerco();
        var cli = MundoDeTeste.Servidor(daCliente);
        int antes = daCliente.Plantios.Count;
        NetProtocol.ApplyAnuncios(cli, NetProtocol.WriteAnuncios(srv));
        Assert.Equal(12f, Assert.Single(cli.Danos).Valor);
        // ApplyAnuncios removes exactly one plant, the one at the harvested position, besides
        // delivering the damage event.
        Assert.Equal(antes - 1, daCliente.Plantios.Count);
        Assert.DoesNotContain(daCliente.Plantios, pl => pl.Pos == planta);

        // Of the two listed harvests only one is applied with tickAgora 100, and the method
        // returns how many plants it removed.
        Assert.Equal(1, NetProtocol.ApplyColheitaDaIlha(cli, corpo));
        Assert.Equal(antes - 2, daCliente.Plantios.Count);
        // A world without that island has nothing to remove, so the count is 0.
        Assert.Equal(0, NetProtocol.ApplyColheitaDaIlha(new SimWorld(), corpo));
    }

    [Fact]
    public void PrevisaoDoClienteAndaENavegaComoOServidor()
    {
        var ilha = MundoDeTeste.Berco;
        var cais = ilha.Porto!.Centro + new Vector3(2f, 0f, 2f);
        var inicio = new Vector3(cais.X, ilha.HeightAt(cais.X, cais.Z) + 0.05f, cais.Z);
        var srv = MundoDeTeste.Servidor();
        var cli = MundoDeTeste.Servidor();
        var ps = srv.AddPlayer(1, inicio);
        var pc = cli.AddPlayer(1, inicio);
        var anda = new InputCommand { MoveX = 0.6f, MoveZ = 0.8f, Held = Buttons.None };
        var inputs = new Dictionary<int, InputCommand> { [1] = anda };
        for (int i = 0; i < 40; i++)
        {
            srv.Step(inputs);
            // The client steps only its own player with the same command the server gets for that
            // id.
            cli.StepPlayerOnly(pc, in anda);
        }
        Assert.True(Vector3.Distance(inicio, ps.Position) > 1f);
        // Exact equality: prediction must reproduce the server's movement bit for bit, not just
        // approximately.
        Assert.Equal(ps.Position, pc.Position);

        // At the wheel: the client turns its own ship as the server does, and predicts in silence.
        foreach (var w in new[] { srv, cli })
        {
            // Player 2 is placed at the helm and marked as pilot, so its RawSide input turns the
            // wheel.
            w.Ship = new ShipState(ShipKind.Chalupa) { Position = new Vector3(3000f, 0f, 0f), PilotId = 2 };
            w.AddPlayer(2, w.Ship.HelmWorld);
        }
        var leme = new Dictionary<int, InputCommand> { [2] = new InputCommand { RawSide = 1f } };
        for (int i = 0; i < 20; i++)
        {
            srv.Step(leme);
            // StepShipOnly reads the same input dictionary as the server's Step.
            cli.StepShipOnly(leme);
        }
        Assert.True(cli.Ship!.Wheel > 0f);
        Assert.Equal(srv.Ship!.Wheel, cli.Ship.Wheel);
        // After the predicting step the client is no longer in prediction mode and has queued no
        // sounds, so prediction does not replay effects the server will send.
        Assert.False(cli.Prevendo);
        Assert.Empty(cli.Sons);
    }
}
