namespace GameSim;

/// <summary>
/// Cores de bloco do casco: a posição de cada material no catálogo é o sub
/// do item, e cada uma tem um nome.
/// </summary>
public static class CoresDeBloco
{
    /// <summary>
    /// The index here is the item sub. Nomes must keep the same order and length.
    /// </summary>
    public static readonly BlocoNavio[] Mats =
    {
        BlocoNavio.Casco, BlocoNavio.CascoEsc, BlocoNavio.Fundo, BlocoNavio.Listra,
        BlocoNavio.Conves, BlocoNavio.ConvesEsc, BlocoNavio.Cinta, BlocoNavio.Trave,
    };

    public static readonly string[] Nomes =
    {
        "TABUAS CLARAS", "TABUAS ESCURAS", "TABUAS BRANCAS", "TABUAS VERMELHAS",
        "TABUAS DE CONVES", "CONVES ESCURO", "FRISO VERMELHO", "MADEIRA ESCURA",
    };

    /// <summary>
    /// A material not in the list maps to sub 0, the same as Casco.
    /// </summary>
    public static int SubDe(BlocoNavio m)
    {
        for (int i = 0; i < Mats.Length; i++) if (Mats[i] == m) return i;
        return 0;
    }

    /// <summary>
    /// An out-of-range sub shows the first name.
    /// </summary>
    public static string Nome(int sub) => sub >= 0 && sub < Nomes.Length ? Nomes[sub] : Nomes[0];
}
