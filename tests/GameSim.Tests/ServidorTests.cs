using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using GameSim;
using LiteNetLib;
using LiteNetLib.Utils;
using Server;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace GameSim.Tests;

/// <summary>
/// Db is static (one database path per process) and Servidor.Roda calls Db.Init: every server and
/// Db test joins this collection, which runs apart from all others, one test at a time.
/// </summary>
[CollectionDefinition("Servidor", DisableParallelization = true)]
public sealed class ColecaoDoServidor : ICollectionFixture<MarCompartilhado> { }

/// <summary>Runs a class's tests in the order they are written.</summary>
public sealed class NaOrdemEscrita : ITestCaseOrderer
{
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> casos) where T : ITestCase =>
        casos.OrderBy(c => ((IReflectionMethodInfo)c.TestMethod.Method).MethodInfo.MetadataToken);
}

/// <summary>
/// A server run as a host runs it: Servidor.Roda on a thread with a cancellation token, a database
/// file in a temp folder and a UDP port the OS gave free.
/// </summary>
public sealed class MarNoAr : IDisposable
{
    /// <summary>The folder of every database these tests make, removed when the collection ends.</summary>
    public static readonly string Pasta = Path.Combine(Path.GetTempPath(), "servidor-testes-" + Environment.ProcessId);

    public static string BancoNovo() =>
        Path.Combine(Directory.CreateDirectory(Path.Combine(Pasta, Guid.NewGuid().ToString("N"))).FullName, "mar.db");

    public readonly int Porta;
    public readonly string Banco;
    readonly CancellationTokenSource _parar = new();
    readonly Thread _linha;
    Exception? _queda;

    /// <summary><paramref name="banco"/> is reused when given (a restart); a fresh one otherwise.</summary>
    public MarNoAr(string? banco, params string[] opcoes)
    {
        using (var livre = new UdpClient(0)) Porta = ((IPEndPoint)livre.Client.LocalEndPoint!).Port;
        Banco = banco ?? BancoNovo();
        string[] args = [.. opcoes, "--port", Porta.ToString(), "--banco", Banco];
        _linha = new Thread(() =>
        {
            try { Servidor.Roda(args, _parar.Token); }
            catch (Exception e) { _queda = e; }
        }) { IsBackground = true };
        _linha.Start();
    }

    /// <summary>Cancels the run and waits for its last save.</summary>
    public void Dispose()
    {
        _parar.Cancel();
        _linha.Join();
        if (_queda != null) throw new InvalidOperationException("o servidor caiu", _queda);
    }
}

/// <summary>
/// The training sea shared by the tests that don't interfere: opened on first use, closed before a
/// test that needs the database alone, and at the end of the collection.
/// </summary>
public sealed class MarCompartilhado : IDisposable
{
    /// <summary>The chest the book of this sea holds: its id, where it stands, 9 arrows in slot 3.</summary>
    public const int IdDoBau = 7;
    public static readonly Vector3 OndeDoBau = new(5300f, 30f, 0f);

    MarNoAr? _mar;

    public MarNoAr Abre()
    {
        if (_mar != null) return _mar;
        // no request lifts a chest: a sea with one comes from its book
        var banco = MarNoAr.BancoNovo();
        Db.Init(banco);
        var livro = new RegistroDoMar
        {
            Moveis = [[(double)TipoItem.Bau, 0, OndeDoBau.X, OndeDoBau.Y, OndeDoBau.Z, 0, IdDoBau, 3, (double)TipoItem.Flecha, 0, 9]],
        };
        Db.GravaLivro(MundoDeTeste.Semente, livro.ParaJson());
        return _mar = new MarNoAr(banco, "--treino", "--senha", "mar", "--ocean", "storm", "--wind", "1.25", "--moedas", "500");
    }

    public void Fecha()
    {
        _mar?.Dispose();
        _mar = null;
    }

    public void Dispose()
    {
        Fecha();
        if (Directory.Exists(MarNoAr.Pasta)) Directory.Delete(MarNoAr.Pasta, true);
    }
}

/// <summary>
/// A player as the game client is one: LiteNetLib over loopback with the connection key, every
/// message a kind byte and a NetProtocol body. Keeps its own copy of the sea from kinds 2 and 7.
/// </summary>
public sealed class Cliente : IDisposable
{
    readonly NetManager _rede;
    readonly List<(byte Tipo, byte[] Corpo)> _chegou = [];
    NetPeer _par;
    public int Id = -1;
    public readonly SimWorld Mar = new();
    public readonly Dictionary<int, uint> Acks = [];

    public Cliente(MarNoAr mar)
    {
        var ouvido = new EventBasedNetListener();
        ouvido.NetworkReceiveEvent += (_, r, _, _) =>
        {
            _chegou.Add((r.GetByte(), r.GetRemainingBytes()));
            r.Recycle();
        };
        _rede = new NetManager(ouvido);
        _rede.Start();
        _par = _rede.Connect("127.0.0.1", mar.Porta, NetProtocol.Key);
        // the server builds its cradle before it listens
        Ate(() =>
        {
            if (_par.ConnectionState == ConnectionState.Disconnected)
                _par = _rede.Connect("127.0.0.1", mar.Porta, NetProtocol.Key);
            return _par.ConnectionState == ConnectionState.Connected;
        }, "conexao", 30000);
    }

    public PlayerState Eu => Mar.Players[Id];

    public void Manda(byte tipo, byte[] corpo)
    {
        var w = new NetDataWriter();
        w.Put(tipo);
        w.Put(corpo);
        _par.Send(w, DeliveryMethod.ReliableOrdered);
    }

    public void Ate(Func<bool> pronto, string oQue, int ms = 8000)
    {
        var relogio = Stopwatch.StartNew();
        while (!pronto())
        {
            if (relogio.ElapsedMilliseconds > ms) throw new TimeoutException("esperando " + oQue);
            _rede.PollEvents();
            Thread.Sleep(2);
        }
    }

    /// <summary>The first message of this kind that <paramref name="serve"/> accepts; the ones of
    /// the kind before it are dropped.</summary>
    public byte[] Espera(byte tipo, Func<byte[], bool>? serve = null, int ms = 8000)
    {
        byte[]? achou = null;
        Ate(() =>
        {
            for (int i = 0; i < _chegou.Count && achou == null; i++)
            {
                if (_chegou[i].Tipo != tipo) continue;
                var corpo = _chegou[i].Corpo;
                _chegou.RemoveAt(i--);
                if (serve == null || serve(corpo)) achou = corpo;
            }
            return achou != null;
        }, "tipo " + tipo, ms);
        return achou!;
    }

    /// <summary>How many of this kind came and were not taken yet.</summary>
    public int Conta(byte tipo) => _chegou.Count(m => m.Tipo == tipo);

    /// <summary>Drops all that came so far, the messages not yet polled too.</summary>
    public void Esquece()
    {
        _rede.PollEvents();
        _chegou.Clear();
    }

    /// <summary>Kind 4; on ok, the player id of kind 0.</summary>
    public (bool Ok, string Msg) Entra(string nome, string senha = "mar", Vocacao v = Vocacao.Espadachim)
    {
        Manda(4, NetProtocol.WriteAuthRequest(false, nome, senha, v));
        var r = NetProtocol.ReadAuthResponse(Espera(5));
        if (r.ok) Id = BitConverter.ToInt32(Espera(0));
        return r;
    }

    /// <summary>The kinds 2 from now on, applied to the client's sea, till <paramref name="ate"/> holds.</summary>
    public SimWorld Estado(Func<SimWorld, bool>? ate = null, int ms = 8000)
    {
        _rede.PollEvents();
        _chegou.RemoveAll(m => m.Tipo == 2);
        Espera(2, c =>
        {
            NetProtocol.ApplyWorld(Mar, c, Acks);
            return ate == null || ate(Mar);
        }, ms);
        return Mar;
    }

    public FichaDoMarujo Ficha(Func<FichaDoMarujo, bool>? serve = null) =>
        NetProtocol.ReadFicha(Espera(10, c => serve == null || serve(NetProtocol.ReadFicha(c))));

    /// <summary>Kind 6 and its answer, 15; the next ficha is then the one sent with it.</summary>
    public (bool Ok, string Porque) Pede(TipoPedido tipo, int a = 0, int b = 0, Vector3 onde = default)
    {
        Manda(6, NetProtocol.WritePedido(new PedidoDoMarujo(tipo, a, b, onde)));
        byte[]? resposta = null;
        Ate(() =>
        {
            int i = _chegou.FindIndex(m => m.Tipo == 15);
            if (i < 0) return false;
            resposta = _chegou[i].Corpo;
            for (; i >= 0; i--)
                if (_chegou[i].Tipo is 15 or 10) _chegou.RemoveAt(i);
            return true;
        }, "resposta");
        return NetProtocol.ReadResposta(resposta!);
    }

    public (bool Ok, string Porque) Trapaca(Trapaca t, int b = 0, Vector3 onde = default) =>
        Pede(TipoPedido.Trapaca, (int)t, b, onde);

    /// <summary>Kind 13 and its answer, 14: the harvested points of the island.</summary>
    public List<(Vector3 Pos, int Cresce)> Colheita(int semente)
    {
        Manda(13, NetProtocol.WritePedidoDeColheita(semente));
        using var r = new BinaryReader(new MemoryStream(Espera(14, c => BitConverter.ToInt32(c) == semente)));
        r.ReadInt32();
        int n = r.ReadUInt16();
        var l = new List<(Vector3, int)>();
        for (int i = 0; i < n; i++) l.Add((new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()), r.ReadInt32()));
        return l;
    }

    /// <summary>Leaves, and waits till the server has heard it.</summary>
    public void Dispose()
    {
        _par.Disconnect();
        try { Ate(() => _par.ConnectionState == ConnectionState.Disconnected, "saida", 2000); }
        catch (TimeoutException) { }
        _rede.Stop();
    }
}

/// <summary>
/// The server end to end, as players reach it: the tests of the shared training sea first, then
/// those with runs of their own.
/// </summary>
[Collection("Servidor")]
[TestCaseOrderer("GameSim.Tests.NaOrdemEscrita", "GameSim.Tests")]
public class ServidorTests
{
    const int Semente = MundoDeTeste.Semente;
    readonly MarCompartilhado _mar;

    public ServidorTests(MarCompartilhado mar) => _mar = mar;

    /// <summary>Where FindSpawnPoint puts a new player: beside the cradle's harbour.</summary>
    static Vector3 Cais => MundoDeTeste.Berco.Porto!.Centro + new Vector3(2f, 0f, 2f);

    static float DistXZ(Vector3 a, Vector3 b) => Vector2.Distance(new(a.X, a.Z), new(b.X, b.Z));

    static Vector3 Onde(FichaDoMarujo f) => new(f.Onde[0], f.Onde[1], f.Onde[2]);

    static int Conta(FichaDoMarujo f, TipoItem tipo) => f.Mochila.Where(l => l[1] == (int)tipo).Sum(l => l[3]);

    /// <summary>The n-th plant nearest the cradle's harbour that a new Espadachim can harvest.</summary>
    static Plantio Planta(int n)
    {
        var novo = new SimWorld().AddPlayer(1, Vector3.Zero);
        Vocacoes.Embarca(novo, Vocacao.Espadachim);
        return MundoDeTeste.Berco.Plantios.Where(pl => !pl.EhArvore && Colheita.PodeColher(novo, pl, out _))
            .OrderBy(pl => DistXZ(pl.Pos, Cais)).ElementAt(n);
    }

    static (bool Ok, string Porque) Colhe(Cliente c, Plantio pl)
    {
        c.Trapaca(Trapaca.Teleporte, 0, pl.Pos + new Vector3(0.5f, 0.5f, 0f));
        return c.Pede(TipoPedido.Colher, 0, 0, pl.Pos);
    }

    [Fact]
    public void AbreOMarDasOpcoesComOLivroDaSemente()
    {
        var mar = _mar.Abre();
        using var a = new Cliente(mar);
        Assert.True(a.Entra("abel").Ok);

        var w = a.Estado();
        Assert.Equal(Semente, w.SementeDoMundo);
        Assert.Equal(OceanPreset.Storm, w.OceanWeather.Snapshot.ToPreset);
        Assert.Equal(1.25f, w.OceanWeather.Snapshot.ToWindYaw);
        // the chest came from the book of this seed
        NetProtocol.ApplyVivos(a.Mar, a.Espera(7));
        Assert.Contains(a.Mar.Moveis, m => m.Id == MarCompartilhado.IdDoBau && m.Tipo == TipoItem.Bau);

        using var banco = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + mar.Banco);
        banco.Open();
        using var cmd = banco.CreateCommand();
        cmd.CommandText = "SELECT group_concat(name) FROM (SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' ORDER BY name)";
        Assert.Equal("accounts,fichas,loadouts,mundos", cmd.ExecuteScalar());
    }

    [Fact]
    public void EntradaDaOKitNoCaisOuRecusaComAMensagemDoServidor()
    {
        var mar = _mar.Abre();
        var marujos = new List<Cliente>();
        Cliente Novo() { var c = new Cliente(mar); marujos.Add(c); return c; }
        try
        {
            var a = Novo();
            Assert.Equal((false, "senha do mar errada"), a.Entra("bia", "terra"));
            Assert.Equal((false, "sem nome"), a.Entra("  "));
            Assert.Equal((true, "ok"), a.Entra(" bia ", v: Vocacao.Caçador));
            Assert.True(a.Id > 0);

            var f = a.Ficha();
            Assert.Equal("bia", f.Nome);
            Assert.Equal(500, f.Moedas);                           // --moedas, from the first ficha on
            Assert.Equal(20, Conta(f, TipoItem.Flecha));           // the hunter's kit
            Assert.Equal((int)TipoEspada.Arco, f.EspadaAtual);
            Assert.True(DistXZ(Onde(f), Cais) < 0.01f);
            Assert.Contains((a.Id, "bia"), NetProtocol.ReadNomes(a.Espera(11)));

            Assert.Equal((false, "conta ja esta online"), Novo().Entra("BIA"));
            for (int i = 0; i < 3; i++) Assert.True(Novo().Entra("cal" + i).Ok);
            Assert.Equal(4, NetProtocol.ReadNomes(a.Espera(11, c => NetProtocol.ReadNomes(c).Count == 4)).Count);
            Assert.Equal((false, "mar cheio (4 marujos)"), Novo().Entra("quinto"));
        }
        finally
        {
            foreach (var c in marujos) c.Dispose();
        }
    }

    [Fact]
    public void ComandosEntramPorTickEOUltimoSeRepeteComAckNoEstado()
    {
        using var a = new Cliente(_mar.Abre());
        Assert.True(a.Entra("dan").Ok);
        var antes = a.Estado().Players[a.Id].Position;

        var lote = Enumerable.Range(1, 30).Select(t => new InputCommand { Tick = (uint)t, MoveX = -1f }).ToList();
        a.Manda(1, NetProtocol.WriteInputBatch(lote));
        var vistos = new List<uint>();
        a.Estado(w => { if (a.Acks[a.Id] != 0) vistos.Add(a.Acks[a.Id]); return a.Acks[a.Id] == 30; });
        // twelve at most wait in the queue: the oldest were dropped
        Assert.All(vistos, t => Assert.InRange(t, 19u, 30u));
        var noFim = a.Eu.Position;
        Assert.True(antes.X - noFim.X > 0.5f, $"{antes} -> {noFim}");

        // the queue is empty: the last command goes on
        Thread.Sleep(500);
        var depois = a.Estado().Players[a.Id].Position;
        Assert.True(noFim.X - depois.X > 0.5f, $"{noFim} -> {depois}");
        Assert.Equal(30u, a.Acks[a.Id]);
    }

    [Fact]
    public void EstadoTrintaVezesVivosDezFichaUmaPorSegundo()
    {
        using var a = new Cliente(_mar.Abre());
        Assert.True(a.Entra("eva").Ok);
        a.Espera(10);
        a.Esquece();
        var relogio = Stopwatch.StartNew();
        a.Ate(() => relogio.ElapsedMilliseconds >= 2000, "dois segundos", 4000);
        Assert.InRange(a.Conta(2), 40, 80);
        Assert.InRange(a.Conta(7), 12, 28);
        Assert.InRange(a.Conta(10), 1, 3);
        // each reads whole as the client reads it
        Assert.Contains(a.Id, a.Estado().Players.Keys);
        NetProtocol.ApplyVivos(a.Mar, a.Espera(7));
        Assert.Equal("eva", a.Ficha().Nome);
    }

    [Fact]
    public void PedidoResponde15ComAFichaEOBauVaiATodos()
    {
        var mar = _mar.Abre();
        using var a = new Cliente(mar);
        using var b = new Cliente(mar);
        Assert.True(a.Entra("fabio").Ok);
        Assert.True(b.Entra("gil").Ok);

        Assert.Equal((true, ""), a.Trapaca(Trapaca.Moedas, 77));
        Assert.Equal(577, a.Ficha().Moedas);
        Assert.Equal((false, "QUANTIDADE ZERO"), a.Trapaca(Trapaca.Item, Trapacas.Empacota(TipoItem.Flecha, 0, 0)));

        // out of the chest's reach: refused, and still everyone hears the chest
        Assert.False(a.Pede(TipoPedido.Bau, (int)BausDoMundo.Op.Abrir, MarCompartilhado.IdDoBau).Ok);
        foreach (var c in new[] { a, b }) c.Espera(12);
        a.Trapaca(Trapaca.Teleporte, 0, MarCompartilhado.OndeDoBau + new Vector3(1f, 0f, 0f));
        Assert.Equal((true, ""), a.Pede(TipoPedido.Bau, (int)BausDoMundo.Op.PraMochila, MarCompartilhado.IdDoBau,
            new Vector3(3f, 5f, 0f)));
        Assert.Equal(9, Conta(a.Ficha(), TipoItem.Flecha));
        foreach (var c in new[] { a, b })
        {
            var (id, itens) = NetProtocol.ReadBau(c.Espera(12));
            Assert.Equal(MarCompartilhado.IdDoBau, id);
            Assert.True(itens[3].Vazio);
        }
    }

    [Fact]
    public void ColheitaDaIlhaVivaVoltaPelaSemente()
    {
        using var a = new Cliente(_mar.Abre());
        Assert.True(a.Entra("hugo").Ok);
        var pl = Planta(0);
        Assert.True(Colhe(a, pl).Ok);
        int tick = a.Estado().Tick;

        var (_, cresce) = Assert.Single(a.Colheita(MundoDeTeste.Berco.Seed), c => DistXZ(c.Pos, pl.Pos) < 0.01f);
        Assert.InRange(cresce, tick + Island.RebrotaTicks - 120, tick + Island.RebrotaTicks);
        Assert.Empty(a.Colheita(12345));
    }

    [Fact]
    public void AnuncioDoQueAconteceVaiATodosUmaVez()
    {
        var mar = _mar.Abre();
        using var a = new Cliente(mar);
        using var b = new Cliente(mar);
        Assert.True(a.Entra("ines").Ok);
        Assert.True(b.Entra("joao").Ok);
        b.Trapaca(Trapaca.Teleporte, 0, Cais + new Vector3(-20f, 3f, 0f));
        // an item at the feet: picked up on the next step
        a.Trapaca(Trapaca.ItemNoChao, Trapacas.Empacota(TipoItem.Flecha, 0, 33), a.Estado().Players[a.Id].Position);

        foreach (var c in new[] { a, b })
            c.Espera(8, corpo =>
            {
                NetProtocol.ApplyAnuncios(c.Mar, corpo);
                return c.Mar.Coletas.Any(e => e.Tipo == TipoItem.Flecha && e.Qtd == 33);
            });
        Thread.Sleep(300);
        b.Mar.Coletas.Clear();
        b.Esquece();
        Assert.Empty(b.Mar.Coletas);
        Assert.Equal(33, Conta(a.Ficha(f => Conta(f, TipoItem.Flecha) > 0), TipoItem.Flecha));
    }

    [Fact]
    public void TreinoPoeOMarujoAoLadoDoMaisPerto()
    {
        var mar = _mar.Abre();
        using var a = new Cliente(mar);
        using var b = new Cliente(mar);
        Assert.True(a.Entra("kai").Ok);
        Assert.True(b.Entra("leo").Ok);
        b.Trapaca(Trapaca.Teleporte, 0, Cais + new Vector3(-40f, 3f, 0f));
        b.Estado(w => DistXZ(w.Players[b.Id].Position, Cais) > 30f);
        b.Manda(9, []);

        var w = b.Estado(w => DistXZ(w.Players[b.Id].Position, Cais) < 10f);
        var alvo = w.Players[a.Id].Position + new Vector3(2.5f, 1.5f, 2.5f);
        Assert.True(DistXZ(w.Players[b.Id].Position, alvo) < 0.5f, $"{w.Players[b.Id].Position} vs {alvo}");
    }

    [Fact]
    public void QuemSaiDeixaAFichaGravadaEVoltaComEla()
    {
        var mar = _mar.Abre();
        using var b = new Cliente(mar);
        Assert.True(b.Entra("mia").Ok);
        Vector3 onde;
        using (var a = new Cliente(mar))
        {
            Assert.True(a.Entra("nuno").Ok);
            a.Trapaca(Trapaca.Item, Trapacas.Empacota(TipoItem.Flecha, 0, 42));
            a.Trapaca(Trapaca.Teleporte, 0, Cais + new Vector3(-30f, 3f, 10f));
            onde = a.Estado().Players[a.Id].Position;
            b.Espera(11, c => NetProtocol.ReadNomes(c).Count == 2);
        }
        Assert.Equal([(b.Id, "mia")], NetProtocol.ReadNomes(b.Espera(11)));
        Assert.NotNull(Db.LeFicha(Db.ContaPeloNome("nuno"), Semente));

        using var de = new Cliente(mar);
        Assert.True(de.Entra("Nuno").Ok);
        var f = de.Ficha();
        Assert.Equal(42, Conta(f, TipoItem.Flecha));
        Assert.True(DistXZ(Onde(f), onde) < 1f, $"{Onde(f)} vs {onde}");
        Assert.Contains((de.Id, "Nuno"), NetProtocol.ReadNomes(b.Espera(11)));
    }

    [Fact]
    public void AutosaveGravaOLivroEAsFichasACadaTrintaSegundos()
    {
        using var a = new Cliente(_mar.Abre());
        Assert.True(a.Entra("olga").Ok);
        a.Trapaca(Trapaca.Moedas, 3);
        int proximo = (a.Estado().Tick / 1800 + 1) * 1800;
        a.Estado(w => w.Tick > proximo, 45000);

        Assert.InRange(RegistroDoMar.DoJson(Db.LeLivro(Semente)!)!.Tick, proximo, proximo + 30);
        Assert.Equal(503, FichaDoMarujo.DoJson(Db.LeFicha(Db.ContaPeloNome("olga"), Semente)!)!.Moedas);
    }

    [Fact]
    public void IlhaLongeSaiComAMemoriaEAPertoNasce()
    {
        _mar.Fecha();
        using var mar = new MarNoAr(null);
        using var a = new Cliente(mar);
        Assert.True(a.Entra("pia").Ok);
        var pl = Planta(0);
        Assert.True(Colhe(a, pl).Ok);
        a.Trapaca(Trapaca.ItemNoChao, Trapacas.Empacota(TipoItem.Flecha, 0, 77), Cais);

        // a wild island far beyond the eviction radius
        var ilhas = new List<FichaDeIlha>();
        Arquipelago.EmVolta(Semente, MundoDeTeste.Berco.Center, 6000f, ilhas);
        var longe = ilhas.First(f => f.Papel == PapelDaIlha.Selvagem && DistXZ(f.Centro, MundoDeTeste.Berco.Center) > 4500f);
        a.Trapaca(Trapaca.Teleporte, 0, longe.Centro + new Vector3(longe.Raio + 60f, 2f, 0f));

        a.Espera(7, c =>
        {
            NetProtocol.ApplyVivos(a.Mar, c);
            return a.Mar.Bichos.Any(bi => DistXZ(bi.Pos, longe.Centro) < longe.Raio + 100f);
        }, 20000);
        // the cradle left with its creatures and items; its harvest is in the book
        Assert.DoesNotContain(a.Mar.Bichos, bi => DistXZ(bi.Pos, MundoDeTeste.Berco.Center) < 500f);
        Assert.DoesNotContain(a.Mar.NoChao, it => it.Qtd == 77);
        Assert.Contains(a.Colheita(MundoDeTeste.Berco.Seed), c => DistXZ(c.Pos, pl.Pos) < 0.01f);
    }

    [Fact]
    public void ReabrirComOMesmoBancoDevolveOMundoEAsFichas()
    {
        _mar.Fecha();
        var pl = Planta(1);
        string banco;
        Vector3 onde;
        using (var mar = new MarNoAr(null))
        using (var a = new Cliente(mar))
        {
            banco = mar.Banco;
            Assert.True(a.Entra("rui").Ok);
            a.Trapaca(Trapaca.Moedas, 1000);
            Assert.True(a.Pede(TipoPedido.Estaleiro, (int)Obra.CompraChalupa).Ok);
            Assert.True(Colhe(a, pl).Ok);
            a.Trapaca(Trapaca.Item, Trapacas.Empacota(TipoItem.Flecha, 0, 12));
            onde = a.Estado().Players[a.Id].Position;
        }   // cancelled with rui aboard: the last save

        using (var mar = new MarNoAr(banco))
        using (var a = new Cliente(mar))
        {
            Assert.True(a.Entra("rui").Ok);
            var f = a.Ficha();
            Assert.Equal(600, f.Moedas);
            Assert.Equal(12, Conta(f, TipoItem.Flecha));
            Assert.True(DistXZ(Onde(f), onde) < 1f);
            Assert.Equal(ShipKind.Chalupa, a.Estado().Ship?.Spec.Kind);
            NetProtocol.ApplyVivos(a.Mar, a.Espera(7));
            Assert.Contains(ShipKind.Chalupa, a.Mar.Frota);
            Assert.Contains(a.Colheita(MundoDeTeste.Berco.Seed), c => DistXZ(c.Pos, pl.Pos) < 0.01f);
        }
    }

    [Fact]
    public void DbGuardaContasLoadoutsResultadosFichasELivros()
    {
        _mar.Fecha();
        Db.Init(MarNoAr.BancoNovo());

        Assert.Equal((0L, "usuario: 3-16 caracteres"), Db.Register(" ab ", "1234"));
        Assert.Equal((0L, "usuario: 3-16 caracteres"), Db.Register(new string('x', 17), "1234"));
        Assert.Equal((0L, "senha: minimo 4 caracteres"), Db.Register("zeca", "123"));
        var (zeca, erro) = Db.Register(" zeca ", "segredo");
        Assert.True(zeca > 0);
        Assert.Null(erro);
        Assert.Equal((0L, "usuario ja existe"), Db.Register("ZECA", "outra"));
        Assert.Equal((zeca, (string?)null), Db.Login(" Zeca", "segredo"));
        Assert.Equal((0L, "senha errada"), Db.Login("zeca", "segreda"));
        Assert.Equal((0L, "usuario nao existe"), Db.Login("ninguem", "segredo"));

        // by name: no password, one account whatever the case; an account with a password gives 0
        long livre = Db.ContaPeloNome(" Livre ");
        Assert.True(livre > zeca);
        Assert.Equal(livre, Db.ContaPeloNome("LIVRE"));
        Assert.Equal(0L, Db.ContaPeloNome("zeca"));
        Assert.Equal((0L, "senha errada"), Db.Login("livre", ""));

        Assert.Equal(new byte[] { 0, 4, 6, 0 }, Db.GetLoadout(zeca));
        Db.SaveLoadout(zeca, 1, 2, 3, 4);
        Db.SaveLoadout(zeca, 9, 8, 7, 255);
        Assert.Equal(new byte[] { 9, 8, 7, 255 }, Db.GetLoadout(zeca));

        Db.AddResult(zeca, true, 3);
        Db.AddResult(zeca, false, 2);
        Db.AddResult(9999, true, 1);
        Assert.Equal((1, 1, 5), Db.GetStats(zeca));
        Assert.Equal((0, 0, 0), Db.GetStats(9999));

        Assert.Null(Db.LeFicha(livre, 1));
        Db.GravaFicha(livre, 1, "{\"Moedas\":1}");
        Db.GravaFicha(livre, 1, "{\"Moedas\":2}");
        Db.GravaFicha(livre, 2, "{\"Moedas\":3}");
        Assert.Equal("{\"Moedas\":2}", Db.LeFicha(livre, 1));
        Assert.Null(Db.LeLivro(1));
        Db.GravaLivro(1, "a");
        Db.GravaLivro(1, "b");
        Assert.Equal("b", Db.LeLivro(1));
    }
}
