/*
 * Drives Chefes.Tick and Fauna.Tick one step at a time from a reset pursuit state, collecting
 * which attack each picks at a given distance or height to prove the choice respects reach and
 * repertoire. The ocean tests sample OceanSurface over a grid and a few instants to compare calm
 * and storm, check normals and vertical velocity against finite differences, and check that a
 * coast with no sea damps a storm.
 */
using System.Numerics;
using GameSim;

namespace GameSim.Tests;

public class GolpesEOceanoTests
{
    /// <summary>The moves a boss starts over many ticks, each from the same spot.</summary>
    static HashSet<Golpe> GolpesDoChefe(TipoChefe tipo, Vector3 jogador, float vida = 1000, int fase = 0, List<Golpe>? todos = null)
    {
        // A world with no islands, so only the boss logic and the player's position matter.
        var w = new SimWorld();
        w.AddPlayer(1, jogador);
        var c = new Chefe { Tipo = tipo, Vida = vida, VidaMax = 1000, Postura = 100, PosturaMax = 100, Fase = fase };
        w.Chefes.Add(c);
        var vistos = new HashSet<Golpe>();
        for (int t = 0; t < 120; t++)
        {
            // Position, state and cooldown are reset before every tick, so each iteration is an
            // independent choice; only the tick number differs.
            c.Pos = Vector3.Zero;
            c.Estado = EstadoChefe.Persegue;
            c.Cooldown = 0;
            w.ForceTick(t);
            Chefes.Tick(w);
            // Every tick must start an attack; a tick with no move in reach would leave the boss
            // out of Prepara and fail here.
            Assert.Equal(EstadoChefe.Prepara, c.Estado);
            vistos.Add(c.Golpe);
            todos?.Add(c.Golpe);
        }
        return vistos;
    }

    static HashSet<Golpe> GolpesDoBicho(TipoBicho tipo, float distancia)
    {
        var w = new SimWorld();
        var p = w.AddPlayer(1, Vector3.Zero);
        var b = new Bicho { Tipo = tipo, Seed = 7 };
        b.Vida = Fauna.VidaMax(b);
        w.Bichos.Add(b);
        var vistos = new HashSet<Golpe>();
        for (int t = 0; t < 60; t++)
        {
            // The player is put back each tick, since Fauna.Tick may have moved it.
            p.Position = new Vector3(0, 0, distancia);
            b.Pos = Vector3.Zero;
            b.Estado = EstadoBicho.Persegue;
            b.AlvoId = 1;
            // Bravo 10 and AlvoId 1 keep the creature aggressive and targeting the player.
            b.Bravo = 10;
            b.Cooldown = 0;
            w.ForceTick(t);
            Fauna.Tick(w);
            // Every tick must reach Ataca, even when the chosen move is Nenhum.
            Assert.Equal(EstadoBicho.Ataca, b.Estado);
            vistos.Add(b.Golpe);
        }
        return vistos;
    }

    [Fact]
    public void ChefeEscolheSoGolpesQueChegamAoJogador()
    {
        // Close by: melee, the ring and the spit; the short Patada (2.9) never.
        var perto = GolpesDoChefe(TipoChefe.GuardiaoDeOssos, new Vector3(0, 0, 3.2f));
        // At 3.2 m every seen move is one of these five.
        Assert.Subset(new HashSet<Golpe> { Golpe.Baque, Golpe.Varredura, Golpe.Investida, Golpe.Cuspe, Golpe.MareDeOssos }, perto);
        Assert.Contains(Golpe.Baque, perto);
        Assert.Contains(Golpe.MareDeOssos, perto);
        // Out of every melee reach, or far above it, only the spit lands.
        Assert.Equal(Golpe.Cuspe, Assert.Single(GolpesDoChefe(TipoChefe.GuardiaoDeOssos, new Vector3(0, 0, 8f))));
        // Five metres above, at the same horizontal distance, melee is also out and only the spit
        // is left.
        Assert.Equal(Golpe.Cuspe, Assert.Single(GolpesDoChefe(TipoChefe.GuardiaoDeOssos, new Vector3(0, 5f, 3.2f))));
    }

    [Fact]
    public void HidraUsaOSeuProprioRepertorio()
    {
        Assert.Contains(Golpe.SalvaDeBocas, GolpesDoChefe(TipoChefe.Hidra, new Vector3(0, 0, 6f)));
        // At 20 m only the ranged pair is chosen, and at 28 m only Salva still reaches.
        Assert.Equal(new HashSet<Golpe> { Golpe.Cuspe, Golpe.Salva }, GolpesDoChefe(TipoChefe.Hidra, new Vector3(0, 0, 20f)));
        Assert.Equal(Golpe.Salva, Assert.Single(GolpesDoChefe(TipoChefe.Hidra, new Vector3(0, 0, 28f))));
    }

    [Fact]
    public void AssinaturaPesaMaisNaFaseFinal()
    {
        var calmo = new List<Golpe>();
        var bravo = new List<Golpe>();
        GolpesDoChefe(TipoChefe.SenhorDaMare, new Vector3(0, 0, 4f), todos: calmo);
        GolpesDoChefe(TipoChefe.SenhorDaMare, new Vector3(0, 0, 4f), vida: 200, fase: 2, todos: bravo);
        // The signature move Vaga must appear more than 1.5 times as often in phase 2 at 200 life
        // as at full life in phase 0.
        Assert.True(bravo.Count(g => g == Golpe.Vaga) > calmo.Count(g => g == Golpe.Vaga) * 3 / 2);
    }

    [Fact]
    public void BichoEscolheGolpeDoRepertorioQueAlcanca()
    {
        // Corujorso, base reach 2: Patada reaches 2.6, Investida 3.
        Assert.Equal(new HashSet<Golpe> { Golpe.Patada, Golpe.Investida }, GolpesDoBicho(TipoBicho.Corujorso, 1.5f));
        // At 2.8 m Patada's 2.6 falls short, leaving only Investida.
        Assert.Equal(Golpe.Investida, Assert.Single(GolpesDoBicho(TipoBicho.Corujorso, 2.8f)));
        // A wolf at 1 m still attacks but with Golpe.Nenhum, the plain move.
        Assert.Equal(Golpe.Nenhum, Assert.Single(GolpesDoBicho(TipoBicho.Lobo, 1f)));
    }

    /// <summary>Height range and steepest slope over a patch of sea and a few instants.</summary>
    static (float faixa, float declive) Mar(OceanPreset preset)
    {
        // Seed 5 is fixed so the ranges asserted below stay reproducible.
        var clima = OceanWeatherState.Initial(5, preset);
        float baixo = float.MaxValue, alto = float.MinValue, declive = 0;
        for (int t = 0; t < 3; t++)
            for (int i = 0; i < 20; i++)
                for (int j = 0; j < 20; j++)
                {
                    // A 20 by 20 grid about 60 by 54 m, at three times 997 apart.
                    var s = OceanSurface.SampleWorld(i * 3.1f - 60, j * 2.7f + 300, t * 997.0, clima);
                    baixo = MathF.Min(baixo, s.Height);
                    alto = MathF.Max(alto, s.Height);
                    // For a unit normal, the slope is the tangent of its tilt: sqrt(1 - ny²) / ny.
                    declive = MathF.Max(declive, MathF.Sqrt(1 - s.Normal.Y * s.Normal.Y) / s.Normal.Y);
                }
        // Returns the height span (highest minus lowest) and the steepest slope found.
        return (alto - baixo, declive);
    }

    [Fact]
    public void MarSobeEDesceNoTempoENoLugarEMaisNaTempestade()
    {
        var clima = OceanWeatherState.Initial(5, OceanPreset.Calm);
        var aqui = OceanSurface.SampleWorld(10, 20, 0, clima);
        // The surface must vary both in time and in place from the same starting sample.
        Assert.NotEqual(aqui.Height, OceanSurface.SampleWorld(10, 20, 90, clima).Height);
        Assert.NotEqual(aqui.Height, OceanSurface.SampleWorld(17, 20, 0, clima).Height);

        var (faixaCalma, decliveCalmo) = Mar(OceanPreset.Calm);
        var (faixaBrava, decliveBravo) = Mar(OceanPreset.Storm);
        Assert.InRange(faixaCalma, 0.2f, 2f);
        // A storm must be at least three times the calm range, still under 12 m.
        Assert.InRange(faixaBrava, faixaCalma * 3, 12f);
        Assert.True(decliveCalmo > 0.02f);
        Assert.True(decliveBravo > decliveCalmo * 3);
    }

    [Fact]
    public void NormalEVelocidadeBatemComAAlturaVizinha()
    {
        // Slopes mid-way from calm to storm with the wind turning (two wave sets blended); the
        // vertical speed in a steady storm, where only the waves move the surface.
        var virando = OceanWeatherState.Initial(5, OceanPreset.Calm).TransitionTo(100, 600, OceanPreset.Storm, 0.7f);
        // The steady storm isolates wave motion, so the time derivative is not mixed with a
        // weather change.
        var tempestade = OceanWeatherState.Initial(5, OceanPreset.Storm);
        // The ±0.05 m step for the central differences.
        const float e = 0.05f;
        const double t = 400;
        for (int i = 0; i < 12; i++)
        {
            float x = i * 7.3f - 40, z = i * 4.1f + 250;
            var s = OceanSurface.SampleWorld(x, z, t, virando);
            float H(OceanWeatherState clima, float dx, float dz, double dt) => OceanSurface.SampleWorld(x + dx, z + dz, t + dt, clima).Height;
            // Central difference: dh/dx = -nx / ny for the surface normal, within 0.01.
            Assert.Equal((H(virando, e, 0, 0) - H(virando, -e, 0, 0)) / (2 * e), -s.Normal.X / s.Normal.Y, 0.01f);
            Assert.Equal((H(virando, 0, e, 0) - H(virando, 0, -e, 0)) / (2 * e), -s.Normal.Z / s.Normal.Y, 0.01f);
            // HorizontalResidual stays below 1e-3 at each sample point.
            Assert.True(s.HorizontalResidual < 1e-3f);
            float v = OceanSurface.SampleWorld(x, z, t, tempestade).VerticalVelocity;
            // Heights one tick apart each way give a change over two ticks; multiplying by
            // TickRate / 2 turns it into a rate per second.
            Assert.Equal((H(tempestade, 0, 0, 1) - H(tempestade, 0, 0, -1)) * OceanClock.TickRate / 2, v, 0.02f);
        }
    }

    [Fact]
    public void CostaSemMarAcalmaATempestade()
    {
        // A storm frame at tick 0, to be damped.
        var tempestade = OceanWeatherState.Initial(5, OceanPreset.Storm).FrameAt(0);
        float calma = OceanSeaParameters.For(OceanPreset.Calm).AmplitudeScale;
        // An empty world has no islands, and every wave set's amplitude must drop to at most the
        // calm one.
        var costa = OceanCoast.Apply(new SimWorld(), new Vector2(10, 20), in tempestade);
        Assert.InRange(costa.PrimaryParameters.AmplitudeScale, 0f, calma);
        Assert.InRange(costa.SecondaryParameters.AmplitudeScale, 0f, calma);
        Assert.InRange(costa.RegionalPeakParameters.AmplitudeScale, 0f, calma);
        // The coast adjustment keeps the frame's tick.
        Assert.Equal(tempestade.Tick, costa.Tick);
    }
}
