using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>
/// Planta da Superilha: vegetação viva densa — moitas, arbustos esféricos, flores de
/// pétalas coloridas, samambaias em cachos, cogumelos de hastes — além de afloramentos
/// de pedra (com veios de minério opcionais). Tudo é voxel de 12.5 cm e vira AABB.
/// </summary>
public sealed class Planta
{
    public const float B = 0.125f;              // tamanho do voxel da planta

    public readonly TipoPlanta Tipo;
    public readonly int Seed;
    public readonly Voxels V;
    public float Altura { get; private set; }   // metros

    private Planta(TipoPlanta tipo, int seed, Voxels v) { Tipo = tipo; Seed = seed; V = v; }

    public BlocoVeg Get(int ix, int iy, int iz) => (BlocoVeg)V.Get(ix, iy, iz);
    public bool Solido(int ix, int iy, int iz) => V.Solido(ix, iy, iz);

    /// <summary>Caixas de colisão da planta — só as espécies pisáveis (arbusto, pedra).</summary>
    public List<Aabb> Solidos() => (Tipo == TipoPlanta.Arbusto || Tipo == TipoPlanta.Pedra)
        ? V.ParaSolidos(B) : new List<Aabb>();

    /// <summary>Minério que esta rocha contém, e quanto (para o jogador quebrar e ganhar).</summary>
    public Minerio Minerio { get; private set; }

    public static Planta Gerar(TipoPlanta tipo, int seed, Minerio min = Minerio.Nenhum, int grau = 0)
    {
        if (tipo == TipoPlanta.Linhal) return Linhal(seed, grau);
        if (tipo == TipoPlanta.Pedra) return Pedra(seed, min);
        // This call has no optional arguments, so C# picks the private two-parameter overload over
        // this method. It does not recurse.
        return Gerar(tipo, seed);
    }

    /// <summary>
    /// Any type not listed falls back to a grass tuft.
    /// </summary>
    private static Planta Gerar(TipoPlanta tipo, int seed) => tipo switch
    {
        TipoPlanta.Flor => Flor(seed),
        TipoPlanta.Arbusto => Arbusto(seed),
        TipoPlanta.Samambaia => Samambaia(seed),
        TipoPlanta.Cogumelo => Cogumelo(seed),
        TipoPlanta.Junco => Junco(seed),
        TipoPlanta.Linhal => Linhal(seed, 0),
        TipoPlanta.Pedra => Pedra(seed, Minerio.Nenhum),
        TipoPlanta.Toco => Toco(seed),
        TipoPlanta.Ostra => Ostra(seed),
        TipoPlanta.Ninho => Ninho(seed),
        TipoPlanta.Garrafa => Garrafa(seed),
        _ => Moita(seed),
    };

    /// <summary>
    /// The box spans −raio−1..raio+1 on x and z and 0..alt+1 on y, a one-cell margin around the
    /// shape. Raio 4 gives x from −5 to 5.
    /// </summary>
    private static Voxels Caixa(int raio, int alt)
        => new(-raio - 1, 0, -raio - 1, raio * 2 + 3, alt + 2, raio * 2 + 3);

    // ---------------------------------------------------------------------
    // Moita
    // ---------------------------------------------------------------------

    private static Planta Moita(int seed)
    {
        // Each generator seeds its own Rng from the seed, so the same seed and type always give
        // the same shape. Reordering any draw changes every prop already placed.
        Rng r = new Rng(seed * 31 + 503);
        int tufos = r.Int(9, 20);
        int raio = r.Int(2, 5);
        Voxels v = Caixa(raio, 8);
        var p = new Planta(TipoPlanta.Moita, seed, v);

        int topo = 1;
        for (int t = 0; t < tufos; t++)
        {
            int tx = r.Int(-raio, raio + 1), tz = r.Int(-raio, raio + 1);
            int alt = r.Int(2, 7);
            int curva = r.Int(0, 2); // em quantas camadas o tufo abre para os lados
            for (int y = 0; y < alt; y++)
            {
                // dx is chosen again for each of the top curva layers, so a tuft's tip can zigzag
                // rather than lean.
                int dx = y >= alt - curva ? (r.Next() % 2 == 0 ? 1 : -1) : 0;
                // The top two layers of every tuft are light leaf.
                v.Set(tx + dx, y, tz, y >= alt - 2 ? (byte)BlocoVeg.FolhaClara : (byte)BlocoVeg.Folha);
            }
            if (alt > topo) topo = alt;
        }
        p.Altura = topo * B;
        return p;
    }

    // ---------------------------------------------------------------------
    // Flor
    // ---------------------------------------------------------------------

    private static Planta Flor(int seed)
    {
        Rng r = new Rng(seed * 31 + 601);
        int caules = r.Int(3, 8);
        int raio = r.Int(2, 5);
        Voxels v = Caixa(raio, 9);
        var p = new Planta(TipoPlanta.Flor, seed, v);
        BlocoVeg petala = (r.Next() % 4) switch { 0 => BlocoVeg.Petala, 1 => BlocoVeg.PetalaB, 2 => BlocoVeg.PetalaC, _ => BlocoVeg.PetalaD };
        bool cheia = r.Float() < 0.5f;   // flor cheia (várias pétalas) ou só o miolo

        int topo = 1;
        for (int c = 0; c < caules; c++)
        {
            int tx = r.Int(-raio, raio + 1), tz = r.Int(-raio, raio + 1);
            int alt = r.Int(3, 8);
            for (int y = 0; y < alt; y++) v.Set(tx, y, tz, (byte)BlocoVeg.Caule);   // caule

            // A flor no topo. O miolo é amarelo (Miolo); o resto é o anel de pétalas.
            v.Set(tx, alt, tz, (byte)petala);
            if (cheia)
            {
                v.Set(tx + 1, alt, tz, (byte)petala); v.Set(tx - 1, alt, tz, (byte)petala);
                v.Set(tx, alt, tz + 1, (byte)petala); v.Set(tx, alt, tz - 1, (byte)petala);
                // The centre is set last so Miolo replaces the petal written at the same cell
                // above. Swapping the order would hide the pollen.
                v.Set(tx, alt, tz, (byte)BlocoVeg.Miolo);
            }
            // The flower head sits at y = alt, so the height counts one row above the stem.
            if (alt + 1 > topo) topo = alt + 1;
        }

        // rosetas de folha rasteira, para a planta não ficar só no caule
        for (int r0 = 0; r0 < 6; r0++)
        {
            int tx = r.Int(-raio, raio + 1), tz = r.Int(-raio, raio + 1);
            // r.Int(1, 3) sits in the loop condition, so it is drawn again on every pass. Moving
            // it out changes the height and every later draw for the same seed.
            for (int y = 0; y < r.Int(1, 3); y++) v.Set(tx, y, tz, (byte)BlocoVeg.Folha);
        }

        p.Altura = topo * B;
        return p;
    }

    // ---------------------------------------------------------------------
    // Arbusto
    // ---------------------------------------------------------------------

    private static Planta Arbusto(int seed)
    {
        Rng r = new Rng(seed * 31 + 401);
        int raio = r.Int(4, 8);
        int alt = r.Int(5, 10);
        Voxels v = Caixa(raio, alt);
        var p = new Planta(TipoPlanta.Arbusto, seed, v) { Altura = (alt + 1) * B };
        bool frutos = r.Float() < 0.35f;

        // tronco curto no centro
        for (int y = 0; y <= 2; y++) v.Set(0, y, 0, (byte)BlocoVeg.Caule);

        // copa: elipsoide de folhas, com frutas soltas (os alimentos da ilha)
        for (int x = -raio; x <= raio; x++)
        for (int z = -raio; z <= raio; z++)
        for (int y = 1; y <= alt; y++)
        {
            // a copa estreita um pouco no topo e tem um vão na base (passa-se por baixo)
            float nx = (float)x / raio, nz = (float)z / raio;
            // g is the vertical coordinate centred at 55% of alt. For alt 8 the centre is at y
            // 4.4, so y 1 gives about -0.77 and y 8 about 0.82.
            float g = (y - alt * 0.55f) / (alt * 0.55f);
            float d = nx * nx + g * g + nz * nz;
            if (d > 1.0f) continue;
            // Beyond d 0.45 a cell is dropped with probability (d - 0.45) × 150 percent. That is
            // about 52% at d 0.8 and 82% at the surface.
            if (d > 0.45f && r.Next() % 100 < (d - 0.45f) * 150f) continue;  // borda irregular
            BlocoVeg pyt = r.Next() % 5 == 0 ? BlocoVeg.FolhaEsc : BlocoVeg.Folha;   // folhas, com algumas escuras soltas
            // Fruit appears only in the outer shell (d above 0.6), about one leaf cell in 22, and
            // only on bushes that rolled frutos.
            if (frutos && d > 0.6f && r.Next() % 22 == 0) pyt = BlocoVeg.Fruto;     // fruto suculento
            v.Set(x, y, z, (byte)pyt);
        }
        return p;
    }

    // ---------------------------------------------------------------------
    // Samambaia (cacho de fronds)
    // ---------------------------------------------------------------------

    private static Planta Samambaia(int seed)
    {
        Rng r = new Rng(seed * 31 + 809);
        int fronds = r.Int(4, 8);
        int comprimento = r.Int(4, 8);      // comprimento de cada frond, em voxels
        Voxels v = Caixa(comprimento, comprimento);
        var p = new Planta(TipoPlanta.Samambaia, seed, v);
        float azimute = r.Float() * 6.2831855f;

        int topo = 1;
        for (int f = 0; f < fronds; f++)
        {
            // Fronds are spread evenly around the full circle from a random start, then nudged by
            // 0.3 rad times Sinal.
            float a = azimute + f * 6.2831855f / fronds + r.Sinal() * 0.3f;
            float sx = MathF.Sin(a), sz = MathF.Cos(a);
            int comp = comprimento - r.Int(0, 2);

            // haste arqueada: a ponta cai, como numa samambaia de verdade
            for (int n0 = 0; n0 <= comp; n0++)
            {
                float u = (float)n0 / comp;
                int cx = (int)MathF.Round(sx * n0);
                int cz = (int)MathF.Round(sz * n0);
                // The arc is comp × (1.15u − 0.75u²). It peaks near u 0.77 at about 0.44 × comp
                // and ends at 0.4 × comp, so the tip droops. For comp 7 the tip lands at y 3.
                int cy = (int)MathF.Round(comp * (1.15f * u - 0.75f * u * u));
                byte cor = n0 < 2 ? (byte)BlocoVeg.Caule : (byte)BlocoVeg.FolhaEsc;

                v.Set(cx, cy, cz, cor);
                // pínulas: um par de lóbulos de cada lado da haste
                if (n0 >= 2 && n0 < comp)
                {
                    // (−sz, sx) is perpendicular to the stem direction (sx, sz), so the two
                    // leaflets sit on opposite sides of it.
                    v.Set(cx + (int)MathF.Round(-sz), cy, cz + (int)MathF.Round(sx), (byte)BlocoVeg.Folha);
                    v.Set(cx - (int)MathF.Round(-sz), cy, cz - (int)MathF.Round(sx), (byte)BlocoVeg.Folha);
                }
                if (cy > topo) topo = cy;
            }
        }
        // topo is the highest row index, so one is added to get a height.
        p.Altura = (topo + 1) * B;
        return p;
    }

    // ---------------------------------------------------------------------
    // Cogumelo (hastes com chapéu)
    // ---------------------------------------------------------------------

    private static Planta Cogumelo(int seed)
    {
        Rng r = new Rng(seed * 31 + 907);
        int caules = r.Int(2, 6);
        Voxels v = Caixa(6, 10);
        var p = new Planta(TipoPlanta.Cogumelo, seed, v);
        BlocoVeg chapeu = (r.Next() % 3) switch { 0 => BlocoVeg.Chapeu, 1 => BlocoVeg.ChapeuB, _ => BlocoVeg.ChapeuC };

        int topo = 1;
        for (int c = 0; c < caules; c++)
        {
            int cx = r.Int(-3, 4), cz = r.Int(-3, 4);
            int haste = r.Int(2, 7);
            int raio = r.Int(1, 4);   // chapéu

            for (int y = 0; y < haste; y++) v.Set(cx, y, cz, (byte)BlocoVeg.Tronco);   // estipe parda
            for (int x = -raio; x <= raio; x++)
                for (int z = -raio; z <= raio; z++)
                    if (x * x + z * z <= raio * raio)
                    {
                        v.Set(cx + x, haste, cz + z, (byte)chapeu);          // chapéu raso
                        // The skirt hangs under the ring where x² + z² exceeds (raio − 1)². With
                        // raio 1 that is every cell except the centre.
                        if (x * x + z * z > (raio - 1) * (raio - 1))
                            v.Set(cx + x, haste - 1, cz + z, (byte)chapeu);  // saia no contorno, para tapar a estipe
                    }
            if (raio > 1) v.Set(cx, haste + 1, cz, (byte)chapeu);            // mamilo alto
            // Two above the stem covers the cap row and the nub at haste + 1.
            if (haste + 2 > topo) topo = haste + 2;
        }
        p.Altura = topo * B;
        return p;
    }

    // ---------------------------------------------------------------------
    // Junco (feixes de hastes de folha longa)
    // ---------------------------------------------------------------------

    private static Planta Junco(int seed)
    {
        Rng r = new Rng(seed * 31 + 1103);
        int hastes = r.Int(6, 14);
        int raio = r.Int(2, 5);
        const int alt = 16;
        Voxels v = Caixa(raio, alt);
        var p = new Planta(TipoPlanta.Junco, seed, v);

        int topo = 1;
        for (int h = 0; h < hastes; h++)
        {
            int cx = r.Int(-raio, raio + 1), cz = r.Int(-raio, raio + 1);
            int comp = r.Int(7, 15);
            // o junco faz uma curva leve em direção a um lado
            int curva = r.Int(-1, 2), curvaZ = r.Int(-1, 2);
            for (int n0 = 0; n0 < comp; n0++)
            {
                float u = (float)n0 / comp;
                v.Set(cx + (int)MathF.Round(curva * u * u), n0,
                      cz + (int)MathF.Round(curvaZ * u * u), (byte)BlocoVeg.Caule);
            }
            // pouco mais da metade das hastes tem ponta de semente
            if (r.Float() < 0.55f)
                for (int o = comp; o < comp + 3; o++)
                    v.Set(cx + curva, o, cz + curvaZ, (byte)BlocoVeg.Espiga);
            // The three seed-tip rows count toward the height even on stems that got no tip.
            if (comp + 3 > topo) topo = comp + 3;
        }
        p.Altura = topo * B;
        return p;
    }

    // ---------------------------------------------------------------------
    // Linhal — a própria planta de linho. Espiga de cápsulas cheias de semente.
    // Cresce por graus: quanto maior o grau, mais hastes e melhor a cápsula.
    // ---------------------------------------------------------------------

    private static Planta Linhal(int seed, int grau = 0)
    {
        // Grades above 4 grow exactly like grade 4, and negative grades like grade 0.
        int g = System.Math.Clamp(grau, 0, 4);
        Rng r = new Rng(seed * 31 + 4409);
        int hastes = r.Int(9, 18) + g * 3;         // mais brotos e mais altos em touceiras velhas
        int raio = r.Int(2, 5);
        Voxels v = Caixa(raio, 18 + g);
        var p = new Planta(TipoPlanta.Linhal, seed, v);
        // Grades 0 and 1 share the same capsule block.
        BlocoVeg capsula = g switch { 0 => BlocoVeg.Petala, 1 => BlocoVeg.Petala, 2 => BlocoVeg.CapsulaMedia, 3 => BlocoVeg.CapsulaBoa, _ => BlocoVeg.CapsulaNobre };
        int topo = 1;

        for (int h = 0; h < hastes; h++)
        {
            int cx = r.Int(-raio, raio + 1), cz = r.Int(-raio, raio + 1);
            int comp = r.Int(9, 17) + g;            // caules mais altos com o grau

            int curva = r.Int(0, 2) - (r.Float() < 0.5f ? 1 : 0);   // o linho curva um pouco para um lado
            for (int i = 0; i < comp; i++)
            {
                float u = (float)i / comp;
                v.Set(cx + (int)MathF.Round(curva * u * u), i, cz, (byte)BlocoVeg.Caule);
            }

            int topoHaste = comp;
            // Capsule chance rises by 4 points per grade: 82% at grade 0, 98% at grade 4.
            if (r.Float() < 0.82f + g * 0.04f)       // em plantas velhas quase toda haste dá cápsula
            {
                v.Set(cx + curva, comp, cz, (byte)capsula);
                // as melhores plantas dão a cápsula em dupla, grande
                if (g >= 3) { v.Set(cx + curva, comp + 1, cz, (byte)capsula); topoHaste = comp + 1; }
            }
            // topo is one past the highest filled row, so a doubled capsule raises the height by
            // one more voxel.
            if (topoHaste + 1 > topo) topo = topoHaste + 1;
        }
        p.Altura = topo * B;
        return p;
    }

    // ---------------------------------------------------------------------
    // Pedra (rocha, com veios de minério se for o caso)
    // ---------------------------------------------------------------------

    private static Planta Pedra(int seed, Minerio min)
    {
        Rng r = new Rng(seed * 31 + 701);
        int raio = r.Int(3, 8);
        int alt = r.Int(2, raio + 2);            // baixa e larga
        Voxels v = Caixa(raio, alt);
        var p = new Planta(TipoPlanta.Pedra, seed, v) { Altura = (alt + 1) * B, Minerio = min };

        for (int x = -raio; x <= raio; x++)
        for (int z = -raio; z <= raio; z++)
        for (int y = 0; y <= alt; y++)
        {
            // The 0.4 and 0.6 slack keeps the cells at x = ±raio and y = alt inside the ellipsoid.
            // Without it the rock loses its outer ring and top.
            float nx = x / (raio + 0.4f), nz = z / (raio + 0.4f), ny = y / (alt + 0.6f);
            if (nx * nx + ny * ny + nz * nz > 1f) continue;
            // Roughly one cell in 11 is left empty as a hole.
            if (r.Next() % 11 == 0) continue;   // cavidades
            v.Set(x, y, z, r.Next() % 3 == 0 ? (byte)BlocoVeg.Pedra : (byte)BlocoVeg.PedraEsc);
        }

        // Veins run after the body is filled because they only repaint solid cells.
        if (min != Minerio.Nenhum) Veios(v, ref r, raio, alt, min);

        return p;
    }

    /// <summary>Veios de minério: caminhadas aleatórias por dentro da rocha, pintando o bloco.</summary>
    private static void Veios(Voxels v, ref Rng r, int raio, int alt, Minerio min)
    {
        byte mi = (byte)Minerios.Veio(min);
        float riq = Minerios.Riqueza(min);
        // Filament count is riq × 14 truncated, never below one. Riqueza 0.5 gives 7.
        int filamentos = System.Math.Max(1, (int)(riq * 14f));
        for (int f = 0; f < filamentos; f++)
        {
            int x = r.Int(-raio, raio + 1), y = r.Int(0, alt + 1), z = r.Int(-raio, raio + 1);
            // An empty cell does not use up a filament, because f is stepped back and the pick is
            // retried. Each miss has a 2% chance to break, which ends all remaining filaments and
            // not just this one. This keeps the loop finite when the rock has few solid cells.
            if (!v.Solido(x, y, z)) { f--; if (r.Float() < 0.02f) break; continue; }
            int passos = r.Int(2, 7);
            for (int s = 0; s < passos; s++)
            {
                // Only cells that are already solid get the ore block, so a walk that leaves the
                // rock or enters a cavity never adds voxels.
                if (v.Solido(x, y, z)) v.Set(x, y, z, mi);
                switch (r.Next() % 6)
                {
                    case 0: x++; break; case 1: x--; break;
                    case 2: y++; break; case 3: y--; break;
                    case 4: z++; break; default: z--; break;
                }
            }
        }
    }

    // ---------------------------------------------------------------------
    // Ostra (concha rasa, quase sempre com pérola)
    // ---------------------------------------------------------------------

    private static Planta Ostra(int seed)
    {
        Rng r = new Rng(seed * 31 + 2203);
        const int lado = 4, alt = 4;
        Voxels v = Caixa(lado, alt);
        var p = new Planta(TipoPlanta.Ostra, seed, v);

        int cx = r.Int(2, 5);
        int cz = r.Int(2, 4);

        // Base mais larga.
        for (int x = -cx; x <= cx; x++)
            for (int z = -cz; z <= cz; z++)
            {
                float u = (float)(x * x) / (cx * cx) + (float)(z * z) / (cz * cz);
                if (u > 1.05f) continue;
                v.Set(x, 0, z, (byte)BlocoVeg.Concha);
                if (u > 0.55f) v.Set(x, 1, z, (byte)BlocoVeg.Concha);
            }

        // Nervuras internas da concha.
        int costelas = r.Int(0, 4);
        for (int k = 0; k < costelas; k++)
        {
            int x = r.Int(-cx, cx + 1);
            for (int z = -cz; z <= cz; z++)
                if ((float)(x * x) / (cx * cx) + (float)(z * z) / (cz * cz) <= 1.05f)
                    v.Set(x, 1, z, (byte)BlocoVeg.Concha);
        }

        // Pérola perto do centro, na maior parte das ostras.
        if (r.Float() > 0.2f)
        {
            int px = r.Int(-1, 2);
            int pz = r.Int(-1, 2);
            v.Set(px, 1, pz, (byte)BlocoVeg.Perola);
        }

        // Parede de trás, em camadas.
        int paredes = r.Int(1, 4);
        for (int i = 0; i < paredes; i++)
        {
            int y = 2 + i;
            for (int x = -cx; x <= cx; x++)
                if ((float)(x * x) / (cx * cx) <= 1.05f)
                    v.Set(x, y, -cz, (byte)BlocoVeg.Concha);
        }
        p.Altura = (2 + paredes) * B;

        return p;
    }

    // ---------------------------------------------------------------------

    /// <summary>Ninho: base redonda de borda alta, com pelotas no meio.</summary>
    private static Planta Ninho(int seed)
    {
        Rng r = new Rng(seed * 31 + 2309);
        const int lado = 4, alt = 4;
        Voxels v = Caixa(lado, alt);
        var p = new Planta(TipoPlanta.Ninho, seed, v)
        {
            Altura = 3 * B,
        };

        // Base redonda, com a borda mais alta.
        int raio = r.Int(8, 15);
        int cel = r.Int(1, 3);
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++)
            {
                int d = x * x + z * z;
                // Here raio is compared with a squared distance, not a distance. With raio 8 the
                // disc reaches about 2.8 cells, and x and z never leave -3..3 whatever raio is.
                if (d <= raio)
                {
                    v.Set(x, 0, z, (byte)BlocoVeg.Ninho);
                    // Integer division: with raio 9 the raised rim starts at d >= 4.
                    if (d >= raio / 2)
                        for (int y = 1; y <= cel; y++) v.Set(x, y, z, (byte)BlocoVeg.Ninho);
                }
            }

        // Pelotas no meio do ninho.
        Span<(int, int)> caras = stackalloc (int, int)[]
        {
            (0, 0), (1, -1), (-1, 1), (1, 1),
        };
        int qtd = r.Int(1, 5);
        for (int i = 0; i < qtd; i++)
        {
            // caras has four entries, so qtd must never exceed four or the Span indexer throws.
            var (x, z) = caras[i];
            v.Set(x, 1, z, (byte)BlocoVeg.Ovo);
            if (i == 0) v.Set(x, 2, z, (byte)BlocoVeg.Ovo);
        }

        return p;
    }

    /// <summary>Garrafa deitada no chão: corpo, gargalo, às vezes rolha, e o conteúdo por dentro.</summary>
    private static Planta Garrafa(int seed)
    {
        Rng r = new Rng(seed * 31 + 2411);
        const int lado = 5, alt = 4;
        Voxels v = Caixa(lado, alt);
        var p = new Planta(TipoPlanta.Garrafa, seed, v)
        {
            Altura = 2 * B,
        };

        // Corpo da garrafa.
        int comp = r.Int(4, 8);
        int larg = r.Float() < 0.5f ? 2 : 1;
        // The body runs from x = −comp + 1 to 2, which is comp + 2 cells. Comp 4 gives x −3..2.
        for (int x = -comp + 1; x <= 2; x++)
            for (int z = 0; z <= larg; z++)
            {
                v.Set(x, 0, z, (byte)BlocoVeg.Vidro);
                v.Set(x, 1, z, (byte)BlocoVeg.Vidro);
            }

        // Gargalo.
        int raizes = r.Int(1, 3);
        for (int i = 0; i < raizes; i++)
        {
            v.Set(3 + i, 0, 0, (byte)BlocoVeg.Vidro);
            v.Set(3 + i, 0, 1, (byte)BlocoVeg.Vidro);
        }

        // Rolha, às vezes.
        if (r.Float() < 0.65f)
        {
            // The cork sits right after the last neck cell.
            v.Set(3 + raizes, 0, 0, (byte)BlocoVeg.Casca);
            v.Set(3 + raizes, 0, 1, (byte)BlocoVeg.Casca);
        }

        // Conteúdo por dentro.
        int gomos = r.Int(1, 4);
        Span<(int, int, int)> lugares = stackalloc (int, int, int)[]
        {
            (-1, 1, 0), (0, 1, 1), (-2, 1, 0),
        };
        // The second bound caps the contents at the three listed slots.
        for (int i = 0; i < gomos && i < lugares.Length; i++)
        {
            var (x, y, z) = lugares[i];
            v.Set(x, y, z, (byte)BlocoVeg.Papel);
        }

        return p;
    }

    // ---------------------------------------------------------------------
    // Toco (tronco cortado rente ao chão), com raízes em volta.
    // ---------------------------------------------------------------------

    private static Planta Toco(int seed)
    {
        Rng r = new Rng(seed * 31 + 1301);
        int raio = r.Int(2, 5);
        int alt = r.Int(2, 6);                    // 2..5 · bem rasos
        // Radius plus two leaves room for roots that reach raio + 2 from the centre.
        Voxels v = Caixa(raio + 2, alt + 4);      // folga para as raízes em volta
        var p = new Planta(TipoPlanta.Toco, seed, v) { Altura = (alt + 1) * B };

        // O toco é a coroa de um tronco que foi serrado: a seiva aparece no topo, escura.
        for (int x = -raio; x <= raio; x++)
            for (int z = -raio; z <= raio; z++)
                if (x * x + z * z <= raio * raio)
                {
                    for (int y = 0; y <= alt; y++) v.Set(x, y, z, (byte)BlocoVeg.Casca);
                    // The sap disc overwrites the top layer of the trunk, so it must come after
                    // the column fill. A rim one cell wide keeps the bark colour.
                    if (x * x + z * z <= (raio - 1) * (raio - 1))
                        v.Set(x, alt, z, (byte)BlocoVeg.Cerne);
                }

        // raízes que saem do toco pelo chão
        for (int n0 = 0; n0 < r.Int(2, 5); n0++)
        {
            // The root count in the loop condition above is also drawn again on each pass, so each
            // pass consumes one extra number before this azimuth.
            float azimute = r.Float() * 6.2831855f;
            for (int i = raio; i <= raio + 2; i++)
                v.Set((int)MathF.Round(MathF.Sin(azimute) * i), 0,
                      (int)MathF.Round(MathF.Cos(azimute) * i), (byte)BlocoVeg.Casca);
        }
        return p;
    }
}

public sealed class PecaDaPlanta
{
    public TipoPeca Tipo;
    public float X, Y, Z;               // metros, a partir do convés
}

public sealed class PlantaNavio
{
    public const float B = 1f / 2f;
    /// <summary>
    /// Both ends of each range are inside the grid.
    /// </summary>
    public const int GX0 = -10, GX1 = 9, GY0 = -6, GY1 = 13, GZ0 = -30, GZ1 = 39;
    public int Versao;                   // sobe a cada mudança

    /// <summary>Se o índice de célula está dentro da grade do casco.</summary>
    public static bool NaGrade(int ix, int iy, int iz)
        => ix >= GX0 && ix <= GX1 && iy >= GY0 && iy <= GY1 && iz >= GZ0 && iz <= GZ1;

    /// <summary>
    /// Sizes come from the inclusive bounds: 20 × 20 × 70 cells at 0.5 m, so 10 × 10 × 35 m.
    /// </summary>
    public readonly ShipHull Casco = new ShipHull(GX0, GY0, GZ0, GX1 - GX0 + 1, GY1 - GY0 + 1, GZ1 - GZ0 + 1);
    public readonly List<PecaDaPlanta> Pecas = new();

    public int ContaBlocos()
    {
        int n = 0;
        for (int ix = GX0; ix <= GX1; ix++) for (int iy = GY0; iy <= GY1; iy++) for (int iz = GZ0; iz <= GZ1; iz++)
            if (Casco.Solido(ix, iy, iz)) n++;
        return n;
    }

    /// <summary>Caixa que envolve os blocos sólidos (nos eixos de B), em índice de grade.</summary>
    public bool Extremos(out int x0, out int x1, out int y0, out int y1, out int z0, out int z1)
    {
        // The sentinels stay in place when no cell is solid, which is what makes the return value
        // false.
        x0 = y0 = z0 = int.MaxValue; x1 = y1 = z1 = int.MinValue;
        for (int ix = GX0; ix <= GX1; ix++) for (int iy = GY0; iy <= GY1; iy++) for (int iz = GZ0; iz <= GZ1; iz++)
            if (Casco.Solido(ix, iy, iz))
            {
                if (ix < x0) x0 = ix; if (ix > x1) x1 = ix;
                if (iy < y0) y0 = iy; if (iy > y1) y1 = iy;
                if (iz < z0) z0 = iz; if (iz > z1) z1 = iz;
            }
        // False means an empty hull, and then the out values are not a real box.
        return x1 >= x0;
    }

    /// <summary>Comprimento do casco, em metros (eixo z, popa a proa)</summary>
    public float Comprimento => Extremos(out _, out _, out _, out _, out int z0, out int z1) ? (z1 - z0 + 1) * B : 0f;

    /// <summary>Boca, a largura maior, em metros</summary>
    public float Boca => Extremos(out int x0, out int x1, out _, out _, out _, out _) ? (x1 - x0 + 1) * B : 0f;

    public int Conta(TipoPeca t) { int n = 0; foreach (var p in Pecas) if (p.Tipo == t) n++; return n; }

    public const float VaoEntreMastros = 5f;       // metros entre os dois mastros

    /// <summary>Quantas velas cabem num navio desse comprimento. Uma embarcação pequena leva uma.</summary>
    public static int VelasSuportadas(float comprimento)
        => comprimento < 14f ? 1 : comprimento < 24f ? 2 : 3;
}
