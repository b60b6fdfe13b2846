/*
 * Holds the mutable state of one ship and turns its deck coordinates into world positions. Local X
 * runs across the deck, Z along it, and Y up from DeckY plus the quarterdeck stair height.
 * LocalToWorld applies heading, pitch and roll around Position. Benches, chests and tables live in
 * three lists whose collision boxes are merged with the spec's fixed solids into a cached array,
 * and every add or remove clears that cache. Each new ship gets two fixed tables that TiraMesa
 * refuses to remove.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// Estado de um navio: velas, timão, âncora, rombos, canhões e o que está
/// plantado no convés.
public sealed class ShipState
{
    public ShipSpec Spec;
    public PlantaNavio Planta;
    public float Yaw;
    public float Speed;
    public float[] Sail;
    public float[] SailAngle;
    public int[] RiggerId;
    public float Wheel;
    public float Anchor;
    public bool AnchorRaising;
    public float AnchorDe = -1f;
    public bool Encalhado;
    public float Agua;
    public float Naufragio;
    public float Desgaste;
    /// <summary>
    /// -1 and int.MinValue are the starting values before any hole has been patched.
    /// </summary>
    public int RomboTampado = -1;
    /// Tick em que um buraco foi tampado.
    public int RomboTampadoTick = int.MinValue;
    /// <summary>
    /// The result is truncated after scaling: a BarrilCap of 40 gives 60 at barrel level 1 and 80
    /// at level 2.
    /// </summary>
    public int CapDoBarril => (int)(Spec.BarrilCap * Melhorias.FatorBarril(this));
    public byte BalaEscolhida;
    public int[] Balas = new int[4];   // quantas de cada tipo há carregadas
    public int SemBalaTick = -100_000; // último tick com o canhão engatilhado vazio (cooldown do aviso)
    /// <summary>
    /// Indexed by the Upgrade enum cast to int, and Melhorias clamps each level to 0..3 when
    /// reading it.
    /// </summary>
    public byte[] Upgrades = new byte[5]; // níveis, em Melhorias.*
    public float MastroCaido;
    public byte Pintura;
    public Tripulacao Pirata;
    public bool[] Rombos = Array.Empty<bool>();
    public float VentoForca = 1.0f;
    public float Pitch;
    public float Roll;
    public float Brasa;
    public float Espalha;
    public float Abalo;
    public float BatidaForca;
    public float RaspandoPedra;
    public const float TempoDeRaspao = 0.7f;
    public const float EstradoH = 0.5f;
    /// Eixo de bascula do lombo do canhao relativo ao pivo.
    public const float CanhaoEixoY = 1.34f;
    public int PilotId = -1;
    public readonly List<BancadaNoNavio> Bancadas = new();
    public readonly List<FogoDeBordo> Fogos = new();
    public int BatidaNoTick = -100_000;
    public readonly List<BauNoNavio> Baus = new();
    public readonly List<MesaNoNavio> Mesas = new();
    /// <summary>
    /// Rebuilt by LocalSolids whenever it is null or the furniture count has changed.
    /// </summary>
    Aabb[] _solidosCache;
    /// <summary>
    /// Holds the combined furniture count from when _solidosCache was built.
    /// </summary>
    int _solidosVersao = -1;
    public Vector3 Position = new(0, 0, 0);
    public CannonState[] Cannons;

    /// <summary>
    /// Built from a blueprint, with the spec coming from Estaleiros.DaPlanta. Both constructors
    /// size the sail, rigger and cannon arrays from the spec, so those arrays always match its mast
    /// and cannon counts.
    /// </summary>
    public ShipState(PlantaNavio planta)
    {
        Planta = planta;
        Spec = Estaleiros.DaPlanta(planta);
        int nMasts = Spec.Masts.Length;
        Sail = new float[nMasts];
        SailAngle = new float[nMasts];
        RiggerId = new int[nMasts];
        // -1 means no one is rigging that mast.
        Array.Fill(RiggerId, -1);
        Cannons = new CannonState[Spec.Cannons.Length];
        for (int i = 0; i < Cannons.Length; i++) Cannons[i] = new CannonState();
        Rombos = new bool[Spec.Rombos.Length];
        PoeOPainelDeBordo();
    }

    /// <summary>
    /// When a ship is built from a kind alone, Planta stays null.
    /// </summary>
    public ShipState(ShipKind kind = ShipKind.Chalupa)
    {
        Spec = ShipSpec.Of(kind);
        int nMasts = Spec.Masts.Length;
        Sail = new float[nMasts];
        SailAngle = new float[nMasts];
        RiggerId = new int[nMasts];
        Array.Fill(RiggerId, -1);
        Cannons = new CannonState[Spec.Cannons.Length];
        for (int i = 0; i < Cannons.Length; i++) Cannons[i] = new CannonState();
        Rombos = new bool[Spec.Rombos.Length];
        PoeOPainelDeBordo();
    }

    /// Toda embarcação sai com a mesa de cartas e a mesa de missões, ambas fixas.
    void PoeOPainelDeBordo()
    {
        // Both fixed tables take their positions from the spec, and PlantaMesa clears the solids
        // cache as it adds them.
        PlantaMesa(Spec.CartasX, Spec.CartasZ, Spec.CartasY, TipoMesaDeBordo.Cartas, fixa: true, localYaw: Spec.CartasYaw);
        PlantaMesa(Spec.OrdensX, Spec.OrdensZ, Spec.OrdensY,
                   TipoMesaDeBordo.Missoes, fixa: true, localYaw: Spec.OrdensYaw);
    }

    public float HalfLen => Spec.HalfLen;
    public float HalfWid => Spec.HalfWid;
    public float DeckY => Spec.DeckY;
    public float QuarterH => Spec.QuarterH;

    public float DeckLocalY(float lz)
    {
        float s = Spec.QuarterStart, e = Spec.QuarterEnd;
        // Z decreases toward the quarterdeck: ahead of QuarterStart the height is the main deck's
        // 0, and at or past QuarterEnd it is the full QuarterH.
        if (lz > s) return 0.0f;
        if (lz <= e) return QuarterH;
        float step = (s - e) / 5.0f;
        // There are five stair steps: with start -2, end -7 and lz -4.5, step is 1, k = 3, and the
        // height is 3/5 of QuarterH.
        int k = (int)((s - lz) / step) + 1;
        return Math.Min(QuarterH, QuarterH * k / 5.0f);
    }

    /// <summary>
    /// At yaw 0, forward is +Z and right is +X.
    /// </summary>
    public Vector3 Forward => new(MathF.Sin(Yaw), 0, MathF.Cos(Yaw));
    public Vector3 Right => new(MathF.Cos(Yaw), 0, -MathF.Sin(Yaw));

    /// Rotação completa: inclinação de arfagem/rolagem mais o yaw do rumo.
    public Matrix4x4 Rot => Matrix4x4.CreateFromYawPitchRoll(Yaw, -Pitch, Roll);

    public Vector3 LocalToWorld(float lx, float lz, float ly = 0)
    {
        // Stair height is added before rotating, so quarterdeck points tilt with the hull.
        Vector3 local = new Vector3(lx, ly + DeckY + DeckLocalY(lz), lz);
        return Position + Vector3.Transform(local, Rot);
    }

    /// O ponto de retorno no convés, junto ao primeiro mastro.
    public Vector3 PontoDeRetorno =>
        LocalToWorld(0.9f, (Spec.Masts.Length > 0 ? Spec.Masts[0].Z + 2.2f : 0), 0.02f);
    /// Ângulo global da vela: o rumo do navio mais o ângulo da vela.
    public float TrimYaw(int mast) => Yaw + SailAngle[mast] * 1.15f;
    public Vector3 HelmWorld =>
        LocalToWorld(0, Spec.HelmZ - 0.85f, 0.5f);
    public Vector3 RigWorld(int mast) => LocalToWorld(Spec.Masts[mast].RigX, Spec.Masts[mast].Z);
    public Vector3 CapstanWorld => LocalToWorld(Spec.CapstanX, Spec.CapstanZ);

    /// Ponta do cano do canhão no mundo.
    public Vector3 CannonWorld(int i) =>
        LocalToWorld(Spec.Cannons[i].X + Spec.Cannons[i].Side * 0.6f, Spec.Cannons[i].Z, CanhaoEixoY);

    public static bool DentroDoCasco(ShipState sh, Vector3 pos)
    {
        // Rot is a pure rotation, so its transpose is its inverse and brings the world offset into
        // ship space.
        Vector3 l = Vector3.Transform(pos - sh.Position, Matrix4x4.Transpose(sh.Rot));
        return DentroDoCascoLocal(sh, l);
    }

    /// O ponto, em coordenadas do navio, está dentro do casco, entre o fundo e o piso.
    public static bool DentroDoCascoLocal(ShipState sh, Vector3 l)
    {
        if (MathF.Abs(l.Z) > sh.HalfLen) return false;
        if (MathF.Abs(l.X) > ShipHull.Meia(sh.Spec, l.Z)) return false;
        // Accepts points from 1 below the hull bottom up to 0.1 above the floor.
        return l.Y < ShipHull.Piso(sh.Spec, l.Z) + 0.1f && l.Y > ShipHull.Fundo(sh.Spec, l.Z) - 1.0f;
    }

    /// Posição world -> (lateral, frente) no convés.
    public (float Lateral, float Forward) ToLocal(Vector3 pos)
    {
        Vector3 d = pos - Position;
        // Uses only yaw and ignores pitch and roll, so the result is a flat projection onto the
        // heading axes.
        return (Vector3.Dot(d, Right), Vector3.Dot(d, Forward));
    }

    public Aabb[] LocalSolids
    {
        get
        {
            // With no furniture, the spec's own array is returned rather than a copy.
            if (Bancadas.Count == 0 && Baus.Count == 0 && Mesas.Count == 0) return Spec.Solids;
            // The count acts as a version, so items added straight to the public lists also
            // trigger a rebuild; the Planta and Tira methods clear the cache as well.
            int versao = Bancadas.Count + Baus.Count + Mesas.Count;
            if (_solidosCache == null || _solidosVersao != versao)
            {
                var todos = new List<Aabb>(Spec.Solids);
                foreach (var b in Bancadas) todos.AddRange(b.Solidos());
                foreach (var b in Baus) todos.AddRange(b.Solidos());
                foreach (var m in Mesas) todos.AddRange(m.Solidos());
                _solidosCache = todos.ToArray();
                _solidosVersao = versao;
            }
            return _solidosCache;
        }
    }

    /// Planta uma bancada no convés.
    public void PlantaBancada(TipoBancada tipo, float lx, float lz, float ly)
    {
        // The arguments are reordered here: this method takes lx, lz, ly, while BancadaNoNavio
        // expects lx, ly, lz.
        Bancadas.Add(new BancadaNoNavio(tipo, lx, ly, lz));
        _solidosCache = null;
    }

    public bool TiraBancada(int i)
    {
        // Removing a bench shifts the indices of all later benches down by one.
        if (i < 0 || i >= Bancadas.Count) return false;
        Bancadas.RemoveAt(i);
        _solidosCache = null;
        return true;
    }

    /// Planta uma mesa de bordo no convés.
    public void PlantaMesa(float lx, float lz, float ly,
                           TipoMesaDeBordo tipo = TipoMesaDeBordo.Cartas,
                           bool fixa = false, float localYaw = 0f)
    { Mesas.Add(new MesaNoNavio(lx, ly, lz, tipo, fixa, localYaw)); _solidosCache = null; }

    public bool TiraMesa(int i)
    {
        // Fixed tables, such as the two planted at construction, can never be removed.
        if (i < 0 || i >= Mesas.Count || Mesas[i].Fixa) return false;
        Mesas.RemoveAt(i);
        _solidosCache = null;
        return true;
    }

    /// Planta um baú de bordo no convés.
    public void PlantaBau(float lx, float lz, float ly)
    { Baus.Add(new BauNoNavio(lx, ly, lz)); _solidosCache = null; }

    /// Recolhe o baú de volta vazio; false se ainda guarda alguma coisa.
    public bool TiraBau(int i)
    {
        if (i < 0 || i >= Baus.Count) return false;
        // Any slot that is not empty keeps the chest on deck.
        foreach (var s in Baus[i].Itens.Itens)
            if (!s.Vazio) return false;
        Baus.RemoveAt(i);
        _solidosCache = null;
        return true;
    }

    /// Altura do convés (mundo Y) num ponto do mundo.
    public bool TryDeckHeight(Vector3 pos, out float deckY)
    {
        var (lat, fwd) = ToLocal(pos);
        // A box slightly larger than the hull half-extents, by 0.25 sideways and 0.4 lengthwise,
        // still counts as over the deck.
        if (MathF.Abs(lat) > HalfWid + 0.25f || MathF.Abs(fwd) > HalfLen + 0.4f)
        {
            deckY = 0;
            return false;
        }

        // Uses the stepped deck height at that spot, tilted by the current pitch and roll.
        deckY = LocalToWorld(lat, fwd).Y;
        return true;
    }
}



/// Uma bancada plantada no convés: tudo em coordenadas do deck, como os mastros e
/// os canhões.
public sealed class BancadaNoNavio
{
    public readonly TipoBancada Tipo;
    public readonly float Lx, Ly, Lz;

    public BancadaNoNavio(TipoBancada t, float lx, float ly, float lz)
    { Tipo = t; Lx = lx; Ly = ly; Lz = lz; }

    public List<Aabb> Solidos()
    {
        // The furniture model is generated on every call, and its boxes are only shifted by the
        // bench position, never rotated.
        var cascos = Movel.Gerar(Bancadas.Movel(Tipo), 7).Solidos();
        var os = new List<Aabb>();
        foreach (var a in cascos)
            os.Add(new Aabb(new Vector3(a.Min.X + Lx, a.Min.Y + Ly, a.Min.Z + Lz),
                            new Vector3(a.Max.X + Lx, a.Max.Y + Ly, a.Max.Z + Lz)));
        return os;
    }
}
