using GameSim;

namespace GameSim.Tests;

public class ModelosTests
{
    [Fact]
    public void ArvoreGerarDaSolidosDeterministicos()
    {
        var a = Arvore.Gerar(TipoArvore.Pinheiro, 7);
        var b = Arvore.Gerar(TipoArvore.Pinheiro, 7);
        Assert.True(a.V.Preenchidos() > 0);
        Assert.Equal(a.V.Preenchidos(), b.V.Preenchidos());
    }

    [Fact]
    public void ChapeuEMovelTemCelulasSolidas()
    {
        Assert.True(Chapeu.Gerar(TipoChapeu.Tricornio, 3).V.Preenchidos() > 0);
        Assert.NotEmpty(Movel.Gerar(TipoMovel.MesaMapas, 3).Solidos());
    }

    [Fact]
    public void OceanoTransitaDeCalmaParaTempestade()
    {
        var s = OceanWeatherState.Initial(5, OceanPreset.Calm).TransitionTo(100, 200, OceanPreset.Storm, 0f);
        Assert.Equal(0f, s.FrameAt(50).SecondaryWeight);
        Assert.InRange(s.FrameAt(200).SecondaryWeight, 0.01f, 0.99f);
        Assert.Equal(s.ToDefinition, s.FrameAt(400).Primary);
    }
}
