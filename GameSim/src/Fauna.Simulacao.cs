/*
 * Populates one island when the world is built. Semear first lets MiticaDaIlhaSelvagem place at
 * most one mythic on the highest reachable ground, then rolls herds around the island centre, then
 * SemeiaOEndemico adds the biome's endemic species. All three draw from one Rng seeded from the
 * island, so the same island yields the same creatures as long as the order of draws stays the
 * same. The list of placed spots is shared: the mythic's spot goes in before any herd so herds
 * keep their distance from it, and each herd adds its own centre once at least one member stands.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>
/// A semeadura de cada ilha: os bandos sorteados por bioma, os endêmicos e a mítica do covil.
/// </summary>
public static partial class Fauna
{
    /// <summary>Sorteia a espécie de um bando pelo bioma, pela altura do solo e pelo que a ilha já tem.</summary>
    private static TipoBicho Sortear(Bioma bioma, float altura, int[] jaTem, int nivelDaIlha, ref Rng r)
    {
        // Weight gate for species above the island's level. A species gets full weight once the
        // island reaches its band minimum, otherwise 1 / (1 + 6·falta²), with falta counted in
        // units of 20 levels. A bear (minimum 60) on a level-40 island gets 1/7 ≈ 0.14, and no
        // weight drops below 0.015.
        float Porta(TipoBicho t)
        {
            int min = FaixaDeNivel(t).Min;
            if (nivelDaIlha >= min) return 1f;
            float falta = (min - nivelDaIlha) / 20f;
            return MathF.Max(0.015f, 1f / (1f + falta * falta * 6f));
        }

        // Base weights per biome, in the order deer, wolf, boar, bear, tiger; unlisted biomes use
        // the last row.
        var (veado, lobo, porco, urso, tigre) = bioma switch
        {
            Bioma.Mata => (4f, 1f, 3f, 0.5f, 3.5f),
            Bioma.Bosque => (5f, 1.5f, 2.5f, 2f, 2f),
            Bioma.Serra => (1.5f, 4f, 1.5f, 4f, 0.5f),
            Bioma.Gelo => (0.6f, 4.5f, 0.2f, 5f, 0.2f),
            Bioma.Deserto => (1.2f, 1f, 3.5f, 0.4f, 4f),
            _ => (4f, 0.5f, 4f, 0.5f, 0.5f),
        };

        // Ground height shifts the weights. Below 12 alto is 0 and from 37 up it is 1; at 1 wolves
        // weigh 2.6× and bears 3×, while at 0 boars gain 1.8× and tigers 2.2×.
        float alto = Math.Clamp((altura - 12f) / 25f, 0f, 1f);
        lobo *= 1f + alto * 1.6f;
        urso *= 1f + alto * 2f;
        porco *= 1f + (1f - alto) * 0.8f;
        tigre *= 1f + (1f - alto) * 1.2f;

        // Each herd of a species already placed divides its weight again: one wolf herd halves the
        // wolf weight, and two cut it to a third.
        veado /= 1f + jaTem[0];
        lobo /= 1f + jaTem[1];
        porco /= 1f + jaTem[2];
        urso /= 1f + jaTem[3];
        tigre /= 1f + jaTem[4];

        veado *= Porta(TipoBicho.Veado);
        lobo *= Porta(TipoBicho.Lobo);
        porco *= Porta(TipoBicho.Porco);
        urso *= Porta(TipoBicho.Urso);
        tigre *= Porta(TipoBicho.Tigre);

        // Roulette pick over the summed weights. Tigre is the fallthrough, which also catches any
        // remainder left by float rounding.
        float soma = veado + lobo + porco + urso + tigre;
        float sorte = r.Float() * soma;
        if (sorte < veado) return TipoBicho.Veado;
        sorte -= veado;
        if (sorte < lobo) return TipoBicho.Lobo;
        sorte -= lobo;
        if (sorte < porco) return TipoBicho.Porco;
        sorte -= porco;
        if (sorte < urso) return TipoBicho.Urso;
        return TipoBicho.Tigre;
    }

    /// <summary>Povoa uma ilha: a mítica do covil, os bandos em volta do centro e os endêmicos.</summary>
    public static void Semear(SimWorld w, Island ilha)
    {
        var r = new Rng(ilha.Seed ^ 64010);
        float area = ilha.Radius * ilha.Radius / 22500f;          // 1,0 na ilha grande (150 × 150)
        // Herd count is 5, plus 5 per unit of area, plus 0..3. A radius-150 island gets 10..13
        // herds, and a radius-75 island (area 0.25) gets 6..9.
        int n = 5 + (int)(area * 5f) + (int)(r.Next() % 4u);
        // On a Ninho island one species is rolled once, from half the island's top height and an
        // empty counter, and most herds reuse it.
        var golpe = ilha.Tem(Tempero.Ninho);

        var tipoDoNinho = TipoBicho.Veado;
        if (golpe)
        {
            n = (int)(n * 1.5f);                                    // o ninho carrega mais bandos
            tipoDoNinho = Sortear(ilha.Bioma, ilha.MaxHeight * 0.5f, new int[OrdemDoSorteio.Length],
                Mundo.NivelEm(ilha.Center.X, ilha.Center.Z), ref r);
        }
        // A random starting bearing, so the even spread of herds does not always begin in the same
        // direction.
        float girou = r.Float() * MathF.Tau;
        var espera = new List<Vector2>(n);   // o que já foi posto na ilha, bando a bando
        // The mythic goes first so that its spot is already in the list the herds test against.
        MiticaDaIlhaSelvagem(w, ilha, espera, ref r);
        var tipoPedidoIdx = new int[OrdemDoSorteio.Length];
        for (int i = 0; i < n; i++)
        {
            TipoBicho tipo = TipoBicho.Veado;
            float gx = 0f, gz = 0f;
            // Up to 26 tries per herd; a herd that finds no spot is dropped.
            for (int t = 0; t < 26; t++)
            {
                // Herd i aims at slice i of n equal slices around the centre, jittered by
                // r.Sinal() times 0.4 of a slice, at 18%..84% of the radius.
                float ang = girou + (i + r.Sinal() * 0.4f) / n * MathF.Tau;
                float rr = ilha.Radius * (0.18f + r.Float() * 0.66f);
                float x = ilha.Center.X + MathF.Sin(ang) * rr;
                float z = ilha.Center.Z + MathF.Cos(ang) * rr;

                if (ilha.Porto is { } porto)
                {
                    float ox = porto.Centro.X - x, oz = porto.Centro.Z - z;
                    // Herds stay outside the port's urban radius plus 16 m.
                    float longeDaCidade = porto.RaioUrbano + 16f;
                    if (ox * ox + oz * oz < longeDaCidade * longeDaCidade) continue;
                }

                // The first 20 tries demand 38 m between herd centres; the last six accept 19 m.
                float sepMin = t < 20 ? SeparacaoDeBandos : 19f;
                bool cabe = true;
                foreach (var p in espera)
                {
                    float dx = p.X - x, dz = p.Y - z;
                    if (dx * dx + dz * dz < sepMin * sepMin) { cabe = false; break; }
                }
                if (!cabe) continue;

                float solo = ilha.SoloAt(x, z);
                // On a Ninho island 80% of tries take the nest species without a roll; the rest
                // roll normally against the per-species counters.
                if (golpe && r.Float() < 0.8f) tipo = tipoDoNinho;
                else tipo = Sortear(ilha.Bioma, solo, tipoPedidoIdx,
                    Mundo.NivelEm(ilha.Center.X, ilha.Center.Z), ref r);

                gx = x; gz = z;
                // Members per herd: wolves 2..3, deer 3..5, bears 1..2, tigers always 1, other
                // species 2..4.
                int n1 = tipo switch
                {
                    TipoBicho.Lobo => 2 + (int)(r.Next() % 2u),
                    TipoBicho.Veado => 3 + (int)(r.Next() % 3u),
                    TipoBicho.Urso => 1 + (int)(r.Next() % 2u),
                    TipoBicho.Tigre => 1,
                    _ => 2 + (int)(r.Next() % 3u),
                };
                // Herd id shared by all members; Machuca uses it to rally the herd when its leader
                // is hit.
                int bando = ilha.Seed * 397 + i;
                // A leader is rolled only for fighting species whose rolled herd has at least
                // three members, so tigers and bears never qualify.
                bool lider = n1 >= BandoMinimoDoLider && Da(tipo).Briga && r.Float() < ChanceDeLider;
                var feitos = new List<Bicho>(n1);
                bool algum = false;
                for (int k = 0; k < n1; k++)
                {
                    // Each member gets two placement tries, at 2.5..9.5 m from the herd centre;
                    // the inner radius is TempoSubmersa.
                    for (int T = 0; T < 2; T++)
                    {
                        float a = r.Float() * MathF.Tau;
                        float rj = TempoSubmersa + r.Float() * 7f;
                        float x1 = gx + MathF.Sin(a) * rj, z1 = gz + MathF.Cos(a) * rj;
                        float solo1 = ilha.SoloAt(x1, z1);
                        // float.MinValue marks no ground; a candidate must also pass the
                        // low-ground, standing-room and solid-clearance tests below.
                        if (solo1 <= float.MinValue) continue;
                        float y = Combate.ChaoPerto(w, new Vector3(x1, solo1 + 1f, z1), out bool fure, 6f);
                        if (y <= float.MinValue) continue;
                        // Unless ChaoPerto sets fure, ground at or below 0.35 is refused.
                        if (!fure && y <= 0.35f) continue;
                        var pe = new Vector3(x1, y, z1);
                        if (!Combate.CabeDePe(w, pe, 0, 1.7f)) continue;
                        if (!Combate.LivreDeSolidos(w, pe, 0.45f, 1.2f, 0.35f)) continue;
                        var b = new Bicho
                        {
                            Tipo = tipo, Pos = pe, Home = pe, Yaw = r.Float() * MathF.Tau,
                            Seed = (int)r.Next(), Bando = bando,
                        };
                        // Every member is leveled for the island's level, each with its own random
                        // extra level.
                        Ficheia(b, ref r, Mundo.NivelEm(ilha.Center.X, ilha.Center.Z));
                        feitos.Add(b);
                        w.Bichos.Add(b);
                        algum = true;
                        break;
                    }
                }
                // The first placed member is promoted. It gets the leader size through
                // PorteDe(Bicho) and five extra levels with full life.
                if (lider && feitos.Count >= BandoMinimoDoLider)
                {
                    var chefe = feitos[0];
                    chefe.Lider = true;
                    Renivela(chefe, chefe.Nivel + NivelDoLider);
                }
                if (!algum) continue;                         // o espaço não dá: tenta outro lugar
                espera.Add(new Vector2(gx, gz));
                // The counter grows only for herds that stood, so failed tries do not lower that
                // species' weight.
                tipoPedidoIdx[IndiceNoSorteio(tipo)]++;
                break;                                        // o bando achou seu lugar: o próximo
            }
        }
        SemeiaOEndemico(w, ilha, ref r);
    }

    /// <summary>O endêmico do bioma — em todo bioma em que há endêmico.</summary>
    private static void SemeiaOEndemico(SimWorld w, Island ilha, ref Rng r)
    {
        // Only ice, desert and mountain islands have an endemic; on any other island the method
        // returns before any draw.
        TipoBicho? tipo = ilha.Bioma switch
        {
            Bioma.Gelo => TipoBicho.Morsa,
            Bioma.Deserto => TipoBicho.Escaravelho,
            Bioma.Montanha => TipoBicho.Rochoso,
            _ => null,
        };
        if (!tipo.HasValue) return;
        int nivelDaIlha = Mundo.NivelEm(ilha.Center.X, ilha.Center.Z);
        float area = ilha.Radius * ilha.Radius / 22500f;
        // The count is 4 plus 2.5 per unit of area, truncated, plus 0..2, so a radius-150 island
        // gets 6..8.
        int n = (int)(4f + area * 2.5f) + (int)(r.Next() % 3u);
        for (int i = 0; i < n; i++)
        {
            // Up to 30 tries each, at 15%..90% of the radius, on ground above 0.85 and at least 20
            // m beyond the port's urban radius. A creature that finds no spot is skipped.
            for (int t = 0; t < 30; t++)
            {
                float a = r.Float() * MathF.Tau;
                float dist = ilha.Radius * (0.15f + r.Float() * 0.75f);
                float x = ilha.Center.X + MathF.Sin(a) * dist;
                float z = ilha.Center.Z + MathF.Cos(a) * dist;
                float solo = ilha.SoloAt(x, z);
                if (solo <= 0.85f) continue;
                if (ilha.Porto is { } porto)
                {
                    float rx = porto.Centro.X - x, rz = porto.Centro.Z - z;
                    float lib = porto.RaioUrbano + 20f;
                    if (rx * rx + rz * rz < lib * lib) continue;
                }
                float y = Combate.ChaoPerto(w, new Vector3(x, solo + 1f, z), out bool fure, 6f);
                if (y <= float.MinValue) continue;
                if (!fure && y <= 0.35f) continue;
                var pe = new Vector3(x, y, z);
                if (!Combate.CabeDePe(w, pe, 0, 1.7f)) continue;
                if (!Combate.LivreDeSolidos(w, pe, 0.5f, 1.3f, 0.35f)) continue;
                // Endemics keep Bando 0, so a herd rally never reaches them, and a Rochoso starts
                // asleep.
                var b = new Bicho
                {
                    Tipo = tipo.Value, Pos = pe, Home = pe, Yaw = r.Float() * MathF.Tau,
                    Seed = (int)r.Next(), Adormecido = tipo == TipoBicho.Rochoso,
                };
                Ficheia(b, ref r, nivelDaIlha);
                w.Bichos.Add(b);
                break;
            }
        }
    }

    /// <summary>
    /// A species can appear once the island level reaches its band minimum: 80 for Dragao and
    /// Corujorso (grade 4), 40 for Beholder (grade 2).
    /// </summary>
    public static bool IlhaAlcanca(TipoBicho t, int nivelDaIlha) => nivelDaIlha >= FaixaDeNivel(t).Min;

    /// <summary>A mítica da ilha selvagem — em toda ilha de gelo ou selvagem sobe uma criatura
    /// mítica, no ponto mais alto que couber.</summary>
    private static void MiticaDaIlhaSelvagem(SimWorld w, Island ilha, List<Vector2> bandos, ref Rng r)
    {
        if (ilha.Bioma != Bioma.Gelo && ilha.Papel != PapelDaIlha.Selvagem) return;
        int nivel = Mundo.NivelEm(ilha.Center.X, ilha.Center.Z);
        var cabe = new List<TipoBicho>();
        // On a level-50 island only Beholder passes; with no candidate the island gets no mythic
        // and no draw is made.
        foreach (var t in MiticasDeCovil) if (IlhaAlcanca(t, nivel)) cabe.Add(t);
        if (cabe.Count == 0) return;
        TipoBicho tipo = cabe[(int)(r.Next() % (uint)cabe.Count)];
        var mais = new Vector3();
        float solo = float.MinValue;

        // Tries 200 random spots at 15%..70% of the radius and keeps the highest ground that
        // passes every test, so this searches for the top rather than taking the first fit.
        for (int o = 0; o < 200; o++)
        {
            float a = r.Float() * MathF.Tau;
            float d = ilha.Radius * (0.15f + r.Float() * 0.55f);
            float x = ilha.Center.X + MathF.Sin(a) * d, z = ilha.Center.Z + MathF.Cos(a) * d;

            if (ilha.Porto is { } porto)
            {
                float ex = porto.Centro.X - x, ez = porto.Centro.Z - z;
                // The lair stays 90 m beyond the port's urban radius.
                float frio = porto.RaioUrbano + CovilLongeDoPorto;
                if (ex * ex + ez * ez < frio * frio) continue;
            }

            // The first 150 tries require the herd separation, capped at half the island radius,
            // and a clearance sized to the species body up to a 0.8 m radius and 2 m height. The
            // last 50 halve the separation and use a small fixed body.
            bool primeiros = o < 150;
            float separa = MathF.Min(SeparacaoDeBandos, ilha.Radius * 0.5f);
            float sep = primeiros ? separa : separa * 0.5f;
            bool longe = false;
            foreach (var p in bandos)
            {
                float dx = p.X - x, dz = p.Y - z;
                // Here longe is set when the spot is too close to a placed spot, and the spot is
                // rejected.
                if (dx * dx + dz * dz < sep * sep) { longe = true; break; }
            }
            if (longe) continue;

            float sl = ilha.SoloAt(x, z);
            // Only strictly higher ground replaces the best spot so far; on a tie the earlier spot
            // stays.
            if (sl <= float.MinValue || sl <= solo) continue;
            float y = Combate.ChaoPerto(w, new Vector3(x, sl + 1f, z), out bool fure, 6f);
            if (y <= float.MinValue) continue;
            if (!fure && y <= 0.35f) continue;
            var pe = new Vector3(x, y, z);
            if (!Combate.CabeDePe(w, pe, 0, 1.7f)) continue;
            // Flyers skip the solid-clearance test.
            if (!Voa(tipo) && !Combate.LivreDeSolidos(w, pe,
                primeiros ? MathF.Min(Da(tipo).Raio, 0.8f) : 0.45f,
                primeiros ? MathF.Min(Da(tipo).Altura, 2f) : 1.2f, 0.35f)) continue;

            solo = sl;
            mais = pe;
        }
        if (solo <= float.MinValue) return;                 // sem lugar firme: a ilha fica sem mítica
        var b = new Bicho
        {
            Tipo = tipo, Pos = mais, Home = mais, Yaw = r.Float() * MathF.Tau,
            Seed = (int)r.Next(),
        };
        Ficheia(b, ref r, Mundo.NivelEm(ilha.Center.X, ilha.Center.Z));
        w.Bichos.Add(b);
        // Recording the spot makes the herds placed after it keep their distance.
        bandos.Add(new Vector2(mais.X, mais.Z));
    }
}
