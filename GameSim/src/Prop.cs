using System.Collections.Generic;

namespace GameSim
{
    /// <summary>
    /// Um objeto de cenário pronto, pra largar na vila, feito de blocos menores que os das casas.
    /// </summary>
    public sealed class Prop
    {
        /// <summary>Menor que o bloco das casas.</summary>
        public const float B = 0.125f;

        public readonly TipoProp Tipo;
        public readonly int Seed;
        public readonly Voxels V;

        Prop(TipoProp t, int seed, Voxels v) { Tipo = t; Seed = seed; V = v; }

        /// <summary>
        /// Any type not listed becomes a lamp.
        /// </summary>
        public static Prop Gerar(TipoProp t, int seed) => t switch
        {
            TipoProp.Poco         => Poco(seed),
            TipoProp.Banco        => Banco(seed),
            TipoProp.Caixas       => Caixas(seed),
            TipoProp.Barril       => Barril(seed),
            TipoProp.Mural        => Mural(seed),
            TipoProp.MuralDaCarta => MuralDaCarta(seed),
            _                     => Lampiao(seed),
        };

        /// <summary>
        /// Only the well, crates and barrel give collision boxes; the rest return a new empty list
        /// on every call.
        /// </summary>
        public List<Aabb> Solidos()
            => Tipo == TipoProp.Poco || Tipo == TipoProp.Caixas || Tipo == TipoProp.Barril
                ? V.ParaSolidos(B) : new List<Aabb>();   // lampião, banco e murais não vão a sólido

        // O mural: um quadro de tábuas entre dois postes de viga, com chapéu de viga, cumieira de palha e
        // manchas de giz.
        static Prop Mural(int seed)
        {
            var rng = new Rng(seed * 31 + 7717);
            // The box spans x -11..11, y 0..27 and z -2..2. The chalk goes at z = -1, in front of
            // the board at z = 0.
            var v = new Voxels(-11, 0, -2, 23, 28, 5);
            var prop = new Prop(TipoProp.Mural, seed, v);
            for (int y = 0; y < 25; y++) { v.Set(-10, y, 0, (byte)BlocoCasa.Viga); v.Set(10, y, 0, (byte)BlocoCasa.Viga); }
            for (int x = -10; x <= 10; x++)
                for (int y = 8; y <= 22; y++) v.Set(x, y, 0, (byte)BlocoCasa.Tabua);     // o quadro
            for (int x = -11; x <= 11; x++)
            {                                                                          // chapéu de viga e cumieira de palha
                v.Set(x, 23, 0, (byte)BlocoCasa.Viga);
                v.Set(x, 24, -1, (byte)BlocoCasa.Telha); v.Set(x, 24, 0, (byte)BlocoCasa.Telha);
            }
            // o giz, em manchas, alternando entre as duas beiradas do quadro
            for (int k = 0; k < 5; k++)
            {
                // Even k goes on the left edge and odd k on the right.
                int x0 = (k & 1) == 0 ? rng.Int(-9, -7) : rng.Int(7, 9), y0 = rng.Int(9, 20);
                // The bound rng.Int(1, 2) is drawn again on every loop test. The patch size and
                // the number of draws vary with each pass, and the positions of later patches
                // shift with them.
                for (int i = 0; i <= rng.Int(1, 2); i++)
                    for (int j = 0; j <= rng.Int(1, 2); j++)
                    {
                        int x = x0 + i, y = y0 + j;
                        // Clipped to the board area.
                        if (x >= -10 && x <= 10 && y >= 8 && y <= 22) v.Set(x, y, -1, (byte)BlocoCasa.Reboco);
                    }
            }
            return prop;
        }

        // O painel do Cartógrafo: um quadro alto de tábuas na moldura de viga, com a cumieira e uns traços
        // em branco por cima.
        static Prop MuralDaCarta(int seed)
        {
            var rng = new Rng(seed * 31 + 3313);
            // The box spans x -7..7 and y 0..29, so the cap rows 25..27 at z = -1 fit.
            var v = new Voxels(-7, 0, -2, 15, 30, 5);
            var prop = new Prop(TipoProp.MuralDaCarta, seed, v);
            for (int y = 0; y < 27; y++) { v.Set(-6, y, 0, (byte)BlocoCasa.Viga); v.Set(6, y, 0, (byte)BlocoCasa.Viga); }
            for (int x = -6; x <= 6; x++)
                for (int y = 9; y <= 24; y++) v.Set(x, y, 0, (byte)BlocoCasa.Tabua);               // a folha
            for (int x = -5; x <= 5; x++)                                                          // cumieira
                for (int y = 25; y <= 27; y++) v.Set(x, y, -1, (byte)BlocoCasa.Reboco);
            for (int k = 0; k < 3; k++)                                                            // os traços
            {
                int x = rng.Int(-5, 4), y = rng.Int(10, 22);
                v.Set(x, y, -1, (byte)BlocoCasa.Reboco);
            }
            return prop;
        }

        // O lampião: poste de madeira com base de pedra, suporte de viga e luminária de cobre.
        static Prop Lampiao(int seed)
        {
            var rng = new Rng(seed * 31 + 2203);
            // Box height h + 6 leaves room for the upper frame at h + 3.
            int h = rng.Int(12, 16);                       // altura do poste
            var v = new Voxels(-3, 0, -3, 7, h + 6, 7);
            var lampiao = new Prop(TipoProp.Lampiao, seed, v);
            // The post is two blocks thick, at x -1 and 0.
            for (int y = 0; y < h; y++) { v.Set(0, y, 0, (byte)BlocoCasa.Viga); v.Set(-1, y, 0, (byte)BlocoCasa.Viga); }
            v.Set(-1, 0, -1, (byte)BlocoCasa.PedraBase); v.Set(0, 0, -1, (byte)BlocoCasa.PedraBase);
            v.Set(-1, 0, 1, (byte)BlocoCasa.PedraBase);  v.Set(0, 0, 1, (byte)BlocoCasa.PedraBase);
            // Frames sit at y = h and h + 3 over x -2..1, with the copper lamp between them at h +
            // 1..h + 2.
            for (int x = -2; x <= 1; x++) for (int z = -1; z <= 1; z++) { v.Set(x, h, z, (byte)BlocoCasa.Viga); v.Set(x, h + 3, z, (byte)BlocoCasa.Viga); }
            for (int y = h + 1; y <= h + 2; y++) for (int x = -1; x <= 0; x++) for (int z = 0; z <= 0; z++) v.Set(x, y, z, (byte)BlocoCasa.Lume);
            return lampiao;
        }

        // O poço: um anel de pedra, dois postes de viga com a travessa e um telhadinho de palha de duas águas.
        static Prop Poco(int seed)
        {
            new Rng(seed * 31 + 2333);
            var v = new Voxels(-6, 0, -6, 13, 16, 13);
            var poco = new Prop(TipoProp.Poco, seed, v);
            // Only cells with 9 ≤ x² + z² ≤ 25 are set, a ring of radius 3 to 5, so every write
            // stays inside the -6..6 box.
            for (int x = -11; x <= 11; x++) for (int z = -11; z <= 11; z++)
            {
                int r2 = x * x + z * z;
                if (r2 <= 25 && r2 >= 9)
                    for (int y = 0; y <= 3; y++) v.Set(x, y, z, (byte)BlocoCasa.PedraBase);
            }
            // The posts at x = ±5 stand on the ring (25 = 5²) and replace its stone on rows 0..3.
            for (int y = 0; y <= 9; y++) { v.Set(-5, y, 0, (byte)BlocoCasa.Viga); v.Set(5, y, 0, (byte)BlocoCasa.Viga); }
            for (int x = -5; x <= 5; x++) v.Set(x, 10, 0, (byte)BlocoCasa.Viga);   // a travessa entre os postes
            // o telhadinho: três degraus de cada lado até a cumieira
            for (int x = -6; x <= 6; x++)
            {
                // The thatch steps inward one z per row: z = ±2 at y 11, ±1 at 12 and 0 at 13.
                v.Set(x, 11, -2, (byte)BlocoCasa.Telha); v.Set(x, 11, 2, (byte)BlocoCasa.Telha);
                v.Set(x, 12, -1, (byte)BlocoCasa.Telha); v.Set(x, 12, 1, (byte)BlocoCasa.Telha);
                v.Set(x, 13, 0, (byte)BlocoCasa.Telha);
            }
            return poco;
        }

        // O banco: pernas de viga sobre o chão e um assento de pranchas por cima.
        static Prop Banco(int seed)
        {
            var v = new Voxels(-6, 0, -2, 13, 6, 5);
            var prop = new Prop(TipoProp.Banco, seed, v);
            for (int x = -5; x <= 5; x += 10)                   // um par de pernas em cada ponta do assento
                for (int y = 0; y <= 2; y++) { v.Set(x, y, -1, (byte)BlocoCasa.Viga); v.Set(x, y, 1, (byte)BlocoCasa.Viga); }
            // The seat at y = 3 rests on legs reaching up to y = 2.
            for (int x = -6; x <= 6; x++) for (int z = -1; z <= 1; z++) v.Set(x, 3, z, (byte)BlocoCasa.Assoalho);
            return prop;
        }

        // As caixas: de dois a quatro caixotes de tábua com arestas de viga, espalhados; do terceiro em diante,
        // às vezes um vai pro alto.
        static Prop Caixas(int seed)
        {
            var rng = new Rng(seed * 31 + 2411);
            // Later crates overwrite earlier ones where they overlap.
            int n = rng.Int(2, 5);
            var v = new Voxels(-8, 0, -8, 18, 14, 18);
            var prop = new Prop(TipoProp.Caixas, seed, v);
            for (int k = 0; k < n; k++)
            {
                int L = rng.Int(4, 7);
                int px = rng.Int(-4, 5), pz = rng.Int(-4, 5);
                // rng.Float is drawn only from the third crate on, so the first two use fewer
                // draws. A raised crate sits at y = L, its own size, whatever lies under it.
                int py = k > 1 && rng.Float() < 0.5f ? L : 0;                // no alto, às vezes
                for (int x = 0; x < L; x++)
                    for (int z = 0; z < L; z++)
                        for (int y = 0; y < L; y++)
                        {
                            // A cell on two or more faces of the cube is an edge. With L = 4, (0,
                            // 0, 2) touches the x and y faces and is beam, while (0, 1, 1) touches
                            // only x and is board.
                            bool aresta = (x == 0 || x == L - 1 ? 1 : 0) + (y == 0 || y == L - 1 ? 1 : 0)
                                        + (z == 0 || z == L - 1 ? 1 : 0) >= 2;
                            v.Set(px + x, py + y, pz + z, (byte)(aresta ? BlocoCasa.Viga : BlocoCasa.Tabua));
                        }
            }
            return prop;
        }

        // O barril: um cilindro de tábuas de raio três, com duas cintas de viga, uma perto de cada ponta.
        static Prop Barril(int seed)
        {
            var rng = new Rng(seed * 31 + 2531);
            const int R = 3;
            int alt = rng.Int(6, 9);
            var v = new Voxels(-R - 1, 0, -R - 1, R * 2 + 3, alt + 2, R * 2 + 3);
            var prop = new Prop(TipoProp.Barril, seed, v);
            for (int x = -R; x <= R; x++)
                for (int z = -R; z <= R; z++)
                {
                    // R² + 1 = 10 keeps (3, 1) and (2, 2) but drops (3, 2) and (3, 3), rounding
                    // the corners.
                    if (x * x + z * z > R * R + 1) continue;     // o bojo, sem a lasca de canto
                    for (int y = 0; y < alt; y++)
                        v.Set(x, y, z, (byte)(y == 1 || y == alt - 2 ? BlocoCasa.Viga : BlocoCasa.Tabua)); // as duas cintas
                }
            return prop;
        }
    }
}
