/*
 * Describes one backpack slot as a value: item type, subtype, count and an optional forge record
 * for weapons. Derived properties decide emptiness, stacking, stack limit and sameness. Inventario
 * and Equipamento use these to store, merge and swap stacks. Other properties map each type and
 * subtype to a display name and a sale price through other game tables.
 */
using System;

namespace GameSim;

/// <summary>Uma pilha de itens num slot: tipo, subtipo, quantidade e, para armas, a forja.</summary>
public struct ItemPilha
{
    public TipoItem Tipo;
    public int Sub;
    public int Qtd;
    public ArmaForjada Forja;

    /// <summary>
    /// A default value, with Tipo Nenhum and Qtd 0, counts as empty. So does any stack whose count
    /// drops to zero or below, whatever its type.
    /// </summary>
    public readonly bool Vazio => Tipo == TipoItem.Nenhum || !(Qtd > 0);

    public static ItemPilha De(TipoItem t, int sub, int qtd = 1)
        => new ItemPilha { Tipo = t, Sub = sub, Qtd = qtd };

    /// <summary>
    /// A forged item is always a single unit that carries its forge.
    /// </summary>
    public static ItemPilha Forjada(TipoItem t, int sub, ArmaForjada forja)
        => new ItemPilha { Tipo = t, Sub = sub, Qtd = 1, Forja = forja };

    /// <summary>
    /// Only these five types stack. By Teto, arrows hold up to 999 per slot, the other four types
    /// 99, and every other type 1.
    /// </summary>
    public readonly bool Empilhavel => Tipo is TipoItem.Minerio or TipoItem.Flecha or TipoItem.Recurso
                                             or TipoItem.Comida or TipoItem.Bloco;

    /// <summary>Quantos cabem numa pilha.</summary>
    public readonly int Teto => Tipo == TipoItem.Flecha ? 999 : (Empilhavel ? 99 : 1);

    /// <summary>Mesmo tipo e subtipo, e nenhum dos dois forjado.</summary>
    public readonly bool MesmaCoisa(in ItemPilha o)
        => Tipo == o.Tipo && Sub == o.Sub && Forja == null && o.Forja == null;

    /// <summary>
    /// A weapon shows its base name plus +N when its forge has Quantos above zero, for example +2.
    /// Unknown types give an empty string. Valor prices ore and food from their tables, resources
    /// from a base value times the grade multiplier, rounded, and blocks at the value of the Tabua
    /// resource. Anything else is worth 0.
    /// </summary>
    public readonly string Nome => Tipo switch
    {
        TipoItem.Minerio       => Minerios.Nome((Minerio)Sub),
        TipoItem.Espada        => Forja != null && Forja.Quantos > 0
                                      ? $"{Vestuario.NomeDoSub(Sub)} +{Forja.Quantos}"
                                      : Vestuario.NomeDoSub(Sub),
        TipoItem.Chapeu        => Vestuario.NomeDaPeca(Tipo, Sub),
        TipoItem.Veste         => Vestuario.NomeDaPeca(Tipo, Sub),
        TipoItem.Flecha        => Aljava.Nome(Aljava.Material(Sub)),
        TipoItem.Ferramenta    => Oficio.NomeFerramenta((TipoFerramenta)Sub),
        TipoItem.Recurso       => GrausDeMaterial.Nome(GrausDeMaterial.Recurso(Sub), GrausDeMaterial.Grau(Sub)),
        TipoItem.Comida        => Comidas.Nome((TipoComida)Sub),
        TipoItem.Bancada       => Bancadas.Nome((TipoBancada)Sub),
        TipoItem.Bau           => "BAU DE CARGA",
        TipoItem.Bussola       => Sub == 1 ? "BUSSOLA DO ACHADO" : "BUSSOLA",
        TipoItem.Peca          => Estaleiros.Nome((TipoPeca)Sub),
        TipoItem.Bloco         => CoresDeBloco.Nome(Sub),
        TipoItem.Mesa          => "MESA DE CARTAS",
        TipoItem.Luneta        => "LUNETA",
        TipoItem.Tesouro       => Viagens.Nome((TipoTesouro)Sub),
        TipoItem.MapaDoTesouro => "MAPA DO TESOURO",
        TipoItem.Balde         => "BALDE",
        TipoItem.PedacoDeMapa  => "PEDACO DE MAPA",
        TipoItem.Lanterna      => "LANTERNA",
        _                      => "",
    };

    /// <summary>Valor de venda de uma unidade; 0 para o que não se vende.</summary>
    public readonly int Valor => Tipo switch
    {
        TipoItem.Minerio => Economia.Preco((Minerio)Sub),
        TipoItem.Recurso => (int)MathF.Round(Oficio.ValorRecurso(GrausDeMaterial.Recurso(Sub))
                                             * GrausDeMaterial.Mult(GrausDeMaterial.Grau(Sub))),
        TipoItem.Comida  => Comidas.Valor((TipoComida)Sub),
        TipoItem.Bloco   => Oficio.ValorRecurso(TipoRecurso.Tabua),
        _                => 0,
    };
}
