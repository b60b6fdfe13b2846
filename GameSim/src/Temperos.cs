using System;
using System.Numerics;

namespace GameSim;

/// <summary>
/// O tempero de uma ilha: deserta, sob sitio, cemiterio, ninho ou veio rico. Escolhe
/// quais temperos cabem no papel da ilha, sorteia com uma semente derivada da ilha
/// (sem gastar o gerador do mundo) e semeia o que o tempero pede.
///
/// NAO gera chao, ruina, vida nem blocos — e so o tempero de uma ilha.
/// </summary>
public static class Temperos
{
    /// <summary>Teto de temperos por tamanho: 2 a partir de 380 blocos de raio, senao 1.</summary>
    public static int Teto(int raioEmBlocos) => raioEmBlocos >= 380 ? 2 : 1;

    /// <summary>
    /// O que CABE em cada papel de ilha.
    /// </summary>
    public static Tempero Cabem(PapelDaIlha papel) => papel switch
    {
        PapelDaIlha.Selvagem => Tempero.Ninho | Tempero.Cemiterio | Tempero.Veia,
        PapelDaIlha.Ilhota => Tempero.Ninho | Tempero.Veia,
        PapelDaIlha.Povoada => Tempero.Assediada | Tempero.Veia | Tempero.Deserta,
        PapelDaIlha.Fortaleza => Tempero.Cemiterio | Tempero.Assediada,
        _ => Tempero.Nenhum,
    };

    /// <summary>Chance de uma ilha ser TEMPERADA.</summary>
    public static float Chance => SimConfig.IlhaChanceDeTempero;
    /// <summary>Chance do SEGUNDO tempero, em ilha grande.</summary>
    public static float ChanceDoSegundo => SimConfig.IlhaChanceDoSegundoTempero;

    /// <summary>Tempero desta ilha, pela semente dela. Sorteia entre os que cabem no
    /// papel, ate o teto do tamanho; DESERTA nao combina com ASSEDIADA.</summary>
    public static Tempero Da(int sementeDaIlha, PapelDaIlha papel, int raioEmBlocos)
    {
        // Only the role decides what fits; a role outside the switch never reaches the seed draws.
        var cabem = Cabem(papel);
        if (cabem == Tempero.Nenhum) return Tempero.Nenhum;
        // O salto da semente: a chance de tempero nao pode ecoar nos outros sorteios.
        var rng = new Rng(unchecked(sementeDaIlha ^ 0x7E37E20));
        // This first draw is always taken, so every later draw for the island sits one step
        // further along the seed.
        if (rng.Float() >= Chance) return Tempero.Nenhum;
        // Arquetipos que cabem, na ordem do proprio enum.
        var candidatos = new System.Collections.Generic.List<Tempero>(5);
        // Candidates follow the enum's declared order; reordering Tempero changes which tempero a
        // given seed picks.
        foreach (Tempero t in Enum.GetValues<Tempero>())
            if (t != Tempero.Nenhum && (cabem & t) != 0) candidatos.Add(t);
        if (candidatos.Count == 0) return Tempero.Nenhum;
        var escolhido = Tempero.Nenhum;
        // Capped at the candidate count so the modulo below never divides by zero after removals.
        int teto = Math.Min(Teto(raioEmBlocos), candidatos.Count);
        for (int i = 0; i < teto; i++)
        {
            // The first pick is always made once tempered; each extra pick costs another draw.
            if (i > 0 && rng.Float() >= ChanceDoSegundo) break;
            int j = (int)(rng.Next() % (uint)candidatos.Count);
            escolhido |= candidatos[j];
            // Removing the pick keeps the same tempero from being chosen twice.
            candidatos.RemoveAt(j);
        }
        // DESERTA e ASSEDIADA nao combinam: fica a deserta.
        if ((escolhido & Tempero.Deserta) != 0 && (escolhido & Tempero.Assediada) != 0)
            escolhido &= ~Tempero.Assediada;
        return escolhido;
    }

    /// <summary>
    /// Only DESERTA seeds anything here; every other tempero leaves the world untouched.
    /// </summary>
    public static void Semeia(SimWorld w, Island ilha)
    {
        // Na deserta, os esqueletos tomam a cidade.
        if ((ilha.Tempero & Tempero.Deserta) != 0) TomaACidade(w, ilha);
    }

    static void TomaACidade(SimWorld w, Island ilha)
    {
        var porto = ilha.Porto;
        if (porto == null) return;                               // devia ter, pela regra do papel
        // Own salt, distinct from the one in Da, so the town's draws don't replay the tempero
        // draws.
        var rng = new Rng(unchecked(ilha.Seed ^ 0xDE5E27));
        var (a, b) = Faccoes.Faixa(ilha.Seed, ilha.Cadeia, ilha.NivelExtra);

        // 5-8 esqueletos dentro do raio urbano, no nivel do meio da faixa da ilha.
        int quantos = 5 + (int)(rng.Next() % 4);
        // A skeleton that fails all 14 tries is skipped, so fewer than quantos may appear.
        for (int i = 0; i < quantos; i++)
        {
            for (int t = 0; t < 14; t++)                         // 14 tentativas por esqueleto
            {
                float ang = rng.Float() * MathF.PI * 2;
                // Distance runs from 15% to 95% of the urban radius: with RaioUrbano 40, that is 6
                // to 38 blocks out.
                float dist = porto.RaioUrbano * (0.15f + rng.Float() * 0.8f);
                float x = porto.Centro.X + MathF.Sin(ang) * dist;
                float z = porto.Centro.Z + MathF.Cos(ang) * dist;

                // O chao DAQUI, nao a altura do porto — nao enterra nem larga metros de ar.
                float alto = Combate.ChaoPerto(w, new Vector3(x, porto.Centro.Y + 6f, z),
                                               out bool seguro, fundo: 10f);
                if (alto <= float.MinValue) continue;             // sem chao
                if (!seguro && alto <= 0.35f) continue;           // buraco de agua
                var spot = new Vector3(x, alto, z);
                if (!Combate.CabeUmCorpo(w, spot, 1.7f)) continue; // colado numa rocha
                var sk = new Esqueleto { Pos = spot, Home = spot, Yaw = rng.Float() * MathF.PI * 2,
                    Seed = (int)rng.Next(), Faccao = ilha.Faccao };
                // The class rank uses i, the skeleton's slot, not the try count.
                sk.Classe = Faccoes.Classe(ilha.Faccao, Classes.DoPosto(i, quantos, ref rng), ref rng);
                // Level is the middle of the band plus 0-2: with a=10 and b=20, that gives 15 to
                // 17.
                Combate.FicheiaPublico(sk, a + (b - a) / 2 + (int)(rng.Next() % 3), ref rng);
                w.Esqueletos.Add(sk);
                break;
            }
        }

        // 2-4 tesouros largados no chao da cidade.
        int ouro = 2 + (int)(rng.Next() % 3);
        // Treasure has no retries; a point with no ground loses that treasure.
        for (int i = 0; i < ouro; i++)
        {
            float ang = rng.Float() * MathF.PI * 2;
            float dist = porto.RaioUrbano * (0.10f + rng.Float() * 0.6f);
            float x = porto.Centro.X + MathF.Sin(ang) * dist;
            float z = porto.Centro.Z + MathF.Cos(ang) * dist;
            float y = Combate.ChaoPerto(w, new Vector3(x, porto.Centro.Y + 6f, z), out _,
                                        fundo: 10f);
            if (y <= float.MinValue) continue;
            // The tier comes from the island's centre, not the drop point, so every treasure of
            // one town shares it.
            var tipo = Viagens.TesouroDe(Mundo.NivelEm(ilha.Center.X, ilha.Center.Z), rng.Next(), 0);
            // Larga draws from the same rng, so its draws move the spots of the treasures after
            // it.
            var jorro = Queda.Larga(w, new Vector3(x, y + 0.4f, z), TipoItem.Tesouro, (byte)tipo, 1,
                                    ref rng);
            jorro.Carencia = 0;                                  // nasce no chao, nao na mao
            jorro.MorreNoTick = int.MaxValue;                    // e nao some
        }
    }

    /// <summary>
    /// With two temperos only one name shows, in this priority; Nenhum gives an empty string.
    /// </summary>
    public static string Nome(Tempero t) => (t & Tempero.Deserta) != 0 ? "DESERTA"
        : (t & Tempero.Assediada) != 0 ? "SOB SITIO"
        : (t & Tempero.Cemiterio) != 0 ? "CEMITERIO"
        : (t & Tempero.Ninho) != 0 ? "NINHO"
        : (t & Tempero.Veia) != 0 ? "VEIO RICO" : "";
}
