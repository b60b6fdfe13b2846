using System;
using System.Numerics;

namespace GameSim;

/// <summary>
/// The four attributes a character spends points on. Every one feeds the formulas
/// in <see cref="Ficha"/>.
/// </summary>
public struct Atributos
{
    public int Forca;
    public int Destreza;
    public int Vitalidade;
    public int Intelecto;

    /// <summary>
    /// Every attribute starts at 5, a total of 20.
    /// </summary>
    public const int Base = 5;

    public static Atributos Inicial() =>
        new Atributos { Forca = Base, Destreza = Base, Vitalidade = Base, Intelecto = Base };

    public readonly int Total => Forca + Destreza + Vitalidade + Intelecto;

    public int this[int i]
    {
        // Any index other than 0, 1 or 2, negative ones included, reads and writes Intelecto.
        readonly get => i switch
        {
            0 => Forca, 1 => Destreza, 2 => Vitalidade, _ => Intelecto,
        };
        set
        {
            switch (i)
            {
                case 0: Forca = value; break;
                case 1: Destreza = value; break;
                case 2: Vitalidade = value; break;
                default: Intelecto = value; break;
            }
        }
    }

    public static string Nome(int i) => i switch
    {
        0 => "FORCA", 1 => "DESTREZA", 2 => "VITALIDADE", _ => "INTELECTO",
    };

    public static string Efeito(int i) => i switch
    {
        0 => "DANO CORPO A CORPO",
        1 => "VELOCIDADE DE ATAQUE, CONJURACAO E CRITICO",
        2 => "VIDA, RESISTENCIA E REGENERACAO",
        _ => "DANO MAGICO, MANA E REGENERACAO DE MANA",
    };
}

/// <summary>
/// Every derived stat, and every threshold a player is judged against, in one
/// place.
/// </summary>
public static class Ficha
{
    /// <summary>No hit ever lands below this fraction of itself.</summary>
    public const float PisoDoDano = 0.1f;

    /// <summary>A critical strike deals this much more.</summary>
    public const float DanoCritico = 1.8f;

    /// <summary>What each level adds to <see cref="PlayerState.PontosLivres"/>.</summary>
    public const int PontosPorNivel = 3;

    // ---- pools & regen -----------------------------------------------------

    public static float VidaMax(in Atributos a) =>
        60f + a.Vitalidade * 8f
        + a.Forca * 5f;

    /// <summary>Every point here soaks this much off an incoming hit.</summary>
    public static float Armadura(in Atributos a) =>
        a.Vitalidade * 0.45f + a.Forca * 0.2f;

    /// <summary>
    /// How much of <paramref name="dano"/> survives <paramref name="armadura"/>,
    /// in points - and never less than the piso (see <see cref="PisoDoDano"/>).
    /// </summary>
    public static float DanoDepoisDaArmadura(float dano, float armadura) =>
        MathF.Max(dano * PisoDoDano, dano - armadura);

    /// <summary>
    /// At the base Vitalidade of 5 this gives 0.5.
    /// </summary>
    public static float RegenVida(in Atributos a) =>
        0.2f + a.Vitalidade * 0.06f;

    // ---- damage, speed, crit -----------------------------------------------

    public static float MultDanoMelee(in Atributos a) =>
        1f + a.Forca * 0.065f;

    /// <summary>
    /// Attack speed: <c>1 + 0.85·d/(d+200)</c> for Destreza <c>d</c>.
    /// </summary>
    public static float MultVelAtaque(in Atributos a) =>
        1f + 0.85f * a.Destreza
           / (a.Destreza + 200f);

    /// <summary>
    /// Casting speed: the same curve as <see cref="MultVelAtaque"/> with a
    /// scale of 0.7.
    /// </summary>
    public static float MultVelConjuracao(in Atributos a) =>
        1f + 0.7f * a.Destreza
           / (a.Destreza + 200f);

    /// <summary>
    /// Critical chance: 2 % plus up to 45 % along <c>d/(d+180)</c>.
    /// </summary>
    public static float Critico(in Atributos a) =>
        0.02f + 0.45f * a.Destreza
           / (a.Destreza + 180f);

    // ---- magic -------------------------------------------------------------

    public static float MultDanoMagico(in Atributos a) =>
        1f + a.Intelecto * 0.055f;

    /// <summary>
    /// At the base Intelecto of 5 this gives 55, and each point adds 7.
    /// </summary>
    public static float ManaMax(in Atributos a) =>
        20f + a.Intelecto * 7f;

    /// <summary>
    /// At the base Intelecto of 5 this gives 3.35.
    /// </summary>
    public static float RegenMana(in Atributos a) =>
        1.6f + a.Intelecto * 0.35f;

    // ---- attribute spending ------------------------------------------------

    /// <summary>
    /// The price of buying one point while already at <paramref name="valorAtual"/>:
    /// one, plus one more for every hundred already held.
    /// </summary>
    public static int CustoDoPonto(int valorAtual) =>
        Math.Max(0, valorAtual) / 100 + 1;

    // ---- XP and levels -----------------------------------------------------

    public static int XpLadeira => SimConfig.XpLadeira;

    /// <summary>
    /// Total XP needed to reach <paramref name="nivel"/>: a quadratic term plus a
    /// cubic one scaled down by <see cref="XpLadeira"/>.
    /// `long` because the cubic passes int.MaxValue at high levels.
    /// </summary>
    public static long XpDoNivel(int nivel)
    {
        // Levels 1 and below need no XP.
        if (nivel <= 1) return 0;
        long n = nivel;
        // With n = 2 the terms are 2·XpReta and 6·XpReta/(3·XpLadeira). Integer division truncates
        // the cubic.
        long reta = SimConfig.XpReta * (n - 1) * n;
        long cubica = SimConfig.XpReta * (n - 1) * n * (2 * n - 1)
                      / (3 * XpLadeira);
        return reta + cubica;
    }

    /// <summary>Raises the player through every level the pool has already
    /// earned, and returns how many.</summary>
    public static int Reavalia(PlayerState p)
    {
        int subiu = 0;
        // A while loop, so one large XP gain can climb several levels at once.
        while (p.Xp >= XpDoNivel(p.Nivel + 1))
        {
            p.Nivel++;
            p.PontosLivres += PontosPorNivel;
            // One ability point per level, banked.
            p.PontosHab++;
            subiu++;
        }

        // A level a character is handed is a full one.
        if (subiu > 0)
        {
            // The refill happens only when at least one level was gained. Mana fills to
            // Habilidades.ManaMax.
            p.Vida = VidaMax(p.Atrib);
            p.Mana = Habilidades.ManaMax(p);
        }
        return subiu;
    }

    /// <summary>
    /// Spends points from <see cref="PlayerState.PontosLivres"/> to raise
    /// <paramref name="atributo"/> by one - 0 Forca, 1 Destreza, 2 Vitalidade,
    /// 3 Intelecto - at <see cref="CustoDoPonto"/>.
    /// </summary>
    public static bool Distribui(PlayerState p, int atributo)
    {
        // Indices outside 0..3 are refused here, because the indexer would send them to Intelecto.
        if (atributo < 0 || atributo > 3) return false;
        // A value of 99 costs 1, 100 costs 2 and 250 costs 3.
        int custo = CustoDoPonto(p.Atrib[atributo]);
        if (p.PontosLivres < custo) return false;

        p.Atrib[atributo] = p.Atrib[atributo] + 1;
        p.PontosLivres -= custo;

        // Buying a point fills the new room it opened.
        if (atributo == 2) p.Vida += 8f;
        // The 8 and 7 match what one point of Vitalidade or Intelecto adds to its maximum. A point
        // of Forca raises VidaMax but adds no life.
        if (atributo == 3) p.Mana += 7f;
        // Both clamps run on every purchase, so neither pool can end above its maximum.
        p.Vida = MathF.Min(p.Vida, VidaMax(p.Atrib));
        p.Mana = MathF.Min(p.Mana, ManaMax(p.Atrib));
        return true;
    }
}
