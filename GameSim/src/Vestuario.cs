/*
 * Holds the price, name, colour and stat tables for hats, vests, outfits and weapons, plus starter
 * kits and shop purchases. Worn pieces are encoded as a sub value: sub % 100 gives the piece type,
 * and GrausDeMaterial.Grau gives the grade. Base sheets from FichaDoChapeu and FichaDaVeste go
 * through Armaduras.FichaVestida with the piece's class and grade before armour or weight is
 * summed. Purchases all follow one pattern: reject on a zero price, an item already owned or too
 * few coins; for items that take a backpack slot, also reject when the backpack is full; then
 * deduct coins and store the item. FichaEspada turns a weapon's base numbers into damage, cadence
 * and critical chance from the player's attributes.
 */
using System;
using System.Numerics;


namespace GameSim;

public static class Vestuario
{
    public const int RoupasLivres = 7;
    public const int FlechasPorMaco = 40;
    public const int PrecoMaco = 8;

    /// <summary>
    /// Pairs armour and weight for one piece; the values in the tables are base values before grade
    /// is applied.
    /// </summary>
    public readonly struct FichaPeca
    {
        public readonly float Armadura;
        public readonly float Peso;
        public FichaPeca(float armadura, float peso) { Armadura = armadura; Peso = peso; }
    }

    public static void KitDePartida(PlayerState p)
    {

        p.Mochila.Guarda(TipoItem.Espada, (int)TipoEspada.Sabre, 1);
        Equipamento.EquipaTipo(p, TipoItem.Espada, (int)TipoEspada.Sabre);
    }

    /// <summary>
    /// Uses the non-short-circuit &amp; so that the vest is equipped even when equipping the hat
    /// fails; the result is true only if both equips succeed.
    /// </summary>
    public static bool PackDeEscola(PlayerState p, TipoChapeu chapeu, TipoVeste veste, int grau = 0)
    {
        int a = GrausDeMaterial.Sub2(chapeu, grau);
        int b = GrausDeMaterial.Sub2(veste, grau);
        p.Mochila.Guarda(TipoItem.Chapeu, a, 1);
        p.Mochila.Guarda(TipoItem.Veste, b, 1);
        return Equipamento.EquipaTipo(p, TipoItem.Chapeu, a) &
               Equipamento.EquipaTipo(p, TipoItem.Veste, b);
    }

    /// <summary>
    /// For each row (or only the row whose class matches so), tries to store one hat and one vest
    /// at grades 0 to 4. That is 10 attempts per row and 30 in total when so is null. The return
    /// value counts the attempts where Guarda returned 0.
    /// </summary>
    public static int KitDeTeste(PlayerState p, ClasseArmadura? so = null)
    {
        var linhas = new (ClasseArmadura c, TipoChapeu h, TipoVeste v)[]
        {
            (ClasseArmadura.Leve,  TipoChapeu.Coifa, TipoVeste.Gibao),
            (ClasseArmadura.Media, TipoChapeu.AbaLarga, TipoVeste.Colete),
            (ClasseArmadura.Pesada,TipoChapeu.Elmo, TipoVeste.Cota),
        };
        int n = 0;
        foreach (var (classe, h, v) in linhas)
        {
            if (so.HasValue && classe != so.Value) continue;
            for (int grau = 0; grau <= 4; grau++)
            {
                if (p.Mochila.Guarda(TipoItem.Chapeu,
                        GrausDeMaterial.Sub2(h, grau), 1) == 0) n++;
                if (p.Mochila.Guarda(TipoItem.Veste,
                        GrausDeMaterial.Sub2(v, grau), 1) == 0) n++;
            }
        }
        return n;
    }


    /// <summary>
    /// Stores a plain bow, then one bow per material from Materias.Todas. Next come 40 arrows for
    /// each quiver material plus 40 of material 0. The plain bow is equipped before
    /// Aljava.EquipaPrimeira, so the arrows are chosen with the bow already in hand.
    /// </summary>
    public static void KitDeArco(PlayerState p)
    {
        p.Mochila.Guarda(TipoItem.Espada, (int)TipoEspada.Arco, 1);

        foreach (var m in Materias.Todas)
            p.Mochila.Guarda(TipoItem.Espada, Materias.Compoe(
                (int)TipoEspada.Arco, m), 1);

        foreach (var m in Aljava.Materiais)
            p.Mochila.Guarda(TipoItem.Flecha, (byte)m, FlechasPorMaco);
        p.Mochila.Guarda(TipoItem.Flecha, 0, FlechasPorMaco);
        Equipamento.EquipaTipo(p, TipoItem.Espada, (int)TipoEspada.Arco);
        Aljava.EquipaPrimeira(p);
    }

    /// <summary>
    /// Unlisted hats price at 0, and ComprarChapeu rejects any price of 0 or less. Elmo and Coifa
    /// therefore cannot be bought.
    /// </summary>
    public static int PrecoChapeu(TipoChapeu c) => c switch
    {
        TipoChapeu.Bandana => 5,
        TipoChapeu.Gorro => 8,
        TipoChapeu.Palha => 10,
        TipoChapeu.AbaLarga => 15,
        TipoChapeu.Tricornio => 25,
        TipoChapeu.Vaqueiro => 30,
        TipoChapeu.Cartola => 35,
        TipoChapeu.Capitao => 50,
        TipoChapeu.PalhaLenda => 80,
        _ => 0,
    };

    public static string NomeChapeu(TipoChapeu c) => c switch
    {
        TipoChapeu.Tricornio => "TRICORNIO",
        TipoChapeu.Bandana => "BANDANA",
        TipoChapeu.Palha => "CHAPEU DE PALHA",
        TipoChapeu.Gorro => "GORRO",
        TipoChapeu.AbaLarga => "ABA LARGA",
        TipoChapeu.PalhaLenda => "PALHA DA LENDA",
        TipoChapeu.Vaqueiro => "VAQUEIRO",
        TipoChapeu.Capitao => "CAPITAO",
        TipoChapeu.Cartola => "CARTOLA",
        TipoChapeu.Elmo => "ELMO",
        TipoChapeu.Coifa => "COIFA",
        _ => "SEM CHAPEU",
    };

    public static int PrecoRoupa(TipoRoupa r) => r switch
    {
        TipoRoupa.Linho => 12,
        TipoRoupa.Couro => 20,
        TipoRoupa.Rubra => 30,
        TipoRoupa.Marinho => 30,
        TipoRoupa.Negra => 45,
        _ => 0,
    };

    public static string NomeRoupa(TipoRoupa r) => r switch
    {
        TipoRoupa.Linho => "CAMISA DE LINHO",
        TipoRoupa.Couro => "COLETE DE COURO",
        TipoRoupa.Rubra => "CASACA RUBRA",
        TipoRoupa.Marinho => "JAQUETA MARINHO",
        TipoRoupa.Negra => "SOBRETUDO NEGRO",
        _ => "TRAJE DE MARUJO",
    };

    /// <summary>
    /// The base name comes from the index; the material name is appended only when Armaduras
    /// reports a grade ladder for that piece. For example, an Elmo sub yields "ELMO DE " followed
    /// by the material name for its class and grade, while a Bandana without a ladder yields just
    /// "BANDANA".
    /// </summary>
    public static string NomeDaPeca(TipoItem tipo, int sub)
    {
        int idx = sub % 100, g = GrausDeMaterial.Grau(sub);
        string b = tipo == TipoItem.Chapeu ? NomeChapeu((TipoChapeu)idx)
                                           : NomeVeste((TipoVeste)idx);
        bool temEscada = tipo == TipoItem.Chapeu
            ? Armaduras.TemEscada((TipoChapeu)idx)
            : Armaduras.TemEscada((TipoVeste)idx);
        if (!temEscada) return b;
        var classe = tipo == TipoItem.Chapeu
            ? Armaduras.ClasseDoChapeu((TipoChapeu)idx)
            : Armaduras.ClasseDaVeste((TipoVeste)idx);
        return $"{b} DE {Armaduras.NomeDoMaterial(classe, g)}";
    }

    /// <summary>
    /// Colours are RGB byte triples; any unlisted outfit falls back to grey (150, 150, 150).
    /// </summary>
    public static (byte R, byte G, byte B) CorRoupa(TipoRoupa r) => r switch
    {
        TipoRoupa.Linho => (218, 208, 186),
        TipoRoupa.Couro => (140, 100, 60),
        TipoRoupa.Rubra => (172, 56, 50),
        TipoRoupa.Marinho => (52, 84, 126),
        TipoRoupa.Negra => (52, 50, 58),
        _ => (150, 150, 150),
    };

    public static int PrecoVeste(TipoVeste v) => v switch
    {
        TipoVeste.Faixa => 10,
        TipoVeste.Listrada => 12,
        TipoVeste.Bandoleira => 15,
        TipoVeste.Colete => 18,
        TipoVeste.Capa => 35,
        TipoVeste.Capuz => 40,
        TipoVeste.Casaca => 55,
        TipoVeste.Almirante => 70,
        _ => 0,
    };

    public static string NomeVeste(TipoVeste v) => v switch
    {
        TipoVeste.Colete => "COLETE",
        TipoVeste.Casaca => "CASACA DE CAPITAO",
        TipoVeste.Capa => "CAPA DO MAR",
        TipoVeste.Faixa => "FAIXA DE BUCANEIRO",
        TipoVeste.Bandoleira => "BANDOLEIRA",
        TipoVeste.Listrada => "CAMISA LISTRADA",
        TipoVeste.Almirante => "SOBRETUDO ALMIRANTE",
        TipoVeste.Capuz => "CAPA COM CAPUZ",
        TipoVeste.Cota => "COTA",
        TipoVeste.Gibao => "GIBAO",
        _ => "SEM VESTE",
    };

    /// <summary>
    /// Base values before grade scaling; any hat not listed here, Coifa included, gets a zero
    /// sheet.
    /// </summary>
    public static FichaPeca FichaDoChapeu(TipoChapeu c) => c switch
    {
        TipoChapeu.Bandana => new FichaPeca(0.3f, 0.2f),
        TipoChapeu.Gorro => new FichaPeca(0.5f, 0.3f),
        TipoChapeu.Palha => new FichaPeca(0.6f, 0.4f),
        TipoChapeu.Cartola => new FichaPeca(1.0f, 0.7f),
        TipoChapeu.AbaLarga => new FichaPeca(1.2f, 0.9f),
        TipoChapeu.Vaqueiro => new FichaPeca(1.4f, 1.0f),
        TipoChapeu.Tricornio => new FichaPeca(1.6f, 1.1f),
        TipoChapeu.Capitao => new FichaPeca(2.2f, 1.5f),
        TipoChapeu.PalhaLenda => new FichaPeca(2.4f, 0.5f),
        TipoChapeu.Elmo => new FichaPeca(1.8f, 1.3f),
        _ => new FichaPeca(0f, 0f),
    };
    public static FichaPeca FichaDaVeste(TipoVeste v) => v switch
    {
        TipoVeste.Faixa => new FichaPeca(0.4f, 0.3f),
        TipoVeste.Listrada => new FichaPeca(0.5f, 0.3f),
        TipoVeste.Bandoleira => new FichaPeca(1.0f, 0.8f),
        TipoVeste.Capa => new FichaPeca(1.4f, 1.1f),
        TipoVeste.Capuz => new FichaPeca(1.6f, 1.2f),
        TipoVeste.Colete => new FichaPeca(2.0f, 1.7f),
        TipoVeste.Casaca => new FichaPeca(2.6f, 1.9f),
        TipoVeste.Almirante => new FichaPeca(3.2f, 2.4f),
        TipoVeste.Gibao => new FichaPeca(1.8f, 1.3f),
        TipoVeste.Cota => new FichaPeca(2.4f, 1.8f),
        _ => new FichaPeca(0f, 0f),
    };
    /// <summary>
    /// Only the mold decides the weight; the material part of the code is ignored, and unknown
    /// molds weigh 1.0.
    /// </summary>
    public static float PesoDaArma(int sub) => Materias.Molde(sub) switch
    {
        (int)TipoEspada.MaosNuas => 0.0f,
        (int)TipoEspada.AnelCobre or (int)TipoEspada.AnelAbissal => 0.3f,
        (int)TipoEspada.Luva => 0.5f,
        (int)TipoEspada.Garra => 0.7f,
        (int)TipoEspada.Arco => 1.0f,
        (int)TipoEspada.ArcoLongo => 1.0f,
        (int)TipoEspada.Marlim => 1.1f,
        (int)TipoEspada.Sabre => 1.3f,
        (int)TipoEspada.Abissal => 2.0f,
        (int)TipoEspada.FerroFrio => 2.6f,
        _ => 1.0f,
    };

    /// <summary>
    /// Sums the graded armour of the worn hat and vest; the weapon adds no armour.
    /// </summary>
    public static float ArmaduraVestida(PlayerState p)
    {
        FichaPeca f = PecaVestidaChapeu(p.ChapeuAtual);
        FichaPeca g = PecaVestidaVeste(p.VesteAtual);
        return f.Armadura + g.Armadura;
    }

    /// <summary>
    /// The piece type comes from sub % 100, and the grade from the full sub value, before
    /// FichaVestida scales the base sheet.
    /// </summary>
    public static FichaPeca PecaVestidaChapeu(int sub)
    {
        var c = (TipoChapeu)(sub % 100);
        return Armaduras.FichaVestida(Armaduras.ClasseDoChapeu(c), FichaDoChapeu(c),
                                      GrausDeMaterial.Grau(sub));
    }
    public static FichaPeca PecaVestidaVeste(int sub)
    {
        var v = (TipoVeste)(sub % 100);
        return Armaduras.FichaVestida(Armaduras.ClasseDaVeste(v), FichaDaVeste(v),
                                      GrausDeMaterial.Grau(sub));
    }
    /// <summary>
    /// Gets a (strength, dexterity, intellect) bonus for each worn piece from its class and grade,
    /// then adds the two tuples component by component.
    /// </summary>
    public static (float forca, float destreza, float intelecto) BonusDeEscala(PlayerState p)
    {
        var a = Armaduras.BonusDeEscala(Armaduras.ClasseDoChapeu((TipoChapeu)(p.ChapeuAtual % 100)),
                                        GrausDeMaterial.Grau(p.ChapeuAtual));
        var b = Armaduras.BonusDeEscala(Armaduras.ClasseDaVeste((TipoVeste)(p.VesteAtual % 100)),
                                        GrausDeMaterial.Grau(p.VesteAtual));
        return (a.Item1 + b.Item1, a.Item2 + b.Item2, a.Item3 + b.Item3);
    }

    /// <summary>
    /// The hat and vest multipliers combine by product, not sum: for example, 1.1 and 1.2 give
    /// 1.32.
    /// </summary>
    public static float MultVitalidade(PlayerState p)
        => Armaduras.MultVitalidade(Armaduras.ClasseDoChapeu((TipoChapeu)(p.ChapeuAtual % 100)),
                                    GrausDeMaterial.Grau(p.ChapeuAtual))
         * Armaduras.MultVitalidade(Armaduras.ClasseDaVeste((TipoVeste)(p.VesteAtual % 100)),
                                    GrausDeMaterial.Grau(p.VesteAtual));



    /// <summary>
    /// Unlike ArmaduraVestida, this total also includes the weight of the weapon in hand, looked up
    /// by its mold.
    /// </summary>
    public static float PesoVestido(PlayerState p)
    {
        FichaPeca f = PecaVestidaChapeu(p.ChapeuAtual);
        FichaPeca g = PecaVestidaVeste(p.VesteAtual);
        return f.Peso + g.Peso + PesoDaArma(p.EspadaAtual);
    }

    /// <summary>
    /// Sabre, MaosNuas, ArcoLongo and any other unlisted type price at 0, so ComprarEspada refuses
    /// them.
    /// </summary>
    public static int PrecoEspada(TipoEspada e) => e switch
    {
        TipoEspada.Luva => 25,
        TipoEspada.Garra => 65,
        TipoEspada.Arco => 40,
        TipoEspada.AnelCobre => 50,
        TipoEspada.AnelAbissal => 140,
        TipoEspada.Marlim => 45,
        TipoEspada.Abissal => 90,
        TipoEspada.FerroFrio => 130,
        _ => 0,
    };


    /// <summary>
    /// Lists exactly the eight types that PrecoEspada gives a nonzero price.
    /// </summary>
    public static readonly TipoEspada[] NoArmeiro =
    {
        TipoEspada.Luva, TipoEspada.Marlim, TipoEspada.Garra,
        TipoEspada.Arco, TipoEspada.AnelCobre, TipoEspada.Abissal,
        TipoEspada.FerroFrio, TipoEspada.AnelAbissal,
    };

    public static string NomeDoSub(int sub)
        => Materias.NomeCom(NomeEspada((TipoEspada)Materias.Molde(sub)), sub);

    public static string NomeEspada(TipoEspada e) => e switch
    {
        TipoEspada.Marlim => "MARLIM",
        TipoEspada.Abissal => "LAMINA ABISSAL",
        TipoEspada.FerroFrio => "FERRO FRIO",
        TipoEspada.Luva => "LUVA DE COURO",
        TipoEspada.Garra => "GARRAS DE ACO",
        TipoEspada.MaosNuas => "MAOS NUAS",
        TipoEspada.Arco => "ARCO DE CACA",
        TipoEspada.ArcoLongo => "ARCO DE CACA",
        TipoEspada.AnelCobre => "ANEL",
        TipoEspada.AnelAbissal => "ANEL DO ABISMO",
        _ => "SABRE DE MARUJO",
    };

    /// <summary>
    /// Bare hands always count as owned. Because only molds are compared, a weapon of any material
    /// counts as owning that type; the check covers the hand and backpack slots 0 to 23.
    /// </summary>
    public static bool TemEspada(PlayerState p, TipoEspada e)
    {
        if (e == TipoEspada.MaosNuas) return true;
        if (Materias.Molde(p.EspadaAtual) == (int)e) return true;
        for (int i = 0; i < 24; i++)
        {
            var x = p.Mochila[i];
            if (!x.Vazio && x.Tipo == TipoItem.Espada
                && Materias.Molde(x.Sub) == (int)e) return true;
        }
        return false;
    }

    /// <summary>
    /// The checks run before anything changes, so a refused purchase costs nothing; the stored sub
    /// is the bare enum value (int)e.
    /// </summary>
    public static bool ComprarEspada(PlayerState p, TipoEspada e)
    {
        int preco = PrecoEspada(e);
        if (preco <= 0 || TemEspada(p, e) || p.Moedas < preco) return false;
        if (p.Mochila.Cheia) return false;
        p.Moedas -= preco;
        p.Mochila.Guarda(TipoItem.Espada, (int)e, 1);
        return true;
    }

    /// <summary>
    /// Builds the base sheet from the hand's sub, then lets Forjas.Aplica adjust it with the forge
    /// held alongside.
    /// </summary>
    public static FichaEspada FichaDaMao(PlayerState p)
    {
        FichaEspada b = FichaDaMao(p.EspadaAtual);
        return Forjas.Aplica(b, p.ForjaNaMao);
    }

    public static FichaEspada FichaDaMao(int espadaAtual)
        => FichaDoSub(espadaAtual);

    /// <summary>
    /// The mold is clamped to 0..AnelAbissal, so any out-of-range mold reads as the nearest end of
    /// that range. The material multiplier scales only Dano; speed, reach, critical chance and
    /// scaling are copied. When the multiplier is exactly 1, the base sheet is returned as is. The
    /// rebuilt sheet passes 0 for Queima and Gela, as every FichaDaEspada entry does.
    /// </summary>
    public static FichaEspada FichaDoSub(int sub)
    {
        var m = (TipoEspada)System.Math.Clamp(Materias.Molde(sub),
                                              0, (int)TipoEspada.AnelAbissal);
        FichaEspada b = FichaDaEspada(m);
        float mat = Materias.Mult(Materias.Da(sub));
        return mat == 1f ? b
            : new FichaEspada(b.Dano * mat, b.Velocidade, b.Alcance, b.Critico,
                              b.EscalaFor, b.EscalaDes, b.EscalaInt, 0f, 0f);
    }


    /// <summary>
    /// Arguments are damage, speed, reach, critical chance and strength/dexterity/intellect
    /// scaling. Bows and rings reach 30 to 38 against under 2 for melee. ArcoLongo reuses the Arco
    /// sheet, and the default arm covers Sabre.
    /// </summary>
    public static FichaEspada FichaDaEspada(TipoEspada e) => e switch
    {
        TipoEspada.Marlim => new FichaEspada(21f, 1.28f, 1.95f, 0.06f, 0.45f, 0.8f, 0f),
        TipoEspada.Abissal => new FichaEspada(36f, 0.92f, 1.85f, 0.10f, 0.9f, 0f, 0.9f),
        TipoEspada.FerroFrio => new FichaEspada(41f, 0.76f, 1.75f, 0.02f, 1.5f, 0f, 0f),
        TipoEspada.Luva => new FichaEspada(56.3f, 0.62f, 1.05f, 0.02f, 1.85f, 0f, 0f),
        TipoEspada.Garra => new FichaEspada(19f, 1.55f, 1.4f, 0.14f, 0.4f, 0.9f, 0f),
        TipoEspada.AnelCobre => new FichaEspada(38f, 1.8f, 30f, 0.04f, 0f, 0f, 1.2f),
        TipoEspada.AnelAbissal => new FichaEspada(55f, 1.35f, 36f, 0.08f, 0f, 0f, 1.4f),
        TipoEspada.Arco => new FichaEspada(50f, 1.75f, 38f, 0.06f, 0.55f, 0.62f, 0f),
        TipoEspada.ArcoLongo => FichaDaEspada(TipoEspada.Arco),
        TipoEspada.MaosNuas => new FichaEspada(6f, 1.2f, 1.15f, 0.02f, 0.35f, 0.55f, 0f),
        _ => new FichaEspada(31.4f, 1.0f, 1.8f, 0.03f, 1.1f, 0.35f, 0f),
    };

    /// <summary>
    /// Requires room for the full bundle of 40 material-0 arrows before storing, and coins are
    /// taken only after storing.
    /// </summary>
    public static bool ComprarFlechas(PlayerState p)
    {
        if (p.Moedas < PrecoMaco) return false;
        if (p.Mochila.Cabem(TipoItem.Flecha, 0, FlechasPorMaco) < FlechasPorMaco) return false;
        p.Mochila.Guarda(TipoItem.Flecha, 0, FlechasPorMaco);
        p.Moedas -= PrecoMaco;
        return true;
    }

    /// <summary>
    /// Matches the exact sub value (int)v in hand or in the backpack.
    /// </summary>
    public static bool TemVeste(PlayerState p, TipoVeste v)
        => p.VesteAtual == (int)v || p.Mochila.Conta(TipoItem.Veste, (int)v) > 0;

    public static bool ComprarVeste(PlayerState p, TipoVeste v)
    {
        int preco = PrecoVeste(v);
        if (preco <= 0 || TemVeste(p, v) || p.Moedas < preco) return false;
        if (p.Mochila.Cheia) return false;
        p.Moedas -= preco;
        p.Mochila.Guarda(TipoItem.Veste, (int)v, 1);
        return true;
    }

    public static bool TemChapeu(PlayerState p, TipoChapeu c)
        => p.ChapeuAtual == (int)c || p.Mochila.Conta(TipoItem.Chapeu, (int)c) > 0;

    /// <summary>
    /// Outfits are owned through a bit mask; for example, r = 3 tests bit value 8 in RoupasTem.
    /// </summary>
    public static bool TemRoupa(PlayerState p, TipoRoupa r)
        => (p.RoupasTem & (1 << (int)r)) != 0;

    public static bool ComprarChapeu(PlayerState p, TipoChapeu c)
    {
        int preco = PrecoChapeu(c);
        if (preco <= 0 || TemChapeu(p, c) || p.Moedas < preco) return false;
        if (p.Mochila.Cheia) return false;
        p.Moedas -= preco;
        p.Mochila.Guarda(TipoItem.Chapeu, (int)c, 1);
        return true;
    }

    /// <summary>
    /// Outfits use no backpack slot: buying sets the ownership bit and wears the outfit at once.
    /// </summary>
    public static bool ComprarRoupa(PlayerState p, TipoRoupa r)
    {
        int preco = PrecoRoupa(r);
        if (preco <= 0 || TemRoupa(p, r) || p.Moedas < preco) return false;
        p.Moedas -= preco;
        p.RoupasTem |= (1 << (int)r);
        p.RoupaAtual = (int)r;
        return true;
    }
}


/// <summary>
/// Base numbers of one weapon. Dano is scaled by attributes in DanoCom; Queima and Gela carry extra
/// effect values that default to 0.
/// </summary>
public readonly struct FichaEspada
{
    public readonly float Dano;
    public readonly float Velocidade;
    public readonly float Alcance;
    public readonly float Critico;
    public readonly float EscalaFor, EscalaDes, EscalaInt;

    public readonly float Queima;

    public readonly float Gela;

    public FichaEspada(float dano, float vel, float alcance, float crit,
                       float eFor, float eDes, float eInt,
                       float queima = 0f, float gela = 0f)
    {
        Dano = dano; Velocidade = vel; Alcance = alcance; Critico = crit;
        EscalaFor = eFor; EscalaDes = eDes; EscalaInt = eInt;
        Queima = queima; Gela = gela;
    }

    /// <summary>
    /// Escalao uses KAtr and CAtr as a saturating curve: escala * 1.55 * atr / (atr + 220). At atr
    /// = 220 this gives 0.775 per unit of scaling, and it approaches 1.55 only as atr grows without
    /// bound.
    /// </summary>
    private const float KAtr = 1.55f;
    private const float CAtr = 220f;

    public float DanoCom(in Atributos a) => DanoCom(a, 0f, 0f, 0f);

    /// <summary>
    /// EscalaDes / 0.9, capped at 1. Garra (0.9) gets 1, Marlim (0.8) about 0.89, and rings (0) get
    /// 0, so dexterity-driven speed and critical bonuses do not reach ring attacks.
    /// </summary>
    public float PesoDaDestreza => System.MathF.Min(EscalaDes / 0.9f, 1f);

    /// <summary>
    /// Only the part of the attribute multiplier above 1 is weighted. For example, a multiplier of
    /// 1.2 with weight 0.5 gives 1.1 times Velocidade.
    /// </summary>
    public float CadenciaCom(in Atributos a)
        => Velocidade * (1f + (Ficha.MultVelAtaque(a) - 1f) * PesoDaDestreza);

    public float CriticoCom(in Atributos a)
        => Critico + Ficha.Critico(a) * PesoDaDestreza;

    private static float Escalao(float atr, float escala)
        => escala * KAtr * atr / (atr + CAtr);

    /// <summary>
    /// The extra b* scalings are added to the weapon's own before the curve. For example, the
    /// default sabre sheet (31.4 damage, strength scaling 1.1) with Forca 220 and the other
    /// attributes at 0 gives 31.4 * (1 + 0.8525), about 58.2.
    /// </summary>
    public float DanoCom(in Atributos a, float bFor, float bDes, float bInt)
        => Dano * (1f
            + Escalao(a.Forca, EscalaFor + bFor)
            + Escalao(a.Destreza, EscalaDes + bDes)
            + Escalao(a.Intelecto, EscalaInt + bInt));
}
