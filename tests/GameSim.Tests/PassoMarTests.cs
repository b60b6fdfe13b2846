/*
 * Drives a server world through SimWorld.Step, with no input or with one held command, and checks
 * what the sea does on its own. A submerged swimmer loses health once breath runs out, a shark
 * spawns around a swimmer and despawns when nobody is near, and weather changes make an anchored
 * sloop pitch and roll harder. The helpers place either a swimmer or an anchored sloop at one
 * fixed far-sea point. Balanco measures motion as the largest sum of absolute pitch and roll over
 * 300 steps.
 */
using System.Numerics;
using GameSim;

namespace GameSim.Tests;

/// <summary>
/// The open sea SimWorld.Step runs by itself: drowning, sharks coming and going, and the weather the world is told to change.
/// </summary>
public class PassoMarTests
{
    /// <summary>
    /// Nadando asserts that the player swims here, so this point has to stay open water.
    /// </summary>
    static readonly Vector3 AltoMar = new(4300f, 0f, 900f);

    /// <summary>
    /// The same command is put back into the map on every step, so Held buttons stay down the whole
    /// time. Pressed is not cleared here, so a press repeats on every step.
    /// </summary>
    static void Passos(SimWorld w, int n, PlayerState? p = null, InputCommand cmd = default)
    {
        var inputs = new Dictionary<int, InputCommand>();
        for (int i = 0; i < n; i++)
        {
            if (p != null) inputs[p.Id] = cmd;
            w.Step(inputs);
        }
    }

    /// <summary>A player of the server's world, swimming in the open sea.</summary>
    static (SimWorld w, PlayerState p) Nadando()
    {
        var w = MundoDeTeste.Servidor();
        var p = MundoDeTeste.Marujo(w);
        p.Position = AltoMar;
        // Thirty empty steps let the player settle into the water before Swimming is checked.
        Passos(w, 30, p);
        Assert.True(p.Swimming);
        return (w, p);
    }

    [Fact]
    public void MergulhadorSemArAfoga()
    {
        var (w, p) = Nadando();
        float vida = p.Vida;
        var desce = new InputCommand { Held = Buttons.Mergulha };
        // Holding dive for 120 steps takes the swimmer under. SubmergedTicks has already counted
        // part of the breath by then, which is why the next wait subtracts it.
        Passos(w, 120, p, desce);
        Assert.True(p.Submerged);
        Assert.Equal(MovementState.UnderwaterSwimming, p.State);

        // Breath in ticks at 60 steps per second. The wait is breath plus one second, minus the
        // ticks already under, minus one, so health is still full one step before the first hit.
        // For example, with 10 s of breath and 100 ticks under, that is 600 + 60 - 100 - 1 = 559
        // steps.
        int folego = (int)(SimConfig.SwimBreathSeconds * 60f);
        Passos(w, folego + 60 - p.SubmergedTicks - 1, p, desce);
        Assert.Equal(vida, p.Vida);
        Passos(w, 1, p, desce);
        Assert.Equal(vida - SimConfig.SwimDrownDamage, p.Vida, 3);
        Assert.Contains(w.Sons, s => s.Id == IdSom.Engasgo);
        Assert.Contains(w.Danos, d => d.NoJogador);

        // The test relies on one hit landing every 60 steps, so (whole hits in the starting
        // health) × 60 steps is enough to reach death.
        Passos(w, (int)(vida / SimConfig.SwimDrownDamage) * 60, p, desce);
        Assert.True(p.Morto);
        Assert.Contains(w.Mortes, m => m.Quem == QuemMorreu.Jogador);
    }

    [Fact]
    public void TubaraoApareceNoMarESomeLongeDeTodos()
    {
        var (w, p) = Nadando();
        // Empty steps for at most 20 periods of 720 ticks, stopping as soon as any marine creature
        // exists.
        for (int t = 0; t < 20 * 720 && w.MarineCreatures.Count == 0; t++) w.Step(new Dictionary<int, InputCommand>());
        var tubarao = Assert.Single(w.MarineCreatures);
        Assert.Equal(MarineKind.Shark, tubarao.Kind);
        // The test reads Tick - 1 as the step that spawned the shark, and expects it to sit at 360
        // within the 720-tick period.
        Assert.Equal(360, (w.Tick - 1) % 720);
        float d = Vector2.Distance(new(tubarao.Position.X, tubarao.Position.Z), new(p.Position.X, p.Position.Z));
        Assert.InRange(d, 30f, 80f);
        Assert.True(tubarao.Position.Y < 0f);

        // Moving the swimmer past the despawn distance along Z leaves nobody near the shark, and
        // one step removes it.
        p.Position += new Vector3(0f, 0f, MarineLife.DespawnDistance + 200f);
        Passos(w, 1, p);
        Assert.Empty(w.MarineCreatures);
    }

    /// <summary>The most the ship pitches and rolls over 5 s of steps.</summary>
    static float Balanco(SimWorld w, ShipState sh)
    {
        float maior = 0f;
        for (int t = 0; t < 300; t++)
        {
            w.Step(new Dictionary<int, InputCommand>());
            // Both angles are taken as absolutes and summed, so a sway about either axis counts.
            maior = MathF.Max(maior, MathF.Abs(sh.Pitch) + MathF.Abs(sh.Roll));
        }
        return maior;
    }

    static (SimWorld w, ShipState sh) Fundeado()
    {
        var w = MundoDeTeste.Servidor();
        var sh = new ShipState(ShipKind.Chalupa) { Position = AltoMar, Anchor = 1f };
        w.Ship = sh;
        // The first 300 steps are discarded so the calm baseline is measured after the ship has
        // settled.
        Balanco(w, sh);
        return (w, sh);
    }

    [Fact]
    public void TempoMudadoViraVentoEMarBravo()
    {
        var (w, sh) = Fundeado();
        float calmo = Balanco(w, sh);
        var vento = w.OceanWeather.FrameAt(w.Tick).WindDirection;

        // The 600 passed here matches the 600 steps that follow, so the weather is read once the
        // change has run. The wind angle given is PI/2.
        w.TransitionOcean(w.Tick, 600, OceanPreset.Storm, MathF.PI / 2f);
        Passos(w, 600);
        var agora = w.OceanWeather.FrameAt(w.Tick);
        Assert.True(Vector2.Distance(vento, agora.WindDirection) > 0.5f, $"{vento} -> {agora.WindDirection}");
        float bravo = Balanco(w, sh);
        // Rough sea must give more than 1.5 times the calm motion.
        Assert.True(bravo > calmo * 1.5f, $"{bravo} vs {calmo}");
    }

    [Fact]
    public void TempestadeDaRegiaoPesaSoNelaEPassaAoLimpar()
    {
        var (w, sh) = Fundeado();
        float calmo = Balanco(w, sh);
        var centro = new Vector2(sh.Position.X, sh.Position.Z);

        // The storm is centred on the ship and lasts 60*60 ticks. A point 2000 units east is
        // expected to get no influence at all.
        w.StartRegionalStorm(w.Tick, 60 * 60, centro, 400f, 100f);
        Passos(w, 600);
        var frame = w.OceanWeather.FrameAt(w.Tick);
        Assert.True(frame.RegionalInfluence(centro) > 0.5f);
        Assert.Equal(0f, frame.RegionalInfluence(centro + new Vector2(2000f, 0f)));
        Assert.True(Balanco(w, sh) > calmo * 1.5f);

        // Clearing takes effect at once: the frame for the current tick shows no influence without
        // any step in between.
        w.ClearRegionalStorm();
        Assert.Equal(0f, w.OceanWeather.FrameAt(w.Tick).RegionalInfluence(centro));
    }
}
