/*
 * Deterministic xorshift32 generator held in a value type, so copying it duplicates its state. Int
 * maps to [lo,hi) by modulo and requires hi greater than lo.
 */
using System.Numerics;

namespace GameSim;

/// <summary>Gerador xorshift32 determinístico: a mesma semente dá sempre a mesma
/// sequência. Int decide com aritmética inteira; Float e Sinal servem para forma.</summary>
public struct Rng
{
    private uint _s;
    public Rng(int seed)
    {
        _s = (uint)(seed * 2654435761L) | 1u;
        for (int i = 0; i < 4; i++) Next();
    }
    public uint Next()
    {
        _s ^= _s << 13; _s ^= _s >> 17; _s ^= _s << 5;
        return _s;
    }
    public float Float() => (Next() & 0xFFFFFF) / 16777216f;
    public int Int(int lo, int hi) => lo + (int)(Next() % (uint)(hi - lo));
    public float Sinal() => Float() * 2f - 1f;
}
