using System.Numerics;

namespace GameSim;

/// <summary>
/// Escala pela tripulação na área: quanto mais jogadores por perto, maior a tropa inimiga
/// e mais diluído o dano que os jogadores causam.
/// </summary>
public static class Marujada
{
    /// <summary>Multiplicador por marujo a mais na área.</summary>
    public const float PorMarujo = 0.35f;

    /// <summary>Folga ao redor da ilha que ainda conta como área dela.</summary>
    public const float FolgaDaCosta = 60f;

    /// <summary>Raio do "em volta" no mar, fora de qualquer ilha.</summary>
    public const float RaioNoMar = 55f;

    /// <summary>A ilha mais próxima cuja área cobre o ponto (ou null: fora da ilha, no raio de mar).</summary>
    public static Island? IlhaDe(SimWorld w, Vector3 onde)
    {
        // The area is the island radius plus 60. On a tie, the earlier island in the list wins.
        Island? melhor = null;
        float melhorD = float.MaxValue;
        foreach (var il in w.Islands)
        {
            float dx = il.Center.X - onde.X, dz = il.Center.Z - onde.Z;
            float d = dx * dx + dz * dz;
            float raio = il.Radius + FolgaDaCosta;
            if (d > raio * raio || d >= melhorD) continue;
            melhorD = d; melhor = il;
        }
        return melhor;
    }

    /// <summary>Tripulação na área (mínimo 1): gente de ilha vale pela ilha, gente no mar vale na água.</summary>
    public static int Perto(SimWorld w, Vector3 onde)
    {
        var il = IlhaDe(w, onde);
        // Off every island, only living players within 55 of the point count.
        if (il == null) return NoRaio(w, onde, RaioNoMar);
        int n = 0;
        float raio = il.Radius + FolgaDaCosta;
        // Inside an island's area, every living player on that island counts, however far from the
        // point.
        foreach (var (_, p) in w.Players)
        {
            if (p.Morto) continue;
            float dx = p.Position.X - il.Center.X, dz = p.Position.Z - il.Center.Z;
            if (dx * dx + dz * dz <= raio * raio) n++;
        }
        // The minimum of 1 keeps Escala at 1 or more, so Sofrido never divides by zero and never
        // multiplies damage.
        return Math.Max(1, n);
    }

    public static int NoRaio(SimWorld w, Vector3 onde, float raio)
    {
        int n = 0;
        foreach (var (_, p) in w.Players)
        {
            if (p.Morto) continue;
            float dx = p.Position.X - onde.X, dz = p.Position.Z - onde.Z;
            if (dx * dx + dz * dz <= raio * raio) n++;
        }
        return Math.Max(1, n);
    }

    /// <summary>
    /// With 3 players the scale is 1 + 2 × 0.35 = 1.7. Tropa(4) is then round(6.8) = 7, and 17
    /// player damage becomes 10.
    /// </summary>
    public static float Escala(SimWorld w, Vector3 onde) => 1f + (Perto(w, onde) - 1) * PorMarujo;

    /// <summary>Tropa da onda: do mínimo pedido pra cima com a tripulação.</summary>
    public static int Tropa(SimWorld w, Vector3 onde, int n)
        => Math.Max(n, (int)MathF.Round(n * Escala(w, onde)));

    /// <summary>
    /// Dano do PLAYER diluído pela escala da área. Dano de quem não é jogador passa inteiro.
    /// </summary>
    public static float Sofrido(SimWorld w, int deQuemId, Vector3 onde, float dano)
        => w.Players.ContainsKey(deQuemId) ? dano / Escala(w, onde) : dano;
}
