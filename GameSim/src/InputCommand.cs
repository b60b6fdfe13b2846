/*
 * Holds one tick's player input: movement and raw axes, a 3D aim, two selection bytes, and button
 * flags split into this tick's presses and buttons still held.
 */
namespace GameSim;

/// <summary>Entrada de um tick: movimento, mira, seleções e botões.</summary>
public struct InputCommand
{
    public uint Tick;
    public float MoveX;
    public float MoveZ;
    public float RawFwd;
    public float RawSide;
    public float AimX;
    public float AimY;
    public float AimZ;
    public byte MagiaSel;
    public byte AtivaSel;
    public Buttons Pressed;
    public Buttons Held;

    /// <summary>
    /// A squared length above 0.0001 means a vector length above 0.01.
    /// </summary>
    public readonly bool HasMove => MoveX * MoveX + MoveZ * MoveZ > 0.0001f;

    /// <summary>
    /// Only X and Z count here; AimY is ignored.
    /// </summary>
    public readonly bool HasAim => AimX * AimX + AimZ * AimZ > 0.0001f;

    public readonly bool WasPressed(Buttons b) => (Pressed & b) != 0;

    public readonly bool IsHeld(Buttons b) => (Held & b) != 0;
}
