namespace GameSim;

/// <summary>
/// As forjas: cubos com cor, presos à arma dentro do alcance, e as regras que lhes dão efeito.
/// </summary>
public static class Forjas
{
    /// <summary>Teto de cubos numa arma.</summary>
    public const int Teto = 32;

    /// <summary>Teto de espíritos numa arma.</summary>
    public const int TetoEspirito = 4;

    // Dano por cubo, em fração do dano base.
    public const float DanoCobre = 0.042f;
    /// <summary>
    /// These fractions add up per cube. For example, 32 adamante cubes give +4.96, which makes
    /// damage 5.96 times the base.
    /// </summary>
    public const float DanoFerro = 0.072f;
    public const float DanoMitral = 0.114f;
    public const float DanoTabua = 0.062f;
    public const float DanoCouro = 0.062f;
    public const float DanoFerroFrio = 0.093f;
    public const float DanoAdamante = 0.155f;
    public const float DanoOuro = 0.015f;
    /// <summary>
    /// Crit is added straight onto the sheet's Critico, not as a fraction of it.
    /// </summary>
    public const float CritPrata = 0.008f;
    public const float DanoGema = 0.26f;
    public const float QueimaGema = 0.25f;
    public const float GelaAbissal = 0.10f;
    public const float EscalaJoia = 0.16f;
    /// <summary>
    /// A core also pays PesoPorCubo like any cube, so its net gain is 3.25%.
    /// </summary>
    public const float VelNucleo = 0.035f;
    // Cada cubo cobra 0,25% da velocidade.
    public const float PesoPorCubo = 0.0025f;

    /// <summary>Alcance da forja para os lados e para cima/baixo.</summary>
    public const int LimiteLargura = 8;

    /// <summary>Alcance da forja para trás.</summary>
    public const int LimiteAtras = 8;

    /// <summary>Alcance da forja para a frente.</summary>
    public const int LimiteFrente = 26;

    /// <summary>
    /// Casting the difference to uint makes any kind below Nucleo wrap to a huge value, so one
    /// compare tests Nucleo..JoiaDaMente inclusive. This holds only while the spirit kinds stay
    /// consecutive in TipoCubo, in that span.
    /// </summary>
    public static bool EhEspirito(TipoCubo c) => (uint)(c - TipoCubo.Nucleo) <= (TipoCubo.JoiaDaMente - TipoCubo.Nucleo);

    /// <summary>Teto de cubos no nível: um por nível, até o teto.</summary>
    public static int TetoNoNivel(int nivel) => Math.Clamp(nivel, 1, Teto);

    /// <summary>Material de cada espécie de arma.</summary>
    public static MateriaDaArma MateriaDe(TipoEspada e) => e switch
    {
        TipoEspada.MaosNuas => MateriaDaArma.Nenhuma,
        TipoEspada.Luva => MateriaDaArma.Couro,
        _ => (e == TipoEspada.Arco || e == TipoEspada.ArcoLongo) ? MateriaDaArma.Madeira : MateriaDaArma.Metal,
    };

    /// <summary>Material de cada cubo. Os espíritos não têm material.</summary>
    public static MateriaDaArma MateriaDoCubo(TipoCubo c) => c switch
    {
        TipoCubo.Cobre or TipoCubo.Ferro or TipoCubo.Mitral or TipoCubo.Prata or TipoCubo.Ouro
            or TipoCubo.FerroFrio or TipoCubo.Adamante => MateriaDaArma.Metal,
        TipoCubo.Tabua => MateriaDaArma.Madeira,
        TipoCubo.Couro => MateriaDaArma.Couro,
        _ => MateriaDaArma.Nenhuma,
    };

    /// <summary>O cubo casa com a arma? O material tem que ser igual: mãos nuas não pegam nada,
    /// os espíritos pegam em qualquer arma e a luva pega também metal.</summary>
    public static bool Aceita(TipoEspada arma, TipoCubo cubo)
    {
        var m = MateriaDe(arma);
        // This check comes before the spirit test, so bare hands refuse even spirits;
        // TipoCubo.Nenhum is refused for every weapon.
        if (m == MateriaDaArma.Nenhuma || cubo == TipoCubo.Nenhum) return false;
        if (EhEspirito(cubo)) return true;
        if (MateriaDoCubo(cubo) == m) return true;
        // Besides cubes of matching material, only the glove takes a second material, metal.
        return arma == TipoEspada.Luva && MateriaDoCubo(cubo) == MateriaDaArma.Metal;
    }

    /// <summary>Só o couro tem grau.</summary>
    public static bool TemGrau(TipoCubo c) => c == TipoCubo.Couro;

    /// <summary>Quantos do tipo o jogador tem na mochila, somando todos os graus.</summary>
    public static int Quantos(PlayerState p, TipoCubo c)
    {
        var (item, bitola) = Custa(c);
        if (!TemGrau(c)) return p.Mochila.Conta(item, bitola);
        int total = 0;
        // Graded kinds are summed over grades 0 to 4 through their sub-resources.
        for (int g = 0; g <= 4; g++)
            total += p.Mochila.Conta(item, GrausDeMaterial.Sub((TipoRecurso)bitola, g));
        return total;
    }

    /// <summary>O melhor grau disponível do tipo, ou −1.</summary>
    public static int MelhorGrau(PlayerState p, TipoCubo c)
    {
        var (item, bitola) = Custa(c);
        if (!TemGrau(c)) return p.Mochila.Conta(item, bitola) > 0 ? 0 : -1;
        // The search runs from grade 4 down, so the highest stocked grade wins. Kinds without
        // grades report 0 when any are stocked.
        for (int g = 4; g >= 0; g--)
            if (p.Mochila.Conta(item, GrausDeMaterial.Sub((TipoRecurso)bitola, g)) > 0) return g;
        return -1;
    }

    /// <summary>O item que o cubo custa, e de que bitola.</summary>
    public static (TipoItem Item, int Bitola) Custa(TipoCubo c) => c switch
    {
        TipoCubo.Cobre => (TipoItem.Recurso, 8),
        TipoCubo.Ferro => (TipoItem.Recurso, 9),
        TipoCubo.Mitral => (TipoItem.Recurso, 10),
        TipoCubo.Prata => (TipoItem.Recurso, 18),
        TipoCubo.Ouro => (TipoItem.Recurso, 19),
        TipoCubo.FerroFrio => (TipoItem.Recurso, 20),
        TipoCubo.Adamante => (TipoItem.Recurso, 21),
        TipoCubo.Tabua => (TipoItem.Recurso, 7),
        TipoCubo.Couro => (TipoItem.Recurso, 6),
        TipoCubo.Nucleo => (TipoItem.Recurso, 11),
        TipoCubo.Gema => (TipoItem.Recurso, 12),
        TipoCubo.GemaAbissal => (TipoItem.Recurso, 25),
        TipoCubo.JoiaDaTerra => (TipoItem.Recurso, 26),
        TipoCubo.JoiaDaMente => (TipoItem.Recurso, 27),
        _ => default,
    };

    /// <summary>
    /// Anything not listed maps to Nenhum, which Aceita always refuses.
    /// </summary>
    public static TipoCubo CuboDoRecurso(TipoRecurso r) => r switch
    {
        TipoRecurso.LingoteCobre => TipoCubo.Cobre,
        TipoRecurso.LingoteFerro => TipoCubo.Ferro,
        TipoRecurso.LingoteMitral => TipoCubo.Mitral,
        TipoRecurso.LingotePrata => TipoCubo.Prata,
        TipoRecurso.LingoteOuro => TipoCubo.Ouro,
        TipoRecurso.LingoteFerroFrio => TipoCubo.FerroFrio,
        TipoRecurso.LingoteAdamante => TipoCubo.Adamante,
        TipoRecurso.Tabua => TipoCubo.Tabua,
        TipoRecurso.Couro => TipoCubo.Couro,
        TipoRecurso.NucleoDeTorre => TipoCubo.Nucleo,
        TipoRecurso.GemaDeFogo => TipoCubo.Gema,
        TipoRecurso.GemaAbissal => TipoCubo.GemaAbissal,
        TipoRecurso.JoiaDaTerra => TipoCubo.JoiaDaTerra,
        TipoRecurso.JoiaDaMente => TipoCubo.JoiaDaMente,
        _ => TipoCubo.Nenhum,
    };

    /// <summary>As espécies de cubo, em ordem.</summary>
    public static readonly TipoCubo[] Todos =
    {
        TipoCubo.Cobre, TipoCubo.Ferro, TipoCubo.Prata, TipoCubo.Ouro,
        TipoCubo.FerroFrio, TipoCubo.Mitral, TipoCubo.Adamante, TipoCubo.Tabua,
        TipoCubo.Couro, TipoCubo.Nucleo, TipoCubo.Gema, TipoCubo.GemaAbissal,
        TipoCubo.JoiaDaTerra, TipoCubo.JoiaDaMente,
    };
    /// <summary>Nome do cubo no painel</summary>
    public static string NomeCubo(TipoCubo c) => c switch
    {
        TipoCubo.Cobre => "CUBO DE COBRE",
        TipoCubo.Ferro => "CUBO DE FERRO",
        TipoCubo.Mitral => "CUBO DE MITRAL",
        TipoCubo.Prata => "CUBO DE PRATA",
        TipoCubo.Ouro => "CUBO DE OURO",
        TipoCubo.FerroFrio => "CUBO DE FERRO FRIO",
        TipoCubo.Adamante => "CUBO DE ADAMANTE",
        TipoCubo.Tabua => "CUBO DE TABUA",
        TipoCubo.Couro => "CUBO DE COURO",
        TipoCubo.Nucleo => "NUCLEO DE TORRE",
        TipoCubo.Gema => "GEMA DE FOGO",
        TipoCubo.GemaAbissal => "GEMA ABISSAL",
        TipoCubo.JoiaDaTerra => "JOIA DA TERRA",
        TipoCubo.JoiaDaMente => "JOIA DA MENTE",
        _ => "",
    };

    /// <summary>O efeito do cubo, em poucas palavras.</summary>
    public static string Diz(TipoCubo c) => c switch
    {
        TipoCubo.Cobre => "+0,8% DANO",
        TipoCubo.Ferro => "+1,4% DANO",
        TipoCubo.Mitral => "+2,2% DANO",
        TipoCubo.Prata => "+0,25 CRIT",
        TipoCubo.Ouro => "+0,3% DANO",
        TipoCubo.FerroFrio => "+1,8% DANO",
        TipoCubo.Adamante => "+3% DANO",
        TipoCubo.Tabua => "+1,2% DANO",
        TipoCubo.Couro => "+1,2% DANO",
        TipoCubo.Nucleo => "+2% BRACO",
        TipoCubo.Gema => "QUEIMA",
        TipoCubo.GemaAbissal => "GELA",
        TipoCubo.JoiaDaTerra => "+FORCA",
        TipoCubo.JoiaDaMente => "+INTELECTO",
        _ => "",
    };
    /// <summary>A cor de cada cubo (RGB).</summary>
    public static (byte, byte, byte) CorCubo(TipoCubo c) => c switch
    {
        TipoCubo.Cobre => (198, 118, 62),
        TipoCubo.Ferro => (176, 180, 190),
        TipoCubo.Mitral => (178, 232, 246),
        TipoCubo.Prata => (222, 226, 236),
        TipoCubo.Ouro => (234, 186, 62),
        TipoCubo.FerroFrio => (150, 186, 214),
        TipoCubo.Adamante => (120, 116, 150),
        TipoCubo.Tabua => (150, 112, 66),
        TipoCubo.Couro => (126, 88, 52),
        TipoCubo.Nucleo => (150, 236, 190),
        TipoCubo.Gema => (255, 138, 62),
        TipoCubo.GemaAbissal => (108, 190, 240),
        TipoCubo.JoiaDaTerra => (170, 138, 76),
        TipoCubo.JoiaDaMente => (196, 122, 236),
        _ => (255, 255, 255),
    };

    /// <summary>Frase de um cubo na forja</summary>
    public static string Sobre(TipoCubo c) => c switch
    {
        TipoCubo.Cobre => "O METAL BARATO: ENGORDA POUCO, MAS ENGORDA",
        TipoCubo.Ferro => "O PESO HONESTO DA BIGORNA",
        TipoCubo.Mitral => "LEVE E PRATEADO: A LIGA DOS ELFOS",
        TipoCubo.Prata => "FIO FINO: AFIA A CHANCE, NAO O PESO",
        TipoCubo.Ouro => "MOLE, QUASE NAO BATE. ESTA AQUI PELA COR",
        TipoCubo.FerroFrio => "NUNCA AQUECIDO: MORDE O FEERICO",
        TipoCubo.Adamante => "O METAL QUE NAO CEDE",
        TipoCubo.Tabua => "MADEIRA APARADA, PRO QUE E DE MADEIRA",
        TipoCubo.Couro => "A TIRA QUE ENGROSSA O PUNHO",
        TipoCubo.Nucleo => "DEVOLVE O BRACO QUE O PESO TIROU",
        TipoCubo.Gema => "O FIO PEGA FOGO",
        TipoCubo.GemaAbissal => "O FIO CONGELA A CARNE",
        TipoCubo.JoiaDaTerra => "O PESO VIRA FORCA",
        TipoCubo.JoiaDaMente => "O FIO CONDUZ FEITICO",
        _ => "",
    };
    /// <summary>Por que a forja NÃO bate</summary>
    public static string DizMotivo(MotivoForja m) => m switch
    {
        MotivoForja.SemArma => "MAO NUA NAO SE FORJA",
        MotivoForja.NaoCasa => "ESSE CUBO NAO PEGA NESSA ARMA",
        MotivoForja.Cheia => "A ARMA NAO SEGURA MAIS CUBO",
        MotivoForja.EspiritoDemais => $"NO MAXIMO {TetoEspirito} ESPIRITOS POR ARMA",
        MotivoForja.SemMaterial => "FALTA MATERIAL",
        MotivoForja.ForaDoAlcance => "LONGE DEMAIS DA LAMINA",
        MotivoForja.Ocupado => "JA TEM CUBO AI",
        _ => "",
    };

    /// <summary>
    /// Inclusive box around the blade: x and y within ±8, z from −8 behind to +26 in front. A cube
    /// at z = 26 fits and one at z = 27 does not.
    /// </summary>
    static bool DentroDoAlcance(int x, int y, int z)
        => Math.Abs(x) <= Forjas.LimiteLargura && Math.Abs(y) <= Forjas.LimiteLargura && z >= -Forjas.LimiteAtras && z <= Forjas.LimiteFrente;

    /// <summary>Aplica os cubos da arma forjada à ficha da espada.</summary>
    public static FichaEspada Aplica(in FichaEspada f, ArmaForjada forja)
    {
        // A null or empty forge returns the sheet unchanged, with no weight penalty on speed.
        if (forja is null || forja.Cubos.Count == 0) return f;
        // Bonuses are summed over all cubes and applied once. With two iron cubes dano is 0.144,
        // so damage is multiplied by 1.144.
        float dano = 0f, velMul = 0f, crit = 0f, queima = 0f, gela = 0f, eF = 0f, eI = 0f;
        foreach (var cb in forja.Cubos)
            switch (cb.Cubo)
            {
                case TipoCubo.Cobre: dano += Forjas.DanoCobre; break;
                case TipoCubo.Ferro: dano += Forjas.DanoFerro; break;
                case TipoCubo.Mitral: dano += Forjas.DanoMitral; break;
                case TipoCubo.Tabua: dano += Forjas.DanoTabua; break;
                // O couro rende conforme o grau.
                case TipoCubo.Couro: dano += Forjas.DanoCouro * GrausDeMaterial.Mult(cb.Grau); break;
                case TipoCubo.FerroFrio: dano += Forjas.DanoFerroFrio; break;
                case TipoCubo.Adamante: dano += Forjas.DanoAdamante; break;
                case TipoCubo.Ouro: dano += Forjas.DanoOuro; break;
                case TipoCubo.Prata: crit += Forjas.CritPrata; break;
                case TipoCubo.Nucleo: velMul += Forjas.VelNucleo; break;
                case TipoCubo.Gema: queima += Forjas.QueimaGema; break;
                case TipoCubo.GemaAbissal: gela += Forjas.GelaAbissal; break;
                case TipoCubo.JoiaDaTerra: eF += Forjas.EscalaJoia; break;
                case TipoCubo.JoiaDaMente: eI += Forjas.EscalaJoia; break;
            }
        velMul -= forja.Cubos.Count * Forjas.PesoPorCubo; // cada cubo pesa na velocidade
        // Speed never drops below half. With 32 plain cubes velMul is −0.08 and vel is 0.92. Four
        // cores add 0.14, so vel becomes 1.06, above the base.
        float vel = MathF.Max(0.5f, 1f + velMul);
        // Alcance and EscalaDes pass through untouched; crit, scaling, burn and freeze are added
        // as flat amounts.
        return new FichaEspada(f.Dano * (1f + dano), f.Velocidade * vel, f.Alcance, f.Critico + crit,
            f.EscalaFor + eF, f.EscalaDes, f.EscalaInt + eI, f.Queima + queima, f.Gela + gela);
    }

    /// <summary>O grau da batida: o pedido, se houver material dele; senão o melhor disponível.</summary>
    public static int GrauDaBatida(PlayerState p, TipoCubo cubo, int grauPedido)
    {
        // A negative grade means no preference, and kinds without grades ignore the request; both
        // take the best stocked grade.
        if (grauPedido < 0 || !TemGrau(cubo)) return MelhorGrau(p, cubo);
        var (item, bitola) = Custa(cubo);
        // If a specific grade is asked for and none is stocked, this returns −1. There is no
        // fallback to another grade here.
        return p.Mochila.Conta(item, GrausDeMaterial.Sub((TipoRecurso)bitola, grauPedido)) > 0 ? grauPedido : -1;
    }

    /// <summary>O cubo cabe aqui, com essa arma e com o material?</summary>
    public static MotivoForja Pode(PlayerState p, TipoEspada arma, ArmaForjada forja,
                                   TipoCubo cubo, int x, int y, int z, int grauPedido = -1)
    {
        // The order of the checks decides which reason is reported. Material comes last, so a
        // player with no stock still hears about range, cap or occupancy first.
        if (arma == TipoEspada.MaosNuas) return MotivoForja.SemArma;
        if (!Aceita(arma, cubo)) return MotivoForja.NaoCasa;
        if (!DentroDoAlcance(x, y, z)) return MotivoForja.ForaDoAlcance;
        // A null forge counts as zero cubes, zero spirits and no occupied cells. The cap follows
        // the level: level 5 allows 5 cubes, and level 0 or below still allows 1.
        if ((forja?.Quantos ?? 0) >= TetoNoNivel(p.Nivel)) return MotivoForja.Cheia;
        if (EhEspirito(cubo) && (forja?.Espiritos ?? 0) >= TetoEspirito) return MotivoForja.EspiritoDemais;
        if (forja is not null && forja.Ocupada(x, y, z)) return MotivoForja.Ocupado;
        return GrauDaBatida(p, cubo, grauPedido) < 0 ? MotivoForja.SemMaterial : MotivoForja.Ok;
    }

    /// <summary>Bate: tira o material da mochila e forja o cubo, no grau pedido ou no melhor
    /// disponível.</summary>
    public static MotivoForja Bate(PlayerState p, TipoEspada arma, ref ArmaForjada forja,
                                   TipoCubo cubo, int x, int y, int z, int grauPedido = -1)
    {
        // Pode already checked the grade, but Bate recomputes it so the same grade is charged and
        // stored.
        var m = Pode(p, arma, forja, cubo, x, y, z, grauPedido);
        if (m != MotivoForja.Ok) return m;
        var (item, bitola) = Custa(cubo);
        int g = GrauDaBatida(p, cubo, grauPedido);
        if (g < 0) return MotivoForja.SemMaterial;
        // Graded kinds pay with the sub-resource of grade g. Other kinds pay with the bitola
        // itself.
        int custo = TemGrau(cubo) ? GrausDeMaterial.Sub((TipoRecurso)bitola, g) : bitola;
        // A failed withdrawal returns before the forge is created or touched, so nothing is added
        // unpaid.
        if (!p.Mochila.Tira(item, custo, 1)) return MotivoForja.SemMaterial;
        // The forge is created lazily, only after payment, and the ref hands it back to the
        // caller.
        forja ??= new ArmaForjada(arma);
        // The grade is stored so Aplica can scale leather by it; for kinds without grades it is 0.
        forja.Cubos.Add(new CuboForjado(x, y, z, cubo, g));
        return MotivoForja.Ok;
    }

    /// <summary>Arranca o cubo do índice; sem cubo nenhum, a arma forjada deixa de existir.</summary>
    public static bool Arranca(ref ArmaForjada forja, int indice)
    {
        if (forja is null || indice < 0 || indice >= forja.Cubos.Count) return false;
        forja.Cubos.RemoveAt(indice);
        // No cubes means no forge. This matches the lazy creation in Bate, and Aplica and Pode
        // both treat null as empty.
        if (forja.Cubos.Count == 0) forja = null;
        return true;
    }

    /// <summary>Índice do cubo que cobre esta célula, ou −1.</summary>
    public static int Acha(ArmaForjada forja, int x, int y, int z)
    {
        if (forja is null) return -1;
        // The first cube in list order that answers Aqui wins.
        for (int i = 0; i < forja.Cubos.Count; i++) if (forja.Cubos[i].Aqui(x, y, z)) return i;
        return -1;
    }
}
