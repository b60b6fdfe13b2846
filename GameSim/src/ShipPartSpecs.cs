using System;

namespace GameSim;

public sealed class MastSpec
{
    // Z do mastro ao longo do casco
    public float Z;
    public float Height;      // do deck até o topo do mastro
    public float YardY;       // altura da verga (offset no mastro)
    public float YardHalf;    // meia-largura da verga
    public float SailH;
    public float NestY;       // plataforma do cesto da gávea
    public float RigX;        // ±RigX: afastamento das enxárcias
}

public sealed class CannonSpec
{
    /// <summary>
    /// ShipHull.EscotilhaZ reads Z to keep the hatch ladder clear of each cannon.
    /// </summary>
    public float X, Z, Side;
}

public sealed class RomboSpec
{
    public float X, Y, Z, Side; // centro dos materiais apagados + direçao de fora
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public (int ix, int iy, int iz)[] Cels = Array.Empty<(int, int, int)>();
}
