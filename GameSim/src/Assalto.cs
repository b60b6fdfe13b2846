using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace GameSim;

/// <summary>Os acampamentos que ainda não foram limpos viram assaltos quando um
/// jogador chega perto: os esqueletos vêm em ondas, e quando a última cai o
/// acampamento fica limpo e solta um prêmio.</summary>
public static class Assalto
{
    /// <summary>Até onde um jogador tem que chegar de um acampamento para o assalto começar.</summary>
    public const float RaioDeEntrada = 20f;

    /// <summary>A partir de onde NINGUÉM mais tem que estar para o assalto
    /// sumir: mais do que o <see cref="RaioDeEntrada"/>, pra um vai-vem de
    /// perto-e-longe não ficar começando e desistindo o tempo todo.</summary>
    public const float RaioDeDesistir = 46f;

    /// <summary>Quantas ondas são.</summary>
    public const int Ondas = 3;

    /// <summary>Um respiro entre uma onda e a outra.</summary>
    public const float RespiroEntreOndas = 3.5f;

    /// <summary>Chave que junta a semente da ilha e a do acampamento.</summary>
    public static long Chave(int ilhaSemente, int campSemente)
        => ((long)ilhaSemente << 32) ^ (uint)campSemente;

    /// <summary>Roda os assaltos uma vez por tique: vê onde tem um jogador chegando
    /// perto de um acampamento ainda não limpo e começa o assalto, solta as ondas
    /// uma depois da outra e fecha o assalto quando a última onda cai — ou desiste
    /// quando todo mundo foge do raio.</summary>
    public static void Tick(SimWorld w)
    {
        if (w.Prevendo) return;             // previsao: o mundo da reserva nao briga

        // 1) gatilho: começa um assalto pra cada acampamento não limpo perto
        //    de um jogador (e que ainda não está em curso).
        foreach (var (_, s) in w.Players)
        {
            if (s.Morto) continue;
            // Every living player is checked against every camp on every island, each tick.
            foreach (var il in w.Islands)
                foreach (var a in il.Acampamentos)
                {
                    if (w.Livro.AcampamentoLimpo(il.Seed, a.Seed)) continue;
                    // Comeca adds to w.Assaltos right away, so a second nearby player in the same
                    // tick does not start a duplicate.
                    if (JaEmCurso(w, il.Seed, a.Seed)) continue;
                    float ddx = a.Centro.X - s.Position.X, ddz = a.Centro.Z - s.Position.Z;
                    // Distances are squared and horizontal only; height is ignored.
                    if (ddx * ddx + ddz * ddz > RaioDeEntrada * RaioDeEntrada) continue;
                    Comeca(w, il, a);
                }
        }

        // 2) anda cada assalto que está rolando
        for (int i = w.Assaltos.Count - 1; i >= 0; i--)
        {
            // The loop runs backwards so RemoveAt does not skip the next raid.
            var em = w.Assaltos[i];
            // desistiu: ninguém perto o bastante
            if (!AlguemPerto(w, em.Centro, RaioDeDesistir))
            {
                // A raid given up is not marked clean, so the camp can trigger again. Skeletons
                // already raised stay in w.Esqueletos.
                w.Assaltos.RemoveAt(i);
                continue;
            }

            // esvazia os que já morreram (ou sumiram) desta onda
            em.DaOnda.RemoveAll(e => e.Estado == EstadoEsq.Morto || !w.Esqueletos.Contains(e));

            // onda acabou: ou levanta a outra, ou fecha se já terminou todas
            if (em.DaOnda.Count == 0)
            {
                if (em.Respiro > 0f)
                {
                    // Each tick takes 1/60 off, so RespiroEntreOndas 3.5 lasts 210 ticks.
                    em.Respiro -= 1f / 60f;     // respiro entre as ondas
                    continue;
                }
                // Onda counts waves already released. The raid closes only after the last one has
                // emptied.
                if (em.Onda >= Ondas)
                {
                    Fecha(w, em);
                    w.Assaltos.RemoveAt(i);
                }
                else
                {
                    // When Comeca found no skeletons, Onda goes from 0 to 1 here on the first
                    // pass, with no pause.
                    em.Onda++;
                    SoltaAOnda(w, em);
                    // The pause is set after release, so it counts down only once this wave is
                    // empty.
                    em.Respiro = RespiroEntreOndas;
                }
            }
        }
    }

    /// <summary>O assalto do acampamento <paramref name="campSemente"/> de uma ilha já
    /// está rolando (não dá pra começar de novo enquanto está assim).</summary>
    public static bool JaEmCurso(SimWorld w, int ilhaSemente, int campSemente)
    {
        foreach (var em in w.Assaltos)
            if (em.IlhaSemente == ilhaSemente && em.CampSemente == campSemente) return true;
        return false;
    }

    /// <summary>O assalto em curso perto do ponto (dentro de <see cref="RaioDeDesistir"/>),
    /// ou null se não há nenhum perto.</summary>
    public static Assalto.EmCurso Perto(SimWorld w, System.Numerics.Vector3 onde)
    {
        foreach (var em in w.Assaltos)
        {
            float ddx = em.Centro.X - onde.X, ddz = em.Centro.Z - onde.Z;
            // The first raid in list order within range is returned.
            if (ddx * ddx + ddz * ddz <= RaioDeDesistir * RaioDeDesistir) return em;
        }
        return null;
    }

    /// <summary>Algum jogador vivo está dentro de <paramref name="raio"/> do ponto.</summary>
    static bool AlguemPerto(SimWorld w, System.Numerics.Vector3 onde, float raio)
    {
        foreach (var (_, s) in w.Players)
        {
            if (s.Morto) continue;
            float ddx = onde.X - s.Position.X, ddz = onde.Z - s.Position.Z;
            if (ddx * ddx + ddz * ddz <= raio * raio) return true;
        }
        return false;
    }

    /// <summary>Começa o assalto: junta os esqueletos vivos cuja casa fica pertinho
    /// daquele acampamento; se já tem algum, eles contam como a primeira onda.</summary>
    static void Comeca(SimWorld w, Island il, Acampamento ac)
    {
        var em = new Assalto.EmCurso
        {
            IlhaSemente = il.Seed,
            CampSemente = ac.Seed,
            Centro = ac.Centro,
            Onda = 0,
            Respiro = 0f,
        };
        foreach (var e in w.Esqueletos)
        {
            if (e.Estado == EstadoEsq.Morto) continue;
            float ex = e.Home.X - ac.Centro.X, ez = e.Home.Z - ac.Centro.Z;
            // Only skeletons whose home is within 12 units of the centre join.
            if (ex * ex + ez * ez > 12f * 12f) continue;
            em.DaOnda.Add(e);
            if (e.Estado == EstadoEsq.Patrulha) e.Estado = EstadoEsq.Persegue;   // já vem atrás do jogador
        }
        // Skeletons found nearby count as wave 1, so only two more are released.
        if (em.DaOnda.Count > 0) em.Onda = 1;
        w.Assaltos.Add(em);
        w.Toca(IdSom.EsqueletoLevanta, ac.Centro);
    }

    /// <summary>Solta uma onda: <c>2 + Onda</c> esqueletos (escalados pela
    /// <see cref="Marujada"/>, no máximo 10) em volta do centro do acampamento,
    /// num nível que sobe da faixa da ilha com a onda.</summary>
    static void SoltaAOnda(SimWorld w, Assalto.EmCurso a)
    {
        Island il = IlhaDe(w, a.IlhaSemente);
        if (il == null) return;
        // Mixing in w.Tick makes the same wave of the same camp differ between attempts.
        var r = new Rng(a.CampSemente ^ (a.Onda * 20965) ^ w.Tick);
        // Before scaling, the waves have 3, 4 and 5 skeletons.
        int n = 2 + a.Onda;
        n = (int)MathF.Round(n * Marujada.Escala(w, a.Centro));
        // The cap of 10 applies after scaling.
        if (n > 10) n = 10;
        var (lo, hi) = Faccoes.Faixa(il.Seed, il.Cadeia, il.NivelExtra);
        // o nível sobe dentro da faixa da ilha a cada onda
        int nivelOnda = lo + (hi - lo) * (a.Onda - 1) / Ondas;

        // Example with lo 10 and hi 22: waves 1, 2 and 3 start at levels 10, 14 and 18 (integer
        // division).
        for (int caida = 0; caida < n; caida++)
        {
            // Each skeleton gets up to 12 tries. One that finds no ground or room is skipped, so a
            // wave can be smaller than n, or empty.
            for (int tenta = 0; tenta < 12; tenta++)
            {
                float ang = r.Float() * MathF.PI * 2f;
                // Spawns land on a ring 13 to 19 units from the centre.
                float raio = 13f + r.Float() * 6f;          // não cai em cima da gente
                float cx = a.Centro.X + MathF.Sin(ang) * raio, cz = a.Centro.Z + MathF.Cos(ang) * raio;
                float y = Combate.ChaoPerto(w, new Vector3(cx, a.Centro.Y + 3f, cz), out _, 10f);
                // float.MinValue from ChaoPerto means no ground was found.
                if (y <= float.MinValue) continue;
                var pos = new Vector3(cx, y, cz);
                if (!Combate.CabeUmCorpo(w, pos, 1.7f)) continue;

                var e = new Esqueleto
                {
                    Pos = pos, Home = pos, Yaw = ang + MathF.PI, Seed = (int)r.Next(),
                    Estado = EstadoEsq.Persegue, Faccao = il.Faccao,
                    Classe = (ClasseEsq)(byte)(r.Next() % 4),
                };
                // Each skeleton adds 0..3 levels, clamped to 1..hi.
                int nv = Math.Clamp(nivelOnda + (int)(r.Next() % 4), 1, hi);
                Combate.FicheiaPub(e, nv, ref r);
                e.Arma = Classes.ArmaDe(e.Classe, e.Nivel, e.Seed);
                w.Esqueletos.Add(e);
                a.DaOnda.Add(e);
                break;
            }
        }
        w.Toca(IdSom.EsqueletoLevanta, a.Centro);
    }

    /// <summary>Fecha o assalto: o acampamento fica limpo no Livro e o prêmio
    /// cai no chão perto do centro.</summary>
    static void Fecha(SimWorld w, Assalto.EmCurso a)
    {
        // The camp is marked clean before the prize is placed.
        w.Livro.LimpaOAcampamento(a.IlhaSemente, a.CampSemente);

        Island il = IlhaDe(w, a.IlhaSemente);
        // Level 1 is used when the island is no longer in w.Islands.
        int yi = il == null ? 1 : Mundo.NivelEm(il.Center.X, il.Center.Z);
        // The Rng is seeded only by the camp seed, so the prize draw does not vary with time.
        var r = new Rng(a.CampSemente ^ 35351);

        TipoTesouro prize = Viagens.TesouroDe(yi, r.Next());
        // The prize goes on the ground found near the centre, or at Centro.Y when none is found.
        var pos = new Vector3(a.Centro.X, Combate.ChaoPerto(w, new Vector3(a.Centro.X, a.Centro.Y + 3f, a.Centro.Z), out _, 12f) is var ch && ch > float.MinValue ? ch : a.Centro.Y, a.Centro.Z);
        pos += new Vector3(0f, 0.35f, 0f);
        ItemNoChao queda = Queda.Larga(w, pos, TipoItem.Tesouro, (byte)prize, 1, ref r);
        queda.Carencia = 12;
        queda.MapaDoTesouroSub = -1;
        w.Toca(IdSom.Respawn, pos);
    }

    /// <summary>Ilha pela semente (o assalto guarda a semente, não a referência).</summary>
    static Island IlhaDe(SimWorld w, int semente)
    {
        foreach (var il in w.Islands)
            if (il.Seed == semente) return il;
        return null;
    }

    /// <summary>O tanto de acampamentos limpos e o total da ilha (placar).</summary>
    public static (int limpos, int total) Placar(SimWorld w, Island il)
    {
        int limpos = 0;
        for (int i = 0; i < il.Acampamentos.Count; i++)
        {
            var a = il.Acampamentos[i];
            if (w.Livro.AcampamentoLimpo(il.Seed, a.Seed)) limpos++;
        }
        return (limpos, il.Acampamentos.Count);
    }

    /// <summary>Um assalto em curso: onde está, em que onda vai, e os esqueletos
    /// da onda atual (a próxima onda só é solta quando esta cai).</summary>
    public sealed class EmCurso
    {
        public int IlhaSemente;
        public int CampSemente;
        public System.Numerics.Vector3 Centro;
        public int Onda;                 // quantas ondas já SAÍRAM (1..Assalto.Ondas)
        public float Respiro;            // pausa entre uma onda e a outra
        public int VivosNaTela = 0;

        /// <summary>Esqueletos da ONDA atual que ainda estão vivos (mesma ordem em que foram
        /// levantados).</summary>
        public readonly List<Esqueleto> DaOnda = new();

        public int Vivos => DaOnda.Count > 0 ? DaOnda.Count : VivosNaTela;
    }
}
