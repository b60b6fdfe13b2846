/*
 * Prices and applies port upgrades for five ship parts, each from level 0 to 3. The factor methods
 * turn a stored level into a multiplier that other systems read. Preco and Compra price and buy
 * the next level, and Nome and Diz give the text shown to the player.
 */
using System;

namespace GameSim;

/// Peças que o navio pode trocar num porto.
public static class Melhorias
{
    /// <summary>
    /// Matches the length of ShipState.Upgrades.
    /// </summary>
    public const int Pecas = 5;   // 0..4 = Timao..Barril
    public const int NivelMax = 3;

    /// <summary>
    /// Every factor reads through this clamp, so a stored byte above 3 reads as level 3. At hull
    /// level 3, for example, each hit wears the hull by 0.5x and the hold is 1.75x larger.
    /// </summary>
    static int N(ShipState sh, Upgrade u) => Math.Clamp((int)sh.Upgrades[(int)u], 0, NivelMax);

    /// Multiplica a resposta do timao. Nivel 3 = +50%.
    public static float FatorTimao(ShipState sh) => 1.0f + (N(sh, Upgrade.Timao) switch
    {
        1 => 0.15f,
        2 => 0.30f,
        3 => 0.50f,
        _ => 0.0f,
    });

    /// Somado ao aproveitamento do vento. Nivel 3 = +45%.
    public static float BonusVela(ShipState sh) => N(sh, Upgrade.Vela) switch
    {
        1 => 0.15f,
        2 => 0.30f,
        3 => 0.45f,
        _ => 0.0f,
    };

    /// Acelera o içamento da âncora. Nivel 3 = 3x.
    public static float FatorAncora(ShipState sh) => N(sh, Upgrade.Ancora) switch
    {
        1 => 1.5f,
        2 => 2.0f,
        3 => 3.0f,
        _ => 1.0f,
    };

    /// Desgaste por bala.
    public static float FatorDesgaste(ShipState sh) => 1.0f - (N(sh, Upgrade.Casco) switch
    {
        1 => 0.20f,
        2 => 0.35f,
        3 => 0.50f,
        _ => 0.0f,
    });

    /// Aumenta a carga máxima do porão.
    public static float FatorPorao(ShipState sh) => 1.0f + 0.25f * N(sh, Upgrade.Casco);

    /// Aumenta o cap total de balas do navio.
    public static float FatorBarril(ShipState sh) => N(sh, Upgrade.Barril) switch
    {
        1 => 1.5f,
        2 => 2.0f,
        3 => 2.5f,
        _ => 1.0f,
    };

    /// <summary>
    /// Any value outside the four named parts reads as BARRIL.
    /// </summary>
    public static string Nome(Upgrade u) => u switch
    {
        Upgrade.Timao => "TIMAO",
        Upgrade.Vela => "VELA",
        Upgrade.Ancora => "ANCORA",
        Upgrade.Casco => "CASCO REFORCADO",
        _ => "BARRIL",
    };

    /// O que a melhoria faz, em linguagem de costas-largas.
    public static string Diz(Upgrade u, int nivel) => u switch
    {
        Upgrade.Timao => $"gira {(nivel == 1 ? 15 : nivel == 2 ? 30 : 50)}% mais rapido",
        Upgrade.Vela => $"pega {(nivel == 1 ? 15 : nivel == 2 ? 30 : 45)}% do vento que perdia",
        Upgrade.Ancora => $"sobe {(nivel == 1 ? "1,5" : nivel == 2 ? "2" : "3")}x mais rapido",
        Upgrade.Casco => $"-{(nivel == 1 ? 20 : nivel == 2 ? 35 : 50)}% desgaste por bala, porao maior",
        _ => $"barril {(nivel == 1 ? "1,5" : nivel == 2 ? "2" : "2,5")}x maior",
    };

    /// <summary>
    /// Any value outside the first four parts falls back to the barrel's base of 120.
    /// </summary>
    static int Base(Upgrade u) => u switch
    {
        Upgrade.Timao => 250,
        Upgrade.Vela => 350,
        Upgrade.Ancora => 150,
        Upgrade.Casco => 500,
        _ => 120,
    };

    /// Preco do proximo nivel. 0 = ja esta no maximo. Brigue cobra a mais.
    public static int Preco(ShipState sh, Upgrade u)
    {
        // The level being priced is always the one after the clamped current level.
        int nivel = N(sh, u) + 1;
        if (nivel > NivelMax) return 0;
        // Levels cost 1x, 2.5x and 6x the base: a level-3 helm costs 250 * 6 = 1500.
        float fator = nivel switch { 1 => 1, 2 => 2.5f, _ => 6f };
        // A Brigue pays 1.6x, so a level-2 sail on one costs 350 * 2.5 * 1.6 = 1400, truncated to
        // an int.
        return (int)(Base(u) * fator * (sh.Spec.Kind == ShipKind.Brigue ? 1.6f : 1f));
    }

    public static bool Compra(ShipState sh, PlayerState p, Upgrade u, out string porque)
    {
        int custo = Preco(sh, u);
        // Preco returns 0 at the top level, so Compra can never push a stored level past 3.
        if (custo <= 0) { porque = $"{Nome(u)} JA ESTA NO MAXIMO"; return false; }
        if (p.Moedas < custo) { porque = $"{Nome(u)} NIVEL {N(sh, u) + 1} CUSTA {custo}"; return false; }
        p.Moedas -= custo;
        // Coins and level change together, and only after both checks have passed.
        sh.Upgrades[(int)u]++;
        porque = "";
        return true;
    }
}
