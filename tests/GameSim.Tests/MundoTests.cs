/*
 * Checks the world shape from SimConfig: the cradle sits inside the world with a quiet ring around
 * it, the census agrees with a full scan, levels rise westward, sea and wind fade past the edge,
 * and berth rent follows sky days. Mundo is process-wide, so tests that read it set it first,
 * either directly or through Censo.Conta.
 */
using System.Numerics;
using GameSim;

namespace GameSim.Tests;

/// <summary>The world's shape (Mundo), the census, the day and the noise the islands grow from.</summary>
public class MundoTests
{
    [Fact]
    public void ArquipelagoEmVoltaDoBercoGuardaOSilencio()
    {
        Mundo.Aplica(FormaDoMundo.DoSimConfig());
        var berco = Arquipelago.FichaDoBerco(140140);
        Assert.Equal(Mundo.Berco, berco.Centro);
        // The cradle's east rim, its centre X plus RaioM, must still fall inside the world.
        Assert.True(Mundo.Dentro(berco.Centro.X + berco.RaioM, berco.Centro.Z));

        var perto = new List<FichaDeIlha>();
        // Every record within 3000 m is either the cradle itself or at least SilencioDoBerco away
        // from it.
        Arquipelago.EmVolta(140140, Mundo.Berco, 3000f, perto);
        Assert.Contains(perto, f => f.Papel == PapelDaIlha.Berco);
        Assert.All(perto, f => Assert.True(f.Papel == PapelDaIlha.Berco
            || Vector3.Distance(f.Centro, Mundo.Berco) >= Arquipelago.SilencioDoBerco));
        Assert.True(Residencia.CensoDoBerco(140140).n > 1);
    }

    [Fact]
    public void CensoContaAsFichasDoMarInteiroComAFormaDada()
    {
        var forma = FormaDoMundo.DoSimConfig();
        var censo = Censo.Conta(140140, in forma);
        // Conta takes the shape by reference, and as this shows it also leaves Mundo.Forma equal
        // to that shape.
        Assert.Equal(forma, Mundo.Forma);

        var todas = new List<FichaDeIlha>();
        // A scan of the whole sea that includes reefs is the reference for both counts.
        Arquipelago.NaArea(140140, -forma.MeiaLargura, -forma.MeiaAltura, forma.MeiaLargura, forma.MeiaAltura, todas, comRecifes: true);
        Assert.Equal(todas.Count(f => f.Papel != PapelDaIlha.Recife), censo.Ilhas);
        Assert.Equal(todas.Count(f => f.Papel == PapelDaIlha.Recife), censo.Recifes);
        Assert.True(censo.Recifes > 0);
        Assert.True(censo.Povoadas + censo.Fortalezas + censo.Selvagens + censo.Covis + censo.Ilhotas <= censo.Ilhas - 2);
        Assert.Equal(forma.EspacamentoMedio, censo.EspacamentoMedio);
    }

    [Fact]
    public void NivelSobeDoBercoAteOMuro()
    {
        Mundo.Aplica(FormaDoMundo.DoSimConfig());
        Assert.Equal(1, Mundo.NivelEm(Mundo.Berco.X, 0f));
        Assert.Equal(1, Mundo.NivelEm(Mundo.MeiaLargura, 0f));
        Assert.Equal(Chefes.NivelDoFim, Mundo.NivelEm(Mundo.XdoMuro, 0f));
        int antes = 0;
        // From the east edge to the west edge in 250 m steps at z = 1000 the level never drops, so
        // it never falls going westward.
        for (float x = Mundo.MeiaLargura; x >= -Mundo.MeiaLargura; x -= 250f)
        {
            int n = Mundo.NivelEm(x, 1000f);
            Assert.True(n >= antes);
            antes = n;
        }
    }

    [Fact]
    public void BordaAcalmaOMarMasDeixaONavioVoltar()
    {
        Mundo.Aplica(FormaDoMundo.DoSimConfig());
        // The cradle island's shore (Raio 380 at 0.5 m = 190 m) is open sea; 300 m past the east
        // edge the wind and the waves are gone, yet the sails still pull.
        float praia = Mundo.Berco.X + 190f, fora = Mundo.MeiaLargura + 300f;
        Assert.Equal(1f, Mundo.MarVivo(praia, 0f));
        Assert.True(Mundo.MarVivo(fora, 0f) < 0.5f && Mundo.VentoNaBorda(fora, 0f) == 0f);
        Assert.True(Mundo.MarVivo(0f, -Mundo.MeiaAltura - 300f) < 0.5f);
        // Builds a fresh world with one ship at x and every sail set, and runs it 600 ticks. Its
        // wind must equal VentoNaBorda there, and its speed is returned.
        float Marcha(float x)
        {
            var w = new SimWorld();
            w.ConfigureOcean(1);
            var sh = new ShipState { Position = new Vector3(x, 0f, 0f) };
            Array.Fill(sh.Sail, 1f);
            var nada = new Dictionary<int, InputCommand>();
            for (int i = 0; i < 600; i++) Sailing.Tick(w, sh, nada);
            Assert.Equal(Mundo.VentoNaBorda(x, 0f), sh.VentoForca, 0.01f);
            return sh.Speed;
        }
        float aberto = Marcha(praia), perdido = Marcha(fora);
        // Past the edge the ship must still move at 0.1 or more, but at no more than 90% of its
        // open-sea speed.
        Assert.InRange(perdido, 0.1f, aberto * 0.9f);
    }

    [Fact]
    public void AluguelDaVagaContaOsDiasDoCeu()
    {
        var w = new SimWorld();
        w.ConfigureOcean(1);
        w.Frota.Add(ShipKind.Chalupa);
        w.Frota.Add(ShipKind.Brigue);
        var nada = new Dictionary<int, InputCommand>();
        w.Step(nada);
        // No rent is owed up to the last tick of the first day; after three days the debt is three
        // rents, with two ships in the fleet.
        w.ForceTick(Ceu.TicksPorDia - 1);
        w.Step(nada);
        Assert.Equal(0, w.DividaDeVaga);
        w.ForceTick(3 * Ceu.TicksPorDia);
        w.Step(nada);
        Assert.Equal(3 * SimWorld.AluguelDaVaga, w.DividaDeVaga);
    }
}
