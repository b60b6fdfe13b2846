namespace GameSim;

/// <summary>Troca entre o que o personagem veste e a mochila.</summary>
public static class Equipamento
{
    public const int Cintos = 3;

    public static bool Vestivel(TipoItem t)
        => t is TipoItem.Espada or TipoItem.Chapeu or TipoItem.Veste or TipoItem.Ferramenta;

    /// <summary>O subtipo que quer dizer "nada vestido".</summary>
    public static int Nada(TipoItem t) => 0;

    public static bool Vestindo(PlayerState p, TipoItem t) => Vestido(p, t) != Nada(t);

    public static int Vestido(PlayerState p, TipoItem t) => t switch
    {
        TipoItem.Espada     => p.EspadaAtual,
        TipoItem.Chapeu     => p.ChapeuAtual,
        TipoItem.Veste      => p.VesteAtual,
        TipoItem.Ferramenta => p.Ferramenta[0],
        _                   => 0,
    };

    /// <summary>
    /// Only swords carry a forge. The other types always give null.
    /// </summary>
    public static ArmaForjada ForjaVestida(PlayerState p, TipoItem t)
        => t == TipoItem.Espada ? p.ForjaNaMao : null;

    private static void Veste(PlayerState p, TipoItem t, int sub, ArmaForjada forja = null)
    {
        switch (t)
        {
            case TipoItem.Espada:
                p.EspadaAtual = sub;
                p.ForjaNaMao = forja;
                break;
            case TipoItem.Chapeu:
                p.ChapeuAtual = sub;
                break;
            case TipoItem.Veste:
                p.VesteAtual = sub;
                break;
            case TipoItem.Ferramenta:
                p.Ferramenta[0] = sub;
                break;
        }
    }

    /// <summary>Troca a ferramenta de um cinto com um slot da mochila (vazio ou com ferramenta).
    /// A mesma ferramenta não fica em dois cintos.</summary>
    public static bool TrocaFerramenta(PlayerState p, int cinto, int slotMochila)
    {
        if (cinto < 0 || cinto >= Cintos) return false;
        if (slotMochila < 0 || slotMochila >= Inventario.Slots) return false;
        ItemPilha item = p.Mochila[slotMochila];
        if (!item.Vazio && item.Tipo != TipoItem.Ferramenta) return false;
        int antiga = p.Ferramenta[cinto];
        // An empty slot and an empty belt leave nothing to swap.
        if (item.Vazio && antiga == 0) return false;
        if (!item.Vazio)
        {
            // Any other belt holding the same tool subtype swaps with this belt instead, so a tool
            // never sits in two belts and the backpack slot is kept.
            for (int c = 0; c < Cintos; c++)
                if (c != cinto && p.Ferramenta[c] == item.Sub)
                {
                    p.Ferramenta[c] = antiga;
                    p.Ferramenta[cinto] = item.Sub;
                    return true;
                }
        }
        p.Ferramenta[cinto] = item.Vazio ? 0 : item.Sub;
        // The old tool returns as a plain pile with no forge. A subtype of 0 or less leaves the
        // slot empty.
        p.Mochila[slotMochila] = antiga <= 0 ? default : ItemPilha.De(TipoItem.Ferramenta, antiga, 1);
        return true;
    }

    /// <summary>Veste o item do slot; o que estava vestido vai para o mesmo slot.</summary>
    public static bool EquipaSlot(PlayerState p, int slot)
    {
        if (slot < 0 || slot >= Inventario.Slots) return false;
        ItemPilha item = p.Mochila[slot];
        if (item.Vazio || !Vestivel(item.Tipo)) return false;
        // Equipping from a slot is refused while Carregando.
        if (p.Carregando) return false;
        int antigo = Vestido(p, item.Tipo);
        ArmaForjada forjaAntiga = ForjaVestida(p, item.Tipo);
        // The old subtype and forge are read before Veste overwrites them.
        Veste(p, item.Tipo, item.Sub, item.Forja);
        // The previous item goes back into the same slot as a single unit carrying its forge,
        // which is null for non-swords.
        p.Mochila[slot] = antigo == Nada(item.Tipo) ? default : ItemPilha.Forjada(item.Tipo, antigo, forjaAntiga);
        return true;
    }

    public static bool Desequipa(PlayerState p, TipoItem t)
    {
        if (!Vestivel(t)) return false;
        int atual = Vestido(p, t);
        if (atual == Nada(t)) return false;
        int slot = p.Mochila.PrimeiroVazio();
        // With no empty slot, nothing changes.
        if (slot < 0) return false;
        p.Mochila[slot] = ItemPilha.Forjada(t, atual, ForjaVestida(p, t));
        // Wearing Nada with a null forge also clears ForjaNaMao for swords.
        Veste(p, t, Nada(t), null);
        return true;
    }

    /// <summary>Troca o que está vestido de um tipo com o slot (vazio ou do mesmo tipo).</summary>
    public static bool Troca(PlayerState p, TipoItem tipo, int slot)
    {
        if (!Vestivel(tipo) || slot < 0 || slot >= Inventario.Slots) return false;
        ItemPilha item = p.Mochila[slot];
        if (!item.Vazio && item.Tipo != tipo) return false;
        int antigo = Vestido(p, tipo);
        if (item.Vazio && antigo == Nada(tipo)) return false;
        ArmaForjada forjaAntiga = ForjaVestida(p, tipo);
        // An empty slot unequips the type. The old item then takes that slot.
        Veste(p, tipo, item.Vazio ? Nada(tipo) : item.Sub, item.Vazio ? null : item.Forja);
        p.Mochila[slot] = antigo == Nada(tipo) ? default : ItemPilha.Forjada(tipo, antigo, forjaAntiga);
        return true;
    }

    public static bool EquipaTipo(PlayerState p, TipoItem t, int sub)
    {
        // Equips the first matching slot, forged or not.
        for (int i = 0; i < Inventario.Slots; i++)
        {
            if (!p.Mochila[i].Vazio && p.Mochila[i].Tipo == t && p.Mochila[i].Sub == sub)
                return EquipaSlot(p, i);
        }
        return false;
    }
}
