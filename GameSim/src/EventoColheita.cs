using System.Numerics;

namespace GameSim;

/// <summary>
/// Um colheitavel: onde fica e quando volta.
/// </summary>
public readonly struct EventoColheita
{
    public readonly Vector3 Onde;
    public readonly int Ilha;
    public readonly int RebrotaEm;

    /// <summary>
    /// Stores the three values as given, without checking or clamping.
    /// </summary>
    public EventoColheita(Vector3 onde, int ilha, int rebrotaEm)
    {
        Onde = onde; Ilha = ilha; RebrotaEm = rebrotaEm;
    }
}
