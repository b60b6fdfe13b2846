namespace GameSim;

/// <summary>
/// Food: names, values, and the buff a cooked dish gives when eaten.
/// </summary>
public static class Comidas
{
    /// <summary>
    /// Unlisted foods give an empty string.
    /// </summary>
    public static string Nome(TipoComida c) => c switch
    {
        TipoComida.CarneVeado => "CARNE DE VEADO",
        TipoComida.CarneLobo => "CARNE DE LOBO",
        TipoComida.CarnePorco => "CARNE DE PORCO",
        TipoComida.CarneUrso => "CARNE DE URSO",
        TipoComida.CarneTigre => "CARNE DE TIGRE",
        TipoComida.AssadoVeado => "ASSADO DE VEADO",
        TipoComida.AssadoLobo => "ASSADO DE LOBO",
        TipoComida.AssadoPorco => "ASSADO DE PORCO",
        TipoComida.AssadoUrso => "ASSADO DE URSO",
        TipoComida.AssadoTigre => "ASSADO DE TIGRE",
        TipoComida.CogumeloSalteado => "COGUMELO SALTEADO",
        TipoComida.EnsopadoDePeixe => "ENSOPADO DE PEIXE",
        TipoComida.GrogueDaCasa => "GROGUE DA CASA",
        TipoComida.BanqueteDoCapitao => "BANQUETE DO CAPITAO",
        TipoComida.OvoDeGaivota => "OVO DE GAIVOTA",
        _ => "",
    };

    /// <summary>Vida, plain.</summary>
    public static int Valor(TipoComida c) => c switch
    {
        TipoComida.CarneVeado => 5,
        TipoComida.CarneLobo => 4,
        TipoComida.CarnePorco => 6,
        TipoComida.CarneUrso => 8,
        TipoComida.CarneTigre => 7,
        TipoComida.AssadoVeado => 12,
        TipoComida.AssadoLobo => 10,
        TipoComida.AssadoPorco => 14,
        TipoComida.AssadoUrso => 18,
        TipoComida.AssadoTigre => 16,
        TipoComida.CogumeloSalteado => 8,
        TipoComida.EnsopadoDePeixe => 11,
        TipoComida.GrogueDaCasa => 16,
        TipoComida.BanqueteDoCapitao => 32,
        TipoComida.OvoDeGaivota => 6,
        _ => 0,
    };

    /// <summary>
    /// Eats one food of kind <paramref name="sub"/> from the pack.  A cooked
    /// dish grants its regeneration buff; anything else heals six.  Returns
    /// false with nothing to eat.
    /// </summary>
    public static bool Come(PlayerState p, int sub, out string diz)
    {
        diz = "";
        // The id is checked before the pack is touched, so an invalid id removes nothing.
        if (!Enums.Vale<TipoComida>(sub)) return false;
        // Nothing is changed when the pack holds none.
        if (!p.Mochila.Tira(TipoItem.Comida, sub, 1)) return false;
        var c = (TipoComida)sub;
        // OvoDeGaivota and the raw Carne kinds take the else branch.
        if (Cozida(c))
        {
            // The new buff replaces the current one rather than stacking. Grogue after AssadoUrso
            // drops life regeneration to zero.
            var (vida, mana, segs) = Buff(c);
            p.BuffRegenVida = vida;
            p.BuffRegenMana = mana;
            p.BuffComidaTempo = segs;
            // Parts appear only for nonzero rates, joined by E only when both are set. AssadoLobo
            // gives "+1.5 VIDA/S E +1.5 MANA/S".
            string fala = (vida > 0 ? $"+{vida:0.#} VIDA/S" : "")
                + (vida > 0 && mana > 0 ? " E " : "")
                + (mana > 0 ? $"+{mana:0.#} MANA/S" : "");
            diz = $"BEM ALIMENTADO: {fala} POR {segs:0}S";
        }
        else
        {
            // Non-cooked food heals a flat 6, capped at VidaMax. Valor plays no part here.
            p.Vida = MathF.Min(Ficha.VidaMax(in p.Atrib), p.Vida + 6f);
            diz = "CARNE CRUA: +6 DE VIDA (A FOGUEIRA ASSA)";
        }
        return true;
    }

    /// <summary>The cooked dishes, the ones that grant a buff.</summary>
    public static bool Cozida(TipoComida c) => c is TipoComida.AssadoVeado
        or TipoComida.AssadoLobo or TipoComida.AssadoPorco or TipoComida.AssadoUrso
        or TipoComida.AssadoTigre or TipoComida.CogumeloSalteado
        or TipoComida.EnsopadoDePeixe or TipoComida.GrogueDaCasa
        or TipoComida.BanqueteDoCapitao;

    /// <summary>(vida por segundo, mana por segundo, duracao) do prato cozido.</summary>
    public static (float Vida, float Mana, float Segs) Buff(TipoComida c) => c switch
    {
        TipoComida.AssadoVeado => (2.5f, 0f, 90f),
        TipoComida.AssadoLobo => (1.5f, 1.5f, 75f),
        TipoComida.AssadoPorco => (4f, 0f, 60f),
        TipoComida.AssadoUrso => (6f, 0f, 90f),
        TipoComida.AssadoTigre => (3.5f, 2.5f, 75f),
        TipoComida.CogumeloSalteado => (0f, 3f, 90f),
        TipoComida.EnsopadoDePeixe => (2.2f, 0f, 600f),
        // Grogue: mana only.
        TipoComida.GrogueDaCasa => (0f, 1.6f, 600f),
        // Banquete: both, and the longest duration.
        TipoComida.BanqueteDoCapitao => (3.0f, 2.2f, 900f),
        _ => (0f, 0f, 0f),
    };
}
