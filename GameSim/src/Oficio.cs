/*
 * Tabulates gathering tools by level and family, names tools and resources, prices resources for
 * the market, and turns ores, material tiers and plants into a required level. PodeColher compares
 * a tool level with such a level, FamiliaServe checks the family, MelhorPara picks the held tool
 * to test, and TempoDeColheita gives seconds per hit. Example: an iron pickaxe (level 3, speed 1 +
 * 3 × 0.35 = 2.05) on silver (level 2) takes (0.7 + 2 × 0.55) / 2.05 ≈ 0.88 s; bare hands on a
 * level-1 resource take 1.25 s, and no hit goes under 0.35 s.
 */
namespace GameSim;

/// <summary>
/// Gathering tools: their level, family, name and speed, and the levels of
/// the resources they work on.
/// </summary>
/// <remarks>
/// A tool one level below the resource still gathers it.
/// </remarks>
public static class Oficio
{
    /// <summary>Pickaxe / Axe / Scythe level: stone 1, copper 2, iron 3, mitral 4.</summary>
    public static int NivelDa(TipoFerramenta f) => f switch
    {
        TipoFerramenta.PicaretaPedra or TipoFerramenta.MachadoPedra
            or TipoFerramenta.FoicePedra => 1,
        TipoFerramenta.PicaretaCobre or TipoFerramenta.MachadoCobre
            or TipoFerramenta.FoiceCobre => 2,
        TipoFerramenta.PicaretaFerro or TipoFerramenta.MachadoFerro
            or TipoFerramenta.FoiceFerro => 3,
        TipoFerramenta.PicaretaMitral or TipoFerramenta.MachadoMitral
            or TipoFerramenta.FoiceMitral => 4,
        TipoFerramenta.Pa => 1,
        _ => 0,
    };

    /// <summary>
    /// Sorts the twelve graded tools into three families and the shovel into its own; Nenhuma or
    /// any other value has no family, which FamiliaServe accepts only when no family is asked.
    /// </summary>
    public static FamiliaFerr FamiliaDa(TipoFerramenta f) => f switch
    {
        TipoFerramenta.PicaretaPedra or TipoFerramenta.PicaretaCobre
            or TipoFerramenta.PicaretaFerro or TipoFerramenta.PicaretaMitral => FamiliaFerr.Picareta,
        TipoFerramenta.MachadoPedra or TipoFerramenta.MachadoFerro
            or TipoFerramenta.MachadoCobre or TipoFerramenta.MachadoMitral => FamiliaFerr.Machado,
        TipoFerramenta.FoicePedra or TipoFerramenta.FoiceFerro
            or TipoFerramenta.FoiceCobre or TipoFerramenta.FoiceMitral => FamiliaFerr.Foice,
        TipoFerramenta.Pa => FamiliaFerr.Pa,
        _ => FamiliaFerr.Nenhuma,
    };

    /// <summary>
    /// Nenhuma and unknown families give an empty string.
    /// </summary>
    public static string NomeFamilia(FamiliaFerr f) => f switch
    {
        FamiliaFerr.Picareta => "PICARETA",
        FamiliaFerr.Machado => "MACHADO",
        FamiliaFerr.Foice => "FOICE",
        FamiliaFerr.Pa => "PA",
        _ => "",
    };

    /// <summary>
    /// Nenhuma and any unlisted value read as bare hands.
    /// </summary>
    public static string NomeFerramenta(TipoFerramenta f) => f switch
    {
        TipoFerramenta.PicaretaPedra => "PICARETA DE PEDRA",
        TipoFerramenta.PicaretaCobre => "PICARETA DE COBRE",
        TipoFerramenta.PicaretaFerro => "PICARETA DE FERRO",
        TipoFerramenta.PicaretaMitral => "PICARETA DE MITRAL",
        TipoFerramenta.MachadoPedra => "MACHADO DE PEDRA",
        TipoFerramenta.MachadoCobre => "MACHADO DE COBRE",
        TipoFerramenta.MachadoFerro => "MACHADO DE FERRO",
        TipoFerramenta.MachadoMitral => "MACHADO DE MITRAL",
        TipoFerramenta.FoicePedra => "FOICE DE PEDRA",
        TipoFerramenta.FoiceCobre => "FOICE DE COBRE",
        TipoFerramenta.FoiceFerro => "FOICE DE FERRO",
        TipoFerramenta.FoiceMitral => "FOICE DE MITRAL",
        TipoFerramenta.Pa => "PA",
        _ => "MAOS NUAS",
    };

    /// <summary>1 + 0.35 por nivel.</summary>
    public static float Rapidez(TipoFerramenta f) => 1.0f + NivelDa(f) * 0.35f;

    /// <summary>
    /// Unlisted resources give an empty name; the relics and the totem are named here, yet
    /// ValorRecurso gives them 0.
    /// </summary>
    public static string NomeRecurso(TipoRecurso r) => r switch
    {
        TipoRecurso.Pedra => "PEDRA",
        TipoRecurso.BalaDeCanhao => "BALA DE CANHAO",
        TipoRecurso.BalaDeFogo => "BALA DE FOGO",
        TipoRecurso.Metralha => "METRALHA",
        TipoRecurso.BalaDeCorrente => "BALA DE CORRENTE",
        TipoRecurso.Perola => "PEROLA",
        TipoRecurso.Cogumelo => "COGUMELO",
        TipoRecurso.Fibra => "FIBRA",
        TipoRecurso.Resina => "RESINA",
        TipoRecurso.Madeira => "MADEIRA",
        TipoRecurso.Couro => "COURO",
        TipoRecurso.Tabua => "TABUA",
        TipoRecurso.LingoteCobre => "LINGOTE DE COBRE",
        TipoRecurso.LingoteFerro => "LINGOTE DE FERRO",
        TipoRecurso.LingoteMitral => "LINGOTE DE MITRAL",
        TipoRecurso.LingotePrata => "LINGOTE DE PRATA",
        TipoRecurso.LingoteOuro => "LINGOTE DE OURO",
        TipoRecurso.LingoteFerroFrio => "LINGOTE DE FERRO FRIO",
        TipoRecurso.LingoteAdamante => "LINGOTE DE ADAMANTE",
        TipoRecurso.NucleoDeTorre => "NUCLEO DE TORRE",
        TipoRecurso.GemaDeFogo => "GEMA DE FOGO",
        TipoRecurso.GemaAbissal => "GEMA ABISSAL",
        TipoRecurso.JoiaDaTerra => "JOIA DA TERRA",
        TipoRecurso.JoiaDaMente => "JOIA DA MENTE",
        TipoRecurso.Reliquia => "RELIQUIA DE OSSOS",
        TipoRecurso.Reliquia2 => "RELIQUIA DOS AFOGADOS",
        TipoRecurso.Reliquia3 => "RELIQUIA DA BRUMA",
        TipoRecurso.Reliquia4 => "RELIQUIA DE PEDRA",
        TipoRecurso.Totem => "TOTEM DO ABISMO",
        TipoRecurso.Linho => "LINHO",
        TipoRecurso.CouroCru => "COURO CRU",
        TipoRecurso.Tecido => "TECIDO",
        _ => "",
    };

    /// <summary>What each resource is worth to the market.</summary>
    public static int ValorRecurso(TipoRecurso r) => r switch
    {
        TipoRecurso.Pedra => 1,
        TipoRecurso.BalaDeCanhao => 4,
        TipoRecurso.BalaDeFogo => 12,
        TipoRecurso.Metralha => 10,
        TipoRecurso.BalaDeCorrente => 14,
        TipoRecurso.Perola => 45,
        TipoRecurso.Cogumelo => 3,
        TipoRecurso.Fibra => 2,
        TipoRecurso.Linho => 6,
        TipoRecurso.Resina => 5,
        TipoRecurso.Madeira => 2,
        TipoRecurso.Couro => 6,
        TipoRecurso.CouroCru => 3,
        TipoRecurso.Tecido => 9,
        TipoRecurso.Tabua => 3,
        TipoRecurso.LingoteCobre => 6,
        TipoRecurso.LingoteFerro => 9,
        TipoRecurso.LingoteMitral => 60,
        TipoRecurso.LingotePrata => 18,
        TipoRecurso.LingoteOuro => 36,
        TipoRecurso.LingoteFerroFrio => 75,
        TipoRecurso.LingoteAdamante => 180,
        TipoRecurso.NucleoDeTorre => 400,
        TipoRecurso.GemaDeFogo => 1200,
        TipoRecurso.GemaAbissal => 1200,
        TipoRecurso.JoiaDaTerra => 1100,
        TipoRecurso.JoiaDaMente => 1100,
        _ => 0,
    };

    /// <summary>The level needed to mine each ore.</summary>
    public static int NivelDoMinerio(Minerio m) => m switch
    {
        Minerio.Nenhum => 1,
        Minerio.Cobre or Minerio.Ferro => 1,
        Minerio.Prata or Minerio.Ouro => 2,
        Minerio.Mitral or Minerio.FerroFrio => 3,
        Minerio.Adamante => 4,
        _ => 1,
    };

    /// <summary>The level of a material of the given grau: grau 0 and 1 are
    /// level 2, each grau above adds one, up to 5.</summary>
    public static int NivelDoGrau(int grau) => System.Math.Clamp(grau, 0, 4) switch
    {
        <= 1 => 2,
        2 => 3,
        3 => 4,
        _ => 5,
    };

    /// <summary>A stone plant is level 1; every other plant needs no tool level.</summary>
    public static int NivelDaPlanta(TipoPlanta p) =>
        p == TipoPlanta.Pedra ? 1 : 0;

    /// <summary>
    /// A tool may be one level short: a stone pickaxe (1) takes silver or gold ore (2) since 1 ≥ 2
    /// - 1, but not mitral (3). With no tool (level 0), copper or iron ore and plants still pass,
    /// while any grau material, level 2 or more, needs at least a level-1 tool.
    /// </summary>
    public static bool PodeColher(int nivelFerramenta, int nivelRecurso) =>
        nivelFerramenta >= nivelRecurso - 1;

    /// <summary>A tool serves when no family is asked for or the families match.</summary>
    public static bool FamiliaServe(FamiliaFerr tem, FamiliaFerr pede) =>
        pede == FamiliaFerr.Nenhuma || tem == pede;

    /// <summary>The sturdiest tool the player holds in <paramref name="fam"/>.</summary>
    public static TipoFerramenta MelhorPara(PlayerState p, FamiliaFerr fam)
    {
        // Starting at level 0 means a family with no held tool returns Nenhuma, and asking for
        // FamiliaFerr.Nenhuma also returns Nenhuma, since no tool of that family has a level above
        // 0.
        var melhor = TipoFerramenta.Nenhuma;
        // Only the first three entries of p.Ferramenta are scanned, so the array needs at least
        // three.
        for (int i = 0; i < 3; i++)
        {
            // A slot value outside the enum gets no family and level 0 from the switches, so it is
            // never chosen.
            var f = (TipoFerramenta)p.Ferramenta[i];
            // Strictly greater, so of two equal-level tools the one in the lower slot is kept.
            if (FamiliaDa(f) == fam && NivelDa(f) > NivelDa(melhor)) melhor = f;
        }
        return melhor;
    }

    /// <summary>Per hit: 0.7 + 0.55 x nivel, over the tool's speed.</summary>
    public static float TempoDeColheita(int nivelRecurso, TipoFerramenta f) =>
        MathF.Max(0.35f, (0.7f + nivelRecurso * 0.55f) / Rapidez(f));
}
