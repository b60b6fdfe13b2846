/*
 * Tests the shipyard orders and the requests made aboard, each on a fresh world, because the ship
 * belongs to the world and not to the sailor. NoEstaleiro packs the Obra, one int and one float
 * into an Estaleiro request. ComChalupa opens a world, pays exactly the sloop's price and buys it.
 * NoConves places the sailor on the deck in the ship's frame. The tests check refusal messages and
 * their prices, the coins left, the ship kind and fleet, ammunition barrels, hull holes and deck
 * cargo.
 */
using System.Numerics;
using GameSim;
using static GameSim.Tests.MundoDeTeste;

namespace GameSim.Tests;

/// <summary>O estaleiro e os pedidos a bordo: cada teste abre o seu mar, porque o navio é do mundo.</summary>
public class PedidosDoNavioTests : IClassFixture<IlhasDaClasse>
{
    readonly IlhasDaClasse m;
    readonly Porto porto;

    /// <summary>
    /// Each test opens its own world, so only the fixture's port is kept here; the berth must have
    /// one.
    /// </summary>
    public PedidosDoNavioTests(IlhasDaClasse m) { this.m = m; porto = m.Berco.Porto!; }

    /// <summary>
    /// The float travels in the X of the request's position vector, with Y and Z at zero.
    /// </summary>
    static (bool Ok, string Porque) NoEstaleiro(SimWorld w, PlayerState p, Obra o, int b = 0, float x = 0f)
        => Pede(w, p, TipoPedido.Estaleiro, (int)o, b, new Vector3(x, 0f, 0f));

    /// <summary>Um mar novo, um marujo no cais e a chalupa que ele comprou no estaleiro.</summary>
    (SimWorld w, PlayerState p, ShipState sh) ComChalupa(bool treino = false)
    {
        // The sailor is given exactly the sloop's price, so the purchase spends the coins down to
        // zero.
        var w = m.Mar(treino);
        var p = Marujo(w);
        p.Moedas = Estaleiro.PrecoChalupa;
        Assert.True(NoEstaleiro(w, p, Obra.CompraChalupa).Ok);
        return (w, p, w.Ship);
    }

    /// <summary>No meio do convés, de frente para a proa.</summary>
    static void NoConves(PlayerState p, ShipState sh, float z = 0f)
    {
        // The deck-local point (0, DeckY, z) is rotated by the ship's rotation and added to its
        // position, so z moves along the ship's local Z axis; the yaw makes the sailor face the
        // bow.
        p.Position = sh.Position + Vector3.Transform(new Vector3(0f, sh.DeckY, z), sh.Rot);
        p.FacingYaw = sh.Yaw;
    }

    [Fact]
    public void ChalupaCompradaAtracaNoBercoDoPorto()
    {
        var w = m.Mar();
        var p = Marujo(w);
        // One coin short is refused, with the price of 400 in the message. Paying from twice the
        // price leaves one price. The sloop docks at the port's shipyard berth with 20 shots of
        // ammunition type 0, and a second purchase is refused.
        p.Moedas = Estaleiro.PrecoChalupa - 1;
        Assert.Equal((false, "A CHALUPA CUSTA 400 MOEDAS"), NoEstaleiro(w, p, Obra.CompraChalupa));
        p.Moedas = 2 * Estaleiro.PrecoChalupa;

        Assert.Equal((true, ""), NoEstaleiro(w, p, Obra.CompraChalupa));
        Assert.Equal(Estaleiro.PrecoChalupa, p.Moedas);
        Assert.Equal(ShipKind.Chalupa, w.Ship.Spec.Kind);
        Assert.Equal(Estaleiro.Berco(porto), w.Ship.Position);
        Assert.Equal(20, w.Ship.Balas[0]);
        Assert.Equal(new[] { ShipKind.Chalupa }, w.Frota);
        Assert.Equal((false, "VOCE JA TEM NAVIO"), NoEstaleiro(w, p, Obra.CompraChalupa));
    }

    [Fact]
    public void ChalupaConstruidaGastaOMaterial()
    {
        var w = m.Mar();
        var p = Marujo(w);
        // With an empty bag, the message lists the materials. Stocking one fibre more than needed
        // lets the build go through, and only that one spare fibre is left.
        Assert.Equal((false, "PEDE 30 MADEIRA, 20 PEDRA E 15 FIBRA"), NoEstaleiro(w, p, Obra.ConstroiChalupa));
        p.Mochila.Guarda(TipoItem.Recurso, (int)TipoRecurso.Madeira, 30);
        p.Mochila.Guarda(TipoItem.Recurso, (int)TipoRecurso.Pedra, 20);
        p.Mochila.Guarda(TipoItem.Recurso, (int)TipoRecurso.Fibra, 16);

        Assert.True(NoEstaleiro(w, p, Obra.ConstroiChalupa).Ok);
        Assert.Equal(ShipKind.Chalupa, w.Ship.Spec.Kind);
        Assert.Equal((0, 0, 1), (p.Mochila.Conta(TipoItem.Recurso, 5), p.Mochila.Conta(TipoItem.Recurso, 1), p.Mochila.Conta(TipoItem.Recurso, 3)));
        Assert.Equal((false, "VOCE JA TEM NAVIO"), NoEstaleiro(w, p, Obra.ConstroiChalupa));
    }

    [Fact]
    public void BriguePagoTomaOLugarDaChalupa()
    {
        var (w, p, chalupa) = ComChalupa();
        // The wear set on the sloop before the swap is expected to survive in DesgasteDaFrota once
        // the brig takes its place.
        chalupa.Desgaste = 0.25f;
        Assert.Equal((false, "O BRIGUE PEDE 2600 MOEDAS OU 120 MADEIRA, 40 PEDRA, 60 FIBRA E 25 FERRO"), NoEstaleiro(w, p, Obra.Brigue));
        // Paying the brig's price leaves zero coins and replaces the active ship at the sloop's
        // position, with 40 shots of type 0; the fleet then holds both kinds.
        p.Moedas = Estaleiro.PrecoBrigue;

        Assert.True(NoEstaleiro(w, p, Obra.Brigue).Ok);
        Assert.Equal(0, p.Moedas);
        Assert.Equal(ShipKind.Brigue, w.Ship.Spec.Kind);
        Assert.Equal(chalupa.Position, w.Ship.Position);
        Assert.Equal(40, w.Ship.Balas[0]);
        Assert.Equal(0.25f, w.DesgasteDaFrota[ShipKind.Chalupa]);
        Assert.True(w.Frota.SetEquals(new[] { ShipKind.Chalupa, ShipKind.Brigue }));
        // This shipyard refuses to sell another brig.
        Assert.Equal((false, "O BRIGUE JA E O MAIOR ESTALEIRO DAQUI"), NoEstaleiro(w, p, Obra.Brigue));
    }

    [Fact]
    public void FrotaDeDoisPagaAVagaAntesDeTrocarDeCasco()
    {
        var (w, p, chalupa) = ComChalupa();
        p.Moedas = Estaleiro.PrecoBrigue;
        NoEstaleiro(w, p, Obra.Brigue);
        // Swapping to the hull already in use is refused.
        Assert.Equal((false, "VOCE JA ESTA NELE"), NoEstaleiro(w, p, Obra.TrocaCasco, (int)ShipKind.Brigue));
        var nada = new Dictionary<int, InputCommand>();
        // A step, a jump of one full day and another step let the berth rent fall due, 50 coins
        // here. Swapping hulls is blocked until the rent is paid.
        w.Step(nada);
        w.ForceTick(w.Tick + Ceu.TicksPorDia);
        w.Step(nada);
        Assert.Equal((false, "A VAGA ESTA DEVENDO 50 MOEDAS"), NoEstaleiro(w, p, Obra.TrocaCasco, (int)ShipKind.Chalupa));
        Assert.Equal((false, "A VAGA DEVE 50 MOEDAS"), NoEstaleiro(w, p, Obra.PagaVaga));
        p.Moedas = SimWorld.AluguelDaVaga;

        // Paying exactly the rent clears the debt and leaves no coins. The swap then brings the
        // sloop back as a new ShipState object, not the old one.
        Assert.True(NoEstaleiro(w, p, Obra.PagaVaga).Ok);
        Assert.Equal((0, 0), (p.Moedas, w.DividaDeVaga));
        Assert.Equal((true, ""), NoEstaleiro(w, p, Obra.TrocaCasco, (int)ShipKind.Chalupa));
        Assert.Equal(ShipKind.Chalupa, w.Ship.Spec.Kind);
        Assert.NotSame(chalupa, w.Ship);
        // The brig in the fleet is not sold a second time.
        p.Moedas = Estaleiro.PrecoBrigue;
        Assert.Equal((false, "O BRIGUE JA E SEU, TROQUE DE CASCO"), NoEstaleiro(w, p, Obra.Brigue));
    }

    [Fact]
    public void ReparoZeraODesgasteDoCasco()
    {
        var (w, p, sh) = ComChalupa();
        // A new hull needs no repair. One hole made at the ship's position sets a price from
        // Casco.PrecoDoReparo, and paying exactly that price zeroes both the coins and the wear.
        Assert.Equal((false, "O CASCO ESTA NOVO"), NoEstaleiro(w, p, Obra.Repara));
        Casco.Fura(sh, sh.Position);
        int preco = Casco.PrecoDoReparo(sh);
        Assert.Equal((false, $"O REPARO CUSTA {preco} MOEDAS"), NoEstaleiro(w, p, Obra.Repara));
        p.Moedas = preco;

        Assert.True(NoEstaleiro(w, p, Obra.Repara).Ok);
        Assert.Equal((0, 0f), (p.Moedas, sh.Desgaste));
    }

    [Fact]
    public void MelhoriaSobeOTimaoAteOMaximo()
    {
        var (w, p, sh) = ComChalupa();
        Assert.Equal((false, "TIMAO NIVEL 1 CUSTA 250"), NoEstaleiro(w, p, Obra.Melhoria, (int)Upgrade.Timao));
        // The budget is 250 + 625 + 1500 = 2375. The loop buys each level up to NivelMax, checking
        // the stored level every time, and the coins must end at zero before the next level is
        // refused as already at maximum.
        p.Moedas = 250 + 625 + 1500;
        for (int nivel = 1; nivel <= Melhorias.NivelMax; nivel++)
        {
            Assert.True(NoEstaleiro(w, p, Obra.Melhoria, (int)Upgrade.Timao).Ok);
            Assert.Equal(nivel, sh.Upgrades[(int)Upgrade.Timao]);
        }
        Assert.Equal(0, p.Moedas);
        Assert.Equal((false, "TIMAO JA ESTA NO MAXIMO"), NoEstaleiro(w, p, Obra.Melhoria, (int)Upgrade.Timao));
    }

    [Fact]
    public void PinturaCobraACorNova()
    {
        var (w, p, sh) = ComChalupa();
        // Colour 0 is the paint already on the ship. Colour 2 costs 420, and paying exactly that
        // stores 2 in Pintura.
        Assert.Equal((false, "JA ESTA ASSIM"), NoEstaleiro(w, p, Obra.Pintura, 0));
        Assert.Equal((false, "AZUL DO ABISMO CUSTA 420"), NoEstaleiro(w, p, Obra.Pintura, 2));
        p.Moedas = 420;

        Assert.True(NoEstaleiro(w, p, Obra.Pintura, 2).Ok);
        Assert.Equal((0, (byte)2), (p.Moedas, sh.Pintura));
    }

    [Fact]
    public void BalasCompradasVaoAoBarrilAteOTeto()
    {
        var (w, p, sh) = ComChalupa();
        // Ten shots of grapeshot cost ten times its resource value; one coin short is refused with
        // that price.
        int preco = Oficio.ValorRecurso(TipoRecurso.Metralha) * 10;
        p.Moedas = preco - 1;
        Assert.Equal((false, $"CUSTA {preco} MOEDAS"), NoEstaleiro(w, p, Obra.Balas, (int)TipoBala.Metralha, 10));
        p.Moedas = 100 * preco;

        // From 100 prices, ten shots leave 99 prices and put 10 in the barrel. Asking for 64 more
        // is refused, and the message gives the room left, CapDoBarril - 10.
        Assert.True(NoEstaleiro(w, p, Obra.Balas, (int)TipoBala.Metralha, 10).Ok);
        Assert.Equal(99 * preco, p.Moedas);
        Assert.Equal(10, sh.Balas[(int)TipoBala.Metralha]);
        Assert.Equal((false, $"O BARRIL SO CABE MAIS {sh.CapDoBarril - 10} DESSA"), NoEstaleiro(w, p, Obra.Balas, (int)TipoBala.Metralha, 64));
    }

    [Fact]
    public void BarrilRecebeAsBalasDaMochila()
    {
        var (w, p, sh) = ComChalupa();
        // Five shots more than the barrel holds are stocked, with the sailor at the berth centre.
        // Refuelling fills the fire barrel to its cap and leaves 5 in the bag; a second refuel
        // into the full barrel is refused.
        p.Mochila.Guarda(TipoItem.Recurso, (int)TipoRecurso.BalaDeFogo, sh.CapDoBarril + 5);
        p.Position = m.Berco.Center;

        Assert.True(Pede(w, p, TipoPedido.BarrilAbastecer).Ok);
        Assert.Equal(sh.CapDoBarril, sh.Balas[(int)TipoBala.Fogo]);
        Assert.Equal(5, p.Mochila.Conta(TipoItem.Recurso, (int)TipoRecurso.BalaDeFogo));
        Assert.False(Pede(w, p, TipoPedido.BarrilAbastecer).Ok);
    }

    [Fact]
    public void BalaDoCanhaoEscolheAMunicao()
    {
        var (w, p, sh) = ComChalupa();
        // The first int is the ammunition type and the second is the cannon index. Type 4 and an
        // index equal to the cannon count are both refused.
        Assert.True(Pede(w, p, TipoPedido.BalaDoCanhao, (int)TipoBala.Corrente, 1).Ok);
        Assert.Equal((byte)TipoBala.Corrente, sh.Cannons[1].Bala);
        Assert.False(Pede(w, p, TipoPedido.BalaDoCanhao, 4, 0).Ok);
        Assert.False(Pede(w, p, TipoPedido.BalaDoCanhao, 0, sh.Cannons.Length).Ok);
    }

    [Fact]
    public void RomboAbertoPelaTrapacaSeSeguraESeTapa()
    {
        var (w, p, sh) = ComChalupa(treino: true);
        Assert.True(Pede(w, p, TipoPedido.Trapaca, (int)Trapaca.AbrirRombo).Ok);
        // The cheat opened one hole, and its index is the first true entry of Rombos. Holding it
        // from where the sailor stands is refused. From the hole's world point it is held,
        // recording the hole and the tick. Patching then clears every hole and resets RomboTampado
        // to -1.
        int r = Array.IndexOf(sh.Rombos, true);
        Assert.False(Pede(w, p, TipoPedido.RomboSegurar, r).Ok);
        p.Position = Casco.RomboNoMundo(sh, r);

        Assert.True(Pede(w, p, TipoPedido.RomboSegurar, r).Ok);
        Assert.Equal((r, w.Tick), (sh.RomboTampado, sh.RomboTampadoTick));
        Assert.True(Pede(w, p, TipoPedido.RomboTapar).Ok);
        Assert.DoesNotContain(true, sh.Rombos);
        Assert.Equal(-1, sh.RomboTampado);

        // Repeats the cheat until it is refused, which must leave every hole open; the refusal
        // says there is no place left to pierce.
        while (Pede(w, p, TipoPedido.Trapaca, (int)Trapaca.AbrirRombo).Ok) { }
        Assert.All(sh.Rombos, Assert.True);
        Assert.Equal((false, "NAO HA MAIS ONDE FURAR"), Pede(w, p, TipoPedido.Trapaca, (int)Trapaca.AbrirRombo));
    }

    [Fact]
    public void AfundarNavioEncheOPoraoEONavioNaufraga()
    {
        var (w, p, sh) = ComChalupa(treino: true);
        Assert.True(Pede(w, p, TipoPedido.Trapaca, (int)Trapaca.AfundarNavio).Ok);
        // One hull tick, with null as the third argument, sets Naufragio above zero. From then on,
        // the sink cheat answers as if there were no ship.
        Casco.Tick(w, sh, null);
        Assert.True(sh.Naufragio > 0f);
        Assert.Equal((false, "SEM NAVIO PRA AFUNDAR"), Pede(w, p, TipoPedido.Trapaca, (int)Trapaca.AfundarNavio));
    }

    [Fact]
    public void ChamarPirataPoeUmPirataNoMarEmVolta()
    {
        var (w, p, sh) = ComChalupa(treino: true);
        Assert.True(Pede(w, p, TipoPedido.Trapaca, (int)Trapaca.ChamarPirata).Ok);
        var pirata = Assert.Single(w.Piratas);
        // The pirate appears about 320 units from the ship, measured on the flat with Y dropped,
        // to two decimal places.
        Assert.Equal(320f, Vector3.Distance(sh.Position with { Y = 0f }, pirata.Position), 2);
    }

    [Fact]
    public void BancadaLargadaNoConvesViraEstacaoDeBordo()
    {
        var (w, p, sh) = ComChalupa();
        // The first workbench in the port's stock, with coins for two so that a second can be
        // bought later.
        int i = porto.Mercadorias.FindIndex(x => x.Tipo == TipoItem.Bancada);
        var bancada = porto.Mercadorias[i];
        p.Moedas = 2 * bancada.Preco;
        Pede(w, p, TipoPedido.Comprar, i);
        // Um vão livre do convés, a Carga.Frente da posição do marujo.
        float z = Enumerable.Range(-12, 25).Select(k => k * 0.5f)
            .First(z => Carga.CabeNoConves(sh, TipoItem.Bancada, bancada.Sub, new Vector3(0f, sh.DeckY, z + Carga.Frente)));
        // The scan above tries z from -6 to 6 in steps of 0.5 (k from -12 to 12). The sailor
        // stands at the first z whose spot, Carga.Frente ahead, fits a workbench.
        NoConves(p, sh, z);

        // Dropping turns the carried workbench into a deck station of the same type, empties the
        // hands and removes it from the bag.
        Assert.Equal((true, ""), Pede(w, p, TipoPedido.CargaLargar));
        var posta = Assert.Single(sh.Bancadas);
        Assert.Equal((TipoBancada)bancada.Sub, posta.Tipo);
        Assert.False(p.Carregando);
        Assert.Equal(0, p.Mochila.Conta(TipoItem.Bancada, bancada.Sub));

        // Back at spawn, the second workbench can be bought at the port. At the same deck spot the
        // first workbench now takes the room, so dropping is refused and the sailor keeps
        // carrying.
        p.Position = p.SpawnPosition;
        Pede(w, p, TipoPedido.Comprar, i);
        NoConves(p, sh, z);
        Assert.Equal((false, "NAO CABE NESSE PEDACO DO CONVES"), Pede(w, p, TipoPedido.CargaLargar));
        Assert.True(p.Carregando);
    }

    [Fact]
    public void ComNavioRenasceNoConves()
    {
        var (w, p, sh) = ComChalupa();
        Combate.Mata(w, p);
        // With a ship, a dead sailor respawns at the ship's return point rather than at the port.
        Assert.True(Pede(w, p, TipoPedido.Renascer).Ok);
        Assert.Equal(sh.PontoDeRetorno, p.Position);
    }
}
