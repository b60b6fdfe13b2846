/*
 * Declares item categories and the per-category enums for weapons, hats and equipment materials.
 * Vocacoes casts TipoEspada to int as the sub-code stored with TipoItem.Espada, so each member's
 * position is part of that code.
 */
using System.Numerics;

namespace GameSim;

public enum TipoItem : byte
{
    Nenhum,
    Minerio,
    Espada,
    Chapeu,
    Veste,
    Flecha,
    Ferramenta,
    Recurso,
    Comida,
    Bancada,
    Bau,
    Bussola,
    Peca,
    Bloco,
    Mesa,
    Luneta,
    Tesouro,
    MapaDoTesouro,
    Lanterna,
    PedacoDeMapa,
    Balde,
}

public enum TipoEspada
{
    MaosNuas,
    Sabre,
    Marlim,
    Abissal,
    FerroFrio,
    Luva,
    Garra,
    Arco,
    ArcoLongo,
    AnelCobre,
    AnelAbissal,
}

public enum TipoChapeu
{
    Nenhum,
    Tricornio,
    Bandana,
    Palha,
    Gorro,
    AbaLarga,
    PalhaLenda,
    Vaqueiro,
    Capitao,
    Cartola,
    Elmo,
    Coifa,
}

public enum ClasseArmadura : byte
{
    Nenhuma, Leve, Media, Pesada,
}

public enum MateriaDaArma : byte
{
    Nenhuma, Metal, Madeira, Couro,
}

public enum MateriaEquip : byte
{
    Padrao, Cobre, Ferro, FerroFrio, Mitral, Adamante,
}
