using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

public sealed class ShipHull
{
    /// <summary>
    /// Edge of one block in world units; every cell/world conversion here goes through it.
    /// </summary>
    public const float B = 0.5f;

    private readonly Voxels _v;

    //consts de forma
    public const float MeiaCorpo = 0.42f;
    public const float MeiaPonta = 0.58f;
    public const float MeiaAfinaProa = 0.95f;
    public const float MeiaAfinaPopa = 0.62f;
    public const int MeiaEscotilha = 1;
    public const float FolgaBoa = 1f;
    /// <summary>
    /// Montar's bow margin in iz1 is sized for this many segments, so change both together.
    /// </summary>
    public const int LancesGurupes = 9;

    public int X0 => _v.X0;
    public int Y0 => _v.Y0;
    public int Z0 => _v.Z0;
    public int NX => _v.NX;
    public int NY => _v.NY;
    public int NZ => _v.NZ;

    public ShipHull(int x0, int y0, int z0, int nx, int ny, int nz)
    {
        _v = new Voxels(x0, y0, z0, nx, ny, nz);
    }

    public BlocoNavio Get(int ix, int iy, int iz) => (BlocoNavio)_v.Get(ix, iy, iz);
    public void Set(int ix, int iy, int iz, BlocoNavio m) => _v.Set(ix, iy, iz, (byte)m);
    public bool Solido(int ix, int iy, int iz) => _v.Solido(ix, iy, iz);

    public static Vector3 Canto(int ix, int iy, int iz) => new Vector3(ix * B, iy * B, iz * B);
    /// <summary>
    /// Floors, so negative coordinates round down: Cel(-0.1) is -1, not 0.
    /// </summary>
    public static int Cel(float v) => (int)MathF.Floor(v / B);
    /// <summary>
    /// Each index is offset by 4096 into its own 20-bit field, so keys stay distinct only for iy
    /// and iz in -4096..1044479; iz below -4096 would spill into the upper fields.
    /// </summary>
    public static long Chave(int ix, int iy, int iz) =>
        (long)(ix + 4096) << 40 | (long)(iy + 4096) << 20 | (uint)(iz + 4096);

    //qual a meia largura (de coberta, em x) no cavername z —
    //a proa afina mais rapido que a popa
    public static float Meia(ShipSpec s, float z)
    {
        float u = z / s.HalfLen; //-1 popa .. +1 proa
        float au = MathF.Abs(u);
        // At either end |u| is 1, so k is 1 and the width is 5% of HalfWid at the bow and 38% at
        // the stern; past the ends it clamps to zero.
        if (au > 1f) return 0f;
        if (au <= MeiaCorpo) return s.HalfWid;
        float k = (au - MeiaCorpo) / MeiaPonta;
        float c = 1f - k * k * (u > 0 ? MeiaAfinaProa : MeiaAfinaPopa);
        return s.HalfWid * MathF.Max(0f, c);
    }

    //fundo do casco: sobe nas pontas
    public static float Fundo(ShipSpec s, float z)
    {
        float a = MathF.Abs(z / s.HalfLen);
        // Gives -1.5 amidships, rising to -0.5 at either end.
        return -1.5f + 1f * a * a * a;
    }

    // piso do convés: tombadilho na popa, degraus no berço, sobe na ponta da proa
    public static float Piso(ShipSpec s, float z)
    {
        if (z <= s.QuarterEnd) return s.DeckY + s.QuarterH; //tombadilho de ré
        if (z <= s.QuarterStart) //berço de ré: degraus até o tombadilho
        {
            // Step count is QuarterH / B, with one block at QuarterStart rising toward QuarterEnd.
            // This branch is reached only when QuarterEnd < z <= QuarterStart, so the divisor is
            // positive.
            int k = System.Math.Clamp(
                (int)((s.QuarterStart - z) / (s.QuarterStart - s.QuarterEnd) * (s.QuarterH / B)) + 1,
                1, (int)(s.QuarterH / B));
            return s.DeckY + k * B;
        }
        float dp = z - (s.HalfLen - 2.5f); //sobe só na ponta da proa
        // The rise starts 2.5 short of the tip: dp 0.1 gives 0.5, dp 0.8 gives 1.0, and it is
        // capped at 1.5 from dp 1.6 on.
        return dp <= 0 ? s.DeckY : s.DeckY + MathF.Min(1.5f, MathF.Floor(dp / 0.8f) * B + B);
    }

    //topo da borda — arredondado ao bloco mais proximo
    public static float Borda(ShipSpec s, float z)
    {
        float a = MathF.Abs(z / s.HalfLen);
        // Bulwark is 1 above the floor, and one block taller where 1.4·a³ rounds to 1, from about
        // 71% of the half-length outward.
        return Piso(s, z) + 1f + MathF.Round(1.4f * a * a * a) * B;
    }

    private static bool Fora(ShipSpec s, float x, float z) => MathF.Abs(x) > Meia(s, z);

    /// <summary>
    /// The shell fill comes first because the keel, stern windows and hatch frame only write next
    /// to or over blocks the fill left.
    /// </summary>
    public static ShipHull Montar(ShipSpec s)
    {
        int ix0 = Cel(-s.HalfWid) - 1, ix1 = Cel(s.HalfWid) + 1;
        // Two spare cells aft for the stern post, and at the bow room for the LancesGurupes
        // bowsprit segments plus one.
        int iz0 = Cel(-s.HalfLen) - 2, iz1 = Cel(s.HalfLen) + 9 + 1;
        // Reaches down to -2.2 to hold the keel under the -1.5 bottom, and up to 4 above the
        // quarterdeck for the bulwarks.
        int iy0 = Cel(-2.2f), iy1 = Cel(s.DeckY + s.QuarterH + 4f);
        var h = new ShipHull(ix0, iy0, iz0, ix1 - ix0 + 1, iy1 - iy0 + 1, iz1 - iz0 + 1);

        for (int iz = iz0; iz <= iz1; iz++)
        {
            float z = (iz + 0.5f) * B;
            float hw = Meia(s, z);
            // Frames this narrow are skipped, since no block centre (|x| >= 0.25) would fit
            // anyway.
            if (hw < B * 0.45f) continue;
            float fundo = Fundo(s, z), piso = Piso(s, z), borda = Borda(s, z);

            for (int ix = ix0; ix <= ix1; ix++)
            {
                //casca: bloco com vizinho fora do casco em x ou z
                float x = (ix + 0.5f) * B;
                if (MathF.Abs(x) > hw) continue; //fora do bojo

                // The aft-most row is always shell, which closes the stern. Only x and z
                // neighbours count; topo and baixo handle the top and bottom layers.
                bool casca = iz == iz0 || Fora(s, x + B, z) || Fora(s, x - B, z)
                                       || Fora(s, x, z + B) || Fora(s, x, z - B);

                for (int iy = iy0; iy <= iy1; iy++)
                {
                    float y = iy * B + B * 0.5f;
                    if (y > fundo && y < piso)
                    {
                        bool topo = y > piso - B;
                        bool baixo = y < fundo + B;
                        // Inside the hull only the shell, deck layer and bottom layer get blocks,
                        // so it stays hollow.
                        if (!casca && !topo && !baixo)
                            continue;
                        BlocoNavio m;
                        // The deck alternates by ix. Below the deck, height picks the material:
                        // below -B is bottom, -B..0 is the stripe band, and above that is planking
                        // alternating by iz.
                        if (topo)
                            m = (ix & 1) == 0 ? BlocoNavio.Conves : BlocoNavio.ConvesEsc;
                        else if (y < -B)
                            m = BlocoNavio.Fundo;
                        else if (y < 0f)
                            m = BlocoNavio.Listra;
                        else
                            m = (iz & 1) == 0 ? BlocoNavio.Casco : BlocoNavio.CascoEsc;
                        h.Set(ix, iy, iz, m);
                    }
                    else if (casca && y > piso && y < borda)
                    {
                        // Bulwark goes on the shell only: the top block is rail, then belt down to
                        // 1 below the top, then planking.
                        var m = y > borda - B ? BlocoNavio.Trave
                              : y > borda - 1f ? BlocoNavio.Cinta
                              : (iz & 1) == 0 ? BlocoNavio.Casco : BlocoNavio.CascoEsc;
                        h.Set(ix, iy, iz, m);
                    }
                }
            }
        }

        //quilha, popa(janelas), gurupes em degraus, portaloes, escotilha
        Quilha(h, s); Popa(h, s); Gurupes(h, s); Portalos(h, s); Escotilha(h, s);
        return h;
    }

    // escotilha do convés de cima — posicao
    public static float EscotilhaZ(ShipSpec s)
    {
        float lo = s.QuarterStart + B, hi = s.HalfLen - 4f;
        // With no room between lo and hi, the midpoint is used unchecked.
        if (hi <= lo) return (lo + hi) * 0.5f;
        float cur = (lo + hi) * 0.5f, best = -1f;
        // o buraco da escada nao pode ficar perto de mastros, cabrestante, canhoes nem da escada
        float sup = MathF.Min(hi, lo + ComprimentoDaEscada(s, lo)); // a escada inteira cabe depois de lo
        // Scans forward in 0.25 steps. The first spot with every object at least 1 away wins;
        // otherwise the spot with the most room. Since sup <= hi, this runs at least once.
        for (float z = sup; z <= hi; z += 0.25f)
        {
            float comp = ComprimentoDaEscada(s, z);
            float re = z - comp;
            // Zero when the object lies within the ladder's span [re, z], else the gap to its
            // nearer end.
            float Dist(float zo) => zo > z ? zo - z : (zo < re ? re - zo : 0f);
            float m = float.MaxValue;
            foreach (var ms in s.Masts) m = MathF.Min(m, Dist(ms.Z));
            m = MathF.Min(m, Dist(s.CapstanZ));
            foreach (var c in s.Cannons) m = MathF.Min(m, Dist(c.Z));
            m = MathF.Min(m, Dist(s.LadderZ));
            if (m >= 1f) return z;
            if (m > best) { best = m; cur = z; }// o menos apertado ate agora
        }
        return cur;
    }

    // degraus da escada no z: do convés de cima ate o fundo
    private static int DegrausEm(ShipSpec s, float z) =>
        Cel(Piso(s, z) - B) - Cel(Fundo(s, z) + B) + 1;

    /// <summary>
    /// One block aft per rung. With floor 1.0 and bottom -1.5: Cel(0.5)=1 and Cel(-1.0)=-2, giving
    /// 4 rungs and a length of 2.0.
    /// </summary>
    public static float ComprimentoDaEscada(ShipSpec s, float z) =>
        DegrausEm(s, z) * B;

    public static int DegrausDaEscada(ShipSpec s) => DegrausEm(s, EscotilhaZ(s));

    private static void Escotilha(ShipHull h, ShipSpec s)
    {
        //escada em degraus: um bloco pra baixo e um pra ré por degrau
        float zo = EscotilhaZ(s);
        int iz = Cel(zo), iyC = Cel(Piso(s, zo) - B), iyB = Cel(Fundo(s, zo) + B);
        int deg = iyC - iyB + 1;
        // Fewer than two rungs leaves the deck untouched.
        if (deg < 2) return;
        // Rungs and opening are four blocks wide, cells -2..1 about the centreline.
        var patamares = new System.Collections.Generic.List<(int iy, int iz)>();
        // Rung k sits k cells under the deck layer and k-1 cells aft of the hatch.
        for (int k = 1; k <= deg; k++)
            patamares.Add((iyC - k, iz - (k - 1)));
        //degraus de trave
        foreach (var (iy, c) in patamares)
            for (int ix = -MeiaEscotilha * 2; ix <= MeiaEscotilha * 2 - 1; ix++)
                h.Set(ix, iy, c, BlocoNavio.Trave);

        //abertura no convés, so na altura do convés de cima
        foreach (var (iy, c) in patamares)
            for (int ix = -MeiaEscotilha * 2; ix <= MeiaEscotilha * 2 - 1; ix++)
                h.Set(ix, iyC, c, BlocoNavio.Ar);

        // moldura de trave em volta da abertura, so onde ja ha bloco
        int izA = iz - deg;
        // The frame reaches one cell past each end and side of the opening and only overwrites
        // non-air cells, so gaps already cut stay open.
        int izB = iz + 1;
        for (int c = izA; c <= izB; c++)
            for (int ix = -MeiaEscotilha * 2 - 1; ix <= MeiaEscotilha * 2; ix++)
                if ((c == izA || c == izB || ix == -MeiaEscotilha * 2 - 1 || ix == MeiaEscotilha * 2) && h.Get(ix, iyC, c) != BlocoNavio.Ar)
                    h.Set(ix, iyC, c, BlocoNavio.Trave);
    }

    private static void Gurupes(ShipHull h, ShipSpec s)
    {
        // izP is the bow-tip cell; the spar starts at the floor height of the last half-block of
        // deck.
        int izP = Cel(s.HalfLen), hBase = Cel(Piso(s, s.HalfLen - B * 0.5f));
        for (int k = 0; k < LancesGurupes; k++)
        {
            // Rises one block every three segments, so 9 segments rise 2.
            if (k > 0 && k % 3 == 0) hBase += 1;
            for (int off = -1; off <= 0; off++)
                h.Set(off, hBase, izP + k, BlocoNavio.Trave);
        }
    }

    // quilha: bloco saliente no plano de simetria, de popa a proa.
    private static void Quilha(ShipHull h, ShipSpec s)
    {
        // Stops one cell short of each end, and adds a keel block under the bottom cell only where
        // that cell is filled.
        for (int iz = Cel(-s.HalfLen) + 1; iz <= Cel(s.HalfLen) - 1; iz++)
        {
            float z = (iz + 0.5f) * B;
            int yq = Cel(Fundo(s, z)) - 1; // abaixo do fundo
            for (int off = -1; off <= 0; off++)
                if (h.Get(off, yq + 1, iz) != BlocoNavio.Ar) h.Set(off, yq, iz, BlocoNavio.Trave);
        }
        // Stern post one cell aft of the hull, spanning cells Cel(-1)..Cel(0.4), i.e. -2..0.
        int izT = Cel(-s.HalfLen);
        for (int iy = Cel(-1f); iy <= Cel(0.40f); iy++)
            for (int off = -1; off <= 0; off++)
                h.Set(off, iy, izT - 1, BlocoNavio.Trave);
    }

    // popa: fileira de janelas no espelho, vidro alternando com trave
    private static void Popa(ShipHull h, ShipSpec s)
    {
        int izT = Cel(-s.HalfLen);
        float z = (izT + 0.5f) * B;
        float hw = Meia(s, z);
        int iyF = Cel(s.DeckY - 1f);
        // Skips the outermost column on each side and only replaces existing blocks: glass on even
        // ix, rail on odd.
        for (int ix = Cel(-hw) + 1; ix <= Cel(hw) - 1; ix++)
            if (h.Get(ix, iyF, izT) != BlocoNavio.Ar)
                h.Set(ix, iyF, izT, (ix & 1) == 0 ? BlocoNavio.Vidro : BlocoNavio.Trave);
    }

    // portaloes de embarque dos dois bordos: abertura na borda, na altura da escada
    private static void Portalos(ShipHull h, ShipSpec s)
    {
        // Clears one layer, at Cel(DeckY + B), two cells long ending at the ladder's cell.
        int iz = Cel(s.LadderZ), iyC = Cel(s.DeckY + B);

        for (int side = -1; side <= 1; side += 2)
        {
            // The -1 on the positive side mirrors the 3-wide gap: LadderX 2 clears cells -5..-3
            // and 2..4.
            int ix = Cel(side * s.LadderX) + (side > 0 ? -1 : 0);
            for (int k = -1; k <= 0; k++)
                for (int j = -1; j <= 1; j++) h.Set(ix + j, iyC, iz + k, BlocoNavio.Ar);
        }
    }

    public List<Aabb> ParaSolidos() => _v.ParaSolidos(B, null);
}
