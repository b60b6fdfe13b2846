/*
 * Copies a PlayerState into a record of plain numbers and arrays, and writes it back, so a
 * player's progress can be stored as JSON between sessions. De flattens the player, cloning arrays
 * and turning each occupied backpack slot into one int row with any forged cubes appended. Aplica
 * goes the other way. It floors counters at zero, drops values that Enums.Vale rejects, copies
 * arrays only over their shared length and rebuilds the lists. With corpoTambem it also restores
 * position and refills health, mana and stamina. ParaJson and DoJson wrap System.Text.Json, and
 * DoJson returns null on blank or malformed text.
 */
using System.Numerics;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GameSim;

/// <summary>
/// A ficha do marujo: o que fica salvo dele de uma sessão pra outra (nível, pontos, atributos,
/// mochila com as forjas, recados, viagens, carga e onde estava), de ida e de volta em JSON.
/// </summary>
public sealed class FichaDoMarujo
{
    public long Xp { get; set; }
    public int PontosLivres { get; set; }
    public int PontosHab { get; set; }
    public string Nome { get; set; } = "";
    public int Nivel { get; set; } = 1;
    public int HabsTem { get; set; }
    public int AtivasSabe { get; set; }
    /// <summary>
    /// Aplica copies only as many entries as both arrays hold, and turns any entry Enums.Vale
    /// rejects into Ativa.Nenhuma.
    /// </summary>
    public int[] Atalho { get; set; } = new int[3];
    public int Moedas { get; set; }
    public int Abates { get; set; }
    public int MissaoAtual { get; set; }
    public int AbatesNaMissao { get; set; }
    public int CacadasFeitas { get; set; }
    public int ChapeuAtual { get; set; }
    public int VesteAtual { get; set; }
    public int RoupaAtual { get; set; }
    public int RoupasTem { get; set; }
    public int EspadaAtual { get; set; }
    /// <summary>
    /// Aplica reads this only when it has exactly four values, and raises each one to at least 5.
    /// </summary>
    public int[] Atributos { get; set; } = Array.Empty<int>();
    public long[] PericiaXp { get; set; } = Array.Empty<long>();
    public int[] Reputacao { get; set; } = Array.Empty<int>();
    public byte[] PostoPago { get; set; } = Array.Empty<byte>();
    /// <summary>Cada linha é (canto, tipo, sub, quantidade), seguida, nas espadas forjadas, de quatro ints por cubo (x, y, z, código).</summary>
    public int[][] Mochila { get; set; } = Array.Empty<int[]>();
    /// <summary>Os cubos da espada na mão, no mesmo traçado da mochila.</summary>
    public int[] ForjaDaMao { get; set; } = Array.Empty<int>();
    public bool Seguro { get; set; }
    public int[] HabNivel { get; set; } = Array.Empty<int>();
    public int[] Ferramenta { get; set; } = Array.Empty<int>();
    public long[][] Recados { get; set; } = Array.Empty<long[]>();
    public int[][] RecadosProntos { get; set; } = Array.Empty<int[]>();
    public int RecadosFeitos { get; set; }
    public int MissaoConcluidaTick { get; set; } = -1;
    public double[][] Viagens { get; set; } = Array.Empty<double[]>();
    public double[] Cacada { get; set; } = Array.Empty<double>();
    public int ChefesAbatidos { get; set; }
    public int BichosAbatidos { get; set; }
    public int MercadorCompras { get; set; }
    public int MercadorDia { get; set; } = -1;
    public int MercadorHoje { get; set; }
    public int ContratosFechados { get; set; }
    public float[] BuffComida { get; set; } = Array.Empty<float>();
    /// <summary>
    /// Either empty or (type, sub, paid). Aplica restores it only when the type is Tesouro.
    /// </summary>
    public int[] Carrega { get; set; } = Array.Empty<int>();
    public float[] SeguroPorto { get; set; } = Array.Empty<float>();
    /// <summary>
    /// Position as x, y, z. Aplica restores it only when corpoTambem is set and all three values
    /// are finite.
    /// </summary>
    public float[] Onde { get; set; } = Array.Empty<float>();
    public int[] UltimasIlhas { get; set; } = Array.Empty<int>();
    public int[] NaufragosSalvos { get; set; } = Array.Empty<int>();
    public int FlechaEquipada { get; set; } = -1;
    public static FichaDoMarujo De(PlayerState p)
    {
        var mochila = new List<int[]>();
        // Only slots 0 to 23 are read and empty slots are skipped, so each row starts with its own
        // slot index.
        for (int c = 0; c < 24; c++)
        {
            ItemPilha pi = p.Mochila[c];
            if (pi.Vazio) continue;
            var linha = new List<int> { c, (int)pi.Tipo, pi.Sub, pi.Qtd };
            // PoeForja returns nothing for an unforged item, so plain rows stay at four ints. A
            // forged sword with two cubes gives 4 + 2×4 = 12 ints.
            linha.AddRange(PoeForja(pi.Forja));
            mochila.Add(linha.ToArray());
        }
        return new FichaDoMarujo
        {
            Nome = p.Nome, Nivel = p.Nivel, Xp = p.Xp,
            PontosLivres = p.PontosLivres, PontosHab = p.PontosHab,
            HabsTem = p.HabsTem, AtivasSabe = p.AtivasSabe,
            Atalho = (int[])p.Atalho.Clone(),
            Moedas = p.Moedas, Abates = p.Abates,
            MissaoAtual = p.MissaoAtual, AbatesNaMissao = p.AbatesNaMissao, CacadasFeitas = p.CacadasFeitas,
            ChapeuAtual = p.ChapeuAtual, VesteAtual = p.VesteAtual, RoupaAtual = p.RoupaAtual, RoupasTem = p.RoupasTem,
            EspadaAtual = p.EspadaAtual,
            ForjaDaMao = PoeForja(p.ForjaNaMao),
            Atributos = new[] { p.Atrib[0], p.Atrib[1], p.Atrib[2], p.Atrib[3] },
            PericiaXp = (long[])p.PericiaXp.Clone(),
            Reputacao = (int[])p.Reputacao.Clone(),
            PostoPago = (byte[])p.PostoPago.Clone(),
            Mochila = mochila.ToArray(),
            HabNivel = (int[])p.HabNivel.Clone(),
            Ferramenta = (int[])p.Ferramenta.Clone(),
            Recados = p.RecadosNaMao.Select(rc => new long[] { rc.Porto, rc.Vaga, rc.Base, (byte)rc.Tipo, rc.Sub, rc.Meta, rc.Paga, rc.Xp }).ToArray(),
            RecadosProntos = p.RecadosProntos.Select(kv => new[] { kv.Key, kv.Value }).ToArray(),
            RecadosFeitos = p.RecadosFeitos,
            MissaoConcluidaTick = p.MissaoConcluidaTick,
            Viagens = p.Viagens.ConvertAll(GameSim.Viagens.ParaFloats).ToArray(),
            Cacada = Cacadas.ParaFloats(p.CacadaAtiva),
            ChefesAbatidos = p.ChefesAbatidos, BichosAbatidos = p.BichosAbatidos,
            MercadorCompras = p.MercadorCompras, MercadorDia = p.MercadorDia, MercadorHoje = p.MercadorHoje,
            ContratosFechados = p.ContratosFechados,
            UltimasIlhas = p.UltimasIlhas.ToArray(),
            NaufragosSalvos = p.NaufragosSalvos.ToArray(),
            Seguro = p.Seguro,
            BuffComida = new[] { p.BuffRegenVida, p.BuffRegenMana, p.BuffComidaTempo },
            Carrega = p.Carregando && p.CarregaSlot < 0 ? new[] { (int)p.CarregaTipo, p.CarregaSub, p.CarregaPaga } : Array.Empty<int>(),
            SeguroPorto = new[] { p.SeguroPorto.X, p.SeguroPorto.Y, p.SeguroPorto.Z },
            Onde = new[] { p.Position.X, p.Position.Y, p.Position.Z },
            FlechaEquipada = p.FlechaEquipada,
        };
    }

    /// <summary>Devolve a ficha ao marujo; com <paramref name="corpoTambem"/> também o põe onde estava, de vida e fôlego cheios.</summary>
    public void Aplica(PlayerState p, bool corpoTambem = true)
    {
        // A blank name in the ficha keeps the player's current name.
        if (!string.IsNullOrWhiteSpace(Nome)) p.Nome = Nome;
        // Level is raised to at least 1 and the counters below to at least 0, so negative values
        // in stored JSON never reach the player.
        p.Nivel = Math.Max(1, Nivel);
        p.Xp = Math.Max(0, Xp);
        p.PontosLivres = Math.Max(0, PontosLivres);
        p.PontosHab = Math.Max(0, PontosHab);
        p.HabsTem = HabsTem;
        p.AtivasSabe = AtivasSabe;
        for (int k = 0; k < Atalho.Length && k < p.Atalho.Length; k++) p.Atalho[k] = Enums.Vale<Ativa>(Atalho[k]) ? Atalho[k] : (int)Ativa.Nenhuma;
        p.Moedas = Math.Max(0, Moedas);
        p.Abates = Math.Max(0, Abates);
        p.MissaoAtual = MissaoAtual;
        p.AbatesNaMissao = Math.Max(0, AbatesNaMissao);
        p.CacadasFeitas = Math.Max(0, CacadasFeitas);
        p.BichosAbatidos = Math.Max(0, BichosAbatidos);
        p.ChefesAbatidos = Math.Max(0, ChefesAbatidos);
        p.MercadorCompras = Math.Max(0, MercadorCompras);
        p.MercadorDia = MercadorDia;
        p.MercadorHoje = Math.Max(0, MercadorHoje);
        p.ContratosFechados = Math.Max(0, ContratosFechados);
        // The lists are cleared before refilling, and a null array from JSON counts as empty.
        p.UltimasIlhas.Clear();
        foreach (int t in UltimasIlhas ?? Array.Empty<int>()) p.UltimasIlhas.Add(t);
        p.NaufragosSalvos.Clear();
        foreach (int t in NaufragosSalvos ?? Array.Empty<int>()) p.NaufragosSalvos.Add(t);
        p.MissaoConcluidaTick = MissaoConcluidaTick;
        p.ChapeuAtual = ChapeuAtual;
        p.VesteAtual = VesteAtual;
        p.RoupaAtual = RoupaAtual;
        p.RoupasTem = RoupasTem;
        p.EspadaAtual = EspadaAtual;
        // EspadaAtual supplies the weapon type; an empty ForjaDaMao gives no forge.
        p.ForjaNaMao = LeForja(ForjaDaMao, 0, (TipoEspada)EspadaAtual);
        p.FlechaEquipada = FlechaEquipada;
        // Example: {3, 8, 5, 5} becomes {5, 8, 5, 5}. Any other length leaves the player's
        // attributes unchanged.
        if (Atributos is { Length: 4 })
            for (int i = 0; i < 4; i++) p.Atrib[i] = Math.Max(5, Atributos[i]);
        // These loops copy only the overlap. A shorter saved array leaves the player's trailing
        // entries as they were, and a longer one is cut off.
        for (int i = 0; i < p.PericiaXp.Length && i < PericiaXp.Length; i++) p.PericiaXp[i] = PericiaXp[i];
        for (int i = 0; i < p.Reputacao.Length && i < Reputacao.Length; i++) p.Reputacao[i] = Reputacao[i];
        for (int i = 0; i < p.PostoPago.Length && i < PostoPago.Length; i++) p.PostoPago[i] = PostoPago[i];
        for (int i = 0; i < p.HabNivel.Length && i < HabNivel.Length; i++) p.HabNivel[i] = Math.Max(0, HabNivel[i]);
        for (int i = 0; i < p.Ferramenta.Length && i < Ferramenta.Length; i++) p.Ferramenta[i] = Ferramenta[i];
        p.RecadosNaMao.Clear();
        // Rows with fewer than eight values, or whose type Enums.Vale rejects, are dropped.
        foreach (long[] l in Recados)
            if (l is { Length: >= 8 } && Enums.Vale<TipoRecado>(l[3]))
                p.RecadosNaMao.Add(new RecadoAceito { Porto = (int)l[0], Vaga = (int)l[1], Base = (int)l[2], Tipo = (TipoRecado)l[3], Sub = (int)l[4], Meta = (int)l[5], Paga = (int)l[6], Xp = l[7] });
        p.RecadosProntos.Clear();
        // If a key repeats, the last pair wins, because it is written through the indexer.
        foreach (int[] q in RecadosProntos) if (q is { Length: >= 2 }) p.RecadosProntos[q[0]] = q[1];
        p.RecadosFeitos = Math.Max(0, RecadosFeitos);
        p.Viagens.Clear();
        // Trips that DeFloats cannot rebuild (null) are skipped.
        foreach (double[] v in Viagens) { Viagem? vg = GameSim.Viagens.DeFloats(v); if (vg is not null) p.Viagens.Add(vg); }
        p.CacadaAtiva = Cacadas.DeFloats(Cacada);
        p.Seguro = Seguro;
        // Without exactly three values the player keeps the current food buff.
        if (BuffComida is { Length: 3 }) { p.BuffRegenVida = BuffComida[0]; p.BuffRegenMana = BuffComida[1]; p.BuffComidaTempo = BuffComida[2]; }
        // A saved treasure goes back into the hands with CarregaSlot -1, and a missing third value
        // means it was paid 0. With no saved treasure, anything the player holds outside the
        // backpack is cleared instead.
        if (Carrega is { Length: >= 2 } && Enums.Vale<TipoItem>(Carrega[0]) && (TipoItem)Carrega[0] == TipoItem.Tesouro)
        {
            // O tesouro carregado fora da mochila volta pra mão do marujo, com o que se pagou por ele.
            p.CarregaTipo = TipoItem.Tesouro; p.CarregaSub = Carrega[1]; p.CarregaSlot = -1; p.CarregaPaga = (Carrega.Length >= 3) ? Math.Max(0, Carrega[2]) : 0;
        }
        else if (p.Carregando && p.CarregaSlot < 0) { p.CarregaTipo = TipoItem.Nenhum; p.CarregaSub = 0; p.CarregaPaga = 0; }
        if (SeguroPorto is { Length: 3 }) p.SeguroPorto = new Vector3(SeguroPorto[0], SeguroPorto[1], SeguroPorto[2]);
        // All 24 slots are emptied first, so slots absent from the ficha end up empty.
        for (int c = 0; c < 24; c++) p.Mochila[c] = default;
        foreach (int[] lin in Mochila)
        {
            if (lin is not { Length: >= 4 }) continue;
            int canto = lin[0];
            // Rows with a slot outside 0 to 23 or a type Enums.Vale rejects are dropped.
            if (canto < 0 || canto >= 24 || !Enums.Vale<TipoItem>(lin[1])) continue;
            // Only swords read cubes from index 4, with lin[2] as the sword type. If no valid cube
            // remains, LeForja gives null and the row becomes a plain item with quantity lin[3].
            ArmaForjada? f = (byte)lin[1] == (int)TipoItem.Espada ? LeForja(lin, 4, (TipoEspada)lin[2]) : null;
            p.Mochila[canto] = f is null ? ItemPilha.De((TipoItem)(byte)lin[1], lin[2], lin[3]) : ItemPilha.Forjada((TipoItem)(byte)lin[1], lin[2], f);
        }
        // Without corpoTambem, position, health, mana and stamina are left as they are.
        if (!corpoTambem) return;
        if (Onde is { Length: >= 3 } && float.IsFinite(Onde[0]) && float.IsFinite(Onde[1]) && float.IsFinite(Onde[2]))
            p.Position = new Vector3(Onde[0], Onde[1], Onde[2]);
        // This must run after the attributes above are restored, since maximum health and mana are
        // computed from the restored player.
        p.Vida = Ficha.VidaMax(p.Atrib);
        p.Mana = Habilidades.ManaMax(p);
        p.Stamina = SimConfig.MaxStamina;
        p.SubmergedTicks = 0;
        p.Morto = false;
    }

    /// <summary>Cada cubinho da forja vira quatro ints: x, y, z e o código (tipo mais grau).</summary>
    private static int[] PoeForja(ArmaForjada? f)
    {
        // A null forge or one with no cubes yields an empty array.
        if (f is null || f.Cubos.Count == 0) return Array.Empty<int>();
        var l = new List<int>(f.Cubos.Count * 4);
        // Codigo packs type plus grade × 100, so type 7 at grade 2 is stored as 207.
        foreach (CuboForjado u in f.Cubos) { l.Add(u.X); l.Add(u.Y); l.Add(u.Z); l.Add(u.Codigo); }
        return l.ToArray();
    }

    /// <summary>A linha vira a forja de volta, só com os cubinhos de tipo válido;
    /// se não sobrar nenhum, não há forja.</summary>
    private static ArmaForjada? LeForja(int[] linha, int desde, TipoEspada arma)
    {
        ArmaForjada? f = null;
        // Reads groups of four from desde, and only whole groups. With a row of length 14 and
        // desde 4, it reads 4–7 and 8–11, then stops at k = 12 because 15 is not below 14.
        for (int k = desde; k + 3 < linha.Length; k += 4)
        {
            // The remainder mod 100 recovers the cube type. Cubes of type Nenhum or an undefined
            // type are skipped.
            TipoCubo c = (TipoCubo)(linha[k + 3] % 100);
            if (c == TipoCubo.Nenhum || !Enum.IsDefined(c)) continue;
            // The forge is created at the first valid cube, so a row with none returns null.
            f ??= new ArmaForjada(arma);
            // At most 32 cubes are kept; any further ones are dropped.
            if (f.Cubos.Count >= 32) break;
            f.Cubos.Add(CuboForjado.DoCodigo(linha[k], linha[k + 1], linha[k + 2], linha[k + 3]));
        }
        return f;
    }

    /// <summary>
    /// Only ParaJson uses these options. DoJson reads with the defaults, which is enough because
    /// property names are written unchanged.
    /// </summary>
    private static readonly JsonSerializerOptions Opts = new() { WriteIndented = false };
    public string ParaJson() => JsonSerializer.Serialize(this, Opts);
    public static FichaDoMarujo? DoJson(string corpo)
    {
        // Blank text or a JsonException gives null instead of a ficha.
        if (string.IsNullOrWhiteSpace(corpo)) return null;
        try { return JsonSerializer.Deserialize<FichaDoMarujo>(corpo); }
        catch (JsonException) { return null; }
    }
}
