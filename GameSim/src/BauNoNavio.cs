/*
 * Records a chest planted on deck with its position and inventory. Its collision boxes come from
 * the chest model shifted to that position without rotation, and TiraBau removes it only once
 * Itens holds nothing.
 */
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

public sealed class BauNoNavio
{
    public readonly float Lx, Ly, Lz;
    public readonly Inventario Itens = new();

    public BauNoNavio(float lx, float ly, float lz)
    {
        Lx = lx; Ly = ly; Lz = lz;
    }

    public List<Aabb> Solidos()
    {
        var cascos = Movel.Gerar(TipoMovel.Bau, 7).Solidos();
        var os = new List<Aabb>();
        foreach (var a in cascos)
            os.Add(new Aabb(new Vector3(a.Min.X + Lx, a.Min.Y + Ly, a.Min.Z + Lz),
                            new Vector3(a.Max.X + Lx, a.Max.Y + Ly, a.Max.Z + Lz)));
        return os;
    }
}
