/*
 * Builds the cradle island once as the server does and checks its terrain: solid ground at the
 * port square, sea at the grid corner, nothing beyond the grid. Also checked are the paved square,
 * trees that stand on the ground and block bodies, and cave mouths that are dug out with floor and
 * ceiling. The fixture's world also holds the seeded combat and fauna, which CabeUmCorpo consults.
 */
using System.Numerics;
using GameSim;

namespace GameSim.Tests;

/// <summary>O berço montado como o servidor monta: ficha, ilha, Combate.Semear e Fauna.Semear.</summary>
public sealed class BercoMontado
{
    /// <summary>
    /// Fixed world seed, so every run builds the same cradle island.
    /// </summary>
    public const int SementeDoMundo = 12345;
    public readonly SimWorld W = new() { SementeDoMundo = SementeDoMundo };
    public readonly FichaDeIlha Ficha;
    public readonly Island Berco;

    public BercoMontado()
    {
        // The world shape must be applied before the ficha and island are built from it.
        Mundo.Aplica(FormaDoMundo.DoSimConfig());
        Ficha = Arquipelago.FichaDoBerco(SementeDoMundo);
        // The island's grid is generated from the ficha's seed, centre, radius and role plus the
        // world seed.
        Berco = new Island(Ficha.Semente, Ficha.Centro, Ficha.Raio, Ficha.Papel, SementeDoMundo);
        W.Islands.Add(Berco);
        // Combat and fauna are seeded after the island is added, in the server's order.
        Combate.Semear(W, Berco);
        Fauna.Semear(W, Berco);
    }
}

/// <summary>
/// xUnit builds BercoMontado once and shares it across these tests, so the tests must not modify
/// it.
/// </summary>
public class IslandTests : IClassFixture<BercoMontado>
{
    readonly BercoMontado _m;
    public IslandTests(BercoMontado m) => _m = m;

    [Fact]
    public void ChaoNaTerraAguaNaBordaENadaForaDaGrade()
    {
        var il = _m.Berco;
        var praca = il.Porto!.Centro;
        // The port square stands above the terrain limit.
        Assert.True(il.SoloAt(praca.X, praca.Z) > SimWorld.LimiteDoTerreno);
        // O canto da grade é mar; um passo além da grade não é ilha.
        var canto = il.CellWorld(0, 0);
        Assert.True(il.SoloAt(canto.X, canto.Z) < 0f);
        // Outside the grid both SoloAt and HeightAt return float.MinValue, and nothing there is
        // solid even far below.
        Assert.Equal(float.MinValue, il.SoloAt(canto.X - 1f, canto.Z));
        Assert.Equal(float.MinValue, il.HeightAt(canto.X - 1f, canto.Z));
        Assert.False(il.SolidoEm(canto.X - 1f, -20f, canto.Z));
    }

    [Fact]
    public void OBercoTemPortoComPracaCalcadaENascedouro()
    {
        var il = _m.Berco;
        var porto = Assert.IsType<Porto>(il.Porto);
        var (cx, cz) = il.ToCell(porto.Centro.X, porto.Centro.Z);
        // The column at the port centre tops out at the plateau level, and that top block is
        // paving.
        Assert.Equal(porto.NivelPlato, il.TopBlock(cx, cz));
        Assert.Equal(Bloco.Calcada, il.GetBlock(cx, porto.NivelPlato, cz));
        // O ponto de nascer do servidor: 2 m ao lado do centro, no chão da praça.
        Assert.Equal(porto.Centro.Y, il.HeightAt(porto.Centro.X + 2f, porto.Centro.Z + 2f));
    }

    [Fact]
    public void AsArvoresNascemNoChaoEBarramOCaminho()
    {
        var il = _m.Berco;
        var arvore = il.Plantios.First(p => p.EhArvore);
        // A tree's position sits exactly at the ground height of its column.
        Assert.Equal(il.HeightAt(arvore.Pos.X, arvore.Pos.Z), arvore.Pos.Y);
        var caixas = new List<Aabb>();
        il.SolidosVegPerto(arvore.Pos.X, arvore.Pos.Z, caixas, arvore.Pos.Y, arvore.Pos.Y + 1f);
        // Collision boxes near the trunk overlap a 0.3 m circle at its base, so the tree blocks
        // walking.
        Assert.Contains(caixas, c => c.OverlapsCircleXZ(arvore.Pos, 0.3f));
        // A body cannot fit at the tree's position.
        Assert.False(Combate.CabeUmCorpo(_m.W, arvore.Pos));
        // From grade 3 on the trunk changes block and still bars the way.
        Assert.Contains(Arvore.Gerar(arvore.Arvore, 0, 3).Solidos(), c => c.OverlapsCircleXZ(Vector3.Zero, 0.3f) && c.Min.Y < 1f);
    }

    [Fact]
    public void ACavernaTemBocaCavadaEChaoComTeto()
    {
        var il = _m.Berco;
        Assert.NotEmpty(il.Bocas);
        // Every cave mouth is dug out.
        Assert.All(il.Bocas, b => Assert.True(il.Escavada(b.X, b.Z)));
        var chao = il.ChaoCaverna[0];
        // Two metres above the first cave floor point there is still rock, so the floor is under a
        // ceiling.
        Assert.True(il.RochaAcima(chao.X, chao.Z, chao.Y + 2f));
        Assert.True(il.SolidoEm(chao.X, chao.Y - 0.25f, chao.Z));
        // Just below the floor is solid and just above is open, so the floor lies between those
        // two heights.
        Assert.False(il.SolidoEm(chao.X, chao.Y + 0.25f, chao.Z));
    }
}
