using System.Numerics;
using GameSim;

namespace GameSim.Tests;

/// <summary>
/// Mundo is process-wide: tests that read the world's shape (islands, levels, the archipelago)
/// join this collection and run apart from the tests running in parallel.
/// </summary>
[CollectionDefinition(nameof(MundoDeTeste), DisableParallelization = true)]
public sealed class ColecaoDoMundo { }

/// <summary>
/// The world as Server/src/Server/Servidor.cs builds it: the shape from SimConfig, the ocean
/// and the cradle island of the world seed.
/// </summary>
public static class MundoDeTeste
{
    public const int Semente = 140140;

    static readonly Lazy<Island> _berco = new(NovoBerco);

    /// <summary>The cradle island, built once and shared: for tests that only read it.</summary>
    public static Island Berco => _berco.Value;

    /// <summary>A cradle island of its own, for a test that harvests or changes it.</summary>
    public static Island NovoBerco()
    {
        Mundo.Aplica(FormaDoMundo.DoSimConfig());
        var f = Arquipelago.FichaDoBerco(Semente);
        return new Island(f.Semente, f.Centro, f.Raio, f.Papel, Semente);
    }

    /// <summary>A world as the server opens it, with <paramref name="berco"/> (the shared cradle
    /// when none is given) as its only island.</summary>
    public static SimWorld Servidor(Island? berco = null)
    {
        var forma = FormaDoMundo.DoSimConfig();
        Mundo.Aplica(in forma);
        var w = new SimWorld { SementeDoMundo = Semente, Forma = forma, GroundY = -1000f, KillY = float.MinValue };
        w.ConfigureOcean(Semente, OceanPreset.Normal, 0f);
        w.Islands.Add(berco ?? Berco);
        return w;
    }

    /// <summary>A player added where FindSpawnPoint puts one (beside the cradle's port, 0.6 above
    /// the ground), outfitted as a new account is (Vocacoes.Embarca).</summary>
    public static PlayerState Marujo(SimWorld w, Vocacao v = Vocacao.Espadachim)
    {
        var il = w.Islands[0];
        var cais = il.Porto is Porto porto ? porto.Centro + new Vector3(2f, 0f, 2f) : il.Center;
        int id = 1;
        while (w.Players.ContainsKey(id)) id++;
        var p = w.AddPlayer(id, new Vector3(cais.X, il.HeightAt(cais.X, cais.Z) + 0.6f, cais.Z));
        Vocacoes.Embarca(p, v);
        return p;
    }

    /// <summary>A request through the server's path (Pedidos.Aplica): the result and the reason.</summary>
    public static (bool Ok, string Porque) Pede(SimWorld w, PlayerState p, TipoPedido tipo, int a = 0, int b = 0, Vector3 onde = default)
    {
        bool ok = Pedidos.Aplica(w, p, new PedidoDoMarujo(tipo, a, b, onde), out var porque);
        return (ok, porque);
    }
}
