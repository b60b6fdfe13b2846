/*
 * Maps each player class to its display name, intro line, weapon, outfit and bias attribute
 * through switch expressions. In every switch the default arm is the Espadachim case, so any value
 * outside the three named classes behaves as Espadachim. Embarca combines these lookups to outfit
 * a newly arrived player. Analisa turns typed text back into a class, Todas fixes the selector
 * order and Vies gives the index into p.Atrib.
 */
using System.Numerics;
using GameSim;

namespace GameSim;

/// <summary>As classes do jogador. Cada uma tem um nome, uma frase de
/// apresentação, o ferro, a roupa e o atributo que o viés reforça. Um valor
/// fora das quatro classes cai no que o Espadachim leva.</summary>
public static class Vocacoes
{
    /// <summary>Pontos que o viés da classe soma ao atributo no embarque.</summary>
    public const int PontosDoVies = 3;

    /// <summary>
    /// Returns the accent-free uppercase label, while Analisa accepts the lowercase, de-accented
    /// form of the same names.
    /// </summary>
    public static string Nome(Vocacao v) => v switch
    {
        Vocacao.Caçador => "CACADOR",
        Vocacao.Brigão => "BRIGAO", Vocacao.Conjurador => "CONJURADOR",
        _ => "ESPADACHIM"
    };

    /// <summary>Uma linha que apresenta a classe.</summary>
    public static string Diz(Vocacao v) => v switch
    {
        Vocacao.Caçador => "ARCO NA MAO. RESOLVE DE LONGE, E CORRE ANTES DE APANHAR.",
        Vocacao.Brigão => "LUVA DE COURO. APANHA MUITO E CONTINUA DE PE.",
        Vocacao.Conjurador => "ANEL DE COBRE. DARDO DE MANA, E O MAR RESPEITA QUEM LE.",
        _ => "SABRE DE CONCHA. CHEGA PERTO E RESOLVE."
    };

    /// <summary>O ferro do ofício.</summary>
    public static TipoEspada Arma(Vocacao v) => v switch
    {
        Vocacao.Caçador => TipoEspada.Arco,
        Vocacao.Brigão => TipoEspada.Luva,
        Vocacao.Conjurador => TipoEspada.AnelCobre,
        _ => TipoEspada.Sabre,
    };

    /// <summary>A roupa do ofício: o chapéu e a veste de cada classe.</summary>
    public static (TipoChapeu, TipoVeste) Roupa(Vocacao v) => v switch
    {
        Vocacao.Caçador => (TipoChapeu.Coifa, TipoVeste.Gibao),
        Vocacao.Brigão => (TipoChapeu.Elmo, TipoVeste.Cota),
        Vocacao.Conjurador => (TipoChapeu.Coifa, TipoVeste.Capuz),
        _ => (TipoChapeu.AbaLarga, TipoVeste.Colete),
    };

    /// <summary>Põe o ofício na mão do recém-chegado: ferro na mochila, equipado,
    /// a roupa da escola e o viés de partida. Quem parte de arco leva flechas.
    /// Vida e mana ficam cheias pelo máximo que já conta com o viés.</summary>
    public static void Embarca(PlayerState p, Vocacao v)
    {
        // The weapon goes into the backpack before EquipaTipo is called with the same item type
        // and int code, so the equip step always comes after the store.
        TipoEspada arma = Arma(v);
        p.Mochila.Guarda(TipoItem.Espada, (int)arma);
        Equipamento.EquipaTipo(p, TipoItem.Espada, (int)arma);
        var (ch, ve) = Roupa(v);
        Vestuario.PackDeEscola(p, ch, ve);
        // Arma never returns ArcoLongo, so only Caçador reaches this branch, receiving 20 arrows
        // with sub-code 0.
        if (arma is TipoEspada.Arco or TipoEspada.ArcoLongo)
            p.Mochila.Guarda(TipoItem.Flecha, 0, 20);
        // The bias is added before Vida is recomputed because VidaMax reads p.Atrib; e.g. Brigão
        // adds 3 to Atrib[2] and the full life already counts those points.
        p.Atrib[Vies(v)] += Vocacoes.PontosDoVies;
        p.Vida = Ficha.VidaMax(p.Atrib);
        p.Mana = Habilidades.ManaMax(p);
    }

    /// <summary>As quatro classes, na ordem do seletor.</summary>
    public static readonly Vocacao[] Todas = new[]
        { Vocacao.Espadachim, Vocacao.Caçador, Vocacao.Brigão, Vocacao.Conjurador };

    /// <summary>O índice do atributo que o viés da classe reforça.</summary>
    public static int Vies(Vocacao v) => v switch
    {
        Vocacao.Caçador => 1, Vocacao.Brigão => 2, Vocacao.Conjurador => 3,
        _ => 0,               // Espadachim
    };

    /// <summary>Lê o nome que o jogador digita para escolher a classe. Ignora
    /// caixa e acentos e aceita também o nome da arma; devolve null quando
    /// não reconhece o texto.</summary>
    public static Vocacao? Analisa(string texto)
    {
        // Null, empty or whitespace input returns null before Trim runs, so Trim is never called
        // on null.
        if (string.IsNullOrWhiteSpace(texto)) return null;
        // Lowercasing happens before the accent replacements, so only lowercase accented letters
        // need mapping; e.g. "  Caçador " becomes "cacador".
        string t = texto.Trim().ToLowerInvariant()
            .Replace("ç", "c").Replace("ã", "a").Replace("á", "a").Replace("é", "e")
            .Replace("ê", "e").Replace("í", "i").Replace("ó", "o").Replace("õ", "o").Replace("ú", "u");
        // Matching is exact after normalisation, so partial words or extra inner spaces fall to
        // the null arm; "punho", "brigao" and "luva" all select Brigão.
        return t switch
        {
            "espadachim" or "sabre" or "espada" => Vocacao.Espadachim,
            "cacador" or "arco" or "arqueiro" => Vocacao.Caçador,
            "punho" or "brigao" or "luva" => Vocacao.Brigão,
            "conjurador" or "anel" or "mago" => Vocacao.Conjurador,
            _ => null,
        };
    }
}
