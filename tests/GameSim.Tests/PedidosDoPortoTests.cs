/*
 * Tests the requests made at the port: buying from the stall, accepting and delivering errands,
 * the merchant's daily stock, hunt contracts, the trainer's respec, and ship orders while no ship
 * exists. xUnit creates a new class instance per test, so each test gets a new world from the
 * fixture's Mar. Each test also starts its sailors with Marujo. Longe and the spawn point switch a
 * sailor between being out of reach of the port and being at it.
 */
using System.Numerics;
using GameSim;
using static GameSim.Tests.MundoDeTeste;

namespace GameSim.Tests;

/// <summary>Os pedidos de quem está no porto: loja, recados, mercador, treinador, e os do navio sem navio.</summary>
public class PedidosDoPortoTests : IClassFixture<IlhasDaClasse>
{
    readonly SimWorld w;
    readonly Porto porto;

    public PedidosDoPortoTests(IlhasDaClasse m) { w = m.Mar(); porto = m.Berco.Porto!; }

    /// <summary>Longe do porto: no mar, fora do raio urbano + 40.</summary>
    static void Longe(PlayerState p) => p.Position += new Vector3(0f, 0f, -400f);

    /// <summary>
    /// Index of the first port good of that type, or -1 when the port sells none.
    /// </summary>
    int Vitrine(TipoItem tipo) => porto.Mercadorias.FindIndex(m => m.Tipo == tipo);

    [Fact]
    public void ComprarFlechasCobraOLoteEGuardaQuarenta()
    {
        var p = Marujo(w);
        int flechas = Vitrine(TipoItem.Flecha);
        // A lot of arrows costs 8. With 7 coins the purchase is refused, and with 8 it is refused
        // while far from the port. At the spawn point it buys 40 arrows and spends all 8 coins.
        p.Moedas = 7;
        Assert.Equal((false, "MOEDA INSUFICIENTE"), Pede(w, p, TipoPedido.Comprar, flechas));
        p.Moedas = 8;
        Longe(p);
        Assert.False(Pede(w, p, TipoPedido.Comprar, flechas).Ok);
        p.Position = p.SpawnPosition;

        Assert.Equal((true, ""), Pede(w, p, TipoPedido.Comprar, flechas));
        Assert.Equal(0, p.Moedas);
        Assert.Equal(40, p.Mochila.Conta(TipoItem.Flecha, 0));

        var cheio = Marujo(w);
        cheio.Moedas = 8;
        // A bag with every slot filled refuses the purchase even when the coins are enough.
        cheio.Mochila.Guarda(TipoItem.Espada, (int)TipoEspada.Marlim, Inventario.Slots);
        Assert.Equal((false, "MOCHILA CHEIA"), Pede(w, cheio, TipoPedido.Comprar, flechas));
    }

    [Fact]
    public void BancadaCompradaVaiDaMochilaParaAsMaos()
    {
        var p = Marujo(w);
        int i = Vitrine(TipoItem.Bancada);
        var bancada = porto.Mercadorias[i];
        // Coins for two workbenches. The first purchase charges one price, puts the workbench in
        // the hands and also counts it in the bag; a second purchase is refused because the hands
        // are full.
        p.Moedas = 2 * bancada.Preco;

        Assert.True(Pede(w, p, TipoPedido.Comprar, i).Ok);
        Assert.Equal(bancada.Preco, p.Moedas);
        Assert.Equal((TipoItem.Bancada, bancada.Sub), (p.CarregaTipo, p.CarregaSub));
        Assert.Equal(1, p.Mochila.Conta(TipoItem.Bancada, bancada.Sub));
        Assert.Equal((false, "MAOS OCUPADAS"), Pede(w, p, TipoPedido.Comprar, i));
    }

    [Fact]
    public void RecadoSoSeAceitaNoPortoEUmaVez()
    {
        var p = Marujo(w);
        Longe(p);
        // Away from the port, an errand cannot be accepted.
        Assert.False(Pede(w, p, TipoPedido.RecadoAceitar, 0).Ok);
        p.Position = p.SpawnPosition;

        Assert.True(Pede(w, p, TipoPedido.RecadoAceitar, 0).Ok);
        // The accepted errand copies the port's seed, slot 0, and the listed type, target, goal
        // and pay. Accepting the same slot again, or a slot equal to the list length, is refused.
        var r = Recados.DoPorto(w.Islands[0])[0];
        var aceito = Assert.Single(p.RecadosNaMao);
        Assert.Equal((w.Islands[0].Seed, 0, r.Tipo, r.Sub, r.Meta, r.Paga), (aceito.Porto, aceito.Vaga, aceito.Tipo, aceito.Sub, aceito.Meta, aceito.Paga));
        Assert.False(Pede(w, p, TipoPedido.RecadoAceitar, 0).Ok);
        Assert.False(Pede(w, p, TipoPedido.RecadoAceitar, Recados.DoPorto(w.Islands[0]).Count).Ok);
    }

    [Fact]
    public void RecadoEntregueTiraAEncomendaEPaga()
    {
        var p = Marujo(w);
        var lista = Recados.DoPorto(w.Islands[0]);
        // A gathering errand. One unit short of the goal is refused, and two more units make the
        // goal plus one.
        int vaga = lista.FindIndex(r => r.Tipo == TipoRecado.Colher);
        var r = lista[vaga];
        Pede(w, p, TipoPedido.RecadoAceitar, vaga);
        p.Mochila.Guarda(TipoItem.Recurso, r.Sub, r.Meta - 1);
        Assert.False(Pede(w, p, TipoPedido.RecadoEntregar, 0).Ok);
        p.Mochila.Guarda(TipoItem.Recurso, r.Sub, 2);

        // Delivery takes exactly the goal, leaving 1 unit. It pays the listed coins and xp, clears
        // the errand in hand and marks the slot done, which blocks accepting it again.
        Assert.True(Pede(w, p, TipoPedido.RecadoEntregar, 0).Ok);
        Assert.Equal(1, p.Mochila.Conta(TipoItem.Recurso, r.Sub));
        Assert.Equal(r.Paga, p.Moedas);
        Assert.Equal(r.Xp, p.Xp);
        Assert.Empty(p.RecadosNaMao);
        Assert.True(Recados.JaFeito(p, w.Islands[0].Seed, vaga));
        Assert.False(Pede(w, p, TipoPedido.RecadoAceitar, vaga).Ok);
    }

    [Fact]
    public void MercadorVendeTresPorDiaESobeOPreco()
    {
        var p = Marujo(w);
        p.Moedas = 799;
        // The tower core costs 800 at first, so 799 is refused.
        Assert.Equal((false, "NUCLEO DE TORRE CUSTA 800"), Pede(w, p, TipoPedido.MercadorComprar, 0));
        // Budget for four purchases at 800, 1000, 1250 and 1562. Three are sold in the day, which
        // leaves exactly the 1562 needed for the fourth.
        p.Moedas = 800 + 1000 + 1250 + 1562;
        for (int i = 0; i < Mercador.PorDia; i++)
            Assert.Equal((true, ""), Pede(w, p, TipoPedido.MercadorComprar, 0));
        Assert.Equal(1562, p.Moedas);
        Assert.Equal(3, p.Mochila.Conta(TipoItem.Recurso, (int)TipoRecurso.NucleoDeTorre));
        // A fourth purchase on the same day is refused.
        Assert.Equal((false, "O MERCADOR JA VENDEU O DO DIA - VOLTE AMANHA"), Pede(w, p, TipoPedido.MercadorComprar, 0));

        // After a day the merchant sells again, and the fourth core still costs 1562; the coins
        // end at zero, so the new day does not reset the price rise.
        w.ForceTick(w.Tick + Ceu.TicksPorDia);
        Assert.True(Pede(w, p, TipoPedido.MercadorComprar, 0).Ok);
        Assert.Equal(0, p.Moedas);
    }

    [Fact]
    public void CacadaAceitaUmaDasOfertasDoPonto()
    {
        var p = Marujo(w);
        var ofertas = new List<Cacada>();
        // Builds the same offers the request should see, from the world seed, the sailor's point
        // and the sailor.
        Cacadas.Monta(w.SementeDoMundo, p.Position, p, ofertas);
        // Offers are tied to the point given: a point 7 units away, or an index equal to the offer
        // count, is refused.
        Assert.False(Pede(w, p, TipoPedido.CacadaAceitar, 1, 0, p.Position + new Vector3(7f, 0f, 0f)).Ok);
        Assert.False(Pede(w, p, TipoPedido.CacadaAceitar, ofertas.Count, 0, p.Position).Ok);

        Assert.True(Pede(w, p, TipoPedido.CacadaAceitar, 1, 0, p.Position).Ok);
        // The active hunt matches offer 1 field for field, compared through ParaFloats, and its
        // island lies at least 700 units away on the flat.
        Assert.Equal(Cacadas.ParaFloats(ofertas[1]), Cacadas.ParaFloats(p.CacadaAtiva));
        Assert.True(Vector3.Distance(p.CacadaAtiva.IlhaCentro, p.Position with { Y = 0f }) >= 700f);
    }

    [Fact]
    public void TreinadorDevolveOsPontosDosAtributos()
    {
        var p = Marujo(w);
        p.PontosLivres = 1;
        // One free point is spent on attribute 0, so there is something to refund. Respec 0 is
        // then refused until the sailor holds PrecoAtributos.
        Assert.True(Pede(w, p, TipoPedido.Evoluir, 0, 1).Ok);
        int gastos = Treinador.GastosEmAtributos(p);
        Assert.Equal((false, "MOEDA INSUFICIENTE"), Pede(w, p, TipoPedido.Respec, 0));
        p.Moedas = Treinador.PrecoAtributos(p);

        // The refund returns exactly the points spent to the free pool and resets the attributes
        // to their initial values; a second respec finds nothing to redistribute.
        Assert.True(Pede(w, p, TipoPedido.Respec, 0).Ok);
        Assert.Equal(0, p.Moedas);
        Assert.Equal(gastos, p.PontosLivres);
        Assert.Equal(Atributos.Inicial(), p.Atrib);
        Assert.Equal((false, "NADA A REDISTRIBUIR"), Pede(w, p, TipoPedido.Respec, 0));
    }

    [Fact]
    public void TreinadorFazEsquecerAsHabilidades()
    {
        var p = Marujo(w);
        // With nothing learned, forgetting skills is refused.
        Assert.Equal((false, "NADA A ESQUECER"), Pede(w, p, TipoPedido.Respec, 1));
        p.PontosHab = 2;
        // Two points buy one passive skill (Evoluir type 1) and one active skill (type 2).
        Pede(w, p, TipoPedido.Evoluir, 1, (int)Hab.FioAfiado);
        Pede(w, p, TipoPedido.Evoluir, 2, (int)Ativa.Investida);
        p.Moedas = Treinador.PrecoHabilidades(p);

        Assert.True(Pede(w, p, TipoPedido.Respec, 1).Ok);
        // Forgetting costs exactly PrecoHabilidades, refunds both points, clears the owned and
        // known skill sets and sets Atalho slot 0 to 0.
        Assert.Equal((0, 2, 0, 0), (p.Moedas, p.PontosHab, p.HabsTem, p.AtivasSabe));
        Assert.Equal(0, p.Atalho[0]);
    }

    [Fact]
    public void SemNavioOsPedidosDoNavioRecusam()
    {
        var p = Marujo(w);
        p.Moedas = 10000;
        p.Mochila.Guarda(TipoItem.Recurso, (int)TipoRecurso.BalaDeCanhao, 5);
        // Every ship order is refused while no ship exists, and none of them spends any of the
        // 10000 coins.
        Assert.Equal((false, "SEM NAVIO"), Pede(w, p, TipoPedido.BalaDoCanhao, 1, 0));
        Assert.Equal((false, "SEM NAVIO NA AGUA"), Pede(w, p, TipoPedido.Estaleiro, (int)Obra.Balas, 0, new Vector3(5f, 0f, 0f)));
        Assert.Equal((false, "SEM NAVIO NA AGUA"), Pede(w, p, TipoPedido.Estaleiro, (int)Obra.Repara));
        // With no ship there is no berth debt, and the sloop is not yet in the fleet to swap to.
        Assert.Equal((false, "A VAGA ESTA EM DIA"), Pede(w, p, TipoPedido.Estaleiro, (int)Obra.PagaVaga));
        Assert.Equal((false, "ESSE CASCO AINDA NAO E SEU"), Pede(w, p, TipoPedido.Estaleiro, (int)Obra.TrocaCasco, (int)ShipKind.Chalupa));
        Assert.False(Pede(w, p, TipoPedido.Estaleiro, (int)Obra.Melhoria, (int)Upgrade.Timao).Ok);
        Assert.False(Pede(w, p, TipoPedido.Estaleiro, (int)Obra.Pintura, 1).Ok);
        Assert.False(Pede(w, p, TipoPedido.BarrilAbastecer).Ok);
        Assert.False(Pede(w, p, TipoPedido.RomboSegurar).Ok);
        Assert.False(Pede(w, p, TipoPedido.RomboTapar).Ok);
        Assert.Equal(10000, p.Moedas);
        // Away from the port, even buying the sloop is refused, and the world still has no ship.
        Longe(p);
        Assert.False(Pede(w, p, TipoPedido.Estaleiro, (int)Obra.CompraChalupa).Ok);
        Assert.Null(w.Ship);
    }
}
