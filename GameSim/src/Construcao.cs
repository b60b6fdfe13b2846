using System;
using System.Collections.Generic;

namespace GameSim
{
    /// <summary>
    /// Toldo vai ao longo da frente (nos planos z = -1 e z = 0, é onde fica a porta).
    /// </summary>
    public static class Papeis
    {
        /// <summary>
        /// Ar means the role gets no awning and PoeToldo returns on it. Several roles share a
        /// colour, so the awning alone does not tell them apart.
        /// </summary>
        public static BlocoCasa Toldo(Papel p) => p switch
        {
            Papel.Ferreiro      => BlocoCasa.Toldo,
            Papel.Armas         => BlocoCasa.Toldo,
            Papel.Armaduras     => BlocoCasa.ToldoAzul,
            Papel.Itens         => BlocoCasa.ToldoVerde,
            Papel.Identificador => BlocoCasa.ToldoRoxo,
            Papel.Treinador     => BlocoCasa.ToldoAmbar,
            Papel.Cartografo    => BlocoCasa.ToldoPergaminho,
            Papel.Taberna       => BlocoCasa.ToldoRoxo,
            Papel.Alfaiate      => BlocoCasa.ToldoRoxo,
            _                   => BlocoCasa.Ar,
        };

        /// <summary>
        /// Ar means no sign and PoePlaca returns on it. The emblem fills the sign columns right
        /// above the door.
        /// </summary>
        public static BlocoCasa Emblema(Papel p) => p switch
        {
            Papel.Ferreiro      => BlocoCasa.Metal,
            Papel.Armas         => BlocoCasa.Metal,
            Papel.Armaduras     => BlocoCasa.Metal,
            Papel.Itens         => BlocoCasa.ToldoVerde,
            Papel.Identificador => BlocoCasa.Janela,
            Papel.Treinador     => BlocoCasa.ToldoAmbar,
            Papel.Cartografo    => BlocoCasa.Papel,
            Papel.Taberna       => BlocoCasa.PanoRubro,     // vinho; distinto do Emblema do Ferreiro
            Papel.Alfaiate      => BlocoCasa.Pano,          // o pano, na placa, no alto da parede da loja
            _                   => BlocoCasa.Ar,
        };
    }

    /// <summary>
    /// Uma casa pronta pra erguer, bloco sobre bloco: um caixote de tábuas, um casebre, um armazém, uma doca
    /// ao pé d’água.
    /// </summary>
    public sealed class Construcao
    {
        /// <summary>Lado de um bloco, em metros.</summary>
        public const float B = 0.5f;
        public readonly TipoCasa Tipo;
        public readonly int Seed;
        public readonly Voxels V;
        /// <summary>
        /// Deck row of the dock. Doca lays its planks on y = 3, which with B = 0.5 spans 1.5 m to 2
        /// m up.
        /// </summary>
        public const int DeckY = 3;

        /// <summary>Altura da casa, em metros.</summary>
        public float Altura { get; private set; }

        /// <summary>
        /// Only the builders below create instances; Gerar is the public way in.
        /// </summary>
        private Construcao(TipoCasa t, int seed, Voxels v) { Tipo = t; Seed = seed; V = v; }

        public BlocoCasa Get(int x, int y, int z) => (BlocoCasa)V.Get(x, y, z);

        public List<Aabb> Solidos() => V.ParaSolidos(B);

        // ---- a planta ---------------------------------------------------------------------------

        // Ergue a casa do tipo pedido e, conforme o papel, põe o toldo e a placa da loja.
        public static Construcao Gerar(TipoCasa t, int seed, Papel papel = Papel.Casa)
        {
            // Any type not listed, Casebre included, is built as a casebre. The role changes the
            // build only for a casebre and for the Cartógrafo's cabin, which still carries
            // TipoCasa.Cabana.
            var c = t switch
            {
                TipoCasa.Armazem => Armazem(seed),
                TipoCasa.Doca    => Doca(seed),
                TipoCasa.Cabana  => papel == Papel.Cartografo ? CabanaDoCartografo(seed) : Cabana(seed),
                _                => Casebre(seed, papel),
            };
            // Awning goes before sign. Both write row y = 5 at z = -1, and the sign, written last,
            // replaces the awning over the door.
            c.PoeToldo(papel);
            c.PoePlaca(papel);
            return c;
        }

        // O emblema do ofício num painel de madeira sobre a porta, diante da parede da frente (z = -1).
        // Só no casebre.
        void PoePlaca(Papel papel)
        {
            var emb = Papeis.Emblema(papel);
            // Only the casebre gets a sign. Every other type returns here even when the role has
            // an emblem.
            if (emb == BlocoCasa.Ar || Tipo != TipoCasa.Casebre) return;
            // onde a porta abre: vão a quatro blocos do piso, com chão embaixo
            int xa = int.MaxValue, xb = int.MinValue;
            // At y = 4 only the door is open, because casebre windows stop at y = 3, so xa..xb
            // ends up as the two door columns. The floor test keeps the overhang columns out.
            for (int x = V.X0; x < V.X0 + V.NX; x++)
                if (Get(x, 4, 0) == BlocoCasa.Ar && Get(x, 0, 0) != BlocoCasa.Ar) { xa = Math.Min(xa, x); xb = Math.Max(xb, x); }
            // With no opening found, xa and xb keep their start values, and no sign is placed.
            if (xb < xa) return;
            // só se a placa couber inteira na fachada
            if (xa - 2 < V.X0 || xb + 2 >= V.X0 + V.NX) return;
            // The sign reaches two blocks past the door on each side. The check above keeps it
            // inside the box, whose x runs from X0 to X0 + NX - 1.
            for (int x = xa - 2; x <= xb + 2; x++)
            {
                // There are beam posts at both ends, the emblem over the door columns and boards
                // between. With the door at x 6..7: beam at 4, board at 5, emblem at 6..7, board
                // at 8, beam at 9, on rows y = 5 and 6.
                var b = x == xa - 2 || x == xb + 2 ? BlocoCasa.Viga : (x >= xa && x <= xb ? emb : BlocoCasa.Tabua);
                V.Set(x, 5, -1, (byte)b); V.Set(x, 6, -1, (byte)b);
            }
        }

        // A loja se conta de longe: uma faixa de toldo no beiral, ao longo dos vãos da frente (planos z = -1 e
        // z = 0). Uma casa sem papel não ganha nenhuma.
        void PoeToldo(Papel papel)
        {
            var tol = Papeis.Toldo(papel);
            // The dock never gets an awning.
            if (tol == BlocoCasa.Ar || Tipo == TipoCasa.Doca) return;
            int xa = int.MaxValue, xb = int.MinValue;
            // At y = 2 every front opening counts, including windows and wall gaps as well as the
            // door. The stripe runs from the leftmost opening to the rightmost.
            for (int x = V.X0; x < V.X0 + V.NX; x++)
                if (Get(x, 2, 0) == BlocoCasa.Ar && Get(x, 0, 0) != BlocoCasa.Ar) { xa = Math.Min(xa, x); xb = Math.Max(xb, x); }
            if (xb < xa) return;
            // The stripe runs one block past the outer openings on each side. Every builder keeps
            // wall or a corner beyond its front openings, so xa - 1 and xb + 1 stay between 0 and
            // nx - 1.
            for (int x = xa - 1; x <= xb + 1; x++)
            {
                V.Set(x, 5, -1, (byte)tol);      // a boca do toldo, olhando a rua
                V.Set(x, 5, 0, (byte)tol);       // sobre a porta, um passo atrás
            }
        }

        /// <summary>
        /// True on the outer ring of the nx by nz footprint, where the walls and the stone floor
        /// go.
        /// </summary>
        static bool Borda(int x, int z, int nx, int nz) => x == 0 || z == 0 || x == nx - 1 || z == nz - 1;

        // A inicial: um caixote de tábuas, baixo. Sem janela, sem chaminé — uma porta e um telhado.
        static Construcao Cabana(int seed)
        {
            // Each builder offsets the seed differently, so one seed gives unrelated shapes across
            // types. The rng draws run in code order, and reordering any draw changes the house a
            // given seed produces.
            var rng = new Rng(seed * 17 + 907);
            int nx = rng.Int(8, 11);
            int nz = rng.Int(7, 9);
            int pe = 4;
            // The box starts at -1 and is two wider and deeper than the footprint, so the roof
            // overhang at x = -1..nx and z = -1..nz fits.
            var v = new Voxels(-1, 0, -1, nx + 2, pe + 8, nz + 2);
            var casa = new Construcao(TipoCasa.Cabana, seed, v);

            // O chão: só a borda, em pedra.
            for (int x = 0; x < nx; x++)
                for (int z = 0; z < nz; z++)
                    if (Borda(x, z, nx, nz)) v.Set(x, 0, z, (byte)BlocoCasa.PedraBase);

            for (int y = 1; y <= pe; y++)
                for (int x = 0; x < nx; x++)
                    for (int z = 0; z < nz; z++)
                    {
                        if (!Borda(x, z, nx, nz)) continue;
                        var canto = (x == 0 || x == nx - 1) && (z == 0 || z == nz - 1);
                        // furo rasteiro na parede pra um olhar entrar: os cantos ficam sempre inteiros
                        if (!canto && rng.Float() < 0.10f) continue;
                        v.Set(x, y, z, canto ? (byte)BlocoCasa.Viga : (byte)BlocoCasa.Tabua);
                    }

            // The door is two blocks wide and three tall. nx = 9 gives dx = 4, putting the door at
            // x 4..5.
            int dx = nx / 2;
            for (int y = 1; y <= 3; y++) { v.Set(dx, y, 0, (byte)BlocoCasa.Ar); v.Set(dx + 1, y, 0, (byte)BlocoCasa.Ar); }

            // A soleira: deitada no chão, na porta, pra dizer aonde se pisa primeiro.
            v.Set(dx, 0, 0, (byte)BlocoCasa.Assoalho);
            // The planks keep the floor under the door filled, which PoeToldo needs in order to
            // count the door as an opening.
            v.Set(dx + 1, 0, 0, (byte)BlocoCasa.Assoalho);

            // Telha ou ardósia, conforme quem ergueu. Em declive, mais alto na frente e descendo pro fundo.
            byte telha = rng.Float() < 0.55f ? (byte)BlocoCasa.Telha : (byte)BlocoCasa.Ardosia;
            // Roof row y = pe + 1 + (nz - 1 - z) / 4 drops one block every four rows. With nz = 8,
            // z = -1 sits at pe + 3, z = 0..3 at pe + 2 and z = 4..8 at pe + 1.
            for (int x = -1; x <= nx; x++)
                for (int z = -1; z <= nz; z++)
                    v.Set(x, pe + 1 + (nz - 1 - z) / 4, z, telha);

            // The highest roof row, at z = -1, is pe + 1 + nz / 4; the height counts to its top.
            casa.Altura = (pe + 2 + nz / 4) * B;
            return casa;
        }

        // A cabana do Cartógrafo: maior que a inicial, de tábuas e vigas, com janelas dos dois lados da porta,
        // duas lanternas junto dela, telhado de ardósia e um alpendre na frente.
        static Construcao CabanaDoCartografo(int seed)
        {
            var rng = new Rng(seed * 23 + 4111);
            int nx = rng.Int(11, 13);
            int nz = rng.Int(8, 10);
            int pe = 5;
            // Forces an even width: 11 becomes 12, and dx = nx / 2 then puts the door at 6..7.
            if ((nx & 1) == 1) nx++;
            // Telhado's ridge lands at y = pe + j. nz = 9 gives j = 6, and nz = 8 gives j = 5.
            int j = (nz + 1) / 2 + 1;
            var v = new Voxels(-1, 0, -2, nx + 2, pe + j + 5, nz + 3);

            // The opening sits at y 2..3, so PoeToldo's scan at y = 2 includes it.
            void Jan(int x0)   // vão de 2 de largura, peitoril de viga
            {
                for (int y = 2; y <= 3; y++) { v.Set(x0, y, 0, (byte)BlocoCasa.Ar); v.Set(x0 + 1, y, 0, (byte)BlocoCasa.Ar); }
                v.Set(x0, 1, 0, (byte)BlocoCasa.Viga); v.Set(x0 + 1, 1, 0, (byte)BlocoCasa.Viga);
            }

            var casa = new Construcao(TipoCasa.Cabana, seed, v);

            for (int x = 0; x < nx; x++)
                for (int z = 0; z < nz; z++)
                    v.Set(x, 0, z, Borda(x, z, nx, nz) ? (byte)BlocoCasa.PedraBase : (byte)BlocoCasa.Assoalho);

            for (int y = 1; y <= pe; y++)
                for (int x = 0; x < nx; x++)
                    for (int z = 0; z < nz; z++)
                    {
                        if (!Borda(x, z, nx, nz)) continue;
                        var canto = (x == 0 || x == nx - 1) && (z == 0 || z == nz - 1);
                        // Beam posts go every four blocks along each wall, counted from x or z =
                        // 0. The top row y = pe is all beam.
                        var pulo = (z == 0 || z == nz - 1) && (x % 4 == 0) || (x == 0 || x == nx - 1) && (z % 4 == 0);
                        v.Set(x, y, z, (canto || pulo || y == pe) ? (byte)BlocoCasa.Viga : (byte)BlocoCasa.Tabua);
                    }

            int dx = nx / 2;
            // The door is four tall and the jambs five tall at dx - 1 and dx + 2, so the jambs
            // rise one block above the opening.
            for (int y = 1; y <= 4; y++) { v.Set(dx, y, 0, (byte)BlocoCasa.Ar); v.Set(dx + 1, y, 0, (byte)BlocoCasa.Ar); }
            for (int y = 1; y <= 5; y++) { v.Set(dx - 1, y, 0, (byte)BlocoCasa.Viga); v.Set(dx + 2, y, 0, (byte)BlocoCasa.Viga); }
            v.Set(dx, 0, 0, (byte)BlocoCasa.Assoalho);
            v.Set(dx + 1, 0, 0, (byte)BlocoCasa.Assoalho);

            // as lanternas, uma de cada lado da porta
            v.Set(dx - 2, 4, -1, (byte)BlocoCasa.Metal); v.Set(dx - 2, 3, -1, (byte)BlocoCasa.Lume);
            v.Set(dx + 3, 4, -1, (byte)BlocoCasa.Metal); v.Set(dx + 3, 3, -1, (byte)BlocoCasa.Lume);

            // Front windows go at x 1..2 and nx - 3..nx - 2, just inside the corners.
            Jan(1);
            Jan(nx - 3);
            // Side windows go on both gable walls, at z = nz / 2 and nz / 2 + 1.
            for (int y = 2; y <= 3; y++) { v.Set(0, y, nz / 2, (byte)BlocoCasa.Ar); v.Set(0, y, nz / 2 + 1, (byte)BlocoCasa.Ar); v.Set(nx - 1, y, nz / 2, (byte)BlocoCasa.Ar); v.Set(nx - 1, y, nz / 2 + 1, (byte)BlocoCasa.Ar); }

            Telhado(v, nx, nz, pe, (byte)BlocoCasa.Ardosia, (byte)BlocoCasa.Tabua);

            // o alpendre: aba de ardósia sobre a porta, em dois degraus, e dois esteios de viga
            for (int x = dx - 3; x <= dx + 4; x++) { v.Set(x, pe + 1, -1, (byte)BlocoCasa.Ardosia); v.Set(x, pe, -2, (byte)BlocoCasa.Ardosia); }
            for (int y = 1; y < pe; y++) { v.Set(dx - 3, y, -2, (byte)BlocoCasa.Viga); v.Set(dx + 4, y, -2, (byte)BlocoCasa.Viga); }

            // Half a metre per block, so pe = 5 and j = 5 give 6 m.
            casa.Altura = (pe + j + 2) * B;
            return casa;
        }

        // O casebre: maior que a cabana, com janelas, telhado de duas águas e, às vezes, sobrado e chaminé.
        static Construcao Casebre(int seed, Papel papel = Papel.Casa)
        {
            var rng = new Rng(seed * 31 + 1601);
            // One draw decides both size and floors: u ≥ 0.75 means a second floor and u < 0.30
            // the small size. Sobrado is set before the shop test, so a shop can still get the
            // upper floor's belt and windows.
            float u = rng.Float();
            bool sobrado = u >= 0.75f;
            int nx, nz, pe;
            // A role counts as a shop when Loja.Vitrine gives it a non-empty list.
            if (Loja.Vitrine(papel).Length > 0)
            {
                // A loja pede porte: mais larga, mais funda e mais alta que a casa comum.
                nx = rng.Int(19, 25);
                // Depth is capped at nx - 4, which keeps the shop wider than deep.
                nz = rng.Int(14, Math.Min(nx - 4, 19));
                pe = rng.Int(6, 8);
            }
            else if (u < 0.30f) { nx = rng.Int(11, 14); nz = rng.Int(8, nx - 2); pe = 5; }
            else if (!sobrado) { nx = rng.Int(13, 18); nz = rng.Int(9, Math.Min(nx - 3, 13)); pe = rng.Int(5, 7); }
            else { nx = rng.Int(16, 21); nz = rng.Int(11, Math.Min(nx - 4, 15)); pe = rng.Int(9, 11); }
            // The material draws come after the size draws, and moving them would change every
            // house for its seed.
            byte parede = rng.Float() < 0.4f ? (byte)BlocoCasa.Tabua : (byte)BlocoCasa.Reboco;
            byte telha = rng.Float() < 0.35f ? (byte)BlocoCasa.Ardosia : (byte)BlocoCasa.Telha;
            // fiadas do telhado: meia profundidade, mais uma
            int j = (nz + 1) / 2 + 1;
            // Height pe + j + 5 covers the ridge at pe + j and the chimney cap at pe + 7, since nz
            // is at least 8 here, which makes j at least 5.
            var v = new Voxels(-1, 0, -1, nx + 2, pe + j + 5, nz + 2);

            void JanFrente(int x0)   // vão de 2 de largura, peitoril de viga
            {
                for (int y = 2; y <= 3; y++) { v.Set(x0, y, 0, (byte)BlocoCasa.Ar); v.Set(x0 + 1, y, 0, (byte)BlocoCasa.Ar); }
                v.Set(x0, 1, 0, (byte)BlocoCasa.Viga); v.Set(x0 + 1, 1, 0, (byte)BlocoCasa.Viga);
            }
            // The upper window sits at y 7..8 over a sill at y = 6, above the belt at y = 5.
            void JanCima(int x0)     // a janela do andar de cima
            {
                for (int y = 7; y <= 8; y++) { v.Set(x0, y, 0, (byte)BlocoCasa.Ar); v.Set(x0 + 1, y, 0, (byte)BlocoCasa.Ar); }
                v.Set(x0, 6, 0, (byte)BlocoCasa.Viga); v.Set(x0 + 1, 6, 0, (byte)BlocoCasa.Viga);
            }

            var casa = new Construcao(TipoCasa.Casebre, seed, v);

            for (int x = 0; x < nx; x++)
                for (int z = 0; z < nz; z++)
                    v.Set(x, 0, z, Borda(x, z, nx, nz) ? (byte)BlocoCasa.PedraBase : (byte)BlocoCasa.Assoalho);

            // Paredes de fora, com viga nos cantos, a cada quatro blocos e no alto.
            for (int y = 1; y <= pe; y++)
                for (int x = 0; x < nx; x++)
                    for (int z = 0; z < nz; z++)
                    {
                        if (!Borda(x, z, nx, nz)) continue;
                        var canto = (x == 0 || x == nx - 1) && (z == 0 || z == nz - 1);
                        var pulo = (z == 0 || z == nz - 1) && (x % 4 == 0) || (x == 0 || x == nx - 1) && (z % 4 == 0);
                        v.Set(x, y, z, (canto || pulo || y == pe) ? (byte)BlocoCasa.Viga : parede);
                    }

            // Porta de dois blocos de largura, num ponto sorteado da fachada.
            int dx = 4 + rng.Int(0, Math.Max(1, nx - 10));
            for (int y = 1; y <= 4; y++) { v.Set(dx, y, 0, (byte)BlocoCasa.Ar); v.Set(dx + 1, y, 0, (byte)BlocoCasa.Ar); }

            // Batentes de viga dos dois lados da porta, e a verga por cima.
            for (int y = 1; y <= 5; y++) { v.Set(dx - 1, y, 0, (byte)BlocoCasa.Viga); v.Set(dx + 2, y, 0, (byte)BlocoCasa.Viga); }
            // The lintel at y = 5 closes the four-tall door.
            v.Set(dx, 5, 0, (byte)BlocoCasa.Viga); v.Set(dx + 1, 5, 0, (byte)BlocoCasa.Viga);

            // Each window goes in only if its jamb stays clear. The left window takes x 2..3, so
            // dx must be at least 5. The right one takes nx - 4..nx - 3, so dx + 2 must be at most
            // nx - 5.
            if (dx >= 5) JanFrente(2);
            if (dx + 2 <= nx - 5) JanFrente(nx - 4);

            if (sobrado)
            {
                // Cinta de viga na altura do andar de cima, e janelas da segunda fiada.
                for (int x = 0; x < nx; x++)
                    for (int z = 0; z < nz; z++)
                        if (Borda(x, z, nx, nz) && v.Get(x, 5, z) != 0) v.Set(x, 5, z, (byte)BlocoCasa.Viga);
                // The upper window over the door always goes in. The side ones follow the same
                // jamb checks as the ground floor.
                if (dx >= 5) JanCima(2);
                JanCima(dx);
                if (dx + 2 <= nx - 5) JanCima(nx - 4);
                // Laterais, na segunda fiada.
                for (int y = 7; y <= 8; y++) { v.Set(0, y, nz / 2, (byte)BlocoCasa.Ar); v.Set(0, y, nz / 2 + 1, (byte)BlocoCasa.Ar); v.Set(nx - 1, y, nz / 2, (byte)BlocoCasa.Ar); v.Set(nx - 1, y, nz / 2 + 1, (byte)BlocoCasa.Ar); }
            }
            // Ground-floor side windows go in whether or not there is a second floor.
            for (int y = 2; y <= 3; y++) { v.Set(0, y, nz / 2, (byte)BlocoCasa.Ar); v.Set(0, y, nz / 2 + 1, (byte)BlocoCasa.Ar); v.Set(nx - 1, y, nz / 2, (byte)BlocoCasa.Ar); v.Set(nx - 1, y, nz / 2 + 1, (byte)BlocoCasa.Ar); }

            // The gable is filled with the wall material, so board houses get board gables and
            // plaster houses plaster ones.
            Telhado(v, nx, nz, pe, telha, parede);

            // Às vezes, uma chaminé de pedra saindo do telhado, com a boca em viga.
            if (rng.Float() < 0.45f)
            {
                // cz is the chimney's x, two blocks in from either side, and the chimney stands on
                // z = 2..3. With pe = 5, stone runs from y 8 to 11 with a beam cap at 12.
                int cz = rng.Float() < 0.5f ? 2 : nx - 3;
                int top = pe + 1 + 3;
                for (int y = top - 1; y <= top + 2; y++) { v.Set(cz, y, 2, (byte)BlocoCasa.PedraBase); v.Set(cz, y, 3, (byte)BlocoCasa.PedraBase); }
                v.Set(cz, top + 3, 2, (byte)BlocoCasa.Viga); v.Set(cz, top + 3, 3, (byte)BlocoCasa.Viga);
            }

            casa.Altura = (pe + j + 2) * B;
            return casa;
        }

        // Telhado de duas águas ao longo de x: cada fiada sobe um bloco e recua um em z, com o oitão fechado
        // pela parede; quando as águas se encontram, a cumieira fecha em viga.
        static void Telhado(Voxels v, int nx, int nz, int pe, byte telha, byte parede)
        {
            // Row a sits at y = pe + 1 + a and spans z0 = a - 1 to z1 = nz - a, starting one block
            // past each wall. The loop stops at the first row whose slopes touch or cross.
            for (int a = 0; ; a++)
            {
                int z0 = a - 1, z1 = nz - a;
                int y = pe + 1 + a;
                // With nz = 8 the loop ends at a = 4 with a beam ridge over z 3..4. With nz = 9 it
                // ends at a = 5 on z = 4 alone.
                if (z1 - z0 <= 1)
                {
                    for (int x = -1; x <= nx; x++)
                        for (int z = Math.Max(z0, 0); z <= Math.Min(z1, nz - 1); z++)
                            v.Set(x, y, z, (byte)BlocoCasa.Viga);
                    return;
                }
                for (int x = -1; x <= nx; x++) { v.Set(x, y, z0, telha); v.Set(x, y, z1, telha); }   // as duas águas
                // The gable goes only on the end walls x = 0 and nx - 1, clipped to the footprint,
                // so the overhang rows stay open.
                for (int z = z0 + 1; z <= z1 - 1; z++)
                    if (z >= 0 && z <= nz - 1) { v.Set(0, y, z, parede); v.Set(nx - 1, y, z, parede); } // o oitão, de parede
            }
        }

        // O Armazém: um depósito grande e quase todo fechado — só a porta de carga e umas seteiras no alto.
        static Construcao Armazem(int seed)
        {
            var rng = new Rng(seed * 31 + 1733);
            int nx = rng.Int(15, 21);
            int nz = rng.Int(12, 17);
            int pe = rng.Int(7, 10);
            byte telha = rng.Float() < 0.6f ? (byte)BlocoCasa.Ardosia : (byte)BlocoCasa.Telha;
            // (nz + 3) / 2 equals the j of the other builders, so the ridge at pe + j fits.
            var v = new Voxels(-1, 0, -1, nx + 2, pe + (nz + 3) / 2 + 4, nz + 2);
            var casa = new Construcao(TipoCasa.Armazem, seed, v);

            for (int x = 0; x < nx; x++)
                for (int z = 0; z < nz; z++)
                    v.Set(x, 0, z, Borda(x, z, nx, nz) ? (byte)BlocoCasa.PedraBase : (byte)BlocoCasa.Assoalho);

            for (int y = 1; y <= pe; y++)
                for (int x = 0; x < nx; x++)
                    for (int z = 0; z < nz; z++)
                    {
                        if (!Borda(x, z, nx, nz)) continue;
                        var pulo = (x % 4 == 0 && (z == 0 || z == nz - 1)) || (z % 4 == 0 && (x == 0 || x == nx - 1));
                        v.Set(x, y, z, (pulo || y == pe) ? (byte)BlocoCasa.Viga : (byte)BlocoCasa.Tabua);
                    }

            // A porta de carga: quatro de largura e cinco de alto, no meio da fachada.
            int dx = nx / 2 - 2;
            // The four-wide door spans nx / 2 - 2..nx / 2 + 1, so nx = 18 gives 7..10.
            for (int y = 1; y <= 5; y++) for (int k = 0; k < 4; k++) v.Set(dx + k, y, 0, (byte)BlocoCasa.Ar);

            // Seteiras no alto, na frente e nos fundos.
            for (int x = 3; x < nx - 3; x += 4) { v.Set(x, pe - 1, 0, (byte)BlocoCasa.Ar); v.Set(x, pe - 1, nz - 1, (byte)BlocoCasa.Ar); }

            Telhado(v, nx, nz, pe, telha, (byte)BlocoCasa.Tabua);

            casa.Altura = (pe + (nz + 1) / 2 + 2) * B;
            return casa;
        }

        // A doca: um molhe de tábuas sobre estacas.
        static Construcao Doca(int seed)
        {
            var rng = new Rng(seed * 31 + 1889);
            int comp = rng.Int(18, 28), largo = rng.Int(5, 8);
            // The origin is at 0 with no overhang margin. x spans the width and z the length.
            var v = new Voxels(0, 0, 0, largo, 7, comp);
            // 2.5 m is five rows of 0.5 m, up to the posts on y = 4.
            var casa = new Construcao(TipoCasa.Doca, seed, v) { Altura = 2.5f };

            // Piles stand on both edges at z = 1, 5, 9 … on rows 0..2 under the deck. With comp =
            // 20 they fall at 1, 5, 9, 13 and 17.
            for (int z = 1; z < comp; z += 4)
                for (int y = 0; y < 3; y++) { v.Set(0, y, z, (byte)BlocoCasa.Viga); v.Set(largo - 1, y, z, (byte)BlocoCasa.Viga); }

            // The deck sits on row DeckY = 3, alternating plank and board by z row.
            for (int z = 0; z < comp; z++)
                for (int x = 0; x < largo; x++)
                    v.Set(x, 3, z, (z & 1) == 0 ? (byte)BlocoCasa.Assoalho : (byte)BlocoCasa.Tabua);

            for (int x = 0; x < largo; x++)
            {
                v.Set(x, 2, 0, (byte)BlocoCasa.PedraBase);     // soleira: a cabeça do molhe, em pedra
                v.Set(x, 1, 0, (byte)BlocoCasa.PedraBase);
            }

            // comp = 20 gives posts at z = 18 and 10.
            foreach (int z in new[] { comp - 2, comp / 2 })     // postes da ponta e um do meio
            {
                v.Set(0, 4, z, (byte)BlocoCasa.Viga);
                v.Set(largo - 1, 4, z, (byte)BlocoCasa.Viga);
            }
            return casa;
        }
    }
}
