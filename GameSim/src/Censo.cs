/*
 * The census the server prints at start: every island and reef ficha of the whole map, counted by
 * role through Arquipelago, without building any island. Arquipelago reads the process-wide
 * shape, so the census applies the shape it was given first (a no-op when it is already applied).
 */
namespace GameSim;

/// <summary>Quantas ilhas o mar tem, por papel, e o espaçamento médio do sorteio.</summary>
public readonly record struct CensoDoMar(
    int Ilhas, int Povoadas, int Fortalezas, int Selvagens, int Covis, int Ilhotas, int Recifes,
    float EspacamentoMedio);

/// <summary>O censo do mar inteiro, pelas fichas (O_MAPA.md 3.2).</summary>
public static class Censo
{
    /// <summary>Conta as fichas do mapa inteiro com a forma dada; Ilhas é tudo que não é recife.</summary>
    public static CensoDoMar Conta(int sementeDoMundo, in FormaDoMundo forma)
    {
        Mundo.Aplica(in forma);
        var fichas = new List<FichaDeIlha>();
        Arquipelago.NaArea(sementeDoMundo, -Mundo.MeiaLargura, -Mundo.MeiaAltura, Mundo.MeiaLargura, Mundo.MeiaAltura,
            fichas, comRecifes: true);
        int ilhas = 0, povoadas = 0, fortalezas = 0, selvagens = 0, covis = 0, ilhotas = 0, recifes = 0;
        foreach (var f in fichas)
        {
            switch (f.Papel)
            {
                case PapelDaIlha.Recife: recifes++; continue;
                case PapelDaIlha.Povoada: povoadas++; break;
                case PapelDaIlha.Fortaleza: fortalezas++; break;
                case PapelDaIlha.Selvagem: selvagens++; break;
                case PapelDaIlha.Covil: covis++; break;
                case PapelDaIlha.Ilhota: ilhotas++; break;
            }
            ilhas++;
        }
        return new CensoDoMar(ilhas, povoadas, fortalezas, selvagens, covis, ilhotas, recifes,
            Mundo.Forma.EspacamentoMedio);
    }
}
