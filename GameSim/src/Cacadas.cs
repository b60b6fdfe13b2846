using System;
using System.Collections.Generic;
using System.Linq;

namespace GameSim;

// A Caça: 3 ofertas; o alvo cai quando o covil é cumprido.
public static class Cacadas
{
    public const int Ofertas = 3;
    /// <summary>
    /// Payout adds 40 per whole km, truncated. Level 10 at 2500 m pays 90 + 220 + 2·40 = 390.
    /// </summary>
    public static int PagaDe(int nivel, float distM) => 90 + nivel * 22 + (int)(distM / 1000f) * 40;
    /// <summary>
    /// The 9 values must keep this order, because DeFloats reads them by position. A null hunt
    /// gives an empty array, which DeFloats turns back into null.
    /// </summary>
    public static double[] ParaFloats(Cacada c) => c == null
        ? Array.Empty<double>()
        : new double[] { (byte)c.Patrao, c.IlhaSemente, c.IlhaRaio, c.IlhaCentro.X, c.IlhaCentro.Y, c.IlhaCentro.Z, c.Nivel, c.Paga, c.Cumprida ? 1 : 0 };
    public static Cacada DeFloats(double[] f)
    {
        if (f == null || f.Length < 9) return null;
        // Rejects an unknown faction code before the cast, so a bad array gives null rather than
        // an invalid Patrao.
        if (!Enums.Vale<Faccao>((long)f[0])) return null;
        return new Cacada { Patrao=(Faccao)(byte)(int)f[0], IlhaSemente=(int)f[1], IlhaRaio=(int)f[2],
                            IlhaCentro=new System.Numerics.Vector3((float)f[3],(float)f[4],(float)f[5]), Nivel=(int)f[6], Paga=(int)f[7], Cumprida=f[8]>0.5 };
    }
    // Aceitar a i-ésima das 3 ofertas — o cliente aponta, o simulador monta as mesmas ofertas de novo.
    public static bool Aceita(SimWorld w, PlayerState p, int indice, System.Numerics.Vector3 de)
    {
        var of = new List<Cacada>();
        Monta(w.SementeDoMundo, de, p, of);
        // Fewer than 3 offers can exist, so the index is checked against the rebuilt list.
        if (indice < 0 || indice >= of.Count) return false;
        p.CacadaAtiva = of[indice];
        return true;
    }
    // As 3 ofertas — sorteadas entre os 8 covis mais perto (a partir de 700m).
    public static void Monta(int sementeDoMundo, System.Numerics.Vector3 de, PlayerState p, List<Cacada> saida)
    {
        saida.Clear();
        // Junta os covis de áreas crescentes até ter 3.
        var fichas = new List<FichaDeIlha>();
        var covis = new List<FichaDeIlha>();
        // Lairs closer than 700 m are never offered. The search widens until at least 3 lairs
        // qualify; otherwise it keeps the 36000 m result.
        foreach (float d in new[] { 6000f, 15000f, 36000f })
        {
            Arquipelago.NaArea(sementeDoMundo, de.X - d, de.Z - d, de.X + d, de.Z + d, fichas, false);
            covis.Clear();
            foreach (var f in fichas)
                if (f.Papel == PapelDaIlha.Covil && !(Dist2(f.Centro, de) < 700f * 700f))
                    covis.Add(f);
            if (covis.Count >= 3) break;
        }
        if (covis.Count == 0) return;
        covis.Sort((a, b) => Dist2(a.Centro, de).CompareTo(Dist2(b.Centro, de)));
        // Only the 8 nearest lairs are candidates.
        if (covis.Count > 8) covis.RemoveRange(8, covis.Count - 8);
        // Sementa pelo mundo + cela: as 3 ofertas de um ponto são as mesmas na volta.
        int celX = (int)MathF.Floor(de.X / 400f), celZ = (int)MathF.Floor(de.Z / 400f);
        // The cell is 400 m and uses Floor, so x = 850 gives cell 2 and x = -1 gives cell -1.
        var rng = new Rng(sementeDoMundo ^ (celX * 73856093) ^ (celZ * 19349663) ^ 51802);
        var usados = new List<int>();
        for (int t = 0; t < Ofertas && usados.Count < covis.Count; t++)
        {
            FichaDeIlha f = default;
            // After 24 draws that all hit already-used lairs, this offer slot is skipped, so the
            // output can hold fewer than 3.
            for (int tent = 0; tent < 24; tent++) { f = covis[(int)(rng.Next() % (uint)covis.Count)]; if (!usados.Contains(f.Semente)) break; }
            if (usados.Contains(f.Semente)) continue;
            usados.Add(f.Semente);
            int nivel = Chefes.NivelDoCovil(f.Semente, Mundo.NivelEm(f.Centro.X, f.Centro.Z));
            float dist = System.Numerics.Vector2.Distance(new System.Numerics.Vector2(f.Centro.X, f.Centro.Z), new System.Numerics.Vector2(de.X, de.Z));
            // Patrao is drawn after the lair pick. Changing the draw order changes every offer for
            // the same cell.
            saida.Add(new Cacada { Patrao = (Faccao)(byte)(rng.Next() % 5u), IlhaSemente = f.Semente, IlhaRaio = f.Raio,
                                   IlhaCentro = f.Centro, Nivel = nivel, Paga = PagaDe(nivel, dist) });
        }
    }
    // Distância ao quadrado no plano XZ.
    static float Dist2(System.Numerics.Vector3 a, System.Numerics.Vector3 b)
    {
        float dx = a.X - b.X, dz = a.Z - b.Z;
        return dx * dx + dz * dz;
    }

    // Se a Caça do jogador cumpriu, paga e zera.
    public static bool PagaSeCumpriu(SimWorld w, PlayerState p)
    {
        var c = p.CacadaAtiva; if (c == null) return false;
        if (!AlvoCaiu(w, c)) return false;
        p.Moedas += c.Paga;
        // Reputation rises only when the faction index fits the array. The gain is 1 + level/10,
        // so level 25 gives 3.
        if ((byte)c.Patrao < p.Reputacao.Length) p.Reputacao[(byte)c.Patrao] += 1 + c.Nivel / 10;
        p.CacadasFeitas++;
        p.CacadaAtiva = null;
        return true;
    }
    // O covil da ficha foi cumprido — nenhum chefe dele vivo e a ilha está no mundo.
    public static bool AlvoCaiu(SimWorld w, Cacada c)
    {
        // Any boss of that lair that is not dead blocks the payout.
        foreach (var ch in w.Chefes)
            if (ch.DoCovil && ch.SementeDaIlha == c.IlhaSemente && ch.Estado != EstadoChefe.Morto) return false;
        // The island must also be present in the world, or the hunt never counts as done.
        foreach (var i in w.Islands) if (i.Seed == c.IlhaSemente) return true;
        return false;
    }
}
