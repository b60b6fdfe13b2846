namespace GameSim;

/// <summary>A TABERNA: pratos que custam moedas e dão um buff de regeneração de vida e de mana por um
/// tempo.</summary>
public static class Taberna
{
    public readonly record struct Prato(string Nome, int Preco, float Vida, float Mana, float Tempo);

    /// <summary>Os pratos da casa: nome, preço, regeneração de vida e de mana, e duração.</summary>
    public static readonly Prato[] Pratos =
    {
        new("ENSOPADO DE PEIXE", 25, 2.2f, 0f, 600f),
        new("GROGUE DA CASA", 35, 0f, 1.6f, 600f),
        new("BANQUETE DO CAPITAO", 70, 3f, 2.2f, 900f),       // o de topo, mais caro e por mais tempo
    };

    /// <summary>Paga o preço e liga o buff do prato (renova o tempo se já estava ligado).</summary>
    public static bool Serve(PlayerState p, int i, out string porque)
    {
        // An out-of-range index picks the nearest dish: -1 serves the first, 7 the last.
        var pr = Pratos[Math.Clamp(i, 0, Pratos.Length - 1)];
        if (p.Moedas < pr.Preco) { porque = $"{pr.Nome} CUSTA {pr.Preco}"; return false; }
        p.Moedas -= pr.Preco;
        // Buffs are overwritten, not added. A dish with 0 mana regen clears an earlier mana buff.
        p.BuffRegenVida = pr.Vida;
        p.BuffRegenMana = pr.Mana;
        p.BuffComidaTempo = pr.Tempo;
        porque = "";
        return true;
    }
}
