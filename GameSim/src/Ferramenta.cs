/*
 * Tool families and specific tools; tool values are positional, so members after Pa keep their
 * current numbers only while appended.
 */
using System.Numerics;
namespace GameSim;

public enum FamiliaFerr : byte
{
    Nenhuma, Picareta, Machado, Foice, Pa,
}

public enum TipoFerramenta
{
    Nenhuma,
    PicaretaPedra,
    PicaretaCobre,
    PicaretaFerro,
    PicaretaMitral,
    MachadoPedra,
    MachadoFerro,
    FoicePedra,
    FoiceFerro,
    Pa,
    MachadoCobre,
    MachadoMitral,
    FoiceCobre,
    FoiceMitral,
}
