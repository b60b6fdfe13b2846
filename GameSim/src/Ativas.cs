namespace GameSim;

/// <summary>Ficha de uma ativa: a escola (que tipo de poder é), o custo de gastá,
/// o resfriamento entre uma e outra, a força, o alcance (0 quer dizer que não tem),
/// o preço em pontos pra aprender, o nome que aparece no Livro de Receitas e um
/// recadinho curto do que faz.</summary>
public readonly struct FichaAtiva
{
    public readonly Escola Escola;
    public readonly float Custo;
    public readonly float Recarga;
    public readonly float Potencia;       // força-base da ativa
    public readonly float Alcance;        // 0 = sem alcance
    public readonly int PontosPra;        // custo em pontos pra aprender
    public readonly string Nome;          // nome na UI (Livro de Receitas)
    public readonly string Diz;           // o que faz, em caixa-alta de propósito (combina com a UI)
    public FichaAtiva(Escola e, float custo, float recarga, float pot, float alc, int pontos,
        string nome, string diz)
    {
        Escola = e; Custo = custo; Recarga = recarga; Potencia = pot; Alcance = alc;
        PontosPra = pontos; Nome = nome; Diz = diz;
    }
}

/// <summary>Catálogo, custo, aprendizado e atalhos das ativas.</summary>
public static class Ativas
{
    public const float BonusDaCasa = 1.5f;

    /// <summary>Ficha de uma ativa (só 12; <see cref="Ativa.Nenhuma"/> não tem).</summary>
    public static FichaAtiva Ficha(Ativa a) => a switch
    {
        Ativa.Investida      => new(Escola.Lamina, 24f,  7f,  26f, 6f, 1,  "INVESTIDA",       "AVANCA CORTANDO QUEM ESTIVER NO CAMINHO"),
        Ativa.Giratorio      => new(Escola.Lamina, 30f,  9f,  22f, 2.6f, 2, "GOLPE GIRATORIO", "ACERTA TUDO EM VOLTA DE UMA VEZ"),
        Ativa.QuebraGuarda   => new(Escola.Lamina, 26f,  11f, 46f, 2.2f, 2, "QUEBRA-GUARDA",   "PANCADA PESADA QUE ATORDOA"),

        Ativa.TiroTriplo     => new(Escola.Arco,    22f,  8f,  0.8f, 0f, 1, "TIRO TRIPLO",       "TRES HASTES NUM LEQUE (GASTA 3)"),
        Ativa.Perfurante     => new(Escola.Arco,    26f,  10f, 2.1f, 0f, 2, "FLECHA PERFURANTE", "UMA HASTE RAPIDA QUE DOI MUITO"),
        Ativa.SaltoDeRecuo   => new(Escola.Arco,    20f,  7f,  1.1f, 0f, 2, "SALTO DE RECUO",   "PULA PRA TRAS ATIRANDO"),

        Ativa.Rasgo          => new(Escola.Punho,   20f,  6f,  13f, 2f, 1, "RASGO",     "TRES GOLPES SECOS NA FRENTE"),
        Ativa.Cabecada       => new(Escola.Punho,   18f,  9f,  20f, 1.8f, 2, "CABECADA", "PANCADA CURTA QUE ATORDOA"),
        Ativa.Furia          => new(Escola.Punho,   28f,  16f, 6f, 0f, 2, "FURIA",        "ATACA MAIS RAPIDO POR ALGUNS SEGUNDOS"),

        Ativa.RajadaAbissal  => new(Escola.Anel,    14f,  2.6f, 40f, 34f, 1, "RAJADA ABISSAL", "DARDO PESADO DE AGUA ESCURA"),
        Ativa.MareCurativa   => new(Escola.Anel,    24f,  14f, 42f, 0f, 2, "MARE CURATIVA",    "FECHA A CARNE AOS POUCOS"),
        Ativa.GrilhaoEspuma  => new(Escola.Anel,    18f,  10f, 7f, 18f, 2, "GRILHAO DE ESPUMA", "POCA NO CHAO QUE PRENDE QUEM PISAR"),

        _                    => new(Escola.Lamina, 0f, 0f, 0f, 0f, 0, "", ""),
    };

    /// <summary>Qual escola uma arma favorece, pelo molde dela
    /// (<see cref="GameSim.Materias"/>).</summary>
    public static Escola EscolaDaArma(int arma) => Materias.Molde(arma) switch
    {
        0 or 5 or 6 => Escola.Punho,
        7 or 8      => Escola.Arco,
        9 or 10     => Escola.Anel,
        _           => Escola.Lamina,
    };

    /// <summary>Se uma ativa gasta mana (só as da escola do Anel); as outras gastam stamina.</summary>
    public static bool UsaMana(Ativa a) => Ficha(a).Escola == Escola.Anel;

    /// <summary>Se a casa bate: a ativa é da escola da arma que o personagem
    /// está empunhando.</summary>
    public static bool NaCasa(PlayerState p, Ativa a) => EscolaDaArma(p.EspadaAtual) == Ficha(a).Escola;

    /// <summary>Se o personagem já sabe uma ativa.</summary>
    public static bool Sabe(PlayerState p, Ativa a) => a != Ativa.Nenhuma && (p.AtivasSabe & (1 << (int)a)) != 0;

    /// <summary>Se pode aprender agora (tem pontos, ainda não sabe, e é a raiz da
    /// escola ou já sabe a raiz). A raiz de cada escola: Investida, TiroTriplo,
    /// RajadaAbissal e Rasgo.</summary>
    public static bool PodeAprender(PlayerState p, Ativa a)
    {
        // Nenhuma can never be learned, and a known skill is not learned twice.
        if (a == Ativa.Nenhuma || Sabe(p, a)) return false;
        var f = Ficha(a);
        if (p.PontosHab < f.PontosPra) return false;
        var raiz = Raiz(f.Escola);
        // A root needs only the points; any other skill also needs its school's root already
        // known.
        return a == raiz || Sabe(p, raiz);
    }

    /// <summary>A primeira ativa de cada escola.</summary>
    public static Ativa Raiz(Escola e) => e switch
    {
        Escola.Lamina => Ativa.Investida,
        Escola.Arco => Ativa.TiroTriplo,
        Escola.Anel => Ativa.RajadaAbissal,
        _ => Ativa.Rasgo,
    };

    /// <summary>Aprende a ativa: gasta os pontos e marca como sabida.
    /// Põe no primeiro atalho vazio, se houver; senão o jogador dedica um depois.
    /// Retorna true se aprendeu.</summary>
    public static bool Aprender(PlayerState p, Ativa a)
    {
        if (!PodeAprender(p, a)) return false;
        p.PontosHab -= Ficha(a).PontosPra;
        // Each skill is one bit at its enum value. An int shift count is taken mod 32, so values
        // must stay below 32 to keep their bits distinct.
        p.AtivasSabe |= 1 << (int)a;
        // A slot holding 0 counts as empty. With all three slots filled, nothing is placed.
        for (int i = 0; i < 3; i++) if (p.Atalho[i] == 0) { p.Atalho[i] = (int)a; break; }
        return true;
    }

    /// <summary>Coloca a ativa no atalho pedido. Se a ativa já estava noutro
    /// atalho, os dois trocam (não duplica).</summary>
    public static void Prender(PlayerState p, int slot, Ativa a)
    {
        // Only slots 0..2 exist; any other index is ignored.
        if (slot < 0 || slot >= 3) return;
        // só o que o personagem de fato sabe dedica, e Ativa.Nenhuma é para limpar o espaço.
        if (a != Ativa.Nenhuma && !Sabe(p, a)) return;
        // Tira a ativa de QUALQUER outro espaço que estiver segurando ela (não duplica).
        for (int i = 0; i < 3; i++)
            if (i != slot && a != Ativa.Nenhuma && p.Atalho[i] == (int)a) p.Atalho[i] = p.Atalho[slot];
        // By this point, any other slot that held a has taken this slot's old value, so the two
        // swap. Nenhuma clears only this slot.
        p.Atalho[slot] = (int)a;
    }

    /// <summary>Se o personagem pode gastar esta ativa agora: sabe, a recarga acabou,
    /// tem mana ou stamina bastante, e as do Arco pedem flecha na aljava.</summary>
    public static bool Pronta(PlayerState p, Ativa a)
    {
        if (!Sabe(p, a)) return false;
        var f = Ficha(a);
        // Cooldowns are kept per skill, indexed by its enum value.
        if (p.CdAtiva[(int)a] > 0f) return false;
        // Anel skills compare Custo against mana, all others against stamina.
        if (UsaMana(a)) { if (p.Mana < f.Custo) return false; }
        else if (p.Stamina < f.Custo) return false;
        if (f.Escola == Escola.Arco && !Aljava.TemEmUso(p)) return false;    // sem flecha
        return true;
    }
}
