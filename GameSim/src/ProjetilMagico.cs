using System.Numerics;

namespace GameSim;

/// <summary>Projétil de magia AUTORITATIVO: o servidor lança, avança e bate ou expira.</summary>
public sealed class ProjetilMagico
{
    // Ant: onde estava no tick anterior
    public Vector3 Pos, Vel, Ant;
    /// <summary>
    /// Damage carried to the target; Critico is set with it at launch.
    /// </summary>
    public float Dano;
    public bool Critico;
    public int DonoId;   // quem conjurou
    /// <summary>
    /// The tick at which the projectile expires if it has hit nothing.
    /// </summary>
    public int MorreNoTick;
    public bool DeixaPoca;       // deixa uma poça de fogo onde morre
    /// <summary>
    /// The fire pool's radius and duration, read when DeixaPoca is set.
    /// </summary>
    public float PocaRaio, PocaDur;
}

/// <summary>O IMPACTO de um projétil que terminou no tick: onde, e se foi na água.</summary>
public readonly struct ImpactoMagico
{
    public readonly Vector3 Pos;
    /// <summary>
    /// True when the projectile ended in water.
    /// </summary>
    public readonly bool Agua;
    public ImpactoMagico(Vector3 pos, bool agua) { Pos = pos; Agua = agua; }
}
