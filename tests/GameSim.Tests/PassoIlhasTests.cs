/*
 * Runs a Residencia, wired as the server wires it, against a server world. It checks that islands
 * load near the player and leave when far while the book keeps their harvests and dead skeletons,
 * that harvests regrow at their tick, that a saved ground item keeps its place, and that a
 * besieged camp sends waves until cleared. Reside alternates Residencia.Passo with 60 world steps
 * and sleeps while island builds are busy.
 */
using System.Numerics;
using GameSim;

namespace GameSim.Tests;

/// <summary>
/// The islands around the players: loaded near a focus and dropped far away with their memory, harvests regrowing, and
/// camp raids in waves until the camp is cleared for good.
/// </summary>
public class PassoIlhasTests
{
    static readonly Dictionary<int, InputCommand> Ninguem = new();

    /// <summary>The residency as Server/src/Server/Servidor.cs sets it up for <paramref name="w"/>.</summary>
    static Residencia Residencia(SimWorld w) => new()
    {
        SementeDoMundo = w.SementeDoMundo,
        AoNascer = il =>
        {
            // A loaded island is seeded with skeletons and fauna before Livro.Aplica runs, so the
            // book is handed the fresh skeletons too.
            Combate.Semear(w, il);
            Fauna.Semear(w, il);
            w.Livro.Aplica(il, w.Esqueletos, w.Tick);
        },
        AoSair = il => w.Livro.Anota(il, w.Esqueletos),
    };

    /// <summary>Residencia.Passo, a second of steps apart as the server runs it, until
    /// <paramref name="ate"/> holds (the island builds run in the background).</summary>
    static void Reside(SimWorld w, Residencia r, PlayerState p, Func<bool> ate)
    {
        // At most 400 rounds run; the closing assert fails the test if the condition never held.
        for (int i = 0; i < 400 && !ate(); i++)
        {
            r.Passo(w, new[] { p.Position });
            for (int t = 0; t < 60; t++) w.Step(Ninguem);
            if (r.Ocupada) Thread.Sleep(25);
        }
        Assert.True(ate());
    }

    [Fact]
    public void IlhaLongeDeTodosSaiEVoltaComOColhidoEOsMortos()
    {
        var w = MundoDeTeste.Servidor(MundoDeTeste.NovoBerco());
        var berco = w.Islands[0];
        // The cradle was added directly rather than through AoNascer, so its skeletons are seeded
        // here.
        Combate.Semear(w, berco);
        var p = MundoDeTeste.Marujo(w);
        var res = Residencia(w);
        Reside(w, res, p, () => w.Islands.Count > 1);   // the nearest neighbour loads

        var planta = berco.Plantios[0].Pos;
        // Harvests plant 0 with regrowth RebrotaTicks away and kills a land skeleton, one on no
        // ship and in no tower, for good; both must survive the round trip.
        Assert.True(berco.ExtrairMatacao(0, w.Tick + Island.RebrotaTicks));
        var morto = w.Esqueletos.First(e => e.Navio == null && e.AndarDaTorre < 0);
        morto.Estado = EstadoEsq.Morto;
        morto.RespawnAtTick = int.MaxValue;
        var casa = morto.Home;

        // 500 m west of the eviction radius the cradle leaves, and none of its skeletons remain.
        p.Position = new Vector3(berco.Center.X - res.RaioDeDespejo - 500f, 0f, 0f);
        Reside(w, res, p, () => !w.Islands.Exists(il => il.Seed == berco.Seed));
        Assert.DoesNotContain(w.Esqueletos, e => Vector2.Distance(new(e.Home.X, e.Home.Z), new(berco.Center.X, berco.Center.Z)) < berco.Radius);

        // Back at the port a new Island instance loads, yet the harvest and the dead skeleton,
        // matched by home, come back from the book.
        p.Position = berco.Porto!.Centro;
        Reside(w, res, p, () => w.Islands.Exists(il => il.Seed == berco.Seed));
        var volta = w.Islands.Single(il => il.Seed == berco.Seed);
        Assert.NotSame(berco, volta);
        Assert.Contains(volta.Colhidos, c => Vector3.Distance(c.Pos, planta) < 0.01f);
        Assert.DoesNotContain(volta.Plantios, pl => Vector3.Distance(pl.Pos, planta) < 0.01f);
        var denovo = w.Esqueletos.Single(e => e.Home == casa);
        Assert.Equal(EstadoEsq.Morto, denovo.Estado);
    }

    [Fact]
    public void ItemDoLivroNumaIlhaLongeFicaNoChaoQuandoElaNasce()
    {
        var w = MundoDeTeste.Servidor();
        var fichas = new List<FichaDeIlha>();
        Arquipelago.EmVolta(MundoDeTeste.Semente, Mundo.Berco, 4000f, fichas);
        var f = fichas.Where(x => x.Papel == PapelDaIlha.Selvagem).MinBy(x => Vector3.Distance(x.Centro, Mundo.Berco));
        // the prize lay on that island's ground when the book was saved
        var onde = f.Centro + new Vector3(f.Raio * 0.2f, 0f, 0f);
        onde.Y = new Island(f.Semente, f.Centro, f.Raio, f.Papel, MundoDeTeste.Semente).HeightAt(onde.X, onde.Z) + 0.06f;
        // A sea record with one treasure row on that island's ground puts exactly one item on the
        // world's ground before the island exists.
        new RegistroDoMar { NoChaoDoMundo = [[(double)TipoItem.Tesouro, (int)TipoTesouro.Ouro, 1, onde.X, onde.Y, onde.Z, 0, 0, 1e6]] }.Aplica(w);
        var premio = Assert.Single(w.NoChao);

        var p = MundoDeTeste.Marujo(w);
        p.Position = f.Centro;
        Reside(w, Residencia(w), p, () => w.Islands.Exists(il => il.Seed == f.Semente));
        // After the island loads and 60 more steps run, the item is still exactly where it was
        // saved.
        for (int t = 0; t < 60; t++) w.Step(Ninguem);
        Assert.Equal(onde, premio.Pos);
    }

    [Fact]
    public void ColhidoRebrotaNoTickMarcado()
    {
        var w = MundoDeTeste.Servidor(MundoDeTeste.NovoBerco());
        var il = w.Islands[0];
        int n = il.Plantios.Count;
        var planta = il.Plantios[0].Pos;
        Assert.True(il.ExtrairMatacao(0, w.Tick + Island.RebrotaTicks));
        w.Step(Ninguem);
        // One step removes the harvested plant; at RebrotaTicks the record clears and the plant is
        // back at the same spot.
        Assert.Equal(n - 1, il.Plantios.Count);

        w.ForceTick(Island.RebrotaTicks);
        w.Step(Ninguem);
        Assert.Empty(il.Colhidos);
        Assert.Contains(il.Plantios, pl => pl.Pos == planta);
    }

    [Fact]
    public void AcampamentoSitiadoVemEmOndasEFicaLimpo()
    {
        var fichas = new List<FichaDeIlha>();
        Mundo.Aplica(FormaDoMundo.DoSimConfig());
        Arquipelago.EmVolta(MundoDeTeste.Semente, Mundo.Berco, 3000f, fichas);
        // Picks the smallest island within 3000 m whose tempero includes Assediada.
        var f = fichas.Where(fi => (Temperos.Da(fi.Semente, fi.Papel, fi.Raio) & Tempero.Assediada) != 0)
                      .OrderBy(fi => fi.Raio).First();
        var il = new Island(f.Semente, f.Centro, f.Raio, f.Papel, MundoDeTeste.Semente);
        var w = MundoDeTeste.Servidor(il);
        Combate.Semear(w, il);
        var camp = il.Acampamentos[0];
        var p = MundoDeTeste.Marujo(w);
        // Standing invulnerable on the camp centre, the player starts a raid on that camp on the
        // first step.
        p.Position = camp.Centro + new Vector3(0f, 0.05f, 0f);
        p.InvulTime = 1e6f;

        w.Step(Ninguem);
        var assalto = Assert.Single(w.Assaltos);
        Assert.Equal(camp.Seed, assalto.CampSemente);
        int ondas = assalto.Onda;
        var vistos = new HashSet<Esqueleto>();
        // Each step kills the current wave and keeps the highest wave number; within a minute of
        // steps the raid must end after Ondas waves.
        for (int t = 0; t < 60 * 60 && w.Assaltos.Count > 0; t++)
        {
            ondas = Math.Max(ondas, assalto.Onda);
            foreach (var e in assalto.DaOnda) { vistos.Add(e); e.Estado = EstadoEsq.Morto; e.Vida = 0f; }
            w.Step(Ninguem);
        }
        Assert.Empty(w.Assaltos);
        Assert.Equal(Assalto.Ondas, ondas);
        Assert.True(vistos.Count >= Assalto.Ondas);
        // Clearing marks the camp in the book and leaves treasure within 1 m of its centre.
        Assert.True(w.Livro.AcampamentoLimpo(il.Seed, camp.Seed));
        Assert.Contains(w.NoChao, it => it.Tipo == TipoItem.Tesouro
            && Vector2.Distance(new(it.Pos.X, it.Pos.Z), new(camp.Centro.X, camp.Centro.Z)) < 1f);

        for (int t = 0; t < 60; t++) w.Step(Ninguem);
        Assert.Empty(w.Assaltos);   // a cleared camp stays cleared
    }
}
