/*
 * Places hostile skeleton crews on islands and runs the fighting between them and players. Semear
 * picks standing spots for each crew with ChaoPerto, CabeDePe and LivreDeSolidos, and Ficheia
 * rolls each skeleton's level and stats. Each step, Tick first runs every player's ring, bow or
 * sword input, then wakes, moves and attacks with each skeleton, then lets bosses act, and last
 * pushes overlapping bodies apart in Separa. TickFlechas and TickCravadas move flying and stuck
 * arrows as separate steps. The shared lists w.SolidosIA and w.SolidosChao are cleared and
 * refilled inside each helper that reads them, so their contents only mean something during that
 * one call.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

public static class Combate
{
    /// <summary>
    /// SabreDur is the base length of a sword swing in seconds, and SabreHitT is the moment inside
    /// it when the blow lands. TickJogador keeps their ratio at any swing speed: with AtaqueDur
    /// 0.42 the hit comes at 0.16, and with a 0.28 swing it comes at 0.28 × 0.16 / 0.42 ≈ 0.107.
    /// </summary>
    public const float SabreDur = 0.42f;
    public const float SabreHitT = 0.16f;
    /// <summary>
    /// Besides sword reach, this value multiplies damage on every critical hit in this code (×1.8).
    /// It is also the height band in which hostile arrows strike a player and the ground probe
    /// depth for cave guards.
    /// </summary>
    public const float SabreAlcance = 1.8f;
    /// <summary>
    /// Chase speed in units per second, before the class multiplier. A slowed skeleton chases at
    /// 22% of it. Semear also uses it as the spread of camp spawn offsets, from 1.6 to 5.0.
    /// </summary>
    public const float EsqVel = 3.4f;
    /// <summary>
    /// Sight radius. A patrolling skeleton starts chasing inside 13 (19.5 for ranged classes). A
    /// chasing one gives up beyond 13 × 1.6 = 20.8 for melee or 13 × AlcanceVert = 28.6 for ranged.
    /// The gap stops it from flipping state at the edge.
    /// </summary>
    public const float EsqVer = 13.0f;
    /// <summary>
    /// Telegrafo is also reused elsewhere: arrows fall at 0.55 of gravity, spawn 0.55 ahead along
    /// the aim, and it sets the random span of patrol ring radii.
    /// </summary>
    public const float Telegrafo = 0.55f;
    /// <summary>
    /// A skeleton that is not on a ship or tower floor only runs its AI while some player stands
    /// within 78 horizontally of its Home. Its respawn also waits for this.
    /// </summary>
    public const float RaioDeVigilia = 78f;
    private const float RaioCorpo = 0.36f;

    /// <summary>
    /// Stuck arrows are capped at 80, and Crava drops the oldest when a new one arrives at the cap.
    /// Each one expires CravadaDura ticks after landing unless it is picked up first.
    /// </summary>
    public const int CravadasMax = 80;
    public const int CravadaDura = 10800;
    public const float AlturaDoPunho = 0.86f;

    /// <summary>
    /// Burn and freeze times in seconds. Marca resets them on every marking hit, so repeated hits
    /// keep the effect going instead of adding time.
    /// </summary>
    public const float QueimaDura = 4f;
    public const float GeloDura = 3f;
    /// <summary>
    /// The highest rise a skeleton may step onto in MoveEsqueleto. It also stretches the ranged
    /// give-up distance and scales freeze strength.
    /// </summary>
    public const float AlcanceVert = 2.2f;
    /// <summary>
    /// A skeleton with a PisoPreso floor may not move to ground more than 2 above or below it,
    /// which keeps tower guards on their own storey.
    /// </summary>
    private const float FaixaDoAndar = 2f;

    public const float RaioCorpoPub = RaioCorpo;

    public static int RespawnTicks => (int)(SimConfig.RespawnEsqueletoSeg * OceanClock.TickRate);

    /// <summary>
    /// Kill XP grows by 5 per level: a level 3 skeleton gives 10 + 15 = 25.
    /// </summary>
    public static int XpDe(Esqueleto e) => 10 + e.Nivel * 5;

    private static readonly float[] SabreDano = { 18f, 18f, 28f };

    public static void Semear(SimWorld w, Island ilha)
    {
        // Every random choice below draws in order from this one generator. Adding or reordering
        // draws moves every later skeleton and changes its stats.
        var r = new Rng(ilha.Seed ^ 0xDEAD);

        // Lair islands get only their bosses; no crews, guards, camps, patrols or Temperos.
        if (ilha.Papel == PapelDaIlha.Covil)
        {
            Chefes.Semear(w, ilha);
            return;
        }

        int nav = 0;
        foreach (var boca in ilha.Bocas)
        {
            // Crews per island are capped by island size. R ≥ 380 allows 5, R ≥ 250 allows 4,
            // smaller islands 3, plus 2 with the cemetery trait. Mouths skipped for lying within
            // the port radius plus 30 do not use up a slot.
            int maxNav = ilha.R >= 380 ? 5 : ilha.R >= 250 ? 4 : 3;
            if (ilha.Tem(Tempero.Cemiterio)) maxNav += 2;
            if (nav >= maxNav) break;
            var prt = ilha.Porto;
            if (prt != null)
            {
                float rx = prt.Centro.X - boca.X, rz = prt.Centro.Z - boca.Z;
                float minhaBorda = prt.RaioUrbano + 30f;
                if (rx * rx + rz * rz < minhaBorda * minhaBorda) continue;
            }
            nav++;
            // The requested crew is 2–3 members, or 4–5 on cemetery islands, passed through
            // Marujada.Tropa. Each member gets up to 10 placement tries and is left out if all of
            // them fail.
            int tNav = Marujada.Tropa(w, ilha.Center, (ilha.Tem(Tempero.Cemiterio) ? 4 : 2) + (int)(r.Next() % 2));
            for (int i = 0; i < tNav; i++)
            {
                for (int tent = 0; tent < 10; tent++)
                {
                    // Candidate spots lie on a ring 2.5 to 5.5 from the mouth, with ground
                    // searched down to 6 below it. Open ground at or below 0.35 is refused. Roofed
                    // ground (coberto) is kept at any height, so low cave floors still qualify.
                    float ang = r.Float() * 6.2831855f, off = 2.5f + r.Float() * 3.0f;
                    float x = boca.X + MathF.Sin(ang) * off, z = boca.Z + MathF.Cos(ang) * off;
                    float chao = ChaoPerto(w, new Vector3(x, boca.Y, z), out bool coberto, 6f);
                    if (chao <= float.MinValue) continue;
                    if (!coberto && chao <= 0.35f) continue;
                    var pos = new Vector3(x, chao, z);
                    if (!CabeUmCorpo(w, pos)) continue;
                    var e = new Esqueleto { Pos = pos, Home = pos, Yaw = r.Float() * 6.2831855f, Seed = (int)r.Next() };
                    e.Classe = Faccoes.Classe(ilha.Faccao, Classes.DoPosto(i, tNav, ref r), ref r);
                    e.Faccao = ilha.Faccao;
                    var (nMin, _) = Faccoes.Faixa(ilha.Seed, ilha.Cadeia, ilha.NivelExtra);
                    Ficheia(e, nMin + (int)(r.Next() % 3), ref r);
                    w.Esqueletos.Add(e);
                    break;
                }
            }
        }

        // Cave guards stand beside stone nodes whose ore value is at least 7 and that have rock
        // overhead. The cap of 6 is checked once per node, before that node's one or two guards
        // are added.
        int guias = 0;
        foreach (var pl in ilha.Plantios)
        {
            if (guias >= 6) break;
            if (pl.EhArvore || pl.Planta != TipoPlanta.Pedra || (byte)pl.Minerio < 7) continue;
            if (!DentroDeCaverna(ilha, pl.Pos)) continue;
            var prt = ilha.Porto;
            if (prt != null)
            {
                float rx = prt.Centro.X - pl.Pos.X, rz = prt.Centro.Z - pl.Pos.Z;
                float minhaBorda = prt.RaioUrbano + 8f;
                if (rx * rx + rz * rz < minhaBorda * minhaBorda) continue;
            }

            int tGuia = Marujada.Tropa(w, ilha.Center, 1 + (int)(r.Next() % 2));
            for (int i = 0; i < tGuia; i++)
            {
                // Each guard gets a single try on a ring 1.6 to 3.2 from the node. The ground must
                // lie within 1.5 of the node's height, so a spot across a ledge is dropped, not
                // retried.
                float ang = r.Float() * 6.2831855f, off = 1.6f + r.Float() * 1.6f;
                float x = pl.Pos.X + MathF.Sin(ang) * off, z = pl.Pos.Z + MathF.Cos(ang) * off;
                float chao = ChaoPerto(w, new Vector3(x, pl.Pos.Y, z), out _, Combate.SabreAlcance);
                if (chao <= float.MinValue || MathF.Abs(chao - pl.Pos.Y) > 1.5f) continue;
                var pos = new Vector3(x, chao, z);
                if (!CabeUmCorpo(w, pos)) continue;
                var e = new Esqueleto { Pos = pos, Home = pos, Yaw = r.Float() * 6.2831855f, Seed = (int)r.Next() };
                e.Classe = Faccoes.Classe(ilha.Faccao, (r.Next() % 4) switch { 0 => ClasseEsq.Arqueiro, 1 => ClasseEsq.Bruto, 2 => ClasseEsq.Mago, _ => ClasseEsq.Espadachim }, ref r);
                e.Faccao = ilha.Faccao;
                // Guard level follows the ore: ore level × 4, plus 0 to 2, plus the island's extra
                // level. Ore level 3 with NivelExtra 1 gives levels 13 to 15.
                Ficheia(e, Oficio.NivelDoMinerio(pl.Minerio) * 4 + (int)(r.Next() % 3) + ilha.NivelExtra, ref r);
                w.Esqueletos.Add(e);
                guias++;
            }
        }

        foreach (var acp in ilha.Acampamentos)
        {
            // Each camp requests 2 to 5 members, with up to 8 tries each. The ground search starts
            // 1 above the camp centre so raised camp floors are found.
            int tAc = Marujada.Tropa(w, ilha.Center, 2 + (int)(r.Next() % 4));
            var (nMin, nMax) = Faccoes.Faixa(ilha.Seed, ilha.Cadeia, ilha.NivelExtra);
            for (int i = 0; i < tAc; i++)
            {
                for (int tent = 0; tent < 8; tent++)
                {
                    float ang = r.Float() * 6.2831855f, off = 1.6f + r.Float() * EsqVel;
                    float x = acp.Centro.X + MathF.Sin(ang) * off, z = acp.Centro.Z + MathF.Cos(ang) * off;
                    float chao = ChaoPerto(w, new Vector3(x, acp.Centro.Y + 1f, z), out _, 6f);
                    if (chao <= float.MinValue) continue;
                    var pos = new Vector3(x, chao, z);
                    if (!CabeDePe(w, pos) || !LivreDeSolidos(w, pos, RaioCorpo, 1.7f)) continue;
                    bool encostado = false;
                    foreach (var c in acp.Cabanas)
                    {
                        var (cp, _, _) = c;
                        float dx = cp.X - x, dz = cp.Z - z;
                        // Spots within 3.4 horizontally of any hut are refused.
                        if (dx * dx + dz * dz < 3.4f * 3.4f) { encostado = true; break; }
                    }
                    if (encostado) continue;
                    var e = new Esqueleto { Pos = pos, Home = pos, Yaw = r.Float() * 6.2831855f, Seed = (int)r.Next() };
                    e.Classe = Faccoes.Classe(ilha.Faccao, Classes.DoPosto(i, tAc, ref r), ref r);
                    e.Faccao = ilha.Faccao;
                    // Camp levels are uniform over the whole faction range. Math.Max keeps the
                    // modulus at least 1, so a range whose maximum is not above its minimum yields
                    // only nMin.
                    Ficheia(e, nMin + (int)(r.Next() % (uint)Math.Max(1, nMax - nMin + 1)), ref r);
                    w.Esqueletos.Add(e);
                    break;
                }
            }
        }

        // Patrol groups scale with island radius: a radius of 200 gives 2 + 5 = 7 groups. Each
        // group tries up to 12 centres at 25% to 80% of the radius, on ground above 0.85 and
        // outside the port radius plus 12. Once a centre is accepted the group ends, even if
        // members fail to fit.
        int patrulhas = 2 + (int)(ilha.Radius / 38f);
        for (int q = 0; q < patrulhas; q++)
        {
            for (int tent = 0; tent < 12; tent++)
            {
                float ang = r.Float() * 6.2831855f;
                float raio = ilha.Radius * (0.25f + r.Float() * Telegrafo);
                float cx = ilha.Center.X + MathF.Sin(ang) * raio, cz = ilha.Center.Z + MathF.Cos(ang) * raio;
                if (ilha.SoloAt(cx, cz) <= 0.85f) continue;
                var prt = ilha.Porto;
                if (prt != null)
                {
                    float rx = prt.Centro.X - cx, rz = prt.Centro.Z - cz;
                    float minhaBorda = prt.RaioUrbano + 12f;
                    if (rx * rx + rz * rz < minhaBorda * minhaBorda) continue;
                }
                int n = Marujada.Tropa(w, ilha.Center, 1 + (int)(r.Next() % 3));
                for (int i = 0; i < n; i++)
                {
                    float ox = r.Float() * 6.2831855f, or = 1.5f + r.Float() * 2.5f;
                    float x = cx + MathF.Sin(ox) * or, z = cz + MathF.Cos(ox) * or;
                    // Terrain height only seeds the search. The foot height comes from ChaoPerto,
                    // starting 1 above that height, and each member gets one try.
                    float chao = ilha.SoloAt(x, z);
                    if (chao <= float.MinValue) continue;
                    float pe = ChaoPerto(w, new Vector3(x, chao + 1f, z), out bool coberto, 6f);
                    if (pe <= float.MinValue || (!coberto && pe <= 0.35f)) continue;
                    var pos = new Vector3(x, pe, z);
                    if (!CabeDePe(w, pos) || !LivreDeSolidos(w, pos, RaioCorpo, 1.7f)) continue;
                    var e = new Esqueleto { Pos = pos, Home = pos, Yaw = r.Float() * 6.2831855f, Seed = (int)r.Next() };
                    e.Classe = Faccoes.Classe(ilha.Faccao, Classes.DoPosto(i, n, ref r), ref r);
                    e.Faccao = ilha.Faccao;
                    var (nMin, nMax) = Faccoes.Faixa(ilha.Seed, ilha.Cadeia, ilha.NivelExtra);
                    // Patrols use the lower half of the faction range. With nMin 4 and nMax 9, (9
                    // − 4) / 2 + 1 = 3, giving levels 4 to 6.
                    Ficheia(e, nMin + (int)(r.Next() % (uint)Math.Max(1, (nMax - nMin) / 2 + 1)), ref r);
                    w.Esqueletos.Add(e);
                }
                break;
            }
        }

        Chefes.Semear(w, ilha);

        Temperos.Semeia(w, ilha);
    }

    public static void FicheiaPub(Esqueleto e, int nivel, ref Rng r) => Ficheia(e, nivel, ref r);

    /// <summary>
    /// O que de fato lhe chega para amortecer um golpe: o couro próprio do
    /// ofício da casta e a armadura que ele mesmo porta.
    /// </summary>
    public static float ArmaduraDoEsqueleto(Esqueleto e)
    {
        var escola = Classes.EscolaDe(e.Classe);
        int grau = Classes.GrauDaArmadura(e.Nivel);
        float ofic = Ficha.Armadura(in e.Atrib) * Armaduras.MultVitalidade(escola, grau);
        var colete = Vestuario.FichaDaVeste(TipoVeste.Colete);
        // Worn armour counts in proportion to level up to level 20. A level 10 skeleton gets half
        // the vest's armour, and level 20 or above gets all of it.
        float portada = Armaduras.FichaVestida(escola, colete, grau).Armadura
            * System.MathF.Min(1f, e.Nivel / 20f);
        return ofic + portada;
    }

    public static void FicheiaPublico(Esqueleto e, int nivel, ref Rng r) => Ficheia(e, nivel, ref r);

    internal static void Ficheia(Esqueleto e, int nivel, ref Rng r)
    {
        e.Nivel = Math.Max(1, nivel);
        e.Atrib = Atributos.Inicial();
        // Three points per level above 1. Every third point goes to a random attribute slot 0–3
        // and the rest to the class's attack attribute. A level 5 skeleton gets 12 points: 8 to
        // its attack attribute and 4 spread at random.
        int pontos = (e.Nivel - 1) * 3;
        int ataqStat = Classes.AtributoDe(e.Classe);
        for (int i = 0; i < pontos; i++)
        {
            int s = (i % 3 == 2) ? (int)(r.Next() % 4) : ataqStat;
            e.Atrib[s]++;
        }
        // Weapon and scale come from class, level and the skeleton's own seed, not from r, so they
        // do not shift the island's random sequence.
        e.Arma = Classes.ArmaDe(e.Classe, e.Nivel, e.Seed);
        e.Escala = Classes.EscalaDe(e.Classe, e.Nivel, e.Seed);
        var cl = Classes.Da(e.Classe);
        // Max life is the attribute life, times the class multiplier, times 1.8% more per level
        // above 1; level 11 gives ×1.18. Life is refilled, so re-rolling a skeleton also heals it.
        e.VidaMax = Ficha.VidaMax(in e.Atrib) * cl.MultVida * (1f + (e.Nivel - 1) * 0.018f);
        e.Vida = e.VidaMax;
    }

    /// <summary>
    /// Tests voxel cells of every island in nine columns, from the foot cell up through the body
    /// height. Any solid cell means the body does not fit.
    /// </summary>
    internal static bool CabeDePe(SimWorld w, Vector3 pos, int degrau = 0, float? altura = null)
    {
        if (!float.IsFinite(pos.Y) || MathF.Abs(pos.Y) > 100000f) return false;
        // The 0.02 bias matters for a foot placed exactly on a cell top, which ChaoPerto returns
        // as (j + 1) × CellSize. It keeps that foot in the empty cell above even when float
        // rounding lands it just under.
        int pe = (int)MathF.Floor(pos.Y / VoxelGrid.CellSize + 0.02f);
        int celulas = (int)MathF.Ceiling((altura ?? SimConfig.PlayerHeight) / VoxelGrid.CellSize);
        // The nine columns are the centre, four at RaioCorpo along the axes, and four diagonals at
        // about 0.26 on each axis.
        Span<(float, float)> pontos = stackalloc (float, float)[]
        {
            (0f, 0f), (RaioCorpo, 0f), (-RaioCorpo, 0f), (0f, RaioCorpo), (0f, -RaioCorpo),
            (0.72f * 0.36f, 0.72f * 0.36f), (0.72f * 0.36f, -0.72f * 0.36f),
            (-0.72f * 0.36f, 0.72f * 0.36f), (-0.72f * 0.36f, -0.72f * 0.36f),
        };
        foreach (var isl in w.Islands)
        {
            bool primeiro = true;
            foreach (var (dx, dz) in pontos)
            {
                var (cx, cz) = isl.ToCell(pos.X + dx, pos.Z + dz);
                // The centre column is always checked from the foot, while the others skip the
                // lowest degrau cells. With degrau 4 from MoveEsqueleto, a body's edge may
                // overhang a step or ledge.
                int inicio = primeiro ? 0 : degrau;
                primeiro = false;
                for (int j = inicio; j < celulas; j++)
                    if (isl.SolidBlock(cx, cz, pe + j)) return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A spot counts as inside a cave when any of the 8 cells starting 3 above its own cell is
    /// solid.
    /// </summary>
    private static bool DentroDeCaverna(Island ilha, Vector3 pos)
    {
        var (cx, cz) = ilha.ToCell(pos.X, pos.Z);
        int piso = (int)MathF.Floor(pos.Y / VoxelGrid.CellSize) + 3;
        for (int k = 0; k < 8; k++)
            if (ilha.SolidBlock(cx, cz, piso + k)) return true;
        return false;
    }

    /// <summary>
    /// Samples in half-cell steps from 1.2 above de toward ate. It fails at the first sample that
    /// is under the terrain or touches a small vegetation solid. Samples run from 1 to n − 1, so
    /// the end points are never tested, and targets closer than 0.5 always count as visible.
    /// </summary>
    public static bool NaLinhaDeVisao(SimWorld w, Vector3 de, Vector3 ate)
    {
        var dir = ate - de;
        float dist = dir.Length();
        if (dist < 0.5f) return true;
        var passo = dir / dist * (VoxelGrid.CellSize * 0.5f);
        int n = (int)(dist / (VoxelGrid.CellSize * 0.5f));
        var p = de + new Vector3(0f, 1.2f, 0f);
        for (int i = 1; i < n; i++)
        {
            p += passo;
            float t = w.TerrainAt(p.X, p.Z);
            if (t > float.MinValue && t > p.Y) return false;
            if (!LivreDeSolidos(w, p, 0.15f, 0.2f, 0f)) return false;
        }
        return true;
    }

    public static bool CabeUmCorpo(SimWorld w, Vector3 pos, float? altura = null, int degrau = 0)
        => CabeDePe(w, pos, degrau, altura) && LivreDeSolidos(w, pos, RaioCorpo, altura ?? SimConfig.PlayerHeight);

    /// <summary>
    /// Fills w.SolidosIA with nearby vegetation solids and fails if any overlaps the body circle
    /// between pisa above the feet and the top of the body. Solids whose top is at or below pos.Y +
    /// pisa count as steppable and are ignored.
    /// </summary>
    internal static bool LivreDeSolidos(SimWorld w, Vector3 pos, float raio, float altura, float pisa = 0.35f)
    {
        var tron = w.SolidosIA;
        tron.Clear();
        foreach (var isl in w.Islands)
            isl.SolidosVegPerto(pos.X, pos.Z, tron, pos.Y - 0.3f, pos.Y + altura);
        foreach (var tronco in tron)
        {
            var t = tronco;
            if (t.Max.Y <= pos.Y + pisa || t.Min.Y >= pos.Y + altura) continue;
            if (t.OverlapsCircleXZ(pos, raio)) return false;
        }
        return true;
    }

    /// <summary>
    /// Finds standing height at or below pos in this order: the voxel surface, the top of a
    /// vegetation solid under the point, then the world ground plane. It returns float.MinValue
    /// when none is found, which callers test with &lt;= float.MinValue.
    /// </summary>
    internal static float ChaoPerto(SimWorld w, Vector3 pos, out bool coberto, float fundo = 1.8f)
    {
        coberto = false;
        if (!float.IsFinite(pos.Y) || MathF.Abs(pos.Y) > 100000f) return float.MinValue;
        float melhor = float.MinValue;
        foreach (var isl in w.Islands)
        {
            var (cx, cz) = isl.ToCell(pos.X, pos.Z);
            int teto = (int)MathF.Floor((pos.Y + 0.9f) / VoxelGrid.CellSize);
            int fundoCel = (int)MathF.Floor((pos.Y - fundo) / VoxelGrid.CellSize);
            // Scans down from the cell holding pos.Y + 0.9 to the cell at pos.Y − fundo. It looks
            // for a solid cell with two empty cells above it and uses that cell's top as ground. A
            // solid cell 3 to 9 above the ground marks the spot as covered, and the first island
            // with a surface wins.
            for (int j = teto; j >= fundoCel; j--)
            {
                if (!isl.SolidBlock(cx, cz, j) || isl.SolidBlock(cx, cz, j + 1) || isl.SolidBlock(cx, cz, j + 2)) continue;
                for (int k = 3; k <= 9; k++)
                    if (isl.SolidBlock(cx, cz, j + k)) { coberto = true; break; }
                melhor = (j + 1) * VoxelGrid.CellSize;
                break;
            }
            if (melhor > float.MinValue) break;
        }
        var suor = w.SolidosChao;
        suor.Clear();
        foreach (var isl in w.Islands)
            isl.SolidosVegPerto(pos.X, pos.Z, suor, pos.Y - fundo - 0.6f, pos.Y + 1.2f);
        float melhorVeg = float.MinValue;
        foreach (var tronco in suor)
        {
            var g = tronco;
            if (pos.X < g.Min.X || pos.X > g.Max.X || pos.Z < g.Min.Z || pos.Z > g.Max.Z) continue;
            // A vegetation solid counts only if pos lies inside its XZ box and its top falls
            // between pos.Y − fundo and pos.Y + 0.9. The greater of the voxel height and the
            // highest such top is returned. Vegetation never sets coberto.
            if (g.Max.Y > pos.Y + 0.9f || g.Max.Y < pos.Y - fundo) continue;
            if (g.Max.Y > melhorVeg) melhorVeg = g.Max.Y;
        }
        float chao = MathF.Max(melhor, melhorVeg);
        if (chao > float.MinValue) return chao;
        // The ground plane is used only when it exists (above −10000), lies no more than fundo +
        // 0.9 below pos, and pos is no more than 0.05 beneath it.
        if (w.GroundY > -10000f && pos.Y - w.GroundY <= fundo + 0.9f && pos.Y >= w.GroundY - 0.05f) return w.GroundY;
        return float.MinValue;
    }

    /// <summary>
    /// Horizontal distance only, and dead players count too.
    /// </summary>
    internal static bool Desperto(SimWorld w, Vector3 toca, float raio)
    {
        foreach (var (_, p) in w.Players)
        {
            var d = p.Position - toca;
            if (d.X * d.X + d.Z * d.Z <= raio * raio) return true;
        }
        return false;
    }

    /// <summary>
    /// Tower guards wake only for a player within 22 horizontally of Home and less than 3.2
    /// vertically from their floor PisoPreso, so players on other storeys leave them asleep.
    /// </summary>
    private static bool GuardaDesperto(SimWorld w, Esqueleto e)
    {
        foreach (var (_, p) in w.Players)
        {
            float dx = p.Position.X - e.Home.X, dz = p.Position.Z - e.Home.Z;
            if (dx * dx + dz * dz > 22f * 22f) continue;
            if (MathF.Abs(p.Position.Y - e.PisoPreso) >= 3.2f) continue;
            return true;
        }
        return false;
    }

    public static void Tick(SimWorld w, IReadOnlyDictionary<int, InputCommand> inputs)
    {
        // Players are stepped first, so skeletons react to this tick's player positions. A missing
        // input leaves cmd at its default.
        foreach (var (id, p) in w.Players)
        {
            inputs.TryGetValue(id, out var cmd);
            TickJogador(w, p, in cmd, id);
        }
        foreach (var e in w.Esqueletos)
        {
            var nv = e.Navio;
            if (nv != null)
            {
                // A ship skeleton is snapped to its deck spot in the ship's current pose and never
                // sleeps. Once the ship's Naufragio passes 3 it dies for good, with RespawnAtTick
                // set to int.MaxValue.
                if (e.Estado != EstadoEsq.Morto)
                    e.Pos = nv.LocalToWorld(e.LocalNavio.X, e.LocalNavio.Z, 0);
                e.Dormindo = false;
                if (e.Estado != EstadoEsq.Morto && nv.Naufragio > 3f)
                {
                    e.Vida = 0; e.Estado = EstadoEsq.Morto; e.RespawnAtTick = int.MaxValue;
                    continue;
                }
            }
            else
                e.Dormindo = e.AndarDaTorre >= 0 ? !GuardaDesperto(w, e) : !Desperto(w, e.Home, RaioDeVigilia);
            if (!e.Dormindo)
            {
                TickEsqueleto(w, e);
                if (nv != null && e.Estado != EstadoEsq.Morto)
                {
                    // After the AI moves it, the skeleton's position is turned back into ship
                    // space; the transposed rotation is the inverse of the rotation. The local
                    // spot is clamped 0.45 inside the sides and 0.8 inside the ends before it is
                    // written back.
                    var re = Vector3.Transform(e.Pos - nv.Position, Matrix4x4.Transpose(nv.Rot));
                    float lxE = Math.Clamp(re.X, -(nv.HalfWid - 0.45f), nv.HalfWid - 0.45f);
                    float lzE = Math.Clamp(re.Z, -(nv.HalfLen - 0.8f), nv.HalfLen - 0.8f);
                    e.LocalNavio = new Vector3(lxE, 0f, lzE);
                    e.Pos = nv.LocalToWorld(lxE, lzE, 0f);
                    e.VelY = 0f;
                }
            }
        }
        Chefes.Tick(w);
        // Separa runs last, so the pushes act on the final positions of the tick.
        Separa(w);
    }

    /// <summary>
    /// Checks every pair of live skeletons (O(n²)) closer than 0.72, which is twice the body
    /// radius, and within 1.4 vertically. Then it checks each live skeleton against each live
    /// player within their summed radii.
    /// </summary>
    private static void Separa(SimWorld w)
    {
        var esqs = w.Esqueletos;
        for (int i = 0; i < esqs.Count; i++)
        {
            var a = esqs[i];
            if (a.Estado == EstadoEsq.Morto) continue;
            for (int j = i + 1; j < esqs.Count; j++)
            {
                var b = esqs[j];
                if (b.Estado == EstadoEsq.Morto || MathF.Abs(a.Pos.Y - b.Pos.Y) > 1.4f) continue;
                float dx = b.Pos.X - a.Pos.X, dz = b.Pos.Z - a.Pos.Z;
                float d2 = dx * dx + dz * dz;
                if (d2 >= 0.72f * 0.72f) continue;
                // Two bodies on the same spot get a made-up direction scaled by their index
                // distance, so each pair splits along its own line instead of dividing by zero.
                if (d2 < 1e-6f) { dx = 0.01f * (j - i); dz = 0.007f; d2 = dx * dx + dz * dz; }
                float dist = MathF.Sqrt(d2);
                // Each body takes half the overlap: two skeletons 0.5 apart each move 0.11. Moves
                // go through MoveEsqueleto, so a blocked side stays put and the pair may remain
                // partly overlapped.
                float ajuste = (0.72f - dist) * 0.5f;
                MoveEsqueleto(w, a, new Vector3(-dx / dist * ajuste, 0f, -dz / dist * ajuste));
                MoveEsqueleto(w, b, new Vector3(dx / dist * ajuste, 0f, dz / dist * ajuste));
            }
            foreach (var (_, p) in w.Players)
            {
                if (p.Morto || MathF.Abs(a.Pos.Y - p.Position.Y) > 1.4f) continue;
                float dx = p.Position.X - a.Pos.X, dz = p.Position.Z - a.Pos.Z;
                float d2 = dx * dx + dz * dz;
                float raio = RaioCorpo + SimConfig.PlayerRadius;
                if (d2 >= raio * raio) continue;
                if (d2 < 1e-6f) { dx = 0.01f; dz = 0.007f; d2 = dx * dx + dz * dz; }
                float dist = MathF.Sqrt(d2);
                float ajuste = (raio - dist) * 0.5f;
                // The player is moved directly, with no collision test; the skeleton's half goes
                // through MoveEsqueleto.
                p.Position.X += dx / dist * ajuste;
                p.Position.Z += dz / dist * ajuste;
                MoveEsqueleto(w, a, new Vector3(-dx / dist * ajuste, 0f, -dz / dist * ajuste));
            }
        }
    }

    /// <summary>
    /// True while the player pilots the ship or mans one of its cannons. Such a player cannot
    /// block, roll or attack.
    /// </summary>
    private static bool NumaEstacao(SimWorld w, int id)
    {
        var n = w.Ship;
        if (n == null) return false;
        if (n.PilotId == id) return true;
        foreach (var cn in n.Cannons) if (cn.GunnerId == id) return true;
        return false;
    }

    private static void TickJogador(SimWorld w, PlayerState p, in InputCommand cmd, int id)
    {
        if (p.Morto) return;
        p.InvulTime = MathF.Max(0f, p.InvulTime - SimConfig.Dt);
        p.HurtTime = MathF.Max(0f, p.HurtTime - SimConfig.Dt);
        if (p.RollTime > 0f) p.RollTime -= SimConfig.Dt;
        if (p.BuffComidaTempo > 0f) p.BuffComidaTempo -= SimConfig.Dt;

        Cacadas.PagaSeCumpriu(w, p);

        // A roda do que se come: em refeição lhe corre o sangue, em jejum o sopro volta pouco
        // a pouco. Só vida e mana — fome e sede não correm aqui.
        float rv = p.BuffComidaTempo > 0f ? p.BuffRegenVida : 0f, rm = p.BuffComidaTempo > 0f ? p.BuffRegenMana : 0f;
        float vidaMax = Ficha.VidaMax(in p.Atrib);
        // Life regenerates only after HurtTime has run out; MachucaJogador sets it to 0.4 on each
        // hit. Mana regenerates regardless. Both are capped at their maximum.
        if (p.Vida > 0f && p.Vida < vidaMax && p.HurtTime <= 0f)
            p.Vida = MathF.Min(vidaMax, p.Vida + (Ficha.RegenVida(in p.Atrib) + rv) * SimConfig.Dt);
        float manaMax = Habilidades.ManaMax(p);
        if (p.Mana < manaMax)
            p.Mana = MathF.Min(manaMax, p.Mana + (Ficha.RegenMana(in p.Atrib) + rm) * SimConfig.Dt);

        // A player on a ladder, climbing, carrying, stunned, with a busy hand or at a ship station
        // cannot block, roll or attack this tick.
        bool livre = !p.OnLadder && !p.Climbing && !p.Carregando && p.StunTempo <= 0f && !p.MaoOcupada && !NumaEstacao(w, id);
        bool manobra = livre;
        bool mirado = livre;
        if (p.Carregando) { p.AttackTime = -1f; p.Puxada = 0f; p.Bloqueando = false; }
        p.Bloqueando = manobra && !Armas.EhArco(p.EspadaAtual) && cmd.IsHeld(Buttons.Block) && p.AttackTime < 0f && p.RollTime <= 0f;
        if (p.Bloqueando && cmd.HasAim) p.FacingYaw = MathF.Atan2(cmd.AimX, cmd.AimZ);

        if (p.RollCd > 0f) p.RollCd = MathF.Max(0f, p.RollCd - SimConfig.Dt);
        // A roll needs all of these: a press, no roll or cooldown running, feet on the ground, not
        // swimming, a move input and enough stamina. It goes along the normalised move input and
        // holds off stamina regeneration.
        if (manobra && cmd.WasPressed(Buttons.Roll) && p.RollTime <= 0f && p.RollCd <= 0f
            && p.State == MovementState.Grounded && !p.Swimming && cmd.HasMove
            && p.Stamina >= Habilidades.CustoRolamento(p))
        {
            float len = MathF.Sqrt(cmd.MoveX * cmd.MoveX + cmd.MoveZ * cmd.MoveZ);
            p.RollTime = SimConfig.RollDuracao;
            p.RollCd = Habilidades.RecargaDoRolamento(p);
            p.RollDirX = cmd.MoveX / len; p.RollDirZ = cmd.MoveZ / len;
            p.Stamina -= Habilidades.CustoRolamento(p); p.StaminaHoldTick = SimConfig.StaminaHold;
        }

        // A ring charges Puxada while Use is held, at speed × cast multipliers × 0.9 per second; a
        // rate of 1 fills in about 1.11 s and then fires by itself. A release fires only with at
        // least 0.34 charge and enough mana. The branch returns, so rings never swing.
        if (Armas.EhAnel(p.EspadaAtual))
        {
            var fan = Vestuario.FichaDaMao(p);
            float custo = CustoDoDardo(p);
            if (mirado && cmd.IsHeld(Buttons.Use) && p.RollTime <= 0f && p.Mana >= custo)
            {
                float cad = fan.Velocidade * Ficha.MultVelConjuracao(in p.Atrib) * Habilidades.MultConjura(p);
                p.Puxada = MathF.Min(1f, p.Puxada + cad * SimConfig.Dt * 0.9f);
                p.AttackTime = -1f;
                if (p.Puxada >= 1f) { Conjura(w, p, in cmd, in fan, custo, 1f); p.Puxada = 0f; }
            }
            else if (p.Puxada >= 0.34f && p.Mana >= custo)
            {
                Conjura(w, p, in cmd, in fan, custo, p.Puxada); p.Puxada = 0f;
            }
            else p.Puxada = 0f;
            return;
        }

        if (Armas.EhArco(p.EspadaAtual))
        {
            var fa = Vestuario.FichaDaMao(p);
            bool puxando = mirado && cmd.IsHeld(Buttons.Use) && p.RollTime <= 0f;
            bool carrega = Aljava.TemEmUso(p);
            p.CoronhadaCd = MathF.Max(0f, p.CoronhadaCd - SimConfig.Dt);
            p.CoronhadaTempo = MathF.Max(0f, p.CoronhadaTempo - SimConfig.Dt);
            // With a bow, Block does a butt strike instead of a block. It has a 0.9 s cooldown,
            // base damage 9, reach 1.7, posture weight 0.6 and knockback 0.95. Its default weapon
            // sheet adds no burn or freeze.
            if (manobra && cmd.WasPressed(Buttons.Block) && p.CoronhadaCd <= 0f && p.RollTime <= 0f)
            {
                p.CoronhadaCd = 0.9f;
                p.CoronhadaTempo = 0.26f;
                p.Puxada = 0f;
                if (cmd.HasAim) p.FacingYaw = MathF.Atan2(cmd.AimX, cmd.AimZ);
                float dCoronha = 9f * Ficha.MultDanoMelee(in p.Atrib) * Habilidades.MultDanoMelee(p);
                Golpeia(w, p, dCoronha, 1.7f, false, 0.6f, 0.95f, default);
            }
            // Drawing needs ammunition. Full draw fires by itself, and a release fires only from
            // 0.34 draw up. Any release clears the draw.
            if (puxando && carrega)
            {
                float carga = fa.CadenciaCom(in p.Atrib) * Habilidades.MultPuxada(p);
                p.Puxada = MathF.Min(1f, p.Puxada + carga * SimConfig.Dt * 0.9f);
                p.AttackTime = -1f;
                if (p.Puxada >= 1f) { Atira(w, p, in cmd, in fa); p.Puxada = 0f; }
            }
            else if (p.Puxada > 0f)
            {
                if (p.Puxada >= 0.34f && carrega) Atira(w, p, in cmd, in fa);
                p.Puxada = 0f;
            }
            return;
        }

        p.Puxada = 0f;

        if (p.AttackTime >= 0f)
        {
            if (cmd.HasAim) p.FacingYaw = MathF.Atan2(cmd.AimX, cmd.AimZ);
            p.AttackTime += SimConfig.Dt;
            // The hit lands once per swing, when AttackTime passes the same share of AtaqueDur
            // that SabreHitT is of SabreDur. HitDone stops it from repeating.
            if (!p.HitDone && p.AttackTime >= p.AtaqueDur * (SabreHitT / SabreDur))
            {
                p.HitDone = true; GolpeDoSabre(w, p);
            }
            if (p.AttackTime >= p.AtaqueDur)
            {
                // At the end of a swing, a buffered press or a held Use starts the next combo
                // stage (0 → 1 → 2 → 0) with a freshly computed duration. Otherwise the combo
                // resets.
                if (p.AtaqueBuffer || (manobra && cmd.IsHeld(Buttons.Use) && p.RollTime <= 0f))
                {
                    p.ComboEtapa = p.ComboEtapa < 2 ? p.ComboEtapa + 1 : 0;
                    p.AttackTime = 0f; p.HitDone = false;
                    p.AtaqueDur = DuracaoDoGolpe(p);
                }
                else { p.AttackTime = -1f; p.ComboEtapa = 0; }
                p.AtaqueBuffer = false;
            }
        }
        // A press while idle starts stage 0. During a swing it is buffered only after 28% of the
        // swing, so with AtaqueDur 0.42, presses before 0.1176 s are ignored.
        if (manobra && cmd.WasPressed(Buttons.Use) && p.RollTime <= 0f)
        {
            if (p.AttackTime < 0f)
            {
                if (cmd.HasAim) p.FacingYaw = MathF.Atan2(cmd.AimX, cmd.AimZ);
                p.AttackTime = 0f; p.ComboEtapa = 0; p.HitDone = false;
                p.AtaqueDur = DuracaoDoGolpe(p);
            }
            else if (p.AttackTime > p.AtaqueDur * 0.28f)
            {
                p.AtaqueBuffer = true;
            }
        }
    }

    private static void Conjura(SimWorld w, PlayerState p, in InputCommand cmd, in FichaEspada fan, float custo, float t)
    {
        // Mana is spent first. Damage scales as 0.35 + 0.65 × charge, so a 0.34 release deals
        // about 57% and a full charge 100%. A crit multiplies damage by 1.8, and bolt speed is
        // reach × (0.55 + 0.45 × charge).
        p.Mana -= custo;
        var (mEsc, mAle, mHab) = Vestuario.BonusDeEscala(p);
        float dano = fan.DanoCom(in p.Atrib, mEsc, mAle, mHab) * (0.35f + 0.65f * t);
        // The crit roll is seeded from the tick and player id, not drawn from a shared generator.
        var r = new Rng(w.Tick * 4091 + p.Id * 23);
        if (r.Float() < fan.CriticoCom(in p.Atrib)) dano *= SabreAlcance;
        DardoMagico(w, p, in cmd, dano, fan.Alcance * (Telegrafo + 0.45f * t));
    }

    private static void Atira(SimWorld w, PlayerState p, in InputCommand cmd, in FichaEspada fa)
    {
        if (!Aljava.TiraEmUso(p, out var mat)) return;

        Vector3 mira = cmd.HasAim
            ? Vector3.Normalize(new Vector3(cmd.AimX, cmd.AimY, cmd.AimZ))
            : new Vector3(MathF.Sin(p.FacingYaw), 0.1f, MathF.Cos(p.FacingYaw));
        float t = p.Puxada;
        // Arrow speed is reach × (0.45 + 0.55 × draw), about 64% of full at the 0.34 minimum.
        // Damage scales like ring bolts, times the arrow material's multiplier.
        float forca = fa.Alcance * (0.45f + Telegrafo * t);
        var (mEsc, mAle, mHab) = Vestuario.BonusDeEscala(p);
        float dano = fa.DanoCom(in p.Atrib, mEsc, mAle, mHab) * (0.35f + 0.65f * t) * Aljava.MultDano(mat);
        var r = new Rng(w.Tick * 5077 + p.Id * 17);
        bool crit = r.Float() < fa.CriticoCom(in p.Atrib) + Habilidades.CriticoArco(p);
        if (crit) dano *= SabreAlcance;
        var lado = new Vector3(-MathF.Cos(p.FacingYaw), 0f, MathF.Sin(p.FacingYaw));
        // The arrow starts at hand height, 0.26 to the side and 0.55 ahead along the aim, and
        // lives 360 ticks.
        var origem = p.Position + new Vector3(0f, AlturaDoPunho, 0f) + lado * 0.26f + mira * Telegrafo;
        w.Flechas.Add(new Flecha
        {
            Pos = origem, Ant = origem, Origem = origem,
            Vel = mira * forca, Dano = dano, Critico = crit, Material = mat, DonoId = p.Id,
            Fura = Habilidades.FuraArmadura(p),
            MorreNoTick = w.Tick + 360, Escala = 1.35f
        });
        p.StaminaHoldTick = SimConfig.StaminaHold;
    }

    /// <summary>
    /// True when pos is inside a solid voxel of any island, a grate or wall box, or a vegetation
    /// solid gathered into w.SolidosChao.
    /// </summary>
    public static bool ProjetilBateu(SimWorld w, Vector3 pos)
    {
        foreach (var isl in w.Islands)
        {
            var (cx, cz) = isl.ToCell(pos.X, pos.Z);
            int j = (int)MathF.Floor(pos.Y / VoxelGrid.CellSize);
            if (isl.SolidBlock(cx, cz, j)) return true;
        }
        foreach (var c in w.Grades) if (Dentro(in c, pos)) return true;
        foreach (var c in w.Walls) if (Dentro(in c, pos)) return true;
        var cordas = w.SolidosChao;
        cordas.Clear();
        foreach (var isl in w.Islands)
            isl.SolidosVegPerto(pos.X, pos.Z, cordas, pos.Y - 0.6f, pos.Y + 0.6f);
        foreach (var corda in cordas) if (Dentro(in corda, pos)) return true;
        return false;
    }

    private static bool Dentro(in Aabb c, Vector3 p)
        => p.X >= c.Min.X && p.X <= c.Max.X && p.Y >= c.Min.Y && p.Y <= c.Max.Y && p.Z >= c.Min.Z && p.Z <= c.Max.Z;

    private static void Crava(SimWorld w, in Flecha f, Esqueleto? alvo, Vector3 onde)
    {
        // The list works as a queue, with the oldest arrow at index 0. An arrow with no speed
        // points straight down.
        if (w.Cravadas.Count >= CravadasMax) w.Cravadas.RemoveAt(0);
        var dir = f.Vel.LengthSquared() > 1e-4f ? Vector3.Normalize(f.Vel) : new Vector3(0f, -1f, 0f);
        w.Cravadas.Add(new FlechaCravada
        {
            Pos = onde, Dir = dir, Presa = alvo, Offset = alvo != null ? onde - alvo.Pos : Vector3.Zero,
            Material = f.Material, MorreNoTick = w.Tick + CravadaDura
        });
    }

    public static void TickCravadas(SimWorld w)
    {
        // Walks backwards so RemoveAt skips nothing. Arrows in a living skeleton follow it and
        // skip the rest of the loop, so they cannot be picked up. When the host dies, the arrow is
        // freed and falls.
        for (int i = w.Cravadas.Count - 1; i >= 0; i--)
        {
            var fl = w.Cravadas[i];
            if (w.Tick >= fl.MorreNoTick) { w.Cravadas.RemoveAt(i); continue; }
            if (fl.Presa != null)
            {
                if (fl.Presa.Estado == EstadoEsq.Morto) fl.Presa = null;
                else { fl.Pos = fl.Presa.Pos + fl.Offset; continue; }
            }
            if (fl.Presa == null)
            {
                // A loose arrow falls under full gravity to 0.06 above the ground found within 10
                // below it, or to the world plane if no ground is found.
                float chao = ChaoPerto(w, fl.Pos, out _, 10f);
                if (chao <= float.MinValue) chao = w.GroundY;
                if (fl.Pos.Y > chao + 0.06f)
                {
                    fl.VelY -= SimConfig.Gravity * SimConfig.Dt;
                    float n = fl.Pos.Y + fl.VelY * SimConfig.Dt;
                    if (n <= chao + 0.06f) { n = chao + 0.06f; fl.VelY = 0f; }
                    fl.Pos = new Vector3(fl.Pos.X, n, fl.Pos.Z);
                }
                else fl.VelY = 0f;
            }
            foreach (var (_, p) in w.Players)
            {
                float dx = p.Position.X - fl.Pos.X, dz = p.Position.Z - fl.Pos.Z;
                float dy = p.Position.Y + 0.9f - fl.Pos.Y;
                // A player within 1.1 horizontally and 1.6 of chest height (feet + 0.9) tries to
                // store the arrow by material. The first player in range ends the loop either way.
                // The pickup event, sound and removal happen only when Guarda returns less than 1.
                if (dx * dx + dz * dz > 1.1f * 1.1f || MathF.Abs(dy) > 1.6f) continue;
                int m = (byte)fl.Material;
                if (p.Mochila.Guarda(TipoItem.Flecha, m, 1) >= 1) break;
                w.Coletas.Add(new EventoColeta(new Vector3(fl.Pos.X, fl.Pos.Y + 0.3f, fl.Pos.Z),
                    TipoItem.Flecha, m, 1));
                w.Toca(IdSom.Colhe, fl.Pos, 0, 0.6f);
                w.Cravadas.RemoveAt(i);
                break;
            }
        }
    }

    public static float CustoDoDardo(PlayerState p) => Armas.EhAnel(p.EspadaAtual) ? 3f : 8f;

    /// <summary>
    /// The bolt starts 1.28 above the feet, 0.24 to the side and 0.5 ahead, and lives 240 ticks.
    /// Any crit is already in dano.
    /// </summary>
    public static void DardoMagico(SimWorld w, PlayerState p, in InputCommand cmd, float dano, float forca)
    {
        var mira = cmd.HasAim
            ? Vector3.Normalize(new Vector3(cmd.AimX, cmd.AimY, cmd.AimZ))
            : new Vector3(MathF.Sin(p.FacingYaw), 0.05f, MathF.Cos(p.FacingYaw));
        var lado = new Vector3(-MathF.Cos(p.FacingYaw), 0f, MathF.Sin(p.FacingYaw));
        var origem = p.Position + new Vector3(0f, 1.28f, 0f) + lado * 0.24f + mira * 0.5f;
        w.Dardos.Add(new ProjetilMagico
        {
            Pos = origem, Ant = origem, Vel = mira * forca, Dano = dano, Critico = false,
            DonoId = p.Id, MorreNoTick = w.Tick + 240
        });
        w.Toca(IdSom.MagiaDardo, origem);
    }

    public static void DardoDePoca(SimWorld w, PlayerState p, in InputCommand cmd, float forca, float raio, float dur)
    {
        var mira = cmd.HasAim
            ? Vector3.Normalize(new Vector3(cmd.AimX, cmd.AimY, cmd.AimZ))
            : new Vector3(MathF.Sin(p.FacingYaw), -0.1f, MathF.Cos(p.FacingYaw));
        // The aim is lifted by 0.12 and renormalised, so the puddle shot leaves on a slight upward
        // arc. It deals no damage itself.
        mira.Y += 0.12f;
        mira = Vector3.Normalize(mira);
        var origem = p.Position + new Vector3(0f, 1.2f, 0f) + mira * 0.5f;
        w.Dardos.Add(new ProjetilMagico
        {
            Pos = origem, Ant = origem, Vel = mira * forca, Dano = 0f,
            DonoId = p.Id, MorreNoTick = w.Tick + 240,
            DeixaPoca = true, PocaRaio = raio, PocaDur = dur
        });
    }

    /// <summary>Uma flecha na manobra (barragem, bombardeio): na mesma mão — anel ou arco,
    /// o que se tem —, com o material e o talhe do que o jogador porta, seja a que entrar
    /// no arco. O tiro erra <paramref name="desvio"/> radianos do que mirou.</summary>
    public static void AtiraDaManobra(SimWorld w, PlayerState p, in InputCommand cmd, float desvio, float multDano, float multForca)
    {
        // A bow supplies speed and damage; a ring falls back to fixed values of 26 and 14. If the
        // quiver yields no arrow, nothing is fired.
        var fa = Vestuario.FichaDaMao(p);
        bool arco = Armas.EhArco(p.EspadaAtual);
        float forca = (arco ? fa.Alcance : 26f) * multForca;
        if (!Aljava.TiraEmUso(p, out var mat)) return;
        var (mEsc, mAle, mHab) = Vestuario.BonusDeEscala(p);
        float dano = (arco ? fa.DanoCom(in p.Atrib, mEsc, mAle, mHab) : 14f) * multDano * Aljava.MultDano(mat);
        Vector3 mira = cmd.HasAim
            ? Vector3.Normalize(new Vector3(cmd.AimX, cmd.AimY, cmd.AimZ))
            : Vector3.Normalize(new Vector3(MathF.Sin(p.FacingYaw), 0.1f, MathF.Cos(p.FacingYaw)));
        // Rotates the aim about the vertical axis by desvio radians and keeps its vertical part,
        // so a volley fans out sideways.
        float cs = MathF.Cos(desvio), sn = MathF.Sin(desvio);
        Vector3 dir = Vector3.Normalize(new Vector3(mira.X * cs + mira.Z * sn, mira.Y, -mira.X * sn + mira.Z * cs));
        var lado = new Vector3(-MathF.Cos(p.FacingYaw), 0f, MathF.Sin(p.FacingYaw));
        var origem = p.Position + new Vector3(0f, AlturaDoPunho, 0f) + lado * 0.26f + dir * Telegrafo;
        // Larger damage multipliers give larger arrows (1.6 + 0.25 × multDano). Manoeuvre arrows
        // never crit.
        w.Flechas.Add(new Flecha
        {
            Pos = origem, Ant = origem, Origem = origem,
            Vel = dir * forca, Dano = dano, Critico = false, Material = mat, DonoId = p.Id,
            Fura = Habilidades.FuraArmadura(p), MorreNoTick = w.Tick + 360, Escala = 1.6f + multDano * 0.25f
        });
    }

    public static void TickFlechas(SimWorld w)
    {
        for (int i = w.Flechas.Count - 1; i >= 0; i--)
        {
            var f = w.Flechas[i];
            // Expired arrows vanish without sticking. Ant keeps the previous position for sticking
            // short of a surface, and gravity is scaled to 0.55.
            if (w.Tick >= f.MorreNoTick) { w.Flechas.RemoveAt(i); continue; }
            f.Ant = f.Pos;
            f.Vel.Y -= SimConfig.Gravity * Telegrafo * SimConfig.Dt;
            f.Pos += f.Vel * SimConfig.Dt;
            bool fim = false;
            // Arrows with a negative owner are hostile and only hit players, within 0.55
            // horizontally and from the feet to 1.8 up. A player hit removes the arrow without
            // leaving it stuck.
            if (f.DonoId < 0)
            {
                foreach (var (_, p) in w.Players)
                {
                    if (p.Morto) continue;
                    float dx = p.Position.X - f.Pos.X, dz = p.Position.Z - f.Pos.Z;
                    if (dx * dx + dz * dz > 0.55f * 0.55f) continue;
                    if (f.Pos.Y < p.Position.Y || f.Pos.Y > p.Position.Y + SabreAlcance) continue;
                    float dist = MathF.Max(0.001f, MathF.Sqrt(dx * dx + dz * dz));
                    MachucaJogador(w, p, f.Dano, f.Critico, new Vector3(dx / dist, 0f, dz / dist));
                    fim = true; break;
                }
                if (fim) { w.Flechas.RemoveAt(i); continue; }
                if (ProjetilBateu(w, f.Pos)) { Crava(w, in f, null, f.Ant); w.Flechas.RemoveAt(i); continue; }
            }
            else
            {
                // Player arrows test bosses, then animals, then skeletons, and stop at the first
                // hit. A boss's radius is its scale × 0.42, with a 2.6 height band.
                foreach (var ch in w.Chefes)
                {
                    if (ch.Estado == EstadoChefe.Morto) continue;
                    float raioCh = Chefes.Da(ch.Tipo).Escala * SabreDur;
                    float dx = ch.Pos.X - f.Pos.X, dz = ch.Pos.Z - f.Pos.Z;
                    if (dx * dx + dz * dz > raioCh * raioCh) continue;
                    if (f.Pos.Y < ch.Pos.Y || f.Pos.Y > ch.Pos.Y + 2.6f) continue;
                    Chefes.Machuca(w, ch, f.Dano, f.Critico, f.DonoId, 1.4f);
                    Crava(w, in f, null, f.Pos);
                    fim = true; break;
                }
                if (fim) { w.Flechas.RemoveAt(i); continue; }
                foreach (var b in w.Bichos)
                {
                    if (b.Estado == EstadoBicho.Morto || !Fauna.Acerta(b, f.Pos, 0.15f)) continue;
                    Fauna.Machuca(w, b, f.Dano, f.Critico, f.DonoId);
                    Crava(w, in f, null, f.Pos);
                    fim = true; break;
                }
                if (fim) { w.Flechas.RemoveAt(i); continue; }
                foreach (var e in w.Esqueletos)
                {
                    if (e.Estado == EstadoEsq.Morto) continue;
                    float dx = e.Pos.X - f.Pos.X, dz = e.Pos.Z - f.Pos.Z;
                    float dy = f.Pos.Y - (e.Pos.Y + 0.85f);
                    if (dx * dx + dz * dz > 0.45f * 0.45f || MathF.Abs(dy) > 0.9f) continue;
                    // Skeletons are hit inside a cylinder of radius 0.45, centred 0.85 above the
                    // feet, reaching ±0.9 vertically. Fura removes that share of armour, so Fura
                    // 0.3 leaves 70% of it.
                    float sofrido = Marujada.Sofrido(w, f.DonoId, e.Pos, Ficha.DanoDepoisDaArmadura(f.Dano, ArmaduraDoEsqueleto(e) * (1f - f.Fura)));
                    e.Vida -= sofrido;
                    e.Hurt = 0.3f;
                    if (e.Estado == EstadoEsq.Patrulha) { e.Estado = EstadoEsq.Persegue; e.Timer = 0f; }
                    w.Danos.Add(new EventoDano(new Vector3(e.Pos.X, e.Pos.Y + 1.15f, e.Pos.Z),
                        sofrido, f.Critico, false, e.Vida <= 0f));
                    w.Toca(IdSom.FlechaCravaEmCarne, new Vector3(e.Pos.X, e.Pos.Y + 1.15f, e.Pos.Z));
                    if (f.Critico) w.Toca(IdSom.Critico, e.Pos);
                    // The kill, XP and respawn timer are granted only when the arrow's owner is
                    // still in w.Players.
                    if (e.Vida <= 0f && w.Players.TryGetValue(f.DonoId, out var donoFlecha))
                    {
                        e.Estado = EstadoEsq.Morto;
                        AnunciaMorte(w, e);
                        e.RespawnAtTick = e.Navio == null ? w.Tick + RespawnTicks : int.MaxValue;
                        donoFlecha.Xp += XpDe(e);
                        donoFlecha.Abates++;
                        donoFlecha.SubiuDeNivel += Ficha.Reavalia(donoFlecha);
                    }
                    // The arrow sticks in a skeleton that survives and stays loose on a kill.
                    Crava(w, in f, e.Vida > 0f ? e : null, f.Pos);
                    fim = true; break;
                }
                if (fim) { w.Flechas.RemoveAt(i); continue; }
                fim = ProjetilBateu(w, f.Pos);
                // A terrain hit sticks the arrow 0.08 past its previous position along its flight.
                if (fim) { Crava(w, in f, null, f.Ant + Vector3.Normalize(f.Vel) * 0.08f); w.Flechas.RemoveAt(i); }
            }
        }
    }

    /// <summary>
    /// Duration is SabreDur divided by attack speed. Speed is floored at 0.2 and the result at 0.14
    /// s, so speed 1.5 gives 0.28 s and any speed under 0.2 gives 2.1 s. Fury multiplies speed by
    /// 1.45.
    /// </summary>
    public static float DuracaoDoGolpe(PlayerState p)
    {
        var fan = Vestuario.FichaDaMao(p);
        float velo = fan.CadenciaCom(in p.Atrib) * Habilidades.MultVelAtaque(p) * (p.FuriaTempo > 0f ? 1.45f : 1f);
        return MathF.Max(0.14f, SabreDur / MathF.Max(0.2f, velo));
    }

    private static void GolpeDoSabre(SimWorld w, PlayerState p)
    {
        var fan = Vestuario.FichaDaMao(p);
        // Stage 2 deals 1.55× damage, 1.9 boss posture weight and 0.7 knockback instead of 0.22.
        // The crit seed mixes in the stage, so each stage rolls differently in the same tick.
        float m = p.ComboEtapa == 2 ? 1.55f : 1f;
        var (mEsc, mAle, mHab) = Vestuario.BonusDeEscala(p);
        float dano = fan.DanoCom(in p.Atrib, mEsc, mAle, mHab) * m * Habilidades.MultDanoMelee(p);
        var r = new Rng(w.Tick * 6151 + p.Id * 131 + p.ComboEtapa);
        bool crit = r.Float() < fan.CriticoCom(in p.Atrib);
        if (crit) dano *= SabreAlcance;
        p.UltimoCritico = crit;
        Golpeia(w, p, dano, fan.Alcance, crit, p.ComboEtapa >= 2 ? 1.9f : 1f,
            p.ComboEtapa == 2 ? 0.7f : 0.22f, in fan);
    }

    /// <summary>
    /// Hits every target in reach in front of the player, not just one. Bosses need a facing dot of
    /// at least 0.3 (about 72° either side); animals and skeletons need 0.35 (about 69°).
    /// </summary>
    private static void Golpeia(SimWorld w, PlayerState p, float dano, float alcance, bool crit, float pesoPostura, float knock, in FichaEspada ficha)
    {
        var frente = new Vector3(MathF.Sin(p.FacingYaw), 0f, MathF.Cos(p.FacingYaw));
        foreach (var c in w.Chefes)
        {
            if (c.Estado == EstadoChefe.Morto) continue;
            float cx = c.Pos.X - p.Position.X, cz = c.Pos.Z - p.Position.Z;
            float d2 = cx * cx + cz * cz;
            float raioCh = Chefes.Da(c.Tipo).Escala * SabreDur;
            if (d2 > (alcance + raioCh) * (alcance + raioCh)) continue;
            if (MathF.Abs(c.Pos.Y - p.Position.Y) > 2.6f) continue;
            float dist = MathF.Max(0.001f, MathF.Sqrt(d2));
            if ((cx / dist) * frente.X + (cz / dist) * frente.Z < 0.3f) continue;
            Chefes.Machuca(w, c, dano, crit, p.Id, pesoPostura);
        }
        foreach (var b in w.Bichos)
        {
            if (b.Estado == EstadoBicho.Morto || !Fauna.NoAlcance(b, p.Position, alcance, SabreAlcance)) continue;
            float bx = b.Pos.X - p.Position.X, bz = b.Pos.Z - p.Position.Z;
            float bd = MathF.Max(0.001f, MathF.Sqrt(bx * bx + bz * bz));
            if ((bx / bd) * frente.X + (bz / bd) * frente.Z < 0.35f) continue;
            Fauna.Machuca(w, b, dano, crit, p.Id);
        }
        foreach (var e in w.Esqueletos)
        {
            if (e.Estado == EstadoEsq.Morto) continue;
            float dx = e.Pos.X - p.Position.X, dz = e.Pos.Z - p.Position.Z;
            float d2 = dx * dx + dz * dz;
            // Skeleton reach adds the 0.36 body radius and allows 1.7 of height difference.
            float alcanceE = alcance + 0.36f;
            if (d2 > alcanceE * alcanceE) continue;
            if (MathF.Abs(e.Pos.Y - p.Position.Y) > 1.7f) continue;
            float dist = MathF.Max(0.001f, MathF.Sqrt(d2));
            if ((dx / dist) * frente.X + (dz / dist) * frente.Z < 0.35f) continue;
            float sofrido = Marujada.Sofrido(w, p.Id, e.Pos,
                Ficha.DanoDepoisDaArmadura(dano, ArmaduraDoEsqueleto(e)));
            e.Vida -= sofrido;
            e.Hurt = 0.3f;
            Marca(e, in ficha, sofrido);
            w.Danos.Add(new EventoDano(new Vector3(e.Pos.X, e.Pos.Y + 1.15f, e.Pos.Z),
                sofrido, crit, false, e.Vida <= 0f));
            w.Toca(IdSom.AcertoEmOsso, new Vector3(e.Pos.X, e.Pos.Y + 1.15f, e.Pos.Z));
            if (crit) w.Toca(IdSom.Critico, e.Pos);
            if (e.Estado == EstadoEsq.Patrulha) { e.Estado = EstadoEsq.Persegue; e.Timer = 0f; }
            // Knockback goes through MoveEsqueleto, so walls, drops and tower floors stop it.
            MoveEsqueleto(w, e, new Vector3((dx / dist) * knock, 0f, (dz / dist) * knock));
            if (e.Vida <= 0f)
            {
                e.Estado = EstadoEsq.Morto;
                AnunciaMorte(w, e);
                e.RespawnAtTick = e.Navio == null ? w.Tick + RespawnTicks : int.MaxValue;
                p.Xp += XpDe(e);
                p.Abates++;
                p.SubiuDeNivel += Ficha.Reavalia(p);
                // An armed skeleton drops its weapon's mould with a 35% chance. The roll is seeded
                // only by the skeleton's seed and does not change with the tick.
                if (e.Arma > 0)
                {
                    var r2 = new Rng(e.Seed ^ 0x51F7);
                    if (r2.Float() < 0.35f)
                        Queda.Espalha(w, new Vector3(e.Pos.X, e.Pos.Y + 0.8f, e.Pos.Z),
                            TipoItem.Espada, Materias.Molde(e.Arma), 1, e.Seed);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing for a player who is already dead, so a second lethal hit in the same tick adds
    /// no death. Clears attack, block, draw and heal state so nothing fires afterwards.
    /// </summary>
    public static void Mata(SimWorld w, PlayerState p)
    {
        if (p.Morto) return;
        p.Vida = 0; p.Morto = true; p.Deaths++;
        p.Velocity = Vector3.Zero;
        p.Bloqueando = false; p.AttackTime = -1f; p.ComboEtapa = 0; p.AtaqueBuffer = false;
        p.Puxada = 0f; p.CuraTempo = 0f;
        w.Mortes.Add(new EventoMorte(p.Position, p.FacingYaw, QuemMorreu.Jogador, p.RoupaAtual, 1f));
        w.Toca(IdSom.MorteDoJogador, p.Position);
    }

    internal static void AnunciaMorte(SimWorld w, Esqueleto e)
    {
        w.Mortes.Add(new EventoMorte(e.Pos, e.Yaw, QuemMorreu.Esqueleto, (byte)e.Classe, 1f));
        w.Toca(IdSom.EsqueletoDesmorona, e.Pos);
    }

    /// <summary>
    /// A roll protects only between RollInvulInicio and RollInvulFim seconds after it began.
    /// </summary>
    public static bool EsquivaInvulneravel(PlayerState p)
    {
        if (p.RollTime <= 0f) return false;
        float t = SimConfig.RollDuracao - p.RollTime;
        return t >= SimConfig.RollInvulInicio && t < SimConfig.RollInvulFim;
    }

    public static bool Intocavel(PlayerState p) => p.InvulTime > 0f || EsquivaInvulneravel(p);

    /// <summary>
    /// deDir points from the source toward the player. Blocking cuts damage to 25% only when the
    /// source is in front (facing dot above 0.2, about 78° either side). The block costs 12 stamina
    /// plus worn weight × PesoNoBloqueio, floored at 0, and armour applies after the cut.
    /// </summary>
    public static void MachucaJogador(SimWorld w, PlayerState p, float dano, bool crit, Vector3 deDir)
    {
        if (Intocavel(p)) return;
        var frente = new Vector3(MathF.Sin(p.FacingYaw), 0f, MathF.Cos(p.FacingYaw));
        if (p.Bloqueando && Vector3.Dot(frente, -deDir) > 0.2f)
        {
            dano *= 0.25f; p.Stamina = MathF.Max(0f, p.Stamina - 12f - Vestuario.PesoVestido(p) * SimConfig.PesoNoBloqueio);
            p.StaminaHoldTick = SimConfig.StaminaHold;
        }
        dano = Ficha.DanoDepoisDaArmadura(dano, (Ficha.Armadura(in p.Atrib) * Vestuario.MultVitalidade(p) + Vestuario.ArmaduraVestida(p)) * (1f + Habilidades.Resistencia(p)));
        p.Vida -= dano; p.HurtTime = 0.4f;
        w.Danos.Add(new EventoDano(new Vector3(p.Position.X, p.Position.Y + 1.25f, p.Position.Z),
            dano, crit, true, p.Vida <= 0f));
        w.Toca(IdSom.DanoNoJogador, p.Position);
        // Knockback adds 3.5 to horizontal velocity along deDir, and a lethal hit ends in Mata.
        p.Velocity.X += deDir.X * 3.5f;
        p.Velocity.Z += deDir.Z * 3.5f;
        if (p.Vida <= 0f) Mata(w, p);
    }

    private static void Marca(Esqueleto e, in FichaEspada f, float sofrido)
    {
        // Burn per second is the dealt damage × Queima, and the stronger of the old and new values
        // is kept. Freeze strength is 1 − 1 / (1 + Gela × 2.2), so Gela 0.5 gives about 0.52, and
        // it never reaches 1.
        if (f.Queima > 0f)
        {
            e.QueimaDps = MathF.Max(e.QueimaDps, sofrido * f.Queima);
            e.QueimaTempo = QueimaDura;
        }
        if (f.Gela > 0f)
        {
            e.GeloForca = MathF.Max(e.GeloForca, 1f - 1f / (1f + f.Gela * AlcanceVert));
            e.GeloTempo = GeloDura;
        }
    }

    public static float AtrasoDoGelo(Esqueleto e) => e.GeloTempo > 0f ? e.GeloForca : 0f;

    private static void TickEsqueleto(SimWorld w, Esqueleto e)
    {
        // Burning can kill a skeleton, and such a death grants no XP.
        if (e.QueimaTempo > 0f && e.Estado != EstadoEsq.Morto)
        {
            e.QueimaTempo -= SimConfig.Dt;
            e.Vida -= e.QueimaDps * SimConfig.Dt;
            if (e.Vida <= 0f)
            {
                e.Estado = EstadoEsq.Morto;
                AnunciaMorte(w, e);
                e.RespawnAtTick = e.Navio == null ? w.Tick + RespawnTicks : int.MaxValue;
            }
        }
        if (e.GeloTempo > 0f) e.GeloTempo -= SimConfig.Dt;

        if (e.Estado == EstadoEsq.Morto)
        {
            // A dead skeleton waits for its respawn tick and for no player to be within
            // RespawnLongeM of Home. Dead ship skeletons have int.MaxValue there, so they never
            // return.
            if (w.Tick < e.RespawnAtTick) return;
            foreach (var (_, p) in w.Players)
                if (System.Numerics.Vector3.DistanceSquared(p.Position, e.Home) < SimConfig.RespawnLongeM * SimConfig.RespawnLongeM) return;
            e.Vida = e.VidaMax;
            e.Estado = EstadoEsq.Patrulha;
            var spawn = e.Home;
            // Non-tower skeletons try 8 spots 2 to 7 from Home, on ground within 2.5 of Home's
            // height where a body fits. If none works they fall back to Home. Tower guards always
            // return to Home.
            if (e.AndarDaTorre < 0)
            {
                var sr = new Rng(e.Seed ^ w.Tick);
                for (int tent = 0; tent < 8; tent++)
                {
                    float ang = sr.Float() * 6.2831855f, off = 2f + sr.Float() * 5f;
                    var ponto = new Vector3(e.Home.X + MathF.Sin(ang) * off, e.Home.Y, e.Home.Z + MathF.Cos(ang) * off);
                    float chao2 = ChaoPerto(w, ponto, out _, 6f);
                    if (chao2 <= float.MinValue || MathF.Abs(chao2 - e.Home.Y) > 2.5f) continue;
                    ponto.Y = chao2;
                    if (CabeDePe(w, ponto)) { spawn = ponto; break; }
                }
            }
            e.Pos = spawn; e.Timer = 0f; e.Cooldown = 0f; e.Hurt = 0f;
            return;
        }

        e.Hurt = MathF.Max(0f, e.Hurt - SimConfig.Dt);
        e.Cooldown = MathF.Max(0f, e.Cooldown - SimConfig.Dt);
        e.Lentidao = MathF.Max(0f, e.Lentidao - SimConfig.Dt);
        Cai(w, e);

        // The target is the nearest live player by horizontal distance. Height is checked only in
        // the state rules below.
        PlayerState? alvo = null; float melhor = float.MaxValue;
        foreach (var (_, p) in w.Players)
        {
            if (p.Morto) continue;
            float dx = p.Position.X - e.Pos.X, dz = p.Position.Z - e.Pos.Z;
            float d2 = dx * dx + dz * dz; if (d2 < melhor) { melhor = d2; alvo = p; }
        }
        float dist = alvo == null ? float.MaxValue : MathF.Sqrt(melhor);

        switch (e.Estado)
        {
            case EstadoEsq.Patrulha:
                // Patrol turns to chase for a player within sight (1.5× for ranged classes) and
                // less than 6 vertically. Otherwise the skeleton wanders near Home.
                if (alvo != null && dist < EsqVer * (Classes.Da(e.Classe).ADistancia ? 1.5f : 1f) && MathF.Abs(alvo.Position.Y - e.Pos.Y) < 6f)
                {
                    e.Estado = EstadoEsq.Persegue; e.Timer = 0f; break;
                }
                Perambula(w, e);
                break;
            case EstadoEsq.Persegue:
            {
                var cl2 = Classes.Da(e.Classe);
                if (alvo == null || dist > EsqVer * (cl2.ADistancia ? AlcanceVert : 1.6f))
                { e.Estado = EstadoEsq.Patrulha; e.Timer = 0f; break; }
                e.Yaw = MathF.Atan2(alvo.Position.X - e.Pos.X, alvo.Position.Z - e.Pos.Z);
                // A slowed skeleton chases at 22% speed. No skeleton moves while Hurt is above 0,
                // the 0.3 s stagger set by each hit.
                float vel = (e.Lentidao > 0f ? EsqVel * 0.22f : EsqVel) * cl2.MultVel;
                if (cl2.ADistancia)
                {
                    bool visao = NaLinhaDeVisao(w, e.Pos, alvo.Position);
                    bool atira = visao && dist < cl2.AlcanceMax && MathF.Abs(alvo.Position.Y - e.Pos.Y) < 4.5f;
                    // Ranged skeletons back off toward a point mirrored away from a player closer
                    // than Colado. They close in when they lack line of sight or are beyond
                    // AlcanceIdeal. They fire when they see a target within AlcanceMax and 4.5
                    // vertically, once cooldown is over.
                    if (dist < cl2.Colado && e.Hurt <= 0f)
                    {
                        Vector3 longe = e.Pos + (e.Pos - alvo.Position);
                        Anda(w, e, longe, vel);
                    }
                    else if (e.Hurt <= 0f && (!visao || dist > cl2.AlcanceIdeal)) Anda(w, e, alvo.Position, vel);
                    if (atira && e.Cooldown <= 0f)
                    {
                        e.Estado = EstadoEsq.Ataca; e.Timer = 0f; EncadeiaGolpe(e);
                    }
                }
                else
                {
                    float alcE = Vestuario.FichaDaMao(e.Arma).Alcance;
                    // Melee skeletons strike inside 85% of their reach, within 1.6 vertically, and
                    // only step closer beyond 60% of it. Between the two they wait for cooldown.
                    if (dist < alcE * 0.85f && e.Cooldown <= 0f && MathF.Abs(alvo.Position.Y - e.Pos.Y) < 1.6f)
                    { e.Estado = EstadoEsq.Ataca; e.Timer = 0f; EncadeiaGolpe(e); }
                    else if (e.Hurt <= 0f && dist > alcE * 0.6f) Anda(w, e, alvo.Position, vel);
                }
                break;
            }
            case EstadoEsq.Ataca:
            {
                e.Timer += SimConfig.Dt;
                if (alvo != null) e.Yaw = MathF.Atan2(alvo.Position.X - e.Pos.X, alvo.Position.Z - e.Pos.Z);
                var fan = Vestuario.FichaDaMao(e.Arma);
                float telegrafo = TelegrafoDe(e);
                var cl = Classes.Da(e.Classe);
                if (cl.ADistancia)
                {
                    // The shot or blow happens exactly once, on the tick where Timer first reaches
                    // the telegraph time (previous Timer < telegraph ≤ Timer). No target on that
                    // tick means no attack.
                    if (e.Timer - SimConfig.Dt < telegrafo && e.Timer >= telegrafo && alvo != null)
                    {
                        float dano = fan.DanoCom(in e.Atrib) * cl.MultDano;
                        Classes.Dispara(w, e, alvo, dano);
                    }
                    if (e.Timer >= telegrafo + 0.35f) { e.Estado = EstadoEsq.Persegue; e.Timer = 0f; e.Cooldown = cl.Descanso / Ficha.MultVelAtaque(in e.Atrib); }
                }
                else
                {
                    if (e.Timer - SimConfig.Dt < telegrafo && e.Timer >= telegrafo && alvo != null)
                    {
                        float dx = alvo.Position.X - e.Pos.X, dz = alvo.Position.Z - e.Pos.Z;
                        float d2 = MathF.Sqrt(dx * dx + dz * dz);
                        // Reach is re-checked at release: 1.25 × reach × scale across and 1.6 ×
                        // scale up. A player who leaves during the windup is missed.
                        if (d2 < fan.Alcance * 1.25f * e.Escala && MathF.Abs(alvo.Position.Y - e.Pos.Y) < 1.6f * e.Escala)
                        {
                            float dano = fan.DanoCom(in e.Atrib) * cl.MultDano;
                            var r = new Rng(w.Tick * 7919 + e.Seed);
                            bool crit = r.Float() < fan.CriticoCom(in e.Atrib);
                            if (crit) dano *= SabreAlcance;
                            MachucaJogador(w, alvo, dano, crit, new Vector3(dx / MathF.Max(0.001f, d2), 0f, dz / MathF.Max(0.001f, d2)));
                        }
                    }
                    // After telegraph + 0.3 s (0.35 s for ranged) the skeleton goes back to
                    // chasing, with cooldown set to class rest divided by attack speed.
                    if (e.Timer >= telegrafo + 0.3f)
                    { e.Estado = EstadoEsq.Persegue; e.Timer = 0f; e.Cooldown = cl.Descanso / Ficha.MultVelAtaque(in e.Atrib); }
                }
                break;
            }
        }
    }

    private static float ChaoDoEsqueleto(SimWorld w, Esqueleto e, Vector3 pos, out bool coberto, float alcance)
    {
        // On a ship the deck is the only floor. Points within 0.3 of the sides or 0.6 of the ends
        // count as no ground, so MoveEsqueleto refuses them.
        var nv = e.Navio;
        if (nv != null)
        {
            coberto = false;
            var l = Vector3.Transform(pos - nv.Position, Matrix4x4.Transpose(nv.Rot));
            if (MathF.Abs(l.X) > nv.HalfWid - 0.3f || MathF.Abs(l.Z) > nv.HalfLen - 0.6f) return float.MinValue;
            return nv.LocalToWorld(l.X, l.Z, 0).Y;
        }
        return ChaoPerto(w, pos, out coberto, alcance);
    }

    private static void Cai(SimWorld w, Esqueleto e)
    {
        // Applies gravity toward ground found within 14 below, and snaps up if the skeleton has
        // sunk under it. With no ground found, the skeleton stays where it is.
        float chao = ChaoDoEsqueleto(w, e, e.Pos, out _, 14f);
        if (chao <= float.MinValue) return;
        if (e.Pos.Y <= chao + 0.02f)
        {
            if (e.Pos.Y < chao) e.Pos = new Vector3(e.Pos.X, chao, e.Pos.Z);
            e.VelY = 0f; return;
        }
        e.VelY -= SimConfig.Gravity * SimConfig.Dt;
        float ny = e.Pos.Y + e.VelY * SimConfig.Dt;
        if (ny <= chao) { ny = chao; e.VelY = 0f; }
        e.Pos = new Vector3(e.Pos.X, ny, e.Pos.Z);
    }

    private static void EncadeiaGolpe(Esqueleto e)
    {
        var cl = Classes.Da(e.Classe);
        // The stage advances (wrapping after 2) only when a new attack starts while cooldown is
        // still running and below 1.6× the class rest; otherwise it restarts at 0.
        e.ComboEtapa = e.Cooldown > 0.001f && e.Cooldown < cl.Descanso * 1.6f ? (e.ComboEtapa + 1) % 3 : 0;
    }

    public static float DuracaoDoGolpeEsq(Esqueleto e) => TelegrafoDe(e) + (Classes.Da(e.Classe).ADistancia ? 0.35f : 0.3f);

    /// <summary>
    /// The windup is the class telegraph divided by attack speed, never under 0.18 s.
    /// </summary>
    public static float TelegrafoDe(Esqueleto e)
        => MathF.Max(0.18f, Classes.Da(e.Classe).Telegrafo / Ficha.MultVelAtaque(in e.Atrib));

    private static void Perambula(SimWorld w, Esqueleto e)
    {
        // The wander target changes every 240 ticks: the tick bucket is mixed with the seed and
        // scrambled by shift-xor steps. Bits 0–9 choose the angle, and bits 10–17 a radius up to
        // 3.5 from Home.
        uint h = (uint)(e.Seed ^ (w.Tick / 240 * 2654435761));
        h ^= h << 13; h ^= h >> 17; h ^= h << 5;
        float ang = (h & 1023) / 1024f * 6.2831855f;
        float raio = ((h >> 10) & 255) / 255f * 3.5f;
        var alvo = e.Home + new Vector3(MathF.Sin(ang) * raio, 0f, MathF.Cos(ang) * raio);
        float dx = alvo.X - e.Pos.X, dz = alvo.Z - e.Pos.Z;
        // The skeleton rests within about 0.59 of its target (0.35 squared) and otherwise walks at
        // 1.2, or 0.3 when slowed.
        if (dx * dx + dz * dz < 0.35f) return;
        e.Yaw = MathF.Atan2(dx, dz);
        Anda(w, e, alvo, e.Lentidao > 0f ? 0.3f : 1.2f);
    }

    private static void Anda(SimWorld w, Esqueleto e, Vector3 ate, float vel)
    {
        float dx = ate.X - e.Pos.X, dz = ate.Z - e.Pos.Z;
        float d = MathF.Sqrt(dx * dx + dz * dz);
        if (d < 0.01f) return;

        // If the distance has not shrunk by 0.02 per call for 0.5 s, the skeleton sidesteps for
        // 1.5 s. It always picks the same side, from its seed's lowest bit.
        if (d < e.DistAnterior - 0.02f) e.SemAvanco = 0f;
        else e.SemAvanco += SimConfig.Dt;
        e.DistAnterior = d;
        if (e.ContornaTempo > 0f) e.ContornaTempo -= SimConfig.Dt;
        else if (e.SemAvanco > 0.5f)
        {
            e.ContornaTempo = 1.5f;
            e.SemAvanco = 0f;
            e.ContornaLado = (e.Seed & 1) == 0 ? 1f : -1f;
        }

        float mx, mz;
        if (e.ContornaTempo > 0f)
        {
            // A sidestep moves mostly perpendicular to the target with 0.35 of forward pull,
            // normalised to full speed.
            float ox = dz / d * e.ContornaLado, oz = -dx / d * e.ContornaLado;
            float ax = (dx / d) * 0.35f, az = (dz / d) * 0.35f;
            float tx = ox + ax, tz = oz + az;
            float ml = MathF.Sqrt(tx * tx + tz * tz);
            mx = tx / ml * vel * SimConfig.Dt;
            mz = tz / ml * vel * SimConfig.Dt;
        }
        else
        {
            mx = (dx / d) * vel * SimConfig.Dt;
            mz = (dz / d) * vel * SimConfig.Dt;
        }
        // Tries the full move, then only X, then only Z, so a skeleton slides along walls. The
        // stride counter advances only on success.
        bool andou = MoveEsqueleto(w, e, new Vector3(mx, 0f, mz))
                   || MoveEsqueleto(w, e, new Vector3(mx, 0f, 0f))
                   || MoveEsqueleto(w, e, new Vector3(0f, 0f, mz));
        if (andou) e.Passada += vel * SimConfig.Dt * 2.6f;
    }

    private static bool MoveEsqueleto(SimWorld w, Esqueleto e, Vector3 delta)
    {
        // Searches ground at the new XZ, from the current height down 3.2. The move fails with no
        // ground, a rise over 2.2, a drop over 2.2, leaving the floor band, or a body that does
        // not fit.
        if (delta.X == 0f && delta.Z == 0f) return false;
        float nx = e.Pos.X + delta.X, nz = e.Pos.Z + delta.Z;
        float chao = ChaoDoEsqueleto(w, e, new Vector3(nx, e.Pos.Y, nz), out _, 3.2f);
        if (chao <= float.MinValue) return false;
        float dif = chao - e.Pos.Y;
        if (dif > AlcanceVert) return false;
        if (dif < -2.2f) return false;//queda
        if (e.PisoPreso > float.MinValue && MathF.Abs(chao - e.PisoPreso) > FaixaDoAndar) return false;
        // The fit uses a 1.2-tall body whose edge columns skip 4 low cells. Vegetation is then
        // checked over the full 1.7.
        if (!CabeDePe(w, new Vector3(nx, chao, nz), 4, 1.2f)) return false;
        if (!LivreDeSolidos(w, new Vector3(nx, chao, nz), RaioCorpo, 1.7f)) return false;

        // Stepping up snaps the feet onto the new ground. Stepping down keeps the current height
        // and leaves the descent to Cai.
        e.Pos = new Vector3(nx, dif >= 0f ? chao : e.Pos.Y, nz);
        return true;
    }
}
