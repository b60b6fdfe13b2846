using System.Numerics;
using GameSim;

namespace GameSim.Tests;

/// <summary>
/// What a client samples of the sea and the ground: the hull riding the waves, the coast, the
/// storm cells and their lightning, the seabed and the island ground, and where water is.
/// </summary>
[Collection(nameof(MundoDeTeste))]
public class ClienteMarTests
{
    static float MaiorInclinacao(OceanPreset preset, ShipState navio)
    {
        var clima = OceanWeatherState.Initial(5, preset);
        float maior = 0f;
        for (int t = 0; t < 900; t++)
        {
            var frame = clima.FrameAt(t);
            var alvo = OceanBuoyancy.Tick(navio, in frame);
            if (t > 600) Assert.InRange(navio.Position.Y, alvo.Height - 0.5f, alvo.Height + 0.5f);
            maior = MathF.Max(maior, MathF.Abs(navio.Pitch) + MathF.Abs(navio.Roll));
        }
        return maior;
    }

    [Fact]
    public void CascoAssentaNaOndaEJogaMaisNaTempestade()
    {
        var calma = MaiorInclinacao(OceanPreset.Calm, new ShipState(ShipKind.Brigue) { Position = new Vector3(0, 6, 300) });
        var brava = MaiorInclinacao(OceanPreset.Storm, new ShipState(ShipKind.Brigue) { Position = new Vector3(0, 6, 300) });
        Assert.True(calma > 0f);
        Assert.True(brava > calma * 2, $"{brava} vs {calma}");

        // By the cradle the coast takes the waves off; out at sea the frame is the open sea's.
        var w = MundoDeTeste.Servidor();
        var il = MundoDeTeste.Berco;
        var cais = il.Porto!.Centro;
        var fora = new Vector2(il.Center.X - il.Radius - 1000f, il.Center.Z);
        Assert.Equal(0f, OceanCoast.WaveFactor(w, new Vector2(cais.X, cais.Z)));
        Assert.Equal(1f, OceanCoast.WaveFactor(w, fora));
        var tempestade = OceanWeatherState.Initial(5, OceanPreset.Storm).FrameAt(100);
        Assert.Equal(OceanSurface.SampleWorld(fora, in tempestade), OceanCoast.SampleWorld(w, fora, in tempestade));
        var navio = new ShipState(ShipKind.Chalupa) { Position = new Vector3(fora.X, 0, fora.Y) };
        Assert.Equal(OceanBuoyancy.Solve(navio, in tempestade), OceanBuoyancy.Solve(w, navio, in tempestade));
    }

    [Fact]
    public void TempestadeDoCampoPesaNoOlhoERelampejaPerto()
    {
        const int seed = 5;
        var zonas = new OceanStormZone[4];
        double tick = 0;
        int n;
        while ((n = OceanStormField.CollectActive(seed, Vector2.Zero, tick, 3000f, zonas)) == 0) tick += 3000;
        Assert.InRange(n, 1, 4);
        var olho = zonas[0];
        var aqui = OceanStormField.WeatherAt(seed, olho.Center, tick);
        Assert.True(aqui.Storm > 0f);
        Assert.Equal(OceanStormField.Influence(seed, olho.Center, tick), aqui.Storm);
        // Two clients asking the same tick see the same cells.
        var outra = new OceanStormZone[4];
        Assert.Equal(n, OceanStormField.CollectActive(seed, Vector2.Zero, tick, 3000f, outra));
        Assert.Equal(zonas, outra);

        bool achou = false;
        OceanLightning raio = default;
        // A bolt flashes for about half a second somewhere in its bucket.
        for (int t = 0; t < 40 * OceanStormField.LightningBucketTicks && !achou; t += 4)
            achou = OceanStormField.TryLightningNear(seed, olho.Center, tick + t, 3000f, out raio);
        Assert.True(achou);
        Assert.True(raio.Active);
    }

    [Fact]
    public void ChaoDoBercoSobeDoFundoEAAguaFicaForaDele()
    {
        var w = MundoDeTeste.Servidor();
        var il = MundoDeTeste.Berco;
        var cais = il.Porto!.Centro;
        Assert.Equal(il.SoloAt(cais.X, cais.Z), w.SoloAt(cais.X, cais.Z));
        Assert.True(w.SoloAt(cais.X, cais.Z) > OceanOccupancy.ShoreLevel);
        Assert.True(w.TerrainAt(cais.X, cais.Z) >= w.SoloAt(cais.X, cais.Z));
        Assert.False(OceanOccupancy.HasOceanColumn(w, cais.X, cais.Z));

        float x = il.Center.X - il.Radius - 1000f, z = il.Center.Z, perto = il.Center.X - il.Radius - 60f;
        Assert.Equal(float.MinValue, w.SoloAt(x, z));
        Assert.Equal(w.Seabed.HeightAt(x, z, w.Islands), w.SeabedAt(x, z));
        Assert.True(w.SeabedAt(x, z) <= Seabed.HighestHeight);
        Assert.True(w.SeabedAt(perto, z) > w.SeabedAt(x, z));
        Assert.Equal(w.SeabedAt(x, z), w.TerrainAt(x, z));
        Assert.True(OceanOccupancy.ContainsWater(w, new Vector3(x, -2f, z)));

        // Inside a hull it is dry, and a player on its deck is dry.
        w.Ship = new ShipState(ShipKind.Chalupa) { Position = new Vector3(x, 0f, z) };
        Assert.False(OceanOccupancy.ContainsWater(w, new Vector3(x, -0.5f, z)));
        var p = w.AddPlayer(1, new Vector3(x, w.Ship.DeckY, z));
        Assert.True(OceanOccupancy.IsDryForPlayer(w, p));

        w.DisableOcean();
        Assert.Equal(float.MinValue, w.TerrainAt(x, z));
        Assert.False(OceanOccupancy.HasOceanColumn(w, x, z));
    }
}
