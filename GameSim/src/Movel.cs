/*
 * Builds furniture models as small voxel grids. Gerar dispatches on the furniture type to one
 * builder per shape. Each builder sizes a grid with Caixa, creates the Movel and writes numbered
 * cell values; a later write at the same cell replaces an earlier one. Shapes that vary draw from
 * an Rng seeded with seed times 31 plus a per-shape constant. MovelPosto is the placement record
 * that Mobiliador produces.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

public readonly struct MovelPosto
{
    public readonly TipoMovel Tipo;
    public readonly int Seed;
    public readonly Vector3 PosLocal;
    public readonly int YawQ;           // 0..3

    public MovelPosto(TipoMovel t, int seed, Vector3 p, int yawQ)
    {
        Tipo = t;
        Seed = seed;
        PosLocal = p;
        // Masking with 3 wraps any quarter count into 0..3: 5 becomes 1 and -1 becomes 3.
        YawQ = yawQ & 3;
    }
}

public sealed class Movel
{
    public const float B = 0.125f;

    public readonly TipoMovel Tipo;
    public readonly int Seed;
    public readonly Voxels V;

    private Movel(TipoMovel t, int seed, Voxels v)
    { Tipo = t; Seed = seed; V = v; }

    public List<Aabb> Solidos() => V.ParaSolidos(B, null);

    // Caixa do modelo: X e Z centrados na origem, Y do chão para cima.
    private static Voxels Caixa(int mx, int alt, int mz)
        => new(-mx, 0, -mz, mx * 2 + 1, alt + 1, mz * 2 + 1);

    /// <summary>
    /// Any type without its own arm, MesaMapas included, falls through to the map table.
    /// </summary>
    public static Movel Gerar(TipoMovel t, int seed) => t switch
    {
        TipoMovel.Bau => Bau(seed),
        TipoMovel.Barril => Barril(seed),
        TipoMovel.Rede => Rede(seed),
        TipoMovel.Balcao => Balcao(seed),
        TipoMovel.Tamborete => Tamborete(seed),
        TipoMovel.MesaRedonda => MesaRedonda(seed),
        TipoMovel.Estante => Estante(seed),
        TipoMovel.Bigorna => Bigorna(seed),
        TipoMovel.Forja => Forja(seed),
        TipoMovel.CavaleteArmas => Cavalete(seed),
        TipoMovel.Manequim => Manequim(seed),
        TipoMovel.Cama => Cama(seed),
        TipoMovel.Serraria => Serraria(seed),
        TipoMovel.Bancada => Bancada(seed),
        TipoMovel.MesaCostura => MesaCostura(seed),
        TipoMovel.Fogueira => Fogueira(seed),
        TipoMovel.MesaMissoes => MesaMissoes(seed),
        _ => MesaMapas(seed),
    };

    private static Movel Fogueira(int seed)
    {
        var v = Caixa(4, 3, 4);
        var m = new Movel(TipoMovel.Fogueira, seed, v);

        // Places eight stones on a circle of radius 3.4, rounded to cells: i 0 lands on (0, 3) and
        // i 1 on (2, 2). Stones with even indices get a second cell on top.
        for (int i = 0; i < 8; i++)               // roda de pedra baixa
        {
            float a = i * MathF.PI * 2f / 8;
            int x = (int)MathF.Round(MathF.Sin(a) * 3.4f);
            int z = (int)MathF.Round(MathF.Cos(a) * 3.4f);
            v.Set(x, 0, z, 1);
            if ((i & 1) == 0) v.Set(x, 1, z, 1);
        }

        // The X log lies at y 0 and the Z log at y 1, so they cross at the center without sharing
        // a cell.
        for (int x = -2; x <= 2; x++) v.Set(x, 0, 0, 4);     // duas toras cruzadas
        for (int z = -2; z <= 2; z++) v.Set(0, 1, z, 4);

        // These writes replace one log cell, (1, 0, 0), and add two new cells beside and above the
        // center.
        v.Set(0, 0, 1, 9); v.Set(1, 0, 0, 9); v.Set(0, 2, 0, 9); // calor
        return m;
    }

    private static Movel Serraria(int seed)
    {
        var v = Caixa(7, 8, 5);
        var m = new Movel(TipoMovel.Serraria, seed, v);

        // The top spans the whole 15 by 11 footprint at y 4 and rests on four legs set one cell in
        // from the corners.
        for (int x = -7; x <= 7; x++)              // mesa longa posta
            for (int z = -5; z <= 5; z++) v.Set(x, 4, z, 3);
        foreach (var (px, pz) in new[] { (-6, -4), (6, -4), (-6, 4), (6, 4) })
            for (int y = 0; y < 4; y++) v.Set(px, y, pz, 4);

        for (int y = 5; y <= 8; y++)                 // moldura do serrote
            for (int x = -2; x <= 2; x++)
                if (x * x + (y - 6) * (y - 6) * 2 <= 8) v.Set(x, y, 0, 10);
        for (int x = -4; x <= -1; x++)               // braço
            for (int z = 3; z <= 5; z++) v.Set(x, 5, z, 4);

        return m;
    }

    private static Movel Bancada(int seed)
    {
        var v = Caixa(6, 8, 4);
        var m = new Movel(TipoMovel.Bancada, seed, v);

        for (int x = -6; x <= 6; x++)              // mesa larga posta
            for (int z = -4; z <= 4; z++) v.Set(x, 4, z, 3);
        foreach (var (px, pz) in new[] { (-5, -3), (5, -3), (-5, 3), (5, 3) })
            for (int y = 0; y < 4; y++) v.Set(px, y, pz, 4);

        v.Set(-5, 5, 0, 10); v.Set(-4, 5, 0, 10);
        for (int x = 0; x <= 4; x += 2)
        {
            v.Set(x, 5, 4, 10);
            v.Set(x, 6, 4, 4);
        }
        return m;
    }

    private static Movel MesaCostura(int seed)
    {
        var v = Caixa(6, 7, 4);

        for (int x = -6; x <= 6; x++)                 // tampo
            for (int z = -4; z <= 4; z++) v.Set(x, 4, z, 3);
        foreach (var (px, pz) in new[] { (-5, -3), (5, -3), (-5, 3), (5, 3) })       // pernas
            for (int y = 0; y < 4; y++) v.Set(px, y, pz, 4);

        for (int x = -4; x <= 1; x++)                 // tecido aberto
            for (int z = -3; z <= 2; z++) v.Set(x, 5, z, 12);

        // Three single cells with values 15, 16 and 17 sit on the top outside the cloth area, with
        // the 16 stacked on the 15.
        v.Set(4, 5, -2, 15);
        v.Set(4, 6, -2, 16);
        v.Set(3, 5, 1, 17);

        return new Movel(TipoMovel.MesaCostura, seed, v);
    }

    private static Movel MesaMapas(int seed)
    {
        var v = Caixa(7, 8, 5);
        var m = new Movel(TipoMovel.MesaMapas, seed, v);
        // Legs at (±5, ±3) stand from y 0 to 4, and the top at y 5 covers the whole 15 by 11
        // footprint.
        for (int dx = -1; dx <= 1; dx += 2)
            for (int dz = -1; dz <= 1; dz += 2)
                for (int y = 0; y < 5; y++) v.Set(5 * dx, y, 3 * dz, 4);
        for (int x = -7; x <= 7; x++)
            for (int z = -5; z <= 5; z++) v.Set(x, 5, z, 3);
        return m;
    }

    private static Movel MesaMissoes(int seed)
    {
        var rng = new Rng(seed * 31 + 3307);
        var v = Caixa(5, 12, 4);
        var m = new Movel(TipoMovel.MesaMissoes, seed, v);
        foreach (int dx in new[] { -1, 1 })
            for (int y = 0; y < 6; y++)
                for (int dz = -1; dz <= 1; dz++) v.Set(dx * 3, y, dz, 4);
        for (int x = -4; x <= 4; x++)                 // tampo em degraus
            for (int z = -2; z <= 2; z++)
                v.Set(x, 6 + (z + 2) / 2, z, 3);
        for (int x = -4; x <= 4; x++)                 // placa
            for (int y = 8; y <= 11; y++) v.Set(x, y, -3, 3);
        for (int i = 0; i < 3; i++)
        {
            // Three 3 by 2 patches land on the face z -2, next to the board at z -3, at random
            // offsets that may overlap one another.
            int ox = rng.Int(-3, 1), oy = rng.Int(8, 10);
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 2; y++) v.Set(ox + x, oy + y, -2, 13);
        }
        v.Set(-4, 8, 1, 4); v.Set(-4, 9, 1, 9);
        return m;
    }

    private static Movel Barril(int seed)
    {
        var v = Caixa(3, 7, 3);
        var m = new Movel(TipoMovel.Barril, seed, v);

        for (int y = 0; y <= 6; y++)
        {
            // Ends use radius 2.6 and the body 3.2. A cell is kept within r + 0.4 and counts as
            // shell beyond r - 0.9. For the body that keeps distances 2.3 to 3.6, so (3, 0) and
            // (2, 2) stay while (1, 1) and (3, 2) are dropped.
            float r = y == 0 || y == 6 ? 2.6f : 3.2f;
            bool fita = y == 1 || y == 5;
            for (int x = -3; x <= 3; x++)
                for (int z = -3; z <= 3; z++)
                {
                    float d = MathF.Sqrt(x * x + z * z);
                    if (d > r + 0.4f) continue;
                    bool casca = d > r - 0.9f;
                    if (y > 0 && y < 6 && !casca) continue;   // oco por dentro
                    // Layers 1 and 5 write 10 on their shell, layer 6 writes 4, and every other
                    // layer writes 3.
                    v.Set(x, y, z, fita && casca ? (byte)10 : y == 6 ? (byte)4 : (byte)3);
                }
        }
        return m;
    }

    private static Movel Bau(int seed)
    {
        var rng = new Rng(seed * 31 + 3109);
        int comp = rng.Int(4, 6);
        var v = Caixa(comp, 7, 3);
        var m = new Movel(TipoMovel.Bau, seed, v);

        for (int x = -comp; x <= comp; x++)
            for (int y = 0; y <= 5; y++)
                for (int z = -3; z <= 3; z++)
                {
                    // Tampo abaulado nas duas pontas.
                    bool curva = y >= 4 && Math.Abs(z) == 3 - (y - 4);
                    // Rows 4 and 5 keep only the cells where |z| equals 3 and 2 respectively;
                    // everything below them is a solid block.
                    if (y >= 4 && !curva) continue;
                    // Every fourth column, starting one in from -comp, gets value 4: with comp 4
                    // that is x -3 and x 1.
                    bool aro = (x + comp) % 4 == 1;
                    v.Set(x, y, z, aro ? (byte)4 : (byte)3);
                }
        // Fechadura na frente.
        v.Set(0, 3, -3, 10); v.Set(0, 4, -3, 10);
        return m;
    }

    private static Movel Rede(int seed)
    {
        var v = Caixa(9, 10, 2);
        var m = new Movel(TipoMovel.Rede, seed, v);

        // Duas colunas de amarração.
        for (int dx = -1; dx <= 1; dx += 2)
            for (int h = 0; h < 9; h++)
                v.Set(dx * 9, h, 0, 4);

        // Rede em catenária.
        for (int x = -8; x <= 8; x++)
        {
            float t = x / 8f;
            // The height 7 - round(3(1 - t²)) sags to 4 at the center, 5 at x ±4 and 7 at x ±8
            // beside the posts.
            int altura = 7 - (int)MathF.Round((1 - t * t) * 3);
            // Beyond x ±6 the outer rows z ±2 are dropped, which narrows the net toward the posts.
            for (int z = -2; z <= 2; z++)
                if (Math.Abs(x) <= 6 || Math.Abs(z) != 2)
                    v.Set(x, altura, z, 11);
        }
        return m;
    }

    private static Movel Balcao(int seed)
    {
        var rng = new Rng(seed * 31 + 3217);
        int comp = rng.Int(7, 10);
        var v = Caixa(comp, 7, 2);
        var m = new Movel(TipoMovel.Balcao, seed, v);

        // Depth is z -1 to 1 inside a box built for ±2, and the length comp is drawn from the
        // shape's Rng.
        for (int x = -comp; x <= comp; x++)
            for (int z = -1; z <= 1; z++)
                for (int y = 0; y <= 6; y++)
                {
                    if (y < 6 && z == 1) continue; // vazado na frente
                    bool aresta = y == 6;
                    // The y 6 rim is 7 along the whole length. Below it, every fifth column from
                    // -comp writes 4 (x -7, -2 and 3 when comp is 7) and the rest write 3.
                    v.Set(x, y, z, aresta ? (byte)7
                                          : (x + comp) % 5 < 1 ? (byte)4 : (byte)3);
                }
        return m;
    }

    private static Movel Tamborete(int seed)
    {
        var v = Caixa(2, 4, 2);
        var m = new Movel(TipoMovel.Tamborete, seed, v);

        for (int h = 0; h < 4; h++)
        {
            // The bits of h pick the corner: 0 gives (-2, -2), 1 gives (2, -2), 2 gives (-2, 2)
            // and 3 gives (2, 2), so each corner gets one three-cell leg.
            int x = (h & 1) == 0 ? -2 : 2;
            int z = (h & 2) == 0 ? -2 : 2;
            for (int i = 0; i < 3; i++) v.Set(x, i, z, 4);
        }
        for (int x = -2; x <= 2; x++)
            for (int z = -2; z <= 2; z++)
                v.Set(x, 3, z, 3);
        return m;
    }

    private static Movel MesaRedonda(int seed)
    {
        var rng = new Rng(seed * 31 + 3313);
        var v = Caixa(5, 7, 5);
        var m = new Movel(TipoMovel.MesaRedonda, seed, v);

        for (int y = 0; y < 5; y++) v.Set(0, y, 0, 4);   // pé central grosso
        v.Set(-1, 0, 0, 4); v.Set(1, 0, 0, 4);
        v.Set(0, 0, -1, 4); v.Set(0, 0, 1, 4);

        // The disc test x² + z² ≤ 26 keeps (5, 1) and (4, 3) but drops (5, 2).
        for (int x = -5; x <= 5; x++)
            for (int z = -5; z <= 5; z++)
                if (x * x + z * z <= 26) v.Set(x, 5, z, 3);

        if (rng.Float() < 0.7f) v.Set(2, 6, 1, 10); // caneca em cima
        return m;
    }

    private static Movel Estante(int seed)
    {
        var rng = new Rng(seed * 31 + 3407);
        var v = Caixa(6, 12, 2);
        var m = new Movel(TipoMovel.Estante, seed, v);

        // Dois montantes inteiros.
        for (int dx = -1; dx <= 1; dx += 2)
            for (int y = 0; y < 10; y++)
            {
                // Uprights are two cells deep, at z -1 and 0, while shelves and items sit only at
                // z 0.
                v.Set(dx * 6, y, -1, 4);
                v.Set(dx * 6, y, 0, 4);
            }

        var caixas = new byte[] { 16, 15, 18, 17 };
        for (int faixa = 0; faixa < 3; faixa++)
        {
            // Shelves sit at y 3, 6 and 9. Each holds a count drawn from rng.Int(3, 6) of
            // two-cell-tall items, which may land on the same x and overwrite each other.
            int y = 3 + faixa * 3;
            for (int x = -5; x <= 5; x++) v.Set(x, y, 0, 3);
            int n = rng.Int(3, 6);
            for (int i = 0; i < n; i++)
            {
                int x = rng.Int(-5, 5);
                byte c = caixas[rng.Next() & 3];
                v.Set(x, y + 1, 0, c);
                v.Set(x, y + 2, 0, c);
            }
        }
        return m;
    }

    private static Movel Bigorna(int seed)
    {
        var v = Caixa(4, 6, 2);
        var m = new Movel(TipoMovel.Bigorna, seed, v);

        for (int x = -2; x <= 2; x++)
            for (int z = -1; z <= 1; z++)
                for (int y = 0; y < 3; y++) v.Set(x, y, z, 4);

        // Corpo da bigorna com o corno.
        for (int x = -4; x <= 4; x++)
            for (int z = -1; z <= 1; z++) v.Set(x, 3, z, 10);
        v.Set(-4, 4, 0, 10);
        return m;
    }

    private static Movel Forja(int seed)
    {
        var v = Caixa(6, 10, 4);
        var m = new Movel(TipoMovel.Forja, seed, v);

        for (int x = -6; x <= 6; x++)
            for (int z = -4; z <= 4; z++)
                for (int y = 0; y < 5; y++)
                {
                    // The mouth covers y 2 to 4, |x| ≤ 3 and z ≤ 0, and those cells are written 0
                    // instead of 1. The next loop writes 9 over the mouth's bottom row for z -3 to
                    // 0.
                    bool boca = y >= 2 && MathF.Abs(x) <= 3 && z <= 0;
                    v.Set(x, y, z, boca ? (byte)0 : (byte)1); // boca na frente e em cima
                }
        // Carvão aquecido.
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 0; z++) v.Set(x, 2, z, 9);
        // Chaminé.
        for (int y = 5; y < 9; y++) { v.Set(-2, y, 3, 1); v.Set(2, y, 3, 1); v.Set(0, y, 3, 1); }
        return m;
    }

    private static Movel Cavalete(int seed)
    {
        var v = Caixa(6, 9, 2);
        var m = new Movel(TipoMovel.CavaleteArmas, seed, v);

        for (int dx = -1; dx <= 1; dx += 2)
            for (int y = 0; y < 8; y++) v.Set(dx * 6, y, 0, 4);
        for (int x = -6; x <= 6; x++) { v.Set(x, 2, 0, 4); v.Set(x, 7, 0, 4); }
        for (int k = -1; k <= 1; k++)
        {
            int x = k * 4;
            // (y - 3) / 2 shifts the upper two cells one step in x: for k 0 the cells are (0, 3),
            // (0, 4), (1, 5) and (1, 6).
            for (int y = 3; y <= 6; y++) v.Set(x + (y - 3) / 2, y, 0, 10); // formato de arma
            v.Set(x, 2, 1, 4);
        }
        return m;
    }

    private static Movel Manequim(int seed)
    {
        var v = Caixa(3, 10, 2);
        var m = new Movel(TipoMovel.Manequim, seed, v);

        // Pedestal de madeira.
        for (int y = 0; y < 4; y++) v.Set(0, y, 0, 4);
        v.Set(-1, 0, 0, 4); v.Set(1, 0, 0, 4);
        // Tronco com ombros.
        for (int x = -2; x <= 2; x++)
            for (int y = 4; y <= 7; y++)
                if (MathF.Abs(x) != 2 || y <= 5) v.Set(x, y, 0, 10);
        v.Set(0, 8, 0, 10); v.Set(0, 9, 0, 10); // cabeça
        return m;
    }

    private static Movel Cama(int seed)
    {
        var rng = new Rng(seed * 31 + 3511);
        var v = Caixa(4, 6, 8);
        var m = new Movel(TipoMovel.Cama, seed, v);
        for (int dx = -1; dx <= 1; dx += 2)
            for (int dz = -1; dz <= 1; dz += 2)
                for (int y = 0; y < 3; y++) v.Set(dx * 4, y, dz * 8, 4);
        // The headboard covers y 3 to 5 at z -8. The mattress loop runs after it and rewrites its
        // y 3 row with 11, so only y 4 and 5 keep value 3.
        for (int x = -4; x <= 4; x++)
            for (int y = 3; y <= 5; y++) v.Set(x, y, -8, 3); // cabeceira
        for (int x = -4; x <= 4; x++)
            for (int z = -8; z <= 8; z++)
            {
                v.Set(x, 3, z, 11);                                   // colchão
                if (z >= -2) v.Set(x, 4, z, 12);                      // lençol
            }
        // Pillows go at x -3, 0 and 3 on row z -6, at the sheet's height but outside the sheet's z
        // ≥ -2 area.
        for (int x = -3; x <= 3; x += 3) v.Set(x, 4, -6, 13);         // travesseiros
        return m;
    }
}
