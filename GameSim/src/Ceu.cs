/*
 * The world's calendar: the day number is the tick divided by a fixed day length, so it is a pure
 * function of the tick, never negative, and rises by one at each day's turn. Berth rent and the
 * travelling merchant's daily stock count whole days with it.
 */
namespace GameSim;

/// <summary>O céu do mundo: o dia que corre, contado pelo tick.</summary>
public static class Ceu
{
    /// <summary>Um dia do mundo dura 20 minutos.</summary>
    const int MinutosPorDia = 20;

    /// <summary>O dia em ticks: 20 min × 60 s × 60 ticks = 72000.</summary>
    public const int TicksPorDia = MinutosPorDia * 60 * OceanClock.TickRate;

    /// <summary>O dia do mundo no tick: 0 no primeiro dia.</summary>
    public static int DiaDoMundo(int tick) => tick / TicksPorDia;
}
