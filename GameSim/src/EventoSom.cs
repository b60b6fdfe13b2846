/*
 * Immutable value type bundling a sound id, a world position and two bytes, variation defaulting
 * to 0 and volume to 255.
 */
using System.Numerics;
namespace GameSim;

public readonly struct EventoSom
{
    public readonly Vector3 Pos;
    public readonly IdSom Id;
    public readonly byte Var;
    public readonly byte Vol;

    public EventoSom(
        IdSom id, Vector3 pos,
        byte variacao = 0, byte volume = 255)
    {
        Id = id;
        Pos = pos;
        Var = variacao;
        Vol = volume;
    }
}
