using System.Numerics;

namespace GameSim;

/// <summary>Poça de fogo no chão: onde está, o raio, o tick em que some e quem a deixou.</summary>
public sealed class Poca
{
    public Vector3 Pos;
    public float Raio;
    /// <summary>
    /// The tick at which the pool is gone, compared with the simulation tick.
    /// </summary>
    public int MorreNoTick;
    public int DonoId;
}
