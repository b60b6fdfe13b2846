using System;

namespace GameSim;

public readonly struct NoHab
{
    public readonly Hab Id;
    public readonly Hab Requer;   // Hab.Nenhuma = raiz
    public readonly int Coluna, Linha;
    public readonly int Custo;
    public readonly string Nome;
    public readonly string Diz;
    public readonly float Base;   // bônus do primeiro ponto
    public readonly float Teto;   // bônus que o nó aperta, nunca deixa passar

    public NoHab(Hab id, Hab requer, int col, int lin, int custo, string nome, string diz,
                 float bas = 0f, float teto = 0f)
    {
        Id = id; Requer = requer; Coluna = col; Linha = lin; Custo = custo; Nome = nome; Diz = diz;
        Base = bas; Teto = teto;
    }
}

public static class Habilidades
{
    public const int PontosPorNivel = 1;

    // BÔNUS de um NÍVEL de uma habilidade — dose-resposta decrescente:
    //   bonus(n) = Teto · n / (n + k),  k = (Teto/Base) − 1
    // o 1º ponto vale Base e a curva aperta o Teto sem nunca passar dele.
    // Nós sem Base/Teto ficam em 0: o bônus é 0.

    /// <summary>Bônus (fração) do nível ATUAL da habilidade.</summary>
    public static float Bonus(PlayerState p, Hab h) => BonusNoRank(h, Nivel(p, h));

    /// <summary>Bônus para um nível dado — mesma curva do Bonus, o que ela daria se o
    /// personagem chegasse lá.</summary>
    public static float BonusNoRank(Hab h, int n)
    {
        if (n <= 0) return 0f;
        NoHab no = No(h);   // percorre a Arvore
        if (no.Base <= 0f || no.Teto <= 0f) return 0f;   // sem Base/Teto, sem bônus
        // Example for FIO AFIADO (Base 0.1, Teto 0.45): k = 3.5, level 1 gives 0.1, level 2 gives
        // about 0.164, level 10 gives about 0.333. With Teto equal to Base, k is 0 and every level
        // gives Teto.
        float k = no.Teto / no.Base - 1f;
        return no.Teto * n / (n + k);
    }

    /// <summary>Nível de uma habilidade, lido do Save.</summary>
    public static int Nivel(PlayerState p, Hab h)
    {
        int i = (int)h;
        // Index 0 and indices past the saved array read as level 0.
        if (i <= 0 || i >= p.HabNivel.Length) return 0;
        if (p.HabNivel[i] == 0 && Tem(p, h)) return 1;   // um Save anterior à regra: o que comprava,
        return p.HabNivel[i];                            // tinha o ponto — o nível é 1, não 0
    }

    /// <summary>O que o PRÓXIMO ponto custa: o custo do nó mais o nível já comprado.</summary>
    public static int CustoDoProximo(PlayerState p, Hab h) => No(h).Custo + Nivel(p, h);

    public static NoHab No(Hab h)
    {
        // Linear search. An unknown Hab returns the zeroed node, with Custo, Base and Teto all 0.
        foreach (NoHab n in Arvore) if (n.Id == h) return n;
        return default;
    }

    public static bool Tem(PlayerState p, Hab h)
    {
        // One bit per Hab index in an int.
        int i = (int)h; return i != 0 && (p.HabsTem & (1 << i)) != 0;   // o flag do nó COMPRADO
    }

    public static bool PodeComprar(PlayerState p, Hab h)
    {
        NoHab n = No(h);
        if (n.Id == Hab.Nenhuma) return false;
        if (p.PontosHab < CustoDoProximo(p, h)) return false;
        return n.Requer == Hab.Nenhuma || Tem(p, n.Requer);
    }

    /// <summary>Compra: gasta o custo do próximo ponto, sobe o nível e marca o nó.
    /// Falso se a regra diz não.</summary>
    public static bool Comprar(PlayerState p, Hab h)
    {
        if (!PodeComprar(p, h)) return false;
        // The cost is taken before the level rises, because CustoDoProximo reads the current
        // level.
        p.PontosHab -= CustoDoProximo(p, h);
        int i = (int)h;
        // This goes through Nivel, not HabNivel[i], so an old save with the flag set and level 0
        // moves from 1 to 2.
        p.HabNivel[i] = Nivel(p, h) + 1;   // o nível mais UM
        p.HabsTem |= 1 << i;
        // Mana is refilled to the new, larger maximum right after buying this node.
        if (h == Hab.PocoFundo) p.Mana = ManaMax(p);
        return true;
    }

    /// <summary>O que você gastou no total: a soma dos nós, cada ponto ao seu custo.</summary>
    public static int PontosGastos(PlayerState p)
    {
        int total = 0;
        foreach (NoHab n in Arvore)
        {
            int nv = Nivel(p, n.Id);
            // Same sequence as CustoDoProximo. Example: Custo 2 at level 3 is 2 + 3 + 4 = 9.
            for (int j = 0; j < nv; j++) total += n.Custo + j;   // cada ponto custa um a mais que o anterior
        }
        return total;
    }

    /// <summary>Esquece todas as habilidades.</summary>
    public static void Esquece(PlayerState p)
    {
        p.HabsTem = 0;
        // PontosHab is not touched here. Any refund is the caller's job, for example with
        // PontosGastos computed beforehand.
        for (int i = 0; i < p.HabNivel.Length; i++) p.HabNivel[i] = 0;   // esquecer é apagar o nível mais o flag
    }

    public static float MultDanoMelee(PlayerState p) => 1f + Bonus(p, Hab.FioAfiado);

    public static float MultVelAtaque(PlayerState p) => 1f + Bonus(p, Hab.GolpeDuplo);

    public static float Resistencia(PlayerState p) => Bonus(p, Hab.CascaDura);

    public static float MultPuxada(PlayerState p) => 1f + Bonus(p, Hab.PulsoFirme);

    public static float CriticoArco(PlayerState p) => Bonus(p, Hab.OlhoDeGaviao);

    public static float FuraArmadura(PlayerState p) => Bonus(p, Hab.FuraMalha);

    public static float RecargaDoRolamento(PlayerState p)
    {
        float peso = Vestuario.PesoVestido(p);
        // The cooldown discount is capped at 0.5. With PASSO LEVE near its Teto of 0.6, the
        // multiplier stays at 0.5, while CustoRolamento uses the uncapped bonus.
        return (SimConfig.RollDuracao + peso * SimConfig.PesoNaRecargaDoRolo)
               * (1f - MathF.Min(0.5f, Bonus(p, Hab.PassoLeve)));
    }

    public static float MultVelocidade(PlayerState p)
        => MathF.Max(SimConfig.PisoDaVelocidade, 1f - Vestuario.PesoVestido(p) * SimConfig.PesoNaVelocidade);

    public static float ManaMax(PlayerState p) => Ficha.ManaMax(p.Atrib) * (1f + Bonus(p, Hab.PocoFundo));

    public static float MultDanoMagico(PlayerState p) => 1f + Bonus(p, Hab.EcoArcano);

    public static float MultConjura(PlayerState p) => 1f + Bonus(p, Hab.Palavra);

    /// <summary>Custo de um rolamento: a base com o desconto do nó, mais o que o peso vestido cobra.</summary>
    public static float CustoRolamento(PlayerState p)
        => SimConfig.RollCusto * (1f - Bonus(p, Hab.PassoLeve)) + Vestuario.PesoVestido(p) * SimConfig.PesoNoRolamento;

    public static float MultRegenEstamina(PlayerState p) => 1f + Bonus(p, Hab.Folego);

    public static readonly NoHab[] Arvore =
    {
        new NoHab(Hab.FioAfiado,    Hab.Nenhuma,    0, 0, 1, "FIO AFIADO",     "DANO CORPO A CORPO",      0.1f,  0.45f),
        new NoHab(Hab.GolpeDuplo,   Hab.FioAfiado,  0, 1, 2, "GOLPE DUPLO",    "VELOCIDADE DE ATAQUE",    0.08f, 0.25f),
        new NoHab(Hab.CascaDura,    Hab.FioAfiado,  0, 2, 2, "CASCA DURA",     "RESISTENCIA A DANO",      0.08f, 0.35f),
        new NoHab(Hab.PulsoFirme,   Hab.Nenhuma,    1, 0, 1, "PULSO FIRME",    "PUXADA DO ARCO",          0.1f,  0.35f),
        new NoHab(Hab.OlhoDeGaviao, Hab.PulsoFirme, 1, 1, 2, "OLHO DE GAVIAO", "CRITICO COM ARCO",        0.08f, 0.3f),
        new NoHab(Hab.FuraMalha,    Hab.PulsoFirme, 1, 2, 2, "FURA-MALHA",     "IGNORA ARMADURA DO ALVO", 0.18f, 0.55f),
        new NoHab(Hab.PocoFundo,    Hab.Nenhuma,    2, 0, 1, "POCO FUNDO",     "MANA MAXIMA",             0.25f, 1f),
        new NoHab(Hab.EcoArcano,    Hab.PocoFundo,  2, 1, 2, "ECO ARCANO",     "DANO MAGICO",             0.15f, 0.6f),
        new NoHab(Hab.Palavra,      Hab.PocoFundo,  2, 2, 2, "PALAVRA CURTA",  "VELOCIDADE DE CONJURAR",  0.1f,  0.35f),
        new NoHab(Hab.PassoLeve,    Hab.Nenhuma,    3, 0, 1, "PASSO LEVE",     "DESCONTO NO ROLAMENTO",   0.3f,  0.6f),
        new NoHab(Hab.Folego,       Hab.PassoLeve,  3, 1, 2, "FOLEGO",         "RECUPERACAO DE ESTAMINA", 0.3f,  1.2f),
    };
}
