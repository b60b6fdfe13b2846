using System;

namespace GameSim;

// As classes de armadura de chapéu e veste (FICHA_ARMADURAS, CONSTRUCAO 18): leve (tecido), média
// (couro) e pesada (metal), com o grau no sub do item: a proteção conta pelo grau do material.
public static class Armaduras
{
    // O multiplicador de proteção de cada classe (FICHA_ARMADURAS.md 1, CONSTRUCAO 18.3). A escala
    // do grau segue por fora, em FichaVestida.
    public static float MultProtecao(ClasseArmadura c) => c switch
    {
        ClasseArmadura.Leve => 0.55f,
        ClasseArmadura.Media => 1.15f,
        ClasseArmadura.Pesada => 1.95f,
        _ => 1f,
    };

    // O mesmo, no peso.
    public static float MultPeso(ClasseArmadura c) => c switch
    {
        ClasseArmadura.Leve => 0.45f,
        ClasseArmadura.Media => 1.1f,
        ClasseArmadura.Pesada => 2.3f,
        _ => 1f,
    };

    /// <summary>
    /// O visgo de escala de uma peça (FICHA_ARMADURAS.md 2.1): o acréscimo do chapéu, o da veste e
    /// o da capa. O pesado é rígido. O grau escala o acréscimo pelo multiplicador do grau.
    /// </summary>
    public static (float Chapeu, float Veste, float Capa) BonusDeEscala(ClasseArmadura c, int grau)
    {
        // The heavy class and Nenhuma get no scale bonus at any grade. Light at grade 2 gives
        // veste and capa each 0.1 × 1.36 = 0.136.
        float g = GrausDeMaterial.Mult(grau);
        return c switch
        {
            ClasseArmadura.Leve => (0f, 0.1f * g, 0.1f * g),
            ClasseArmadura.Media => (0.05f * g, 0.05f * g, 0f),
            _ => (0f, 0f, 0f),
        };
    }

    // O visgo de vitalidade da pesada (FICHA_ARMADURAS.md 2.1): 14% a mais na vida, escalado pelo
    // multiplicador do grau. A leve e a média não mexem em nada.
    public static float MultVitalidade(ClasseArmadura c, int grau) =>
        c == ClasseArmadura.Pesada ? 1f + 0.14f * GrausDeMaterial.Mult(grau) : 1f;

    // A classe de cada armadura segundo o tipo: Bandana, Palha, Gorro e Cartola são enfeite
    // (NENHUMA); Palha Lenda e Coifa são leves; Tricórnio, Aba Larga, Vaqueiro e Capitão são médios;
    // o Elmo é pesado.
    public static ClasseArmadura ClasseDoChapeu(TipoChapeu c) => c switch
    {
        TipoChapeu.Bandana or TipoChapeu.Palha or TipoChapeu.Gorro or TipoChapeu.Cartola => ClasseArmadura.Nenhuma,
        TipoChapeu.PalhaLenda or TipoChapeu.Coifa => ClasseArmadura.Leve,
        TipoChapeu.Tricornio or TipoChapeu.AbaLarga or TipoChapeu.Vaqueiro or TipoChapeu.Capitao => ClasseArmadura.Media,
        TipoChapeu.Elmo => ClasseArmadura.Pesada,
        _ => ClasseArmadura.Nenhuma,
    };

    /// <summary>
    /// Capa is light and Capuz medium. Faixa and Listrada carry no class, so the class multipliers
    /// leave them at 1.
    /// </summary>
    public static ClasseArmadura ClasseDaVeste(TipoVeste v) => v switch
    {
        TipoVeste.Faixa or TipoVeste.Listrada => ClasseArmadura.Nenhuma,
        TipoVeste.Capa or TipoVeste.Gibao => ClasseArmadura.Leve,
        TipoVeste.Colete or TipoVeste.Casaca or TipoVeste.Bandoleira or TipoVeste.Almirante or TipoVeste.Capuz => ClasseArmadura.Media,
        TipoVeste.Cota => ClasseArmadura.Pesada,
        _ => ClasseArmadura.Nenhuma,
    };

    // A ficha de uma peça: a crua pela classe e pelo grau do material (FICHA_ARMADURAS.md 1;
    // CONSTRUCAO 18.3): a proteção leva a classe e o grau, o peso só a classe.
    public static Vestuario.FichaPeca FichaVestida(ClasseArmadura c, Vestuario.FichaPeca crua, int grau)
    {
        float g = GrausDeMaterial.Mult(grau);
        // Protection takes class and grade, weight only the class. Raw armour 10 and weight 4,
        // heavy at grade 4: 10 × 1.95 × 1.9 = 37.05 protection, 4 × 2.3 = 9.2 weight.
        return new Vestuario.FichaPeca(crua.Armadura * MultProtecao(c) * g, crua.Peso * MultPeso(c));
    }

    // A cor de uma peça montada (FICHA_ARMADURAS.md 1): tecido ou couro, cada grau o seu tom, e a
    // liga do pesado: a mesma cor do Materias.Cor do metal.
    public static (byte R, byte G, byte B) Cor(ClasseArmadura c, int grau)
    {
        // Clamped first, so grade 9 paints as grade 4 and a negative grade as grade 0.
        grau = Math.Clamp(grau, 0, 4);
        switch (c)
        {
            case ClasseArmadura.Leve: // o tecido: estopa, batido, fino, encerado, brocado
                return grau switch
                {
                    0 => (192, 178, 142), 1 => (208, 196, 162), 2 => (224, 214, 184), 3 => (216, 206, 166), _ => (240, 236, 220),
                };
            case ClasseArmadura.Media: // o couro: cru, curtido, de fera, de monstro, de dragão
                return grau switch
                {
                    0 => (146, 106, 66), 1 => (124, 88, 52), 2 => (104, 70, 44), 3 => (78, 54, 46), _ => (92, 40, 36),
                };
            case ClasseArmadura.Pesada:
                // The heavy ladder skips Prata and Ouro, so grade 2 is FerroFrio. NomeDoMaterial
                // lists the same five metals in the same order, so change both together.
                MateriaEquip mt = grau switch
                {
                    0 => MateriaEquip.Cobre, 1 => MateriaEquip.Ferro, 2 => MateriaEquip.FerroFrio,
                    3 => MateriaEquip.Mitral, _ => MateriaEquip.Adamante,
                };
                return Materias.Cor(mt);
            default:
                // Nenhuma, and any class not listed, is a flat grey whatever the grade.
                return (170, 170, 176);
        }
    }

    // Os tipos com escada própria no sub: chapéu de aba larga, coifa e elmo; veste com colete,
    // gibão e cota.
    public static bool TemEscada(TipoChapeu c) => c is TipoChapeu.AbaLarga or TipoChapeu.Coifa or TipoChapeu.Elmo;
    /// <summary>
    /// Only these types read a grade from the sub. Raridade gives every other hat or veste -1.
    /// </summary>
    public static bool TemEscada(TipoVeste v) => v is TipoVeste.Colete or TipoVeste.Gibao or TipoVeste.Cota;

    // O nome do material pelo grau de cada ofício de armadura: tecido, couro, liga pesada
    // (CONSTRUCAO 1.6 e 18.4).
    public static string NomeDoMaterial(ClasseArmadura c, int grau)
    {
        // Nenhuma gives an empty name at every grade.
        grau = Math.Clamp(grau, 0, 4);
        return c switch
        {
            ClasseArmadura.Leve => GrausDeMaterial.Nome(TipoRecurso.Tecido, grau),
            ClasseArmadura.Media => GrausDeMaterial.Nome(TipoRecurso.Couro, grau),
            ClasseArmadura.Pesada => grau switch { 0 => "COBRE", 1 => "FERRO", 2 => "FERRO FRIO", 3 => "MITRAL", _ => "ADAMANTE" },
            _ => "",
        };
    }

    // O nome da classe para a mochila e o refino: SIMPLES, LEVE, MEDIA, PESADA.
    public static string Nome(ClasseArmadura c) => c switch
    {
        ClasseArmadura.Leve => "LEVE",
        ClasseArmadura.Media => "MEDIA",
        ClasseArmadura.Pesada => "PESADA",
        _ => "SIMPLES",
    };

    // A matéria da montagem de cada classe e a perícia que ela usa (MELHORAR_MATERIAL.md 2): leve é
    // tecido, média é couro, pesada é o lingote na perícia da forja.
    public static TipoRecurso MateriaDe(ClasseArmadura c) => c switch
    {
        ClasseArmadura.Leve => TipoRecurso.Tecido,
        ClasseArmadura.Media => TipoRecurso.Couro,
        _ => TipoRecurso.LingoteFerro,
    };

    /// <summary>
    /// Nenhuma maps to Pericia.Nenhuma here, while MateriaDe gives LingoteFerro for every class but
    /// Leve and Media, Nenhuma included.
    /// </summary>
    public static Pericia PericiaDe(ClasseArmadura c) => c switch
    {
        ClasseArmadura.Leve => Pericia.Tecelagem,
        ClasseArmadura.Media => Pericia.Curtume,
        ClasseArmadura.Pesada => Pericia.Forja,
        _ => Pericia.Nenhuma,
    };
}
