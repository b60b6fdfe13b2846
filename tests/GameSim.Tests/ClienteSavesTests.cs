/*
 * Serialises the sailor's sheet and the world's sea register to JSON and back, and checks every
 * carried field arrives in a blank PlayerState or SimWorld. Broken JSON must yield null instead of
 * throwing. The islet catalogue is appended to a temp file and read back, skipping comment lines,
 * with a missing file giving an empty list. The last test mutates SimConfig's static fields
 * through reflection and restores them in finally, so the other tests see the original tuning.
 */
using System.Numerics;
using System.Reflection;
using GameSim;

namespace GameSim.Tests;

/// <summary>
/// Saves and settings: the sailor's sheet and the world's register to JSON and back, the islet
/// catalogue file and the tuning export.
/// </summary>
[Collection(nameof(MundoDeTeste))]
public class ClienteSavesTests
{
    [Fact]
    public void FichaDoServidorVoltaInteiraNoMarujoDoCliente()
    {
        var p = new PlayerState { Nome = "ANA", Moedas = 321, Nivel = 7, Xp = 4500, Position = new Vector3(10, 2, -30) };
        Vestuario.KitDePartida(p);
        p.Mochila[5] = ItemPilha.De(TipoItem.Minerio, (int)Minerio.Prata, 9);
        p.RecadosNaMao.Add(new RecadoAceito { Porto = 99, Vaga = 2, Tipo = TipoRecado.Colher, Sub = 5, Meta = 4, Paga = 30, Xp = 50 });
        // A bit mask of completed errand slots per port: here slots 0 and 2 of port 99.
        p.RecadosProntos[99] = 0b101;
        Carga.Pega(p, TipoItem.Tesouro, (int)TipoTesouro.Joias, 40);
        // Serving a drink sets the buffs compared later on the reloaded sheet.
        Taberna.Serve(p, 1, out _);

        var q = new PlayerState();
        // FichaDoMarujo.De snapshots the player, WriteFicha and ReadFicha carry it, and Aplica
        // copies it into an empty PlayerState.
        NetProtocol.ReadFicha(NetProtocol.WriteFicha(FichaDoMarujo.De(p))).Aplica(q);
        Assert.Equal((p.Nome, p.Moedas, p.Nivel, p.Xp, p.EspadaAtual), (q.Nome, q.Moedas, q.Nivel, q.Xp, q.EspadaAtual));
        Assert.Equal(p.Position, q.Position);
        Assert.Equal(Enumerable.Range(0, 24).Select(i => (p.Mochila[i].Tipo, p.Mochila[i].Sub, p.Mochila[i].Qtd)),
                     Enumerable.Range(0, 24).Select(i => (q.Mochila[i].Tipo, q.Mochila[i].Sub, q.Mochila[i].Qtd)));
        Assert.Equal(p.RecadosNaMao, q.RecadosNaMao);
        Assert.Equal(0b101, q.RecadosProntos[99]);
        // The carried treasure comes back as CarregaTipo, CarregaSub and CarregaPaga.
        Assert.Equal((TipoItem.Tesouro, (int)TipoTesouro.Joias, 40), (q.CarregaTipo, q.CarregaSub, q.CarregaPaga));
        Assert.Equal((p.BuffRegenMana, p.BuffComidaTempo), (q.BuffRegenMana, q.BuffComidaTempo));
        Assert.Null(FichaDoMarujo.DoJson("{ quebrado"));
    }

    [Fact]
    public void RegistroDoMarGuardaONavioAFrotaEOChao()
    {
        var w = MundoDeTeste.Servidor();
        w.ForceTick(5000);
        var navio = w.Ship = new ShipState(ShipKind.Brigue) { Position = new Vector3(3000f, 0.5f, 20f), Yaw = 1.2f, Desgaste = 0.25f, Pintura = 3 };
        navio.Upgrades[(int)Upgrade.Vela] = 2;
        // Chests and workbenches are planted at the ship's deck height, in the ship's own
        // coordinates.
        navio.PlantaBau(1f, 2f, navio.DeckY);
        navio.Baus[0].Itens.Guarda(TipoItem.Minerio, (int)Minerio.Ferro, 7);
        navio.PlantaBancada(TipoBancada.Forja, -1f, 3f, navio.DeckY);
        w.Frota.Add(ShipKind.Brigue);
        w.Frota.Add(ShipKind.Chalupa);
        w.DesgasteDaFrota[ShipKind.Chalupa] = 0.5f;
        w.DividaDeVaga = 40;
        w.NoChao.Add(new ItemNoChao { Tipo = TipoItem.Tesouro, Sub = 2, Qtd = 1, Pos = new Vector3(5300f, 3f, 4f), MorreNoTick = 9000, PagaDaCabeca = 15 });

        var outro = new SimWorld();
        // The register is taken from the world, written as JSON, parsed and applied to a blank
        // world in one chain; the null-forgiving operator relies on valid JSON giving a result.
        RegistroDoMar.DoJson(RegistroDoMar.De(w).ParaJson())!.Aplica(outro);
        Assert.Equal((w.Forma, 5000), (outro.Forma, outro.Tick));
        Assert.Equal(w.Frota, outro.Frota);
        Assert.Equal((0.5f, 40), (outro.DesgasteDaFrota[ShipKind.Chalupa], outro.DividaDeVaga));
        var s = outro.Ship!;
        Assert.Equal((ShipKind.Brigue, navio.Position, 1.2f, 0.25f, (byte)3), (s.Spec.Kind, s.Position, s.Yaw, s.Desgaste, s.Pintura));
        Assert.Equal(navio.Upgrades, s.Upgrades);
        Assert.Equal(7, (int)Assert.Single(s.Baus).Itens.Conta(TipoItem.Minerio, (int)Minerio.Ferro));
        Assert.Equal(TipoBancada.Forja, Assert.Single(s.Bancadas).Tipo);
        var t = Assert.Single(outro.NoChao);
        // Ground items keep their expiry tick and their bounty value across the save.
        Assert.Equal((TipoItem.Tesouro, 2, 15, 9000), (t.Tipo, t.Sub, t.PagaDaCabeca, t.MorreNoTick));
        Assert.Null(RegistroDoMar.DoJson("{ quebrado"));
    }

    [Fact]
    public void CatalogoDeIlhotasGuardaEReleAsIlhas()
    {
        // A fresh folder per run keeps parallel or repeated runs from reading each other's
        // catalogue.
        var pasta = Path.Combine(Path.GetTempPath(), "cliente-" + Guid.NewGuid().ToString("N"));
        var arquivo = Path.Combine(pasta, "ilhotas.txt");
        try
        {
            Mundo.Aplica(FormaDoMundo.DoSimConfig());
            var a = new Island(111, new Vector3(-1200.5f, 0f, 340.25f), 40, PapelDaIlha.Povoada, 0);
            var b = new Island(222, new Vector3(800f, 0f, -90f), 55, PapelDaIlha.Povoada, 0);
            IslandCatalog.Append(arquivo, a);
            // A comment line between two entries must be skipped by Load, which the two-entry
            // result checks.
            File.AppendAllText(arquivo, "# comentario\n");
            IslandCatalog.Append(arquivo, b);
            var lidas = IslandCatalog.Load(arquivo);
            // Centres survive the text format exactly, fractional parts included.
            Assert.Equal(new[] { (111, a.Center, 40), (222, b.Center, 55) }, lidas.Select(i => (i.Seed, i.Center, i.R)));
            // A catalogue file that does not exist loads as an empty list.
            Assert.Empty(IslandCatalog.Load(Path.Combine(pasta, "nenhum.txt")));
        }
        finally { Directory.Delete(pasta, true); }
    }

    [Fact]
    public void SimConfigExportaTudoQueApplyLe()
    {
        // Only mutable static float and int fields are collected; constants and readonly fields
        // cannot be set by Apply.
        var campos = typeof(SimConfig).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => !f.IsLiteral && !f.IsInitOnly && (f.FieldType == typeof(float) || f.FieldType == typeof(int))).ToList();
        // Original values are kept so finally can put every field back, even when an assert fails.
        var guardados = campos.ToDictionary(f => f, f => f.GetValue(null));
        try
        {
            var antes = SimConfig.Export();
            // Every exported key is raised by 7 and must read back raised by 7 within 0.001.
            SimConfig.Apply(antes.ToDictionary(kv => kv.Key, kv => kv.Value + 7f));
            var depois = SimConfig.Export();
            Assert.All(antes, kv => Assert.Equal(kv.Value + 7f, depois[kv.Key], 0.001f));
            // Every setting Apply takes is exported, so a saved tuning brings all of them back.
            foreach (var f in campos)
            {
                var v = f.GetValue(null);
                SimConfig.Apply(new Dictionary<string, float> { [f.Name] = Convert.ToSingle(v) + 3f });
                // A field counts only if Apply changed it by name; each such field must also
                // appear in Export, or a saved tuning would lose it.
                if (!Equals(f.GetValue(null), v)) Assert.True(depois.ContainsKey(f.Name), f.Name);
            }
        }
        finally
        {
            // Restores the exact boxed values captured before the test.
            foreach (var (f, v) in guardados) f.SetValue(null, v);
        }
    }
}
