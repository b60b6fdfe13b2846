/*
 * Places the hidden islands deterministically from the world seed. Todas builds the whole list in
 * route order, stepping each island further west of Mundo.Berco by fractions of the western run
 * and alternating them north and south of the centre line. Uma, IndiceDe and Aponta each rebuild
 * that list instead of caching it. Aponta walks the list to the first island not yet seen, and
 * holds back the last entry until the player carries the four relics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;


namespace GameSim;

/// As ilhas escondidas do quarto atlas. Elas moram depois das quatro costas
/// oficiais, em pontos com a mesma seed do mundo, por isso aparecem sempre no
/// mesmo lugar para todo mundo. Nao entram no Ladder, no carregamento do mapa,
/// no minimapa dele nem na contagem oficial dos atlas: sao achado dos curiosos.
public static class Secretas
{
    public const int Quantas = 4;
    public const float RaioDeAparicao = 900.0f;

    const float CorridaPadrao = 18600.0f;

    public const float FracaoDaPrimeira = 0.13440861f;
    public const float FracaoEntreElas = 0.14516129f;
    public const float FracaoDoJitter = 0.03763441f;
    public const float FracaoDoDesvioMin = 0.175f;
    public const float FracaoDoDesvioFaixa = 0.6f;

    /// Posicao de cada uma, na ordem em que aparecem em cima da rota.
    public static void Todas(int sementeDoMundo, List<FichaDeIlha> saida)
    {
        saida.Clear();
        // The Rng seed comes only from the world seed, so the same world always draws the same
        // sequence in the same order.
        var r = new Rng(sementeDoMundo ^ 0x05EC2E7A);
        float corrida = Mundo.Forma.CorridaOeste;
        float meia = Mundo.MeiaAltura;
        float margem = MathF.Min(700.0f, meia * 0.175f);
        // The loop runs Quantas + 1 times, so five entries come out, and the last is the one
        // Aponta gates behind the relics.
        for (int i = 0; i <= Quantas; i++)
        {
            // Distance west grows by a fixed fraction per index plus a random jitter: for i = 2
            // the base fraction is 0.134 + 2 * 0.145 = 0.424 of the run.
            float x = Mundo.Berco.X - corrida * (FracaoDaPrimeira + i * FracaoEntreElas + r.Float() * FracaoDoJitter);
            // Even indices go to positive Z and odd ones to negative Z, at 0.175 plus r.Float()
            // times 0.6 of the half height.
            float z = (i % 2 == 0 ? 1.0f : -1.0f) * meia * (FracaoDoDesvioMin + r.Float() * FracaoDoDesvioFaixa);
            // The margin is the smaller of 700 and 17.5% of the half height, and it keeps islands
            // off the world edge.
            x = Math.Clamp(x, -Mundo.MeiaLargura + margem, Mundo.MeiaLargura - margem);
            z = Math.Clamp(z, -meia + margem, meia - margem);
            // The island seed depends only on the world seed and the index, which is how IndiceDe
            // recovers the index from it.
            int semente = sementeDoMundo * 31 + i * 5369127 + 0x5EC2;
            saida.Add(new FichaDeIlha(semente, new Vector3(x, 0, z), 150, PapelDaIlha.Secreta));
        }
    }

    public static FichaDeIlha Uma(int sementeDoMundo, int i)
    {
        var todas = new List<FichaDeIlha>();
        Todas(sementeDoMundo, todas);
        // An out-of-range index clamps to the first or last entry instead of throwing.
        return todas[Math.Clamp(i, 0, Quantas)];
    }

    public static int IndiceDe(int sementeDoMundo, int sementeDaIlha)
    {
        var todas = new List<FichaDeIlha>();
        Todas(sementeDoMundo, todas);
        for (int i = 0; i < todas.Count; i++)
            if (todas[i].Semente == sementeDaIlha) return i;
        // -1 means the seed belongs to no secret island of this world.
        return -1;
    }

    /// Proxima escondida nao encontrada. So falso quando todas as quatro ja
    /// apareceram perto do jogador e a quinta pede as quatro reliquias.
    public static bool Aponta(int sementeDoMundo, PlayerState p, IReadOnlyCollection<int> jaVistas,
                              out FichaDeIlha alvo)
    {
        alvo = default;
        var todas = new List<FichaDeIlha>();
        Todas(sementeDoMundo, todas);
        for (int i = 0; i < todas.Count; i++)
        {
            if (jaVistas.Contains(todas[i].Semente)) continue;
            // The fifth entry is reached only once the first four are in jaVistas, and without the
            // relics the search stops there.
            if (i == Quantas && !TemAsQuatroReliquias(p)) return false;
            alvo = todas[i];
            return true;
        }
        return false;
    }

    /// As quatro reliquias do quarto atlas, para a quinta aparecer ao cabo.
    public static bool TemAsQuatroReliquias(PlayerState p)
    {
        int tem = 0;
        for (int i = 0; i < 4; i++)
            if (p.Mochila.Conta(TipoItem.Recurso, 13 + i) > 0) tem++;
        return tem >= 4;
    }
}
