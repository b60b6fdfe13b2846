using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using GameSim;

namespace GameSim;

/// <summary>
/// As ilhas vivas em volta dos focos: faz nascer, em segundo plano, a ilha mais perto que ainda não está
/// no mundo, e despeja as mais longe quando o custo passa do teto ou quando saem do raio de despejo.
/// </summary>
public sealed class Residencia
{
    /// <summary>
    /// The search radius for new islands. It is kept below RaioDeDespejo, so an island that has
    /// just spawned is not out of range unless a focus moves about 1200 further away.
    /// </summary>
    public float Raio = 2600f;
    public float TetoMB = TetoPadrao();

    /// <summary>Oito décimos do teto padrão.</summary>
    public static float TetoDividido() => TetoPadrao() * 0.8f;

    public const float CustoMedioDaIlhaMB = 20.1f;

    /// <summary>O teto escolhido, se houver; senão 35 MB por giga da máquina, entre 200 MB e 800 MB.</summary>
    public static float TetoPadrao()
    {
        if (TetoEscolhidoMB > 0f) return TetoEscolhidoMB;
        // For example, 16 GB gives 560 MB, 4 GB gives 140 and is raised to 200, and 32 GB gives
        // 1120 and is capped at 800.
        double gb = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024.0 * 1024 * 1024);
        // A reading of 0.5 GB or less is treated as 8 GB, which gives 280 MB.
        if (gb <= 0.5) gb = 8.0;
        return Math.Clamp((float)(gb * 35.0), 200f, 800f);
    }

    /// <summary>A memória que a máquina tem, em gigas, ou 8 se o GC não souber ler a RAM.</summary>
    public static double GigasDaMaquina()
    {
        double def = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024.0 * 1024 * 1024);
        return def <= 0.5 ? 8.0 : def;
    }

    /// <summary>O teto escolhido, em megabytes; 0 = o padrão desta máquina.</summary>
    public static float TetoEscolhidoMB;
    public float RaioDoRecife = 700f;
    public int SementeDoMundo;
    /// <summary>
    /// True while an island is being built in the background. Only one build runs at a time.
    /// </summary>
    public bool Ocupada => _nascendo != null;

    private Task<Island>? _nascendo;

    /// <summary>Avisado quando uma ilha vai ser despejada.</summary>
    public Action<Island>? AoSair;

    /// <summary>Avisado quando uma ilha nasce e entra no mundo.</summary>
    public Action<Island>? AoNascer;

    /// <summary>Quantas ilhas há em volta do Berço e quanto pesam — sem criar nenhuma (a ficha, não a ilha).</summary>
    public static (int n, float mb) CensoDoBerco(int semente, float raio = 2600f)
    {
        var caidas = new List<FichaDeIlha>();
        Arquipelago.EmVolta(semente, Mundo.Berco, raio, caidas, true);
        float mb = 0;
        foreach (var f in caidas) mb += f.CustoMB;
        return (caidas.Count, mb);
    }

    public void Passo(SimWorld w, IReadOnlyList<Vector3> focos)
    {
        // Without any focus, nothing spawns and nothing is evicted.
        if (focos.Count == 0) return;

        // A ilha que terminou de nascer entra, se ainda não houver outra com a mesma semente.
        if (_nascendo != null && _nascendo.IsCompleted)
        {
            var feita = _nascendo;
            // The field is cleared before the result is checked. A faulted build is then simply
            // dropped, and the next step can start another.
            _nascendo = null;
            if (feita.IsCompletedSuccessfully)
            {
                var ilha = feita.Result;
                bool ja = false;
                // A duplicate seed is discarded, so each seed appears at most once in w.Islands.
                foreach (var il in w.Islands) if (il.Seed == ilha.Seed) { ja = true; break; }
                if (!ja)
                {
                    w.Islands.Add(ilha);
                    AoNascer?.Invoke(ilha);
                }
            }
        }

        // Soma de cada ilha viva, e quais estão perto de algum foco.
        float totalMB = 0;
        var perto = new HashSet<int>();
        foreach (var il in w.Islands)
        {
            totalMB += CustoMB(il);
            foreach (var f in focos)
            {
                // An island counts as near when a focus is inside its radius plus 40 on the XZ
                // plane. Near islands are never evicted.
                float folga = il.Radius + 40f;
                if (Dist2(il.Center, f) < folga * folga) { perto.Add(il.Seed); break; }
            }
        }
        // A maior distância, ao foco mais perto, entre as ilhas que não estão perto.
        float maisLonge = -1;
        foreach (var il in w.Islands)
        {
            if (perto.Contains(il.Seed)) continue;
            float mais = float.MaxValue;
            foreach (var f in focos) mais = MathF.Min(mais, Dist2(il.Center, f));
            if (mais > maisLonge) maisLonge = mais;
        }

        // Uma vaga por vez: a ficha mais perto de um foco que ainda não está no mundo.
        if (_nascendo == null)
        {
            FichaDeIlha? melhor = null;
            float melhorD = float.MaxValue;
            foreach (var f in focos)
            {
                Arquipelago.EmVolta(w.SementeDoMundo, new Vector3(f.X, 0, f.Z), Raio, _perto, true);
                foreach (var f2 in _perto)
                {
                    bool ja = false;
                    foreach (var il in w.Islands) if (il.Seed == f2.Semente) { ja = true; break; }
                    if (ja) continue;
                    float d = Dist2(f2.Centro, f);
                    // O recife só conta dentro do raio dele.
                    if (f2.Papel == PapelDaIlha.Recife && d > RaioDoRecife * RaioDoRecife) continue;
                    if (d < melhorD) { melhorD = d; melhor = f2; }
                }
            }
            if (melhor.HasValue)
            {
                var ficha = melhor.Value;
                bool cabe = totalMB + ficha.CustoMB <= TetoMB;
                bool maisPerto = melhorD < maisLonge;
                bool naMira = false;
                foreach (var f in focos)
                {
                    float r = ficha.RaioM + 40f;
                    if (Dist2(ficha.Centro, f) < r * r) { naMira = true; break; }
                }
                // An island may spawn over the cap when it is closer than the farthest non-near
                // island or when a focus lies over it. The eviction loop below then brings the
                // total back down.
                if (cabe || maisPerto || naMira)
                {
                    int semente = ficha.Semente;
                    Vector3 centro = ficha.Centro;
                    int raio = ficha.Raio;
                    PapelDaIlha papel = ficha.Papel;
                    int nivel = Mundo.NivelEm(centro.X, centro.Z);
                    int sementeDoMundo = SementeDoMundo;
                    // Values are copied into locals and the level is read on this thread, so the
                    // background build does not touch the ficha or the fields of this object.
                    _nascendo = Task.Run(() => new Island(semente, centro, raio, papel, sementeDoMundo) { NivelExtra = nivel });
                }
            }
        }

        // Vai embora a mais longe de todo foco, enquanto estiver fora do raio de despejo ou o total passar do teto.
        float total = totalMB;
        // The last island is never evicted. The in-flight build is not counted in the total.
        while (w.Islands.Count > 1)
        {
            Island candidato = null;
            float piorMelhor = -1f;
            foreach (var il in w.Islands)
            {
                if (perto.Contains(il.Seed)) continue;
                float d = float.MaxValue;
                foreach (var f in focos) d = MathF.Min(d, Dist2(il.Center, f));
                if (d > piorMelhor) { piorMelhor = d; candidato = il; }
            }
            bool fora = candidato != null && piorMelhor > RaioDeDespejo * RaioDeDespejo;
            // The loop stops once every remaining island is near, or once the farthest island is
            // inside the range and the total fits the cap.
            if (candidato == null || (!fora && total <= TetoMB)) break;
            total -= CustoMB(candidato);
            // Listeners are told while the island is still in w.Islands.
            AoSair?.Invoke(candidato);
            Despeja(w, candidato);
        }
    }

    private readonly List<FichaDeIlha> _perto = new();
    public float RaioDeDespejo = 3800f;
    private static float Dist2(Vector3 a, Vector3 b) { float dx = a.X - b.X, dz = a.Z - b.Z; return dx * dx + dz * dz; }
    /// <summary>Quanto esta ilha custa em megabytes: o lado em células ao quadrado, 104 bytes cada.</summary>
    public static float CustoMB(Island il)
    {
        long lado = il.Lado;
        // Computed with long to avoid int overflow. For example, a side of 512 gives 512² × 104 =
        // 27,262,976 bytes, which is 26 MB.
        return lado * lado * 104L / (1024f * 1024f);
    }

    private static void Despeja(SimWorld w, Island il)
    {
        // The clearing radius is wider than the margin of 40 used for nearness. Items on the ship
        // are kept.
        float r = il.Radius + 60;
        // Tudo o que estava na ilha sai com ela; o que está no navio fica.
        w.Bichos.RemoveAll(b => Dist2(b.Pos, il.Center) < r * r);
        w.Esqueletos.RemoveAll(b => Dist2(b.Pos, il.Center) < r * r);
        w.Chefes.RemoveAll(c => Dist2(c.Pos, il.Center) < r * r);
        w.NoChao.RemoveAll(i => !i.NoNavio && Dist2(i.Pos, il.Center) < r * r);
        w.Islands.Remove(il);
    }
}
