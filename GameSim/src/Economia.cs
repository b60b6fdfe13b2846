/*
 * Sets the port's prices: what a role pays for a backpack item, what the player pays for goods and
 * benches, and which stock and benches each role offers. Every sale removes one unit from the
 * backpack and credits PlayerState.Moedas, and every purchase checks coins first. Equipment is
 * priced from Oficina.Livro recipes through a dictionary that is built once, on the first call to
 * ValorEquip.
 */
using System;
using System.Collections.Generic;

namespace GameSim;

/// <summary>Preços do porto: o que cada papel compra do jogador, o que vende e por quanto.</summary>
public static class Economia
{
    /// <summary>
    /// Stays null until the first ValorEquip call fills it. Afterwards it maps each (output type,
    /// sub) to the value of that recipe's ingredients.
    /// </summary>
    static Dictionary<(TipoItem, int), int> _valorEquip;
    public const int PisoDoEquip = 1;

    /// <summary>
    /// Fixed ore prices. Any value outside the listed cases sells for 0.
    /// </summary>
    public static int Preco(Minerio m) => m switch
    {
        Minerio.Cobre => 2,
        Minerio.Ferro => 3,
        Minerio.Prata => 6,
        Minerio.Ouro => 12,
        Minerio.FerroFrio => 25,
        Minerio.Mitral => 40,
        Minerio.Adamante => 60,
        _ => 0
    };

    /// <summary>Vende uma unidade do minério da mochila; devolve as moedas ganhas (0 se não tinha).</summary>
    public static int Vender(PlayerState p, Minerio m)
    {
        int sub = (int)m;
        // Only ore values 1 to 7 are sold. Any other value returns 0 and leaves the backpack
        // untouched.
        if (sub <= 0 || sub > 7) return 0;
        // Scans the 24 backpack slots in order, so the first matching stack loses the unit. The
        // pay comes from Preco(m), not from the stack's own Valor.
        for (int i = 0; i < 24; i++)
        {
            ref ItemPilha pilha = ref p.Mochila[i];
            if (!pilha.Vazio && pilha.Tipo == TipoItem.Minerio && pilha.Sub == sub)
            {
                p.Mochila.TiraUm(i);
                int ganho = Preco(m);
                p.Moedas += ganho;
                return ganho;
            }
        }
        return 0;
    }

    public static int VenderSlot(PlayerState p, int slot) => VenderSlotPara(p, slot, Papel.Deposito);

    /// <summary>Vende uma unidade do slot; o item que o jogador está carregando não se vende.</summary>
    public static int VenderSlotPara(PlayerState p, int slot, Papel papel)
    {
        if (slot < 0 || slot >= 24) return 0;
        // The slot the player is currently carrying is refused, even if it holds something
        // sellable.
        if (slot == p.CarregaSlot && p.Carregando) return 0;
        ItemPilha pilha = p.Mochila[slot];
        int ganho = Paga(papel, in pilha);
        // A zero price removes nothing, so unsellable items stay in the backpack.
        if (ganho <= 0) return 0;
        p.Mochila.TiraUm(slot);
        p.Moedas += ganho;
        return ganho;
    }

    public static int Paga(Papel papel, in ItemPilha it)
    {
        if (it.Vazio) return 0;
        // Tradeable types pay the stack's Valor. The four equipment types go through ValorEquip,
        // and anything else pays 0.
        if (Negociavel(it.Tipo)) return it.Valor;
        return it.Tipo is TipoItem.Ferramenta or TipoItem.Espada or TipoItem.Veste or TipoItem.Chapeu
            ? ValorEquip(it.Tipo, it.Sub) : 0;
    }

    /// <summary>Valor de um equipamento: 60% do valor dos ingredientes da receita, nunca abaixo do piso.</summary>
    public static int ValorEquip(TipoItem t, int sub)
    {
        if (sub <= 0) return 0;
        if (_valorEquip == null)
        {
            _valorEquip = new Dictionary<(TipoItem, int), int>();
            foreach (Receita receita in Oficina.Livro)
            {
                // Only recipes that output equipment are priced. Each ingredient counts as Valor
                // of one unit times its quantity. A later recipe with the same output overwrites
                // an earlier one.
                if (receita.Saida is not (TipoItem.Ferramenta or TipoItem.Espada or TipoItem.Veste or TipoItem.Chapeu)) continue;
                int soma = 0;
                foreach (Ingrediente ing in receita.Custa)
                    soma += ItemPilha.De(ing.Tipo, ing.Sub, 1).Valor * ing.Qtd;
                // Example: ingredients summing to 7 give (int)4.2 = 4. A sum of 1 gives 0, which
                // is raised to the floor of 1.
                _valorEquip[(receita.Saida, receita.SaidaSub)] = Math.Max(PisoDoEquip, (int)(soma * 0.6f));
            }
        }
        // Equipment with no recipe still sells for PisoDoEquip. A sub of 0 or less returns 0
        // before the cache is touched.
        return _valorEquip.TryGetValue((t, sub), out int valor) ? valor : PisoDoEquip;
    }

    public static bool Negociavel(TipoItem t)
        => t is TipoItem.Minerio or TipoItem.Recurso or TipoItem.Comida or TipoItem.Bloco;

    public static int PrecoDeVenda(TipoItem t, int sub)
        => Math.Max(1, (int)MathF.Ceiling(ItemPilha.De(t, sub, 1).Valor * 2.2f));

    public static bool Comprar(PlayerState p, TipoItem t, int sub, int qtd = 1)
    {
        if (!Negociavel(t)) return false;
        int custo = PrecoDeVenda(t, sub) * qtd;
        // A quantity of zero or less makes the cost non-positive, so the purchase fails.
        if (custo <= 0 || p.Moedas < custo) return false;
        // All units must fit, as in Loja.Compra; coins are taken only once they are stored.
        if (p.Mochila.Cabem(t, sub, qtd) < qtd) return false;
        p.Mochila.Guarda(t, sub, qtd);
        p.Moedas -= custo;
        return true;
    }

    public static TipoBancada[] BancadasDe(Papel papel) => papel switch
    {
        Papel.Ferreiro => new[] { TipoBancada.Forja, TipoBancada.Bigorna },
        Papel.Deposito => new[] { TipoBancada.Serraria, TipoBancada.Bancada },
        Papel.Alfaiate => new[] { TipoBancada.Alfaiataria },
        _ => Array.Empty<TipoBancada>()
    };

    public static bool ComprarBancada(PlayerState p, TipoBancada b)
    {
        int preco = Bancadas.Preco(b);
        if (preco <= 0 || p.Moedas < preco) return false;
        // A positive return from Guarda is treated as units that did not fit, and the purchase is
        // refused before any coins are taken.
        if (p.Mochila.Guarda(TipoItem.Bancada, (int)b, 1) > 0) return false;
        p.Moedas -= preco;
        return true;
    }

    /// <summary>
    /// The (type, sub) pairs each role offers for sale. Roles not listed get an empty array.
    /// </summary>
    public static (TipoItem, int)[] Estoque(Papel papel) => papel switch
    {
        Papel.Ferreiro => new[] { (TipoItem.Minerio, 1), (TipoItem.Minerio, 2), (TipoItem.Recurso, 1) },
        Papel.Deposito => new[] { (TipoItem.Recurso, 5), (TipoItem.Recurso, 7), (TipoItem.Recurso, 3) },
        Papel.Alfaiate => new[] { (TipoItem.Recurso, 6), (TipoItem.Recurso, 3) },
        Papel.Itens => new[] { (TipoItem.Recurso, 4), (TipoItem.Recurso, 2) },
        Papel.Taberna => new[] { (TipoItem.Comida, 12), (TipoItem.Comida, 13), (TipoItem.Comida, 14) },
        Papel.Armas => new[] { (TipoItem.Recurso, 9), (TipoItem.Flecha, 0) },
        _ => Array.Empty<(TipoItem, int)>()
    };
}
