/*
 * Represents a placed piece of furniture with its own inventory, a world pose and a pose relative
 * to a ship. Solidos builds its collision boxes in world space from the model that Tipo and Sub
 * select.
 */
using System.Numerics;

namespace GameSim;

public sealed class MovelNoMundo
{
    public int Id;
    public readonly TipoItem Tipo;
    public readonly int Sub;
    public Vector3 Pos;
    public float Yaw;
    public bool NoNavio;
    public Vector3 LocalNavio;
    public float YawLocal;
    public readonly Inventario Itens = new();

    public MovelNoMundo(TipoItem tipo, int sub, Vector3 pos, float yaw)
    { Tipo = tipo; Sub = sub; Pos = pos; Yaw = yaw; }

    public TipoBancada Bancada => (TipoBancada)Sub;

    /// <summary>
    /// Tipo Bau uses the chest model and Mesa the map table; any other Tipo is read as a workbench
    /// whose kind is Sub. Each model box is shifted by Pos only, and Yaw is not applied.
    /// </summary>
    public System.Collections.Generic.List<Aabb> Solidos()
    {
        var m = Tipo == TipoItem.Bau ? Movel.Gerar(TipoMovel.Bau, 7)
              : Tipo == TipoItem.Mesa ? Movel.Gerar(TipoMovel.MesaMapas, 7)
              : Movel.Gerar(Bancadas.Movel(Bancada), 7);
        var s = new System.Collections.Generic.List<Aabb>();
        foreach (var b in m.Solidos())
            s.Add(new Aabb(new Vector3(b.Min.X, b.Min.Y, b.Min.Z) + Pos,
                           new Vector3(b.Max.X, b.Max.Y, b.Max.Z) + Pos));
        return s;
    }
}
