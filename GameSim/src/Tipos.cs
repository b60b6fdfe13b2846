/*
 * Declares the shared enumerations for the simulation, covering crafting tabs, mission goals,
 * inventory actions, active and passive skills, biomes, block materials and input buttons. It also
 * covers creature and boss states, factions, island shapes and roles, item subtypes and player
 * requests, errands, treasure tiers, clothes, ship upgrades, vocations and cheats. The byte-backed
 * block enums start with Ar at 0, which matches the Voxels rule that a zero cell is air.
 */
using System;

namespace GameSim;

public enum AlvoMissao : byte
{
    TerRecurso, TerFerramenta, Abater, Nivel, TerNavio, CacadaCumprida, ProximaIlha,
}

public enum Arrumo : byte
{
    EquipaSlot, Desequipa, Troca, TrocaFerramenta, EquipaTipo, Aljava, MoveSlot, TrocaCinto, Vender, Largar,
}

public enum Ativa
{
    Nenhuma = 0,
    Investida = 1,
    Giratorio = 2,
    QuebraGuarda = 3,
    TiroTriplo = 4,
    Perfurante = 5,
    SaltoDeRecuo = 6,
    Rasgo = 7,
    Cabecada = 8,
    Furia = 9,
    RajadaAbissal = 10,
    MareCurativa = 11,
    GrilhaoEspuma = 12,
    /// <summary>
    /// Ultima is given 12, the same value as GrilhaoEspuma, so a loop up to Ultima inclusive covers
    /// every skill, and converting 12 to text may produce either name.
    /// </summary>
    Ultima = 12,
}

public enum Bioma
{
    Mata, Bosque, Serra, Campo, Gelo, Deserto, Montanha,
}

/// <summary>
/// Byte-backed with Ar first, so a value fits directly into a Voxels cell and Ar reads as empty
/// there.
/// </summary>
public enum Bloco : byte
{
    Ar, AreiaMolhada, Areia, Grama, Terra, Rocha, Neve, Calcada, Gelo,
}

public enum BlocoCasa : byte
{
    Ar,
    PedraBase,
    Reboco,
    Tabua,
    Viga,
    Telha,
    Ardosia,
    Assoalho,
    Janela,
    Lume,
    Metal,
    Pano,
    PanoRubro,
    Papel,
    Toldo,
    ToldoAzul,
    ToldoVerde,
    ToldoAmbar,
    ToldoRoxo,
    PedraNegra,
    NegroBorda,
    LumeVerde,
    ToldoPergaminho,
}

/// <summary>
/// Same layout rule as Bloco: byte storage with Ar at 0.
/// </summary>
public enum BlocoNavio : byte
{
    Ar, Fundo, Listra, Casco, CascoEsc, Conves, ConvesEsc, Cinta, Trave, Ferro, Vidro,
}

/// <summary>
/// The 45 members stay below 256, so any of them fits in one byte cell, with Ar at 0 as air.
/// </summary>
public enum BlocoVeg : byte
{
    Ar,
    Tronco,
    TroncoClaro,
    Casca,
    Galho,
    Folha,
    FolhaEsc,
    FolhaClara,
    FolhaLima,
    Petala,
    PetalaB,
    PetalaC,
    PetalaD,
    Miolo,
    Caule,
    Espiga,
    Fruto,
    Chapeu,
    ChapeuB,
    ChapeuC,
    Talo,
    Cerne,
    Pedra,
    PedraEsc,
    VeioCobre,
    VeioFerro,
    VeioPrata,
    VeioOuro,
    VeioMitral,
    VeioAdamante,
    VeioFerroFrio,
    Concha,
    Perola,
    Ovo,
    Vidro,
    Papel,
    Ninho,
    CapsulaMedia,
    CapsulaBoa,
    CapsulaNobre,
    FolhaVelha,
    BrotoDeOutono,
    FolhaAncia,
    ResinaDeAmbar,
    TroncoVelho,
}

/// <summary>
/// Each button is a distinct power of two, so several can be held at once and combined with bitwise
/// OR; e.g. Jump|Sprint is 3.
/// </summary>
[Flags]
public enum Buttons : uint
{
    None = 0,
    Jump = 1,
    Sprint = 2,
    Interact = 4,
    Use = 8,
    Block = 16,
    Roll = 32,
    Magia = 64,
    Ativa = 128,
    Mergulha = 256,
    PrimeiraPessoa = 512,
}

public enum ClasseEsq : byte
{
    Espadachim, Bruto, Arqueiro, Mago,
}

public enum Escola : byte
{
    Lamina, Arco, Punho, Anel,
}

public enum EstadoBicho
{
    Pasta, Foge, Persegue, Ataca, Morto, Quebrado,
}

public enum EstadoChefe : byte
{
    Dormindo, Persegue, Prepara, Recupera, Quebrado, Morto,
}

public enum EstadoEsq
{
    Patrulha, Persegue, Ataca, Morto,
}

public enum EstadoPirata : byte
{
    Patrulha, Persegue, Bordada, Foge,
}

public enum Faccao : byte
{
    Ossos, Afogados, Bruma, Pedra, Feras,
}

public enum Feitio : byte
{
    Disco, Comprida, Enseada, Lobada, Garras, Atol,
}

public enum Golpe : byte
{
    Nenhum,
    Baque,
    Varredura,
    Investida,
    Cuspe,
    Patada,
    MareDeOssos,
    Vaga,
    Salva,
    Pisao,
    Baforada,
    SalvaDeBocas,
}

public enum Hab
{
    Nenhuma,
    FioAfiado,
    GolpeDuplo,
    CascaDura,
    PulsoFirme,
    OlhoDeGaviao,
    FuraMalha,
    PocoFundo,
    EcoArcano,
    Palavra,
    PassoLeve,
    Folego,
}

public enum MarineKind : byte
{
    Fish, Shark,
}

public enum Minerio : byte
{
    Nenhum, Cobre, Ferro, Prata, Ouro, Mitral, Adamante, FerroFrio,
}

public enum MotivoForja : byte
{
    Ok, SemArma, NaoCasa, Cheia, EspiritoDemais, SemMaterial, ForaDoAlcance, Ocupado,
}

/// <summary>
/// Sent as a byte; the swimming states come after the original two so those keep their values.
/// </summary>
public enum MovementState
{
    Grounded, Airborne, SurfaceSwimming, UnderwaterSwimming,
}

public enum Obra : byte
{
    PagaVaga, Repara, Melhoria, Pintura, Balas, CompraChalupa, ConstroiChalupa, Brigue, TrocaCasco,
}

public enum OceanPreset : byte
{
    Calm, Normal, Storm,
}

public enum Papel : byte
{
    Casa,
    Ferreiro,
    Armas,
    Armaduras,
    Itens,
    Identificador,
    Treinador,
    Cartografo,
    Taberna,
    Deposito,
    Alfaiate,
    Estaleiro,
    Mercador,
    Naufrago,
}

public enum PapelDaIlha
{
    Berco, Povoada, Selvagem, Ilhota, Fortaleza, Covil, Secreta, Recife, Mercador,
}

public enum Pericia : byte
{
    Nenhuma, Curtume, Tecelagem, Forja, Carpintaria,
}

public enum PostoDeContrato : byte
{
    Busca, Escavacao, Expedicao, Lenda,
}

public enum QuemMorreu : byte
{
    Esqueleto, Bicho, Chefe, Jogador,
}

public enum ShipKind
{
    Chalupa, Brigue, Custom,
}

/// <summary>
/// Traits are combined as bits; e.g. Ninho|Veia is 9, and masking with &amp; against one flag tells
/// whether that trait is present.
/// </summary>
[Flags]
public enum Tempero
{
    Nenhum = 0,
    Ninho = 1,
    Cemiterio = 2,
    Assediada = 4,
    Veia = 8,
    Deserta = 16,
}

public enum TipoArvore
{
    Copada, Betula, Pinheiro,
}

/// <summary>
/// Stored in Cannonball.Tipo; Comum is 0, so a zero-initialised cannonball is a common shot.
/// </summary>
public enum TipoBala : byte
{
    Comum, Fogo, Metralha, Corrente,
}

public enum TipoBancada
{
    Nenhuma, Forja, Serraria, Bigorna, Bancada, Alfaiataria, Fogueira,
}

public enum TipoBicho
{
    /// <summary>
    /// Values are explicit and skip 8 to 11, so Dragao is 12 and a member's position in the list is
    /// not its number.
    /// </summary>
    Veado = 0,
    Lobo = 1,
    Porco = 2,
    Urso = 3,
    Tigre = 4,
    Grifo = 5,
    Beholder = 6,
    Corujorso = 7,
    Dragao = 12,
    Morsa = 13,
    Escaravelho = 14,
    Rochoso = 15,
}

public enum TipoCasa
{
    Casebre, Armazem, Doca, Cabana,
}

/// <summary>
/// Nenhum is 0, so a default-initialised value means no boss.
/// </summary>
public enum TipoChefe : byte
{
    Nenhum,
    GuardiaoDeOssos,
    ColossoDePedra,
    SenhorDaMare,
    ArautoDaBruma,
    DragaoAnciao,
    Hidra,
    PastorDeGelo,
    RainhaDeAreia,
    CoracaoDaMina,
}

public enum TipoComida
{
    Nenhuma,
    CarneVeado,
    CarneLobo,
    CarnePorco,
    CarneUrso,
    CarneTigre,
    AssadoVeado,
    AssadoLobo,
    AssadoPorco,
    AssadoUrso,
    AssadoTigre,
    CogumeloSalteado,
    EnsopadoDePeixe,
    GrogueDaCasa,
    BanqueteDoCapitao,
    OvoDeGaivota,
}

/// <summary>
/// Values are explicit and skip 10, so Nucleo is 11; Nenhum at 0 makes a default value empty.
/// </summary>
public enum TipoCubo : byte
{
    Nenhum = 0,
    Cobre = 1,
    Ferro = 2,
    Mitral = 3,
    Tabua = 4,
    Couro = 5,
    Prata = 6,
    Ouro = 7,
    FerroFrio = 8,
    Adamante = 9,
    Nucleo = 11,
    Gema = 12,
    GemaAbissal = 13,
    JoiaDaTerra = 14,
    JoiaDaMente = 15,
}

public enum TipoDeEstouro : byte
{
    Casco, Corpo, Chefe, Terra, Agua,
}

public enum TipoMesaDeBordo : byte
{
    Cartas, Missoes,
}

public enum TipoMovel
{
    MesaMapas,
    MesaMissoes,
    Bau,
    Rede,
    Balcao,
    Tamborete,
    MesaRedonda,
    Estante,
    Bigorna,
    Forja,
    CavaleteArmas,
    Manequim,
    Cama,
    Serraria,
    Bancada,
    MesaCostura,
    Fogueira,
    Barril,
}

public enum TipoPeca : byte
{
    Timao, Leme, Ancora, Mastro,
}

/// <summary>
/// Nenhum is 0, so a default-initialised request carries no action.
/// </summary>
public enum TipoPedido : byte
{
    Nenhum,
    BaldeEncher,
    BaldeJogar,
    RomboSegurar,
    RomboTapar,
    Colher,
    Cavar,
    Comprar,
    RecadoAceitar,
    RecadoEntregar,
    Atravessar,
    ForjaBater,
    ForjaArrancar,
    CargaPegar,
    CargaLargar,
    BarrilAbastecer,
    PlacaPisar,
    MercadorComprar,
    Renascer,
    Arrumar,
    Evoluir,
    Estaleiro,
    Bau,
    Fabricar,
    ViagemAceitar,
    ViagemEntregar,
    CacadaAceitar,
    SeguroContratar,
    EntradaPagar,
    Comer,
    ResgataNaufrago,
    Respec,
    BalaDoCanhao,
    Trapaca,
}

public enum TipoPlanta
{
    Moita,
    Flor,
    Arbusto,
    Samambaia,
    Cogumelo,
    Junco,
    Pedra,
    Toco,
    Linhal,
    Ostra,
    Ninho,
    Garrafa,
}

public enum TipoProp
{
    Lampiao, Poco, Banco, Caixas, Barril, Mural, MuralDaCarta,
}

/// <summary>
/// Saved as a byte with the errands in hand, so a member's value must not change.
/// </summary>
public enum TipoRecado : byte
{
    Colher, Minerar, Cacar, Abater, Forjar, Chefe,
}

/// <summary>
/// The value is the sub of a TipoItem.Recurso at grade 0, below GrausDeMaterial.Passo, and shops,
/// recipes, drops and forge costs name many subs by number, so every value is explicit. Tronco,
/// Erva, Seta and Semente are what an island's plantings yield and equal the sub the harvest gives;
/// CouroForte, CouroRaro, TecidoForte and TecidoRaro name the Couro and Tecido ladders.
/// </summary>
public enum TipoRecurso
{
    Nenhum = 0,
    Pedra = 1,
    Cogumelo = 2,
    Fibra = 3,
    Resina = 4,
    Madeira = 5,
    Couro = 6,
    Tabua = 7,
    LingoteCobre = 8,
    LingoteFerro = 9,
    LingoteMitral = 10,
    NucleoDeTorre = 11,
    GemaDeFogo = 12,
    Reliquia = 13,
    Reliquia2 = 14,
    Reliquia3 = 15,
    Reliquia4 = 16,
    Totem = 17,
    LingotePrata = 18,
    LingoteOuro = 19,
    LingoteFerroFrio = 20,
    LingoteAdamante = 21,
    Linho = 22,
    CouroCru = 23,
    Tecido = 24,
    GemaAbissal = 25,
    JoiaDaTerra = 26,
    JoiaDaMente = 27,
    BalaDeCanhao = 28,
    BalaDeFogo = 29,
    Metralha = 30,
    BalaDeCorrente = 31,
    Perola = 32,
    Tronco = Madeira,
    Erva = Fibra,
    Seta = Cogumelo,
    Semente = Resina,
    CouroForte = Couro,
    CouroRaro = Couro,
    TecidoForte = Tecido,
    TecidoRaro = Tecido,
}

/// <summary>
/// The value is a bit index in PlayerState.RoupasTem. The three outfits under
/// Vestuario.RoupasLivres come free and have no name or price of their own.
/// </summary>
public enum TipoRoupa : byte
{
    Marujo, MarujoB, MarujoC, Linho, Couro, Rubra, Marinho, Negra,
}

/// <summary>
/// A ladder from the poorest tier at 0 up; it travels as the sub of a TipoItem.Tesouro.
/// </summary>
public enum TipoTesouro : byte
{
    Bronze, Prata, Ouro, Joias, Lenda,
}

/// <summary>
/// The value is the sub of a TipoItem.Veste below the grade band; Nenhuma at 0 is nothing worn.
/// </summary>
public enum TipoVeste
{
    Nenhuma,
    Colete,
    Casaca,
    Capa,
    Faixa,
    Bandoleira,
    Listrada,
    Almirante,
    Capuz,
    Cota,
    Gibao,
}

/// <summary>
/// Arrives as the A of a TipoPedido.Trapaca request.
/// </summary>
public enum Trapaca : byte
{
    Nivel,
    Curar,
    Moedas,
    PontosDeAtributo,
    PontosDeHabilidade,
    Item,
    Teleporte,
    AfundarNavio,
    AbrirRombo,
    Bicho,
    Esqueleto,
    Chefe,
    ItemNoChao,
    Pericia,
    TodasAsPericias,
    Habilidade,
    ChamarPirata,
}

/// <summary>
/// Indexes ShipState.Upgrades, so the values run 0 to Melhorias.Pecas - 1 in this order.
/// </summary>
public enum Upgrade : byte
{
    Timao, Vela, Ancora, Casco, Barril,
}

/// <summary>
/// Sent as a byte; Espadachim at 0 is what an unknown byte reads as.
/// </summary>
public enum Vocacao : byte
{
    Espadachim, Caçador, Brigão, Conjurador,
}
