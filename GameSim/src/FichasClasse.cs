using System.Numerics;

namespace GameSim;

/// <summary>
/// These are per-class combat numbers. The multipliers are relative to the swordsman, whose values
/// are all 1.00.
/// </summary>
public readonly struct FichaClasse
{
    public readonly string Nome;
    public readonly float AlcanceIdeal;
    public readonly float Colado;
    public readonly float AlcanceMax;
    public readonly float MultVida, MultDano, MultVel;
    public readonly float Descanso;
    public readonly float Telegrafo;
    public readonly bool ADistancia;

    public FichaClasse(string nome, float ideal, float colado, float max, float vida,
        float dano, float vel, float descanso, float telegrafo, bool aDistancia)
    {
        Nome = nome; AlcanceIdeal = ideal; Colado = colado; AlcanceMax = max;
        MultVida = vida; MultDano = dano; MultVel = vel; Descanso = descanso;
        Telegrafo = telegrafo; ADistancia = aDistancia;
    }
}

public static class Classes
{
    /// <summary>
    /// Melee classes have zero ranges. Any value not listed, including Espadachim, gets the
    /// swordsman sheet.
    /// </summary>
    public static FichaClasse Da(ClasseEsq c) => c switch
    {
        ClasseEsq.Bruto => new FichaClasse("BRUTO", 0, 0, 0, 1.55f, 1.35f, 0.78f, 1.70f, 0.85f, false),
        ClasseEsq.Arqueiro => new FichaClasse("ARQUEIRO", 9, 5.5f, 17, 0.72f, 0.30f, 1.12f, 2.10f, 0.75f, true),
        ClasseEsq.Mago => new FichaClasse("MAGO", 11, 7, 19, 0.68f, 0.33f, 0.92f, 2.90f, 1.05f, true),
        _ => new FichaClasse("ESPADACHIM", 0, 0, 0, 1.00f, 1.00f, 1.00f, 1.10f, 0.55f, false),
    };

    // Molde da arma de cada classe; bruto e espadachim sorteiam entre os moldes do seu nível.
    public static int MoldeDe(ClasseEsq c, int nivel, int semente = 0)
    {
        // mistura a semente — sem isto a paridade dela decide os sorteios.
        uint h = unchecked((uint)((semente * 0x9E3779B1L) + 0x9E3779B9L)); h ^= h >> 15; h *= 0x85EBCA6Bu; h ^= h >> 13;
        // Only Bruto and Espadachim use the mixed seed. Archer and mage weapons depend on level
        // alone.
        return c switch
        {
            ClasseEsq.Arqueiro => 7,
            ClasseEsq.Mago => nivel < 48 ? 9 : 10,
            ClasseEsq.Bruto => Sorteia(h, nivel >= 52
                    ? new[] { 4, 3, 6 }
                    : nivel >= 30 ? new[] { 4, 6 } : new[] { 1, 5 }),
            _ => Sorteia(h, nivel >= 44 ? new[] { 3, 4 } : nivel >= 26 ? new[] { 2, 3 } : nivel >= 14 ? new[] { 1, 2 } : new[] { 1 }),
        };
    }

    /// <summary>
    /// Every option list is non-empty, so the modulo never divides by zero.
    /// </summary>
    static int Sorteia(uint h, int[] opcoes) => opcoes[(int)(h % (uint)opcoes.Length)];

    // Escala da arma: base da classe, cresce com o nível e varia um pouco pela semente.
    public static float EscalaDe(ClasseEsq c, int nivel, int semente = 0)
    {
        float classe = c switch { ClasseEsq.Bruto => 1.34f, ClasseEsq.Mago => 1.02f, ClasseEsq.Arqueiro => 0.94f, _ => 1f };
        float cresce = 1f + System.Math.Clamp(nivel - 1, 0, 100) * 0.0018f; // até ~1,18 no 101
        uint h = unchecked((uint)((semente * 0x165667B1L) + 0x7ED55D16L)); h ^= h >> 13; h *= 0xC2B2AE35u; h ^= h >> 16;
        float sorte = 0.94f + (h % 1000u) / 1000f * 0.12f;   // 0,94..1,06 pelo id: dois do mesmo nível não saem iguais
        // With these constants the product stays between about 0.88 (archer, level 1) and 1.68
        // (bruto, level 101). The clamp only bites if the constants change.
        return System.Math.Clamp(classe * cresce * sorte, 0.70f, 1.85f);
    }

    // Material do equipamento pelo nível, em degraus de 20 (o último a partir do 95).
    public static MateriaEquip MateriaDe(int nivel)
    {
        if (nivel >= 95) return MateriaEquip.Adamante;
        if (nivel >= 80) return MateriaEquip.Mitral;
        if (nivel >= 60) return MateriaEquip.FerroFrio;
        if (nivel >= 40) return MateriaEquip.Ferro;
        if (nivel >= 20) return MateriaEquip.Cobre;
        return MateriaEquip.Padrao;
    }

    // Molde e material compostos com a mesma semente do esqueleto.
    public static int ArmaDe(ClasseEsq c, int nivel, int semente = 0) =>
        Materias.Compoe(MoldeDe(c, nivel, semente), MateriaDe(nivel));

    // A escola da armadura segue a classe do inimigo.
    public static ClasseArmadura EscolaDe(ClasseEsq c) => c switch
    {
        ClasseEsq.Bruto => ClasseArmadura.Pesada,
        ClasseEsq.Arqueiro or ClasseEsq.Mago => ClasseArmadura.Leve,
        _ => ClasseArmadura.Media,
    };

    // O grau pelo nível — degrau de 20, no máximo 4.
    public static int GrauDaArmadura(int nivel) => System.Math.Clamp((nivel - 1) / 20, 0, 4);

    public static int AtributoDe(ClasseEsq c) => c switch
    {
        ClasseEsq.Bruto => 2, ClasseEsq.Mago => 3, ClasseEsq.Espadachim => 0, ClasseEsq.Arqueiro => 1, _ => 0,
    };

    // Sorteio da classe pelo posto dentro do grupo.
    public static ClasseEsq DoPosto(int indice, int total, ref Rng r)
    {
        if (indice == 0) return r.Next() % 4u != 0u ? ClasseEsq.Espadachim : ClasseEsq.Bruto;
        if (indice == 1) return (r.Next() % 5u) switch { 0 => ClasseEsq.Bruto, 1 => ClasseEsq.Arqueiro, _ => ClasseEsq.Espadachim };
        if (indice == 2) return r.Next() % 2u != 0u ? ClasseEsq.Mago : ClasseEsq.Arqueiro;
        // Slots 3 and up are 2/5 mage and 1/5 each of archer, bruto and swordsman.
        return (r.Next() % 5u) switch { 0 or 1 => ClasseEsq.Mago, 2 => ClasseEsq.Arqueiro, 3 => ClasseEsq.Bruto, _ => ClasseEsq.Espadachim };
    }

    /// <summary>
    /// Fires from 1.28 above the skeleton's feet at a point 0.95 above the player's position. Darts
    /// and arrows both expire 240 ticks after the shot.
    /// </summary>
    public static void Dispara(SimWorld w, Esqueleto e, PlayerState alvo, float dano)
    {
        Vector3 origem = e.Pos + new Vector3(0, 1.28f, 0);
        Vector3 mira = alvo.Position + new Vector3(0, 0.95f, 0);
        Vector3 d = mira - origem;
        // If the two points nearly coincide, nothing is fired, because normalizing a zero vector
        // would give NaN.
        if (d.LengthSquared() < 1e-4f) return;
        if (e.Classe == ClasseEsq.Mago)
        {
            // dardo mágico: segue reto, sem compensar a queda como a flecha
            w.Dardos.Add(new ProjetilMagico { Pos = origem, Ant = origem, Vel = Vector3.Normalize(d) * 15.0f,
                Dano = dano, Critico = false, DonoId = -1, MorreNoTick = w.Tick + 240 });
            return;
        }
        // The flight time comes from horizontal distance at arrow speed 26. For example, 13 units
        // gives t = 0.5.
        float t = new Vector2(d.X, d.Z).Length() / 26f;
        // This is the fall over that time at 0.55 of gravity. At t = 0.5 it is 0.06875 × Gravity.
        // The aim point is moved by it.
        float drop = 0.5f * (SimConfig.Gravity * 0.55f) * t * t;
        Vector3 dir = Vector3.Normalize(mira + new Vector3(0, drop, 0) - origem);
        w.Flechas.Add(new Flecha
        {
            Pos = origem, Ant = origem, Origem = origem, Vel = dir * 26.0f,
            Dano = dano, Critico = false, DonoId = -1, MorreNoTick = w.Tick + 240,
        });
    }
}
