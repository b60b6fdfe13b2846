using System;

namespace GameSim;

/// Perícias de produção: XP, nível e ganho.
public static class Pericias
{
    public const int Vagas = 8;
    public const int NivelMax = 100;

    /// As perícias de produção, na ordem do caderno.
    public static readonly Pericia[] Todas = { Pericia.Curtume, Pericia.Tecelagem, Pericia.Forja, Pericia.Carpintaria };

    public static string Nome(Pericia p) => p switch {
        Pericia.Curtume => "CURTUME",
        Pericia.Tecelagem => "TECELAGEM",
        Pericia.Forja => "FORJA",
        Pericia.Carpintaria => "CARPINTARIA",
        _ => ""
    };

    /// O que o artífice que exerce esta perícia diz dela.
    public static string Diz(Pericia p) => p switch {
        Pericia.Curtume => "CURTINDO PELE CRUA EM COURO",
        Pericia.Tecelagem => "FIANDO LINHO EM TECIDO",
        Pericia.Forja => "FUNDINDO MINERIO EM LINGOTE",
        Pericia.Carpintaria => "APARANDO TORA EM TABUA",
        _ => ""
    };
    /// O tipo de bancada em que a perícia trabalha.
    public static TipoBancada Bancada(Pericia p) => p switch {
        Pericia.Curtume or Pericia.Tecelagem => TipoBancada.Alfaiataria,
        Pericia.Forja => TipoBancada.Forja,
        Pericia.Carpintaria => TipoBancada.Serraria,
        _ => TipoBancada.Nenhuma
    };

    /// Nível mínimo de perícia para operar uma bancada do grau dado: 20 por grau, até 80;
    /// sem grau, basta o nível 1.
    public static int NivelExigido(int grau) => grau > 0 ? Math.Clamp(grau, 0, 4) * 20 : 1;

    /// Ritmo de trabalho da perícia: curtume e tecelagem 3, as demais 1.
    public static int RitmoDe(Pericia p) => p switch {
        Pericia.Curtume or Pericia.Tecelagem => 3,
        _ => 1
    };

    // ── XP ─────────────────────────────────────────────────────────────

    /// XP somado à perícia por cada refino: 10 × (grau + 1), grau de 0 a 4.
    public static long XpPorRefino(int grau) => 10L * (1 + Math.Clamp(grau, 0, 4));

    /// XP total para chegar ao nível: 3·(n−1)·n/2.
    public static long XpAte(int nivel)
    {
        // Out-of-range levels are clamped first, so level 1 costs 0 XP and anything above 100
        // costs the same as 100. For example, level 2 costs 3, level 3 costs 9 and level 100 costs
        // 3·99·100/2 = 14850.
        nivel = Math.Clamp(nivel, 1, NivelMax);
        return 3L * (nivel - 1) * nivel / 2L;
    }

    public static int NivelPorXp(long xp)
    {
        // Zero or negative XP is level 1.
        if (xp <= 0) return 1;
        // Linear scan of at most 99 steps, which returns the highest level whose threshold `xp`
        // has reached.
        var nivel = 1;
        while (nivel < NivelMax && xp >= XpAte(nivel + 1)) nivel++;
        return nivel;
    }

    public static long Xp(PlayerState p, Pericia per)
    {
        var i = (int)per;
        // Index 0 and indices past the array read as 0 XP.
        return i > 0 && i < p.PericiaXp.Length ? p.PericiaXp[i] : 0;
    }

    /// <summary>
    /// `Nenhuma` counts as the maximum level, so it never blocks anything gated on level.
    /// </summary>
    public static int Nivel(PlayerState p, Pericia per) => per == Pericia.Nenhuma ? NivelMax : NivelPorXp(Xp(p, per));

    /// Em que ponto (0..1) está o XP entre o nível atual e o próximo;
    /// no nível máximo, 1.
    public static float Progresso(PlayerState p, Pericia per)
    {
        var n = Nivel(p, per);
        if (n >= NivelMax) return 1;
        // Span of the current level. For example, level 2 runs from 3 to 9, so 6 XP gives 0.5.
        var quanto = XpAte(n + 1) - XpAte(n);
        return quanto > 0 ? Math.Clamp((float)(Xp(p, per) - XpAte(n)) / quanto, 0f, 1f) : 0f;
    }

    /// Soma `xp` (0 e negativos não somam) até o teto do nível máximo;
    /// retorna quantos níveis subiram.
    public static int Ganha(PlayerState p, Pericia per, long xp)
    {
        var i = (int)per;
        if (i <= 0 || i >= p.PericiaXp.Length || xp <= 0) return 0;
        var antes = NivelPorXp(p.PericiaXp[i]);
        // Stored XP is capped at 14850, the total for level 100, so it never grows past what the
        // maximum level needs.
        p.PericiaXp[i] = Math.Min(p.PericiaXp[i] + xp, XpAte(NivelMax));
        return NivelPorXp(p.PericiaXp[i]) - antes;
    }

}
