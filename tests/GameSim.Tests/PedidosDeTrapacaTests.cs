/*
 * Drives each --treino cheat through the ordinary request path, Pede with TipoPedido.Trapaca, and
 * checks both the Ok/Porque answer and the effect on the sailor or the world. Every test gets its
 * own cheat-enabled sea and a new sailor from the shared class fixture, so no effect carries from
 * one test to the next. Packed arguments are built the way the cheats read them: Trapacas.Empacota
 * for items, and shifted fields for creatures and skills.
 */
using System.Numerics;
using GameSim;
using static GameSim.Tests.MundoDeTeste;

namespace GameSim.Tests;

/// <summary>As trapaças do --treino (as do navio, com navio, estão em PedidosDoNavioTests).</summary>
public class PedidosDeTrapacaTests : IClassFixture<IlhasDaClasse>
{
    readonly IlhasDaClasse m;
    readonly SimWorld w;
    readonly PlayerState p;

    /// <summary>
    /// xUnit builds a new instance per test, so this runs once per test: the berth island comes
    /// from the fixture, while the world and its sailor are new each time.
    /// </summary>
    public PedidosDeTrapacaTests(IlhasDaClasse m) { this.m = m; w = m.Mar(treino: true); p = Marujo(w); }

    (bool Ok, string Porque) Trapaceia(Trapaca t, int b = 0, Vector3 onde = default)
        => Pede(w, p, TipoPedido.Trapaca, (int)t, b, onde);

    [Fact]
    public void MarDedicadoRecusaEATrapacaSemNomeNaoExiste()
    {
        // A sea opened without the training flag refuses the cheat with NESTE MAR NAO; in the
        // training sea, the id 200 is answered as an unknown cheat.
        var dedicado = m.Mar();
        Assert.Equal((false, "NESTE MAR NAO"), Pede(dedicado, Marujo(dedicado), TipoPedido.Trapaca, (int)Trapaca.Moedas, 100));
        Assert.Equal((false, "TRAPACA DESCONHECIDA"), Trapaceia((Trapaca)200));
    }

    [Fact]
    public void NivelMoedasEPontosSobemAFicha()
    {
        // Four levels asked of a fresh sailor end at level 5, with exactly the xp that level
        // starts at.
        Assert.True(Trapaceia(Trapaca.Nivel, 4).Ok);
        Assert.Equal((5, Ficha.XpDoNivel(5)), (p.Nivel, p.Xp));
        Assert.True(Trapaceia(Trapaca.Moedas, 30).Ok);
        // The expected 0 after +30 and then -50 shows the coin balance does not go negative.
        Assert.True(Trapaceia(Trapaca.Moedas, -50).Ok);
        Assert.Equal(0, p.Moedas);
        int livres = p.PontosLivres, hab = p.PontosHab;
        Assert.True(Trapaceia(Trapaca.PontosDeAtributo, 7).Ok);
        // Of the 600 skill points asked, only 500 are expected to land, while the 7 attribute
        // points land whole.
        Assert.True(Trapaceia(Trapaca.PontosDeHabilidade, 600).Ok);
        Assert.Equal((livres + 7, hab + 500), (p.PontosLivres, p.PontosHab));
    }

    [Fact]
    public void CurarEncheVidaEManaETiraOAtordoado()
    {
        p.Vida = 1f; p.Mana = 0f; p.StunTempo = 2f;
        Assert.True(Trapaceia(Trapaca.Curar).Ok);
        Assert.Equal((Ficha.VidaMax(p.Atrib), Habilidades.ManaMax(p), 0f), (p.Vida, p.Mana, p.StunTempo));
    }

    [Fact]
    public void ItemVaiAMochilaAteEncher()
    {
        // Empacota packs item type, subtype and quantity into the one int argument; a quantity of
        // 0 is refused.
        Assert.Equal((false, "QUANTIDADE ZERO"), Trapaceia(Trapaca.Item, Trapacas.Empacota(TipoItem.Recurso, 1, 0)));
        Assert.True(Trapaceia(Trapaca.Item, Trapacas.Empacota(TipoItem.Recurso, (int)TipoRecurso.Fibra, 12)).Ok);
        Assert.Equal(12, p.Mochila.Conta(TipoItem.Recurso, (int)TipoRecurso.Fibra));

        // Fills every empty slot but one with swords, each taking a slot. Asking for 3 then fits 1
        // and still answers Ok, with 2 left over. With no slot free, asking for 1 leaves 1 over
        // and fails.
        p.Mochila.Guarda(TipoItem.Espada, (int)TipoEspada.Marlim, p.Mochila.Itens.Count(i => i.Vazio) - 1);
        Assert.Equal((true, "MOCHILA CHEIA — SOBRARAM 2"), Trapaceia(Trapaca.Item, Trapacas.Empacota(TipoItem.Espada, (int)TipoEspada.Garra, 3)));
        Assert.Equal((false, "MOCHILA CHEIA — SOBRARAM 1"), Trapaceia(Trapaca.Item, Trapacas.Empacota(TipoItem.Espada, (int)TipoEspada.Garra, 1)));
    }

    [Fact]
    public void TeleporteLevaAoPontoParado()
    {
        // The target is 30 units up, off the ground; the teleport lands exactly on it and also
        // zeroes the sailor's sideways speed of 3.
        var alvo = m.Berco.Center + new Vector3(10f, 30f, -20f);
        p.Velocity = new Vector3(3f, 0f, 0f);
        Assert.True(Trapaceia(Trapaca.Teleporte, onde: alvo).Ok);
        Assert.Equal((alvo, Vector3.Zero), (p.Position, p.Velocity));
    }

    [Fact]
    public void BichoEsqueletoEChefeNascemNoPontoPedido()
    {
        var onde = p.Position + new Vector3(5f, 0f, 0f);
        int bichos = w.Bichos.Count, esqueletos = w.Esqueletos.Count, chefes = w.Chefes.Count;
        // Each spawn has its own unknown id: creature 99, skeleton class 9 in bits 16 and up, and
        // boss type 0.
        Assert.Equal((false, "BICHO DESCONHECIDO"), Trapaceia(Trapaca.Bicho, 99, onde));
        Assert.Equal((false, "ESQUELETO DESCONHECIDO"), Trapaceia(Trapaca.Esqueleto, 9 << 16, onde));
        Assert.Equal((false, "CHEFE DESCONHECIDO"), Trapaceia(Trapaca.Chefe, 0, onde));

        Assert.True(Trapaceia(Trapaca.Bicho, (int)TipoBicho.Lobo, onde).Ok);
        // The skeleton argument packs class << 16, faction << 8 and the level in the low byte,
        // here 30; the boss argument packs type << 8 and level 40.
        Assert.True(Trapaceia(Trapaca.Esqueleto, ((int)ClasseEsq.Arqueiro << 16) | ((int)Faccao.Bruma << 8) | 30, onde).Ok);
        Assert.True(Trapaceia(Trapaca.Chefe, ((int)TipoChefe.Hidra << 8) | 40, onde).Ok);
        // Each successful spawn adds exactly one entry to the end of its list, placed at the
        // requested point.
        Assert.Equal((bichos + 1, esqueletos + 1, chefes + 1), (w.Bichos.Count, w.Esqueletos.Count, w.Chefes.Count));
        Assert.Equal((TipoBicho.Lobo, onde), (w.Bichos[^1].Tipo, w.Bichos[^1].Pos));
        var e = w.Esqueletos[^1];
        Assert.Equal((ClasseEsq.Arqueiro, Faccao.Bruma, 30, onde), (e.Classe, e.Faccao, e.Nivel, e.Pos));
        Assert.Equal((TipoChefe.Hidra, 40, onde), (w.Chefes[^1].Tipo, w.Chefes[^1].Nivel, w.Chefes[^1].Pos));
    }

    [Fact]
    public void ItemNoChaoNasceNoPontoEDuraUmTempo()
    {
        var onde = p.Position + new Vector3(2f, 0f, 0f);
        Assert.Equal((false, "QUANTIDADE ZERO"), Trapaceia(Trapaca.ItemNoChao, Trapacas.Empacota(TipoItem.Recurso, 1, 0), onde));
        Assert.True(Trapaceia(Trapaca.ItemNoChao, Trapacas.Empacota(TipoItem.Minerio, (int)Minerio.Ferro, 3), onde).Ok);
        var it = w.NoChao[^1];
        // A ground item spawned by the cheat is due to expire 7200 ticks after the current tick.
        Assert.Equal((TipoItem.Minerio, (int)Minerio.Ferro, 3, onde, w.Tick + 7200), (it.Tipo, it.Sub, it.Qtd, it.Pos, it.MorreNoTick));
    }

    [Fact]
    public void PericiasSobemAteONivelPedido()
    {
        // The skill sits in the high byte, so 12 packs as skill 0 at level 12, and skill 0 is
        // refused as unknown.
        Assert.Equal((false, "PERICIA DESCONHECIDA"), Trapaceia(Trapaca.Pericia, 12));
        Assert.True(Trapaceia(Trapaca.Pericia, ((int)Pericia.Forja << 8) | 10).Ok);
        Assert.Equal(10, Pericias.Nivel(p, Pericia.Forja));
        // Asking for the level a skill already has is refused, with the skill's own name in the
        // message.
        Assert.Equal((false, Pericias.Nome(Pericia.Forja) + " JA ESTA NESSE NIVEL"), Trapaceia(Trapaca.Pericia, ((int)Pericia.Forja << 8) | 10));

        Assert.True(Trapaceia(Trapaca.TodasAsPericias, 20).Ok);
        Assert.All(Pericias.Todas, per => Assert.Equal(20, Pericias.Nivel(p, per)));
        // Raising all skills to 20 a second time finds none below 20 and is refused.
        Assert.Equal((false, "JA ESTAVAM NESSE NIVEL OU ACIMA"), Trapaceia(Trapaca.TodasAsPericias, 20));
    }

    [Fact]
    public void HabilidadeCompraPagandoOCusto()
    {
        // Skill id 0 is unknown. FioAfiado is bought with the sailor's own points, which end at
        // zero, and EcoArcano is refused because the node before it in the tree is not owned.
        Assert.Equal((false, "HABILIDADE DESCONHECIDA"), Trapaceia(Trapaca.Habilidade, 0));
        Assert.True(Trapaceia(Trapaca.Habilidade, (int)Hab.FioAfiado).Ok);
        Assert.True(Habilidades.Tem(p, Hab.FioAfiado));
        Assert.Equal(0, p.PontosHab);
        Assert.Equal((false, "FALTA O NO ANTERIOR NA ARVORE"), Trapaceia(Trapaca.Habilidade, (int)Hab.EcoArcano));
    }

    [Fact]
    public void SemNavioAsTrapacasDoNavioRecusam()
    {
        // With no ship in this sea, all three ship cheats refuse, and calling a pirate spawns
        // none.
        Assert.Equal((false, "SEM NAVIO PRA AFUNDAR"), Trapaceia(Trapaca.AfundarNavio));
        Assert.Equal((false, "SEM NAVIO PRA FURAR"), Trapaceia(Trapaca.AbrirRombo));
        Assert.Equal((false, "SEM NAVIO — O PIRATA CACA NAVIO"), Trapaceia(Trapaca.ChamarPirata));
        Assert.Empty(w.Piratas);
    }
}
