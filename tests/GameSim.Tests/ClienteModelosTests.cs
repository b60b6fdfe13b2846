/*
 * Checks that every generated voxel model a client draws has filled cells. A stone carries its ore
 * vein, and a smith's shack gains its sign. The hulls get a deck and a rail, and the brig is
 * bigger than the sloop. A shipyard plan survives its RLE round trip, becomes a custom ship, and
 * is refused without a wheel. Fixed seeds, 11 and 4, keep each generated model the same from run
 * to run.
 */
using GameSim;

namespace GameSim.Tests;

/// <summary>
/// The voxel models a client draws: plants, props, houses, the compass and the wheel, the hulls,
/// and the custom ship plans of the shipyard.
/// </summary>
public class ClienteModelosTests
{
    [Fact]
    public void PlantaDeCadaTipoTemCelulasEAPedraLevaOVeio()
    {
        foreach (var t in Enum.GetValues<TipoPlanta>())
            Assert.True(Planta.Gerar(t, 11).V.Preenchidos() > 0, t.ToString());
        var pedra = Planta.Gerar(TipoPlanta.Pedra, 11, Minerio.Ouro);
        Assert.Equal(Minerio.Ouro, pedra.Minerio);
        Assert.NotEmpty(pedra.Solidos());
        var v = pedra.V;
        // Scans the stone's whole box, from each origin up to origin plus size, for at least one
        // cell holding the gold vein block.
        bool veio = false;
        for (int x = v.X0; x < v.X0 + v.NX; x++)
            for (int y = v.Y0; y < v.Y0 + v.NY; y++)
                for (int z = v.Z0; z < v.Z0 + v.NZ; z++)
                    veio |= pedra.Get(x, y, z) == Minerios.Veio(Minerio.Ouro);
        Assert.True(veio);
    }

    [Fact]
    public void PropCasaBussolaETimaoTemCelulas()
    {
        foreach (var t in Enum.GetValues<TipoProp>())
            Assert.True(Prop.Gerar(t, 4).V.Preenchidos() > 0, t.ToString());
        foreach (var t in Enum.GetValues<TipoCasa>())
            Assert.NotEmpty(Construcao.Gerar(t, 4).Solidos());
        // The smith's shack carries his sign over the door; a plain house does not.
        Assert.True(Construcao.Gerar(TipoCasa.Casebre, 4, Papel.Ferreiro).V.Preenchidos() > Construcao.Gerar(TipoCasa.Casebre, 4).V.Preenchidos());
        foreach (var m in new[] { BussolaModelo.Caixa(), BussolaModelo.Rosa(), BussolaModelo.Agulha(), TimaoModelo.Roda(), TimaoModelo.Pedestal() })
            Assert.True(m.Preenchidos() > 0);
    }

    [Fact]
    public void CascoMontadoTemConvesEBordaEOBrigueEMaior()
    {
        // Counts solid cells over the hull's full bounding box.
        int Cheias(ShipHull h)
        {
            int n = 0;
            for (int x = h.X0; x < h.X0 + h.NX; x++)
                for (int y = h.Y0; y < h.Y0 + h.NY; y++)
                    for (int z = h.Z0; z < h.Z0 + h.NZ; z++)
                        if (h.Solido(x, y, z)) n++;
            return n;
        }
        // Returns the topmost solid block of a column, or Ar if the column is empty.
        BlocoNavio Topo(ShipHull h, int x, int z)
        {
            for (int y = h.Y0 + h.NY - 1; y >= h.Y0; y--)
                if (h.Solido(x, y, z)) return h.Get(x, y, z);
            return BlocoNavio.Ar;
        }
        var cheias = new Dictionary<ShipKind, int>();
        foreach (var k in new[] { ShipKind.Chalupa, ShipKind.Brigue })
        {
            var s = ShipSpec.Of(k);
            Assert.Equal(k, s.Kind);
            var h = ShipHull.Montar(s);
            // Amidships: deck planks on the centre line, the rail on top of the side.
            int lado = ShipHull.Cel(s.HalfWid - ShipHull.B / 2);
            Assert.Contains(Topo(h, 0, 1), new[] { BlocoNavio.Conves, BlocoNavio.ConvesEsc });
            Assert.Equal(BlocoNavio.Trave, Topo(h, lado, 1));
            Assert.Equal(BlocoNavio.Ar, Topo(h, lado + 2, 1));
            cheias[k] = Cheias(h);
        }
        Assert.True(cheias[ShipKind.Brigue] > cheias[ShipKind.Chalupa]);
    }

    [Fact]
    public void PlantaDeNavioValidaVaiEVoltaPeloRleEViraNavio()
    {
        var planta = Estaleiros.Preset(ShipKind.Chalupa);
        Assert.True(Estaleiros.Valida(planta, out var porque), porque);

        // The blocks and pieces are encoded and decoded separately. The block count must match,
        // and the pieces must come back in the same order with the same type and position.
        var lida = Estaleiros.DoRle(Estaleiros.Rle(planta), Estaleiros.PecasRle(planta));
        Assert.Equal(planta.ContaBlocos(), lida.ContaBlocos());
        Assert.Equal(planta.Pecas.Select(p => (p.Tipo, p.X, p.Y, p.Z)), lida.Pecas.Select(p => (p.Tipo, p.X, p.Y, p.Z)));
        Assert.True(Estaleiros.Valida(lida, out porque), porque);

        var navio = new ShipState(lida);
        Assert.Equal(ShipKind.Custom, navio.Spec.Kind);
        // A custom ship gets one sail per mast piece and half the plan's length as HalfLen.
        Assert.Equal(lida.Conta(TipoPeca.Mastro), navio.Sail.Length);
        Assert.Equal(lida.Comprimento / 2, navio.Spec.HalfLen);

        // A plan without its wheel does not go to sea; the starting boat does.
        lida.Pecas.RemoveAll(p => p.Tipo == TipoPeca.Timao);
        // Removing every wheel piece makes the plan invalid, with this exact reason.
        Assert.False(Estaleiros.Valida(lida, out porque));
        Assert.Equal("PRECISA DE 1 TIMAO", porque);
        Assert.True(Estaleiros.Valida(Estaleiros.Bote(), out porque), porque);
    }
}
