namespace GameSim;

/// <summary>O TREINADOR do posto: redistribui os atributos e faz esquecer as habilidades, pago em
/// MOEDAS. Atributos e habilidades têm preços separados.</summary>
public static class Treinador
{
    /// <summary>O preço de redistribuir os atributos: cresce com o nível.</summary>
    public static int PrecoAtributos(PlayerState p) => 20 + p.Nivel * 12;

    /// <summary>O preço de esquecer as habilidades: cresce com o nível.</summary>
    public static int PrecoHabilidades(PlayerState p) => 30 + p.Nivel * 18;

    /// <summary>Os pontos gastos em atributos: o que subiu acima de 5 em cada um dos quatro.</summary>
    public static int GastosEmAtributos(PlayerState p)
    {
        int v = 0;
        // Each attribute is taken to start at 5. For example, 8, 5, 6, 5 gives 4 points.
        for (int i = 0; i < 4; i++) v += p.Atrib[i] - 5;  // só o que SUBIU
        return v;
    }

    /// <summary>Os pontos gastos em habilidades, mais o custo das ativas que o jogador sabe.</summary>
    public static int GastosEmHabilidades(PlayerState p)
    {
        int v = Habilidades.PontosGastos(p);
        // Active 0 is not counted.
        for (int k = 1; k <= 12; k++)   // as ativas, da 1ª à 12ª
            if (Ativas.Sabe(p, (Ativa)k)) v += Ativas.Ficha((Ativa)k).PontosPra;
        return v;
    }

    /// <summary>Se pode redistribuir os atributos; se não, o porquê.</summary>
    public static bool PodeAtributos(PlayerState p, out string porque)
    {
        porque = "";
        if (GastosEmAtributos(p) <= 0) { porque = "NADA A REDISTRIBUIR"; return false; }
        if (p.Moedas < PrecoAtributos(p)) { porque = "MOEDA INSUFICIENTE"; return false; }
        return true;
    }

    /// <summary>Se pode esquecer as habilidades; se não, o porquê.</summary>
    public static bool PodeHabilidades(PlayerState p, out string porque)
    {
        porque = "";
        if (GastosEmHabilidades(p) <= 0) { porque = "NADA A ESQUECER"; return false; }
        if (p.Moedas < PrecoHabilidades(p)) { porque = "MOEDA INSUFICIENTE"; return false; }
        return true;
    }

    /// <summary>Redistribui os atributos. Falha = nada muda.</summary>
    public static bool RedistribuiAtributos(PlayerState p)
    {
        if (!PodeAtributos(p, out _)) return false;
        p.Moedas -= PrecoAtributos(p);
        // Must be read before Atrib is reset below, or the refund would be 0.
        p.PontosLivres += GastosEmAtributos(p);
        p.Atrib = Atributos.Inicial();
        // Sem curar de graça: a vida que passa da nova vitalidade desce ao máximo, a MANA idem.
        p.Vida = MathF.Min(p.Vida, Ficha.VidaMax(in p.Atrib));
        p.Mana = MathF.Min(p.Mana, Habilidades.ManaMax(p));
        return true;
    }

    /// <summary>Esquece as habilidades. Falha = nada muda.</summary>
    public static bool EsqueceHabilidades(PlayerState p)
    {
        if (!PodeHabilidades(p, out _)) return false;
        p.Moedas -= PrecoHabilidades(p);
        // Read before Esquece and AtivasSabe = 0, or the refund would be 0.
        p.PontosHab += GastosEmHabilidades(p);   // devolve os pontos, as ativas entram no bolo
        Habilidades.Esquece(p);
        p.AtivasSabe = 0;
        for (int i = 0; i < p.Atalho.Length; i++) p.Atalho[i] = 0;   // as magias não existem mais
        p.Mana = MathF.Min(p.Mana, Habilidades.ManaMax(p));
        return true;
    }
}
