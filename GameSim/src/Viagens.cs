/*
 * Treasure-map voyages: the offers, rebuilt from the world seed and the place; the dig marks on the
 * islands around; the treasure dug up and carried to a port; and the entry fee each faction charges.
 */
using System.Numerics;

namespace GameSim;

/// <summary>
/// As viagens do mapa do tesouro: ofertas montadas de novo pela semente e pelo lugar, covas nas ilhas
/// em volta, o tesouro cavado e carregado até um porto, e a entrada que cada facção cobra.
/// </summary>
public static class Viagens
{
    /// <summary>Ofertas em cada cela de 400 m.</summary>
    public const int Ofertas = 3;
    /// <summary>As ilhas das covas ficam até este raio do ponto da oferta.</summary>
    public const float RaioDasOfertas = 3000f;
    /// <summary>A marca fica dentro desta fração do raio da ilha.</summary>
    public const float MarcaNoRaio = 0.6f;
    /// <summary>Cavar acha a cova a até 2,5 m no plano, o alcance da colheita.</summary>
    public const float RaioDaCova = 2.5f;
    /// <summary>Chão seco pra marca, como o dos bichos.</summary>
    public const float SoloSeco = 0.85f;
    /// <summary>Passos da marca até o centro da ilha, procurando chão seco.</summary>
    public const int PassosAteOCentro = 24;
    /// <summary>O tesouro avulso de bronze; cada grau acima vale o dobro.</summary>
    public const int PrecoDoBronze = 40;
    /// <summary>A entrada de uma facção: paga uma vez, abre as viagens que ela patrocina.</summary>
    public const int Entrada = 100;
    /// <summary>O sorteio do grau do tesouro soma até 0,9 e recua 0,4, como o grau da mata.</summary>
    const float SorteDoGrau = 0.9f, RecuoDoGrau = 0.4f;
    /// <summary>Covas de cada posto, na ordem de <see cref="PostoDeContrato"/>. Busca e Escavação
    /// ficam numa ilha só; Expedição e Lenda sorteiam a ilha de cada cova.</summary>
    static readonly int[] CovasDoPosto = { 1, 3, 3, 4 };
    const int SalDaGarrafa = 0x6A77;

    /// <summary>
    /// Levels 1..100 spread over the tiers, plus a roll that only moves it near a boundary: level 1
    /// is always Bronze, level 50 Ouro, level 70 Ouro or Joias. The bonus adds whole tiers, and the
    /// result stays in Bronze..Lenda.
    /// </summary>
    public static TipoTesouro TesouroDe(int nivel, uint sorteio, int bonus = 0)
    {
        float zona = (nivel - 1) / 99f;
        float sorte = (sorteio & 0xFFFFFF) / 16777216f;
        int grau = (int)MathF.Round(zona * (int)TipoTesouro.Lenda + sorte * SorteDoGrau - RecuoDoGrau) + bonus;
        return (TipoTesouro)Math.Clamp(grau, 0, (int)TipoTesouro.Lenda);
    }

    public static string Nome(TipoTesouro t) => t switch
    {
        TipoTesouro.Bronze => "BAU DE BRONZE",
        TipoTesouro.Prata  => "BAU DE PRATA",
        TipoTesouro.Ouro   => "BAU DE OURO",
        TipoTesouro.Joias  => "BAU DE JOIAS",
        TipoTesouro.Lenda  => "BAU DA LENDA",
        _                  => "",
    };

    /// <summary>O preço de um tesouro fora de contrato: 40, 80, 160, 320, 640.</summary>
    public static int PrecoAvulso(TipoTesouro t) => PrecoDoBronze << (int)t;

    /// <summary>
    /// Accepts offer <paramref name="indice"/> of those built around <paramref name="onde"/>. Refused
    /// at the contract ceiling, for a voyage already held, or when the patron's entry is unpaid.
    /// </summary>
    public static bool Aceita(SimWorld w, PlayerState p, int indice, Vector3 onde)
    {
        if (p.ContratosAbertos() >= PlayerState.TetoDeContratos) return false;
        var of = new List<Viagem>();
        // Sementa pelo mundo + cela de 400 m, como a Caça, e procura as ilhas em volta do meio da
        // cela: toda a cela tem as mesmas ofertas, e na volta são as mesmas.
        int celX = (int)MathF.Floor(onde.X / 400f), celZ = (int)MathF.Floor(onde.Z / 400f);
        var meio = new Vector3((celX + 0.5f) * 400f, 0f, (celZ + 0.5f) * 400f);
        Monta(w.SementeDoMundo, meio, w.SementeDoMundo ^ (celX * 73856093) ^ (celZ * 19349663), Ofertas, of);
        if (indice < 0 || indice >= of.Count) return false;
        var v = of[indice];
        if (p.PostoPago[(byte)v.Patrao] == 0) return false;
        return Recebe(p, v, out _);
    }

    /// <summary>A garrafa do recife: um mapa avulso, sorteado pelo ponto da garrafa, direto pro marujo.</summary>
    public static bool Avulsa(int sementeDoMundo, Vector3 onde, PlayerState p, out string porque)
    {
        porque = "";
        if (p.ContratosAbertos() >= PlayerState.TetoDeContratos) { porque = "MAPAS DEMAIS NA MAO"; return false; }
        var of = new List<Viagem>();
        Monta(sementeDoMundo, onde, sementeDoMundo ^ ((int)MathF.Floor(onde.X) * 73856093) ^ ((int)MathF.Floor(onde.Z) * 19349663) ^ SalDaGarrafa, 1, of);
        if (of.Count == 0) { porque = "A GARRAFA ESTA VAZIA"; return false; }
        return Recebe(p, of[0], out porque);
    }

    /// <summary>A viagem entra na lista; o mapa da primeira ilha vai pra mão, se estiver livre.</summary>
    static bool Recebe(PlayerState p, Viagem v, out string porque)
    {
        porque = "";
        foreach (var o in p.Viagens)
            if (o.MesmaQue(v)) { porque = "ESSE MAPA VOCE JA TEM"; return false; }
        p.Viagens.Add(v);
        if (!p.MaoOcupada)
        {
            p.MaoTipo = TipoItem.MapaDoTesouro;
            p.MaoSub = p.IlhasDosContratos().IndexOf(v.Covas[0].IlhaSemente);
        }
        return true;
    }

    /// <summary>
    /// Builds <paramref name="quantas"/> voyages on the islands (no reefs, no Mercador) within
    /// RaioDasOfertas of <paramref name="de"/>. Each draws patron, post, islands, marks and tiers
    /// in that order from <paramref name="sorteio"/>; pay per cova follows the highest level and the
    /// farthest island, as a hunt does.
    /// </summary>
    static void Monta(int sementeDoMundo, Vector3 de, int sorteio, int quantas, List<Viagem> saida)
    {
        saida.Clear();
        var fichas = new List<FichaDeIlha>();
        Arquipelago.EmVolta(sementeDoMundo, de, RaioDasOfertas, fichas);
        fichas.RemoveAll(f => f.Papel is PapelDaIlha.Recife or PapelDaIlha.Mercador);
        if (fichas.Count == 0) return;
        var rng = new Rng(sorteio ^ 70717);
        for (int t = 0; t < quantas; t++)
        {
            var v = new Viagem { Patrao = (Faccao)(byte)(rng.Next() % 5u), Posto = (PostoDeContrato)(byte)(rng.Next() % (uint)CovasDoPosto.Length) };
            bool umaIlha = v.Posto <= PostoDeContrato.Escavacao;
            var f = fichas[(int)(rng.Next() % (uint)fichas.Count)];
            float longe = 0f;
            for (int k = 0; k < CovasDoPosto[(int)v.Posto]; k++)
            {
                if (k > 0 && !umaIlha) f = fichas[(int)(rng.Next() % (uint)fichas.Count)];
                int nivel = Mundo.NivelEm(f.Centro.X, f.Centro.Z);
                v.Nivel = Math.Max(v.Nivel, nivel);
                longe = MathF.Max(longe, Vector2.Distance(new Vector2(f.Centro.X, f.Centro.Z), new Vector2(de.X, de.Z)));
                float ang = rng.Float() * MathF.Tau, dist = f.RaioM * MarcaNoRaio * rng.Float();
                // Y = 0 até a ilha existir: AjustaCovas põe a marca no chão.
                v.Covas.Add(new Cova
                {
                    IlhaSemente = f.Semente, IlhaRaio = f.Raio, IlhaCentro = f.Centro,
                    Marca = f.Centro + new Vector3(MathF.Sin(ang) * dist, 0f, MathF.Cos(ang) * dist),
                    Tesouro = TesouroDe(nivel, rng.Next(), v.Posto == PostoDeContrato.Lenda ? 1 : 0),
                });
            }
            v.PagaPorCova = Cacadas.PagaDe(v.Nivel, longe);
            saida.Add(v);
        }
    }

    /// <summary>
    /// Moves every cova of island <paramref name="il"/> onto dry ground: from the mark toward the
    /// centre, the first point with SoloAt above SoloSeco, at HeightAt. A mark already dry keeps
    /// its place, so running it again changes nothing.
    /// </summary>
    public static void AjustaCovas(Viagem v, Island il)
    {
        for (int i = 0; i < v.Covas.Count; i++)
        {
            var c = v.Covas[i];
            if (c.IlhaSemente != il.Seed) continue;
            c.IlhaCentro = il.Center; c.IlhaRaio = il.R;
            for (int passo = 0; passo <= PassosAteOCentro; passo++)
            {
                float t = passo / (float)PassosAteOCentro;
                float x = c.Marca.X + (il.Center.X - c.Marca.X) * t, z = c.Marca.Z + (il.Center.Z - c.Marca.Z) * t;
                if (il.SoloAt(x, z) <= SoloSeco) continue;
                c.Marca = new Vector3(x, il.HeightAt(x, z), z);
                break;
            }
            v.Covas[i] = c;
        }
    }

    /// <summary>
    /// Digs the nearest unfound cova within RaioDaCova (XZ) of <paramref name="onde"/>: it is marked
    /// found and its treasure drops on the mark, tagged with the map index of its island.
    /// </summary>
    public static bool Cava(SimWorld w, PlayerState p, Vector3 onde)
    {
        Viagem? achou = null; int qual = -1; float melhorD = RaioDaCova * RaioDaCova;
        foreach (var v in p.Viagens)
            for (int i = 0; i < v.Covas.Count; i++)
            {
                var c = v.Covas[i];
                if (c.Achada) continue;
                float dx = c.Marca.X - onde.X, dz = c.Marca.Z - onde.Z;
                if (dx * dx + dz * dz < melhorD) { melhorD = dx * dx + dz * dz; achou = v; qual = i; }
            }
        if (achou == null) return false;
        var cova = achou.Covas[qual];
        cova.Achada = true;
        achou.Covas[qual] = cova;
        var r = new Rng(cova.IlhaSemente ^ w.Tick);
        var pos = cova.Marca + new Vector3(0f, 0.4f, 0f);
        var it = Queda.Larga(w, pos, TipoItem.Tesouro, (byte)cova.Tesouro, 1, ref r);
        it.MapaDoTesouroSub = p.IlhasDosContratos().IndexOf(cova.IlhaSemente);
        w.Toca(IdSom.CavaAcerta, pos);
        return true;
    }

    /// <summary>
    /// Cashes the treasure in hand: a found, undelivered cova of the same tier pays its voyage's
    /// PagaPorCova, anything else its loose price; the boss bounty it carries is added. A voyage
    /// with every cova delivered closes and raises its patron's standing.
    /// </summary>
    public static bool Entrega(PlayerState p, out int paga, out string porque)
    {
        paga = 0; porque = "";
        if (p.CarregaTipo != TipoItem.Tesouro) { porque = "NENHUM TESOURO NAS MAOS"; return false; }
        var t = (TipoTesouro)p.CarregaSub;
        paga = PrecoAvulso(t);
        foreach (var v in p.Viagens)
        {
            int i = v.Covas.FindIndex(c => c.Achada && !c.Entregue && c.Tesouro == t);
            if (i < 0) continue;
            var cova = v.Covas[i];
            cova.Entregue = true;
            v.Covas[i] = cova;
            paga = v.PagaPorCova;
            if (v.Fechada)
            {
                p.Viagens.Remove(v);
                p.ContratosFechados++;
                // The gain is 1 + level/10, as a hunt's.
                p.Reputacao[(byte)v.Patrao] += 1 + v.Nivel / 10;
            }
            break;
        }
        paga += p.CarregaPaga;
        p.Moedas += paga;
        Carga.Solta(p);
        return true;
    }

    /// <summary>Pays the entry of faction <paramref name="f"/> once; PostoPago holds 1 from then on.</summary>
    public static bool PagaEntrada(PlayerState p, Faccao f, out string porque)
    {
        porque = "";
        if (p.PostoPago[(byte)f] != 0) { porque = "A ENTRADA JA ESTA PAGA"; return false; }
        if (p.Moedas < Entrada) { porque = $"A ENTRADA CUSTA {Entrada} MOEDAS"; return false; }
        p.Moedas -= Entrada;
        p.PostoPago[(byte)f] = 1;
        return true;
    }

    /// <summary>
    /// [Patrao, Posto, Nivel, PagaPorCova, n], then 11 values per cova: IlhaSemente, IlhaRaio,
    /// IlhaCentro X Y Z, Marca X Y Z, Tesouro, Achada, Entregue. DeFloats reads them by position.
    /// </summary>
    public static double[] ParaFloats(Viagem v)
    {
        var f = new List<double> { (byte)v.Patrao, (byte)v.Posto, v.Nivel, v.PagaPorCova, v.Covas.Count };
        foreach (var c in v.Covas)
            f.AddRange(new double[] { c.IlhaSemente, c.IlhaRaio, c.IlhaCentro.X, c.IlhaCentro.Y, c.IlhaCentro.Z,
                                      c.Marca.X, c.Marca.Y, c.Marca.Z, (byte)c.Tesouro, c.Achada ? 1 : 0, c.Entregue ? 1 : 0 });
        return f.ToArray();
    }

    /// <summary>Null for a short array, a cova count that does not fit, or an unknown enum code.</summary>
    public static Viagem? DeFloats(double[] f)
    {
        if (f == null || f.Length < 5) return null;
        if (!Enums.Vale<Faccao>((long)f[0]) || !Enums.Vale<PostoDeContrato>((long)f[1])) return null;
        int n = (int)f[4];
        if (n < 0 || n > (f.Length - 5) / 11) return null;
        var v = new Viagem { Patrao = (Faccao)(byte)f[0], Posto = (PostoDeContrato)(byte)f[1], Nivel = (int)f[2], PagaPorCova = (int)f[3] };
        for (int k = 5; k < 5 + 11 * n; k += 11)
        {
            if (!Enums.Vale<TipoTesouro>((long)f[k + 8])) return null;
            v.Covas.Add(new Cova
            {
                IlhaSemente = (int)f[k], IlhaRaio = (int)f[k + 1],
                IlhaCentro = new Vector3((float)f[k + 2], (float)f[k + 3], (float)f[k + 4]),
                Marca = new Vector3((float)f[k + 5], (float)f[k + 6], (float)f[k + 7]),
                Tesouro = (TipoTesouro)(byte)f[k + 8], Achada = f[k + 9] > 0.5, Entregue = f[k + 10] > 0.5,
            });
        }
        return v;
    }
}
