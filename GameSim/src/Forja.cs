/*
 * A forged sword is a list of cubes tied to a sword type. Each cube keeps its position in sbytes
 * and packs its type and grade into one int code, which saved data uses.
 */
using System.Collections.Frozen;

namespace GameSim;

/// <summary>Um cubinho da arma forjada.</summary>
public struct CuboForjado
{
    public sbyte X, Y, Z;
    public TipoCubo Cubo;
    public byte Grau;
    /// <summary>
    /// Grade is clamped to 0–4, and the coordinates are cut to sbyte. DoCodigo splits 207 back into
    /// type 7 and grade 2.
    /// </summary>
    public CuboForjado(int x, int y, int z, TipoCubo cubo, int grau = 0) { X = (sbyte)x; Y = (sbyte)y; Z = (sbyte)z; Cubo = cubo; Grau = (byte)Math.Clamp(grau, 0, 4); }
    public readonly int Codigo => (int)Cubo + Grau * 100;
    public static CuboForjado DoCodigo(int x, int y, int z, int codigo) => new(x, y, z, (TipoCubo)(byte)(codigo % 100), codigo / 100);
    public readonly bool Aqui(int x, int y, int z) => X == x && Y == y && Z == z;
}

/// <summary>Uma espada montada cubo a cubo na forja.</summary>
public sealed class ArmaForjada
{
    public readonly TipoEspada Arma;
    public readonly List<CuboForjado> Cubos = new();
    public ArmaForjada(TipoEspada arma) => Arma = arma;
    public int Quantos => Cubos.Count;
    public int Espiritos => Cubos.Count(c => Forjas.EhEspirito(c.Cubo));
    public bool Ocupada(int x, int y, int z) => Cubos.Exists(c => c.Aqui(x, y, z));
}
