/*
 * Runs a fixed chain of missions per player. MissaoAtual indexes Cadeia, and Progresso turns the
 * mission's target kind into a count read from live player and world state. Tick then pays the
 * reward and advances the index once that count reaches the goal. Kill goals count from a snapshot
 * of the kill total taken when the previous mission ended.
 */
using System;

namespace GameSim;

public static class Missoes
{
    public static int FimDoTutorial => 0;

    public static bool NoTutorial(PlayerState p) => false;

    public static void PulaTutorial(PlayerState p) { }

    /// <summary>
    /// A mission is running only while the index lies inside Cadeia; after the last entry is paid,
    /// Tick raises the index to Cadeia.Length and the player stays inactive from then on.
    /// </summary>
    public static bool Ativa(PlayerState p)
        => p.MissaoAtual >= 0 && p.MissaoAtual < Cadeia.Length;

    /// <summary>
    /// Avalia quantas vezes o jogador jรก fez o que a missรฃo pede. Olha
    /// estado REAL: mochila, ferramentas, abates, navio.
    /// </summary>
    public static int Progresso(SimWorld w, PlayerState p, in FichaMissao m)
    {
        switch (m.Alvo)
        {
            case AlvoMissao.TerRecurso:     return p.Mochila.Conta(TipoItem.Recurso, m.Sub);
            case AlvoMissao.TerFerramenta:  return TemDaFamilia(p, (FamiliaFerr)m.Sub) ? 1 : 0;
            // Counts kills since the snapshot in AbatesNaMissao, clamped so that a snapshot above
            // the current total reads as 0 rather than a negative number.
            case AlvoMissao.Abater:         return Math.Max(0, p.Abates - p.AbatesNaMissao);
            case AlvoMissao.Nivel:          return p.Nivel;
            case AlvoMissao.TerNavio:       return w.Ship != null ? 1 : 0;
            case AlvoMissao.CacadaCumprida: return p.CacadasFeitas;
            case AlvoMissao.ProximaIlha:    return PisouEmOutraIlha(w, p) ? 1 : 0;
            default:                        return 0;
        }
    }

    private static bool PisouEmOutraIlha(SimWorld w, PlayerState p)
    {
        foreach (var il in w.Islands)
        {
            if (il.Papel == PapelDaIlha.Berco) continue;
            float dx = il.Center.X - p.Position.X, dz = il.Center.Z - p.Position.Z;
            float r = il.Radius + 20f;
            // Uses horizontal distance only, compared squared: an island of radius 30 counts when
            // the player is under 50 units from its center on X and Z.
            if (dx * dx + dz * dz < r * r) return true;
        }
        return false;
    }

    private static bool TemDaFamilia(PlayerState p, FamiliaFerr fam)
    {
        for (int i = 0; i < p.Ferramenta.Length; i++)
            if (p.Ferramenta[i] > 0 && Oficio.FamiliaDa((TipoFerramenta)p.Ferramenta[i]) == fam) return true;
        for (int i = 0; i < 24; i++)
        {
            var it = p.Mochila[i];
            if (!it.Vazio && it.Tipo == TipoItem.Ferramenta && Oficio.FamiliaDa((TipoFerramenta)it.Sub) == fam) return true;
        }
        return false;
    }

    /// <summary>
    /// Passou da meta: paga a recompensa e avanca para a proxima missao.
    /// </summary>
    public static void Tick(SimWorld w)
    {
        foreach (var (_, p) in w.Players)
        {
            if (!Ativa(p)) continue;
            var m = Cadeia[p.MissaoAtual];
            if (Progresso(w, p, m) < m.Meta) continue;

            p.Moedas += m.Paga;
            // The index moves one step per player per call, so a next mission whose goal is
            // already met completes on the following Tick.
            p.MissaoAtual++;
            p.AbatesNaMissao = p.Abates;
            p.MissaoConcluidaTick = w.Tick;
        }
    }

    public static readonly FichaMissao[] Cadeia =
    {
        new("OSSOS AO MAR", "ABATA ESQUELETOS NAS ILHAS SELVAGENS", AlvoMissao.Abater, 0, 5, 40, false),
        new("SANGUE POR MOEDA", "ACEITE UMA CACADA COM O CARTOGRAFO E CUMPRA", AlvoMissao.CacadaCumprida, 0, 1, 250, false),
    };
}
