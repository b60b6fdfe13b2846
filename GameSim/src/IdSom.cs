/*
 * Numbers every sound and music cue, grouped by hundreds, with 0 meaning no sound. Player movement
 * and body sounds are in the 100s and combat in the 200s. Creatures are in the 300s and ship
 * handling and cannons in the 400s. Sea and weather are in the 500s and land ambience in the 600s.
 * Gathering, crafting and trade are in the 700s, interface and progress in the 800s, and music in
 * the 900s.
 */
namespace GameSim;

public enum IdSom : ushort
{
    Nenhum = 0,

    /// <summary>
    /// Every value is explicit, so inserting a member never renumbers the others; unassigned
    /// numbers inside a hundred, such as 106 to 109, stay free.
    /// </summary>
    PassoGrama = 100,
    PassoAreia = 101,
    PassoRocha = 102,
    PassoMadeira = 103,
    PassoAguaRasa = 104,
    PassoEscada = 105,
    Pulo = 110,
    QuedaLeve = 111,
    QuedaMedia = 112,
    QuedaOssoQuebrado = 113,
    Rolamento = 114,
    DanoNoJogador = 120,
    MorteDoJogador = 121,
    Cura = 122,
    Comer = 123,
    Beber = 124,
    EntraNagua = 130,
    SaiDagua = 131,
    Bracada = 132,
    Mergulha = 133,
    BatimentoDeFolego = 134,
    Engasgo = 135,

    /// <summary>
    /// 202 to 204 are unassigned; hit sounds are split by the surface struck.
    /// </summary>
    LaminaNoAr = 200,
    PunhoNoAr = 201,
    AcertoEmCarne = 205,
    AcertoEmOsso = 206,
    AcertoEmRocha = 207,
    AcertoEmMadeira = 208,
    AcertoEmMetal = 209,
    Critico = 210,
    Guarda = 211,
    GuardaQuebrada = 212,
    ArcoPuxando = 220,
    ArcoSolta = 221,
    FlechaNoAr = 222,
    FlechaCravaEmCarne = 223,
    FlechaCravaEmMadeira = 224,
    FlechaCravaEmPedra = 225,
    MagiaCarrega = 230,
    MagiaDardo = 231,
    MagiaEstoura = 232,

    EsqueletoLevanta = 300,
    EsqueletoPasso = 301,
    EsqueletoGolpe = 302,
    EsqueletoDor = 303,
    EsqueletoDesmorona = 304,
    ChefeRugido = 310,
    ChefeTelegrafo = 311,
    ChefeImpacto = 312,
    ChefeMorre = 313,
    BichoManso = 320,
    BichoBravo = 321,
    BichoDor = 322,
    BichoMorre = 323,
    PassaroCanto = 330,
    Gaivota = 331,
    Baleia = 340,
    TubaraoFareja = 341,
    HidraCoro = 342,

    /// <summary>
    /// Ship sounds are sub-grouped by tens: rigging and anchor, hull impacts, leaks, cannon, then
    /// wrecks.
    /// </summary>
    TimaoRange = 400,
    VelaAbre = 401,
    VelaFecha = 402,
    VelaBate = 403,
    Cabrestante = 404,
    CorrenteDaAncora = 405,
    AncoraNagua = 406,
    CascoRange = 410,
    BateEmRecife = 411,
    Encalha = 412,
    Abalroa = 413,
    RomboAbre = 420,
    JatoDeAgua = 421,
    PoraoAlagando = 422,
    BombaDePorao = 423,
    TabuaTapando = 424,
    CanhaoPavio = 430,
    CanhaoTiro = 431,
    CanhaoRecuo = 432,
    CanhaoRecarga = 433,
    CanhaoTrocaBala = 434,
    BalaNaAgua = 435,
    BalaNoCasco = 436,
    MastroCai = 437,
    BalaNaTerra = 438,
    NaufragioRange = 440,
    NaufragioBorbulha = 441,
    SinoDoNavio = 442,

    MarCalmo = 500,
    MarNormal = 501,
    MarTempestade = 502,
    Arrebentacao = 503,
    ProaEspirra = 504,
    Esteira = 505,
    Chuva = 510,
    Trovao = 511,
    Vento = 512,
    SubmersoLeito = 520,

    LeitoFloresta = 600,
    LeitoPraia = 601,
    LeitoFrio = 602,
    LeitoDeserto = 603,
    LeitoCaverna = 604,
    Grilos = 610,
    Folhagem = 611,
    Fogueira = 612,
    BigornaAoLonge = 613,
    SinoDoPorto = 614,

    Colhe = 700,
    CavaLaco = 701,
    CavaAcerta = 702,
    MineraBate = 703,
    MineraQuebra = 704,
    MinerioCai = 705,
    MachadoNaArvore = 710,
    ArvoreTrinca = 711,
    ArvoreTomba = 712,
    ArvoreBate = 713,
    ForjaMartelo = 720,
    ForjaTempera = 721,
    Bancada = 722,
    BauAbre = 730,
    BauFecha = 731,
    Moeda = 732,
    Compra = 733,
    Venda = 734,
    NpcFala = 740,
    PlacaDoMercador = 741,
    PonteAparece = 742,
    TesouroAbre = 743,
    TesouroFanfarra = 744,

    UiNavega = 800,
    UiConfirma = 801,
    UiNega = 802,
    UiAbre = 803,
    UiFecha = 804,
    UiCarta = 805,
    PericiaSobe = 810,
    RecadoAceito = 811,
    RecadoCompleto = 812,
    Respawn = 813,

    /// <summary>
    /// Music cues share this enum with effects, so the 900 block is the only thing that marks them
    /// as music.
    /// </summary>
    MusMenu = 900,
    MusNavegando = 901,
    MusTempestade = 902,
    MusChefe = 903,
    MusPorto = 904,
    MusNaufragio = 905,
    MusVitoria = 906,
}
