/*
 * Draws port people's names, each a first name followed by a nickname.
 */
namespace GameSim;

/// <summary>Nomes de gente do porto: um primeiro nome e uma alcunha, sorteados juntos.</summary>
public static class Nomes
{
    static readonly string[] Primeiros = {
        "BARTOLOMEU", "INACIA", "SEVERINO", "MARISOL", "TEODORO", "BENEDITA", "ULISSES", "FIRMINA",
        "GASPAR", "IRACEMA", "PROCOPIO", "ZULMIRA", "ANSELMO", "DALVA", "EVARISTO" };
    static readonly string[] Alcunhas = {
        "DO LEME", "SALGADO", "DAS MARES", "SETE-NOS", "MAO-DE-FERRO", "DA BRUMA", "TRES-DEDOS",
        "DO ABISMO", "OLHO-DE-VIDRO", "PE-DE-CHUMBO", "DA GAROA", "BOCA-DE-SINO" };

    public static string Sortear(ref Rng r)
        => Primeiros[(int)(r.Next() % (uint)Primeiros.Length)] + " " + Alcunhas[(int)(r.Next() % (uint)Alcunhas.Length)];
}
