using System.Numerics;

namespace GameSim;

/// <summary>O que foi mexido no mundo, em memória. A chave é a SEMENTE da ilha, assim o que foi feito
/// nela sobrevive a ela sumir e voltar.</summary>
public sealed class LivroDoMundo
{
    /// <summary>
    /// Deaths are kept by position, not by seed. DaIlha matches them to an island by distance.
    /// </summary>
    private readonly List<(float X, float Z, int Volta)> _mortos = new();
    private readonly Dictionary<int, List<(Vector3 Pos, int Volta)>> _colhido = new();
    // Acampamentos de pirata limpos — chave = `Assalto.Chave(ilhaSemente, campSemente)`.
    private readonly HashSet<long> _acampamentos = new();
    // Postos cujo pirata está no fundo — o valor é o tick em que ele volta.
    private readonly Dictionary<int, int> _piratasAoFundo = new();

    /// <summary>Os mortos (X, Z, volta) ainda mortos — lista somente-leitura.</summary>
    public IReadOnlyList<(float X, float Z, int Volta)> Mortos => _mortos;

    /// <summary>O que foi COLHIDO de cada ilha (ponto e tick em que volta), pela semente dela.</summary>
    public IReadOnlyDictionary<int, List<(Vector3 Pos, int Volta)>> Colhido => _colhido;

    /// <summary>As chaves dos acampamentos limpos.</summary>
    public IReadOnlyCollection<long> Acampamentos => _acampamentos;

    /// <summary>Os postos com pirata no fundo e o tick em que cada um volta.</summary>
    public IReadOnlyDictionary<int, int> PiratasAoFundo => _piratasAoFundo;

    /// <summary>Se o pirata desse posto ainda está no fundo nesse tick.</summary>
    public bool PirataAindaAfundado(int posto, int tickAgora)
        => _piratasAoFundo.TryGetValue(posto, out int until) && tickAgora < until;

    // --- piratas no fundo ---
    public static int TicksAteOutroPirata => (int)(SimConfig.PirataMinutosAteVoltar * 60f * 60f);
    /// <summary>
    /// Post 0 is ignored. An existing entry is overwritten, restarting the wait. The wait is
    /// minutes × 60 × 60 ticks, so 2 minutes is 7200 ticks.
    /// </summary>
    public void PoeOPirataNoFundo(int posto, int tickAgora)
    {
        if (posto == 0) return;
        _piratasAoFundo[posto] = tickAgora + TicksAteOutroPirata;
    }
    public void PoeOPirataNoFundoPorFaltar(int posto, int faltam, int tickAgora)
    {
        // With faltam <= 0 nothing is written, and any earlier entry stays.
        if (posto == 0 || faltam <= 0) return;
        _piratasAoFundo[posto] = tickAgora + faltam;
    }
    public void EsqueceOsPiratas() => _piratasAoFundo.Clear();

    // --- acampamentos de pirata ---
    /// <summary>Se o acampamento dessa ilha já foi limpo.</summary>
    public bool AcampamentoLimpo(int ilhaSemente, int campSemente) => _acampamentos.Contains(Assalto.Chave(ilhaSemente, campSemente));

    /// <summary>Marca o acampamento dessa ilha como limpo.</summary>
    public void LimpaOAcampamento(int ilhaSemente, int campSemente) => _acampamentos.Add(Assalto.Chave(ilhaSemente, campSemente));
    /// <summary>Marca como limpo o acampamento de uma chave já pronta.</summary>
    public void PoeAcampamento(long chave) => _acampamentos.Add(chave);
    public void EsqueceOsAcampamentos() => _acampamentos.Clear();

    /// <summary>Zera os mortos, o colhido e os acampamentos.</summary>
    public void Limpa()
    {
        // The sunk pirates survive this; EsqueceOsPiratas clears them separately.
        _mortos.Clear();
        _colhido.Clear();
        _acampamentos.Clear();
    }

    /// <summary>Anota um morto. O número é o tick em que ele volta.</summary>
    public void PoeMorto(float x, float z, int volta) => _mortos.Add((x, z, volta));

    public void PoeColhido(int seed, Vector3 p, int volta)
    {
        // Creates the seed's list on its first harvest.
        if (!_colhido.TryGetValue(seed, out var l)) _colhido[seed] = l = new();
        l!.Add((p, volta));
    }

    private static bool DaIlha(Island il, float x, float z)
    {   // dentro do raio da ilha mais uma folga
        float jan = il.Radius + 80f;
        float dx = x - il.Center.X, dz = z - il.Center.Z;
        return dx * dx + dz * dz < jan * jan;
    }

    /// <summary>Guarda o estado de uma ilha que está saindo: o que foi colhido nela e os esqueletos
    /// mortos da casa dela.</summary>
    public void Anota(Island il, List<Esqueleto> esqueletos)
    {
        // Replaces, never merges, what the book had for this seed. The list is copied, so later
        // changes to il.Colhidos do not reach the book.
        if (il.Colhidos.Count > 0)
        {
            var list = new List<(Vector3 Pos, int Volta)>(il.Colhidos.Count);
            foreach (var c in il.Colhidos) list.Add(c);
            _colhido[il.Seed] = list;
        }
        else _colhido.Remove(il.Seed);
        // a chave antiga era a semente passada por float; se ela difere, sai
        int via = (int)(float)il.Seed;
        if (via != il.Seed) _colhido.Remove(via);
        // Every death in the window is dropped and then rebuilt from the current skeletons. A
        // skeleton alive again therefore leaves no record.
        _mortos.RemoveAll(m => DaIlha(il, m.X, m.Z));
        foreach (var e in esqueletos)
        {
            // Tower and ship skeletons are never recorded here.
            if (e.Estado == EstadoEsq.Morto && e.AndarDaTorre < 0 && e.Navio == null && DaIlha(il, e.Home.X, e.Home.Z))
                _mortos.Add((e.Home.X, e.Home.Z, e.RespawnAtTick));
        }
    }

    /// <summary>Devolve a uma ilha que está voltando o que o livro sabe dela: o colhido que ainda não
    /// voltou e os esqueletos ainda mortos.</summary>
    public void Aplica(Island il, List<Esqueleto> esqueletos, int tickAgora)
    {
        if (!_colhido.TryGetValue(il.Seed, out var colhidos))
            _colhido.TryGetValue((int)(float)il.Seed, out colhidos);   // a chave antiga
        if (colhidos != null && colhidos.Count > 0)
        {
            // This trims the list stored in the book itself, not a copy.
            colhidos.RemoveAll(c => c.Volta <= tickAgora);
            il.RestauraColhidos(colhidos);
        }
        foreach (var (x, z, volta) in _mortos)
        {
            foreach (var e in esqueletos)
            {
                // A record matches within 0.3 on each axis. It kills at most one skeleton that is
                // not already dead, so two records at one spot hit two skeletons.
                if (e.AndarDaTorre >= 0 || e.Estado == EstadoEsq.Morto || MathF.Abs(e.Home.X - x) > 0.3f || MathF.Abs(e.Home.Z - z) > 0.3f) continue;
                e.Estado = EstadoEsq.Morto;
                e.Vida = 0f;
                e.RespawnAtTick = volta;
                break;
            }
        }
    }
}
