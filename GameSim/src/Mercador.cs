using System.Numerics;

namespace GameSim;

/// <summary>
/// O mercador: vende cubos que não saem da forja, poucas peças por dia a cada jogador.
///
/// PREÇO: base por peça + 25% a cada compra: compra i paga base × 1,25^i. Esgotou as do dia,
/// volta amanhã. O estado mora no PlayerState; o dinheiro é do jogador (Moedas).
/// </summary>
public static class Mercador
{
    public const int PorDia = 3;
    public const float SubidaPorCompra = 1.25f;

    /// <summary>Ficha da ilha do mercador, derivada da semente do mundo.</summary>
    public static FichaDeIlha Ficha(int sementeDoMundo)
    {
        // The XOR keeps this Rng stream apart from others seeded with the same world seed.
        var r = new Rng(sementeDoMundo ^ 0x3E2CAD0);
        // Recua do berço uma fração da largura, com desvio sorteado; o lado em z também é sorteado.
        float x = Mundo.Berco.X - 0.34f * (Mundo.Berco.X + Mundo.MeiaLargura) - r.Float() * 800f;
        // One bit picks the side of z, and the magnitude is 900 to 3100.
        float lado = (r.Next() & 1u) == 0u ? 1f : -1f;
        float z = lado * (900f + r.Float() * 2200f);
        // Keeps the island at least 700 inside every world edge.
        x = Math.Clamp(x, -Mundo.MeiaLargura + 700f, Mundo.MeiaLargura - 700f);
        z = Math.Clamp(z, -Mundo.MeiaAltura + 700f, Mundo.MeiaAltura - 700f);
        return new FichaDeIlha(sementeDoMundo * 37 + 15916, new Vector3(x, 0f, z), 150,
            PapelDaIlha.Mercador);
    }

    /// <summary>Preço-base por peça.</summary>
    public static int PrecoBase(TipoCubo c) => c switch
    {
        TipoCubo.Nucleo       => 800,
        TipoCubo.Gema         => 1400,
        TipoCubo.GemaAbissal  => 2000,
        TipoCubo.JoiaDaTerra  => 2400,
        TipoCubo.JoiaDaMente  => 3000,
        _ => 0,
    };

    /// <summary>Preço atual de UMA peça para este jogador = base × 1,25^compras já feitas.</summary>
    public static int Preco(PlayerState p, TipoCubo c)
        => (int)(PrecoBase(c) * Math.Pow(SubidaPorCompra, p.MercadorCompras));

    /// <summary>Quantas ainda saem hoje para este jogador (reinicia na virada do dia do mundo).</summary>
    public static int RestamHoje(PlayerState p, int dia)
        => p.MercadorDia == dia ? Math.Max(0, PorDia - p.MercadorHoje) : PorDia;

    /// <summary>Compra o slot i do estoque. true = pagou e a peça foi pra mochila; false = porquê em <paramref name="porque"/>.</summary>
    public static bool Compra(PlayerState p, int i, int dia, out string porque)
    {
        // A bad slot fails with an empty reason.
        if (i < 0 || i >= Estoque.Length) { porque = ""; return false; }
        var c = Estoque[i];
        // The daily limit is checked before the price and the backpack space.
        if (RestamHoje(p, dia) <= 0) { porque = "O MERCADOR JA VENDEU O DO DIA - VOLTE AMANHA"; return false; }
        // MercadorCompras is not reset on the day rollover here, so prices keep rising across
        // days. For example, Nucleo after two buys costs 800 × 1.5625 = 1250.
        int preco = Preco(p, c);
        if (p.Moedas < preco) { porque = $"{Forjas.NomeCubo(c)} CUSTA {preco}"; return false; }
        var ic = Forjas.Custa(c); var it = ic.Item1; int q = ic.Item2;
        // Any nonzero return counts as no room. Coins are taken only after this check.
        if (p.Mochila.Guarda(it, q, 1) > 0) { porque = "MOCHILA CHEIA"; return false; }
        p.Moedas -= preco;
        // The day resets lazily on the first purchase of a new day. Until then RestamHoje treats a
        // stale day as a full PorDia.
        if (p.MercadorDia != dia) { p.MercadorDia = dia; p.MercadorHoje = 0; }
        p.MercadorHoje++;
        p.MercadorCompras++;
        porque = "";
        return true;
    }

    public static readonly TipoCubo[] Estoque =
    {
        TipoCubo.Nucleo, TipoCubo.Gema, TipoCubo.GemaAbissal, TipoCubo.JoiaDaTerra, TipoCubo.JoiaDaMente,
    };
}
