using System.Numerics;

namespace GameSim;

/// <summary>Uma mercadoria NA VITRINE de um posto: o que é, o sub-tipo, o PREÇO que o jogador paga, onde
/// fica e de quem é.</summary>
public readonly struct MercadoriaPosto
{
    public readonly TipoItem Tipo;
    public readonly int Sub;
    public readonly int Preco;
    public readonly Vector3 Pos;
    public readonly Papel Dono;   // o estoque fica na persona desse papel
    public MercadoriaPosto(TipoItem t, int sub, int preco, Vector3 pos, Papel dono)
    { Tipo = t; Sub = sub; Preco = preco; Pos = pos; Dono = dono; }
}

/// <summary>A loja do posto: a vitrine e a compra, decidida pelo servidor.</summary>
public static class Loja
{
    /// <summary>Raio máximo do balcão até a vitrine.</summary>
    public const float Alcance = 1.9f;

    /// <summary>Quanto vem em UMA compra: 40 flechas; o resto, 1.</summary>
    public static int Lote(TipoItem t, int sub) => t == TipoItem.Flecha ? 40 : 1;

    /// <summary>O PREÇO em MOEDAS de uma compra: o lote de flechas, 8; a bancada pelo `Bancadas.Preco`;
    /// o resto pelo preço de venda.</summary>
    public static int Preco(TipoItem t, int sub) =>
        t == TipoItem.Flecha ? 8 :
        t == TipoItem.Bancada ? Bancadas.Preco((TipoBancada)sub) :
        Economia.PrecoDeVenda(t, sub);

    /// <summary>A VITRINE do posto: o estoque do armário seguido das bancadas à venda
    /// (`TipoItem.Bancada`, sub = a bancada).</summary>
    public static (TipoItem, int)[] Vitrine(Papel papel)
    {
        var est = Economia.Estoque(papel);
        var mob = Economia.BancadasDe(papel);
        var todos = new (TipoItem, int)[est.Length + mob.Length];
        for (int i = 0; i < est.Length; i++) todos[i] = est[i];
        // Workbenches come after the stock, so any index from est.Length onward is a workbench.
        for (int i = 0; i < mob.Length; i++) todos[est.Length + i] = (TipoItem.Bancada, (int)mob[i]);
        return todos;
    }

    /// <summary>A COMPRA: cobra as moedas e entrega o lote. Falha = nada muda.</summary>
    public static bool Compra(PlayerState p, in MercadoriaPosto m, out string porque)
    {
        porque = "";
        // Checked first: a price of 0 or less means the item is not for sale, whatever the coins.
        if (m.Preco <= 0) { porque = "NAO ESTA A VENDA"; return false; }
        if (p.Moedas < m.Preco) { porque = "MOEDA INSUFICIENTE"; return false; }
        if (m.Tipo == TipoItem.Bancada)
        {
            if (p.Carregando) { porque = "MAOS OCUPADAS"; return false; }   // com algo nas mãos não leva a bancada
            if (!Carga.Pega(p, TipoItem.Bancada, m.Sub)) { porque = "MOCHILA CHEIA"; return false; }
            // Coins are taken only after the pickup succeeded, so a failed pickup costs nothing.
            p.Moedas -= m.Preco;
            return true;
        }
        // m.Preco pays for the whole lot, e.g. 40 arrows for 8.
        int lote = Lote(m.Tipo, m.Sub);
        // The whole lot must fit. Room for 30 of a 40-arrow lot refuses the purchase.
        if (p.Mochila.Cabem(m.Tipo, m.Sub, lote) < lote) { porque = "MOCHILA CHEIA"; return false; }
        p.Mochila.Guarda(m.Tipo, m.Sub, lote);
        p.Moedas -= m.Preco;
        return true;
    }
}
