/*
 * Keeps a fixed backpack of 24 ItemPilha values and the rules for filling and emptying it. Storing
 * first tops up stacks that MesmaCoisa treats as the same item, then opens empty slots. Cabem runs
 * the same two passes without writing, so a caller can check for room before calling Guarda.
 * Forged items never merge, because MesmaCoisa rejects any stack with a Forja. Removal, moves and
 * lookups scan slots in index order, so the lowest matching slot is used first.
 */
using System;

namespace GameSim;

/// <summary>Mochila de slots fixos com pilhas.</summary>
public sealed class Inventario
{
    public const int Slots = 24;

    public readonly ItemPilha[] Itens = new ItemPilha[Slots];

    /// <summary>
    /// Returns a reference, so callers can overwrite or edit a slot in place, as with
    /// p.Mochila[slot] = ...
    /// </summary>
    public ref ItemPilha this[int i] => ref Itens[i];

    /// <summary>Quantos dos <paramref name="qtd"/> itens cabem, sem guardar nada.</summary>
    public int Cabem(TipoItem tipo, int sub, int qtd)
    {
        if (tipo == TipoItem.Nenhum || qtd <= 0) return 0;
        ItemPilha modelo = ItemPilha.De(tipo, sub, 0);
        int cabe = 0;
        // Only stackable types can use free room in existing stacks. For example, a stack of 90
        // arrows with Teto 999 offers room for 909 more.
        if (modelo.Empilhavel)
        {
            for (int i = 0; i < Slots && cabe < qtd; i++)
                if (!Itens[i].Vazio && Itens[i].MesmaCoisa(in modelo))
                    cabe += Itens[i].Teto - Itens[i].Qtd;
        }
        for (int i = 0; i < Slots && cabe < qtd; i++)
            if (Itens[i].Vazio) cabe += modelo.Teto;
        // Both loops stop once the room reaches qtd, but the sum can overshoot, so it is capped.
        // With two empty slots, ore and qtd 150, cabe becomes 198 and 150 is returned.
        return Math.Min(cabe, qtd);
    }

    /// <summary>Guarda os itens: primeiro completa pilhas iguais, depois ocupa slots vazios.
    /// Devolve quantos sobraram.</summary>
    public int Guarda(TipoItem tipo, int sub, int qtd = 1)
    {
        // On invalid input nothing is stored, and the whole qtd comes back as leftover.
        if (tipo == TipoItem.Nenhum || qtd <= 0) return qtd;
        ItemPilha modelo = ItemPilha.De(tipo, sub, 0);
        if (modelo.Empilhavel)
        {
            for (int i = 0; i < Slots && qtd > 0; i++)
            {
                if (!Itens[i].Vazio && Itens[i].MesmaCoisa(in modelo))
                {
                    int n = Math.Min(Itens[i].Teto - Itens[i].Qtd, qtd);
                    Itens[i].Qtd += n;
                    qtd -= n;
                }
            }
        }
        for (int i = 0; i < Slots && qtd > 0; i++)
        {
            if (Itens[i].Vazio)
            {
                int n = Math.Min(modelo.Teto, qtd);
                Itens[i] = ItemPilha.De(tipo, sub, n);
                qtd -= n;
            }
        }
        // A non-zero result means the backpack ran out of room; whatever was already stored stays
        // stored.
        return qtd;
    }

    public bool GuardaForjada(TipoItem tipo, int sub, ArmaForjada forja)
    {
        // Without a forge, the item goes through the normal Guarda path. A forged item always
        // takes a whole empty slot, and false means no slot was free.
        if (forja == null) return Guarda(tipo, sub, 1) == 0;
        int slot = PrimeiroVazio();
        if (slot < 0) return false;
        Itens[slot] = ItemPilha.Forjada(tipo, sub, forja);
        return true;
    }

    /// <summary>Move uma pilha para outra: ocupa o vazio, junta iguais ou troca as duas.</summary>
    public static void MovePilha(ref ItemPilha de, ref ItemPilha para)
    {
        if (de.Vazio) return;
        if (para.Vazio)
        {
            para = de;
            de = default;
            return;
        }
        // Only the same unforged stackable items merge; in every other case the two stacks swap.
        if (para.MesmaCoisa(in de) && de.Empilhavel)
        {
            int n = Math.Min(para.Teto - para.Qtd, de.Qtd);
            para.Qtd += n;
            de.Qtd -= n;
            if (de.Qtd <= 0) de = default;
            return;
        }
        (de, para) = (para, de);
    }

    public bool Tira(TipoItem tipo, int sub, int qtd)
    {
        // The full count is checked first, so removal is all or nothing, and a false result leaves
        // the backpack untouched.
        if (Conta(tipo, sub) < qtd) return false;
        for (int i = 0; i < Slots && qtd > 0; i++)
        {
            ref ItemPilha pilha = ref Itens[i];
            // Matches on Tipo and Sub only, without looking at Forja.
            if (!pilha.Vazio && pilha.Tipo == tipo && pilha.Sub == sub)
            {
                int n = Math.Min(pilha.Qtd, qtd);
                pilha.Qtd -= n;
                qtd -= n;
                if (pilha.Qtd <= 0) pilha = default;
            }
        }
        return true;
    }

    public bool TiraUm(int slot)
    {
        if (slot < 0 || slot >= Slots || Itens[slot].Vazio) return false;
        Itens[slot].Qtd--;
        if (Itens[slot].Qtd <= 0) Itens[slot] = default;
        return true;
    }

    public int Acha(TipoItem tipo, int sub)
    {
        for (int i = 0; i < Slots; i++)
            if (!Itens[i].Vazio && Itens[i].Tipo == tipo && Itens[i].Sub == sub) return i;
        return -1;
    }

    public int Conta(TipoItem tipo, int sub)
    {
        int total = 0;
        foreach (ItemPilha pilha in Itens)
            if (!pilha.Vazio && pilha.Tipo == tipo && pilha.Sub == sub) total += pilha.Qtd;
        return total;
    }

    public int ContaTipo(TipoItem tipo)
    {
        int total = 0;
        foreach (ItemPilha pilha in Itens)
            if (!pilha.Vazio && pilha.Tipo == tipo) total += pilha.Qtd;
        return total;
    }

    public void Move(int de, int para)
    {
        if (de == para || de < 0 || para < 0 || de >= Slots || para >= Slots) return;
        // Works like MovePilha but by index. Equal stackable items merge into para; anything else
        // swaps, including a swap with an empty slot.
        if (!Itens[de].Vazio && !Itens[para].Vazio && Itens[de].MesmaCoisa(in Itens[para]) && Itens[para].Empilhavel)
        {
            int n = Math.Min(Itens[para].Teto - Itens[para].Qtd, Itens[de].Qtd);
            Itens[para].Qtd += n;
            Itens[de].Qtd -= n;
            if (Itens[de].Qtd <= 0) Itens[de] = default;
            return;
        }
        (Itens[de], Itens[para]) = (Itens[para], Itens[de]);
    }

    public int PrimeiroVazio()
    {
        for (int i = 0; i < Slots; i++)
            if (Itens[i].Vazio) return i;
        return -1;
    }

    /// <summary>
    /// Full means there is no empty slot, even if some stacks still have room.
    /// </summary>
    public bool Cheia => PrimeiroVazio() < 0;
}
