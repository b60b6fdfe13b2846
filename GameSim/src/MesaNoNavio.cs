/*
 * Records a chart or mission table on deck: its position, its facing, and a fixed flag that blocks
 * removal. Its collision boxes follow the table model turned by LocalYaw and shifted to its
 * position.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// Uma mesa de bordo plantada num convés: coordenadas locais, como o mastro.
public sealed class MesaNoNavio
{
    public readonly float Lx, Ly, Lz, LocalYaw;
    public readonly TipoMesaDeBordo Tipo;
    public readonly bool Fixa;

    public MesaNoNavio(float lx, float ly, float lz,
                       TipoMesaDeBordo tipo = TipoMesaDeBordo.Cartas,
                       bool fixa = false, float localYaw = 0f)
    {
        Lx = lx; Ly = ly; Lz = lz; Tipo = tipo; Fixa = fixa; LocalYaw = localYaw;
    }

    /// <summary>
    /// Any type other than Missoes uses the map table model.
    /// </summary>
    public TipoMovel Movel => Tipo == TipoMesaDeBordo.Missoes
        ? TipoMovel.MesaMissoes
        : TipoMovel.MesaMapas;

    public List<Aabb> Solidos()
    {
        var cascos = GameSim.Movel.Gerar(this.Movel, 7).Solidos();
        var os = new List<Aabb>();
        // LocalYaw turns the table only about the vertical axis.
        var giro = Matrix4x4.CreateRotationY(LocalYaw);
        foreach (var a in cascos)
        {
            // Only the footprint corners are rotated, and heights stay as they are in the model.
            var quinas = new[]
            {
                new Vector3(a.Min.X, 0, a.Min.Z),
                new Vector3(a.Min.X, 0, a.Max.Z),
                new Vector3(a.Max.X, 0, a.Min.Z),
                new Vector3(a.Max.X, 0, a.Max.Z),
            };
            float minX = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxZ = float.MinValue;
            foreach (var quina in quinas)
            {
                var rodada = Vector3.Transform(quina, giro);
                minX = MathF.Min(minX, rodada.X);
                minZ = MathF.Min(minZ, rodada.Z);
                maxX = MathF.Max(maxX, rodada.X);
                maxZ = MathF.Max(maxZ, rodada.Z);
            }
            // Keeps the box that encloses the rotated corners: at 90 degrees, a box spanning X
            // -1..1 and Z -0.5..0.5 becomes X -0.5..0.5 and Z -1..1.
            os.Add(new Aabb(new Vector3(minX + Lx, a.Min.Y + Ly, minZ + Lz),
                            new Vector3(maxX + Lx, a.Max.Y + Ly, maxZ + Lz)));
        }
        return os;
    }
}
