using System;
using System.Collections.Generic;

namespace GameSim
{
    /// <summary>
    /// O ESTALEIRO: confere se a planta de um navio feito pelo jogador pode ir
    /// ao mar, monta a ficha do navio a partir do casco e das pecas, e passa a
    /// planta de e para RLE.
    /// </summary>
    public static class Estaleiros
    {
        /// <summary>Massa de referencia, em blocos: a ficha do navio escala
        ///  contra ela.</summary>
        public const float MassaRef = 1302f;

        /// <summary>O casco tem que ter pelo menos isso de bloco.</summary>
        public const int MinBlocos = 150;

        /// <summary>
        /// Checks run from cheapest to costliest, so the flood fill in Estanque only runs on hulls
        /// that already pass the count and proportion tests. porque is empty only when this returns
        /// true.
        /// </summary>
        public static bool Valida(PlantaNavio p, out string porque)
        {
            int n = p.ContaBlocos();
            if (n < MinBlocos) { porque = $"POUCO CASCO: {n}/{MinBlocos} BLOCOS"; return false; }

            p.Extremos(out int lo, out int hi, out _, out _, out int zLo, out int zHi);
            // Hull cells are 0.5 m, so a span from zLo=-13 to zHi=12 is 26 cells, 13 m of keel.
            float lp = (zHi - zLo + 1) * 0.5f;  // comprimento
            float bc = (hi - lo + 1) * 0.5f;    // boca
            if (lp < 6f) { porque = "CURTO DEMAIS: NAVIO PEDE 6M DE QUILHA"; return false; }
            // A 5 m beam needs at least 10 m of length.
            if (lp < bc * 2f) { porque = "LARGO DEMAIS: COMPRIMENTO >= 2X A BOCA"; return false; }
            // Toda cavidade abaixo da linha d'agua tem de ter saida pra fora,
            // ou o mar entra no casco.
            if (!Estanque(p, out porque)) return false;
            if (p.Conta(TipoPeca.Timao) != 1) { porque = "PRECISA DE 1 TIMAO"; return false; }
            if (p.Conta(TipoPeca.Leme) != 1) { porque = "PRECISA DE 1 LEME (NA POPA)"; return false; }
            if (p.Conta(TipoPeca.Ancora) != 1) { porque = "PRECISA DE 1 ANCORA"; return false; }
            int nm = p.Conta(TipoPeca.Mastro);
            if (nm < 1) { porque = "PRECISA DE PELO MENOS 1 MASTRO"; return false; }
            // O comprimento do casco limita quantos mastros ele sustenta.
            int tetoMastros = PlantaNavio.VelasSuportadas(lp);
            if (nm > tetoMastros) { porque = $"CASCO DE {lp:0}M SUSTENTA {tetoMastros} MASTRO(S)"; return false; }

            // This is the midpoint of the hull along Z, in metres, and lower Z is aft. With
            // zLo=-13 and zHi=12 it is 0, and a 13 m hull puts the rudder limit at 0 - 2.21 =
            // -2.21.
            float popa = (zLo + zHi + 1) * 0.5f * 0.5f;
            var mastrosZ = new List<float>();
            foreach (var pc in p.Pecas)
            {
                // Piece positions are in metres and Cel turns them into hull cells.
                int cx = ShipHull.Cel(pc.X), cz = ShipHull.Cel(pc.Z);
                int celY = ShipHull.Cel(pc.Y) - 1;   // a peca encosta no bloco embaixo dela
                // The rudder is the only piece allowed without a solid block under it.
                if (pc.Tipo != TipoPeca.Leme && !p.Casco.Solido(cx, celY, cz))
                { porque = Nome(pc.Tipo) + " SEM BLOCO EMBAIXO"; return false; }

                switch (pc.Tipo)
                {
                    // Taking 0.17 of the length off the midpoint gives the start of the rear
                    // third, since 1/6 of the length behind the middle is 1/3 from the stern.
                    case TipoPeca.Leme:
                        // O leme fica na popa, no terco de tras do casco.
                        if (pc.Z > popa - lp * 0.17f) { porque = "O LEME VAI NA POPA (TERCO DE TRAS)"; return false; }
                        break;
                    case TipoPeca.Timao:
                        if (pc.Z > popa) { porque = "O TIMAO FICA NA METADE DE TRAS"; return false; }
                        break;
                    case TipoPeca.Mastro:
                        // Masts must stand within 0.75 m of the centreline, with X in metres.
                        if (MathF.Abs(pc.X) > 0.75f) { porque = "MASTRO SO NO EIXO CENTRAL"; return false; }
                        mastrosZ.Add(pc.Z);
                        break;
                }
            }
            // Every pair is compared, so the order in Pecas does not matter. The count is already
            // capped by VelasSuportadas.
            for (int i = 0; i < mastrosZ.Count; i++)
                for (int j = i + 1; j < mastrosZ.Count; j++)
                    if (MathF.Abs(mastrosZ[i] - mastrosZ[j]) < 5f)
                    { porque = $"MASTROS PEDEM {5f:0}M ENTRE SI"; return false; }

            porque = "";
            return true;
        }

        /// <summary>
        /// O casco tem que ser estanque: nenhum vazio abaixo da linha d'agua
        /// pode ser alcancado pelo mar de fora sem ser tambem aberto na propria
        /// camada.
        /// </summary>
        static bool Estanque(PlantaNavio p, out string porque)
        {
            // todo vazio alcancavel do mar aberto (fora da grade)
            const int NX = 20, NY = 20, NZ = 70;
            // The grid covers x -10..9, y -6..13 and z -30..39. The +10, +6 and +30 offsets in
            // Tenta map these to array indices 0..19, 0..19 and 0..69.
            var fora = new bool[NX, NY, NZ];
            var fila = new Queue<(int x, int y, int z)>();
            void Tenta(int ix, int iy, int iz)
            {
                int a = ix + 10, b = iy + 6, c = iz + 30;
                if (a < 0 || b < 0 || c < 0 || a >= NX || b >= NY || c >= NZ) return;
                if (fora[a, b, c]) return;
                if (p.Casco.Solido(ix, iy, iz)) return;
                // The 3D flood never climbs above y=0. It can still pass from one layer at or
                // below the waterline to another.
                if (iy > 0) return;   // acima da linha d'agua nao conta
                fora[a, b, c] = true;
                fila.Enqueue((ix, iy, iz));
            }
            // Every cell on the six faces of the grid is a seed. Tenta drops the solid ones and
            // those above y=0.
            for (int x = -10; x <= 9; x++)
                for (int y = -6; y <= 13; y++) { Tenta(x, y, -30); Tenta(x, y, 39); }
            for (int x = -10; x <= 9; x++)
                for (int z = -30; z <= 39; z++) { Tenta(x, -6, z); Tenta(x, 13, z); }
            for (int y = -6; y <= 13; y++)
                for (int z = -30; z <= 39; z++) { Tenta(-10, y, z); Tenta(9, y, z); }
            while (fila.Count > 0)
            {
                var (x, y, z) = fila.Dequeue();
                Tenta(x + 1, y, z); Tenta(x - 1, y, z);
                Tenta(x, y + 1, z); Tenta(x, y - 1, z);
                Tenta(x, y, z + 1); Tenta(x, y, z - 1);
            }

            // Camada por camada abaixo da linha d'agua: o vazio que o mar
            // alcanca por fora mas nao pela propria camada e agua dentro do casco.
            var nivel = new bool[NX, NZ];
            var filaDaCamada = new Queue<(int x, int z)>();
            // Only layers y=-6..-1 are tested here. Layer y=0 takes part in the 3D flood but is
            // not checked.
            for (int y = -6; y < 0; y++)
            {
                // nivel and filaDaCamada are reused, so they are cleared for every layer.
                Array.Clear(nivel);
                filaDaCamada.Clear();
                // TentaNaCamada captures the loop's y, so each flood stays inside the current layer.
                void TentaNaCamada(int ix, int iz)
                {
                    int a = ix + 10, c = iz + 30;
                    if (a < 0 || c < 0 || a >= NX || c >= NZ) return;
                    if (nivel[a, c]) return;
                    if (p.Casco.Solido(ix, y, iz)) return;
                    nivel[a, c] = true;
                    filaDaCamada.Enqueue((ix, iz));
                }
                for (int x = -10; x <= 9; x++) { TentaNaCamada(x, -30); TentaNaCamada(x, 39); }
                for (int z = -30; z <= 39; z++) { TentaNaCamada(-10, z); TentaNaCamada(9, z); }
                while (filaDaCamada.Count > 0)
                {
                    var (x, z) = filaDaCamada.Dequeue();
                    TentaNaCamada(x + 1, z); TentaNaCamada(x - 1, z); TentaNaCamada(x, z + 1); TentaNaCamada(x, z - 1);
                }
                // An empty cell the sea reaches through another layer, but not from this layer's
                // own edges, is water inside the hull. A fully sealed void has fora false and
                // passes.
                for (int x = -10; x <= 9; x++)
                    for (int z = -30; z <= 39; z++)
                        if (!p.Casco.Solido(x, y, z) && !nivel[x + 10, z + 30] && fora[x + 10, y + 6, z + 30])
                        { porque = "FURO ABAIXO DA LINHA D'AGUA: O MAR ENTRA"; return false; }
            }
            porque = "";
            return true;
        }

        /// <summary>
        /// A ficha do navio: empuxo, aceleracao, giro, voltas do timao e vida,
        /// escalados pela massa do casco contra a massa de referencia.
        /// </summary>
        public static void Ficha(int blocos, int velas, float comprimento, out float maxThrust, out float accel,
            out float turn, out int wheelTurns, out float vidaMax)
        {
            // Mass is relative to MassaRef and floored at 0.15, so zero blocks still divide
            // safely. At 1302 blocks massa is 1, giving thrust 8 per sail, accel 0.55, turn 0.45
            // and 2 wheel turns. At 2604 blocks massa is 2, giving thrust about 5.46 per sail and
            // 3 wheel turns.
            float massa = MathF.Max(0.15f, blocos / MassaRef);
            // Zero sails count as one for thrust.
            maxThrust = 8f * MathF.Max(1f, velas) / MathF.Pow(massa, 0.55f);
            accel = 0.55f / massa;
            turn = 0.45f / MathF.Pow(massa, 0.7f);
            // Wheel turns stay between 2 and 4 whatever the mass.
            wheelTurns = Math.Clamp((int)MathF.Round(1f + massa), 2, 4);
            vidaMax = blocos;
        }

        /// <summary>O casco manda: ele e o navio. As pecas so acendem onde o
        /// dono pos.</summary>
        public static ShipSpec DaPlanta(PlantaNavio p)
        {
            p.Extremos(out int xLo, out int xHi, out int yLo, out int yHi, out int zLo, out int zHi);
            float passo = 0.5f;
            // Cells are 0.5 m, so 26 cells along Z gives 13 m and halfLen 6.5.
            float halfLen = (zHi - zLo + 1) * 0.5f * passo;
            float halfWid = (xHi - xLo + 1) * 0.5f * passo;
            int blocos = p.ContaBlocos();

            // O convés fica na altura de topo mais comum do casco.
            var alt = new Dictionary<int, int>();
            // The outermost columns in X and Z are skipped. For each inner column the candidate
            // deck height is the cell just above its highest solid block, and empty columns are
            // ignored.
            for (int ix = xLo + 1; ix < xHi; ix++)
                for (int iz = zLo + 1; iz < zHi; iz++)
                {
                    int top = int.MinValue;
                    for (int iy = yHi; iy >= yLo; iy--)
                        if (p.Casco.Solido(ix, iy, iz)) { top = iy + 1; break; }
                    if (top == int.MinValue) continue;
                    alt.TryGetValue(top, out int q); alt[top] = q + 1;
                }
            // yConv stays 3 when no inner column has a block. On a tie, the first height
            // enumerated wins.
            int yConv = 3, bestN = -1;
            foreach (var (y, n) in alt) if (n > bestN) { bestN = n; yConv = y; }
            float deckY = yConv * passo;

            int vela = p.Conta(TipoPeca.Mastro);
            Ficha(blocos, vela, (zHi - zLo + 1) * passo,
                out float empuxo, out float acel, out float giro, out int voltas, out float vidaMax);
            // This is the same mass formula as in Ficha, reused for the anchor rates.
            float massa = MathF.Max(0.15f, blocos / MassaRef);

            // HelmZ and the capstan values here are fallbacks. The wheel and anchor pieces below
            // replace them when present.
            var s = new ShipSpec
            {
                Kind = ShipKind.Custom,
                Nome = "NAVIO PROPRIO",
                HalfLen = halfLen,
                HalfWid = halfWid,
                DeckY = deckY,
                QuarterH = 0f,
                QuarterStart = -halfLen + 0.5f,
                QuarterEnd = -halfLen + 0.25f,
                HelmZ = -halfLen * 0.6f,
                MaxThrust = empuxo,
                Accel = acel,
                TurnRate = giro,
                WheelTurns = voltas,
                CapstanX = -1.5f,
                CapstanZ = -2f,
                LadderX = halfWid,
                LadderZ = 0f,
                AnchorDropRate = 0.7f / MathF.Pow(massa, 0.3f),
                AnchorRaiseRate = 0.15f / MathF.Pow(massa, 0.65f),
                Blocos = blocos,
                VidaMax = vidaMax
            };

            var mastros = new List<MastSpec>();
            foreach (var pc in p.Pecas)
            {
                switch (pc.Tipo)
                {
                    case TipoPeca.Timao:
                        s.HelmZ = pc.Z;
                        break;
                    case TipoPeca.Ancora:
                        s.CapstanX = pc.X;
                        s.CapstanZ = pc.Z;
                        break;
                    case TipoPeca.Mastro:
                        // A mast on a piece at Y=1 is 12 m tall, with its yard at 10, its nest at
                        // 10.5 and a sail 5.4 m high.
                        float altura = pc.Y + 11f;
                        mastros.Add(new MastSpec
                        {
                            Z = pc.Z,
                            Height = altura,
                            YardY = altura - 2f,
                            YardHalf = halfWid + 2f,
                            SailH = altura * 0.45f,
                            NestY = altura - 1.5f,
                            RigX = MathF.Max(1.2f, halfWid - 0.75f)
                        });
                        break;
                }
            }
            // Da proa pra popa.
            mastros.Sort((a, b) => b.Z.CompareTo(a.Z));
            // Masts and Cannons are both set before ArrumaOConves runs.
            s.Masts = mastros.ToArray();
            s.Cannons = Array.Empty<CannonSpec>();
            ShipSpec.ArrumaOConves(s);
            s.Hull = p.Casco;
            // The solid list starts with the hull's boxes, and piece solids are appended to the
            // same list.
            List<Aabb> solidos = s.Hull.ParaSolidos();
            ShipSpec.SolidosDasPecas(s, solidos);
            s.Solids = solidos.ToArray();
            return s;
        }

        /// <summary>Um bote pequeno de partida: timao, leme, ancora e um
        /// mastro.</summary>
        public static PlantaNavio Bote()
        {
            var spec = new ShipSpec();
            spec.Kind = ShipKind.Custom;
            spec.Nome = "BOTE";
            spec.HalfLen = 6.5f;
            spec.HalfWid = 2.5f;
            spec.DeckY = 1f;
            spec.QuarterH = 0.5f;
            spec.QuarterStart = -3.5f;
            spec.QuarterEnd = -4.5f;
            spec.HelmZ = -4.5f;
            spec.LadderX = 2.5f;
            spec.LadderZ = 0f;
            // The anchor piece goes at (-1, -1.5); the hull keeps its hatch clear of it.
            spec.CapstanX = -1f; spec.CapstanZ = -1.5f;
            var home = new PlantaNavio();
            var hull = ShipHull.Montar(spec);
            // Empty hull blocks are skipped, and so are blocks that fall outside the plan grid.
            for (int ix = hull.X0; ix < hull.X0 + hull.NX; ix++)
                for (int iy = hull.Y0; iy < hull.Y0 + hull.NY; iy++)
                    for (int iz = hull.Z0; iz < hull.Z0 + hull.NZ; iz++)
                    {
                        BlocoNavio b = hull.Get(ix, iy, iz);
                        if (b == BlocoNavio.Ar || !PlantaNavio.NaGrade(ix, iy, iz)) continue;
                        home.Casco.Set(ix, iy, iz, b);
                    }
            home.Pecas.Add(new PecaDaPlanta { Tipo = TipoPeca.Timao, X = 0f, Y = 1.5f, Z = -4.5f });
            // Z=-6.5 is the stern end, -HalfLen.
            home.Pecas.Add(new PecaDaPlanta { Tipo = TipoPeca.Leme, X = 0f, Y = 0f, Z = -6.5f });
            home.Pecas.Add(new PecaDaPlanta { Tipo = TipoPeca.Ancora, X = -1f, Y = 1f, Z = -1.5f });
            home.Pecas.Add(new PecaDaPlanta { Tipo = TipoPeca.Mastro, X = 0f, Y = 1f, Z = 0.5f });
            home.Versao++;
            return home;
        }

        public static PlantaNavio Preset(ShipKind k)
        {
            ShipSpec spec = ShipSpec.Of(k);
            var home = new PlantaNavio();
            var hull = ShipHull.Montar(spec);
            for (int ix = hull.X0; ix < hull.X0 + hull.NX; ix++)
                for (int iy = hull.Y0; iy < hull.Y0 + hull.NY; iy++)
                    for (int iz = hull.Z0; iz < hull.Z0 + hull.NZ; iz++)
                    {
                        BlocoNavio b = hull.Get(ix, iy, iz);
                        if (b == BlocoNavio.Ar || !PlantaNavio.NaGrade(ix, iy, iz)) continue;
                        home.Casco.Set(ix, iy, iz, b);
                    }
            // The wheel sits at quarterdeck height, DeckY plus QuarterH.
            home.Pecas.Add(new PecaDaPlanta
                { Tipo = TipoPeca.Timao, X = 0f, Y = spec.DeckY + spec.QuarterH, Z = spec.HelmZ });
            // The rudder goes at the stern end, Z=-HalfLen.
            home.Pecas.Add(new PecaDaPlanta { Tipo = TipoPeca.Leme, X = 0f, Y = 0f, Z = -spec.HalfLen });
            home.Pecas.Add(new PecaDaPlanta
                { Tipo = TipoPeca.Ancora, X = spec.CapstanX, Y = spec.DeckY, Z = spec.CapstanZ });
            // Masts are placed at X=0 whatever the spec holds, which meets the centreline rule in
            // Valida.
            foreach (var m in spec.Masts)
                home.Pecas.Add(new PecaDaPlanta { Tipo = TipoPeca.Mastro, X = 0f, Y = spec.DeckY, Z = m.Z });
            home.Versao++;
            return home;
        }

        /// <summary>
        /// O casco em faixas RLE (len,id), na ordem x,y,z.
        /// </summary>
        public static int[] Rle(PlantaNavio p)
        {
            // This scans the full 20x20x70 grid of 28000 cells, with x outermost and z innermost.
            // A grid of a single block type packs to one pair: 28000 and that id.
            var o = new List<int>();
            // cur starts at -1 so the first cell always opens a run, and nothing is emitted for
            // the empty run before it.
            int cur = -1, len = 0;
            for (int ix = -10; ix <= 9; ix++)
            for (int iy = -6; iy <= 13; iy++)
                for (int iz = -30; iz <= 39; iz++)
                {
                    int id = (int)p.Casco.Get(ix, iy, iz);
                    if (id == cur) { len++; continue; }
                    if (len > 0) { o.Add(len); o.Add(cur); }
                    cur = id; len = 1;
                }
            // Flushes the last run.
            if (len > 0) { o.Add(len); o.Add(cur); }
            return o.ToArray();
        }

        /// <summary>
        /// Reconstroi uma planta a partir do RLE e das pecas recebidas numa
        /// mensagem: mesma ordem de varredura do Rle, entao o que um grava
        /// o outro le bloco a bloco.
        /// </summary>
        public static PlantaNavio DoRle(int[] rle, float[][] pecas)
        {
            var p = new PlantaNavio();
            int ix = -10, iy = -6, iz = -30;
            void Avanca()
            {
                if (++iz > 39) { iz = -30; if (++iy > 13) { iy = -6; ix++; } }
            }
            // A trailing odd value is ignored, and a zero or negative length advances nothing.
            for (int i = 0; i + 1 < rle.Length; i += 2)
            {
                for (int k = 0; k < rle[i]; k++)
                {
                    // Runs that go past the 28000 cells are cut off. A short array leaves the rest
                    // of the grid unset.
                    if (ix > 9) break;   // passou do fim da grade
                    // Empty runs only move the cursor, and no Set is made for them.
                    if ((BlocoNavio)rle[i + 1] != BlocoNavio.Ar) p.Casco.Set(ix, iy, iz, (BlocoNavio)rle[i + 1]);
                    Avanca();
                }
            }
            // Null entries and entries without exactly four values are skipped. The type is
            // truncated from float to int.
            foreach (var q in pecas)
                if (q != null && q.Length == 4)
                    p.Pecas.Add(new PecaDaPlanta { Tipo = (TipoPeca)(int)q[0], X = q[1], Y = q[2], Z = q[3] });
            p.Versao++;
            return p;
        }

        /// <summary>
        /// As pecas como (tipo, x, y, z), no formato que o DoRle le.
        /// </summary>
        public static float[][] PecasRle(PlantaNavio p)
        {
            // Each entry is type, x, y, z, with the type stored as a float.
            var o = new float[p.Pecas.Count][];
            for (int i = 0; i < p.Pecas.Count; i++)
                o[i] = new float[] { (int)p.Pecas[i].Tipo, p.Pecas[i].X, p.Pecas[i].Y, p.Pecas[i].Z };
            return o;
        }

        /// <summary>
        /// Devolve uma copia com o casco e as pecas no meio da grade em X e Z.
        /// O Y fica como esta.
        /// </summary>
        public static PlantaNavio Recentrada(PlantaNavio p)
        {
            // With no blocks, or when already centred, the same instance comes back rather than a
            // copy.
            if (!p.Extremos(out int xLo, out int xHi, out _, out _, out int zLo, out int zHi))
                return p;
            // This moves the span to sit around -0.5, the grid's own middle. With zLo=0 and
            // zHi=25, dz is -13 and the span becomes -13..12. Integer division truncates toward
            // zero.
            int dx = -(xLo + xHi + 1) / 2, dz = -(zLo + zHi + 1) / 2;
            if (dx == 0 && dz == 0) return p;

            var q = new PlantaNavio();
            for (int ix = xLo; ix <= xHi; ix++)
                for (int iy = -6; iy <= 13; iy++)
                    for (int iz = zLo; iz <= zHi; iz++)
                    {
                        var b = p.Casco.Get(ix, iy, iz);
                        // Blocks shifted past the grid edge are dropped.
                        if (b == BlocoNavio.Ar || !PlantaNavio.NaGrade(ix + dx, iy, iz + dz)) continue;
                        q.Casco.Set(ix + dx, iy, iz + dz, b);
                    }
            // Pieces move by the same shift in metres, half a metre per cell.
            foreach (var pc in p.Pecas)
                q.Pecas.Add(new PecaDaPlanta { Tipo = pc.Tipo, X = pc.X + dx * 0.5f,
                    Y = pc.Y, Z = pc.Z + dz * 0.5f });
            q.Versao = p.Versao + 1;
            return q;
        }

        /// <summary>
        /// An unknown type gives an empty name.
        /// </summary>
        public static string Nome(TipoPeca t) => t switch
        {
            TipoPeca.Timao => "TIMAO",
            TipoPeca.Leme => "LEME",
            TipoPeca.Ancora => "ANCORA E CABRESTANTE",
            TipoPeca.Mastro => "MASTRO E VELA",
            _ => ""
        };
    }
}
