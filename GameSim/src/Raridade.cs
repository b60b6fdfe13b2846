using System;

namespace GameSim;

// A raridade de um item (ACHADOS.md): cada grau tem uma cor única. O grau do item é o grau do
// material (GrausDeMaterial.Grau).
public static class Raridade
{
    // O grau de raridade de um sub de item, ou -1 se o item não entra na lista de graus. Chapéu e
    // veste guardam a escada no próprio sub de armadura; a espada, no sub de material; o recurso
    // com escada própria, no sub; o lingote e o minério, pelo metal.
    public static int GrauDoItem(TipoItem t, int sub)
    {
        switch (t)
        {
            case TipoItem.Chapeu:
                // The % 100 strips the grade band to find the hat type: sub 203 is type 3 at grade
                // 2. Types without their own ladder get -1 whatever the band.
                return Armaduras.TemEscada((TipoChapeu)(sub % GrausDeMaterial.Passo))
                    ? GrausDeMaterial.Grau(sub) : -1;
            case TipoItem.Veste:
                return Armaduras.TemEscada((TipoVeste)(sub % GrausDeMaterial.Passo))
                    ? GrausDeMaterial.Grau(sub) : -1;
            case TipoItem.Espada:
                MateriaEquip m = Materias.Da(sub);
                // The material value minus one is the grade: value 1 is grade 0, and anything from
                // 5 up stays at grade 4.
                return m == MateriaEquip.Padrao ? -1 : Math.Clamp((int)m - 1, 0, 4);
            case TipoItem.Recurso:
                TipoRecurso rec = GrausDeMaterial.Recurso(sub);
                // A resource without its own ladder is graded as a metal ingot, so a non-metal one
                // gives -1.
                return TemEscada(rec) ? GrausDeMaterial.Grau(sub) : GrauDoLingote(rec);
            // The cast to byte keeps only the low 8 bits of the sub before it becomes a Minerio.
            case TipoItem.Minerio:
                // O lingote é o mesmo grau do minério de origem.
                return GrauDoLingote(Aljava.Lingote((Minerio)(byte)sub));
            default:
                return -1;
        }
    }

    // Os recursos com escada própria (CONSTRUCAO 12.2 para o couro e o tecido): hoje o couro e o
    // tecido, com 5 níveis.
    public static bool TemEscada(TipoRecurso r) => r is
        TipoRecurso.Couro or TipoRecurso.CouroForte or TipoRecurso.CouroRaro
        or TipoRecurso.Tecido or TipoRecurso.TecidoForte or TipoRecurso.TecidoRaro;

    // O grau de um lingote pelo metal (CONSTRUCAO 1.9): o grau 0 é o cobre, o 1 é o ferro e a
    // prata, o 2 é o ouro e o ferro frio, o 3 é o mitral e o 4 é o adamante. -1 para o que não é
    // metal.
    public static int GrauDoLingote(TipoRecurso r) => r switch
    {
        TipoRecurso.LingoteCobre => 0,
        TipoRecurso.LingoteFerro or TipoRecurso.LingotePrata => 1,
        TipoRecurso.LingoteOuro or TipoRecurso.LingoteFerroFrio => 2,
        TipoRecurso.LingoteMitral => 3,
        TipoRecurso.LingoteAdamante => 4,
        _ => -1,
    };

    // A cor única do grau, a que segue na borda do item em barra e na mochila: cinza, verde, azul,
    // roxo, laranja.
    public static (byte R, byte G, byte B) Cor(int grau) => grau switch
    {
        0 => (150, 155, 168),
        1 => (86, 198, 108),
        2 => (74, 148, 246),
        3 => (172, 104, 238),
        _ => (246, 150, 48),
    };
}
