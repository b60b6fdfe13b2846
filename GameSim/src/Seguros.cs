using System.Numerics;

namespace GameSim;

/// <summary>A agência de seguros: cobra uma parte do valor da carga no convés e, no resgate, devolve
/// essa carga ao cais de onde o navio saiu.</summary>
public static class Seguros
{
    /// <summary>10% do valor da carga no convés — o preço da apólice.</summary>
    public const float Taxa = 0.10f;
    public const int Minimo = 20;

    /// <summary>O VALOR segurado: a soma do preço avulso dos tesouros no convés.</summary>
    public static int ValorDaCarga(SimWorld w)
    {
        int v = 0;
        foreach (var it in w.NoChao)
            if (it.NoNavio && it.Tipo == TipoItem.Tesouro)
                v += Viagens.PrecoAvulso((TipoTesouro)it.Sub) * Math.Max(1, it.Qtd);
        return v;
    }

    /// <summary>
    /// Truncated, then floored at Minimo. Cargo 150 gives 15, so 20 is charged. Cargo 500 gives 50.
    /// </summary>
    public static int Preco(SimWorld w) => Math.Max(Minimo, (int)(ValorDaCarga(w) * Taxa));

    /// <summary>A venda da APÓLICE: cobra as moedas, arma o seguro e guarda o ponto do cais onde a carga
    /// volta. Falha = nada muda.</summary>
    public static bool Contrata(SimWorld w, PlayerState p, Porto pt, out string porque)
    {
        porque = "";
        if (p.Seguro) { porque = "A CARGA JA ESTA SEGURADA"; return false; }
        // Checked before the price, so an empty deck is never charged the minimum.
        if (ValorDaCarga(w) <= 0) { porque = "NAO HA BAU NO CONVES PRA SEGURAR"; return false; }
        int custo = Preco(w);
        if (p.Moedas < custo) { porque = $"O SEGURO CUSTA {custo}"; return false; }
        p.Moedas -= custo;
        p.Seguro = true;
        // A volta da carga: um pouco à frente da raiz da doca, no sentido do centro do porto.
        var fora = pt.Centro - pt.RaizDoca;
        fora.Y = 0;
        // With the centre over the dock root, +Z is used, since normalising a zero vector gives
        // NaN.
        fora = fora.LengthSquared() < 1e-3f ? Vector3.UnitZ : Vector3.Normalize(fora);
        p.SeguroPorto = pt.RaizDoca + fora * 4f;
        return true;
    }

    /// <summary>O RESSARCIMENTO: toda a carga que ainda estiver no convés volta ao cais do seguro e o
    /// seguro se desfaz. Devolve quantos itens voltaram; zero sem seguro.</summary>
    public static int Resgata(SimWorld w, PlayerState p)
    {
        if (!p.Seguro) return 0;
        int n = 0;
        foreach (var it in w.NoChao)
        {
            if (!it.NoNavio || it.Tipo != TipoItem.Tesouro) continue;
            it.NoNavio = false;
            // em fileiras de três a partir do ponto do seguro
            it.Pos = p.SeguroPorto + new Vector3(0.9f * (n % 3), 0.6f, 0.9f * (n / 3));
            it.Vel = Vector3.Zero;
            n++;
        }
        p.Seguro = false;
        return n;
    }
}
