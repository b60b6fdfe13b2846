using System;

namespace GameSim;

// Munição: um barril por tipo no navio; abastecer tira as balas da mochila do jogador.
public static class Balas
{
    public const int Tipos = 4;
    public const float MastroCaidoS = 18f;
    public static TipoRecurso RecursoDe(TipoBala t) => t switch
    {
        TipoBala.Fogo => TipoRecurso.BalaDeFogo,
        TipoBala.Metralha => TipoRecurso.Metralha,
        TipoBala.Corrente => TipoRecurso.BalaDeCorrente,
        _ => TipoRecurso.BalaDeCanhao,
    };
    public static string Nome(TipoBala t) => t switch { TipoBala.Fogo => "FOGO", TipoBala.Metralha => "METRALHA", TipoBala.Corrente => "CORRENTE", _ => "COMUM" };
    // Passa balas da mochila pro barril (até a quantidade que couber no barril).
    public static int Abastece(ShipState sh, PlayerState p)
    {
        int total = 0;
        for (int i = 0; i < Tipos; i++)
        {
            // Slot i of sh.Balas is ball type i, so the barrel order follows TipoBala 0..3.
            int item = (int)RecursoDe((TipoBala)i);
            int n = p.Mochila.Conta(TipoItem.Recurso, item);
            // If the barrel already holds its capacity or more, falta is ≤ 0 and nothing moves for
            // that type.
            int falta = sh.CapDoBarril - sh.Balas[i];
            int passa = Math.Min(n, falta);
            // Balls enter the barrel only when the backpack removal succeeds, so a failed removal
            // creates no ammunition.
            if (passa > 0 && p.Mochila.Tira(TipoItem.Recurso, item, passa)) { sh.Balas[i] += passa; total += passa; }
        }
        return total;
    }
}
