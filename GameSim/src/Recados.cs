using System.Runtime.CompilerServices;

namespace GameSim;

/// <summary>Uma encomenda do porto: o que pede, quanto pede e o que paga.</summary>
public readonly struct Recado
{
    /// <summary>
    /// What Sub means depends on Tipo: a resource id, a Minerio byte, a TipoFerramenta, or 0 for
    /// the kill orders.
    /// </summary>
    public readonly TipoRecado Tipo;
    public readonly int Sub;
    public readonly int Meta;
    public readonly int Paga;
    public readonly long Xp;

    public Recado(TipoRecado tipo, int sub, int meta, int paga, long xp)
    {
        Tipo = tipo;
        Sub = sub;
        Meta = meta;
        Paga = paga;
        Xp = xp;
    }

    /// <summary>Recado vazio (default) tem meta zero.</summary>
    public bool Existe => Meta > 0;

    /// <summary>O pedido, do jeito que o taberneiro fala.</summary>
    public string Diz => Tipo switch
    {
        TipoRecado.Colher  => $"TRAGA {Meta} DE " + GrausDeMaterial.Nome(GrausDeMaterial.Recurso(Sub), GrausDeMaterial.Grau(Sub)),
        TipoRecado.Minerar => $"TRAGA {Meta} DE {Minerios.Nome((Minerio)(byte)Sub)}",
        TipoRecado.Abater  => $"DERRUBE {Meta} ESQUELETOS",
        TipoRecado.Chefe   => "DERRUBE O DONO DESTA ILHA",
        TipoRecado.Forjar  => $"FORJE {Meta} " + Oficio.NomeFerramenta((TipoFerramenta)Sub) + (Meta > 1 ? "(S)" : ""),
        _                  => $"CACE {Meta} BICHOS",
    };

    /// <summary>O titulo da encomenda.</summary>
    public string Titulo => Tipo switch
    {
        TipoRecado.Colher  => "ENCOMENDA",
        TipoRecado.Minerar => "ENCOMENDA DO VEIO",
        TipoRecado.Abater  => "OSSOS AO MAR",
        TipoRecado.Chefe   => "A CABECA DO DONO",
        TipoRecado.Forjar  => "ENCOMENDA DA OFICINA",
        _                  => "CACADA MIUDA",
    };
}

/// <summary>
/// O recado do porto — as encomendas que o taberneiro de cada ilha oferece, e o jogador aceita (segurar na mao),
/// junta os itens/mata o que foi pedido e volta pra entregar. Funcao pura da SEMENTE DA ILHA —
/// igual em todo cliente e em todo hospedeiro.
/// </summary>
public static class Recados
{
    /// <summary>
    /// The most orders a player can hold at once.
    /// </summary>
    public const int Mao = 6;
    /// <summary>Quantas encomendas de um porto cabem na marca de entregues.</summary>
    public const int MaxPorPorto = 32;

    /// <summary>
    /// Guarda das encomendas ja montadas por porto, pra nao refazer a conta a cada pergunta.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<(int, int, int, int, int), System.Collections.Generic.List<Recado>> _cache = new();
    public static System.Collections.Generic.List<Recado> DoPorto(Island ilha)
    {
        // Every caller gets the same cached List instance, so a caller that changes it changes
        // that port's orders for everyone. Islands that match on this whole tuple share one list.
        var chave = (ilha.Seed, (int)ilha.Center.X, (int)ilha.Center.Z, ilha.R, (int)ilha.Papel);
        if (_cache.TryGetValue(chave, out var feito)) return feito;
        var lista = Monta(ilha);
        // sem teto, cada porto novo pelo qual o jogador passa ficava vivo pro resto da partida
        if (_cache.Count > 60) _cache.Clear();
        _cache[chave] = lista;
        return lista;
    }

    /// <summary>
    /// Os recados do porto, escolhidos pela SEMENTE da ilha — iguais em todo cliente e em todo hospedeiro,
    /// que precisam concordar no que cada um paga. Atras do <see cref="DoPorto"/>, que guarda a conta.
    /// A paga e o xp andam com o nivel da ilha.
    /// </summary>
    static System.Collections.Generic.List<Recado> Monta(Island ilha)
    {
        var lista = new System.Collections.Generic.List<Recado>();
        // The level is held between 1 and 100, so the payment and experience formulas never see
        // zero or a negative level.
        int nivel = System.Math.Clamp(Mundo.NivelEm(ilha.Center.X, ilha.Center.Z), 1, 100);
        // The order of r.Next() draws fixes every meta and payment below, and a vaga is just a
        // position in this list. Adding, removing or reordering a step shifts which order each
        // saved RecadosProntos bit refers to.
        var r = new Rng(ilha.Seed * 31 + 4242);

        // 1) os recursos que a ilha e capaz de dar — so os que tao plantados aqui
        foreach (var rc in RecursosDa(ilha))
        {
            int qt = System.Math.Max(1, Oficio.ValorRecurso(rc));
            // quanto mais vale o recurso, menos pede
            int meta = System.Math.Clamp(24 / qt, 2, 12) + (int)(r.Next() % 4);
            lista.Add(new Recado(TipoRecado.Colher, (int)rc, meta, Paga(14, nivel, ref r), Xp(18, nivel)));
        }
        // 2) cada mineral que a ilha tem
        foreach (var m in MineriosDa(ilha))
        {
            int meta = 2 + (int)(r.Next() % 3);
            lista.Add(new Recado(TipoRecado.Minerar, (byte)m, meta, Paga(22, nivel, ref r), Xp(26, nivel)));
        }
        // 3) a mao de pobre — caca, que em qualquer ilha acha
        lista.Add(new Recado(TipoRecado.Cacar, 0, 3 + (int)(r.Next() % 4), Paga(26, nivel, ref r), Xp(34, nivel)));
        // 4) a faxina — abate, que pede mais conforme o nivel da ilha
        lista.Add(new Recado(TipoRecado.Abater, 0, 3 + (int)(r.Next() % 4) + nivel / 25, Paga(26, nivel, ref r), Xp(34, nivel)));
        // 5) uma barata de pedra
        var forja1 = (r.Next() % 3) switch { 0 => TipoFerramenta.PicaretaPedra, 1 => TipoFerramenta.MachadoPedra, _ => TipoFerramenta.FoicePedra };
        lista.Add(new Recado(TipoRecado.Forjar, (int)forja1, 2 + (int)(r.Next() % 2), Paga(30, nivel, ref r), Xp(40, nivel)));
        // 6) a cara: uma ferramenta de metal, cujo grau sobe com o nivel da ilha
        int grau = nivel < 20 ? 2 : nivel < 55 ? 3 : 4;
        var ferramenta = (r.Next() % 3) switch
        {
            0 => grau == 2 ? TipoFerramenta.PicaretaCobre : grau == 3 ? TipoFerramenta.PicaretaFerro : TipoFerramenta.PicaretaMitral,
            1 => grau == 2 ? TipoFerramenta.MachadoCobre  : grau == 3 ? TipoFerramenta.MachadoFerro  : TipoFerramenta.MachadoMitral,
            _ => grau == 2 ? TipoFerramenta.FoiceCobre    : grau == 3 ? TipoFerramenta.FoiceFerro    : TipoFerramenta.FoiceMitral,
        };
        // Base pay is 92 coins at tier 2 and 136 at tier 4.
        lista.Add(new Recado(TipoRecado.Forjar, (int)ferramenta, 1 + (int)(r.Next() % 2), Paga(48 + grau * 22, nivel, ref r), Xp(60 + grau * 20, nivel)));
        // 7) quando a ilha tem chefe, a encomenda e a cabeca dele
        if (TemChefe(ilha))
            lista.Add(new Recado(TipoRecado.Chefe, 0, 1, Paga(120, nivel, ref r), Xp(160, nivel)));
        return lista;
    }

    /// <summary>Paga de um recado, escalada pelo nivel da ilha — mesma formula em todo cliente e hospedeiro.</summary>
    static int Paga(int baseMoedas, int nivel, ref Rng r) => (int)(baseMoedas * (1f + nivel * 0.16f)) + (int)(r.Next() % 12);
    /// <summary>Xp de um recado, escalado pelo nivel da ilha.</summary>
    static long Xp(int baseXp, int nivel) => (long)(baseXp * (1f + nivel * 0.35f));

    /// <summary>Ilha que tem dono — so ela oferece a encomenda da cabeca dele.</summary>
    public static bool TemChefe(Island ilha) => ilha.Papel is PapelDaIlha.Covil or PapelDaIlha.Secreta;

    // === o que cada ponto da ilha pode dar ===

    /// <summary>Os recursos que os plantios DESTA ilha cultivam. So esses entram no recado.</summary>
    public static System.Collections.Generic.List<TipoRecurso> RecursosDa(Island ilha)
    {
        // A SortedSet makes the list come out in ascending enum order whatever order the plantings
        // are in, so the vaga positions stay the same on every machine.
        var set = new System.Collections.Generic.SortedSet<int>();
        foreach (var p in ilha.Plantios)
        {
            if (p.EhArvore) { set.Add((int)TipoRecurso.Tronco); continue; }
            switch (p.Planta)
            {
                case TipoPlanta.Arbusto:
                    set.Add((int)TipoRecurso.Erva);
                    // Only bushes whose Semente has its two low bits clear offer seeds.
                    if ((p.Semente & 3) == 0) set.Add((int)TipoRecurso.Semente);
                    break;
                case TipoPlanta.Cogumelo: set.Add((int)TipoRecurso.Seta); break;
                case TipoPlanta.Linhal:   set.Add((int)TipoRecurso.Linho); break;
                // a pedra que por acaso pinta um minerio e encomenda de mina, nao esta
                case TipoPlanta.Pedra:    if (p.Minerio == Minerio.Nenhum) set.Add((int)TipoRecurso.Pedra); break;
            }
        }
        var outra = new System.Collections.Generic.List<TipoRecurso>();
        foreach (int c in set) outra.Add((TipoRecurso)c);
        return outra;
    }

    /// <summary>Os minerios que esta ilha tem no veio.</summary>
    public static System.Collections.Generic.List<Minerio> MineriosDa(Island ilha)
    {
        var set = new System.Collections.Generic.SortedSet<int>();
        foreach (var p in ilha.Plantios)
            if (!p.EhArvore && p.Planta == TipoPlanta.Pedra && p.Minerio != Minerio.Nenhum) set.Add((byte)p.Minerio);
        var outra = new System.Collections.Generic.List<Minerio>();
        foreach (int c in set) outra.Add((Minerio)(byte)c);
        return outra;
    }

    public static bool TemRecado(PlayerState p) => p.RecadosNaMao.Count > 0;
    public static bool MaoCheia(PlayerState p) => p.RecadosNaMao.Count >= Mao;

    /// <summary>
    /// Returns -1 when the player isn't holding that order from that port.
    /// </summary>
    public static int IndiceDe(PlayerState p, int seedPorto, int vaga)
    {
        for (int i = 0; i < p.RecadosNaMao.Count; i++)
            if (p.RecadosNaMao[i].Porto == seedPorto && p.RecadosNaMao[i].Vaga == vaga) return i;
        return -1;
    }

    /// <summary>
    /// An index out of range returns default. Its Meta is 0, so Existe is false.
    /// </summary>
    public static Recado AceitoEm(PlayerState p, int i)
    {
        if (i < 0 || i >= p.RecadosNaMao.Count) return default;
        var a = p.RecadosNaMao[i];
        return new Recado(a.Tipo, a.Sub, a.Meta, a.Paga, a.Xp);
    }

    /// <summary>Essa encomenda desta ilha ja foi entregue por este jogador.</summary>
    public static bool JaFeito(PlayerState p, int seedPorto, int vaga)
        => vaga >= 0 && vaga < MaxPorPorto
           && p.RecadosProntos.TryGetValue(seedPorto, out int mask) && (mask & (1 << vaga)) != 0;

    /// <summary>Tem alguma encomenda aqui que o jogador ainda nao entregou?</summary>
    public static bool PortoTemRecado(PlayerState p, Island ilha)
    {
        // Only the first MaxPorPorto orders count, because each one needs a bit in the int mask.
        // Orders past 32 are never offered.
        int achadas = System.Math.Min(DoPorto(ilha).Count, MaxPorPorto);
        for (int vaga = 0; vaga < achadas; vaga++)
            if (!JaFeito(p, ilha.Seed, vaga)) return true;
        return false;
    }

    /// <summary>A vaga na posicao <paramref name="andarilho"/>, contando so as que o jogador ainda pode pegar; -1 se nao ha.</summary>
    public static int VagaOferecida(PlayerState p, Island ilha, int andarilho)
    {
        // andarilho counts only orders the player can still take. Example: vaga 0 delivered and
        // vaga 1 in hand means andarilho 0 gives vaga 2.
        int achadas = System.Math.Min(DoPorto(ilha).Count, MaxPorPorto);
        int j = 0;
        for (int vaga = 0; vaga < achadas; vaga++)
        {
            if (JaFeito(p, ilha.Seed, vaga) || IndiceDe(p, ilha.Seed, vaga) >= 0) continue;
            if (j == andarilho) return vaga;
            j++;
        }
        return -1;
    }

    /// <summary>Pode pegar essa encomenda agora: tem vaga na mao, nao a segura ainda e nao a entregou.</summary>
    public static bool PodeAceitar(PlayerState p, int seedPorto, int vaga)
        => seedPorto != 0 && vaga >= 0 && vaga < MaxPorPorto
           && !MaoCheia(p) && IndiceDe(p, seedPorto, vaga) < 0 && !JaFeito(p, seedPorto, vaga);

    /// <summary>Pega uma encomenda (fixa). False se ja a tem, se a mao esta cheia, ou se ela ja foi entregue.</summary>
    public static bool Aceita(PlayerState p, Island ilha, int vaga)
    {
        if (!PodeAceitar(p, ilha.Seed, vaga)) return false;
        var lista = DoPorto(ilha);
        // PodeAceitar doesn't know how long the list is, so the range is checked here.
        if (vaga >= lista.Count) return false;
        var r = lista[vaga];
        p.RecadosNaMao.Add(new RecadoAceito
        {
            Porto = ilha.Seed, Vaga = vaga, Tipo = r.Tipo, Sub = r.Sub, Meta = r.Meta, Paga = r.Paga, Xp = r.Xp,
            Base = Partida(p, in r),
        });
        return true;
    }

    /// <summary>O que o jogador ja tinha abatido/cacado no instante em que pegou — a conta do a mais comeca daqui.</summary>
    static int Partida(PlayerState p, in Recado r) => r.Tipo switch
    {
        TipoRecado.Abater => p.Abates,
        TipoRecado.Cacar  => p.BichosAbatidos,
        TipoRecado.Chefe  => p.ChefesAbatidos,
        _                 => 0,
    };

    /// <summary>Quanto desse recado esta feito (pode passar da meta).</summary>
    public static int Progresso(PlayerState p, int i)
    {
        var r = AceitoEm(p, i);
        if (!r.Existe) return 0;
        // Item orders count everything in the backpack, including items held before taking the
        // order. Two held orders for the same item read the same stock.
        int b = p.RecadosNaMao[i].Base;
        return r.Tipo switch
        {
            TipoRecado.Colher  => p.Mochila.Conta(TipoItem.Recurso, r.Sub),
            TipoRecado.Minerar => p.Mochila.Conta(TipoItem.Minerio, r.Sub),
            TipoRecado.Forjar  => p.Mochila.Conta(TipoItem.Ferramenta, r.Sub),
            TipoRecado.Abater  => p.Abates - b,
            TipoRecado.Chefe   => p.ChefesAbatidos - b,
            _                  => p.BichosAbatidos - b,
        };
    }

    /// <summary>O jogador juntou o que o recado pede (ainda nao entregou).</summary>
    public static bool Cumprido(PlayerState p, int i)
    {
        var r = AceitoEm(p, i);
        return r.Existe && Progresso(p, i) >= r.Meta;
    }

    /// <summary>Entrega: se o que pediu ta junto, tira o item (os contadores de caca nao se tiram, so se contam) e paga.</summary>
    public static bool Entrega(PlayerState p, int i)
    {
        if (i < 0 || i >= p.RecadosNaMao.Count) return false;
        var r = AceitoEm(p, i);
        // Tira takes exactly Meta items. Anything above that stays with the player, and kills
        // above the meta are simply not carried over.
        if (!Cumprido(p, i)) return false;
        if (r.Tipo == TipoRecado.Colher) p.Mochila.Tira(TipoItem.Recurso, r.Sub, r.Meta);
        else if (r.Tipo == TipoRecado.Minerar) p.Mochila.Tira(TipoItem.Minerio, r.Sub, r.Meta);
        else if (r.Tipo == TipoRecado.Forjar) p.Mochila.Tira(TipoItem.Ferramenta, r.Sub, r.Meta);
        p.Moedas += r.Paga;
        p.Xp += r.Xp;
        // o xp novo pode subir o nivel
        p.SubiuDeNivel += Ficha.Reavalia(p);
        p.RecadosFeitos++;
        // marca a feita pra nunca voltar la, e larga a mao na mesma entrega
        var feita = p.RecadosNaMao[i];
        // When the port has no entry yet, mask comes out as 0, so the OR starts from an empty
        // mask.
        p.RecadosProntos.TryGetValue(feita.Porto, out int mask);
        p.RecadosProntos[feita.Porto] = mask | (1 << feita.Vaga);
        // Removing shifts every later index down by one. Any index a caller kept for a later order
        // is stale after this.
        p.RecadosNaMao.RemoveAt(i);
        return true;
    }

    /// <summary>Deixa cair um recado da mao (fica pendurado la, pra voltar depois).</summary>
    public static void Desiste(PlayerState p, int i)
    {
        // Nothing is marked as delivered, so the order is offered again. Taking it again records a
        // fresh Base.
        if (i >= 0 && i < p.RecadosNaMao.Count) p.RecadosNaMao.RemoveAt(i);
    }
}
