/*
 * Three immutable value records for placing things in a port: a building with kind, role and seed,
 * a prop with kind and seed, and a bench with kind. Each holds a world position, and the first two
 * also hold a quarter-turn rotation.
 */
using System.Numerics;

namespace GameSim
{
    public readonly struct Predio
    {
        public readonly TipoCasa Tipo;
        public readonly Papel Papel;
        public readonly int Seed;
        public readonly Vector3 Pos;
        public readonly int YawQ;
        public Predio(TipoCasa t, Papel p, int seed, Vector3 pos, int yawQ)
        {
            // The & 3 keeps the quarter turn in 0..3, so 5 becomes 1 and -1 becomes 3.
            Tipo = t; Papel = p; Seed = seed; Pos = pos; YawQ = yawQ & 3;
        }
    }

    public readonly struct PropDoPorto
    {
        public readonly TipoProp Tipo;
        public readonly int Seed;
        public readonly Vector3 Pos;
        public readonly int YawQ;
        public PropDoPorto(TipoProp t, int seed, Vector3 pos, int yawQ = 0)
        {
            Tipo = t; Seed = seed; Pos = pos; YawQ = yawQ & 3;
        }
    }

    public readonly struct BancadaPosto
    {
        public readonly TipoBancada Tipo;
        public readonly Vector3 Pos;
        public BancadaPosto(TipoBancada t, Vector3 p) { Tipo = t; Pos = p; }
    }
}
