/*
 * Checks the inventory-screen requests a player sends through MundoDeTeste.Pede. These cover
 * Arrumar actions on the pack, belt and worn gear, Evoluir for attributes, skills and shortcuts,
 * the hand forge, eating, crafting from Oficina.Livro, carrying treasure, and chest operations.
 * Items are granted through the Item cheat request. Each test checks both the Ok flag and the
 * state the request leaves behind, and some refusal reasons are compared word for word.
 */
using System.Numerics;
using GameSim;
using static GameSim.Tests.MundoDeTeste;

namespace GameSim.Tests;

/// <summary>A tela da mochila, a ficha, a forja na mão, a comida, a oficina, a carga e os baús.</summary>
public class PedidosDaMochilaTests : IClassFixture<IlhasDaClasse>
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own world from the
    /// fixture's Mar in training mode and a new player from Marujo.
    /// </summary>
    readonly SimWorld w;
    readonly PlayerState p;

    public PedidosDaMochilaTests(IlhasDaClasse m) { w = m.Mar(treino: true); p = Marujo(w); }

    (bool Ok, string Porque) Arruma(Arrumo a, int b, float x = 0f, float y = 0f)
        => Pede(w, p, TipoPedido.Arrumar, (int)a, b, new Vector3(x, y, 0f));

    (bool Ok, string Porque) NoBau(BausDoMundo.Op op, int id, int de = 0, int para = 0)
        => Pede(w, p, TipoPedido.Bau, (int)op, id, new Vector3(de, para, 0f));

    /// <summary>Guarda pela trapaça Item e devolve o slot onde a pilha ficou.</summary>
    int Da(TipoItem tipo, int sub, int qtd = 1)
    {
        // The cheat packs type, sub and quantity into one int. Acha then finds the slot holding
        // that type and sub, and that slot is returned.
        Assert.True(Pede(w, p, TipoPedido.Trapaca, (int)Trapaca.Item, Trapacas.Empacota(tipo, sub, qtd)).Ok);
        return p.Mochila.Acha(tipo, sub);
    }

    [Fact]
    public void EquipaSlotVesteEDeixaOAntigoNoSlot()
    {
        int s = Da(TipoItem.Espada, (int)TipoEspada.Marlim);
        // Equipping a slot's sword swaps it with the one being worn, so the starting sabre ends up
        // in that slot.
        Assert.True(Arruma(Arrumo.EquipaSlot, s).Ok);
        Assert.Equal((int)TipoEspada.Marlim, p.EspadaAtual);
        Assert.Equal((TipoItem.Espada, (int)TipoEspada.Sabre), (p.Mochila[s].Tipo, p.Mochila[s].Sub));
        // An empty slot cannot be equipped.
        Assert.False(Arruma(Arrumo.EquipaSlot, p.Mochila.PrimeiroVazio()).Ok);
    }

    [Fact]
    public void DesequipaGuardaEEquipaTipoVesteDeNovo()
    {
        // Unequipping by type stores the worn sabre in the pack and sets EspadaAtual to 0. A
        // second unequip has nothing to take off and fails.
        Assert.True(Arruma(Arrumo.Desequipa, (int)TipoItem.Espada).Ok);
        Assert.Equal(0, p.EspadaAtual);
        Assert.Equal(1, p.Mochila.Conta(TipoItem.Espada, (int)TipoEspada.Sabre));
        Assert.False(Arruma(Arrumo.Desequipa, (int)TipoItem.Espada).Ok);

        // EquipaTipo takes the sabre back out of the pack by type and sub.
        Assert.True(Arruma(Arrumo.EquipaTipo, (int)TipoItem.Espada, (int)TipoEspada.Sabre).Ok);
        Assert.Equal((int)TipoEspada.Sabre, p.EspadaAtual);
        Assert.Equal(0, p.Mochila.Conta(TipoItem.Espada, (int)TipoEspada.Sabre));
    }

    [Fact]
    public void TrocaOVestidoPelaPilhaDoMesmoTipo()
    {
        int s = Da(TipoItem.Espada, (int)TipoEspada.Garra);
        int pedra = Da(TipoItem.Recurso, (int)TipoRecurso.Pedra);
        // Troca needs a slot holding the same type as the worn item, so a stone slot is refused.
        Assert.False(Arruma(Arrumo.Troca, (int)TipoItem.Espada, pedra).Ok);
        Assert.True(Arruma(Arrumo.Troca, (int)TipoItem.Espada, s).Ok);
        Assert.Equal((int)TipoEspada.Garra, p.EspadaAtual);
        Assert.Equal((int)TipoEspada.Sabre, p.Mochila[s].Sub);
    }

    [Fact]
    public void TrocaFerramentaPoeNoCinto()
    {
        int s = Da(TipoItem.Ferramenta, (int)TipoFerramenta.MachadoPedra);
        int pedra = Da(TipoItem.Recurso, (int)TipoRecurso.Pedra);
        // Belt square 1 with a stone slot is refused. With the axe slot, the axe moves to square 1
        // and the slot empties.
        Assert.False(Arruma(Arrumo.TrocaFerramenta, 1, pedra).Ok);
        Assert.True(Arruma(Arrumo.TrocaFerramenta, 1, s).Ok);
        Assert.Equal((int)TipoFerramenta.MachadoPedra, p.Ferramenta[1]);
        Assert.True(p.Mochila[s].Vazio);

        // A second axe sent to another belt loses neither axe.
        s = Da(TipoItem.Ferramenta, (int)TipoFerramenta.MachadoPedra);
        // The axes in the belt plus those in the pack must add up to two, wherever the second one
        // ended up.
        Assert.True(Arruma(Arrumo.TrocaFerramenta, 2, s).Ok);
        Assert.Equal(2, p.Ferramenta.Count(f => f == (int)TipoFerramenta.MachadoPedra) + p.Mochila.Conta(TipoItem.Ferramenta, (int)TipoFerramenta.MachadoPedra));
    }

    [Fact]
    public void TrocaCintoTrocaDoisQuadrados()
    {
        p.Ferramenta[0] = (int)TipoFerramenta.PicaretaPedra;
        // Belt squares 0 and 2 swap. Index 3 lies outside the three squares the belt shows and is
        // refused.
        Assert.True(Arruma(Arrumo.TrocaCinto, 0, 2).Ok);
        Assert.Equal(new[] { 0, 0, (int)TipoFerramenta.PicaretaPedra }, p.Ferramenta);
        Assert.False(Arruma(Arrumo.TrocaCinto, 0, 3).Ok);
    }

    [Fact]
    public void AljavaEscolheAFlechaDoSlot()
    {
        // Twenty arrows of sub 2. Aljava takes a slot index and equips the arrow sub held in that
        // slot.
        int s = Da(TipoItem.Flecha, 2, 20);
        int pedra = Da(TipoItem.Recurso, (int)TipoRecurso.Pedra);
        Assert.False(Arruma(Arrumo.Aljava, pedra).Ok);
        Assert.True(Arruma(Arrumo.Aljava, s).Ok);
        Assert.Equal(2, p.FlechaEquipada);
    }

    [Fact]
    public void MoveSlotLevaAPilhaMasNaoOQueCarrega()
    {
        int s = Da(TipoItem.Recurso, (int)TipoRecurso.Pedra, 5);
        // Moving to empty slot 10 takes the whole stack of 5.
        Assert.True(Arruma(Arrumo.MoveSlot, s, 10).Ok);
        Assert.Equal((TipoItem.Recurso, 5), (p.Mochila[10].Tipo, p.Mochila[10].Qtd));
        Assert.True(p.Mochila[s].Vazio);

        Assert.True(Carga.Pega(p, TipoItem.Bancada, (int)TipoBancada.Forja));
        // The slot holding the carried forge bench cannot be moved, and moving slot 10 to 24 is
        // refused as well.
        Assert.False(Arruma(Arrumo.MoveSlot, p.CarregaSlot, 11).Ok);
        Assert.False(Arruma(Arrumo.MoveSlot, 10, 24).Ok);
    }

    [Fact]
    public void VenderUmOuOSlotInteiro()
    {
        int s = Da(TipoItem.Recurso, (int)TipoRecurso.LingoteCobre, 5);
        int valor = p.Mochila[s].Valor;
        // The x argument carries the Papel of the buyer: 255 is refused, while Ferreiro buys one
        // unit.
        Assert.False(Arruma(Arrumo.Vender, s, 255).Ok);
        Assert.True(Arruma(Arrumo.Vender, s, (int)Papel.Ferreiro).Ok);
        Assert.Equal((valor, 4), (p.Moedas, p.Mochila[s].Qtd));

        // y = 1 sells what is left in the slot, so 1 + 4 units give 5 times the unit value in all.
        Assert.True(Arruma(Arrumo.Vender, s, (int)Papel.Ferreiro, 1f).Ok);
        Assert.Equal(5 * valor, p.Moedas);
        Assert.True(p.Mochila[s].Vazio);
        // The slot is now empty, so there is nothing left to sell.
        Assert.False(Arruma(Arrumo.Vender, s, (int)Papel.Ferreiro).Ok);
    }

    [Fact]
    public void LargarPoeAPilhaEAFerramentaNoChao()
    {
        int s = Da(TipoItem.Recurso, (int)TipoRecurso.Pedra, 7);
        p.Ferramenta[1] = (int)TipoFerramenta.FoicePedra;
        int antes = w.NoChao.Count;

        // x = 0 drops pack slot b, and x = 1 drops belt square b.
        Assert.True(Arruma(Arrumo.Largar, s, 0).Ok);
        Assert.True(p.Mochila[s].Vazio);
        Assert.True(Arruma(Arrumo.Largar, 1, 1).Ok);
        Assert.Equal(0, p.Ferramenta[1]);
        // Only ground items added after the earlier count are checked, so anything already on the
        // ground is ignored.
        var caidos = w.NoChao.Skip(antes).ToList();
        Assert.Equal(7, caidos.Where(it => it.Tipo == TipoItem.Recurso && it.Sub == (int)TipoRecurso.Pedra).Sum(it => it.Qtd));
        Assert.Contains(caidos, it => it.Tipo == TipoItem.Ferramenta && it.Sub == (int)TipoFerramenta.FoicePedra);
        Assert.False(Arruma(Arrumo.Largar, s, 0).Ok);
    }

    [Fact]
    public void AtributoGastaOPontoLivre()
    {
        p.PontosLivres = 1;
        int vit = p.Atrib[2];
        // Kind 0 raises an attribute by index. Index 4 is refused, index 2 spends the one free
        // point, and a second raise with no points left fails.
        Assert.False(Pede(w, p, TipoPedido.Evoluir, 0, 4).Ok);
        Assert.True(Pede(w, p, TipoPedido.Evoluir, 0, 2).Ok);
        Assert.Equal((vit + 1, 0), (p.Atrib[2], p.PontosLivres));
        Assert.False(Pede(w, p, TipoPedido.Evoluir, 0, 2).Ok);
    }

    [Fact]
    public void HabilidadePedeONoAnteriorDaArvore()
    {
        p.PontosHab = 3;
        // Kind 1 learns skills; GolpeDuplo is refused until FioAfiado is known. The points go from
        // 3 to 0 across the two accepted requests.
        Assert.False(Pede(w, p, TipoPedido.Evoluir, 1, (int)Hab.GolpeDuplo).Ok);
        Assert.True(Pede(w, p, TipoPedido.Evoluir, 1, (int)Hab.FioAfiado).Ok);
        Assert.True(Pede(w, p, TipoPedido.Evoluir, 1, (int)Hab.GolpeDuplo).Ok);
        Assert.Equal((0, 1, 1), (p.PontosHab, Habilidades.Nivel(p, Hab.FioAfiado), Habilidades.Nivel(p, Hab.GolpeDuplo)));
    }

    [Fact]
    public void AtivaAprendidaVaiAoAtalhoEPrendeNoutro()
    {
        p.PontosHab = 3;
        // Kind 2 learns actives; Giratorio is refused before Investida. Each active learnt fills
        // the next free shortcut.
        Assert.False(Pede(w, p, TipoPedido.Evoluir, 2, (int)Ativa.Giratorio).Ok);
        Assert.True(Pede(w, p, TipoPedido.Evoluir, 2, (int)Ativa.Investida).Ok);
        Assert.True(Pede(w, p, TipoPedido.Evoluir, 2, (int)Ativa.Giratorio).Ok);
        Assert.Equal(new[] { (int)Ativa.Investida, (int)Ativa.Giratorio, 0 }, p.Atalho);

        // Kind 3 packs the target shortcut × 64 plus the active. 2*64 + Investida moves it to
        // shortcut 2 and empties shortcut 0. Shortcut 3 is refused, since only three exist.
        Assert.True(Pede(w, p, TipoPedido.Evoluir, 3, 2 * 64 + (int)Ativa.Investida).Ok);
        Assert.Equal(new[] { 0, (int)Ativa.Giratorio, (int)Ativa.Investida }, p.Atalho);
        Assert.False(Pede(w, p, TipoPedido.Evoluir, 3, 3 * 64 + (int)Ativa.Investida).Ok);
    }

    [Fact]
    public void ForjaBateOCuboNaLaminaEArranca()
    {
        Da(TipoItem.Recurso, (int)TipoRecurso.LingoteCobre, 2);
        // Places a copper cube at blade position (0,1,4), spending one of the two ingots; on
        // success the reason string is empty.
        Assert.Equal((true, ""), Pede(w, p, TipoPedido.ForjaBater, (int)TipoCubo.Cobre, -1, new Vector3(0f, 1f, 4f)));
        Assert.Equal(1, p.Mochila.Conta(TipoItem.Recurso, (int)TipoRecurso.LingoteCobre));
        var cubo = Assert.Single(p.ForjaNaMao.Cubos);
        Assert.Equal((TipoCubo.Cobre, 0, 1, 4), (cubo.Cubo, cubo.X, cubo.Y, cubo.Z));

        // Pulling cube index 1 fails because only index 0 exists. Pulling index 0 leaves
        // ForjaNaMao null.
        Assert.False(Pede(w, p, TipoPedido.ForjaArrancar, 1).Ok);
        Assert.True(Pede(w, p, TipoPedido.ForjaArrancar, 0).Ok);
        Assert.Null(p.ForjaNaMao);
    }

    [Fact]
    public void ForjaRecusaComOMotivo()
    {
        // A freshly added player with no weapon gets the empty-hand refusal, and the test player
        // without ingots gets the missing-material refusal.
        var (ok, porque) = Pede(w, w.AddPlayer(99, p.Position), TipoPedido.ForjaBater, (int)TipoCubo.Cobre);
        Assert.Equal((false, "MAO NUA NAO SE FORJA"), (ok, porque));
        Assert.Equal((false, "FALTA MATERIAL"), Pede(w, p, TipoPedido.ForjaBater, (int)TipoCubo.Cobre));
        Da(TipoItem.Recurso, (int)TipoRecurso.LingoteCobre, 3);
        Assert.Equal((false, "ESSE CUBO NAO PEGA NESSA ARMA"), Pede(w, p, TipoPedido.ForjaBater, (int)TipoCubo.Tabua));
        Assert.Equal((false, "LONGE DEMAIS DA LAMINA"), Pede(w, p, TipoPedido.ForjaBater, (int)TipoCubo.Cobre, -1, new Vector3(0f, 0f, 27f)));
        Assert.True(Pede(w, p, TipoPedido.ForjaBater, (int)TipoCubo.Cobre).Ok);
        // At level 1 the weapon holds one cube. At level 2, the same spot is reported as occupied
        // instead.
        Assert.Equal((false, "A ARMA NAO SEGURA MAIS CUBO"), Pede(w, p, TipoPedido.ForjaBater, (int)TipoCubo.Cobre, -1, Vector3.UnitZ));
        p.Nivel = 2;
        Assert.Equal((false, "JA TEM CUBO AI"), Pede(w, p, TipoPedido.ForjaBater, (int)TipoCubo.Cobre));
        // Only the accepted hit spent an ingot, taking the count from 3 to 2.
        Assert.Equal(2, p.Mochila.Conta(TipoItem.Recurso, (int)TipoRecurso.LingoteCobre));
    }

    [Fact]
    public void ComerOAssadoDaOBuffEACarneCruaCura()
    {
        // Food that is not in the pack cannot be eaten.
        Assert.False(Pede(w, p, TipoPedido.Comer, (int)TipoComida.AssadoVeado).Ok);
        Da(TipoItem.Comida, (int)TipoComida.AssadoVeado);
        Da(TipoItem.Comida, (int)TipoComida.CarneVeado);

        var (ok, porque) = Pede(w, p, TipoPedido.Comer, (int)TipoComida.AssadoVeado);
        Assert.True(ok);
        Assert.StartsWith("BEM ALIMENTADO: ", porque);
        // The buff triple must equal what Comidas.Buff returns for the roast.
        Assert.Equal(Comidas.Buff(TipoComida.AssadoVeado), (p.BuffRegenVida, p.BuffRegenMana, p.BuffComidaTempo));
        p.Vida = 10f;
        // Raw meat heals 6 at once, taking health from 10 to 16, and the single piece is used up.
        Assert.Equal((true, "CARNE CRUA: +6 DE VIDA (A FOGUEIRA ASSA)"), Pede(w, p, TipoPedido.Comer, (int)TipoComida.CarneVeado));
        Assert.Equal(16f, p.Vida);
        Assert.Equal(0, p.Mochila.Conta(TipoItem.Comida, (int)TipoComida.CarneVeado));
    }

    [Fact]
    public void FabricarTrocaOsIngredientesPeloProduto()
    {
        // Finds the first recipe that makes a block with no required skill; asked for before the
        // ingredients are given, it fails.
        int i = Array.FindIndex(Oficina.Livro, r => r.Saida == TipoItem.Bloco && r.Exige == Pericia.Nenhuma);
        var r = Oficina.Livro[i];
        Assert.False(Pede(w, p, TipoPedido.Fabricar, i).Ok);
        foreach (var c in r.Custa) Da(c.Tipo, c.Sub, c.Qtd);

        Assert.True(Pede(w, p, TipoPedido.Fabricar, i).Ok);
        Assert.Equal(r.SaidaQtd, p.Mochila.Conta(r.Saida, r.SaidaSub));
        Assert.All(r.Custa, c => Assert.Equal(0, p.Mochila.Conta(c.Tipo, c.Sub)));

        // A recipe whose minimum level is above the player's level in its skill is refused even
        // when every ingredient is present.
        int exigente = Array.FindIndex(Oficina.Livro, x => x.NivelMin > Pericias.Nivel(p, x.Exige));
        foreach (var c in Oficina.Livro[exigente].Custa) Da(c.Tipo, c.Sub, c.Qtd);
        Assert.False(Pede(w, p, TipoPedido.Fabricar, exigente).Ok);
    }

    [Fact]
    public void TesouroDoChaoVaiAsMaosEVoltaAoChao()
    {
        var onde = p.Position + new Vector3(1f, 0.6f, 0f);
        // Silver treasure is placed on the ground at onde, then the clock is moved 60 ticks ahead
        // before any pickup.
        Assert.True(Pede(w, p, TipoPedido.Trapaca, (int)Trapaca.ItemNoChao, Trapacas.Empacota(TipoItem.Tesouro, (int)TipoTesouro.Prata, 1), onde).Ok);
        w.ForceTick(w.Tick + 60);
        // With nothing carried, dropping fails, and a pickup 3 units away from the item fails too.
        Assert.False(Pede(w, p, TipoPedido.CargaLargar).Ok);
        Assert.False(Pede(w, p, TipoPedido.CargaPegar, onde: onde + new Vector3(3f, 0f, 0f)).Ok);

        Assert.True(Pede(w, p, TipoPedido.CargaPegar, onde: onde).Ok);
        Assert.Equal((TipoItem.Tesouro, (int)TipoTesouro.Prata), (p.CarregaTipo, p.CarregaSub));
        Assert.DoesNotContain(w.NoChao, it => it.Tipo == TipoItem.Tesouro);
        // A repeat pickup at the same spot fails.
        Assert.False(Pede(w, p, TipoPedido.CargaPegar, onde: onde).Ok);

        // Dropping puts the treasure back on the ground, not on a ship.
        Assert.True(Pede(w, p, TipoPedido.CargaLargar).Ok);
        Assert.False(p.Carregando);
        var largado = Assert.Single(w.NoChao, it => it.Tipo == TipoItem.Tesouro);
        Assert.Equal((int)TipoTesouro.Prata, largado.Sub);
        Assert.False(largado.NoNavio);
    }

    /// <summary>O baú de carga da oficina, levantado da mochila e largado no chão à frente.</summary>
    MovelNoMundo BauNoChao()
    {
        // Crafts the chest, equips it from the pack (which puts it in the hands), then drops it so
        // it becomes world furniture.
        int i = Array.FindIndex(Oficina.Livro, r => r.Saida == TipoItem.Bau);
        foreach (var c in Oficina.Livro[i].Custa) Da(c.Tipo, c.Sub, c.Qtd);
        Assert.True(Pede(w, p, TipoPedido.Fabricar, i).Ok);
        Assert.True(Arruma(Arrumo.EquipaSlot, p.Mochila.Acha(TipoItem.Bau, 0)).Ok);
        Assert.Equal(TipoItem.Bau, p.CarregaTipo);
        Assert.True(Pede(w, p, TipoPedido.CargaLargar).Ok);
        Assert.Equal(0, p.Mochila.Conta(TipoItem.Bau, 0));
        return Assert.Single(w.Moveis, m => m.Tipo == TipoItem.Bau);
    }

    [Fact]
    public void BauDaOficinaSeLargaNoChaoESoAbrePerto()
    {
        var bau = BauNoChao();
        // The chest lands at the drop point, with Y replaced by the terrain height there.
        Assert.Equal(Carga.PontoDeLargar(p) with { Y = w.TerrainAt(bau.Pos.X, bau.Pos.Z) }, bau.Pos);
        Assert.True(NoBau(BausDoMundo.Op.Abrir, bau.Id).Ok);
        // An unknown id cannot be opened, and neither can the chest once the player is moved 6
        // units away.
        Assert.False(NoBau(BausDoMundo.Op.Abrir, bau.Id + 1).Ok);
        p.Position += new Vector3(6f, 0f, 0f);
        Assert.False(NoBau(BausDoMundo.Op.Abrir, bau.Id).Ok);
    }

    [Fact]
    public void BauPassaAsPilhasDeLaPraCa()
    {
        var bau = BauNoChao();
        int s = Da(TipoItem.Recurso, (int)TipoRecurso.Pedra, 9);
        // DaMochila moves pack slot s into chest slot 0. Dentro then moves chest slot 0 to 5, and
        // moving slot 5 onto itself fails.
        Assert.True(NoBau(BausDoMundo.Op.DaMochila, bau.Id, s, 0).Ok);
        Assert.True(p.Mochila[s].Vazio);
        Assert.True(NoBau(BausDoMundo.Op.Dentro, bau.Id, 0, 5).Ok);
        Assert.Equal((true, 9), (bau.Itens[0].Vazio, bau.Itens[5].Qtd));
        Assert.False(NoBau(BausDoMundo.Op.Dentro, bau.Id, 5, 5).Ok);

        // PraMochila moves chest slot 5 to pack slot 12. After that stack goes back into chest
        // slot 3, PegaTudo returns all 9 stones to the pack.
        Assert.True(NoBau(BausDoMundo.Op.PraMochila, bau.Id, 5, 12).Ok);
        Assert.Equal(9, p.Mochila[12].Qtd);
        Assert.True(NoBau(BausDoMundo.Op.DaMochila, bau.Id, 12, 3).Ok);
        Assert.True(NoBau(BausDoMundo.Op.PegaTudo, bau.Id, 3).Ok);
        Assert.Equal(9, p.Mochila.Conta(TipoItem.Recurso, (int)TipoRecurso.Pedra));
        Assert.True(bau.Itens[3].Vazio);
        // Once the chest is empty, PegaTudo is refused.
        Assert.False(NoBau(BausDoMundo.Op.PegaTudo, bau.Id, 3).Ok);
    }
}
