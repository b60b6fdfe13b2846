using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>
/// Uma árvore feita de blocos: o tronco de baixo pra cima e a copa de folhas.
///
/// Três tipos:
///   - copada   (carvalho): a copa espalhada em várias bolhas;
///   - betula: comprida, com uma bola de folha lima no alto;
///   - pinheiro  (abeto): reto, com a copa que estreita pra cima;
/// e, do grau 2 em diante, a mesma coisa mais comprida e com a
/// folha que vai trocando a cor (ver <see cref="Comgrau"/>).
/// </summary>
public sealed class Arvore
{
    public readonly TipoArvore Tipo;
    public readonly int Seed;
    public readonly Voxels V;
    public float Altura { get; private set; }

    /// <summary>Lado de um bloco, em unidades do mundo.</summary>
    public const float B = 0.5f;

    Arvore(TipoArvore tipo, int seed, Voxels v)
    {
        Tipo = tipo;
        Seed = seed;
        V = v;
    }

    /// <summary>Bloco na posição dada.</summary>
    public BlocoVeg Get(int ix, int iy, int iz) => (BlocoVeg)V.Get(ix, iy, iz);

    /// <summary>Se o bloco na posição dada é sólido.</summary>
    public bool Solido(int ix, int iy, int iz) => V.Solido(ix, iy, iz);

    /// <summary>Quanto cada caixa de tronco e galho engrossa de cada lado, na horizontal.</summary>
    public const float Engrossa = 0.22f;

    /// <summary>Altura até onde a folha não é sólida: dá pra passar por baixo da copa.</summary>
    public const float Passagem = 1.9f;

    /// <summary>Caixas sólidas da árvore: tronco e galho engrossados em
    /// <see cref="Engrossa"/>, e a folha só da <see cref="Passagem"/> pra cima.</summary>
    public List<Aabb> Solidos()
    {
        var lista = new List<Aabb>();
        // Values 1..4 and TroncoVelho become wood boxes widened by Engrossa on X and Z only. For example, a block
        // spanning 0..0.5 becomes -0.22..0.72, and its height is unchanged.
        foreach (var c in V.ParaSolidos(B, m => (m >= 1 && m <= 4) || m == (byte)BlocoVeg.TroncoVelho))
            lista.Add(new Aabb(new Vector3(c.Min.X - Engrossa, c.Min.Y, c.Min.Z - Engrossa),
                new Vector3(c.Max.X + Engrossa, c.Max.Y, c.Max.Z + Engrossa)));
        foreach (var c in V.ParaSolidos(B, m => m >= 5 && m <= 8))
        {
            // Values 5..8 are leaves.
            if (c.Max.Y <= Passagem) continue;       // folha toda abaixo da passagem
            // A leaf box that straddles Passagem is cut at it. For example, Y 1.5..2.5 becomes
            // 1.9..2.5.
            lista.Add(c.Min.Y >= Passagem ? c : new Aabb(new Vector3(c.Min.X, Passagem, c.Min.Z), c.Max));
        }
        return lista;
    }

    /// <summary>Gera uma árvore do tipo e semente dados; determinística.
    ///
    /// grau: do grau 2 em diante a árvore fica mais comprida (<see cref="Estirao"/>)
    /// e a folha muda de cor (<see cref="Comgrau"/>).</summary>
    public static Arvore Gerar(TipoArvore tipo, int seed, int grau = 0)
    {
        // Any type other than Betula or Pinheiro is built as Copada.
        Arvore a = tipo switch
        {
            TipoArvore.Betula => Betula(seed, grau),
            TipoArvore.Pinheiro => Pinheiro(seed, grau),
            _ => Copada(seed, grau),
        };
        // Recolouring runs on the finished shape, so it sees every trunk, branch and leaf block.
        return Comgrau(a, grau);
    }

    /// <summary>Quanto a árvore estica com o grau: do grau 2 em diante fica mais comprida.</summary>
    static float Estirao(int grau) => grau switch { 2 => 1.07f, 3 => 1.18f, >= 4 => 1.34f, _ => 1f };

    /// <summary>
    /// Devolve a mesma árvore com a folha nas cores que pede o grau:
    ///   - grau 2: folha escura;
    ///   - grau 3: folha velha, com broto de outono aqui e ali;
    ///   - do grau 4 pra cima: folha anciã, com resina de âmbar aqui e ali;
    /// e, do grau 3 pra cima, o tronco e o galho também trocam de bloco.
    /// </summary>
    static Arvore Comgrau(Arvore a, int grau)
    {
        // Grades below 2 return the tree untouched.
        if (grau < 2) return a;
        BlocoVeg pintada, rara;
        if (grau < 4)
        {
            pintada = grau == 3 ? BlocoVeg.FolhaVelha : BlocoVeg.FolhaEsc;
            // At grau 2 both colours are FolhaEsc, so every leaf turns dark.
            rara = grau == 3 ? BlocoVeg.BrotoDeOutono : BlocoVeg.FolhaEsc;
        }
        else
        {
            pintada = BlocoVeg.FolhaAncia;
            rara = BlocoVeg.ResinaDeAmbar;
        }
        Voxels v = a.V;
        for (int y = v.Y0; y < v.Y0 + v.NY; y++) for (int z = v.Z0; z < v.Z0 + v.NZ; z++)
        for (int x = v.X0; x < v.X0 + v.NX; x++)
        {
            var bl = (BlocoVeg)v.Get(x, y, z);
            // folha: uma em cada sete, mais ou menos, fica com a cor rara
            if ((byte)bl is >= 5 and <= 8)
            {
                // The hash uses only the block coordinates, so a given block always gets the same
                // colour and no draws are taken from the Rng.
                uint h = (uint)(x * 73856093 ^ y * 19349663 ^ z * 83492791);
                h = (h ^ (h >> 13)) * 0x5bd1e995;
                h = (h ^ (h >> 15));
                // h % 7 == 0 holds for about one leaf in seven.
                v.Set(x, y, z, (byte)(h % 7 == 0 ? rara : pintada));
            }
            else if (grau >= 3 && (bl is BlocoVeg.Tronco or BlocoVeg.Galho))
                v.Set(x, y, z, (byte)BlocoVeg.TroncoVelho);
        }
        return a;
    }

    /// <summary>Uma copa espalhada (carvalho): tronco, alguns galhos subindo pra fora
    /// e uma bolha de folha na ponta de cada galho e no alto do tronco.</summary>
    static Arvore Copada(int seed, int grau = 0)
    {
        // Each type adds its own offset to seed * 31 (7, 101, 211), so one seed gives a different
        // stream per type. The order of draws from r fixes the whole shape, so reordering any r
        // call changes every tree for that seed.
        var r = new Rng(seed * 31 + 7);
        float est = Estirao(grau);
        // Example at grau 3 with a draw of 10: 10 * 1.18 * 1.22 = 14.396, truncated to a trunk of
        // 14 blocks.
        int c = (int)(r.Int(8, 13) * est * (grau >= 3 ? 1.22f : 1f));
        int raio = (int)MathF.Round(r.Int(4, 7) * (grau >= 3 ? 1.14f : 1f));
        // tronco mais grosso nas árvores altas e do grau 3 em diante
        int teste = c > 10 || grau >= 3 ? 2 : 1;
        int yTopo = c + raio + 2;                   // topo das folhas
        int f = raio + 3;                       // meio-lado da grade
        // The grid spans -f..f in X and Z, so it is centred on the trunk at 0, and it is two
        // blocks taller than the leaf top.
        var v = new Voxels(-f, 0, -f, f * 2 + 1, yTopo + 2, f * 2 + 1);
        // Height in world units is the block count times B, e.g. yTopo 18 gives 9.
        var arv = new Arvore(TipoArvore.Copada, seed, v) { Altura = yTopo * 0.5f };

        float yw = r.Sinal() * 0.6f, yng = r.Sinal() * 0.6f;  // o tronco entorta aos poucos
        // A thickness of 2 gives meia -1 and dois 0, so the trunk covers columns -1..0; a
        // thickness of 1 gives the single column 0.
        int meia = -(teste / 2), dois = (teste - 1) / 2;
        for (int y = 0; y <= c; y++)
        {
            float fy = (float)y / c;
            int dx = (int)MathF.Round(yw * fy), dz = (int)MathF.Round(yng * fy);
            for (int ax = meia; ax <= dois; ax++) for (int az = meia; az <= dois; az++)
                v.Set(ax + dx, y, az + dz, (byte)BlocoVeg.Tronco);
        }

        // Os galhos saem um pouco abaixo do topo do tronco: cada passo anda uma
        // casinha pra fora e um pouco pra cima.
        int mm = (int)MathF.Round(yw), mn = (int)MathF.Round(yng);
        int n = r.Int(3, 6);
        float ang0 = r.Float() * MathF.PI * 2f;
        // The top bubble sits on the trunk top, at the full lean (mm, mn), raised by half the
        // radius.
        var saidas = new List<(int, int, int, int)> { (mm, c + raio / 2, mn, raio) };   // a do alto
        for (int h = 0; h < n; h++)
        {
            float ang = ang0 + h * MathF.PI * 2f / n + r.Sinal() * 0.35f;
            int comp = r.Int(raio - 1, raio + 2);
            int foi = c - r.Int(1, 4);
            float xx = MathF.Sin(ang), zz = MathF.Cos(ang);
            // galho de dois blocos de altura
            int bx = mm, by = foi, bz = mn;
            for (int i = 1; i <= comp; i++)
            {
                // Each step moves one unit along the angle and rises 0.75. For example, comp 5
                // ends Round(3.75) = 4 blocks above foi.
                bx = mm + (int)MathF.Round(xx * i);
                bz = mn + (int)MathF.Round(zz * i);
                by = foi + (int)MathF.Round(i * 0.75f);
                v.Set(bx, by, bz, (byte)BlocoVeg.Galho);
                v.Set(bx, by - 1, bz, (byte)BlocoVeg.Galho);
            }
            // a ponta do galho ganha uma bolha de folha
            saidas.Add((bx, by, bz, r.Int(raio - 2, raio)));
        }
        // Bubbles are drawn only after all the wood, so Bolha's solid check leaves trunk and
        // branches visible. Their vertical radius is 0.82 of the horizontal one.
        foreach (var (cx, cy, cz, d) in saidas)
            Bolha(v, ref r, cx, cy, cz, d, d * 0.82f, false);

        return arv;
    }

    /// <summary>Uma betula: tronco comprido de casca clara com uma mancha aqui e ali,
    /// uma bola alta de folha lima e uma bola menor mais embaixo.</summary>
    static Arvore Betula(int seed, int grau = 0)
    {
        var r = new Rng(seed * 31 + 101);
        float est = Estirao(grau);
        int c = (int)(r.Int(13, 19) * est);
        int raio = (int)MathF.Round(r.Int(3, 5) * (grau >= 3 ? 1.2f : 1f));

        int yTopo = c + raio + 2;                   // topo da copa
        int f = raio + 3;
        var v = new Voxels(-f, 0, -f, f * 2 + 1, yTopo + 2, f * 2 + 1);
        var arv = new Arvore(TipoArvore.Betula, seed, v) { Altura = yTopo * 0.5f };

        // De baixo pra cima: casca clara, com uma mancha solta de vez em quando.
        float yw = r.Sinal() * 1.2f, yng = r.Sinal() * 1.2f;
        // After the loop, mx and mz hold the top of the leaning trunk, so the crown is centred
        // there.
        int mx = 0, mz = 0;
        for (int y = 0; y <= c; y++)
        {
            float fy = (float)y / c;
            mx = (int)MathF.Round(yw * fy); mz = (int)MathF.Round(yng * fy);
            // Low three bits zero means one bark block in eight, on average, takes the other
            // value.
            bool vermelho = (r.Next() & 7) == 0;
            v.Set(mx, y, mz, vermelho ? (byte)3 : (byte)2);
        }

        // A coroa: uma bola grande e uma menor lá embaixo, de lado.
        Bolha(v, ref r, mx, yTopo - 3, mz, raio, raio * 1.45f, true);
        // The smaller bubble is pushed 0.8 of the radius sideways at a random angle, at c - 1.
        float a = r.Float() * MathF.PI * 2f;
        Bolha(v, ref r, mx + (int)MathF.Round(MathF.Sin(a) * raio * 0.8f), c - 1, mz + (int)MathF.Round(MathF.Cos(a) * raio * 0.8f),
            raio - 1, (raio - 1) * 1.2f, true);

        return arv;
    }

    /// <summary>Um pinheiro: um tronco reto do chão ao topo e uma copa em faixas
    /// de losango que vão ficando estreitas pra cima.</summary>
    static Arvore Pinheiro(int seed, int grau = 0)
    {
        var r = new Rng(seed * 31 + 211);
        float est = Estirao(grau);
        int c = (int)(r.Int(19, 27) * est);
        int raioBase = (int)MathF.Round(r.Int(4, 7) * (grau >= 3 ? 0.78f : 1f));
        // The base radius never drops below 2.
        if (raioBase < 2) raioBase = 2;
        // From grau 3 on, the start height is multiplied by Passagem (1.9), so the crown begins
        // higher.
        int inicio = (int)(r.Int(3, 6) * (grau >= 3 ? Passagem : 1f));   // onde começa a copa

        int f = raioBase + 2;
        // Height c + 3 holds the trunk up to c and the tip at c + 1.
        var v = new Voxels(-f, 0, -f, f * 2 + 1, c + 3, f * 2 + 1);
        var arv = new Arvore(TipoArvore.Pinheiro, seed, v) { Altura = (c + 1) * 0.5f };

        // Tronco até o topo.
        for (int y = 0; y <= c; y++) v.Set(0, y, 0, (byte)BlocoVeg.Tronco);

        // Faixas de folha, cada uma mais estreita que a de baixo.
        int y0 = inicio;
        while (y0 < c)
        {
            int alt = r.Int(3, 5);
            // Max(1, ...) keeps the divisor non-zero when the crown starts at or above the top.
            float fy = (y0 - inicio) / MathF.Max(1f, c - inicio);
            // The band radius falls linearly from raioBase + 1 at inicio to 1 at the top. For
            // example, with raioBase 5 it runs from 6 down to 1.
            int raio = (int)MathF.Round(raioBase * (1f - fy) + 1f);
            if (raio < 1) raio = 1;
            for (int k = 0; k < alt && y0 + k <= c; k++)
            {
                // Inside a band the radius tapers per layer: full at k = 0, and smaller toward
                // alt.
                int rk = (int)MathF.Round(raio * (1f - (float)k / alt));
                for (int dx = -rk; dx <= rk; dx++) for (int dz = -rk; dz <= rk; dz++)
                {
                    if (MathF.Abs(dx) + MathF.Abs(dz) > rk) continue;   // diamante (losango)
                    // Only rings wider than 1 lose edge cells, each with a 1-in-4 chance.
                    if (rk > 1 && MathF.Abs(dx) + MathF.Abs(dz) == rk && (r.Next() & 3) == 0)
                        continue;                                  // fica meio cabeludo nas bordas
                    // Filled cells are kept, so the trunk and the band below are never
                    // overwritten.
                    if (!v.Solido(dx, y0 + k, dz))
                        v.Set(dx, y0 + k, dz, (byte)FolhaDeConifera(ref r));
                }
            }
            // Advancing by alt - 1 makes each band share its bottom layer with the top of the one
            // below.
            y0 += alt - 1;                            // a próxima faixa colada em cima
        }

        // A ponta, um bloco acima do tronco.
        v.Set(0, c + 1, 0, 6);

        return arv;
    }

    // -------- primitivos: bolhas de folha da copa --------

    /// <summary>Uma bolha (esfera esticada na vertical) de folha; borda meio fofa, ao acaso.
    /// Não sobrescreve o que já é sólido (tronco, galho ou outra bolha).
    /// lima: folha de betula em vez de folha de copa.</summary>
    static void Bolha(Voxels v, ref Rng r, int cx, int cy, int cz, int raio, float raioY, bool lima)
    {
        if (raio < 1) raio = 1;
        // The vertical reach is raioY rounded up, so the ellipsoid fits inside the loop.
        int hy = (int)MathF.Ceiling(raioY);
        for (int dx = -raio; dx <= raio; dx++)
            for (int dy = -hy; dy <= hy; dy++)
                for (int dz = -raio; dz <= raio; dz++)
                {
                    // Offsets are normalised per axis, so d <= 1 is inside the stretched sphere.
                    float d2 = (float)dx / raio, d3 = dy / raioY, d4 = (float)dz / raio;
                    float d = d2 * d2 + d3 * d3 + d4 * d4;
                    // Past d = 0.55, a cell is dropped with chance (d - 0.55) * 130 percent: 32.5%
                    // at d 0.8 and 58.5% at the rim. Only those cells draw from r.
                    if (d > 1f) continue;
                    // a parte de fora dela desmancha aos poucos, pro contorno da
                    // folha não ficar duro
                    if (d > 0.55f && r.Next() % 100 < (d - 0.55f) * 130f) continue;
                    int ax = cx + dx, ay = cy + dy, az = cz + dz;
                    if (ay < 0) continue;           // não enterra no chão
                    if (v.Solido(ax, ay, az)) continue;   // não cobre tronco/galho/fio
                    v.Set(ax, ay, az, (byte)(lima ? FolhaDeBetula(ref r) : FolhaDeCopa(ref r)));
                }
    }

    /// <summary>Folha de carvalho: quase sempre a comum, às vezes a escura, de vez em quando a clara.</summary>
    static BlocoVeg FolhaDeCopa(ref Rng r)
    {
        // Draws 0-2 give dark (30%), 3 gives light (10%), and the rest give common (60%).
        uint x = r.Next() % 10;
        return x <= 2 ? BlocoVeg.FolhaEsc : x == 3 ? BlocoVeg.FolhaClara : BlocoVeg.Folha;
    }

    /// <summary>A folha de betula: lima, com uma clara aqui e ali.</summary>
    static BlocoVeg FolhaDeBetula(ref Rng r) => r.Next() % 5 == 0 ? BlocoVeg.FolhaClara : BlocoVeg.FolhaLima;

    /// <summary>Folha do pinheiro: quase sempre a escura, às vezes a comum.</summary>
    static BlocoVeg FolhaDeConifera(ref Rng r) => r.Next() % 4 == 0 ? BlocoVeg.Folha : BlocoVeg.FolhaEsc;
}
