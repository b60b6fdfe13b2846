/*
 * Tests treasure voyages on the simulation alone, with no server: each test builds a fresh
 * SimWorld holding the cradle island and one player beside its harbour, sends requests through
 * Pedidos.Aplica, and checks coins, voyages, carried cargo and items on the ground. The island is
 * costly to build, so it is made once behind a Lazy and shared by every test. Tests that accept a
 * voyage first fill PostoPago with 1; the entry-fee test shows that accepting is refused without
 * it.
 */
using System.Numerics;
using GameSim;

namespace GameSim.Tests;

public class ViagensTests
{
    const int Semente = 140140;

    // O berço como o servidor o ergue; construído uma vez só, porque é caro.
    static readonly Lazy<Island> Berco = new(() =>
    {
        // Mundo.Aplica runs before the cradle's card is read, so the island is built under the
        // same shape that Mar later copies into each world from Mundo.Forma.
        var forma = FormaDoMundo.DoSimConfig();
        Mundo.Aplica(in forma);
        var f = Arquipelago.FichaDoBerco(Semente);
        return new Island(f.Semente, f.Centro, f.Raio, f.Papel, Semente);
    });

    /// <summary>Um mar com o berço e um marujo no cais, como FindSpawnPoint.</summary>
    static (SimWorld w, PlayerState p) Mar()
    {
        var berco = Berco.Value;
        // GroundY and KillY are set far below anything used here, so no ground plane or kill
        // height acts on a player the tests move around.
        var w = new SimWorld { SementeDoMundo = Semente, Forma = Mundo.Forma, GroundY = -1000f, KillY = float.MinValue };
        w.Islands.Add(berco);
        var cais = berco.Porto!.Centro + new Vector3(2f, 0f, 2f);
        // The player stands 0.6 above the island's height at the harbour point, which is offset by
        // (2, 0, 2) from the harbour centre.
        return (w, w.AddPlayer(1, new Vector3(cais.X, berco.HeightAt(cais.X, cais.Z) + 0.6f, cais.Z)));
    }

    /// <summary>
    /// The offer goes in the request's first int; the same offer twice is refused, while distinct
    /// offers give distinct voyages.
    /// </summary>
    static PedidoDoMarujo Aceitar(Vector3 onde, int oferta = 0) => new(TipoPedido.ViagemAceitar, oferta, 0, onde);

    [Fact]
    public void AceitaCavaCarregaEEntregaNoPortoAteFechar()
    {
        var (w, p) = Mar();
        Array.Fill(p.PostoPago, (byte)1);
        var porto = p.Position;
        Assert.True(Pedidos.Aplica(w, p, Aceitar(porto)));
        var v = Assert.Single(p.Viagens);
        foreach (var cova in v.Covas.ToList())
        {
            p.Position = cova.Marca;
            Assert.True(Pedidos.Aplica(w, p, new PedidoDoMarujo(TipoPedido.Cavar, 0, 0, cova.Marca)));
            var it = w.NoChao[^1];
            Assert.Equal((int)cova.Tesouro, it.Sub);
            // Carencia is zeroed so the freshly dug item can be taken by CargaPegar on the very
            // next request.
            it.Carencia = 0;
            Assert.True(Pedidos.Aplica(w, p, new PedidoDoMarujo(TipoPedido.CargaPegar, 0, 0, it.Pos)));
            p.Position = porto;
            int antes = p.Moedas;
            Assert.True(Pedidos.Aplica(w, p, new PedidoDoMarujo(TipoPedido.ViagemEntregar)));
            // Each hole delivered at the harbour pays exactly PagaPorCova.
            Assert.Equal(antes + v.PagaPorCova, p.Moedas);
        }
        Assert.Empty(p.Viagens);
        Assert.Equal(1, p.ContratosFechados);
        // Closing the contract raises reputation with its patron by 1 + Nivel / 10; for example,
        // Nivel 25 gives 3.
        Assert.Equal(1 + v.Nivel / 10, p.Reputacao[(byte)v.Patrao]);
    }

    [Fact]
    public void CavarLongeDaMarcaNaoAchaNada()
    {
        var (w, p) = Mar();
        Array.Fill(p.PostoPago, (byte)1);
        Assert.True(Pedidos.Aplica(w, p, Aceitar(p.Position)));
        // Three units east of the mark is too far: digging fails and drops no item.
        var marca = p.Viagens[0].Covas[0].Marca + new Vector3(3f, 0f, 0f);
        p.Position = marca;
        Assert.False(Pedidos.Aplica(w, p, new PedidoDoMarujo(TipoPedido.Cavar, 0, 0, marca)));
        Assert.Empty(w.NoChao);
    }

    [Fact]
    public void TesouroAvulsoPagaOPrecoMaisACabeca()
    {
        var (w, p) = Mar();
        Assert.True(Carga.Pega(p, TipoItem.Tesouro, (int)TipoTesouro.Ouro, 50));
        Assert.True(Pedidos.Aplica(w, p, new PedidoDoMarujo(TipoPedido.ViagemEntregar)));
        // A loose treasure pays its PrecoAvulso plus the 50 passed to Carga.Pega. Once the hands
        // are empty, a second delivery is refused with a reason.
        Assert.Equal(Viagens.PrecoAvulso(TipoTesouro.Ouro) + 50, p.Moedas);
        Assert.False(p.Carregando);
        Assert.False(Pedidos.Aplica(w, p, new PedidoDoMarujo(TipoPedido.ViagemEntregar), out var porque));
        Assert.NotEqual("", porque);
    }

    [Fact]
    public void AMesmaViagemNaoEntraDuasVezesEAMaoCheiaRecusa()
    {
        var (w, p) = Mar();
        Array.Fill(p.PostoPago, (byte)1);
        Assert.True(Pedidos.Aplica(w, p, Aceitar(p.Position, 0)));
        Assert.False(Pedidos.Aplica(w, p, Aceitar(p.Position, 0)));
        // Offers 1 up to TetoDeContratos - 1, added to offer 0, fill the cap exactly.
        for (int i = 1; i < PlayerState.TetoDeContratos; i++)
            Assert.True(Pedidos.Aplica(w, p, Aceitar(p.Position, i)));
        p.Position += new Vector3(-800f, 0f, 0f);
        Assert.False(Pedidos.Aplica(w, p, Aceitar(p.Position)));
        // Uma viagem com tudo achado já não conta no teto.
        var v = p.Viagens[0];
        // Once every hole of a voyage is marked found, that voyage no longer counts toward the
        // cap, so one more voyage fits and the list grows past it.
        for (int i = 0; i < v.Covas.Count; i++) { var c = v.Covas[i]; c.Achada = true; v.Covas[i] = c; }
        Assert.True(Pedidos.Aplica(w, p, Aceitar(p.Position)));
        Assert.Equal(PlayerState.TetoDeContratos + 1, p.Viagens.Count);
    }

    [Fact]
    public void EntradaPagaAbreAsViagensESemMoedasRecusa()
    {
        var (w, p) = Mar();
        Assert.False(Pedidos.Aplica(w, p, new PedidoDoMarujo(TipoPedido.EntradaPagar, (int)Faccao.Bruma), out var porque));
        Assert.NotEqual("", porque);
        Assert.False(Pedidos.Aplica(w, p, Aceitar(p.Position)));
        // Five factions at Viagens.Entrada each spend the coins down to 0, so paying again is
        // refused.
        p.Moedas = 5 * Viagens.Entrada;
        for (int f = 0; f < 5; f++)
            Assert.True(Pedidos.Aplica(w, p, new PedidoDoMarujo(TipoPedido.EntradaPagar, f)));
        Assert.Equal(0, p.Moedas);
        Assert.False(Pedidos.Aplica(w, p, new PedidoDoMarujo(TipoPedido.EntradaPagar, 0)));
        Assert.True(Pedidos.Aplica(w, p, Aceitar(p.Position)));
    }

    [Fact]
    public void FichaGuardaAViagemELargaALinhaQueNaoSeLe()
    {
        var (w, p) = Mar();
        Array.Fill(p.PostoPago, (byte)1);
        Assert.True(Pedidos.Aplica(w, p, Aceitar(p.Position)));
        var v = p.Viagens[0];
        var c0 = v.Covas[0]; c0.Achada = true; v.Covas[0] = c0;
        var ficha = FichaDoMarujo.DoJson(FichaDoMarujo.De(p).ParaJson())!;
        // Two rows that cannot be read back are appended; Aplica must drop both and keep only the
        // saved voyage, with its holes unchanged.
        ficha.Viagens = ficha.Viagens.Append(new double[] { 9, 0, 1, 100, 0 }).Append(new double[] { 0, 0, 1, 100, 2, 1 }).ToArray();
        var q = new PlayerState();
        ficha.Aplica(q, false);
        var lida = Assert.Single(q.Viagens);
        Assert.Equal((v.Patrao, v.Posto, v.Nivel, v.PagaPorCova), (lida.Patrao, lida.Posto, lida.Nivel, lida.PagaPorCova));
        Assert.Equal(v.Covas, lida.Covas);
    }

    [Fact]
    public void AjustaCovasPoeAMarcaNoSecoEDeNovoNaoMexe()
    {
        var berco = Berco.Value;
        var v = new Viagem();
        // A mark at 95% of the radius is moved onto ground drier than SoloSeco, with Y set to the
        // height there. A second call leaves it in place.
        v.Covas.Add(new Cova { IlhaSemente = berco.Seed, Marca = berco.Center + new Vector3(berco.Radius * 0.95f, 0f, 0f) });
        Viagens.AjustaCovas(v, berco);
        var m = v.Covas[0].Marca;
        Assert.True(berco.SoloAt(m.X, m.Z) > Viagens.SoloSeco);
        Assert.Equal(berco.HeightAt(m.X, m.Z), m.Y);
        Viagens.AjustaCovas(v, berco);
        Assert.Equal(m, v.Covas[0].Marca);
    }

    [Fact]
    public void GarrafaDaUmMapaSoUmaVez()
    {
        var p = new PlayerState();
        // The bottle gives a treasure map in hand only once; the second call is refused with a
        // reason, and there is still one voyage.
        Assert.True(Viagens.Avulsa(Semente, Mundo.Berco, p, out _));
        Assert.Equal(TipoItem.MapaDoTesouro, p.MaoTipo);
        Assert.False(Viagens.Avulsa(Semente, Mundo.Berco, p, out var porque));
        Assert.NotEqual("", porque);
        Assert.Single(p.Viagens);
    }

    [Fact]
    public void GrauSobeComONivelEOBonusSemPassarDaLenda()
    {
        // The grade rises with level and bonus but stops at Lenda: level 100 with a bonus of 4
        // still gives Lenda.
        Assert.Equal(TipoTesouro.Bronze, Viagens.TesouroDe(1, uint.MaxValue));
        Assert.Equal(TipoTesouro.Ouro, Viagens.TesouroDe(50, 0));
        Assert.Equal(TipoTesouro.Prata, Viagens.TesouroDe(1, 0, 1));
        Assert.Equal(TipoTesouro.Lenda, Viagens.TesouroDe(100, 0, 4));
    }
}
