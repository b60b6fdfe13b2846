/*
 * The island built from its ficha: seed, centre, radius in 0.5 m blocks and role, plus the world
 * seed for the continent climate. The constructor is a pure function of those five values, so the
 * server's worker threads and every client build the same island. In order: the relief from
 * AlturaDoRelevo (the same function the Seabed reads, so the sea floor continues the slope) into a
 * grid of 0.5 m cells; MaxHeight, biome, tempero, ores and faction; caves; the harbour; the camps of
 * a besieged island; the tower plate and the castaway of an islet; last the plants. After that the
 * world changes only the harvest memory, the clearings and the plate bridges.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>Um acampamento: a semente (chave no livro, junto com a da ilha), o centro no chão e as
/// cabanas (posição, semente, quarto de volta).</summary>
public sealed class Acampamento
{
    public readonly int Seed;
    public readonly Vector3 Centro;
    public readonly List<(Vector3 Pos, int Seed, int YawQ)> Cabanas = new();

    public Acampamento(int seed, Vector3 centro) { Seed = seed; Centro = centro; }
}

/// <summary>
/// A ilha construída da ficha: a grade de células de 0,5 m com o relevo, o bioma, o porto, as
/// cavernas, os acampamentos, a placa da torre, o náufrago e os plantios. Fora da grade, altura
/// <c>float.MinValue</c> e bloco de ar.
/// </summary>
public sealed class Island
{
    // ── relevo ───────────────────────────────────────────────────────────
    /// <summary>A distância normalizada do feitio onde a terra acaba: o resto da grade é plataforma submersa.</summary>
    const float Costa = 0.86f;
    /// <summary>O quanto a costa ondula, em fração do raio, e quantas ondas cabem num raio.</summary>
    const float DobraDaCosta = 0.07f, FreqDaDobra = 2.2f;
    /// <summary>A praia sobe 0,12 m por metro nos primeiros 20 m de terra.</summary>
    const float LarguraDaPraia = 20f, DecliveDaPraia = 0.12f;
    /// <summary>Os morros crescem até a altura cheia em 90 m de terra adentro.</summary>
    const float SubidaDoMiolo = 90f, AlturaDoMiolo = 44f;
    /// <summary>Frequências, por célula, do relevo (manchas de ~75 m) e do controle da serra (~300 m).</summary>
    const float FreqDoRelevo = 1f / 150f, FreqDoControle = 1f / 600f;
    /// <summary>O controle nunca baixa o morro a menos de 35 % da altura.</summary>
    const float PisoDoControle = 0.35f;

    // ── grade e chão ─────────────────────────────────────────────────────
    /// <summary>A célula mais funda guardada (−8 m); abaixo dela, o relevo segue só no solo.</summary>
    const int FundoDaGrade = -16;
    /// <summary>A grade sobe ao menos até aqui (o plato do porto vai até o nível 14) e uma célula acima
    /// do topo mais alto, que a orla do porto pode subir em uma.</summary>
    const int TopoMinimoDaGrade = 15;
    /// <summary>Topo até 1 m é areia molhada; até 2 m, areia; acima de 24 m, rocha.</summary>
    const float NivelDaAreiaMolhada = 1f, NivelDaPraia = 2f, AlturaDaRocha = 24f;
    /// <summary>Desnível, em células, até o vizinho a 2 células: 3 já é terra, 5 é rocha.</summary>
    const int DegrauDeTerra = 3, DegrauDeRocha = 5;
    /// <summary>Células de terra debaixo do topo; mais fundo, rocha.</summary>
    const int CamadaDeTerra = 3;

    // ── cavernas ─────────────────────────────────────────────────────────
    /// <summary>Uma caverna a cada 100 blocos de raio, mais uma; 30 tentativas cada.</summary>
    const int BlocosPorCaverna = 100, TentativasDaCaverna = 30;
    /// <summary>A sala: raio e altura livre em células, e a rocha mínima por cima.</summary>
    const int RaioDaSala = 5, AlturaDaSala = 5, TetoDaSala = 2;
    /// <summary>O túnel até a boca: comprimento máximo em células, meia largura e altura livre.</summary>
    const int TunelMaximo = 60, MeiaLarguraDoTunel = 1, AlturaDoTunel = 5;
    /// <summary>O chão da caverna fica no nível 2 ou acima (topo a 1,5 m), fora d'água.</summary>
    const int PisoDaCaverna = 2;

    // ── acampamentos, placa e náufrago ───────────────────────────────────
    /// <summary>Uma ilha sob sítio tem até 3 acampamentos, cada um com 24 tentativas.</summary>
    const int AcampamentosDoSitio = 3, TentativasDoAcampamento = 24;
    /// <summary>Longe do porto (raio urbano + 30 m) e uns dos outros (40 m), em chão acima de 1 m.</summary>
    const float FolgaDoPorto = 30f, EntreAcampamentos = 40f, PisoDoAcampamento = 1f;
    /// <summary>As cabanas ficam a 6 m do centro do acampamento.</summary>
    const float DistanciaDaCabana = 6f;
    /// <summary>A ponte da placa corre 24 passos de célula, com 3 células de largura.</summary>
    const int ComprimentoDaPonte = 24;
    /// <summary>A placa pega quem está a 1 m na horizontal e 1 m na vertical do topo dela.</summary>
    const float RaioDaPlaca = 1f, AlturaDaPlaca = 1f;
    /// <summary>O náufrago fica a 4 células do cume, do lado oposto ao da ponte.</summary>
    const int DistanciaDoNaufrago = 4;

    // ── colheita e sólidos ───────────────────────────────────────────────
    /// <summary>O rebrote: 10 minutos de jogo.</summary>
    public const int RebrotaTicks = 10 * 60 * OceanClock.TickRate;
    /// <summary>Um colhido salvo casa com o plantio a até 0,1 m dele.</summary>
    const float MesmoPonto = 0.1f;
    /// <summary>A copa mais larga chega a ~5,5 m do tronco; o balde da busca tem 8 m.</summary>
    const float AlcanceDaCopa = 6f, TamanhoDoBalde = 8f;
    /// <summary>Só entram as caixas a até 1 m do ponto pedido.</summary>
    const float MargemDosSolidos = 1f;

    public readonly int Seed;
    public readonly Vector3 Center;
    /// <summary>O raio em blocos de 0,5 m.</summary>
    public readonly int R;
    /// <summary>O raio em metros.</summary>
    public readonly float Radius;
    public readonly PapelDaIlha Papel;
    /// <summary>O lado da grade em colunas, 2R+1; a coluna (R, R) é a do centro.</summary>
    public readonly int Lado;
    /// <summary>O topo mais alto do terreno, em metros.</summary>
    public readonly float MaxHeight;
    public readonly Bioma Bioma;
    public readonly Tempero Tempero;
    public readonly IReadOnlyList<Minerio> MineriosDaZona;
    public readonly Faccao Faccao;
    public readonly Porto? Porto;
    /// <summary>O índice na cadeia: −1 até <see cref="GameSim.Cadeia.Carimba"/> carimbar.</summary>
    public int Cadeia { get; set; } = -1;
    /// <summary>O nível que se soma ao da ilha, dado depois de construída.</summary>
    public int NivelExtra { get; set; }

    /// <summary>Os soltos fora do porto: o náufrago da ilhota.</summary>
    public readonly List<NpcDoPorto> NpcsSoltos = new();
    public IReadOnlyList<Vector3> Bocas => _bocas;
    public IReadOnlyList<Vector3> ChaoCaverna => _chaoCaverna;
    public IReadOnlyList<Acampamento> Acampamentos => _acampamentos;
    public IReadOnlyList<PlacaDaTorre> Placas => _placas;
    public IReadOnlyList<Vector3> Terreiros => _terreiros;
    /// <summary>Os plantios vivos; o colhido sai daqui até rebrotar.</summary>
    public IReadOnlyList<Plantio> Plantios => _plantios;
    /// <summary>O colhido que ainda não voltou: ponto e tick da volta.</summary>
    public IReadOnlyList<(Vector3 Pos, int Volta)> Colhidos => _colhidos;

    readonly Voxels _v;
    /// <summary>Por coluna: o nível do topo do relevo (mexido por Aplainar) e o do bloco sólido mais alto.</summary>
    readonly int[] _solo, _topo;
    readonly bool[] _escavada;
    readonly List<Vector3> _bocas = new(), _chaoCaverna = new(), _terreiros = new();
    readonly List<Acampamento> _acampamentos = new();
    readonly List<PlacaDaTorre> _placas = new();
    /// <summary>Todos os plantios gerados; os vivos apontam para cá pela origem.</summary>
    readonly Plantio[] _todos;
    readonly bool[] _fora;
    readonly List<Plantio> _plantios;
    readonly List<int> _origem = new();
    readonly List<(Vector3 Pos, int Volta)> _colhidos = new();
    readonly List<int> _colhidoDe = new();
    /// <summary>Os plantios por balde de 8 m, e as caixas dos modelos já gerados.</summary>
    readonly List<int>[] _baldes;
    readonly int _ladoDosBaldes;
    readonly Dictionary<(TipoArvore, int, byte), List<Aabb>> _caixasDaArvore = new();
    readonly Dictionary<int, List<Aabb>> _caixasDaPlanta = new();

    public Island(int semente, Vector3 centro, int raio, PapelDaIlha papel, int sementeDoMundo)
    {
        Seed = semente;
        Center = centro;
        R = raio;
        Radius = raio * VoxelGrid.CellSize;
        Papel = papel;
        Lado = 2 * raio + 1;

        // O relevo, com as mesmas sementes do fundo do mar.
        var forma = FormaDaIlha.De(Seed, R);
        var altura = new Perlin(Seed);
        var dobra = new Perlin(Seed ^ 0x5F3759DF);
        var controle = new Perlin(Seed ^ 0x1B873593);
        _solo = new int[Lado * Lado];
        _topo = new int[Lado * Lado];
        _escavada = new bool[Lado * Lado];
        int maisAlto = int.MinValue;
        for (int iz = 0; iz < Lado; iz++)
        for (int ix = 0; ix < Lado; ix++)
        {
            float h = AlturaDoRelevo(altura, dobra, controle, R, ix - R, iz - R, in forma, out _);
            // The level whose top face is nearest the relief: 2.6 m gives level 4, top at 2.5.
            int nivel = (int)MathF.Round(h / VoxelGrid.CellSize) - 1;
            _solo[iz * Lado + ix] = nivel;
            maisAlto = Math.Max(maisAlto, nivel);
        }
        MaxHeight = (maisAlto + 1) * VoxelGrid.CellSize;
        Bioma = Biomas.Escolher(sementeDoMundo, Seed, MaxHeight, R);
        Tempero = Temperos.Da(Seed, Papel, R);
        MineriosDaZona = Minerios.Zona(Seed, MaxHeight, rica: Tem(Tempero.Veia));
        Faccao = Faccoes.Da(Seed, Bioma);

        int topoDaGrade = Math.Max(maisAlto + 1, TopoMinimoDaGrade);
        _v = new Voxels(0, FundoDaGrade, 0, Lado, topoDaGrade - FundoDaGrade + 1, Lado);
        for (int iz = 0; iz < Lado; iz++)
        for (int ix = 0; ix < Lado; ix++)
        {
            int c = iz * Lado + ix, top = _solo[c];
            if (top < FundoDaGrade) { _topo[c] = int.MinValue; continue; }
            byte sup = (byte)Superficie(top, Degrau(ix, iz));
            for (int j = FundoDaGrade; j <= top; j++)
                _v.Set(ix, j, iz, j == top ? sup : top - j <= CamadaDeTerra ? (byte)Bloco.Terra : (byte)Bloco.Rocha);
            _topo[c] = top;
        }

        CavaAsCavernas();
        Porto = TemPorto(Papel) ? Porto.Gerar(this) : null;
        ArmaOsAcampamentos();
        if (Papel == PapelDaIlha.Ilhota) ErgueATorre();

        _plantios = Vegetacao.PovoarIlha(this);
        _todos = _plantios.ToArray();
        _fora = new bool[_todos.Length];
        _ladoDosBaldes = (int)(Lado * VoxelGrid.CellSize / TamanhoDoBalde) + 1;
        _baldes = new List<int>[_ladoDosBaldes * _ladoDosBaldes];
        for (int i = 0; i < _todos.Length; i++)
        {
            _origem.Add(i);
            var (bx, bz) = Balde(_todos[i].Pos.X, _todos[i].Pos.Z);
            (_baldes[bz * _ladoDosBaldes + bx] ??= new List<int>()).Add(i);
        }
    }

    /// <summary>Os papéis que têm porto: o berço, a povoada e o mercador.</summary>
    static bool TemPorto(PapelDaIlha p) => p is PapelDaIlha.Berco or PapelDaIlha.Povoada or PapelDaIlha.Mercador;

    /// <summary>
    /// A altura do relevo, em metros, na célula (cx, cz) contada do centro; vale muito além da
    /// grade. Na terra a influência do mar é 0; mar adentro ela vai a 1 e a altura a
    /// −<see cref="Seabed.NaturalMeanDepth"/>, em <see cref="Seabed.IslandSlopeReach"/> metros.
    /// </summary>
    public static float AlturaDoRelevo(Perlin altura, Perlin dobra, Perlin controle, int r, int cx, int cz,
                                       in FormaDaIlha forma, out float influenciaDoMar)
    {
        // The coast wobbles by up to 7 % of the radius, with its own offset for Z.
        float fd = FreqDaDobra / r;
        float wx = dobra.Fbm(cx * fd, cz * fd, 2, 0.5f, 2f) * r * DobraDaCosta;
        float wz = dobra.Fbm(cx * fd + 17.3f, cz * fd - 9.1f, 2, 0.5f, 2f) * r * DobraDaCosta;
        // Metres inland from the coast (negative at sea), measured in the shape's own units.
        float m = (Costa - forma.Dist(cx + wx, cz + wz, r)) * r * VoxelGrid.CellSize;
        float h;
        if (m > 0f)
        {
            float n = 0.5f + 0.5f * altura.Fbm(cx * FreqDoRelevo, cz * FreqDoRelevo, 4, 0.5f, 2f);
            float c = PisoDoControle + (1f - PisoDoControle) * (0.5f + 0.5f * controle.Fbm(cx * FreqDoControle, cz * FreqDoControle, 2, 0.5f, 2f));
            h = MathF.Min(m, LarguraDaPraia) * DecliveDaPraia + Suave(m / SubidaDoMiolo) * AlturaDoMiolo * n * c;
            influenciaDoMar = 0f;
        }
        else
        {
            // Steepest at the shore: 10 m out is already 5 m deep.
            float t = Math.Clamp(-m / Seabed.IslandSlopeReach, 0f, 1f);
            h = -Seabed.NaturalMeanDepth * (1f - (1f - t) * (1f - t));
            influenciaDoMar = t * t * (3f - 2f * t);
        }
        // A enseada puxa o chão para o fundo dela.
        float peso = forma.PesoDaEnseada(cx, cz);
        return h + (-FormaDaIlha.NivelDaEnseada - h) * peso;
    }

    static float Suave(float t) { t = Math.Clamp(t, 0f, 1f); return t * t * (3f - 2f * t); }

    static readonly (int, int)[] VizinhosDoDegrau = { (2, 0), (-2, 0), (0, 2), (0, -2) };

    /// <summary>O maior desnível, em células, até os vizinhos a 2 células.</summary>
    int Degrau(int ix, int iz)
    {
        int top = _solo[iz * Lado + ix], d = 0;
        foreach (var (ox, oz) in VizinhosDoDegrau)
        {
            int c = Coluna(ix + ox, iz + oz);
            if (c >= 0) d = Math.Max(d, Math.Abs(_solo[c] - top));
        }
        return d;
    }

    /// <summary>O bloco do topo: areia na beira, rocha no íngreme e no alto, terra no meio-íngreme,
    /// grama no resto; a ilhota e o deserto trocam a grama por areia, o gelo por neve.</summary>
    Bloco Superficie(int top, int degrau)
    {
        float face = (top + 1) * VoxelGrid.CellSize;
        var b = face <= NivelDaAreiaMolhada ? Bloco.AreiaMolhada
              : face <= NivelDaPraia ? Bloco.Areia
              : degrau >= DegrauDeRocha || face > AlturaDaRocha ? Bloco.Rocha
              : degrau >= DegrauDeTerra ? Bloco.Terra
              : Bloco.Grama;
        if (b != Bloco.Grama) return b;
        if (Bioma == Bioma.Gelo) return Bloco.Neve;
        return Papel == PapelDaIlha.Ilhota || Biomas.TrocaOChao(Bioma) ? Bloco.Areia : Bloco.Grama;
    }

    // ── consultas do terreno ─────────────────────────────────────────────

    /// <summary>O índice da coluna, ou −1 fora da grade.</summary>
    int Coluna(int ix, int iz) => (uint)ix < (uint)Lado && (uint)iz < (uint)Lado ? iz * Lado + ix : -1;

    static float Face(int nivel) => (nivel + 1) * VoxelGrid.CellSize;

    /// <summary>Do mundo à coluna (arredonda, como o fundo do mar); fora da grade dá índices fora de 0..Lado-1.</summary>
    public (int, int) ToCell(float x, float z)
        => (R + (int)MathF.Round((x - Center.X) / VoxelGrid.CellSize), R + (int)MathF.Round((z - Center.Z) / VoxelGrid.CellSize));

    /// <summary>O centro da coluna no mundo, com Y 0.</summary>
    public Vector3 CellWorld(int cx, int cz)
        => new(Center.X + (cx - R) * VoxelGrid.CellSize, 0f, Center.Z + (cz - R) * VoxelGrid.CellSize);

    /// <summary>A altura do relevo (o topo dele, mexido por Aplainar); negativa debaixo d'água.</summary>
    public float SoloAt(float x, float z)
    {
        var (ix, iz) = ToCell(x, z);
        int c = Coluna(ix, iz);
        return c < 0 ? float.MinValue : Face(_solo[c]);
    }

    /// <summary>O topo do bloco sólido mais alto (o teto real); sem bloco na grade, o relevo.</summary>
    public float HeightAt(float x, float z)
    {
        var (ix, iz) = ToCell(x, z);
        int c = Coluna(ix, iz);
        return c < 0 ? float.MinValue : Face(Math.Max(_topo[c], _solo[c]));
    }

    /// <summary>O nível do bloco sólido mais alto; int.MinValue na coluna vazia ou fora da grade.</summary>
    public int TopBlock(int cx, int cz)
    {
        int c = Coluna(cx, cz);
        return c < 0 ? int.MinValue : _topo[c];
    }

    /// <summary>O bloco; abaixo da grade guardada, rocha até o relevo.</summary>
    public Bloco GetBlock(int cx, int cy, int cz)
    {
        int c = Coluna(cx, cz);
        if (c < 0) return Bloco.Ar;
        if (cy < FundoDaGrade) return cy <= _solo[c] ? Bloco.Rocha : Bloco.Ar;
        return (Bloco)_v.Get(cx, cy, cz);
    }

    /// <summary>Sólido na coluna (cx, cz), nível cy — nessa ordem.</summary>
    public bool SolidBlock(int cx, int cz, int cy) => GetBlock(cx, cy, cz) != Bloco.Ar;

    public bool SolidoEm(float x, float y, float z)
    {
        var (ix, iz) = ToCell(x, z);
        return SolidBlock(ix, iz, (int)MathF.Floor(y / VoxelGrid.CellSize));
    }

    /// <summary>Há bloco sólido acima do ponto, na coluna dele.</summary>
    public bool RochaAcima(float x, float z, float y)
    {
        var (ix, iz) = ToCell(x, z);
        int c = Coluna(ix, iz);
        return c >= 0 && _topo[c] > (int)MathF.Floor(y / VoxelGrid.CellSize);
    }

    /// <summary>A coluna foi cavada (caverna ou boca).</summary>
    public bool Escavada(float x, float z)
    {
        var (ix, iz) = ToCell(x, z);
        int c = Coluna(ix, iz);
        return c >= 0 && _escavada[c];
    }

    public bool Tem(Tempero t) => (Tempero & t) != 0;

    // ── edições do terreno (o porto, na construção) ──────────────────────

    /// <summary>Deixa o topo da coluna no nível <paramref name="alvo"/>: enche de terra por baixo,
    /// limpa por cima e pinta o topo. Fora da grade, nada.</summary>
    public void Aplainar(int cx, int cz, int alvo, Bloco topo)
    {
        int c = Coluna(cx, cz);
        if (c < 0) return;
        int antes = _topo[c];
        for (int j = alvo + 1; j <= antes; j++) _v.Set(cx, j, cz, (byte)Bloco.Ar);
        for (int j = Math.Max(antes + 1, FundoDaGrade); j < alvo; j++) _v.Set(cx, j, cz, (byte)Bloco.Terra);
        _v.Set(cx, alvo, cz, (byte)topo);
        _topo[c] = alvo;
        _solo[c] = alvo;
    }

    /// <summary>Troca só o material do topo da coluna. Fora da grade ou coluna vazia, nada.</summary>
    public void PintaTopo(int cx, int cz, Bloco b)
    {
        int c = Coluna(cx, cz);
        if (c >= 0 && _topo[c] != int.MinValue) _v.Set(cx, _topo[c], cz, (byte)b);
    }

    /// <summary>Desce o topo da coluna até o primeiro sólido; a coluna aberta até o fundo baixa o solo junto.</summary>
    void Reassenta(int cx, int cz)
    {
        int c = cz * Lado + cx, t = _topo[c];
        while (t >= FundoDaGrade && !_v.Solido(cx, t, cz)) t--;
        _topo[c] = t >= FundoDaGrade ? t : int.MinValue;
        if (_topo[c] < _solo[c]) _solo[c] = _topo[c];
    }

    // ── cavernas ─────────────────────────────────────────────────────────

    /// <summary>Cada caverna é uma sala debaixo de um morro e um túnel reto até a encosta; a boca
    /// fica onde o túnel sai, no nível do chão da sala.</summary>
    void CavaAsCavernas()
    {
        var r = new Rng(Seed ^ 0xCA7E);
        int cavernas = 1 + R / BlocosPorCaverna;
        int borda = RaioDaSala + 2;
        for (int k = 0; k < cavernas; k++)
        for (int t = 0; t < TentativasDaCaverna; t++)
        {
            int sx = r.Int(borda, Lado - borda), sz = r.Int(borda, Lado - borda);
            int piso = _solo[sz * Lado + sx] - AlturaDaSala - TetoDaSala - r.Int(0, 6);
            float ang = r.Float() * MathF.Tau;
            if (piso < PisoDaCaverna) continue;
            // A sala inteira precisa de teto e não pode cruzar outra caverna.
            bool serve = true;
            for (int dz = -RaioDaSala; dz <= RaioDaSala && serve; dz++)
            for (int dx = -RaioDaSala; dx <= RaioDaSala && serve; dx++)
            {
                if (dx * dx + dz * dz > RaioDaSala * RaioDaSala) continue;
                int c = (sz + dz) * Lado + sx + dx;
                serve = !_escavada[c] && _solo[c] >= piso + AlturaDaSala + TetoDaSala;
            }
            if (!serve) continue;
            // O túnel anda da sala até a primeira coluna cujo chão não passa do piso; ela tem de ser terra.
            float px = MathF.Sin(ang), pz = MathF.Cos(ang);
            int saida = -1;
            for (int s = RaioDaSala; s <= TunelMaximo; s++)
            {
                int c = Coluna(sx + (int)MathF.Round(px * s), sz + (int)MathF.Round(pz * s));
                if (c < 0 || _escavada[c]) break;
                if (_solo[c] <= piso) { saida = Face(_solo[c]) > SimWorld.LimiteDoTerreno ? s : -1; break; }
            }
            if (saida < 0) continue;

            for (int dz = -RaioDaSala; dz <= RaioDaSala; dz++)
            for (int dx = -RaioDaSala; dx <= RaioDaSala; dx++)
                if (dx * dx + dz * dz <= RaioDaSala * RaioDaSala) Cava(sx + dx, sz + dz, piso, AlturaDaSala);
            for (int s = 0; s <= saida; s++)
            for (int o = -MeiaLarguraDoTunel; o <= MeiaLarguraDoTunel; o++)
                Cava(sx + (int)MathF.Round(px * s + pz * o), sz + (int)MathF.Round(pz * s - px * o), piso, AlturaDoTunel);
            var boca = CellWorld(sx + (int)MathF.Round(px * saida), sz + (int)MathF.Round(pz * saida));
            _bocas.Add(new Vector3(boca.X, Face(piso), boca.Z));
            // O chão da sala, de duas em duas células, longe da parede.
            for (int dz = -RaioDaSala + 1; dz < RaioDaSala; dz += 2)
            for (int dx = -RaioDaSala + 1; dx < RaioDaSala; dx += 2)
            {
                if (dx * dx + dz * dz >= (RaioDaSala - 1) * (RaioDaSala - 1)) continue;
                var p = CellWorld(sx + dx, sz + dz);
                _chaoCaverna.Add(new Vector3(p.X, Face(piso), p.Z));
            }
            break;
        }
    }

    /// <summary>Abre <paramref name="altura"/> células de ar sobre o piso da coluna.</summary>
    void Cava(int cx, int cz, int piso, int altura)
    {
        int c = Coluna(cx, cz);
        if (c < 0) return;
        for (int j = piso + 1; j <= piso + altura; j++) _v.Set(cx, j, cz, (byte)Bloco.Ar);
        _escavada[c] = true;
        Reassenta(cx, cz);
    }

    // ── acampamentos, torre e náufrago ───────────────────────────────────

    /// <summary>A ilha sob sítio ganha acampamentos em chão firme, longe do porto e uns dos outros,
    /// cada um com duas ou três cabanas em volta.</summary>
    void ArmaOsAcampamentos()
    {
        if (!Tem(Tempero.Assediada)) return;
        var r = new Rng(Seed ^ 0xACA4);
        for (int k = 0; k < AcampamentosDoSitio; k++)
        for (int t = 0; t < TentativasDoAcampamento; t++)
        {
            float ang = r.Float() * MathF.Tau, dist = Radius * (0.25f + r.Float() * 0.55f);
            float x = Center.X + MathF.Sin(ang) * dist, z = Center.Z + MathF.Cos(ang) * dist;
            if (SoloAt(x, z) <= PisoDoAcampamento) continue;
            if (Porto != null && DistXZ(Porto.Centro, x, z) < Porto.RaioUrbano + FolgaDoPorto) continue;
            bool junto = false;
            foreach (var a in _acampamentos) junto |= DistXZ(a.Centro, x, z) < EntreAcampamentos;
            if (junto) continue;
            var acp = new Acampamento((int)r.Next(), new Vector3(x, HeightAt(x, z), z));
            int cabanas = r.Int(2, 4);
            for (int i = 0; i < cabanas; i++)
            {
                float a = ang + i * MathF.Tau / cabanas;
                float hx = x + MathF.Sin(a) * DistanciaDaCabana, hz = z + MathF.Cos(a) * DistanciaDaCabana;
                float h = HeightAt(hx, hz);
                if (h <= SimWorld.LimiteDoTerreno) continue;
                acp.Cabanas.Add((new Vector3(hx, h, hz), (int)r.Next(), r.Int(0, 4)));
            }
            _acampamentos.Add(acp);
            break;
        }
    }

    static float DistXZ(Vector3 a, float x, float z) => MathF.Sqrt((a.X - x) * (a.X - x) + (a.Z - z) * (a.Z - z));

    /// <summary>A ilhota da torre: a placa no cume, uma ponte que sai dele no nível da placa por cima
    /// do chão mais baixo, e o náufrago do outro lado do cume.</summary>
    void ErgueATorre()
    {
        var r = new Rng(Seed ^ 0x7022);
        int cume = 0;
        for (int c = 1; c < _solo.Length; c++) if (_solo[c] > _solo[cume]) cume = c;
        int ix = cume % Lado, iz = cume / Lado, nivel = _solo[cume];
        var placa = new PlacaDaTorre { Ix = ix, Iy = nivel, Iz = iz };
        float ang = r.Float() * MathF.Tau, px = MathF.Sin(ang), pz = MathF.Cos(ang);
        for (int s = 1; s <= ComprimentoDaPonte; s++)
        for (int oz = -1; oz <= 1; oz++)
        for (int ox = -1; ox <= 1; ox++)
        {
            int cx = ix + (int)MathF.Round(px * s) + ox, cz = iz + (int)MathF.Round(pz * s) + oz;
            int c = Coluna(cx, cz);
            if (c < 0 || _topo[c] >= nivel || placa.Ponte.Contains((cx, nivel, cz))) continue;
            placa.Ponte.Add((cx, nivel, cz));
        }
        _placas.Add(placa);

        var onde = CellWorld(ix - (int)MathF.Round(px * DistanciaDoNaufrago), iz - (int)MathF.Round(pz * DistanciaDoNaufrago));
        NpcsSoltos.Add(new NpcDoPorto(GameSim.Papel.Naufrago, Nomes.Sortear(ref r),
            new Vector3(onde.X, HeightAt(onde.X, onde.Z), onde.Z), ang + MathF.PI));
    }

    // ── estado que o mundo muda ──────────────────────────────────────────

    /// <summary>O chefe toma o terreiro onde nasce.</summary>
    public void TomaUmTerreiro(ref Vector3 pos) => _terreiros.Add(pos);

    /// <summary>A placa sob (ou junto de) quem pisa, ou −1.</summary>
    public int PlacaPerto(Vector3 pos)
    {
        for (int i = 0; i < _placas.Count; i++)
        {
            var p = _placas[i];
            var w = CellWorld(p.Ix, p.Iz);
            if (DistXZ(w, pos.X, pos.Z) <= RaioDaPlaca && MathF.Abs(pos.Y - Face(p.Iy)) <= AlturaDaPlaca) return i;
        }
        return -1;
    }

    /// <summary>Ergue a ponte da placa por <see cref="PlacaDaTorre.DuracaoTicks"/>; a placa sem ponte não abre nada.</summary>
    public bool AtivaPlaca(int indice, int tick)
    {
        var p = _placas[indice];
        if (p.Ponte.Count == 0) return false;
        foreach (var (x, y, z) in p.Ponte)
        {
            _v.Set(x, y, z, (byte)Bloco.Calcada);
            int c = z * Lado + x;
            if (y > _topo[c]) _topo[c] = y;
        }
        p.AtivaAte = tick + PlacaDaTorre.DuracaoTicks;
        return true;
    }

    /// <summary>O passo da ilha a cada tick: a ponte vencida cai e o colhido vencido rebrota.</summary>
    public void TickPlacas(int tick)
    {
        foreach (var p in _placas)
        {
            if (p.AtivaAte < 0 || tick < p.AtivaAte) continue;
            foreach (var (x, y, z) in p.Ponte)
            {
                _v.Set(x, y, z, (byte)Bloco.Ar);
                Reassenta(x, z);
            }
            p.AtivaAte = -1;
        }
        for (int i = _colhidos.Count - 1; i >= 0; i--)
        {
            if (_colhidos[i].Volta > tick) continue;
            int o = _colhidoDe[i];
            _fora[o] = false;
            _plantios.Add(_todos[o]);
            _origem.Add(o);
            _colhidos.RemoveAt(i);
            _colhidoDe.RemoveAt(i);
        }
    }

    /// <summary>Tira o plantio do mundo até o tick <paramref name="rebrotaEm"/>; índice inválido, false.</summary>
    public bool ExtrairMatacao(int indice, int rebrotaEm)
    {
        if ((uint)indice >= (uint)_plantios.Count) return false;
        int o = _origem[indice];
        _plantios.RemoveAt(indice);
        _origem.RemoveAt(indice);
        _fora[o] = true;
        _colhidos.Add((_todos[o].Pos, rebrotaEm));
        _colhidoDe.Add(o);
        return true;
    }

    /// <summary>Devolve à ilha recém-construída o colhido salvo: cada ponto tira o plantio vivo
    /// que está nele. Devolve quantos casaram.</summary>
    public int RestauraColhidos(IReadOnlyList<(Vector3 Pos, int Volta)> colhidos)
    {
        int n = 0;
        foreach (var (pos, volta) in colhidos)
            for (int i = 0; i < _plantios.Count; i++)
            {
                var p = _plantios[i].Pos;
                if ((p.X - pos.X) * (p.X - pos.X) + (p.Z - pos.Z) * (p.Z - pos.Z) > MesmoPonto * MesmoPonto) continue;
                ExtrairMatacao(i, volta);
                n++;
                break;
            }
        return n;
    }

    // ── colisão da vegetação ─────────────────────────────────────────────

    (int, int) Balde(float x, float z)
    {
        float x0 = Center.X - Radius, z0 = Center.Z - Radius;
        return (Math.Clamp((int)MathF.Floor((x - x0) / TamanhoDoBalde), 0, _ladoDosBaldes - 1),
                Math.Clamp((int)MathF.Floor((z - z0) / TamanhoDoBalde), 0, _ladoDosBaldes - 1));
    }

    /// <summary>Acrescenta a <paramref name="saida"/> as caixas das árvores, arbustos e pedras vivos
    /// a até 1 m de (x, z) que cruzam a faixa [yMin, yMax].</summary>
    public void SolidosVegPerto(float x, float z, List<Aabb> saida, float yMin, float yMax)
    {
        if (MathF.Abs(x - Center.X) > Radius + AlcanceDaCopa || MathF.Abs(z - Center.Z) > Radius + AlcanceDaCopa) return;
        var (bx0, bz0) = Balde(x - AlcanceDaCopa, z - AlcanceDaCopa);
        var (bx1, bz1) = Balde(x + AlcanceDaCopa, z + AlcanceDaCopa);
        for (int bz = bz0; bz <= bz1; bz++)
        for (int bx = bx0; bx <= bx1; bx++)
        {
            var balde = _baldes[bz * _ladoDosBaldes + bx];
            if (balde == null) continue;
            foreach (int o in balde)
            {
                var pl = _todos[o];
                if (_fora[o] || MathF.Abs(pl.Pos.X - x) > AlcanceDaCopa || MathF.Abs(pl.Pos.Z - z) > AlcanceDaCopa) continue;
                if (!pl.EhArvore && pl.Planta is not (TipoPlanta.Arbusto or TipoPlanta.Pedra)) continue;
                foreach (var m in CaixasDo(o, in pl))
                {
                    var min = m.Min + pl.Pos;
                    var max = m.Max + pl.Pos;
                    if (max.Y < yMin || min.Y > yMax) continue;
                    float ex = MathF.Max(0f, MathF.Max(min.X - x, x - max.X));
                    float ez = MathF.Max(0f, MathF.Max(min.Z - z, z - max.Z));
                    if (ex * ex + ez * ez > MargemDosSolidos * MargemDosSolidos) continue;
                    saida.Add(new Aabb(min, max));
                }
            }
        }
    }

    /// <summary>As caixas do modelo do plantio, centradas no pé dele; geradas uma vez e guardadas.</summary>
    List<Aabb> CaixasDo(int origem, in Plantio pl)
    {
        if (pl.EhArvore)
        {
            var chave = (pl.Arvore, (pl.Semente & int.MaxValue) % Vegetacao.Variacoes, pl.Grau);
            if (!_caixasDaArvore.TryGetValue(chave, out var copa))
                _caixasDaArvore[chave] = copa = Arvore.Gerar(chave.Item1, chave.Item2, chave.Item3).Solidos();
            return copa;
        }
        if (!_caixasDaPlanta.TryGetValue(origem, out var caixas))
            _caixasDaPlanta[origem] = caixas = Planta.Gerar(pl.Planta, pl.Semente, pl.Minerio, pl.Grau).Solidos();
        return caixas;
    }
}
