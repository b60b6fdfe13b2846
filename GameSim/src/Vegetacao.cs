using GameSim;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>
/// Vegetação do terreno: decide o que nasce em cada célula da ilha e
/// devolve a lista de plantios.
///
/// Cada espécie nasce da posição, com densidade própria: floresta fecha o
/// chão de árvore e mata o resto, deserto põe pedra onde esperaria mato.
/// </summary>
public static class Vegetacao
{
    public const int Variacoes = 48;
    /// <summary>Declive máximo para plantar árvore.</summary>
    const float DecliveArvore = 1.2f;
    const float DeclivePlanta = 2.0f;
    /// <summary>Altura máxima para a árvore nascer: folhosa e conífera.</summary>
    const float LimiteMata = 26f, LimiteConifera = 33f;

    /// <summary>0 = pelado (deserto, campo, serra), 1 = mata.</summary>
    static float Mata(Perlin p, float wx, float wz)
    {
        // Manchas grandes de mata/pelado, fbm3 contínuo em todo o mapa.
        const float esc = 0.010f;
        float m = p.Fbm(wx * esc, wz * esc, 3, 0.5f, 2f);
        float a = Math.Clamp(0.5f + m * 1.15f, 0f, 1f);
        // Smoothstep applied twice sharpens the forest/bare edge while keeping 0.5 fixed. Example:
        // 0.25 becomes 0.156, then 0.066.
        a = a * a * (3f - 2f * a);
        return a * a * (3f - 2f * a);
    }

    static float Pelado(Perlin p, float wx, float wz)
    {
        // 0.028: mancha de ~40 m, não um retalho intercalado.
        const float esc = 0.028f;
        float v = p.Fbm(wx * esc, wz * esc, 2, 0.5f, 2f);
        // Gain is 1.2, the value of DecliveArvore.
        return Math.Clamp(0.5f + v * DecliveArvore, 0f, 1f);
    }

    public static List<Plantio> PovoarIlha(Island ilha)
    {
        var plantios = new List<Plantio>();
        // Cada bloco de terreno abriga UMA planta no máximo. Sem isso,
        // uma árvore caía em cima de uma moita e os dois coexistiam.
        var ocupada = new HashSet<int>();
        // Cells are keyed by column only (qe * Lado + qd), and the first pass to claim one wins:
        // trees, then ground plants, then undergrowth, then cave stones. A cave stone under an
        // already claimed surface cell is dropped.
        bool Toma(int qd, int qe) => ocupada.Add(qe * ilha.Lado + qd);

        // One stream drives every pass in order. Any added or removed draw shifts everything
        // placed after it, so output changes for the same seed.
        var r = new Rng(ilha.Seed ^ 0x5EED);
        var bioma = ilha.Bioma;
        var mataP = new Perlin(ilha.Seed ^ 0xF01E5F);
        var peladoP = new Perlin(ilha.Seed ^ 0xBAD5EED);
        var tufoP = new Perlin(ilha.Seed ^ 0xD0C5701);
        float arvPorCelula = Biomas.DensidadeArvore(bioma) * 3f;
        float plaPorCelula = Biomas.DensidadePlanta(bioma) * 2f;
        // Célula em metros, fixa para a ilha inteira; o compasso é a volta nela.
        float celulaM = MathF.Sqrt(100f / arvPorCelula);
        int ritmo = Math.Max(2, (int)(celulaM / 0.5f));
        var arvoreBases = new List<Vector3>();

        // ── COMPASSO: árvores ────────────────────────────────────────────
        for (int iz = 2; iz < ilha.Lado - 2; iz += ritmo)
        for (int ix = 2; ix < ilha.Lado - 2; ix += ritmo)
        {
            // Jitter inside the stride cell. Positions pushed past the 2-cell margin are dropped,
            // so Chao's ±2 neighbour probe stays inside the grid.
            int jx = ix + r.Int(0, ritmo), jz = iz + r.Int(0, ritmo);
            if (jx >= ilha.Lado - 2 || jz >= ilha.Lado - 2) continue;
            if (!Chao(ilha, jx, jz, out float hc, out Bloco matC, out float decC)) continue;
            if (NoPorto(ilha, jx, jz)) continue;
            Vector3 wc = ilha.CellWorld(jx, jz);
            float materia = Mata(mataP, wc.X, wc.Z);
            // Passing needs materia²: materia 0.5 lets 25% through.
            if (r.Float() > materia * materia) continue;
            if (Pelado(peladoP, wc.X, wc.Z) > 0.8f) continue;
            {  var tipo = Biomas.Arvore(bioma, ref r);
            // Conífera aguenta mais altura que folhosa.
            float limite = tipo == TipoArvore.Pinheiro ? LimiteConifera : LimiteMata;
            // Chão pela zona: ilhota pede areia fora d'água; deserto, areia;
            // gelo precisa nascer NA NEVE; o resto, grama.
            if (ilha.Papel == PapelDaIlha.Ilhota)
            {
                if (matC != Bloco.Areia) continue;
                if (hc < 0.9f) continue;
            }
            else if (bioma == Bioma.Deserto)    { if (matC != Bloco.Areia) continue; }
            else if (bioma == Bioma.Gelo)       { if (matC != Bloco.Neve) continue; }
            else                                { if (matC != Bloco.Grama) continue; }
            if (hc < 1.5f || hc > limite) continue;
            if (decC > DecliveArvore) continue;
            // Over the top 6 m below the limit, the skip chance rises linearly. Example: limite 26
            // and hc 23 give (23 - 20) / 6 = 0.5.
            if (hc > limite - 6f && r.Float() < (hc - (limite - 6f)) / 6f) continue;
            // Claimed only after every filter, so a rejected cell stays free for later passes.
            if (!Toma(jx, jz)) continue;

            // The grade comes from this seed, so it does not consume draws from the island stream.
            var wSem = ilha.CellWorld(jx, jz); int sem = (int)r.Next();
            byte grau = GrauDaMata(ilha, bioma, sem);
            plantios.Add(new Plantio(tipo, sem,
                new Vector3(wSem.X, hc, wSem.Z), grau));
            arvoreBases.Add(new Vector3(wSem.X, hc, wSem.Z));
            }
        }

        // ── RECIFE: ostra nos fundos rasos, garrafa (1 por mapa, sorteada) ─
        if (ilha.Papel == PapelDaIlha.Recife)
        {
            for (int iz = 2; iz < ilha.Lado - 2; iz += 3)
            for (int ix = 2; ix < ilha.Lado - 2; ix += 3)
            {
                int topO = ilha.TopBlock(ix, iz);
                if (topO == int.MinValue) continue;
                // Top face height of 0.5 m blocks. Example: top -3 gives -1.0 m. Oysters need -7
                // to -0.8 m.
                float hh = (topO + 1) * 0.5f;
                if (hh > -0.8f || hh < -7f) continue;
                var matO = ilha.GetBlock(ix, topO, iz);
                if (matO is not (Bloco.Grama or Bloco.AreiaMolhada or Bloco.Rocha)) continue;
                if (r.Float() > 0.34f) continue;
                var wO = ilha.CellWorld(ix, iz);
                plantios.Add(new Plantio(TipoPlanta.Ostra, (int)r.Next(),
                    new Vector3(wO.X, hh, wO.Z), Minerio.Nenhum, 0));
            }

            // A garrafa do recife segue caindo naturalmente (1 por mapa, raro).
            var rGarrafa = new Rng(ilha.Seed ^ 0x6A44A);
            if (rGarrafa.Float() < ChanceDeGarrafaNoRecife)
            {
                int gx = -1, gz = -1;
                // Only columns whose top is above 0.4 m qualify, and the highest one wins. The
                // strict comparison keeps the first found among ties, scanning z then x.
                float melhor = 0.4f;
                for (int iz = 2; iz < ilha.Lado - 2; iz += 2)
                for (int ix = 2; ix < ilha.Lado - 2; ix += 2)
                {
                    int topG = ilha.TopBlock(ix, iz);
                    if (topG == int.MinValue) continue;
                    float hh = (topG + 1) * 0.5f;
                    if (hh <= melhor) continue;
                    var matG = ilha.GetBlock(ix, topG, iz);
                    if (matG is not (Bloco.Grama or Bloco.AreiaMolhada or Bloco.Rocha)) continue;
                    melhor = hh; gx = ix; gz = iz;
                }
                if (gx >= 0)
                {
                    var wG = ilha.CellWorld(gx, gz);
                    plantios.Add(new Plantio(TipoPlanta.Garrafa, (int)r.Next(),
                        new Vector3(wG.X, melhor, wG.Z), Minerio.Nenhum, 0));
                }
            }

            // Reef islands stop here, with no ground plants, undergrowth or cave stones. Oysters
            // never claim cells, but they cannot land on a tree cell: oysters sit at or below -0.8
            // m and trees at 1.5 m or higher.
            return plantios;
        }

        // ── COMPASSO: plantas ────────────────────────────────────────────
        float pCelula = MathF.Sqrt(100f / plaPorCelula);
        int pRitmo = Math.Max(2, (int)(pCelula / 0.5f));
        for (int iz = 2; iz < ilha.Lado - 2; iz += pRitmo)
        for (int ix = 2; ix < ilha.Lado - 2; ix += pRitmo)
        {
            int jx = ix + r.Int(0, pRitmo), jz = iz + r.Int(0, pRitmo);
            if (jx >= ilha.Lado - 2 || jz >= ilha.Lado - 2) continue;
            if (!Chao(ilha, jx, jz, out float h, out Bloco mat, out float declive)) continue;
            if (declive > DecliveP(mat)) continue;
            if (NoPorto(ilha, jx, jz)) continue;
            var w = ilha.CellWorld(jx, jz);
            // Orla: mais grama em mata, mais pedra em pelado.
            if (Pelado(peladoP, w.X, w.Z) > 0.86f) continue;
            // Full forest leaves a 15% pass chance and bare ground 90%, so dense woods keep their
            // floor clear.
            float aperto = 0.15f + 0.75f * (1f - Mata(mataP, w.X, w.Z));
            if (r.Float() > aperto) continue;
            float rochoso = Pelado(tufoP, w.X, w.Z);
            var s = Escolher(ilha, bioma, jx, jz, h, mat, rochoso, ref r);
            if (s is null) continue;
            var tipo = s.Value;
            // Ore and grade are drawn before Toma, so a taken cell still consumes them.
            var minReal = tipo == TipoPlanta.Pedra
                ? Minerios.SortearSuperficie(ilha.MineriosDaZona, ref r)
                : Minerio.Nenhum;
            byte grauP = tipo == TipoPlanta.Linhal ? GrauDoLinhal(ilha, bioma, ref r) : (byte)0;
            if (!Toma(jx, jz)) continue;
            var wP = ilha.CellWorld(jx, jz);
            plantios.Add(new Plantio(tipo, (int)r.Next(),
                new Vector3(wP.X, h, wP.Z), minReal, grauP));
        }

        // Cogumelos, samambaias e arbustos ao pé das árvores.
        foreach (var basePos in arvoreBases)
        {
            int moitas = r.Int(0, 4);
            for (int m = 0; m < moitas; m++)
            {
                float ang = r.Float() * MathF.PI * 2;
                // Distance runs 1.2 m plus up to 3 m, taking 1.2 from the value of DecliveArvore.
                float dist = DecliveArvore + r.Float() * 3f;
                float bx = basePos.X + MathF.Sin(ang) * dist;
                float bz = basePos.Z + MathF.Cos(ang) * dist;
                var (bix, biz) = ilha.ToCell(bx, bz);
                if (!Chao(ilha, bix, biz, out float h, out Bloco mat, out float dec)) continue;
                if (dec > 2.0f) continue;
                if (Biomas.TrocaOChao(bioma)) continue;
                if (mat != Bloco.Grama) continue;
                if (NoPorto(ilha, bix, biz)) continue;
                // 42% mushroom, 38% fern, 12% bush, 8% stump.
                TipoPlanta tp = r.Float() switch
                {
                    < 0.42f => TipoPlanta.Cogumelo,
                    < 0.80f => TipoPlanta.Samambaia,
                    < 0.92f => TipoPlanta.Arbusto,
                    _       => TipoPlanta.Toco,
                };
                if (!Toma(bix, biz)) continue;
                var wT = ilha.CellWorld(bix, biz);
                plantios.Add(new Plantio(tp, (int)r.Next(),
                    new Vector3(wT.X, h, wT.Z), Minerio.Nenhum, 0));
            }
        }

        foreach (var p in ilha.ChaoCaverna)
        {
            if (r.Float() > 0.6f) continue;
            var (cix, ciz) = ilha.ToCell(p.X, p.Z);
            if (!Toma(cix, ciz)) continue;
            // Depth of the cave floor below the surface, which drives which ore is drawn.
            float fundo = ilha.SoloAt(p.X, p.Z) - p.Y;
            var minCav = Minerios.SortearCaverna(ilha.MineriosDaZona, fundo, ref r);
            plantios.Add(new Plantio(TipoPlanta.Pedra, (int)r.Next(), p, minCav));
        }

        return plantios;
    }

    /// <summary>A célula cai dentro do raio urbano do porto (com 3 m de
    /// folga)? Sem porto, nunca.</summary>
    static bool NoPorto(Island ilha, int cx, int cz)
    {
        var p = ilha.Porto;
        if (p == null) return false;
        var w = ilha.CellWorld(cx, cz);
        float ddx = w.X - p.Centro.X, ddz = w.Z - p.Centro.Z;
        // Radius plus 3 m of margin, compared squared to avoid a square root. Example: RaioUrbano
        // 20 is tested against 529.
        float raio2 = p.RaioUrbano + 3f;
        return ddx * ddx + ddz * ddz <= raio2 * raio2;
    }

    /// <summary>Grau da MATA: nível do mundo no centro da ilha, pesado pelo
    /// clima do bioma, com um sorteio pela semente da árvore.</summary>
    static byte GrauDaMata(Island ilha, Bioma bioma, int semente)
    {
        // Maps world level 1..100 to 0..1.
        float nivel = (Mundo.NivelEm(ilha.Center.X, ilha.Center.Z) - 1) / (float)Math.Max(1, 99);
        float clima = bioma switch
        {
            Bioma.Gelo    => 1.00f,  // mata rara mas farta: quando acha, é completa
            Bioma.Bosque  => 0.92f,
            Bioma.Serra   => 0.78f,  // a subida avisa: madeira melhor
            Bioma.Campo   => 0.58f,
            Bioma.Deserto => 1.0f,
            Bioma.Montanha => 0.72f,
            _             => 0.38f,  // Lago etc.
        };
        var r = new Rng(semente ^ 0x9E37);
        // Example: level 50 gives nivel 0.495. With Bosque 0.92 that is 1.82, plus roll minus 0.4,
        // so 1.42..2.32 rounds to 1 or 2. The result is clamped to 0..TetoDoBioma.
        return (byte)Math.Clamp(
            (int)MathF.Round(nivel * 4f * clima + r.Float() * 0.9f - 0.4f),
            0, TetoDoBioma(bioma));
    }

    /// <summary>Grau do linhal: nível do mundo no centro da ilha, pesado pelo
    /// clima do bioma, com um sorteio do gerador da ilha.</summary>
    static byte GrauDoLinhal(Island ilha, Bioma bioma, ref Rng r)
    {
        float nivel = (Mundo.NivelEm(ilha.Center.X, ilha.Center.Z) - 1) / (float)Math.Max(1, 99);
        float clima = bioma switch
        {
            Bioma.Deserto => 1.0f,
            Bioma.Campo   => 0.9f,
            Bioma.Bosque  => 0.72f,
            Bioma.Serra   => 0.54f,
            Bioma.Gelo    => 0.30f,
            Bioma.Montanha => 0.40f,
            _             => 0.42f,
        };
        return (byte)Math.Clamp(
            (int)MathF.Round(nivel * 4f * clima + r.Float() * 0.9f - 0.4f),
            0, TetoDoBioma(bioma));
    }

    /// <summary>
    /// Only desert reaches grade 4.
    /// </summary>
    static int TetoDoBioma(Bioma b) => b switch
    {
        Bioma.Deserto => 4,
        Bioma.Gelo or Bioma.Montanha => 3,
        _ => 3,
    };

    public static float ChanceDeGarrafaNoRecife => SimConfig.RecifeChanceDeGarrafa;

    /// <summary>Tolerância de declive por chão: rocha aceita encosta mais
    /// íngreme que o resto.</summary>
    static float DecliveP(Bloco mat) => mat == Bloco.Rocha ? 3.2f : DeclivePlanta;

    /// <summary>Escolhe o que nasce aqui, pelo chão e pela posição. Devolve
    /// null quando a célula fica vazia.</summary>
    static TipoPlanta? Escolher(Island ilha, Bioma bioma, int cx, int cz,
        float h, Bloco mat, float rochoso, ref Rng r)
    {
        // One roll is shared by every threshold below, so the branches split a single chance.
        // Biomas.Planta draws again.
        float sorte = r.Float();      // gira uma vez: é a sorte da posição
        // TROCA de chão (bioma pelado, zona árida): uma gaveta SÓ.
        if (Biomas.TrocaOChao(bioma))
        {
            if (mat == Bloco.AreiaMolhada) return sorte < 0.10f
                ? TipoPlanta.Pedra : null;
            if (mat == Bloco.Rocha) return sorte < 0.34f
                ? TipoPlanta.Pedra : null;      // pelado no miolho É pedra
            return Biomas.Planta(bioma, ref r);
        }
        // Stone chance grows past 0.66. Example: rochoso 1 gives (1 - 0.66) * 1.9 ≈ 0.65.
        if (rochoso > 0.66f && sorte < (rochoso - 0.66f) * 1.9f) return TipoPlanta.Pedra;

        // Perto da água e baixo: junco e moita.
        if (h < DecliveArvore && PertoDaBorda(ilha, cx, cz)
            && mat is Bloco.Grama or Bloco.AreiaMolhada or Bloco.Terra)
            return sorte < 0.55f ? TipoPlanta.Junco
                 : sorte < 0.80f ? TipoPlanta.Moita
                 : null;                       // 20% vazio: o campo respira
        // Grass and wet sand not caught by the waterside branch get 14% shrub, 4% stone, otherwise
        // nothing.
        if (mat is Bloco.Grama or Bloco.AreiaMolhada)
            return sorte < 0.14f ? TipoPlanta.Moita
                 : sorte < 0.18f ? TipoPlanta.Pedra
                 : null;                       // 82% vazio no miolho
        if (mat is Bloco.Areia or Bloco.Neve)
            return sorte < 0.30f ? TipoPlanta.Pedra
                 : sorte < 0.38f ? TipoPlanta.Moita
                 : null;                       // 62% vazio no deserto
        // CHÃO DE TERRA: só pedra, 28%.
        if (mat == Bloco.Terra)
            return sorte < 0.28f ? TipoPlanta.Pedra : null;

        // Reached only for ground other than grass, wet sand, sand, snow and dirt, such as rock.
        // The Linhal and per-biome tables below apply only there.
        bool pelada = h > 22f;

        // Linhal só abaixo da faixa alta, com chance pelo bioma.
        if (!pelada)
        {
            float chanceLinhal = bioma switch
            {
                Bioma.Campo  => 0.13f,
                Bioma.Bosque => 0.05f,
                Bioma.Serra  => 0.03f,
                _            => 0.02f,
            };
            if (sorte < chanceLinhal)
                return TipoPlanta.Linhal;
        }
        // In the high band (pelada), flowers lose share, and the gap goes to the next kind.
        return bioma switch
        {
            Bioma.Serra => sorte < 0.44f ? TipoPlanta.Moita
                     : sorte < 0.62f ? TipoPlanta.Pedra
                     : sorte < (pelada ? 0.68f : 0.80f)  ? TipoPlanta.Flor
                     : sorte < 0.90f ? TipoPlanta.Arbusto : null,
            Bioma.Campo => sorte < 0.38f ? TipoPlanta.Moita
                     : sorte < (pelada ? 0.52f : 0.72f) ? TipoPlanta.Flor
                     : sorte < 0.84f ? TipoPlanta.Arbusto
                     : sorte < 0.95f ? TipoPlanta.Pedra : null,
            _ => sorte < 0.40f ? TipoPlanta.Moita
               : sorte < (pelada ? 0.50f : 0.64f) ? TipoPlanta.Flor
               : sorte < 0.78f ? TipoPlanta.Arbusto
               : sorte < 0.86f ? TipoPlanta.Samambaia
               : sorte < 0.94f ? TipoPlanta.Pedra : null,
        };
    }

    /// <summary>Há água (ou fora da ilha) num raio de 3 células?</summary>
    static bool PertoDaBorda(Island ilha, int cx, int cz)
    {
        // A 7×7 square, not a circle. Any missing or submerged column counts.
        for (int dz = -3; dz <= 3; dz++)
        for (int dx = -3; dx <= 3; dx++)
        {
            int t = ilha.TopBlock(cx + dx, cz + dz);
            if (t == int.MinValue) return true;
            if ((t + 1) * 0.5f < 0.35f) return true;
        }
        return false;
    }

    /// <summary>Chão só. Rastreia o TOPO, então oca é respeitada;
    /// inclinação medida pelo topo dos vizinhos a 2 blocos.</summary>
    static bool Chao(Island ilha, int ix, int iz, out float h, out Bloco mat, out float declive)
    {
        // Declive 99 on failure exceeds every tolerance.
        h = 0; mat = 0; declive = 99;
        int top = ilha.TopBlock(ix, iz);
        if (top == int.MinValue) return false;
        h = (top + 1) * 0.5f;
        if (h < 0.35f) return false;          // superfície submersa não planta
        mat = ilha.GetBlock(ix, top, iz);
        if (mat == 0) return false;
        int diff = 0;
        foreach (var (ox, oz) in new[] { (2,0),(-2,0),(0,2),(0,-2) })
        {
            int t = ilha.TopBlock(ix + ox, iz + oz);
            // Missing neighbours are ignored rather than counted as a drop.
            if (t != int.MinValue) diff = Math.Max(diff, Math.Abs(t - top));
        }
        // Steepest rise to a neighbour 2 cells away, in metres. Trees allow 1.2 (2 blocks), plants
        // 2.0 (4), rock 3.2 (6).
        declive = diff * 0.5f / 1f;
        return true;
    }
}
