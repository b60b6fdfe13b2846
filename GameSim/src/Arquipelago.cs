using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

// A ficha de uma ilha (O_MAPA.md 3.2): descoberta pela semente e pela posição da célula, antes de
// existir. É o que o marinheiro conhece de longe: o centro e o tamanho, nada do relevo.
public readonly struct FichaDeIlha
{
    public readonly int Semente;
    public readonly Vector3 Centro;
    public readonly int Raio;
    public readonly PapelDaIlha Papel;

    public FichaDeIlha(int semente, Vector3 centro, int raio, PapelDaIlha papel)
    {
        Semente = semente;
        Centro = centro;
        Raio = raio;
        Papel = papel;
    }

    // O raio em metros, na escala a 0.5 m.
    public float RaioM => Raio * 0.5f;

    // O quanto pesa a grade da ilha, em MB: 112 bytes por elemento.
    public float CustoMB
    {
        get
        {
            // Worked in long before the float division. Raio 470 gives a side of 941: 941² × 112 =
            // 99,173,872 bytes, about 94.6 MB.
            long lado = Raio * 2L + 1;
            return lado * lado * 112L / (1024f * 1024f);
        }
    }
}

// As ilhas do mundo, espalhadas por uma grade de células (O_MAPA.md 3.2), sem carregar a malha de
// vértices. Cada célula sorteia se tem ilha, o tamanho, o deslocamento do centro e o papel.
public static class Arquipelago
{
    // O quanto o centro da célula se desloca.
    public const float Jitter = 0.25f;

    // A banda de raio da ilha (O_MAPA.md 3.2): ilhota, pequena, média, grande e continente.
    public const int RaioIlhota = 45;
    public const int RaioPequena = 150;
    public const int RaioMedia = 250;
    public const int RaioGrande = 380;
    public const int RaioContinente = 470;
    // O piso de nível da fortaleza (O_MAPA.md 3.8).
    public const int NivelMinDeFortaleza = 12;

    // O silêncio do berço, em metros.
    public const float SilencioDoBerco = 1600f;

    // O raio do recife e as folgas que o afastam do muro, das ilhas e do berço (O_MAPA.md 3.3 e 3.4).
    public const int RaioRecife = 24;
    public const float FolgaDoRecife = 140f;
    public const float SilencioDoBercoRecife = 1000f;
    public const float FolgaDoMuro = 140f;

    // O lado da célula das ilhas, da forma do mundo.
    public static float Celula => Mundo.Forma.Celula;

    // O jitter por porte: quanto maior a ilha, mais perto do centro da célula ela fica.
    public static float JitterDoPorte(int raio) => raio < RaioContinente ? (raio < RaioGrande ? (raio < RaioMedia ? Jitter : 0.19f) : 0.14f) : 0.1f;

    // A ocupação das células, da forma do mundo.
    public static float Ocupacao => Mundo.Forma.Ocupacao;

    // Os recifes pequenos e densos (O_MAPA.md 3.3): a célula e a ocupação próprias.
    public static float CelulaRecife => Mundo.Forma.CelulaRecife;
    public static float OcupacaoRecife => Mundo.Forma.OcupacaoRecife;

    // Mistura determinística sobre a semente, a célula e um sal.
    private static uint Hash(int semente, int i, int j, int sal)
    {
        // Any change to the constants, shifts or order here moves every island and reef of every
        // seed. Shifts run on uint so they bring in zeros, not the sign bit.
        int h = (semente * unchecked((int)0x9E3779B1) ^ i) * 16777619;
        h = (h ^ ((int)((uint)h >> 13)) ^ j) * 16777619;
        h = (h ^ ((int)((uint)h >> 15)) ^ sal) * 16777619;
        h = (h ^ ((int)((uint)h >> 16))) * 0x2545F491;
        h = (h ^ ((int)((uint)h >> 13))) * unchecked((int)0x85EBCA6B);
        return (uint)(h ^ ((int)((uint)h >> 16)));
    }

    // Do hash ao número em [0; 1) com 24 bits.
    private static float F01(int semente, int i, int j, int sal) => (Hash(semente, i, j, sal) & 0xFFFFFF) / 16777216f;

    // O sorteio em [0; 1) com 24 bits de uma célula e um sal, pelo mesmo misturador do arquipélago.
    public static float Sorteio(int semente, int a, int b, int sal) => F01(semente, a, b, sal);

    // A célula do ponto: floor do x/z na grade.
    public static (int I, int J) CelulaDe(float x, float z) =>
        ((int)MathF.Floor(x / Celula), (int)MathF.Floor(z / Celula));

    // A ficha do berço (O_MAPA.md 3.3): a grande sorteada a semente ^ 46016.
    public static FichaDeIlha FichaDoBerco(int semente) =>
        new(semente ^ 46016, Mundo.Berco, RaioGrande, PapelDaIlha.Berco);

    // A ficha da ilha sorteada numa célula, ou null se a célula está vazia, fora do mar ou grudada
    // no berço. A ocupação usa o sal 1, o deslocamento os sais 2 e 3, o raio o sal 4 e o papel o
    // sal 5.
    public static FichaDeIlha? NaCelula(int semente, int i, int j)
    {
        // The berço cell is tested first, so it always holds the berço, whatever its occupancy
        // draw.
        var (i0, j0) = CelulaDe(Mundo.Berco.X, Mundo.Berco.Z);
        if (i == i0 && j == j0)
        {
            return FichaDoBerco(semente);
        }
        // Each draw has its own salt so the draws don't move together. Reusing or swapping a salt
        // reshuffles existing worlds.
        if (F01(semente, i, j, 1) >= Ocupacao)
        {
            return null;
        }
        float r = F01(semente, i, j, 4);
        // Os limiares do tamanho: 18/58/82/90%, e o resto é continente.
        int raio = r < 0.18f ? RaioIlhota : r < 0.58f ? RaioPequena : r < 0.82f ? RaioMedia : r < 0.9f ? RaioGrande : RaioContinente;
        float jit = JitterDoPorte(raio);
        // (F01 - 0.5) × 2 spans [-1; 1), so the centre moves at most jit cells from the cell
        // middle: a quarter of a cell for islets, a tenth for continents.
        float x = (i + 0.5f) * Celula + (F01(semente, i, j, 2) - 0.5f) * 2 * jit * Celula;
        float z = (j + 0.5f) * Celula + (F01(semente, i, j, 3) - 0.5f) * 2 * jit * Celula;
        if (!Mundo.Dentro(x, z))
        {
            return null;
        }
        // A ilha não nasce dentro do muro: fica 140 m além dele, mais a metade do raio.
        float xMin = Mundo.XdoMuro + 140f + raio * 0.5f;
        // Only x is pushed. A small island (raio 150) starts no nearer than XdoMuro + 215.
        if (x < xMin)
        {
            x = xMin;
        }
        // The test is on squared distance, and 1600 equals SilencioDoBerco.
        float dx = x - Mundo.Berco.X;
        float dz = z - Mundo.Berco.Z;
        // Nenhuma célula sorteada pode grudar no berço.
        if (dx * dx + dz * dz < 1600f * 1600f)
        {
            return null;
        }
        // The level is read at the position after the push, and only the fortress choice uses it.
        int nivel = Mundo.NivelEm(x, z);
        // O papel pelo porte (O_MAPA.md 3.2): a fortaleza só na coroa alta das grandes.
        float p = F01(semente, i, j, 5);
        // Islets are 40% lair, else islet. Small islands are 30% lair, else wild. Medium islands
        // are 30% town, else wild. Large islands and continents are 40% fortress when the level is
        // at least 12, else town.
        var papel = raio == RaioIlhota
            ? (p < 0.4f ? PapelDaIlha.Covil : PapelDaIlha.Ilhota)
            : raio == RaioPequena
                ? (p < 0.3f ? PapelDaIlha.Covil : PapelDaIlha.Selvagem)
                : raio == RaioMedia
                    ? (p < 0.3f ? PapelDaIlha.Povoada : PapelDaIlha.Selvagem)
                    : (p < 0.4f && nivel >= NivelMinDeFortaleza ? PapelDaIlha.Fortaleza : PapelDaIlha.Povoada);
        return new FichaDeIlha(unchecked((int)Hash(semente, i, j, 9)), new Vector3(x, 0, z), raio, papel);
    }

    // A célula dos recifes (O_MAPA.md 3.3).
    public static (int I, int J) CelulaDeRecife(float x, float z) =>
        ((int)MathF.Floor(x / CelulaRecife), (int)MathF.Floor(z / CelulaRecife));

    // O recife sorteado numa célula, ou null (célula vazia, fora do mar, grudada no berço ou
    // espremida demais contra uma ilha). Cada sorteio usa um sal diferente.
    public static FichaDeIlha? RecifeNaCelula(int semente, int i, int j)
    {
        if (F01(semente, i, j, 21) >= OcupacaoRecife)
        {
            return null;
        }
        // Reefs use their own cell and a fixed 0.3 jitter, not the per-size one.
        float x = (i + 0.5f) * CelulaRecife + (F01(semente, i, j, 22) - 0.5f) * 2 * 0.3f * CelulaRecife;
        float z = (j + 0.5f) * CelulaRecife + (F01(semente, i, j, 23) - 0.5f) * 2 * 0.3f * CelulaRecife;
        if (!Mundo.Dentro(x, z))
        {
            return null;
        }
        // O recife é empurrado para fora da faixa junto do muro, fica longe do berço e não se aperta
        // contra uma ilha (O_MAPA.md 3.4).
        float xRecife = Mundo.XdoMuro + FolgaDoMuro + RaioRecife * 0.5f;
        if (x < xRecife)
        {
            x = xRecife;
        }
        float dx = x - Mundo.Berco.X;
        float dz = z - Mundo.Berco.Z;
        if (dx * dx + dz * dz < SilencioDoBercoRecife * SilencioDoBercoRecife)
        {
            return null;
        }
        // Only the island cells in the 3 × 3 block around the reef are tested. A medium island
        // rejects reefs closer than 125 + 12 + 140 = 277 m.
        var (i0, j0) = CelulaDe(x, z);
        for (int cj = j0 - 1; cj <= j0 + 1; cj++)
        {
            for (int ci = i0 - 1; ci <= i0 + 1; ci++)
            {
                FichaDeIlha? v = NaCelula(semente, ci, cj);
                if (v is { } ilha)
                {
                    float dix = ilha.Centro.X - x;
                    float diz = ilha.Centro.Z - z;
                    float limite = ilha.RaioM + RaioRecife * 0.5f + FolgaDoRecife;
                    if (dix * dix + diz * diz < limite * limite)
                    {
                        return null;
                    }
                }
            }
        }
        // Sal 29 (o 21 a 23 seguem os do sorteio).
        return new FichaDeIlha(unchecked((int)Hash(semente, i, j, 29)), new Vector3(x, 0, z), RaioRecife, PapelDaIlha.Recife);
    }

    // As ilhas no retângulo (x0,z0)-(x1,z1), e os recifes se pedidos, inclusive as células inteiras
    // do entorno. Ficam na lista do chamador, que é reaproveitada a cada leitura.
    public static void NaArea(int semente, float x0, float z0, float x1, float z1, List<FichaDeIlha> saida, bool comRecifes = false)
    {
        // Cleared first, because the caller's list is reused between reads.
        saida.Clear();
        float xMin = MathF.Min(x0, x1), xMax = MathF.Max(x0, x1);
        float zMin = MathF.Min(z0, z1), zMax = MathF.Max(z0, z1);
        // Widened by one cell each way, since jitter can carry a centre out of its own cell. The
        // centre test below keeps only what lies inside.
        var (i0, j0) = CelulaDe(xMin - Celula, zMin - Celula);
        var (i1, j1) = CelulaDe(xMax + Celula, zMax + Celula);
        for (int j = j0; j <= j1; j++)
        {
            for (int i = i0; i <= i1; i++)
            {
                FichaDeIlha? ficha = NaCelula(semente, i, j);
                if (ficha is { } v && v.Centro.X >= xMin && v.Centro.X <= xMax && v.Centro.Z >= zMin && v.Centro.Z <= zMax)
                {
                    saida.Add(v);
                }
            }
        }
        // O Mercador Errante (18.10) entra no mapa como as outras, sempre.
        FichaDeIlha mercador = Mercador.Ficha(semente);
        if (mercador.Centro.X >= xMin && mercador.Centro.X <= xMax && mercador.Centro.Z >= zMin && mercador.Centro.Z <= zMax)
        {
            saida.Add(mercador);
        }
        if (!comRecifes)
        {
            return;
        }
        var (ri0, rj0) = CelulaDeRecife(xMin - CelulaRecife, zMin - CelulaRecife);
        var (ri1, rj1) = CelulaDeRecife(xMax + CelulaRecife, zMax + CelulaRecife);
        for (int j = rj0; j <= rj1; j++)
        {
            for (int i = ri0; i <= ri1; i++)
            {
                FichaDeIlha? ficha = RecifeNaCelula(semente, i, j);
                if (ficha is { } v && v.Centro.X >= xMin && v.Centro.X <= xMax && v.Centro.Z >= zMin && v.Centro.Z <= zMax)
                {
                    saida.Add(v);
                }
            }
        }
    }

    // As ilhas e recifes em volta de um ponto, num raio: lê a área reta e filtra o que mora fora do
    // círculo. Ordem de célula, como a leitura inteira.
    public static void EmVolta(int semente, Vector3 onde, float raio, List<FichaDeIlha> saida, bool comRecifes = false)
    {
        NaArea(semente, onde.X - raio, onde.Z - raio, onde.X + raio, onde.Z + raio, saida, comRecifes);
        // Walked backwards so RemoveAt doesn't skip entries, and survivors keep their cell order.
        // A centre exactly on the circle stays.
        for (int i = saida.Count - 1; i >= 0; i--)
        {
            float dx = saida[i].Centro.X - onde.X, dz = saida[i].Centro.Z - onde.Z;
            if (dx * dx + dz * dz > raio * raio)
            {
                saida.RemoveAt(i);
            }
        }
    }
}
