/*
 * Steps a server world with one player's commands and checks the fights that SimWorld.Step runs by
 * itself. Mundo opens cheats, settles a player and turns them toward the cradle centre; foes
 * arrive through cheat requests. Passos feeds one command per step with its presses on the first
 * step only, Mira turns a target into an aim, and Adiante and Alem place points and the player
 * along the facing. Each test then reads the world's lists and the player's state.
 */
using System.Numerics;
using GameSim;

namespace GameSim.Tests;

/// <summary>
/// The fights SimWorld.Step runs by itself: the player's blade,
/// bow, ring and hotbar, skeletons, creatures and bosses, arrows, darts and puddles, felled trees,
/// camp raids and the mission chain. Foes come through the server's cheat requests.
/// </summary>
public class PassoCombateTests
{
    /// <summary>The server's world with cheats open and one settled player of <paramref name="v"/>,
    /// facing the cradle's centre.</summary>
    static (SimWorld w, PlayerState p) Mundo(Vocacao v = Vocacao.Espadachim)
    {
        var w = MundoDeTeste.Servidor();
        // Opens the cheat requests that the skeleton, tiger and boss spawns go through; each spawn
        // asserts that its request succeeded.
        w.TrapacaLiberada = true;
        var p = MundoDeTeste.Marujo(w, v);
        Passos(w, 10, p);
        var c = w.Islands[0].Center;
        // Yaw is atan2(dx, dz), the inverse of Frente's (sin yaw, 0, cos yaw): a centre due +Z
        // gives yaw 0 and forward (0, 0, 1).
        p.FacingYaw = MathF.Atan2(c.X - p.Position.X, c.Z - p.Position.Z);
        return (w, p);
    }

    /// <summary>n steps with the player's command; its Pressed edges go only on the first. Stops
    /// early once <paramref name="ate"/> holds.</summary>
    static void Passos(SimWorld w, int n, PlayerState p, InputCommand cmd = default, Func<bool>? ate = null)
    {
        var inputs = new Dictionary<int, InputCommand>();
        // The stop test runs before each step, so a condition that already holds runs no steps;
        // with no condition all n steps run.
        for (int i = 0; i < n && ate?.Invoke() != true; i++)
        {
            inputs[p.Id] = cmd;
            w.Step(inputs);
            // Clearing Pressed after the first step makes a press a single edge, while Held
            // repeats on every step.
            cmd.Pressed = Buttons.None;
        }
    }

    static Vector3 Frente(PlayerState p) => new(MathF.Sin(p.FacingYaw), 0f, MathF.Cos(p.FacingYaw));

    /// <summary>The ground <paramref name="m"/> metres ahead of the player.</summary>
    static Vector3 Adiante(SimWorld w, PlayerState p, float m)
    {
        var q = p.Position + Frente(p) * m;
        return new Vector3(q.X, w.Islands[0].HeightAt(q.X, q.Z), q.Z);
    }

    /// <summary>The player on the ground <paramref name="m"/> metres beyond <paramref name="onde"/>,
    /// further inland along its facing.</summary>
    static void Alem(SimWorld w, PlayerState p, Vector3 onde, float m)
    {
        var q = onde + Frente(p) * m;
        p.Position = new Vector3(q.X, w.TerrainAt(q.X, q.Z) + 0.05f, q.Z);
    }

    static Esqueleto Esqueleto(SimWorld w, PlayerState p, Vector3 onde, ClasseEsq classe = ClasseEsq.Espadachim)
    {
        // The second argument packs the class from bit 16 and the faction from bit 8, with 1 in
        // the low byte; the new skeleton is the last one in Esqueletos.
        Assert.True(MundoDeTeste.Pede(w, p, TipoPedido.Trapaca, (int)Trapaca.Esqueleto,
            ((int)classe << 16) | ((int)Faccao.Afogados << 8) | 1, onde).Ok);
        return w.Esqueletos[^1];
    }

    static InputCommand Mira(PlayerState p, Vector3 alvo, Buttons held = Buttons.None, Buttons pressed = Buttons.None, float altura = 1.2f)
    {
        // Aims from altura above the feet: a target 3 m ahead on flat ground at 1.2 gives about
        // 0.93 forward and 0.37 down.
        var d = Vector3.Normalize(alvo - (p.Position + new Vector3(0f, altura, 0f)));
        return new InputCommand { AimX = d.X, AimY = d.Y, AimZ = d.Z, Held = held | pressed, Pressed = pressed };
    }

    [Fact]
    public void GolpeDeSabreFereOEsqueletoAFrente()
    {
        var (w, p) = Mundo();
        var e = Esqueleto(w, p, Adiante(w, p, 1.3f));
        Passos(w, 30, p, Mira(p, e.Pos, pressed: Buttons.Use));
        Assert.True(e.Vida < e.VidaMax);
        Assert.Contains(w.Danos, d => !d.NoJogador);
    }

    [Fact]
    public void ArcoPuxadoSoltaAFlechaQueCravaNoChaoESeRecolhe()
    {
        var (w, p) = Mundo(Vocacao.Caçador);
        var alvo = Adiante(w, p, 7f);
        // Use is held, aiming from 0.86 m, until an arrow is in flight, for at most 180 steps.
        Passos(w, 180, p, Mira(p, alvo, Buttons.Use, altura: 0.86f), () => w.Flechas.Count > 0);
        var flecha = Assert.Single(w.Flechas);
        // Release spends one arrow; it sticks in the ground within 3 m of the aim, and standing on
        // it brings the count back to 20.
        Assert.Equal(19, p.Mochila.Conta(TipoItem.Flecha, 0));
        Passos(w, 120, p, ate: () => w.Cravadas.Count > 0);
        Assert.Empty(w.Flechas);
        var cravada = Assert.Single(w.Cravadas);
        Assert.Null(cravada.Presa);
        Assert.True(Vector3.Distance(cravada.Pos, alvo) < 3f, $"{cravada.Pos} vs {alvo}");
        p.Position = cravada.Pos;
        Passos(w, 1, p);
        Assert.Empty(w.Cravadas);
        Assert.Equal(20, p.Mochila.Conta(TipoItem.Flecha, 0));
    }

    [Fact]
    public void AnelCarregadoLancaODardoQueFereOEsqueleto()
    {
        var (w, p) = Mundo(Vocacao.Conjurador);
        var e = Esqueleto(w, p, Adiante(w, p, 5f));
        float mana = p.Mana;
        Passos(w, 180, p, Mira(p, e.Pos + new Vector3(0f, 0.85f, 0f), Buttons.Use, altura: 1.28f), () => w.Dardos.Count > 0);
        Assert.Single(w.Dardos);
        Assert.True(p.Mana < mana);
        Passos(w, 60, p, ate: () => e.Vida < e.VidaMax);
        Assert.True(e.Vida < e.VidaMax);
        Assert.Empty(w.Dardos);
        Assert.NotEmpty(w.ImpactosMagia);
    }

    [Fact]
    public void GrilhaoDoAtalhoDeixaAPocaQueAtrasaOEsqueleto()
    {
        var (w, p) = Mundo(Vocacao.Conjurador);
        // Teaches the active and binds it to hotbar slot 0; AtivaSel 1 then selects that slot.
        p.AtivasSabe |= 1 << (int)Ativa.GrilhaoEspuma;
        p.Atalho[0] = (int)Ativa.GrilhaoEspuma;
        var e = Esqueleto(w, p, Adiante(w, p, 5f));
        var cmd = Mira(p, e.Pos, pressed: Buttons.Ativa);
        cmd.AtivaSel = 1;

        Passos(w, 1, p, cmd);
        // The cooldown starts on the press step itself. The puddle follows within 120 steps,
        // centred so the skeleton stands inside its radius in XZ, and it slows the skeleton.
        Assert.True(p.CdAtiva[(int)Ativa.GrilhaoEspuma] > 0f);
        Passos(w, 120, p, ate: () => w.Pocas.Count > 0);
        var poca = Assert.Single(w.Pocas);
        Assert.True(Vector2.Distance(new(poca.Pos.X, poca.Pos.Z), new(e.Pos.X, e.Pos.Z)) <= poca.Raio);
        Assert.True(e.Lentidao > 0f);
    }

    [Fact]
    public void EsqueletoDormeLongeAndaSozinhoEAtacaQuemVe()
    {
        var (w, p) = Mundo();
        var e = Esqueleto(w, p, Adiante(w, p, 30f));
        var casa = e.Home;
        // With the player 20 m beyond RaioDeVigilia from its home, the skeleton sleeps; at 40 m it
        // wakes and patrols away from home within 900 steps.
        Alem(w, p, casa, Combate.RaioDeVigilia + 20f);
        Passos(w, 1, p);
        Assert.True(e.Dormindo);

        Alem(w, p, casa, 40f);
        Passos(w, 900, p, ate: () => Vector3.Distance(e.Pos, casa) > 1f);
        Assert.False(e.Dormindo);
        Assert.Equal(EstadoEsq.Patrulha, e.Estado);
        Assert.True(Vector3.Distance(e.Pos, casa) > 1f, "a patrol walks about its home");

        Alem(w, p, e.Pos, 5f);
        float vida = p.Vida;
        Passos(w, 600, p, ate: () => p.Vida < vida);
        Assert.True(p.Vida < vida);
        Assert.Contains(w.Danos, d => d.NoJogador);
    }

    [Fact]
    public void EsqueletoAbatidoVoltaQuandoNinguemEstaPerto()
    {
        var (w, p) = Mundo();
        var e = Esqueleto(w, p, Adiante(w, p, 1.3f));
        e.Vida = 1f;
        Passos(w, 30, p, Mira(p, e.Pos, pressed: Buttons.Use));
        Assert.Equal(EstadoEsq.Morto, e.Estado);
        Assert.Equal(1, p.Abates);

        // At its respawn tick the skeleton stays dead while the player stands near its home.
        // Halfway between RespawnLongeM and RaioDeVigilia it returns with full life within 7.5 m
        // of home.
        w.ForceTick(e.RespawnAtTick);
        Passos(w, 1, p);
        Assert.Equal(EstadoEsq.Morto, e.Estado);   // someone still stands by its home
        Alem(w, p, e.Home, (SimConfig.RespawnLongeM + Combate.RaioDeVigilia) / 2f);
        Passos(w, 1, p);
        Assert.Equal(EstadoEsq.Patrulha, e.Estado);
        Assert.Equal(e.VidaMax, e.Vida);
        Assert.True(Vector3.Distance(e.Pos, e.Home) < 7.5f);
    }

    [Fact]
    public void TigreAtacaQuemChegaEVoltaDepoisDeAbatido()
    {
        var (w, p) = Mundo();
        Assert.True(MundoDeTeste.Pede(w, p, TipoPedido.Trapaca, (int)Trapaca.Bicho, (int)TipoBicho.Tigre, Adiante(w, p, 6f)).Ok);
        var b = w.Bichos[^1];
        float vida = p.Vida;
        Passos(w, 600, p, ate: () => p.Vida < vida);
        Assert.True(p.Vida < vida);
        Assert.Equal(p.Id, b.AlvoId);

        Fauna.Machuca(w, b, 1e6f, false, p.Id);
        Assert.Equal(EstadoBicho.Morto, b.Estado);
        w.ForceTick(b.RespawnAtTick);
        // Halfway between RespawnLongeM and 78 m from home, at its respawn tick, the tiger comes
        // back grazing, with full life, exactly at home.
        Alem(w, p, b.Home, (SimConfig.RespawnLongeM + 78f) / 2f);
        Passos(w, 1, p);
        Assert.Equal(EstadoBicho.Pasta, b.Estado);
        Assert.Equal(Fauna.VidaMax(b), b.Vida);
        Assert.Equal(b.Home, b.Pos);
    }

    [Fact]
    public void ChefeAcordaPreparaOGolpeEAcerta()
    {
        var (w, p) = Mundo();
        Assert.True(MundoDeTeste.Pede(w, p, TipoPedido.Trapaca, (int)Trapaca.Chefe,
            ((int)TipoChefe.GuardiaoDeOssos << 8) | 1, Adiante(w, p, 6f)).Ok);
        var c = w.Chefes[^1];
        Passos(w, 1, p);
        Assert.Equal(EstadoChefe.Persegue, c.Estado);
        Assert.Contains(w.Sons, s => s.Id == IdSom.ChefeRugido);

        float vida = p.Vida;
        bool preparou = false;
        // preparou is latched with |=, so a Prepara seen on any step still counts after the state
        // changes.
        Passos(w, 900, p, ate: () => (preparou |= c.Estado == EstadoChefe.Prepara) && p.Vida < vida);
        Assert.True(preparou);
        Assert.True(p.Vida < vida);
    }

    [Fact]
    public void CorpoDoChefeEmpurraOJogadorParaFora()
    {
        var (w, p) = Mundo();
        var onde = Adiante(w, p, 6f);
        // The boss is added straight to the list. The player starts 0.2 m from its centre, and one
        // step must push them out to the body radius plus 0.35, with 0.01 of slack.
        w.Chefes.Add(new Chefe { Tipo = TipoChefe.GuardiaoDeOssos, Pos = onde, Home = onde, Vida = 1000, VidaMax = 1000,
                                 Postura = 100, PosturaMax = 100, Estado = EstadoChefe.Recupera, Timer = -100f });
        p.Position = onde + new Vector3(0.2f, 0.05f, 0f);
        Passos(w, 1, p);
        float raio = Chefes.RaioDoCorpo(TipoChefe.GuardiaoDeOssos) + 0.35f;
        Assert.True(Vector2.Distance(new(p.Position.X, p.Position.Z), new(onde.X, onde.Z)) >= raio - 0.01f);
    }

    [Fact]
    public void ArvoreDerrubadaCaiESoltaAMadeiraQueSePega()
    {
        var (w, p) = Mundo();
        var pe = Adiante(w, p, 3f);
        var dir = Frente(p);
        Queda.Derruba(w, pe, TipoArvore.Copada, 0, dir.X, dir.Z, TipoItem.Recurso, 5, 1);
        Passos(w, 200, p);
        // After 200 steps the trunk has struck but no wood lies on the ground yet; 120 more steps
        // remove the fall and leave one resting piece with zero vertical speed.
        Assert.True(w.Tombos[0].Bateu);
        Assert.Empty(w.NoChao);

        Passos(w, 120, p);
        Assert.Empty(w.Tombos);
        var madeira = Assert.Single(w.NoChao);
        Assert.Equal(0f, madeira.Vel.Y);
        p.Position = madeira.Pos;
        Passos(w, 1, p);
        Assert.Empty(w.NoChao);
        Assert.Equal(1, p.Mochila.Conta(TipoItem.Recurso, 5));
        Assert.Contains(w.Coletas, c => c.Tipo == TipoItem.Recurso);

        // With room for one, one of a pile of three is taken and the other two stay on the ground.
        for (int i = 0; i < Inventario.Slots; i++) p.Mochila[i] = ItemPilha.De(TipoItem.Recurso, 5, i == 0 ? 98 : 99);
        var r = new Rng(1);
        // Drops a pile of 3 with Carencia zeroed before the step; one is taken, two stay on the
        // ground, and the pack ends at Slots × 99.
        Queda.Larga(w, p.Position, TipoItem.Recurso, 5, 3, ref r, assenta: true).Carencia = 0;
        Passos(w, 1, p);
        Assert.Equal(2, Assert.Single(w.NoChao).Qtd);
        Assert.Equal(Inventario.Slots * 99, p.Mochila.Conta(TipoItem.Recurso, 5));
    }

    [Fact]
    public void CincoAbatesPagamAMissaoESeguemACadeia()
    {
        var (w, p) = Mundo();
        // One kill short of the first goal nothing is paid; the next kill pays Paga, moves to
        // mission 1 and sets AbatesNaMissao to the current Abates.
        p.Abates = Missoes.Cadeia[0].Meta - 1;
        int moedas = p.Moedas;
        Passos(w, 1, p);
        Assert.Equal(0, p.MissaoAtual);
        p.Abates++;
        Passos(w, 1, p);
        Assert.Equal(1, p.MissaoAtual);
        Assert.Equal(moedas + Missoes.Cadeia[0].Paga, p.Moedas);
        Assert.Equal(p.Abates, p.AbatesNaMissao);
    }
}
