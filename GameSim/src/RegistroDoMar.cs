using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Numerics;
using GameSim;

namespace GameSim;

/// <summary>
/// Tudo que dura: o estado de um mundo, guardado em JSON.
/// <para>
/// Aqui mora o que é do mar: o casco na água e onde ele está, os cascos em doca com o desgaste, a pintura
/// e as melhorias de cada um, o que está no chão e no convés, os móveis, os baús, as bancadas, as mesas,
/// a forma do mundo, os mortos, a colheita, os acampamentos e os piratas.
/// </para>
/// <para>
/// Cada campo é conferido ao aplicar — um valor a mais, a menos ou fora da faixa não derruba o arquivo
/// inteiro: a linha é pulada ou o valor é apertado na faixa.
/// </para>
/// </summary>
public sealed class RegistroDoMar
{
    /// <summary>
    /// Compact output for ParaJson. DoJson reads with the default options, which accept indented or
    /// compact JSON alike.
    /// </summary>
    static readonly JsonSerializerOptions Opts = new() { WriteIndented = false };

    // ---------- o que é do navio em alto-mar
    /// <summary>A espécie do casco na água, ou -1 se não há. Tudo o que segue só vale se não for -1.</summary>
    public int     CascoNaAgua { get; set; } = -1;
    public float[] Onde { get; set; } = System.Array.Empty<float>();
    public float   Yaw { get; set; }
    public float   Desgaste { get; set; }
    public byte    Pintura { get; set; }
    public int[]   Balas { get; set; } = System.Array.Empty<int>();
    public int[]   Upgrades { get; set; } = System.Array.Empty<int>();

    // ---------- o que é do jogador mas não está nele agora
    /// <summary>As espécies que o jogador tem.</summary>
    public int[]   Frota { get; set; } = System.Array.Empty<int>();
    /// <summary>Os cascos da frota: espécie, desgaste (em milésimos), pintura e as melhorias de cada um.</summary>
    public int[][] Atracados { get; set; } = System.Array.Empty<int[]>();
    public int     DividaDeVaga { get; set; }

    /// <summary>Mortos: x, z e o tick.</summary>
    public float[][] Mortos { get; set; } = System.Array.Empty<float[]>();

    /// <summary>Colheitas: [chave, x, y, z, contagem].</summary>
    public double[][] Colhido { get; set; } = System.Array.Empty<double[]>();

    /// <summary>Acampamentos já montados.</summary>
    public long[] Acampamentos { get; set; } = System.Array.Empty<long>();

    /// <summary>Piratas ao fundo: [id, quantos ticks ainda faltam].</summary>
    public int[][] PiratasAoFundo { get; set; } = System.Array.Empty<int[]>();

    public double[][] Baus { get; set; } = System.Array.Empty<double[]>();
    public double[][] Bancadas { get; set; } = System.Array.Empty<double[]>();
    public double[][] Mesas { get; set; } = System.Array.Empty<double[]>();

    /// <summary>O que está no convés, em coordenadas do navio.</summary>
    public double[][] NoConves { get; set; } = System.Array.Empty<double[]>();

    /// <summary>Móveis fora do navio. Móvel no navio vai no casco.</summary>
    public double[][] Moveis { get; set; } = System.Array.Empty<double[]>();
    public int ProximoMovelId { get; set; } = 1;

    /// <summary>O espelho do que está no chão do mundo. Itens do navio vão no convés, não aqui.</summary>
    public double[][] NoChaoDoMundo { get; set; } = System.Array.Empty<double[]>();

    /// <summary>A forma do mundo em seis: a meia largura, a meia altura, a célula, a ocupação, a célula do recife e a ocupação do recife.</summary>
    public float[] Forma { get; set; } = System.Array.Empty<float>();

    /// <summary>A forma guardada, ou a padrão se o campo não veio ou não dá certo.</summary>
    public GameSim.FormaDoMundo FormaOuPadrao()
    {
        // Fewer than six values means an old or broken save, so the default shape is used. Six or
        // more values are still passed through Sanitiza.
        if (Forma == null || Forma.Length < 6) return GameSim.FormaDoMundo.Padrao;
        var f = new GameSim.FormaDoMundo(Forma[0], Forma[1], Forma[2], Forma[3], Forma[4], Forma[5]);
        return GameSim.FormaDoMundo.Sanitiza(f);
    }
    public int     Tick { get; set; }

    // -------------------------------------------------------------------
    public static RegistroDoMar De(SimWorld w)
    {
        var r = new RegistroDoMar();
        r.Forma = new[] { w.Forma.MeiaLargura, w.Forma.MeiaAltura, w.Forma.Celula, w.Forma.Ocupacao, w.Forma.CelulaRecife, w.Forma.OcupacaoRecife };
        r.Frota      = w.Frota.Select(k => (int)k).ToArray();
        r.DividaDeVaga = w.DividaDeVaga;
        // Cada casco da frota com o seu desgaste — o do navio na água vai à parte.
        r.Atracados  = w.Frota.Select(k =>
        {
            var up = w.UpgradesDaFrota.TryGetValue(k, out var u) ? u : System.Array.Empty<byte>();
            // Each row is [kind, wear in thousandths, paint, upgrade…], so its length is 3 plus
            // the number of upgrades.
            var linha = new int[3 + up.Length];
            linha[0] = (int)k;
            // Wear is stored as whole thousandths and the cast truncates. For example, 0.4567 is
            // saved as 456 and read back as 0.456.
            linha[1] = (int)((w.DesgasteDaFrota.TryGetValue(k, out var ds) ? ds : 0f) * 1000f);
            linha[2] = w.PinturaDaFrota.TryGetValue(k, out var pt) ? pt : (byte)0;
            for (int i = 0; i < up.Length; i++) linha[3 + i] = up[i];
            return linha;
        }).ToArray();

        // Each entry is [x, z, tick]. The tick is held as a float here, and Aplica casts it back
        // to int.
        r.Mortos     = w.Livro.Mortos.Select(m => new[] { m.X, m.Z, (float)m.Volta }).ToArray();
        // Harvests are flattened out of their per-key groups into rows of [key, x, y, z, volta].
        // Aplica regroups them through PoeColhido.
        r.Colhido    = w.Livro.Colhido.SelectMany(par => par.Value.Select(c => new[] { (double)par.Key, c.Pos.X, c.Pos.Y, c.Pos.Z, (double)c.Volta })).ToArray();
        r.Acampamentos = w.Livro.Acampamentos.ToArray();
        // Only pirates still due are kept, and they are stored as ticks remaining. For example,
        // due at 1500 with the tick at 1200 saves 300, which Aplica adds back onto the restored
        // tick.
        r.PiratasAoFundo = w.Livro.PiratasAoFundo
            .Where(kv => kv.Value > w.Tick)
            .Select(kv => new[] { kv.Key, kv.Value - w.Tick })
            .ToArray();
        r.Tick       = w.Tick;
        r.ProximoMovelId = w.ProximoMovelId;
        r.Moveis     = w.Moveis.Where(m => !m.NoNavio).Select(m =>
        {
            // The header is [type, sub, x, y, z, yaw, id], followed by one group of 4 (slot, type,
            // sub, qty) for each non-empty slot out of 24.
            var lista = new List<double> { (double)m.Tipo, m.Sub, m.Pos.X, m.Pos.Y, m.Pos.Z, m.Yaw, m.Id };
            for (int i = 0; i < 24; i++)
                if (!m.Itens[i].Vazio) { lista.Add(i); lista.Add((byte)m.Itens[i].Tipo); lista.Add(m.Itens[i].Sub); lista.Add(m.Itens[i].Qtd); }
            return lista.ToArray();
        }).ToArray();
        r.NoChaoDoMundo = w.NoChao.Where(i => !i.NoNavio).Select(it =>
            new double[] { (byte)it.Tipo, it.Sub, it.Qtd, it.Pos.X, it.Pos.Y, it.Pos.Z, it.Giro, it.MapaDoTesouroSub, Math.Max(0, it.MorreNoTick - w.Tick), it.PagaDaCabeca }).ToArray();
        if (w.Ship != null)
        {
            r.CascoNaAgua = (int)w.Ship.Spec.Kind;
            r.Onde    = new float[] { w.Ship.Position.X, w.Ship.Position.Y, w.Ship.Position.Z };
            r.Yaw     = w.Ship.Yaw;
            r.Desgaste = w.Ship.Desgaste;
            r.Pintura = w.Ship.Pintura;
            r.Balas   = (int[])w.Ship.Balas.Clone();
            r.Upgrades = w.Ship.Upgrades.Select(u => (int)u).ToArray();
            r.Baus    = w.Ship.Baus.Select(b =>
            {
                var lista = new List<double> { b.Lx, b.Ly, b.Lz };
                for (int i = 0; i < 24; i++)
                    if (!b.Itens[i].Vazio) { lista.Add(i); lista.Add((byte)b.Itens[i].Tipo); lista.Add(b.Itens[i].Sub); lista.Add(b.Itens[i].Qtd); }
                return lista.ToArray();
            }).ToArray();
            r.Bancadas = w.Ship.Bancadas.Select(b => new double[] { (int)b.Tipo, b.Lx, b.Ly, b.Lz }).ToArray();
            // Fixed tables are not saved. The last field is always written as 0, so restored
            // tables come back with that flag false.
            r.Mesas   = w.Ship.Mesas.Where(m => !m.Fixa)
                             .Select(m => new double[] { (byte)m.Tipo, m.Lx, m.Ly, m.Lz, m.LocalYaw, 0 }).ToArray();
            // Só o que está no navio.
            var claro = new List<double[]>();
            foreach (var it in w.NoChao)
                if (it.NoNavio)
                {
                    // Nine fixed fields come first. The bounty follows at index 9 only for
                    // treasure, and forge cubes follow as groups of 4 only when there is a forge.
                    // Aplica relies on this split: for treasure it reads index 9 as the bounty and
                    // skips the cube loop.
                    var l = new List<double> { (byte)it.Tipo, it.Sub, it.Qtd, it.LocalNavio.X, it.LocalNavio.Y, it.LocalNavio.Z, it.Giro, it.MapaDoTesouroSub, Math.Max(0, it.MorreNoTick - w.Tick) };
                    if (it.Tipo == GameSim.TipoItem.Tesouro) l.Add(it.PagaDaCabeca);
                    if (it.Forja != null) foreach (var cb in it.Forja.Cubos) { l.Add(cb.X); l.Add(cb.Y); l.Add(cb.Z); l.Add(cb.Codigo); }
                    claro.Add(l.ToArray());
                }
            r.NoConves = claro.ToArray();
        }
        return r;
    }

    public void Aplica(SimWorld w)
    {
        // The shape is set and handed to Mundo before anything else is restored.
        w.Forma = FormaOuPadrao();
        GameSim.Mundo.Aplica(w.Forma);
        w.Frota.Clear();
        foreach (var k in Frota) { if (GameSim.Enums.Vale<ShipKind>(k)) w.Frota.Add((ShipKind)k); }
        w.DesgasteDaFrota.Clear();
        w.UpgradesDaFrota.Clear();
        w.PinturaDaFrota.Clear();
        foreach (var linha in Atracados)
        {
            // A short row or an unknown kind is skipped. Rows are applied even if their kind is
            // not in Frota.
            if (linha == null || linha.Length < 3) continue;
            if (!GameSim.Enums.Vale<ShipKind>(linha[0])) continue;
            var k = (ShipKind)linha[0];
            // Thousandths back to a fraction, clamped to 0..1. For example, 456 becomes 0.456, and
            // 1500 becomes 1.
            w.DesgasteDaFrota[k] = Math.Clamp(linha[1] / 1000f, 0f, 1f);
            w.PinturaDaFrota[k] = (byte)Math.Clamp(linha[2], 0, 255);
            // No entry is created when the row has no upgrades. The dictionary was cleared above,
            // so that kind ends up with no upgrades.
            if (linha.Length > 3) w.UpgradesDaFrota[k] = linha.Skip(3).Select(v => (byte)Math.Clamp(v, 0, 255)).ToArray();
        }
        // A negative debt in the file becomes 0.
        w.DividaDeVaga = Math.Max(0, DividaDeVaga);
        w.Livro.Limpa();
        foreach (var m in Mortos)
            if (m != null && m.Length >= 3 && float.IsFinite(m[0]) && float.IsFinite(m[1]))
                w.Livro.PoeMorto(m[0], m[1], (int)m[2]);
        foreach (var c in Colhido)
            if (c != null && c.Length >= 5
                && c.All(double.IsFinite)) w.Livro.PoeColhido((int)c[0], new System.Numerics.Vector3((float)c[1], (float)c[2], (float)c[3]), (int)c[4]);
        foreach (var a in Acampamentos) w.Livro.PoeAcampamento(a);
        // The tick must be restored before the pirates and the ground and deck items, because all
        // of them are rebuilt relative to w.Tick.
        if (Tick > 0) w.ForceTick(Tick);
        w.Livro.EsqueceOsPiratas();
        // Only rows of exactly [id, remaining] are accepted.
        foreach (var p in PiratasAoFundo) if (p != null && p.Length == 2) w.Livro.PoeOPirataNoFundoPorFaltar(p[0], p[1], w.Tick);
        // The next id is at least 1, and the loop below raises it past every restored id. For
        // example, saved 5 with ids 3 and 9 ends at 10.
        w.ProximoMovelId = Math.Max(1, ProximoMovelId);
        // Only off-ship furniture is replaced. Furniture on the ship is left as it is.
        w.Moveis.RemoveAll(m => !m.NoNavio);
        foreach (var f in Moveis)
        {
            if (f == null || f.Length < 7) continue;
            if (!f.Take(7).All(double.IsFinite)) continue;
            if (!GameSim.Enums.Vale<GameSim.TipoItem>((int)f[0])) continue;
            var m = new MovelNoMundo((GameSim.TipoItem)(byte)(int)f[0], (int)f[1], new System.Numerics.Vector3((float)f[2], (float)f[3], (float)f[4]), (float)f[5]) { Id = (int)f[6] };
            // The condition i + 3 < Length means only whole groups of 4 are read, so a trailing
            // partial group is ignored. Slots outside 0..23, unknown types and qty ≤ 0 are
            // dropped.
            for (int i = 7; i + 3 < f.Length; i += 4)
            {
                int pos = (int)f[i];
                if (pos < 0 || pos >= 24) continue;
                if (!GameSim.Enums.Vale<GameSim.TipoItem>((int)f[i + 1])) continue;
                int qtd = (int)f[i + 3];
                if (qtd <= 0) continue;
                m.Itens[pos] = GameSim.ItemPilha.De((GameSim.TipoItem)(byte)(int)f[i + 1], (int)f[i + 2], qtd);
            }
            w.Moveis.Add(m);
            if (m.Id >= w.ProximoMovelId) w.ProximoMovelId = m.Id + 1;
        }
        w.NoChao.Clear();
        foreach (var it in NoChaoDoMundo)
            if (it != null && it.Length >= 9 && it.All(double.IsFinite) && GameSim.Enums.Vale<GameSim.TipoItem>((int)it[0]))
            {
                int qtd = (int)it[2];
                // Items with qty ≤ 0 are dropped. Age restarts at the restored tick with no grace
                // time, and life is at least 1 tick. For example, a saved 0 still lives one more
                // tick.
                if (qtd > 0) w.NoChao.Add(new ItemNoChao
                {
                    Tipo = (GameSim.TipoItem)(byte)(int)it[0], Sub = (int)it[1], Qtd = qtd,
                    Pos = new System.Numerics.Vector3((float)it[3], (float)it[4], (float)it[5]),
                    Giro = (float)it[6], MapaDoTesouroSub = (int)it[7],
                    NasceuNoTick = w.Tick, Carencia = 0, MorreNoTick = w.Tick + Math.Max(1, (int)it[8]),
                    PagaDaCabeca = it.Length >= 10 ? Math.Max(0, (int)it[9]) : 0,
                });
            }
        // A missing or unknown hull means no ship in the water. The chests, benches, tables and
        // deck items below are then not restored.
        if (CascoNaAgua < 0 || !GameSim.Enums.Vale<ShipKind>(CascoNaAgua)) { w.Ship = null; return; }
        var s = new ShipState((ShipKind)CascoNaAgua);
        // A bad or short position leaves the new ship's own position in place. The same applies to
        // a non-finite yaw below.
        if (Onde != null && Onde.Length >= 3 && Onde.All(float.IsFinite)) s.Position = new Vector3(Onde[0], Onde[1], Onde[2]);
        if (float.IsFinite(Yaw)) s.Yaw = Yaw;
        s.Desgaste = Math.Clamp(Desgaste, 0f, 1f);
        s.Pintura  = Pintura;
        // Extra saved values beyond the ship's slots are ignored, and negative ammo becomes 0.
        for (int i = 0; i < Balas.Length && i < s.Balas.Length; i++) s.Balas[i] = Math.Max(0, Balas[i]);
        for (int i = 0; i < Upgrades.Length && i < s.Upgrades.Length; i++) s.Upgrades[i] = (byte)Math.Clamp(Upgrades[i], 0, 255);
        // Water, sinking and holes are not saved, so the ship comes back sound.
        s.Agua = 0; s.Naufragio = 0;
        for (int i = 0; i < s.Rombos.Length; i++) s.Rombos[i] = false;
        // Os baús levam posição e conteúdo.
        foreach (var linha in Baus)
        {
            if (linha == null || linha.Length < 3) continue;
            if (!linha.Take(3).All(double.IsFinite)) continue;
            var b = new BauNoNavio((float)linha[0], (float)linha[1], (float)linha[2]);
            for (int i = 3; i + 3 < linha.Length; i += 4)
            {
                int pos = (int)linha[i];
                if (pos < 0 || pos >= 24) continue;
                if (!GameSim.Enums.Vale<GameSim.TipoItem>((int)linha[i + 1])) continue;
                int qtd = (int)linha[i + 3];
                if (qtd <= 0) continue;
                b.Itens[pos] = GameSim.ItemPilha.De((GameSim.TipoItem)(byte)(int)linha[i + 1], (int)linha[i + 2], qtd);
            }
            s.Baus.Add(b);
        }
        foreach (var linha in Bancadas)
        {
            if (linha == null || linha.Length < 4) continue;
            if (!linha.All(double.IsFinite)) continue;
            if (!GameSim.Enums.Vale<GameSim.TipoBancada>((int)linha[0])) continue;
            s.Bancadas.Add(new BancadaNoNavio((GameSim.TipoBancada)(int)linha[0], (float)linha[1], (float)linha[2], (float)linha[3]));
        }
        foreach (var linha in Mesas)
        {
            if (linha == null || linha.Length < 6) continue;
            if (!linha.All(double.IsFinite)) continue;
            if (!GameSim.Enums.Vale<GameSim.TipoMesaDeBordo>((int)linha[0])) continue;
            s.Mesas.Add(new MesaNoNavio((float)linha[1], (float)linha[2], (float)linha[3],
                (GameSim.TipoMesaDeBordo)(byte)(int)linha[0], linha[5] > 0.5, (float)linha[4]));
        }
        // Deck items below are placed from s.Position and s.Rot, so position and yaw must already
        // be set.
        w.Ship = s;
        foreach (var linha in NoConves)
            if (linha != null && linha.Length >= 9 && linha.Take(9).All(double.IsFinite) && GameSim.Enums.Vale<GameSim.TipoItem>((int)linha[0]))
            {
                int qtd = (int)linha[2];
                if (qtd <= 0) continue;
                var tipo = (GameSim.TipoItem)(byte)(int)linha[0];
                var local = new System.Numerics.Vector3((float)linha[3], (float)linha[4], (float)linha[5]);
                GameSim.ArmaForjada forjada = null;
                // For treasure, index 9 holds the bounty, so the cube loop never runs.
                for (int i = 9; tipo != GameSim.TipoItem.Tesouro && i + 3 < linha.Length; i += 4)
                {
                    // Only code % 100 gives the cube type. For example, code 1203 gives type 3.
                    // Cubes of type zero or of an undefined type are skipped.
                    var tipoCubo = (GameSim.TipoCubo)(byte)((int)linha[i + 3] % 100);
                    if (tipoCubo == default || !System.Enum.IsDefined(tipoCubo)) continue;
                    // The forge is created only once the first valid cube is found, and its sword
                    // type comes from Sub.
                    forjada ??= new GameSim.ArmaForjada((GameSim.TipoEspada)(int)linha[1]);
                    // At most 32 cubes are read; the rest are dropped.
                    if (forjada.Cubos.Count >= 32) break;
                    forjada.Cubos.Add(GameSim.CuboForjado.DoCodigo((int)linha[i], (int)linha[i + 1], (int)linha[i + 2], (int)linha[i + 3]));
                }
                w.NoChao.Add(new ItemNoChao
                {
                    Tipo = tipo, Sub = (int)linha[1], Qtd = qtd, Forja = forjada,
                    PagaDaCabeca = tipo == GameSim.TipoItem.Tesouro && linha.Length >= 10 ? Math.Max(0, (int)linha[9]) : 0,
                    NoNavio = true, LocalNavio = local,
                    Pos = s.Position + Vector3.Transform(local, s.Rot),
                    Giro = (float)linha[6], MapaDoTesouroSub = (int)linha[7],
                    NasceuNoTick = w.Tick, Carencia = 0, MorreNoTick = w.Tick + Math.Max(1, (int)linha[8]),
                });
            }
    }

    // -------------------------------------------------------------------
    public string ParaJson() => JsonSerializer.Serialize(this, Opts);

    /// <summary>Nulo se o corpo está vazio ou não é JSON válido.</summary>
    public static RegistroDoMar? DoJson(string corpo)
    {
        // Blank text and malformed JSON both give null. Any other exception still escapes.
        if (string.IsNullOrWhiteSpace(corpo)) return null;
        try { return JsonSerializer.Deserialize<RegistroDoMar>(corpo); }
        catch (JsonException) { return null; }
    }
}
