using System;
using System.Collections.Generic;
using System.Numerics;
using static System.MathF;

namespace GameSim;

/// Geometria de um tipo de navio. O GDD manda os dois serem navegáveis em toda
/// partida -- parametrizar tudo aqui é o que mantém isso de graça.
public sealed class ShipSpec
{
    public ShipKind Kind;
    public string Nome = "";

    // Casco.
    public float HalfLen, HalfWid;   // de popa a proa / de bombordo a estibordo
    public float DeckY;              // topo do convés principal
    public float QuarterH;           // elevação do castelo de popa sobre o convés
    public float QuarterStart;       // popa do principal / popa do castelo
    public float QuarterEnd;
    public float HelmZ;              // dá onde dá pra pôr o timão sem bater na cabana

    // Motor.
    public float MaxThrust;
    public float Accel;              // GDD: resposta suave, ~2 s para vela quadrada
    public float TurnRate;           // rad/s a leme cheio
    public float WheelTurns;         // voltas do timão -- o leme responde aos poucos

    // Peças a serviço da equipe, e onde se pega cada uma.
    public Vector3 Bomba;
    public float BombaYaw;
    public float CapstanX, CapstanZ; // no convés principal
    public int BarrilCap = 40;       // certa capacidade para cada navio
    public float BarrilX, BarrilZ;
    public float LadderX, LadderZ;

    // A âncora.
    public float AnchorDropRate;     // arriar é só largar
    public float AnchorRaiseRate;    // recolher é lento
    public float CartasX, CartasZ, CartasY, CartasYaw;  // cartas de navegação
    public float OrdensX, OrdensZ, OrdensY, OrdensYaw;  // ordens de manifesto

    /// <summary>
    /// Chalupa gives 1 and 1; Brigue gives 1.33 and 1.44.
    /// </summary>
    public float Fx => HalfWid / 3f;
    public float Fz => HalfLen / 9f;

    public MastSpec[] Masts = [];
    public CannonSpec[] Cannons = [];

    // O que faz da chalupa um navio a mais que um casco com mastro. Tudo isto
    // sai de Montar.
    public float VidaMax;                 // montar -- defesa derrube
    public float AreaDoPorao;             // montar -- largura × comprimento, m²
    public int Blocos;                    // montar -- tabela de dano pelo nº de blocos
    public ShipHull Hull;
    public RomboSpec[] Rombos = [];       // por baixo do convés, nos dois costados
    public Aabb[] Solids = [];            // tudo que a bola e a retícula enxergam: casco + peças

    /// <summary>
    /// Any kind other than Brigue gives Chalupa.
    /// </summary>
    public static ShipSpec Of(ShipKind k) => k == ShipKind.Brigue ? Brigue : Chalupa;

    // O que NÃO pode sair do lugar uma vez posto: o casco e estas molduras.
    public static List<Pegada> PegadasDoConves(ShipSpec s)
    {
        // The last two numbers are half sizes. The two ladders mirror each other at ±LadderX.
        var l = new List<Pegada>
        {
            new("TIMAO",      0f,               s.HelmZ - 0.5f, 0.80f, 0.95f),
            new("CABRESTANTE",s.CapstanX,       s.CapstanZ,     0.28f, 0.28f),
            new("ESCADA BE",  s.LadderX,        s.LadderZ,      0.35f, 0.55f),
            new("ESCADA BB", -s.LadderX,        s.LadderZ,      0.35f, 0.55f),
        };
        for (int i = 0; i < s.Masts.Length; i++)
            l.Add(new($"MASTRO {i}", 0f, s.Masts[i].Z, 0.30f, 0.30f));
        for (int i = 0; i < s.Cannons.Length; i++)
            l.Add(new($"CANHAO {i}", s.Cannons[i].X, s.Cannons[i].Z, 0.45f, 0.60f));
        return l;
    }

    // O porão: as cartas e as ordens são as que NÃO têm lugar certo. Vão para
    // o lado maior do porão, afastadas da escada, de costado a costado.
    internal static void ArrumaOPorao(ShipSpec s)
    {
        // Atrás da escada, não na frente: é aqui que a ESCOTILHA fecha.
        float escotilhaZ = ShipHull.EscotilhaZ(s);
        float popaDaEscada = escotilhaZ - ShipHull.ComprimentoDaEscada(s, escotilhaZ);
        float de = s.HalfLen * 0.55f - escotilhaZ;    // até a proa do porão
        float ate = popaDaEscada + s.HalfLen * 0.55f; // até a ré do porão
        // Picks the longer free stretch of hold beside the ladder. A tie goes aft.
        float sinal = de > ate ? 1f : -1f;            // sempre para o LADO MAIOR
        float bateZ = sinal > 0 ? escotilhaZ : popaDaEscada;
        // Charts go 1.8 m past the ladder end on that side, clamped to ±0.55·HalfLen.
        s.CartasZ = Math.Clamp(bateZ + sinal * 1.8f,
            -s.HalfLen * 0.55f, s.HalfLen * 0.55f);
        // Charts sit on the +X side, 1.45 m in from the hull.
        s.CartasX = ShipHull.Meia(s, s.CartasZ) - 1.45f;   // junto ao costado
        s.CartasY = ShipHull.Fundo(s, s.CartasZ) + 0.50f;  // sobre o fundo
        s.CartasYaw = 0f;

        // Orders go 2.6 m further the same way. If both are clamped they share a Z, but they sit
        // on opposite sides.
        s.OrdensZ = Math.Clamp(s.CartasZ + (sinal > 0 ? 2.6f : -2.6f),
            -s.HalfLen * 0.55f, s.HalfLen * 0.55f);
        // Orders sit on the -X side, 0.9 m in from the hull.
        s.OrdensX = -ShipHull.Meia(s, s.OrdensZ) + 0.9f;   // oposto, para passar
        s.OrdensY = ShipHull.Fundo(s, s.OrdensZ) + 0.50f;
        s.OrdensYaw = PI / 2;                // deitada de borda: arquivada
    }

    // O convés principal: o porão arrumado e as pegadas das peças já postas.
    internal static void ArrumaOConves(ShipSpec s)
    {
        ArrumaOPorao(s);
        var tomados = PegadasDoConves(s);

        Cabe(new Pegada("TIMAO", 0f, s.HelmZ - 0.5f, 0.80f, 0.95f), out _);

        // Anda de 0,5 em 0,5 procurando o ponto mais perto de onde quer posta;
        // sem lugar nenhum, fica onde quer.
        float Cabe(Pegada quer, out float x)
        {
            for (int r = 0; r <= 8; r++)
            for (int dz = -r; dz <= r; dz++)
            for (int dx = -r; dx <= r; dx++)
            {
                // Only the border of each ring is tested, so every spot at radius r is tried
                // before any at r + 1. Eight rings of 0.5 m reach 4 m.
                if (r > 0 && Abs(dx) != r && Abs(dz) != r) continue;   // bairro, não caixa
                var p = quer with { X = quer.X + dx * 0.5f, Z = quer.Z + dz * 0.5f };
                if (Abs(p.X) + p.Hx > s.HalfWid - 0.35f) continue;   // à vista do costado
                if (p.Z + p.Hz > s.HalfLen - 0.6f) continue;         // o timão não fica de costas pra proa
                if (p.Z - p.Hz < s.QuarterStart + 0.4f) continue;    // largado sobre o convés aberto
                bool ok = true;
                // A spot needs 0.1 m of clearance from every taken footprint.
                foreach (var t in tomados)
                    if (p.Encosta(t, 0.1f)) { ok = false; break; }
                if (ok) { x = p.X; return p.Z; }
            }
            // With no fit, the requested spot is returned even if it overlaps.
            x = quer.X;
            return quer.Z;
        }
    }

    static ShipSpec Montar(ShipSpec s)
    {
        // Runs before the hull is built. It uses only ShipHull's static helpers, not s.Hull.
        ArrumaOConves(s);

        // Tudo o que não muda depois de posto: o casco e as peças.
        s.Hull = ShipHull.Montar(s);
        // The solids list holds the hull boxes first, then the fittings.
        var solids = s.Hull.ParaSolidos();
        SolidosDasPecas(s, solids);
        s.Solids = solids.ToArray();
        // nº de blocos do casco.
        s.Blocos = ContaBlocos(s.Hull);
        // a vida do navio é o nº de blocos.
        s.VidaMax = s.Blocos;
        s.AreaDoPorao = ContaAreaDoPorao(s);
        // Rombos por baixo do convés, um em cada costado; o número de fileiras
        // acompanha o tamanho do casco.
        s.Rombos = MarcaOsRombos(s);
        CavaOsRombos(s);
        // Um suspiro de um bloco só não abre lugar por onde a água entre.
        s.Rombos = Array.FindAll(s.Rombos, r => r.Cels!.Length >= 2);
        s.Bomba = AchaABomba(s);
        s.BombaYaw = -PI / 2;       // o costado anda no eixo Z
        return s;
    }

    // Dois rombos por fileira, um de cada costado, nas tábuas entre o fundo e
    // o convés.
    static RomboSpec[] MarcaOsRombos(ShipSpec s)
    {
        // Row count comes from hull length and always lies between 2 and 6. Chalupa: 9/2.2 gives
        // 4. Brigue: 13/2.2 gives 5.
        int n = Math.Clamp((int)(s.HalfLen / 2.2f), 2, 6);
        const float metroPorCel = ShipHull.B;
        var lista = new List<RomboSpec>();
        for (int i = 0; i < n; i++)
        {
            // Rows are spread evenly over ±0.55·HalfLen. Chalupa (n = 4) gets -4.95, -1.65, 1.65
            // and 4.95.
            float z = (n == 1 ? 0f : ((float)i / (n - 1) - 0.5f) * 2f) * s.HalfLen * 0.55f;
            // O de baixo é a PRIMEIRA tábua por cima do fundo -- a que dá alagamento
            // imediato. O de cima é a tábua do convés, se o costado sobe o bastante.
            int so = ShipHull.Cel(ShipHull.Fundo(s, z)) + 1;
            int convesCel = ShipHull.Cel(ShipHull.Piso(s, z));
            int topo = ShipHull.Cel(ShipHull.Borda(s, z));
            // Uma tábua sim, outra não.
            var lajes = new List<int>();
            // Every other plank, starting just above the floor and ending at least two cells under
            // the deck cell.
            for (int c = so; c + 1 <= convesCel - 2; c += 2)
                lajes.Add(c);
            // The deck plank is holed only when the side rises two or more cells above it.
            if (topo - convesCel >= 2)
                lajes.Add(convesCel);
            // Plank c shifts along Z by 0, +1, -1, +2 m. Anything past 0.62·HalfLen is skipped;
            // for Chalupa that limit is 5.58, so the rows at ±4.95 lose some planks. Each kept
            // plank gives a pair at ±the hull half-width, with Y at the centre of the plank cell.
            for (int c = 0; c < lajes.Count; c++)
            {
                // Desencontra as tábuas de uma fileira para que não espetem juntas.
                float bordaZ = z + Desencontro(c);
                // Nunca junto à proa ou à popa.
                if (Abs(bordaZ) > s.HalfLen * 0.62f) continue;
                // Um rombo de cada lado.
                foreach (int side in new[] { -1, 1 })
                    lista.Add(new RomboSpec
                    {
                        X = (side * ShipHull.Meia(s, bordaZ)),
                        Y = (lajes[c] + 0.5f) * metroPorCel,
                        Z = bordaZ,
                        Side = side,
                    });
            }
        }
        return lista.ToArray();
    }

    // A bomba fica a meia-nau, junto ao costado de bombordo, sobre o fundo.
    static Vector3 AchaABomba(ShipSpec s) =>
        new(-ShipHull.Meia(s, 0f) + 0.9f, ShipHull.Fundo(s, 0f) + 0.5f, 0f);

    /// <summary>
    /// Offset in metres by plank index: 0, 1, -1, 2, then the cycle repeats.
    /// </summary>
    static float Desencontro(int fileira) => (fileira % 4) switch
    {
        1 => 1f,
        2 => -1f,
        3 => 2f,
        _ => 0f,
    };

    // Cada rombo cava o costado de fora para dentro, em duas tábuas: só o que
    // é parede fina (até 3 blocos) vira buraco. O rombo vai para o centro do
    // que cavou.
    static void CavaOsRombos(ShipSpec s)
    {
        var h = s.Hull;
        foreach (var r in s.Rombos)
        {
            int side = (int)r.Side;
            int k = ShipHull.Cel(r.Z);
            int j0 = ShipHull.Cel(r.Y);
            var cels = new List<(int, int, int)>();
            for (int j = j0; j <= j0 + 1; j++)
            {
                var fila = new List<(int, int, int)>();
                bool achou = false;
                // Walks inward from the outer cell, at most 8 cells. Empty cells in the first two
                // steps are skipped, since the marked X can sit just outside the planking. A later
                // empty cell before any solid one ends the row.
                for (int passo = 0; passo < 8; passo++)
                {
                    int i = ShipHull.Cel(r.X) - side * passo;
                    if (!h.Solido(i, j, k))
                    {
                        if (achou) break;
                        if (passo < 2) continue;
                        break;
                    }
                    achou = true;
                    fila.Add((i, j, k));
                    // A wall thicker than 3 cells keeps no cells in this row, so thick timber is
                    // never holed.
                    if (fila.Count > 3) { fila.Clear(); break; }
                }
                cels.AddRange(fila);
            }
            r.Cels = cels.ToArray();
            if (cels.Count == 0) continue;
            // The breach moves to the mean of its cell centres. With no cells it keeps its marked
            // spot and is dropped in Montar.
            float sx = 0f, sy = 0f, sz = 0f;
            foreach (var (ci, cj, ck) in cels)
            {
                sx += (ci + 0.5f) * ShipHull.B;
                sy += (cj + 0.5f) * ShipHull.B;
                sz += (ck + 0.5f) * ShipHull.B;
            }
            r.X = sx / cels.Count;
            r.Y = sy / cels.Count;
            r.Z = sz / cels.Count;
        }
    }

    static int ContaBlocos(ShipHull h)
    {
        int n = 0;
        // Scans the whole hull box and counts only solid cells.
        for (int i = h.X0; i < h.X0 + h.NX; i++)
            for (int j = h.Y0; j < h.Y0 + h.NY; j++)
                for (int k = h.Z0; k < h.Z0 + h.NZ; k++)
                    if (h.Solido(i, j, k)) n++;
        return n;
    }

    /// AREA_DO_PORAO: largura × comprimento do fundo do porão, em m².
    /// Lido da cavidade do poço.
    static float ContaAreaDoPorao(ShipSpec s)
    {
        var h = s.Hull;
        int n = 0;
        for (int i = h.X0; i < h.X0 + h.NX; i++)
        for (int k = h.Z0; k < h.Z0 + h.NZ; k++)
        {
            // This is the column centre in metres. Columns past the hull's length are skipped.
            float z = (k + 0.5f) * ShipHull.B;
            if (Abs(z) > s.HalfLen) continue;
            // O fundo do poço.
            int fundo = ShipHull.Cel(ShipHull.Fundo(s, z) + 0.5f);
            // Uma chapa cabe no poço E o forro está por baixo dela: só o que
            // sustenta o que cabe.
            if (!h.Solido(i, fundo, k) && h.Solido(i, fundo - 1, k)) n++;
        }
        // Counted cells times the cell area gives m².
        return n * ShipHull.B * ShipHull.B;
    }

    /// Mesma lista que a Cena desenha: nenhuma das duas guarda número que pode
    /// divergir.
    internal static void SolidosDasPecas(ShipSpec s, List<Aabb> l)
    {
        // Helm pieces stand on the quarterdeck top, at DeckY + QuarterH.
        float y = s.DeckY, h = s.QuarterH;
        // Timão: cabine do leme elevada, tampo 0,5 m por cima e braços de cana.
        l.Add(new(new(-0.45f, y + h, s.HelmZ - 1.25f),
                  new( 0.45f, y + h + 0.5f, s.HelmZ - 0.45f)));
        l.Add(new(new(-0.45f, y + h + 0.5f, s.HelmZ - 1.28f),
                  new( 0.45f, y + h + 0.5f + 0.8f, s.HelmZ - 1.14f)));
        l.Add(new(new(-0.19f, y + h, s.HelmZ - 0.13f),
                  new( 0.19f, y + h + 0.75f, s.HelmZ + 0.13f)));
        l.Add(new(new(0.78f, y + h, s.HelmZ - 0.17f),
                  new( 1.12f, y + h + 0.55f, s.HelmZ + 0.17f)));
        // Cabrestante.
        l.Add(new(new(s.CapstanX - 0.26f, y, s.CapstanZ - 0.26f),
                  new(s.CapstanX + 0.26f, y + 0.65f, s.CapstanZ + 0.26f)));
        // Mastros.
        foreach (var m in s.Masts)
        {
            // The mast box runs from the deck to 2.1 m below the mast top.
            l.Add(new(new(-0.24f, y, m.Z - 0.24f),
                      new( 0.24f, m.Height - 2.1f, m.Z + 0.24f)));
            // A gávea: piso e guarda de três lados.
            if (m.NestY > 0) { l.Add(new(new(-0.62f, m.NestY - 0.15f, m.Z - 0.62f),
                                         new( 0.62f, m.NestY + 0.07f, m.Z + 0.62f)));
                // Rails stand on the +Z side and both X sides; the -Z side stays open.
                l.Add(new(new(-0.68f, m.NestY + 0.07f, m.Z + 0.54f),
                          new( 0.68f, m.NestY + 0.95f, m.Z + 0.70f)));
                l.Add(new(new(-0.72f, m.NestY + 0.07f, m.Z - 0.66f),
                          new(-0.56f, m.NestY + 0.95f, m.Z + 0.70f)));
                l.Add(new(new(0.56f, m.NestY + 0.07f, m.Z - 0.66f),
                          new(0.72f, m.NestY + 0.95f, m.Z + 0.70f))); }
        }
        // Canhão: o reparo e o tubo por cima.
        foreach (var c in s.Cannons)
            l.Add(new(new(c.X - 0.40f, y, c.Z - 0.70f),
                      new(c.X + 0.40f, y + 1.34f + 0.35f, c.Z + 0.70f)));
    }

    // ---- instâncias ---------------------------------------------------

    /// Tupla nomeada e igualável: comparar duas pegadas é comparar posição e
    /// caixa, de graça do `record`.
    public readonly record struct Pegada(string Nome, float X, float Z, float Hx, float Hz)
    {
        /// <summary>
        /// Hx and Hz are half-extents. With folga 0, boxes that only touch do not count.
        /// </summary>
        public bool Encosta(in Pegada o, float folga = 0f) =>
            Abs(X - o.X) < Hx + o.Hx + folga && Abs(Z - o.Z) < Hz + o.Hz + folga;
    }

    /// <summary>
    /// Montar fills in and returns this same instance, so every derived field is ready once the
    /// field is initialised.
    /// </summary>
    public static readonly ShipSpec Chalupa = Montar(new()
    {
        Kind = ShipKind.Chalupa, Nome = "CHALUPA",
        HalfLen = 9f, HalfWid = 3f, DeckY = 1.5f, QuarterH = 1f,
        QuarterStart = -4.5f, QuarterEnd = -6f,
        HelmZ = -7,
        MaxThrust = 8f, Accel = 0.55f, TurnRate = 0.45f, WheelTurns = 2f,
        CapstanX = -1.5f, CapstanZ = 1.5f,
        BarrilX = 1.6f, BarrilZ = 1.8f, BarrilCap = 40,
        LadderX = 3f, LadderZ = -0.5f,
        AnchorDropRate = 0.7f,
        AnchorRaiseRate = 0.15f,

        Masts = [new() { Z = 0.5f, Height = 12.5f, YardY = 10.5f, YardHalf = 5f, SailH = 6,
                         NestY = 11f, RigX = 2.25f }],
        Cannons = [new() { X = -2, Z = 4, Side = -1 }, new() { X = 2, Z = 4, Side = 1 }],
    });

    public static readonly ShipSpec Brigue = Montar(new()
    {
        Kind = ShipKind.Brigue, Nome = "BRIGUE",
        HalfLen = 13f, HalfWid = 4f, DeckY = 2f, QuarterH = 1.5f,
        QuarterStart = -6.5f, QuarterEnd = -8.5f,
        HelmZ = -10,
        MaxThrust = 10.5f, Accel = 0.26f, TurnRate = 0.26f, WheelTurns = 3f,
        CapstanX = -2, CapstanZ = 2,
        BarrilX = 2.1f, BarrilZ = 0.8f, BarrilCap = 80,
        LadderX = 4, LadderZ = -1,
        AnchorDropRate = 0.55f,
        AnchorRaiseRate = 0.09f,

        Masts = [
            new() { Z = 4f,  Height = 15f, YardY = 12.5f, YardHalf = 5.5f, SailH = 7,
                    NestY = 13.5f, RigX = 3.25f },
            new() { Z = -2.5f, Height = 17.5f, YardY = 14.5f, YardHalf = 6.5f, SailH = 8.5f,
                    NestY = 15.5f, RigX = 3.25f }],
        Cannons = [
            new() { X = -3f, Z = 5.5f, Side = -1 }, new() { X = 3f,  Z = 5.5f, Side = 1 },
            new() { X = -3, Z = 0,   Side = -1 }, new() { X = 3,  Z = 0,   Side = 1  },
            new() { X = -3, Z = 2.75f, Side = -1 }, new() { X = 3,  Z = 2.75f, Side = 1  }],
    });
}
