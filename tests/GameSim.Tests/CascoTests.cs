/*
 * Checks how a hull floods and is bailed. A cannonball fired into the side opens a breach, and
 * water then keeps rising tick after tick. Holding Interact at the pump lowers the water, and the
 * bucket scoops a share of the hold. The sailor remembers a dock root only when standing in the
 * port. Each ship test starts from a sloop bought through the shipyard and advances it with
 * Casco.Tick.
 */
using System.Numerics;
using GameSim;

namespace GameSim.Tests;

public class CascoTests
{
    /// <summary>
    /// Empty input map for ticks where nobody presses anything.
    /// </summary>
    static readonly Dictionary<int, InputCommand> Ninguem = new();

    /// <summary>A chalupa comprada no estaleiro, na água parada (sem oceano o mar fica em 0).</summary>
    static (SimWorld w, ShipState sh, PlayerState p) NavioComprado()
    {
        var w = new SimWorld();
        var p = w.AddPlayer(1, Vector3.Zero);
        // Coins equal exactly to the sloop's price, so the purchase below must succeed.
        p.Moedas = Estaleiro.PrecoChalupa;
        var pt = new Porto { Centro = new Vector3(0f, 2f, 0f), RaizDoca = new Vector3(20f, 1f, 0f) };
        Assert.True(Estaleiro.Compra(w, p, pt, out _));
        return (w, w.Ship, p);
    }

    static void Passa(SimWorld w, ShipState sh, int ticks, IReadOnlyDictionary<int, InputCommand>? inputs)
    {
        // Every tick reuses the same input map, so a held button stays held for the whole run.
        for (int t = 0; t < ticks; t++) Casco.Tick(w, sh, inputs);
    }

    [Fact]
    public void BalaNoCostadoAbreORomboEAguaSobe()
    {
        var (w, sh, _) = NavioComprado();
        // First breach slot that lies below zero height on the positive side; the test needs at
        // least one such slot.
        int baixo = Array.FindIndex(sh.Spec.Rombos, r => r.Y < 0f && r.Side > 0f);
        var r = sh.Spec.Rombos[baixo];
        // Half a metre outside the half-width, at the breach's height and length, turned into
        // world space by the hull's rotation.
        var fora = sh.Position + Vector3.Transform(new Vector3(sh.HalfWid + 0.5f, r.Y, r.Z), sh.Rot);
        w.Balls.Add(new Cannonball { Position = fora, Velocity = Vector3.Transform(new Vector3(-40f, 0f, 0f), sh.Rot),
                                     Alive = true, DeathTick = int.MaxValue, OwnerId = -100 });
        Gunnery.TickBalls(w);

        Assert.True(sh.Rombos[baixo]);
        Assert.Contains(w.Sons, s => s.Id == IdSom.RomboAbre);
        Assert.True(sh.Desgaste > 0f);
        // Nobody pumps, so after 60 ticks there is water, and 60 more ticks leave strictly more.
        Passa(w, sh, 60, Ninguem);
        float umSegundo = sh.Agua;
        Passa(w, sh, 60, Ninguem);
        Assert.True(umSegundo > 0f && sh.Agua > umSegundo);
    }

    [Fact]
    public void BombaTiraAguaEnquantoSeguraInteragir()
    {
        var (w, sh, p) = NavioComprado();
        Casco.Entra(sh, 20f);
        float antes = sh.Agua;
        p.Position = sh.Position + Vector3.Transform(sh.Spec.Bomba, sh.Rot);
        var segura = new Dictionary<int, InputCommand> { [p.Id] = new InputCommand { Held = Buttons.Interact } };

        Passa(w, sh, 60, segura);
        // Expected level after 60 held ticks: one pump flow divided by the effective hold area.
        // The 60 ticks count as one unit of flow.
        Assert.Equal(antes - Casco.VazaoDaBomba / Casco.AreaEfetivaDoPorao(sh), sh.Agua, 3);
        Assert.True(p.Bombeando > 0.9f);

        float bombeado = sh.Agua;
        // One tick without Interact leaves the water unchanged and drops Bombeando straight to
        // zero.
        Passa(w, sh, 1, Ninguem);
        Assert.Equal(bombeado, sh.Agua);
        Assert.Equal(0f, p.Bombeando);
    }

    [Fact]
    public void BaldeEncheNoPoraoETiraAgua()
    {
        var (w, sh, p) = NavioComprado();
        Casco.Entra(sh, 20f);
        p.Position = sh.Position + Vector3.Transform(sh.Spec.Bomba, sh.Rot);

        Assert.True(Balde.Enche(w, sh, p));
        Assert.Equal(20f * Balde.FatiaDoPorao, p.BaldeAgua, 3);
        // Agua times the effective area gives volume. The 20 put in by Entra, minus what the
        // bucket took, must match it.
        Assert.Equal(20f - p.BaldeAgua, sh.Agua * Casco.AreaEfetivaDoPorao(sh), 2);
    }

    [Fact]
    public void SoNoPortoOMarujoGuardaARaizDaDoca()
    {
        const int semente = 140140;
        // The world shape is applied before the cradle's sheet is read, because the sheet depends
        // on it.
        Mundo.Aplica(FormaDoMundo.DoSimConfig());
        var f = Arquipelago.FichaDoBerco(semente);
        var il = new Island(f.Semente, f.Centro, f.Raio, f.Papel, semente);
        var w = new SimWorld { SementeDoMundo = semente };
        w.Islands.Add(il);
        // The player starts 5000 m east of the island, far from any port.
        var p = w.AddPlayer(1, il.Center + new Vector3(5000f, 0f, 0f));

        Casco.LembraOPorto(w, p);
        Assert.False(p.TemUltimoPorto);
        p.Position = il.Porto!.Centro;
        Casco.LembraOPorto(w, p);
        Assert.True(p.TemUltimoPorto);
        Assert.Equal(il.Porto.RaizDoca, p.UltimoPorto);
    }
}
