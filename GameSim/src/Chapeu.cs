using System;

namespace GameSim;

/// <summary>
/// Chapéu do caçador de chefes, feito de voxels (<see cref="V"/>, na escala
/// do jogo onde 1 bloco = <see cref="B"/> m): bandana, palha, gorro, aba
/// larga, palha de lenda, vaqueiro, capitão, cartola, elmo, coifa e tricórnio.
/// </summary>
public sealed class Chapeu
{
    public readonly TipoChapeu Tipo;
    public readonly int Seed;

    /// <summary>
    /// Voxels do chapéu na escala do jogo (B m o bloco), centrado na origem
    /// em X/Z.
    /// </summary>
    public readonly Voxels V;

    private Chapeu(TipoChapeu t, int seed, Voxels v)
    {
        Tipo = t; Seed = seed; V = v;
    }

    /// <summary>
    /// Tamanho de um bloco do chapéu, em metros.
    /// </summary>
    public const float B = 0.125f;
    /// <summary>
    /// Five entries. Every `Panos[r.Next() % 5]` pick relies on that count, so adding a color means
    /// changing each divisor too.
    /// </summary>
    static readonly byte[] Panos = { 12, 15, 16, 18, 17 };

    /// <summary>
    /// The vertical range starts one block below zero so pieces placed at y=-1 fit. Caixa(6,6,6)
    /// passes -6,-1,-6 and widths 13, 8, 13.
    /// </summary>
    static Voxels Caixa(int mx, int alt, int mz) => new(-mx, -1, -mz, mx * 2 + 1, alt + 2, mz * 2 + 1);

    public static Chapeu Gerar(TipoChapeu t, int seed)
    {
        // Any value not listed, including an undefined enum number, builds a tricorne.
        switch (t)
        {
            case TipoChapeu.Bandana: return Bandana(seed);
            case TipoChapeu.Palha: return Palha(seed);
            case TipoChapeu.Gorro: return Gorro(seed);
            case TipoChapeu.AbaLarga: return AbaLarga(seed);
            case TipoChapeu.PalhaLenda: return PalhaLenda(seed);
            case TipoChapeu.Vaqueiro: return Vaqueiro(seed);
            case TipoChapeu.Capitao: return Capitao(seed);
            case TipoChapeu.Cartola: return Cartola(seed);
            case TipoChapeu.Elmo: return Elmo(seed);
            case TipoChapeu.Coifa: return Coifa(seed);
            default: return Tricornio(seed);
        }
    }

    // Tricornio: copa arredondada, aba em anel em volta e tres pontas
    // levantadas (frente e as duas de tras), com a ponta de bronze; um fio
    // de pano descendo pelo lado.
    static Chapeu Tricornio(int seed)
    {
        // Each style adds its own constant to seed*31, so the same seed gives unrelated color
        // draws across styles.
        var r = new Rng(seed * 31 + 4001);
        var v = Caixa(6, 6, 6);
        var c = new Chapeu(TipoChapeu.Tricornio, seed, v);
        byte preto = 4, bronze = 17;
        // Only this one draw is taken, so the seed changes nothing but the tint of the cloth
        // strand.
        byte pano = Panos[r.Next() % 5];

        // Copa da cabeca, mais alta no centro
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 10) continue;
                // The crown is four blocks tall (y 0..3) inside d2 4 and three blocks tall out to
                // d2 10. The brim loop then sets y=0 again in the same color where d2 is 8..10.
                for (int y = 0; y <= (d2 <= 4 ? 3 : 2); y++) v.Set(x, y, z, preto);
            }
        // Aba em anel (y=0) e as tres pontas levantadas (y=1/2).
        for (int x = -5; x <= 5; x++)
            for (int z = -5; z <= 5; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 30 || d2 < 8) continue;
                v.Set(x, 0, z, preto);
                // Pontas: so na parte de fora da aba, nos tres angulos
                float a = MathF.Atan2(x, z);
                // Atan2(x, z) is zero toward +z, the front where Elmo puts its nasal, and ±2.5 rad
                // are the two rear corners. Only the outer ring, d2 17..30, is raised, with bronze
                // at y=2 past d2 24.
                if ((MathF.Abs(a) < 0.6f || MathF.Abs(a - 2.5f) < 0.55f || MathF.Abs(a + 2.5f) < 0.55f) && d2 > 16)
                {
                    v.Set(x, 1, z, preto);
                    v.Set(x, 2, z, d2 > 24 ? bronze : preto);
                }
            }
        // Fio de pano em x=-4, subindo e recuando em z.
        for (int i = 0; i < 5; i++) v.Set(-4, 2 + i, -1 - i / 2, pano);
        return c;
    }

    // Bandana: pano rente na cabeca, copa baixa e o no amarrado atras.
    static Chapeu Bandana(int seed)
    {
        var r = new Rng(seed * 31 + 4111);
        var v = Caixa(4, 4, 5);
        var c = new Chapeu(TipoChapeu.Bandana, seed, v);
        byte pano = Panos[r.Next() % 5];
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d2 = x * x + z * z;
                if (d2 <= 10)
                {
                    v.Set(x, 0, z, pano);           // aba
                    if (d2 <= 6) v.Set(x, 1, z, pano); // copa baixa
                }
            }
        // nó amarrado atrás
        v.Set(0, 0, -4, pano);
        // These sit one block under the brim, so they need Caixa's -1 floor, and z=-5 needs its mz
        // of 5.
        v.Set(1, -1, -4, pano); v.Set(1, -1, -5, pano); v.Set(-1, -1, -5, pano);
        return c;
    }

    // Palha de camponês: aba em disco (d2<=38) + copa de dois niveis no
    // centro, com a faixa de pano na base da copa.
    static Chapeu Palha(int seed)
    {
        var r = new Rng(seed * 31 + 4217);
        var v = Caixa(6, 4, 6);
        var c = new Chapeu(TipoChapeu.Palha, seed, v);
        byte palha = 7, fita = Panos[r.Next() % 5];
        for (int x = -6; x <= 6; x++)
            for (int z = -6; z <= 6; z++)
            {
                int d2 = x * x + z * z;
                // The brim covers d2 10..38 at y=0, while the crown tiers start at y=1, so y=0
                // stays empty under the crown.
                if (d2 > 38) continue;
                if (d2 > 9) v.Set(x, 0, z, palha); // ABA
                else
                {
                    v.Set(x, 1, z, palha);
                    if (d2 <= 4) v.Set(x, 2, z, palha);
                }
            }
        // faixa de pano na base da copa (y=1)
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d2 = x * x + z * z;
                // This runs after the crown so the band overwrites the straw at y=1 on the crown's
                // outer ring; swapping the loops would hide it.
                if (d2 > 4 && d2 <= 9) v.Set(x, 1, z, fita);
            }
        return c;
    }

    // Gorro de la: barra de la embaixo, corpo colorido e o pompom no topo.
    static Chapeu Gorro(int seed)
    {
        var r = new Rng(seed * 31 + 4327);
        var v = Caixa(4, 5, 4);
        var c = new Chapeu(TipoChapeu.Gorro, seed, v);
        byte la = 11, colorido = Panos[r.Next() % 5];
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 10) continue;
                v.Set(x, 0, z, la);                       // barra de la
                for (int y = 1; y <= (d2 <= 4 ? 3 : 2); y++) v.Set(x, y, z, colorido);
            }
        // The pompom at y=4 sits one above the tallest body column, which is why the box height is
        // 5.
        v.Set(0, 4, 0, la); // pompom
        return c;
    }

    // Coifa: cota de malha sobre a cabeca, sem aba, descendo nos lados e
    // atras.
    static Chapeu Coifa(int seed)
    {
        // There is no Rng here: the seed is only stored and the colors never vary. The same holds
        // for Elmo, Cartola, PalhaLenda, Vaqueiro and Capitao.
        var v = Caixa(4, 4, 4);
        var c = new Chapeu(TipoChapeu.Coifa, seed, v);
        byte cota = 11;
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 10) continue;
                // topo liso, mais grosso no centro
                for (int y = 0; y <= (d2 <= 4 ? 2 : 1); y++) v.Set(x, y, z, cota);
            }
        // barra atras e as laterais descendo
        for (int x = -3; x <= 3; x++) if (x * x <= 9) v.Set(x, -1, -3, cota);
        // The sides run only from z=-3 to 0, so the front half stays open.
        for (int z = -3; z <= 0; z++) { v.Set(-3, -1, z, cota); v.Set(3, -1, z, cota); }
        return c;
    }

    // Elmo: calota de ferro em duas camadas, anel descendo em volta, nasal
    // na frente e protecao da nuca atras.
    static Chapeu Elmo(int seed)
    {
        var v = Caixa(4, 3, 4);
        var c = new Chapeu(TipoChapeu.Elmo, seed, v);
        byte ferro = 10;
        // Calota em duas camadas (y=0-1)
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 10) continue;
                v.Set(x, 0, z, ferro);
                if (d2 <= 6) v.Set(x, 1, z, ferro);
            }
        // Anel descendo em y=-1 em todo o contorno
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d2 = x * x + z * z;
                // d2 is an integer, so this rim is d2 7..10, the outer edge of the cap.
                if (d2 <= 10 && d2 > 6) v.Set(x, -1, z, ferro); // anel: 7..10
            }
        // z=4 lies one step in front of the d2 10 cap, and Caixa's mz of 4 is what keeps it inside
        // the box.
        v.Set(0, -1, 4, ferro); // nasal (reto para a frente)
        // protecao da nuca
        for (int x = -1; x <= 1; x++) v.Set(x, -1, -4, ferro);
        return c;
    }

    // Sombreiro de aba larga: copa de tres niveis no centro, aba que cai na
    // borda (y=-1 para d2>22) e a fita de pano (y=1, d2 5..9) por cima.
    static Chapeu AbaLarga(int seed)
    {
        var r = new Rng(seed * 31 + 4441);
        var v = Caixa(6, 5, 6);
        var c = new Chapeu(TipoChapeu.AbaLarga, seed, v);
        byte sombreiro = 3, fita = Panos[r.Next() % 5];
        for (int x = -5; x <= 5; x++)
            for (int z = -5; z <= 5; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 30) continue;
                if (d2 > 9) v.Set(x, d2 > 22 ? -1 : 0, z, sombreiro);
                else for (int y = 1; y <= (d2 <= 4 ? 3 : 2); y++) v.Set(x, y, z, sombreiro);
            }
        // fita na base da copa (y=1)
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 4 && d2 <= 9) v.Set(x, 1, z, fita);
            }
        return c;
    }

    // Cartola: copa ALTA (Caixa(5, 8)) oca com tampa em y=6, aba preta, fita
    // de couro na base e o enfeite de marfim na frente.
    static Chapeu Cartola(int seed)
    {
        var v = Caixa(5, 8, 5);
        var c = new Chapeu(TipoChapeu.Cartola, seed, v);
        byte abaPreta = 4, fita = 15, marfim = 10, cor = 8;
        for (int x = -5; x <= 5; x++)
            for (int z = -5; z <= 5; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 8 && d2 <= 22) v.Set(x, 0, z, abaPreta); // aba
            }
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 9) continue; // corpo da copa
                // Inside d2 4 only the lid at y=6 is set, so the crown is hollow from y=1 to 5.
                for (int y = 1; y <= 6; y++) if (d2 > 4 || y == 6) v.Set(x, y, z, abaPreta);
            }
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 4 && d2 <= 9) v.Set(x, 1, z, fita);
            }
        // The arms land at x -3,-1 and 1,3 on the z=3 face. They are set after the crown so they
        // overwrite the black wall there.
        foreach (int s in new[] { -2, 2 }) // enfeite: uma cruz de marfim com o centro colorido de cada lado
        {
            v.Set(s - 1, 2, 3, marfim); v.Set(s + 1, 2, 3, marfim); v.Set(s, 3, 3, marfim); v.Set(s, 1, 3, marfim);
            v.Set(s, 2, 3, cor);
        }
        // Set last, over the black wall block left at (0,2,3) between the two crosses.
        v.Set(0, 2, 3, marfim); // o ponto do meio
        return c;
    }

    // Palha de lenda: aba em disco (d2<=36), copa de tres niveis e a fita
    // vermelha na base.
    static Chapeu PalhaLenda(int seed)
    {
        var v = Caixa(6, 5, 6);
        var c = new Chapeu(TipoChapeu.PalhaLenda, seed, v);
        byte palha = 7, fita = 12;
        for (int x = -6; x <= 6; x++)
            for (int z = -6; z <= 6; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 36) continue;
                if (d2 > 9) v.Set(x, 0, z, palha);
                else
                {
                    v.Set(x, 1, z, palha);
                    if (d2 <= 6) v.Set(x, 2, z, palha);
                    // Three tiers: d2 up to 9 at y=1, up to 6 at y=2, up to 2 at y=3.
                    if (d2 <= 2) v.Set(x, 3, z, palha);
                }
            }
        // faixa de pano (y=1, d2 5..9) na base da copa
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 4 && d2 <= 9) v.Set(x, 1, z, fita);
            }
        return c;
    }

    // Chapeu de vaqueiro: copa alta (d2<=9) com vinco no meio (x=0 mais baixo),
    // aba larga com as laterais levantadas (|x|>=5 em y=1) e a fita
    // salpicada (d2 5..9) na base da copa.
    static Chapeu Vaqueiro(int seed)
    {
        var v = Caixa(6, 6, 5);
        var c = new Chapeu(TipoChapeu.Vaqueiro, seed, v);
        byte couro = 17, fita = 12;
        for (int x = -6; x <= 6; x++)
            for (int z = -5; z <= 5; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 32) continue;
                // |x|>=5 lifts the brim's side ends to y=1 while the front and back stay at y=0.
                if (d2 > 9) v.Set(x, MathF.Abs(x) >= 5 ? 1 : 0, z, couro);
                else for (int y = 1; y <= (x == 0 ? 3 : 4); y++) v.Set(x, y, z, couro);
            }
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d2 = x * x + z * z;
                // The parity test from & 1 also holds for negative x+z in two's complement, so the
                // band alternates evenly all around.
                if (d2 > 4 && d2 <= 9 && ((x + z) & 1) == 0) v.Set(x, 1, z, fita);
            }
        return c;
    }

    // Capitao: copa de couro (4), abas levantadas na frente e atras com a
    // borda clara (11) e tres blocos de enfeite (17) na testa.
    static Chapeu Capitao(int seed)
    {
        var v = Caixa(7, 7, 6);
        var c = new Chapeu(TipoChapeu.Capitao, seed, v);
        byte couro = 4, aba = 11, calcao = 17;
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d2 = x * x + z * z;
                if (d2 > 10) continue;
                for (int y = 0; y <= (d2 <= 4 ? 3 : 2); y++) v.Set(x, y, z, couro);
            }
        // aba da frente: mais alta no meio, caindo para os lados
        for (int x = -6; x <= 6; x++)
        {
            // Front brim heights: x=0 and 1 reach 4, x=2 and 3 reach 3, x=4 and 5 reach 2, and x=6
            // reaches 1.
            int fim = 4 - (int)(MathF.Abs(x) * 0.55f);
            if (fim < 1) continue;
            // Columns with |x| under 5 sit at z=4, and the outer ends pull back to z=3.
            int z0 = 3 + (Math.Abs(x) < 5 ? 1 : 0);
            // The top block of each column takes the light rim color.
            for (int h = 0; h <= fim; h++) v.Set(x, h, z0, h == fim ? aba : couro);
        }
        // aba de tras (z=-4), mais baixa
        for (int x = -5; x <= 5; x++)
        {
            // Back heights: x=0..2 give 2, x=3 and 4 give 1, and x=5 gives 0, a single block in
            // the rim color.
            int fim = 2 - (int)(MathF.Abs(x) * 0.4f);
            if (fim < 0) continue;
            for (int h = 0; h <= fim; h++) v.Set(x, h, -4, h == fim ? aba : couro);
        }
        // os tres blocos de enfeite na testa
        v.Set(0, 2, 3, calcao);
        // These are set after the crown so they overwrite its leather at y=2 on the z=3 edge.
        v.Set(-1, 2, 3, calcao); v.Set(1, 2, 3, calcao);
        return c;
    }
}
