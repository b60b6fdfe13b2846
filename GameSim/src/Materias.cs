using System.Numerics;

namespace GameSim;

/// <summary>
/// Matéria do equipamento forjado: cobre, ferro, ferro frio, mitral e adamante. A matéria vive no
/// subtipo do item, em faixas de <see cref="Passo"/>: o resto da divisão é o molde, o quociente a matéria.
/// </summary>
public static class Materias
{
    /// <summary>Passo entre faixas de matéria dentro do subtipo do Forjado. A faixa 0-99 é a padrão.</summary>
    public const int Passo = 100;

    /// <summary>Código de MOLDE do subtipo.</summary>
    public static int Molde(int sub) => sub % Passo;

    /// <summary>Matéria do subtipo. Faixa fora das conhecidas é Padrao.</summary>
    public static MateriaEquip Da(int sub)
    {
        // Integer division gives the band. For example, sub 305 has mould 5 and band 3.
        int k = sub / Passo;
        // The cast assumes MateriaEquip values 0–5 are the bands in order. Any other k, including
        // a negative one, falls back to Padrao.
        return k is >= 0 and <= 5 ? (MateriaEquip)(byte)k : MateriaEquip.Padrao;
    }

    /// <summary>
    /// A band already in molde is dropped, so Compoe(305, m) builds on mould 5. Da(Compoe(x, m))
    /// returns m for m in 0–5 and x ≥ 0.
    /// </summary>
    public static int Compoe(int molde, MateriaEquip m) => molde % Passo + (byte)m * Passo;

    /// <summary>Multiplicador da matéria na base do item.</summary>
    public static float Mult(MateriaEquip m) => m switch
    {
        MateriaEquip.Cobre     => SimConfig.MatCobre,
        MateriaEquip.Ferro     => SimConfig.MatFerro,
        MateriaEquip.FerroFrio => SimConfig.MatFerroFrio,
        MateriaEquip.Mitral    => SimConfig.MatMitral,
        MateriaEquip.Adamante  => SimConfig.MatAdamante,
        _ => 1f,
    };

    /// <summary>
    /// Padrao has an empty name, which is why NomeCom adds no " DE " suffix for it.
    /// </summary>
    public static string Nome(MateriaEquip m) => m switch
    {
        MateriaEquip.Cobre     => "COBRE",
        MateriaEquip.Ferro     => "FERRO",
        MateriaEquip.FerroFrio => "FERRO FRIO",
        MateriaEquip.Mitral    => "MITRAL",
        MateriaEquip.Adamante  => "ADAMANTE",
        _ => "",
    };

    /// <summary>Nome em jogo: "ESPADA DE FERRO FRIO". Na matéria padrão fica só o molde.</summary>
    public static string NomeCom(string molde, int sub)
    {
        var m = Da(sub);
        return m == MateriaEquip.Padrao ? molde : molde + " DE " + Nome(m);
    }

    /// <summary>Lingote gasto na fundição; fora das ligas conhecidas é o de ferro.</summary>
    public static TipoRecurso Lingote(MateriaEquip m) => m switch
    {
        MateriaEquip.Cobre     => TipoRecurso.LingoteCobre,
        MateriaEquip.FerroFrio => TipoRecurso.LingoteFerroFrio,
        MateriaEquip.Mitral    => TipoRecurso.LingoteMitral,
        MateriaEquip.Adamante  => TipoRecurso.LingoteAdamante,
        _ => TipoRecurso.LingoteFerro,
    };

    /// <summary>Cor da peça ACABADA. Ferro e padrão ficam no cinza-frio.</summary>
    public static (byte, byte, byte) Cor(MateriaEquip m) => m switch
    {
        MateriaEquip.Cobre     => (198, 118, 62),
        MateriaEquip.FerroFrio => (150, 186, 214),
        MateriaEquip.Mitral    => (178, 232, 246),
        MateriaEquip.Adamante  => (120, 116, 150),
        _ => (206, 214, 228),
    };

    /// <summary>Nível mínimo do veio da matéria: cobre 1, ferro 2, ferro frio 3, mitral e adamante 4.</summary>
    public static int NivelDoVeio(MateriaEquip m) => m switch
    {
        MateriaEquip.Cobre     => 1,
        MateriaEquip.Ferro     => 2,
        MateriaEquip.FerroFrio => 3,
        MateriaEquip.Mitral    => 4,
        MateriaEquip.Adamante  => 4,
        _ => 1,
    };

    /// <summary>Do metal mais fácil pro mais difícil.</summary>
    public static readonly MateriaEquip[] Todas =
    {
        MateriaEquip.Cobre, MateriaEquip.Ferro,
        MateriaEquip.FerroFrio, MateriaEquip.Mitral, MateriaEquip.Adamante,
    };
}
