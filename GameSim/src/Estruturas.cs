/*
 * Plain data records: a cannonball with owner and death tick, a buried treasure site on an island,
 * and an accepted errand with target, pay and experience.
 */
using System.Numerics;

namespace GameSim;

public struct Cannonball
{
    public Vector3 Position;
    public Vector3 Velocity;
    public int OwnerId;
    public int DeathTick;
    public bool Alive;
    public TipoBala Tipo;
}

public struct Cova
{
    public int IlhaSemente;
    public int IlhaRaio;
    public Vector3 IlhaCentro;
    public Vector3 Marca;
    public TipoTesouro Tesouro;
    public bool Achada;
    public bool Entregue;
}

public struct RecadoAceito
{
    public int Porto;
    public int Vaga;
    public int Base;
    public TipoRecado Tipo;
    public int Sub;
    public int Meta;
    public int Paga;
    public long Xp;
}
