/*
 * Stores a box of material bytes anchored at a cell origin, with Dentro guarding every read and
 * write, so callers pass absolute cell coordinates. Preenchidos counts the non-air cells.
 * ParaSolidos merges solid cells into axis-aligned boxes scaled by a cell size. It marks each
 * consumed cell in a parallel array, so every solid cell that passes the filter lands in exactly
 * one box.
 */
using System;
using System.Collections.Generic;

namespace GameSim;

/// <summary>Grid de um byte por célula: 0 é ar, qualquer outro número é sólido
/// e diz o material. Leitura fora do grid devolve ar; escrita fora do grid
/// é ignorada.</summary>
public sealed class Voxels
{
    public readonly int X0, Y0, Z0;        // origem em células
    public readonly int NX, NY, NZ;        // tamanho
    private readonly byte[] _b;

    public Voxels(int x0, int y0, int z0, int nx, int ny, int nz)
    {
        X0 = x0; Y0 = y0; Z0 = z0; NX = nx; NY = ny; NZ = nz;
        _b = new byte[nx * ny * nz];
    }

    public bool Dentro(int ix, int iy, int iz)
        => ix >= X0 && iy >= Y0 && iz >= Z0 && ix < X0 + NX && iy < Y0 + NY && iz < Z0 + NZ;

    /// <summary>
    /// Flattens x within z with y innermost; e.g. NX=4, NY=2, relative cell (1,1,0) gives
    /// ((0*4+1)*2+1)=3. Callers must check Dentro first because no bounds check happens here.
    /// </summary>
    private int Idx(int ix, int iy, int iz)
        => ((iz - Z0) * NX + (ix - X0)) * NY + (iy - Y0);   // y é o de dentro

    public byte Get(int ix, int iy, int iz) => Dentro(ix, iy, iz) ? _b[Idx(ix, iy, iz)] : (byte)0;
    public void Set(int ix, int iy, int iz, byte m) { if (Dentro(ix, iy, iz)) _b[Idx(ix, iy, iz)] = m; }

    public bool Solido(int ix, int iy, int iz) => Get(ix, iy, iz) != 0;

    public int Preenchidos()      // quantas células não são ar — medida de tamanho de mapa
    {
        int n = 0;
        foreach (byte b in _b) if (b != 0) n++;
        return n;
    }

    /// <summary>O extrator de AABBs: junta as células cheias em caixas de lado
    /// <paramref name="B"/> por célula. Varredura gulosa: a caixa cresce primeiro
    /// em x, depois em z e por fim em y, sem reaproveitar célula já usada.
    /// <paramref name="conta"/>, quando dado, filtra quais materiais entram.</summary>
    public List<Aabb> ParaSolidos(float B, Func<byte, bool>? conta = null)
    {
        // Combines solidity with the optional material predicate; outside the grid Get returns 0,
        // so Entra is false there.
        bool Entra(int ix, int iy, int iz) { byte b = Get(ix, iy, iz); return b != 0 && (conta == null || conta(b)); }
        // Parallel to _b and indexed with Idx, so a cell claimed by an earlier box is never
        // claimed again.
        var usado = new bool[_b.Length];
        var caixas = new List<Aabb>();
        // With y outermost, each box starts at the lowest unclaimed layer and can only grow
        // upward.
        for (int y = Y0; y < Y0 + NY; y++)
            for (int z = Z0; z < Z0 + NZ; z++)
                for (int x = X0; x < X0 + NX; x++)
                {
                    int i = Idx(x, y, z);
                    if (usado[i] || !Entra(x, y, z)) continue;
                    // Entra is tested first and is false beyond the grid, so Idx is never
                    // evaluated for an out-of-range x.
                    int nx = 1; while (Entra(x + nx, y, z) && !usado[Idx(x + nx, y, z)] && x + nx < X0 + NX) nx++;
                    // Each new z row must be solid and unclaimed across the whole width nx; one
                    // gap stops growth in z.
                    int nz = 1; while (z + nz < Z0 + NZ && LivreX(x, y, z + nz, nx, usado, Entra)) nz++;
                    int ny = 1; while (y + ny < Y0 + NY && LivreXZ(x, y + ny, z, nx, nz, usado, Entra)) ny++;
                    for (int dy = 0; dy < ny; dy++)
                        for (int dz = 0; dz < nz; dz++)
                            for (int dx = 0; dx < nx; dx++)
                                usado[Idx(x + dx, y + dy, z + dz)] = true;
                    // Corners are absolute cell indices times B; e.g. a 2x1x1 run at cell (2,0,3)
                    // with B=0.5 spans (1,0,1.5) to (2,0.5,2).
                    caixas.Add(new Aabb(new System.Numerics.Vector3(x * B, y * B, z * B),
                                        new System.Numerics.Vector3((x + nx) * B, (y + ny) * B, (z + nz) * B)));
                }
        return caixas;
    }

    private bool LivreX(int ix, int iy, int iz, int nx, bool[] usado, Func<int, int, int, bool> entra)
    {
        for (int dx = 0; dx < nx; dx++)
            if (!entra(ix + dx, iy, iz) || usado[Idx(ix + dx, iy, iz)]) return false;
        return true;
    }

    private bool LivreXZ(int ix, int iy, int iz, int nx, int nz, bool[] usado, Func<int, int, int, bool> entra)
    {
        for (int dz = 0; dz < nz; dz++) if (!LivreX(ix, iy, iz + dz, nx, usado, entra)) return false;
        return true;
    }
}
