namespace GameSim;

/// <summary>
/// The workbenches: their names, what each is for, the furniture that stands
/// for it, and what the carpenter asks for one.
/// </summary>
public static class Bancadas
{
    /// <summary>
    /// Nome falls back to an empty string. Alfaiataria maps to MesaCostura and back through Do.
    /// Fogueira maps to its furniture, but Do returns Nenhuma for that piece. Preco is 0 for
    /// Fogueira and Nenhuma. AVenda lists the sold benches in rising price: 150, 180, 200, 280,
    /// 320.
    /// </summary>
    public static string Nome(TipoBancada b) => b switch
    {
        TipoBancada.Forja => "FORJA",
        TipoBancada.Serraria => "SERRARIA",
        TipoBancada.Bigorna => "BIGORNA",
        TipoBancada.Bancada => "BANCADA",
        TipoBancada.Alfaiataria => "ALFAIATARIA",
        TipoBancada.Fogueira => "FOGUEIRA",
        _ => "",
    };

    /// <summary>What the bench is for.</summary>
    public static string Diz(TipoBancada b) => b switch
    {
        TipoBancada.Forja => "FUNDE MINERIO EM LINGOTE",
        TipoBancada.Serraria => "APARA TORA EM TABUA",
        TipoBancada.Bigorna => "BATE METAL: ARMA E FERRAMENTA",
        TipoBancada.Bancada => "MARCENARIA: ARCO, FLECHA E FERRAMENTA",
        TipoBancada.Alfaiataria => "COURO E PANO: CHAPEU E VESTE",
        TipoBancada.Fogueira => "ASSA CARNE E SALTEIA COGUMELO",
        _ => "",
    };

    /// <summary>The furniture piece for each bench; anything else maps to the
    /// sewing table.</summary>
    public static TipoMovel Movel(TipoBancada b) => b switch
    {
        TipoBancada.Forja => TipoMovel.Forja,
        TipoBancada.Serraria => TipoMovel.Serraria,
        TipoBancada.Bigorna => TipoMovel.Bigorna,
        TipoBancada.Bancada => TipoMovel.Bancada,
        TipoBancada.Fogueira => TipoMovel.Fogueira,
        _ => TipoMovel.MesaCostura,
    };

    /// <summary>What the carpenter asks per bench. 0 = not sold.</summary>
    public static int Preco(TipoBancada b) => b switch
    {
        TipoBancada.Serraria => 180,
        TipoBancada.Bancada => 150,
        TipoBancada.Alfaiataria => 200,
        TipoBancada.Forja => 320,
        TipoBancada.Bigorna => 280,
        _ => 0,
    };

    /// <summary>The bench a furniture piece <paramref name="m"/> provides, or
    /// Nenhuma for any other piece.</summary>
    public static TipoBancada Do(TipoMovel m) => m switch
    {
        TipoMovel.Forja => TipoBancada.Forja,
        TipoMovel.Serraria => TipoBancada.Serraria,
        TipoMovel.Bigorna => TipoBancada.Bigorna,
        TipoMovel.Bancada => TipoBancada.Bancada,
        TipoMovel.MesaCostura => TipoBancada.Alfaiataria,
        _ => TipoBancada.Nenhuma,
    };

    /// <summary>The benches for sale, in order. Never the Fogueira.</summary>
    public static readonly TipoBancada[] AVenda =
        {
            TipoBancada.Bancada, TipoBancada.Serraria, TipoBancada.Alfaiataria,
            TipoBancada.Bigorna, TipoBancada.Forja,
        };
}
