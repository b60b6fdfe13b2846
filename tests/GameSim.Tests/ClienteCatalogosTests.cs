/*
 * Covers the shop, craft, errand, hunt, compass and cargo logic behind a client's menus. Each fact
 * builds its own PlayerState or ship and calls the static catalogues directly. The class sits in
 * the MundoDeTeste collection, so xUnit runs it one fact at a time alongside the other facts
 * sharing that test world's seed and cradle island.
 */
using System.Numerics;
using GameSim;

namespace GameSim.Tests;

/// <summary>
/// The catalogues, prices and purchases a client's menus show, the errand board and the hunts,
/// the compass, the wreck passage and the carried load.
/// </summary>
[Collection(nameof(MundoDeTeste))]
public class ClienteCatalogosTests
{
    [Fact]
    public void OficinaListaAsReceitasDaBancadaPorAbaEDizOQueFalta()
    {
        int comAbas = 0;
        foreach (var b in Enum.GetValues<TipoBancada>())
        {
            var todas = Oficina.Da(b);
            // Every recipe listed for a bench names that same bench as where it is made.
            Assert.All(todas, i => Assert.Equal(b, Oficina.Livro[i].Onde));
            var abas = Oficina.AbasDe(b);
            if (abas.Count == 0) continue;
            comAbas++;
            Assert.Equal(AbaOficina.Tudo, abas[0]);
            Assert.All(abas, a => Assert.NotEmpty(Abas.Nome(a)));
            // Tab zero is Tudo. The remaining tabs, concatenated and sorted, must equal the
            // bench's full list. So the full list comes in ascending order, and each recipe sits
            // in exactly one tab.
            Assert.Equal(todas, abas.Skip(1).SelectMany(a => Oficina.Da(b, a)).Order());
        }
        // At least one bench must have tabs, otherwise the loop above checks nothing.
        Assert.True(comAbas > 0);

        // A recipe that needs no skill but costs something, so missing material is the only
        // possible reason to refuse it.
        int r = Array.FindIndex(Oficina.Livro, x => x.Exige == Pericia.Nenhuma && x.Custa.Length > 0);
        var receita = Oficina.Livro[r];
        var p = new PlayerState();
        Assert.Equal("FALTA MATERIAL", Oficina.Porque(p, receita));
        foreach (var c in receita.Custa) p.Mochila.Guarda(c.Tipo, c.Sub, c.Qtd);
        Assert.True(Oficina.TemMaterial(p, receita));
        // Once every cost is in the backpack, the refusal reason is the empty string.
        Assert.Equal("", Oficina.Porque(p, receita));
    }

    [Fact]
    public void VitrineDoPostoCobraOPrecoDaListaEOPortoPagaMenosNaVolta()
    {
        var vitrine = Loja.Vitrine(Papel.Ferreiro);
        // The window lists the role's stock first, then each of its benches as a Bancada item
        // whose sub is the bench's number.
        Assert.Equal(Economia.Estoque(Papel.Ferreiro).Concat(Economia.BancadasDe(Papel.Ferreiro).Select(b => (TipoItem.Bancada, (int)b))), vitrine);
        var p = new PlayerState { Moedas = 5000 };
        foreach (var (t, sub) in vitrine.Where(v => v.Item1 != TipoItem.Bancada))
        {
            int preco = Loja.Preco(t, sub), antes = p.Moedas, tinha = p.Mochila.Conta(t, sub);
            // A buy at list price takes that price in coins and adds one Lote to the backpack.
            // Selling one unit back pays at least 1 and less than the price.
            Assert.True(Loja.Compra(p, new MercadoriaPosto(t, sub, preco, default, Papel.Ferreiro), out var porque), porque);
            Assert.Equal(antes - preco, p.Moedas);
            Assert.Equal(tinha + Loja.Lote(t, sub), p.Mochila.Conta(t, sub));
            Assert.InRange(Economia.Paga(Papel.Ferreiro, ItemPilha.De(t, sub, 1)), 1, preco - 1);
        }
        int m = p.Moedas;
        Assert.True(Economia.Comprar(p, TipoItem.Minerio, (int)Minerio.Cobre, 3));
        // Economia.Comprar charges the unit sale price times the quantity: 3 copper cost 3 ×
        // PrecoDeVenda.
        Assert.Equal(m - 3 * Economia.PrecoDeVenda(TipoItem.Minerio, (int)Minerio.Cobre), p.Moedas);
        var bancada = Economia.BancadasDe(Papel.Ferreiro)[0];
        m = p.Moedas;
        Assert.True(Economia.ComprarBancada(p, bancada));
        Assert.Equal(m - Loja.Preco(TipoItem.Bancada, (int)bancada), p.Moedas);
        Assert.Equal(1, p.Mochila.Conta(TipoItem.Bancada, (int)bancada));

        // A fresh player has no coins, so an arrow bundle priced at 8 is refused with this
        // message.
        Assert.False(Loja.Compra(new PlayerState(), new MercadoriaPosto(TipoItem.Flecha, 0, 8, default, Papel.Armas), out var pobre));
        Assert.Equal("MOEDA INSUFICIENTE", pobre);
    }

    [Fact]
    public void MercadorSobeOPrecoACadaCompraEFechaNoTetoDoDia()
    {
        var p = new PlayerState { Moedas = 100_000 };
        const int dia = 4;
        var cubo = Mercador.Estoque[0];
        int anterior = 0;
        // Each of the day's PorDia purchases costs strictly more than the one before.
        for (int i = 0; i < Mercador.PorDia; i++)
        {
            int preco = Mercador.Preco(p, cubo), antes = p.Moedas;
            Assert.True(preco > anterior);
            Assert.True(Mercador.Compra(p, 0, dia, out var porque), porque);
            Assert.Equal(antes - preco, p.Moedas);
            anterior = preco;
        }
        var (item, bitola) = Forjas.Custa(cubo);
        // Every purchase delivered the cube's cost item, so the backpack holds exactly PorDia of
        // it.
        Assert.Equal(Mercador.PorDia, p.Mochila.Conta(item, bitola));
        Assert.Equal(0, Mercador.RestamHoje(p, dia));
        Assert.False(Mercador.Compra(p, 0, dia, out _));
        // The next day restores the full daily count, but the price does not fall back: it keeps
        // rising with the player's purchases, not per day.
        Assert.Equal(Mercador.PorDia, Mercador.RestamHoje(p, dia + 1));
        Assert.True(Mercador.Preco(p, cubo) > anterior);
        Assert.All(Mercador.Estoque, c => Assert.All(new[] { Forjas.NomeCubo(c), Forjas.Diz(c), Forjas.Sobre(c) }, Assert.NotEmpty));
    }

    [Fact]
    public void MelhoriaPinturaETreinoCustamMaisAdiante()
    {
        var chalupa = new ShipState(ShipKind.Chalupa);
        var p = new PlayerState { Moedas = 100_000 };
        int anterior = 0;
        // Vela upgrades are bought while Preco is positive, each dearer than the last. A price of
        // zero marks the top level.
        for (int preco; (preco = Melhorias.Preco(chalupa, Upgrade.Vela)) > 0; anterior = preco)
        {
            Assert.True(preco > anterior);
            Assert.True(Melhorias.Compra(chalupa, p, Upgrade.Vela, out var porque), porque);
        }
        Assert.False(Melhorias.Compra(chalupa, p, Upgrade.Vela, out var maximo));
        Assert.Contains("MAXIMO", maximo);
        // The hull upgrade costs more on a brig than on a default ShipState.
        Assert.True(Melhorias.Preco(new ShipState(ShipKind.Brigue), Upgrade.Casco) > Melhorias.Preco(new ShipState(), Upgrade.Casco));

        // Paint 0 is free, the last paint costs more than paint 1, and repainting the same colour
        // is refused.
        Assert.Equal(0, Pinturas.Preco(0));
        Assert.True(Pinturas.Preco(Pinturas.Quantas - 1) > Pinturas.Preco(1));
        int m = p.Moedas;
        Assert.True(Pinturas.Pinta(chalupa, p, 2, out _));
        Assert.Equal(m - Pinturas.Preco(2), p.Moedas);
        Assert.False(Pinturas.Pinta(chalupa, p, 2, out var igual));
        Assert.Equal("JA ESTA ASSIM", igual);

        var novato = new PlayerState();
        var veterano = new PlayerState { Nivel = 20 };
        // Both trainer prices grow with the player's level.
        Assert.True(Treinador.PrecoAtributos(veterano) > Treinador.PrecoAtributos(novato));
        Assert.True(Treinador.PrecoHabilidades(veterano) > Treinador.PrecoHabilidades(novato));
    }

    [Fact]
    public void VocacaoDigitadaEReconhecidaEAErradaRecusada()
    {
        // Todas, once sorted, equals the enum values, so it holds each vocation exactly once.
        Assert.Equal(Enum.GetValues<Vocacao>(), Vocacoes.Todas.Order());
        foreach (var v in Vocacoes.Todas)
        {
            Assert.Equal(v, Vocacoes.Analisa(Vocacoes.Nome(v)));
            Assert.NotEmpty(Vocacoes.Diz(v));
        }
        // Surrounding spaces are trimmed and case is ignored. "MAGO" is accepted for Conjurador,
        // while unknown or blank text gives null.
        Assert.Equal(Vocacao.Caçador, Vocacoes.Analisa("  Caçador "));
        Assert.Equal(Vocacao.Conjurador, Vocacoes.Analisa("MAGO"));
        Assert.Null(Vocacoes.Analisa("pirata"));
        Assert.Null(Vocacoes.Analisa("   "));
    }

    [Fact]
    public void VestuarioVendeCadaPecaUmaVezEOsKitsEquipam()
    {
        var p = new PlayerState { Moedas = 1000 };
        Assert.True(Vestuario.ComprarEspada(p, TipoEspada.Marlim));
        Assert.Equal(1000 - Vestuario.PrecoEspada(TipoEspada.Marlim), p.Moedas);
        // A second Marlim is refused, and so is a Sabre afterwards.
        Assert.False(Vestuario.ComprarEspada(p, TipoEspada.Marlim));
        Assert.False(Vestuario.ComprarEspada(p, TipoEspada.Sabre));
        Assert.True(Vestuario.ComprarChapeu(p, TipoChapeu.Tricornio));
        Assert.False(Vestuario.ComprarChapeu(p, TipoChapeu.Tricornio));
        Assert.True(Vestuario.ComprarVeste(p, TipoVeste.Colete));
        Assert.True(Vestuario.ComprarRoupa(p, TipoRoupa.Linho));
        // Buying clothes also sets them as the current outfit.
        Assert.Equal((int)TipoRoupa.Linho, p.RoupaAtual);
        Assert.True(Vestuario.ComprarFlechas(p));
        Assert.Equal(Vestuario.FlechasPorMaco, p.Mochila.Conta(TipoItem.Flecha, 0));

        var novo = new PlayerState();
        Vestuario.KitDePartida(novo);
        Assert.Equal((int)TipoEspada.Sabre, novo.EspadaAtual);
        Vestuario.KitDeArco(novo);
        Assert.Equal((int)TipoEspada.Arco, novo.EspadaAtual);
        var provador = new PlayerState();
        // The test kit with light armour reports 10 items and fills 10 backpack slots.
        Assert.Equal(10, Vestuario.KitDeTeste(provador, ClasseArmadura.Leve));
        Assert.Equal(10, provador.Mochila.Itens.Count(s => !s.Vazio));
    }

    [Fact]
    public void TabernaServeOPratoPagoELigaOBuff()
    {
        var p = new PlayerState { Moedas = 30 };
        var prato = Taberna.Pratos[0];
        Assert.True(Taberna.Serve(p, 0, out _));
        Assert.Equal(30 - prato.Preco, p.Moedas);
        Assert.Equal((prato.Vida, prato.Tempo), (p.BuffRegenVida, p.BuffComidaTempo));
        // With the coins left after dish 0, dish 2 is refused with a reason containing "CUSTA".
        Assert.False(Taberna.Serve(p, 2, out var porque));
        Assert.Contains("CUSTA", porque);
    }

    [Fact]
    public void RecadoDoPortoSeAceitaContaOQueJuntouEVoltaAoQuadro()
    {
        var berco = MundoDeTeste.Berco;
        var p = new PlayerState();
        var quadro = Recados.DoPorto(berco);
        // Slots the player is offered; VagaOferecida gives a negative value for a slot not
        // offered. At first every slot on the board is offered.
        IEnumerable<int> Oferecidas() => Enumerable.Range(0, quadro.Count).Select(j => Recados.VagaOferecida(p, berco, j)).Where(v => v >= 0);
        Assert.True(Recados.PortoTemRecado(p, berco));
        Assert.Equal(Enumerable.Range(0, quadro.Count), Oferecidas());

        int vaga = quadro.FindIndex(r => r.Tipo == TipoRecado.Colher);
        Assert.True(Recados.Aceita(p, berco, vaga));
        Assert.DoesNotContain(vaga, Oferecidas());
        p.Mochila.Guarda(TipoItem.Recurso, quadro[vaga].Sub, 2);
        // Progress reads what the backpack already holds: storing 2 of the errand's resource makes
        // hand slot 0 report 2.
        Assert.Equal(2, Recados.Progresso(p, 0));
        Recados.Desiste(p, 0);
        Assert.Empty(p.RecadosNaMao);
        // Giving up empties the player's hand and puts the slot back on offer.
        Assert.Contains(vaga, Oferecidas());
    }

    [Fact]
    public void CacadaOfereceCovisLongeEAsMesmasNaVolta()
    {
        var de = MundoDeTeste.Berco.Center;
        var a = new List<Cacada>();
        var b = new List<Cacada>();
        Cacadas.Monta(MundoDeTeste.Semente, de, new PlayerState(), a);
        Cacadas.Monta(MundoDeTeste.Semente, de + new Vector3(5f, 0f, 5f), new PlayerState(), b);
        Assert.InRange(a.Count, 1, Cacadas.Ofertas);
        // Starting 5 units away yields the same islands, bosses and pay, in the same order.
        Assert.Equal(a.Select(c => (c.IlhaSemente, c.Patrao, c.Paga)), b.Select(c => (c.IlhaSemente, c.Patrao, c.Paga)));
        Assert.Equal(a.Count, a.Select(c => c.IlhaSemente).Distinct().Count());
        foreach (var c in a)
        {
            float d = Vector2.Distance(new Vector2(c.IlhaCentro.X, c.IlhaCentro.Z), new Vector2(de.X, de.Z));
            Assert.True(d >= 700f);
            // Every offer is at least 700 horizontally from the start, pays PagaDe for its level
            // and that distance, and its island's sheet is a den.
            Assert.Equal(Cacadas.PagaDe(c.Nivel, d), c.Paga);
            var ali = new List<FichaDeIlha>();
            Arquipelago.EmVolta(MundoDeTeste.Semente, c.IlhaCentro, 1f, ali);
            Assert.Equal(PapelDaIlha.Covil, Assert.Single(ali, f => f.Semente == c.IlhaSemente).Papel);
        }
    }

    [Fact]
    public void BussolaApontaAIlhaAindaNaoVistaMaisPerto()
    {
        var w = MundoDeTeste.Servidor();
        var berco = MundoDeTeste.Berco;
        var p = w.AddPlayer(1, berco.Porto!.Centro);
        Assert.Same(berco, Bussola.IlhaAtual(w, p));
        var vistas = new List<int> { berco.Seed };
        // The cradle counts as already seen, so the compass points elsewhere: to a centre that
        // matches exactly one island sheet, with dist being the horizontal distance.
        Assert.True(Bussola.Aponta(w, p, MundoDeTeste.Semente, vistas, out var alvo, out var dist, out _));
        var ali = new List<FichaDeIlha>();
        Arquipelago.EmVolta(MundoDeTeste.Semente, alvo, 1f, ali);
        var ficha = Assert.Single(ali, f => f.Centro == alvo);
        Assert.NotEmpty(NomeDaIlha.De(ficha.Semente, ficha.Raio));
        Assert.Equal(Vector2.Distance(new Vector2(alvo.X, alvo.Z), new Vector2(p.Position.X, p.Position.Z)), dist, 0.01f);

        vistas.Add(ficha.Semente);
        Assert.True(Bussola.Aponta(w, p, MundoDeTeste.Semente, vistas, out var outro, out var maisLonge, out _));
        Assert.NotEqual(alvo, outro);
        // Once that island is also seen, the compass switches to a different one that is no
        // closer.
        Assert.True(maisLonge >= dist);
    }

    [Fact]
    public void CargaMostraOFantasmaNoConvesEOConvesDevolveAsPecas()
    {
        var w = new SimWorld();
        var navio = w.Ship = new ShipState(ShipKind.Brigue) { Position = new Vector3(3000f, 0f, 0f) };
        var p = w.AddPlayer(1, navio.LocalToWorld(0f, 0f));
        p.Mochila.Guarda(TipoItem.Bau, 0, 1);
        // A chest sitting in the backpack gives no placement target; it must first be taken from
        // its slot as cargo.
        Assert.False(Carga.Alvo(w, p, out _, out _, out _, out _));
        Assert.True(Carga.PegaDoSlot(p, p.Mochila.Acha(TipoItem.Bau, 0)));

        Assert.True(Carga.Alvo(w, p, out var onde, out var noNavio, out _, out var cabe));
        Assert.True(noNavio && cabe);
        // On the ship the ghost sits at deck height, and the spot is free.
        Assert.Equal(navio.Position.Y + navio.DeckY, onde.Y, 0.001f);
        navio.PlantaBau(onde.X - navio.Position.X, onde.Z - navio.Position.Z, navio.DeckY);
        Assert.True(Carga.Alvo(w, p, out _, out _, out _, out cabe));
        // A chest planted at that same spot makes it no longer fit.
        Assert.False(cabe);

        navio.Baus[0].Itens.Guarda(TipoItem.Minerio, 1, 1);
        // A chest holding ore cannot be removed; once emptied it can.
        Assert.False(navio.TiraBau(0));
        navio.Baus[0].Itens.Tira(TipoItem.Minerio, 1, 1);
        Assert.True(navio.TiraBau(0));
        Assert.Empty(navio.Baus);

        // With no tables, removing index 0 fails. A table or bench that was planted can be removed
        // once, and a second removal fails.
        Assert.False(navio.TiraMesa(0));
        navio.PlantaMesa(1f, 3f, navio.DeckY);
        Assert.True(navio.TiraMesa(navio.Mesas.Count - 1));
        navio.PlantaBancada(TipoBancada.Forja, 1f, 3f, navio.DeckY);
        Assert.True(navio.TiraBancada(0));
        Assert.False(navio.TiraBancada(0));

        p.Position = navio.Position + new Vector3(0f, 0f, 60f);
        // At 60 m off the ship a target still exists, but it is not on the ship.
        Assert.True(Carga.Alvo(w, p, out _, out noNavio, out _, out _));
        Assert.False(noNavio);
    }
}
