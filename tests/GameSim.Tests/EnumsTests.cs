/*
 * Checks that numbers written in one place agree with the enum members named elsewhere: harvest
 * yields against errand resources, forge cube costs, relic subs, ship upgrade indices, tailor
 * recipe outputs and clothing prices. A mismatch here would send or store one item while the code
 * reading it expects another.
 */
using System.Numerics;
using GameSim;

namespace GameSim.Tests;

public class EnumsTests
{
    [Fact]
    public void RecadoPedeOSubQueAColheitaDa()
    {
        // Recados.RecursosDa names the yield by alias; an errand counts the harvested sub exactly.
        (Plantio pl, TipoRecurso alias)[] casos =
        {
            (new Plantio(TipoArvore.Pinheiro, 1, Vector3.Zero), TipoRecurso.Tronco),
            (new Plantio(TipoPlanta.Arbusto, 1, Vector3.Zero), TipoRecurso.Erva),
            (new Plantio(TipoPlanta.Arbusto, 4, Vector3.Zero), TipoRecurso.Semente),
            (new Plantio(TipoPlanta.Cogumelo, 1, Vector3.Zero), TipoRecurso.Seta),
            (new Plantio(TipoPlanta.Linhal, 1, Vector3.Zero), TipoRecurso.Linho),
            (new Plantio(TipoPlanta.Pedra, 1, Vector3.Zero), TipoRecurso.Pedra),
        };
        foreach (var (pl, alias) in casos)
        {
            // Pede must accept each plant; the last out values are the item type and sub that the
            // harvest gives.
            Assert.True(Colheita.Pede(in pl, out _, out _, out var tipo, out var sub, out _));
            Assert.Equal((TipoItem.Recurso, (int)alias), (tipo, sub));
        }
    }

    [Fact]
    public void SubsEscritosEmNumeroSaoOsRecursosDoNome()
    {
        // Forjas.Custa names each cube's cost by sub number; CuboDoRecurso names it by member.
        foreach (var c in Forjas.Todos)
            Assert.Equal(c, Forjas.CuboDoRecurso((TipoRecurso)Forjas.Custa(c).Bitola));
        // Secretas counts the relics as subs 13..16.
        var p = new PlayerState();
        // The four relics are stored by their enum values, which Secretas reads as subs.
        foreach (var r in new[] { TipoRecurso.Reliquia, TipoRecurso.Reliquia2, TipoRecurso.Reliquia3, TipoRecurso.Reliquia4 })
            p.Mochila.Guarda(TipoItem.Recurso, (int)r, 1);
        Assert.True(Secretas.TemAsQuatroReliquias(p));
    }

    [Fact]
    public void UpgradeIndexaOsNiveisGuardadosDoNavio()
    {
        // Saves and the wire carry ShipState.Upgrades by index: 0 is the helm, 4 the barrel.
        var sh = new ShipState();
        sh.Upgrades[0] = 3;
        sh.Upgrades[4] = 1;
        // Helm level 3 in slot 0 gives a factor of 1.5, and barrel level 1 in slot 4 also gives
        // 1.5.
        Assert.Equal(1.5f, Melhorias.FatorTimao(sh));
        Assert.Equal(1.5f, Melhorias.FatorBarril(sh));
        // The sail's index was left at level 0, so it gives no bonus.
        Assert.Equal(0f, Melhorias.BonusVela(sh));
    }

    [Fact]
    public void VesteDaReceitaTemONomeDaPeca()
    {
        // The tailor's recipes give the vest and hat subs as numbers.
        var comNumero = Oficina.Livro.Where(r => r.Nome is "CAPA DO MAR" or "TRICORNIO" or "CHAPEU DE PALHA").ToList();
        // Exactly three recipes match these names, so a renamed recipe fails here.
        Assert.Equal(3, comNumero.Count);
        foreach (var r in comNumero)
            Assert.Equal(r.Nome, Vestuario.NomeDaPeca(r.Saida, r.SaidaSub));
    }

    [Fact]
    public void RoupaComPrecoNaoVemDeGraca()
    {
        var p = new PlayerState { Moedas = 1000 };
        foreach (var r in Enum.GetValues<TipoRoupa>())
        {
            // Free clothing must already be owned; each priced piece must be buyable with 1000
            // coins.
            if (Vestuario.PrecoRoupa(r) == 0) { Assert.True(Vestuario.TemRoupa(p, r)); continue; }
            Assert.True(Vestuario.ComprarRoupa(p, r), r.ToString());
        }
    }

    [Fact]
    public void OMarTemCovisParaAsCacadas()
    {
        var ofertas = new List<Cacada>();
        Cacadas.Monta(140140, Mundo.Berco, new PlayerState(), ofertas);
        // Monta fills exactly Cacadas.Ofertas hunts for seed 140140 on the cradle island.
        Assert.Equal(Cacadas.Ofertas, ofertas.Count);
    }
}
