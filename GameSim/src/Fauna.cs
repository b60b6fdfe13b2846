/*
 * Holds the per-species stat tables and the pure functions the rest of Fauna builds on: species
 * sheets from Da, hide grade and level band, body size and gait, hit tests, and the leveling that
 * rebuilds a creature's attributes. FaixaDeNivel derives each species' level band from its hide
 * grade. NivelNaIlha maps an island level into that band, and Ficheia and Renivela turn the result
 * into attributes and full life. Gait values chain from speed: Corre gives the fraction of top
 * speed, Alonga stretches the stride, PassoEmMetros turns size and stretch into a stride length,
 * and PassoPorMetro turns that into phase per metre.
 */
using System;

namespace GameSim;

/// <summary>
/// A fauna: as fichas das feras, a escala por nível, o couro que largam e as criaturas míticas.
/// </summary>
public static partial class Fauna
{
    /// <summary>Quanto dura o break da postura (segundos).</summary>
    public const float QuebraDura = 3.4f;

    public const float PosturaPorSeg = 9f;

    /// <summary>
    /// Used as the short Hurt time set when the beetle's front shell turns a blow aside in Machuca.
    /// </summary>
    public const float MeiaViagemDoPe = 0.18f;

    /// <summary>A fração do passo em que o pé fica apoiado no chão.</summary>
    public const float FracaoDeApoio = 0.6f;

    /// <summary>A diferença de altura acima da qual os corpos não se empurram.</summary>
    public const float VooDeCombate = 1.4f;

    /// <summary>A subida de voo, em metros por segundo.</summary>
    public const float SubidaDeVoo = 5.5f;

    public const float AlturaDoPasso = 0.42f;

    /// <summary>O alongamento máximo do passo na corrida.</summary>
    public const float AlongaNaCorrida = 1.6f;

    /// <summary>
    /// Leader size factor; PorteDe(Bicho) applies it on top of the fixed 1.15 ceiling of the random
    /// size, so a leader is 1.15 × 1.35 ≈ 1.55 times its species height.
    /// </summary>
    public const float PorteDoLider = 1.35f;
    /// <summary>
    /// Levels added when Semear promotes the first member of a herd to leader.
    /// </summary>
    public const int NivelDoLider = 5;
    /// <summary>
    /// Smallest herd that may have a leader, checked against the rolled size and again against the
    /// members actually placed.
    /// </summary>
    public const int BandoMinimoDoLider = 3;

    /// <summary>Quantos segundos a fera continua brava depois de provocada.</summary>
    public const float TempoBravo = 12f;

    /// <summary>A distância mínima entre os bandos de uma ilha.</summary>
    public const float SeparacaoDeBandos = 38f;

    /// <summary>A distância mínima entre o covil e o porto.</summary>
    public const float CovilLongeDoPorto = 90f;

    /// <summary>O intervalo entre os pulsos da baforada (segundos).</summary>
    public const float PulsoDaBaforada = 0.22f;

    /// <summary>O tempo que a morsa fica sob a água (segundos).</summary>
    public const float TempoSubmersa = 2.5f;

    public const float EntreMergulhos = 7f;

    /// <summary>A que distância atrás do alvo a morsa emerge (metros).</summary>
    public const float SaidaDaMorsa = 3.2f;

    /// <summary>O raio em que o rochoso adormecido ouve (metros).</summary>
    public const float OuvidoDoRochoso = 15f;

    public const float BoteDoRochoso = 4.5f;    // o alcance do bote
    public const float AlturaDoBote = 3f;       // a janela vertical do bote

    /// <summary>
    /// Body radius used only when Separa pushes a creature and a player apart.
    /// </summary>
    private const float RaioBicho = 0.42f;

    /// <summary>A joia que cada chefe larga ao morrer.</summary>
    public static TipoRecurso? JoiaDa(TipoBicho t) => t switch
    {
        TipoBicho.Corujorso => TipoRecurso.JoiaDaTerra,
        TipoBicho.Beholder => TipoRecurso.JoiaDaMente,
        TipoBicho.Dragao => TipoRecurso.GemaDeFogo,
        _ => null,
    };

    /// <summary>As criaturas que carregam a história (os chefes).</summary>
    public static readonly TipoBicho[] Miticas =
        { TipoBicho.Dragao, TipoBicho.Corujorso, TipoBicho.Beholder };

    /// <summary>As míticas que podem ocupar um covil, na ordem do sorteio.</summary>
    public static readonly TipoBicho[] MiticasDeCovil =
        { TipoBicho.Corujorso, TipoBicho.Beholder, TipoBicho.Dragao };

    /// <summary>
    /// The index order is the slot order of jaTem in Sortear and of the counters in Semear: 0 deer,
    /// 1 wolf, 2 boar, 3 bear, 4 tiger.
    /// </summary>
    private static readonly TipoBicho[] OrdemDoSorteio =
        { TipoBicho.Veado, TipoBicho.Lobo, TipoBicho.Porco, TipoBicho.Urso, TipoBicho.Tigre };

    public static bool EhMitica(TipoBicho t) =>
        t is TipoBicho.Grifo or TipoBicho.Beholder or TipoBicho.Corujorso or TipoBicho.Dragao;

    /// <summary>
    /// The posture pool of a mythic is 42% of its max life; other species get 0, and a 0 pool is
    /// also what Machuca and TickBicho treat as not yet filled.
    /// </summary>
    public static float PosturaMax(Bicho b) => EhMitica(b.Tipo) ? VidaMax(b) * 0.42f : 0f;

    /// <summary>
    /// Endemic species scale their hide grade with level, one grade per 20 levels, clamped to 0..4:
    /// level 45 gives 2 and level 99 gives 4. All other species use the fixed grade of their kind.
    /// </summary>
    public static int GrauDoCouroDe(Bicho b) =>
        b.Tipo is TipoBicho.Morsa or TipoBicho.Escaravelho or TipoBicho.Rochoso
            ? Math.Clamp(b.Nivel / 20, 0, 4)
            : GrauDoCouro(b.Tipo);

    /// <summary>
    /// Any species not listed, such as Grifo, Corujorso and Dragao, falls to grade 4.
    /// </summary>
    public static int GrauDoCouro(TipoBicho t) =>
        t switch
        {
            TipoBicho.Veado or TipoBicho.Porco => 0,
            TipoBicho.Lobo => 1,
            TipoBicho.Tigre or TipoBicho.Beholder or TipoBicho.Escaravelho => 2,
            TipoBicho.Urso or TipoBicho.Morsa or TipoBicho.Rochoso => 3,
            _ => 4,
        };

    /// <summary>A faixa de nível do próprio grau do couro.</summary>
    public static (int Min, int Max) FaixaDeNivel(TipoBicho t)
    {
        int g = GrauDoCouro(t);
        // Grade 0 starts at level 1 instead of 0; otherwise each grade covers twenty levels: grade
        // 0 gives 1..20, grade 3 gives 60..80 and grade 4 gives 80..100.
        return (g == 0 ? 1 : g * 20, (g + 1) * 20);
    }

    /// <summary>Se a fera voa livre pela zona.</summary>
    public static bool Voa(TipoBicho t) => t is TipoBicho.Grifo or TipoBicho.Beholder or TipoBicho.Dragao;

    /// <summary>A altura em que cada uma plana acima do teto.</summary>
    public static float AlturaDeVoo(TipoBicho t) => t switch
    {
        TipoBicho.Beholder => 5f,
        TipoBicho.Grifo => 6f,
        TipoBicho.Dragao => 9f,
        _ => 0f,
    };

    /// <summary>Quanto da velocidade máxima a fera está usando, de 0 a 1.</summary>
    public static float Corre(TipoBicho t, float velocidade) =>
        MathF.Min(1f, velocidade / MathF.Max(0.5f, Da(t).Vel));

    /// <summary>
    /// Stride stretch grows linearly with running: 1 at rest, up to 1 + 1.6 = 2.6 at or above top
    /// speed.
    /// </summary>
    public static float Alonga(TipoBicho t, float velocidade) => 1f + AlongaNaCorrida * Corre(t, velocidade);

    /// <summary>Quanto a fase do passo avança por metro andado.</summary>
    public static float PassoPorMetro(TipoBicho t, int semente, float velocidade)
    {
        float passo = PassoEmMetros(t, semente, velocidade);
        // The 0.05 m floor keeps the rate finite. One full stride advances the phase by a full
        // turn, so a 0.6 m stride gives about 10.5 radians per metre.
        return MathF.Tau / MathF.Max(0.05f, passo);
    }

    /// <summary>
    /// Random size from the low byte of the seed: byte 0 gives 0.85 of the species height and byte
    /// 255 gives 1.15.
    /// </summary>
    public static float PorteDe(TipoBicho tipo, int semente) =>
        Da(tipo).Altura * (0.85f + (semente & 255) / 255f * 0.3f);

    /// <summary>
    /// Leaders ignore their seed and always use the leader size.
    /// </summary>
    public static float PorteDe(Bicho b) =>
        b.Lider ? Da(b.Tipo).Altura * 1.15f * PorteDoLider : PorteDe(b.Tipo, b.Seed);

    public static float ChanceDeLider => SimConfig.FaunaChanceDeLider;

    public static float PassoEmMetros(TipoBicho t, int semente, float velocidade)
    {
        // The 0.2 floor keeps a tiny size from collapsing the stride.
        float porte = MathF.Max(0.2f, PorteDe(t, semente));
        // Stride length scales with size and stretch and is divided by the stance fraction: a
        // size-1 creature at rest steps 0.36 / 0.6 = 0.6 m, and at full run 0.6 × 2.6 = 1.56 m.
        return 0.36f * porte * Alonga(t, velocidade) / FracaoDeApoio;
    }

    /// <summary>
    /// Respawn delay converted from seconds to ticks at the 60 ticks a second the simulation steps
    /// by; the cast drops any fraction.
    /// </summary>
    public static int RespawnTicks => (int)(SimConfig.RespawnBichoSeg * 60f);

    /// <summary>A ficha de cada espécie.</summary>
    public static FichaBicho Da(TipoBicho t) => t switch
    {
        TipoBicho.Veado => new FichaBicho("VEADO", 2, 6.2f, 1.4f, 6f, 16f, false, false, TipoComida.CarneVeado, 2, 2, 1.55f, 0.55f),
        TipoBicho.Lobo => new FichaBicho("LOBO", 4, 5.4f, 1.5f, 13f, 18f, true, false, TipoComida.CarneLobo, 1, 2, 1.05f, 0.55f),
        TipoBicho.Porco => new FichaBicho("PORCO DO MATO", 3, 4.2f, 1.4f, 10f, 12f, true, false, TipoComida.CarnePorco, 3, 1, 0.85f, 0.55f),
        TipoBicho.Urso => new FichaBicho("URSO", 7, 3.8f, 1.8f, 22f, 14f, true, true, TipoComida.CarneUrso, 4, 4, 1.7f, 0.75f),
        TipoBicho.Tigre => new FichaBicho("TIGRE", 6, 6f, 1.6f, 16f, 16f, true, true, TipoComida.CarneTigre, 3, 3, 1.15f, 0.65f),
        TipoBicho.Grifo => new FichaBicho("GRIFO DURAO", 10, 6.5f, 2.2f, 28f, 20f, true, false, TipoComida.CarneUrso, 5, 5, 1.8f, 0.85f),
        TipoBicho.Beholder => new FichaBicho("OBSERVADOR DO VAZIO", 12, 4.5f, 2.8f, 35f, 22f, true, true, TipoComida.CarneUrso, 5, 5, 2.2f, 0.95f),
        TipoBicho.Corujorso => new FichaBicho("CORUJORSO FEROS", 9, 5f, 2f, 25f, 18f, true, true, TipoComida.CarneUrso, 4, 4, 1.9f, 0.85f),
        TipoBicho.Morsa => new FichaBicho("MORSA-LANCA", 8, 3.2f, 1.9f, 30f, 13f, true, true, TipoComida.CarneUrso, 4, 4, 1.2f, 0.7f),
        TipoBicho.Escaravelho => new FichaBicho("ESCARAVELHO DE CASCO", 7, 2.9f, 1.5f, 16f, 15f, true, true, TipoComida.CarnePorco, 2, 5, 1f, 0.75f),
        TipoBicho.Rochoso => new FichaBicho("ROCHOSO", 9, 2.1f, 2f, 38f, 11f, true, false, TipoComida.CarneUrso, 0, 0, 1.4f, 0.8f),
        TipoBicho.Dragao => new FichaBicho("DRAGAO", 88, 7.2f, 4.2f, 105f, 34f, true, true, TipoComida.CarneUrso, 10, 10, 3.6f, 1.6f),
        _ => throw new ArgumentOutOfRangeException(nameof(t), t, null),
    };

    public static float VidaMax(Bicho b) => Ficha.VidaMax(in b.Atrib);

    /// <summary>Se o ponto cai dentro do corpo da fera (cilindro com folga).</summary>
    public static bool Acerta(Bicho b, System.Numerics.Vector3 ponto, float folga = 0f)
    {
        var f = Da(b.Tipo);
        float raio = f.Raio + folga;
        float dx = ponto.X - b.Pos.X, dz = ponto.Z - b.Pos.Z;
        // The horizontal test runs first, on squared distances, so no square root is taken. The
        // vertical span then runs from the feet to the species height, widened by folga at both
        // ends.
        if (dx * dx + dz * dz > raio * raio) return false;
        return ponto.Y >= b.Pos.Y - folga && ponto.Y <= b.Pos.Y + f.Altura + folga;
    }

    /// <summary>Se a fera está ao alcance de quem bate de <paramref name="de"/>.</summary>
    public static bool NoAlcance(Bicho b, System.Numerics.Vector3 de, float alcance, float alturaDeQuemBate = 1.8f)
    {
        var f = Da(b.Tipo);
        float dx = b.Pos.X - de.X, dz = b.Pos.Z - de.Z;
        // The body radius is added to the reach so the test measures to the body's edge rather
        // than its centre.
        float lim = alcance + f.Raio;
        if (dx * dx + dz * dz > lim * lim) return false;
        // Passes when the hitter's span, from de.Y up by alturaDeQuemBate, overlaps the body's
        // span from its feet to its height.
        return b.Pos.Y <= de.Y + alturaDeQuemBate && b.Pos.Y + f.Altura >= de.Y;
    }

    public static float MeioDoCorpo(Bicho b) => Da(b.Tipo).Altura * 0.5f;

    /// <summary>
    /// Public entry that seeds a generator from the given value and levels the creature as if it
    /// were on a level-1 island.
    /// </summary>
    public static void FicheiaPub(Bicho b, uint semente)
    {
        var r = new Rng((int)semente);
        Ficheia(b, ref r);
    }

    /// <summary>O peso da espécie, de 0 (a mais mansa) a 1.</summary>
    public static float PesoDaEspecie(TipoBicho t) => t switch
    {
        TipoBicho.Veado => 0f,
        TipoBicho.Porco => 0.1f,
        TipoBicho.Lobo => 0.22f,
        TipoBicho.Tigre => 0.42f,
        TipoBicho.Urso => 0.55f,
        TipoBicho.Corujorso => 0.72f,
        TipoBicho.Grifo => 0.85f,
        TipoBicho.Beholder => 0.92f,
        _ => 1f,
    };

    /// <summary>O nível da fera numa ilha, dentro da faixa da espécie.</summary>
    public static int NivelNaIlha(TipoBicho t, int nivelDaIlha)
    {
        var (min, max) = FaixaDeNivel(t);
        // Maps island level 1..100 linearly onto the species band. A wolf (band 20..40) on a
        // level-50 island gets k = 49/99 ≈ 0.495, so 20 + 20 × 0.495 ≈ 29.9, which rounds to 30.
        float k = Math.Clamp((nivelDaIlha - 1) / 99f, 0f, 1f);
        // The sheet's own Nivel acts as a floor, and the result is clamped to 1..100.
        return Math.Clamp(Math.Max((int)MathF.Round(min + (max - min) * k), Da(t).Nivel), 1, 100);
    }

    private static void Ficheia(Bicho b, ref Rng r, int nivelDaIlha)
    {
        // A random 0 or 1 is added on top, so members of one herd can differ by a level.
        Renivela(b, NivelNaIlha(b.Tipo, nivelDaIlha) + (int)(r.Next() % 2u));
    }

    private static void Ficheia(Bicho b, ref Rng r)
    {
        Ficheia(b, ref r, 1);
    }

    /// <summary>Refaz os atributos e a vida da fera para o nível dado.</summary>
    public static void Renivela(Bicho b, int nivel)
    {
        b.Nivel = Math.Max(1, nivel);
        // Starting again from the initial block means the same level always yields the same
        // attributes, so the leader promotion can call this again with a higher level without
        // stacking points.
        b.Atrib = Atributos.Inicial();
        // Each level above 1 grants three points. Every third point goes to slot 1 and the other
        // two to slot 2, so level 5 yields 12 points: 4 to slot 1 and 8 to slot 2.
        int pontos = (b.Nivel - 1) * 3;
        for (int i = 0; i < pontos; i++)
        {
            int idx = i % 3 == 0 ? 1 : 2;
            b.Atrib[idx] = b.Atrib[idx] + 1;
        }
        // Life is refilled to the new maximum, so re-leveling also heals.
        b.Vida = Ficha.VidaMax(in b.Atrib);
    }

    public static int IndiceNoSorteio(TipoBicho t)
    {
        for (int i = 0; i < OrdemDoSorteio.Length; i++)
            if (OrdemDoSorteio[i] == t) return i;
        // A species outside the roll order falls back to slot 0, the deer counter.
        return 0;
    }
}
