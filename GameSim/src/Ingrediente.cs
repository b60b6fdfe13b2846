/*
 * Holds one recipe cost line: item kind, sub-kind and count. Nome reads Sub through the catalogue
 * that matches the kind, so Sub means something different for each kind, and unlisted kinds give
 * an empty name.
 */
namespace GameSim;

/// <summary>A recipe line: type, sub-type, quantity.</summary>
public readonly struct Ingrediente
{
    public readonly TipoItem Tipo;
    public readonly int Sub;
    public readonly int Qtd;
    public Ingrediente(TipoItem t, int sub, int qtd) { Tipo = t; Sub = sub; Qtd = qtd; }

    public string Nome => Tipo switch
    {
        TipoItem.Minerio => Minerios.Nome((Minerio)Sub),
        TipoItem.Recurso => GrausDeMaterial.Nome(GrausDeMaterial.Recurso(Sub), GrausDeMaterial.Grau(Sub)),
        TipoItem.Flecha => Aljava.Nome(Aljava.Material(Sub)),
        TipoItem.Ferramenta => Oficio.NomeFerramenta((TipoFerramenta)Sub),
        TipoItem.Espada => Vestuario.NomeDoSub(Sub),
        TipoItem.Comida => Comidas.Nome((TipoComida)Sub),
        _ => "",
    };
}
