/*
 * Holds all the mutable state of one player in a single sealed class: movement and swimming, the
 * character sheet with attributes, skills and cooldowns, combat, parkour, inventory, carried
 * items, contracts and reputation. The constructor sizes each fixed array and creates each
 * collection. Respawn puts movement and combat back to a fresh start and refills life, mana and
 * stamina from the current attributes. ViagemAtiva, ContratosAbertos and IlhasDosContratos all
 * read the same Viagens list.
 */
using System.Collections.Generic;
using System.Numerics;

namespace GameSim
{
    /// <summary>
    /// O MARUJO: o estado do jogador.
    /// </summary>
    public sealed class PlayerState
    {
        public int Id;
        public Vector3 Position, Velocity;
        public Vector3 SpawnPosition;
        public bool Morto;
        public Vector3 UltimoPorto;
        public bool TemUltimoPorto;
        public float Bombeando;
        public bool NoPorao, BaldeCheio;
        public float BaldeAgua, BaldeGesto;
        public bool BaldeArremesso;
        public float Chamusca;
        public MovementState State;
        public float StateTime;
        public float FacingYaw;
        public bool SprintActive, Swimming, Submerged;
        public int SubmergedTicks;

        // A FICHA DO PERSONAGEM.
        public float Stamina;
        public float StaminaHoldTick;

        public Atributos Atrib;
        public string Nome;
        public int Nivel;
        public long Xp;
        public int PontosLivres;
        public int PontosHab;
        public int HabsTem;
        /// <summary>
        /// HabNivel, PericiaXp, Atalho and CdAtiva are readonly references sized in the constructor
        /// to 16, 8, 3 and 16. Their entries change during play, but the arrays themselves are
        /// never replaced.
        /// </summary>
        public readonly int[] HabNivel;
        public readonly long[] PericiaXp;
        public int AtivasSabe;
        public readonly int[] Atalho;
        public readonly float[] CdAtiva;
        public float FuriaTempo;
        public float InvestidaTempo, InvestidaDano;
        public float ManobraTempo; public byte ManobraTipo;
        public float StunTempo, CoronhadaCd, CoronhadaTempo;
        public float Mana;
        public float AtaqueDur;

        // COMBATE / VIDA.
        public float Vida;
        public float HurtTime;
        public float InvulTime;
        public float AttackTime;
        public int ComboEtapa;
        public bool HitDone;
        public bool AtaqueBuffer;
        public bool Bloqueando;
        public float Puxada, CuraTempo, CuraPorSeg;
        public bool UltimoCritico;
        public int SubiuDeNivel;
        public int Espolio;

        // PARKOUR: rolamento, parede e escalada.
        public float RollTime, RollCd, RollDirX, RollDirZ;
        public bool Climbing;
        public float MantleTime;
        public bool TouchingWall;
        public Vector3 WallNormal;
        public float SupportY;
        public Vector3 PrevPosition;
        public float BuffRegenVida, BuffRegenMana, BuffComidaTempo;
        public byte[] PostoPago;
        public bool Seguro;
        public Vector3 SeguroPorto;
        public int MercadorCompras;
        public int MercadorDia;
        public int MercadorHoje;
        public readonly HashSet<int> NaufragosSalvos;
        public int ContratosFechados;
        public readonly List<int> UltimasIlhas;
        public bool OnLadder;
        public float LadderY;
        public int LadderCooldownTick;
        public int JumpBufferedAtTick;
        public readonly Inventario Mochila;
        public int Moedas;
        public int MissaoAtual;
        public int Abates;
        public readonly List<RecadoAceito> RecadosNaMao;
        public readonly Dictionary<int, int> RecadosProntos;
        public int RecadosFeitos;
        public int AbatesNaMissao;
        public int MissaoConcluidaTick;
        public int ChapeuAtual, RoupasTem, RoupaAtual, VesteAtual;
        public readonly int[] Ferramenta;
        public TipoItem CarregaTipo;
        public int CarregaSub;
        public int CarregaSlot;
        public int CarregaPaga;
        public float Colhendo;
        public int ColheitaAlvo;
        public float Fabricando;
        public int ReceitaAtual;
        public int EspadaAtual;
        public int FlechaEquipada;
        public ArmaForjada ForjaNaMao;

        public readonly List<Viagem> Viagens;
        public const int TetoDeContratos = 3;

        public Cacada CacadaAtiva;
        public int CacadasFeitas;
        public int BichosAbatidos;
        public int ChefesAbatidos;
        public readonly int[] Reputacao;

        /// <summary>
        /// MaoOcupada is true only for the compass, spyglass, treasure map, lantern and bucket, and
        /// any other MaoTipo leaves the hand free.
        /// </summary>
        public TipoItem MaoTipo;
        /// <summary>O marujo tem na mao um item que a ocupa.</summary>
        public bool MaoOcupada => MaoTipo switch
        {
            TipoItem.Bussola or TipoItem.Luneta or TipoItem.MapaDoTesouro
                or TipoItem.Lanterna or TipoItem.Balde => true,
            _ => false,
        };
        public int MaoSub;

        /// <summary>Quantas vezes o marujo morreu.</summary>
        public int Deaths;

        /// <summary>Quantos contratos em aberto o marujo tem agora.</summary>
        public int ContratosAbertos()
        {
            // Counts the trips whose Completa is false, so an empty Viagens list gives 0.
            int n = 0;
            foreach (var v in Viagens) if (!v.Completa) n++;
            return n;
        }

        /// <summary>O marujo esta carregando alguma coisa.</summary>
        public bool Carregando => CarregaTipo != TipoItem.Nenhum;

        /// <summary>A primeira viagem da lista; atribuir troca a lista
        /// inteira por ela.</summary>
        public Viagem ViagemAtiva
        {
            // Returns null when there are no trips, so callers must check before using the result.
            get => Viagens.Count > 0 ? Viagens[0] : null;
            set
            {
                // The list is cleared before the add, so assigning null leaves no trips at all,
                // and assigning a trip drops every other one.
                Viagens.Clear();
                if (value != null) Viagens.Add(value);
            }
        }

        /// <summary>Ilhas que os contratos do marujo apontam, sem repetir.</summary>
        public List<int> IlhasDosContratos()
        {
            // Duplicates are filtered with List.Contains, so islands stay in first-seen order. For
            // example, trips pointing at islands 4, 7, 4 give [4, 7].
            var l = new List<int>();
            foreach (var v in Viagens)
                foreach (var pq in v.Covas)
                    if (!l.Contains(pq.IlhaSemente)) l.Add(pq.IlhaSemente);
            return l;
        }

        /// <summary>
        /// Without an argument, the player returns to SpawnPosition.
        /// </summary>
        public void Respawn() => Respawn(SpawnPosition);

        public void Respawn(Vector3 onde)
        {
            // Ladder, swimming, attack, roll, block and heal state are all cleared here, so the
            // player does not come back mid-action. AttackTime goes back to -1, the same starting
            // value the constructor uses.
            Morto = false;
            Position = onde;
            Velocity = Vector3.Zero;
            State = MovementState.Airborne;
            StateTime = 0f;
            OnLadder = false;
            Swimming = false; Submerged = false; SubmergedTicks = 0;
            // Life and mana are recomputed from the current Atrib, so attribute changes made
            // before death count at respawn.
            Vida = Ficha.VidaMax(Atrib);
            Mana = Ficha.ManaMax(Atrib);
            Stamina = SimConfig.MaxStamina;
            // InvulTime is set to 2, a grace period after the player reappears.
            InvulTime = 2f;
            AttackTime = -1f; ComboEtapa = 0; AtaqueBuffer = false;
            RollTime = 0f; RollCd = 0f;
            Bloqueando = false;
            CuraTempo = 0f; Puxada = 0f;
            // Deaths goes up on every Respawn call, including calls that go through the
            // parameterless overload.
            Deaths++;
        }

        public PlayerState()
        {
            Stamina = SimConfig.MaxStamina;
            Atrib = Atributos.Inicial();
            Nome = "MARUJO"; Nivel = 1;
            HabNivel = new int[16]; PericiaXp = new long[8];
            Atalho = new int[3]; CdAtiva = new float[16];
            Mana = Ficha.ManaMax(Atrib); AtaqueDur = 0.42f;
            Vida = Ficha.VidaMax(Atrib); AttackTime = -1f;
            // PostoPago holds 5 bytes. MercadorDia starts at -1, a value no real day number
            // matches before the first purchase.
            PostoPago = new byte[5]; MercadorDia = -1; NaufragosSalvos = new HashSet<int>(); UltimasIlhas = new List<int>();
            // JumpBufferedAtTick starts at -1, which marks that no jump is buffered yet.
            JumpBufferedAtTick = -1; Mochila = new Inventario();
            RecadosNaMao = new List<RecadoAceito>(); RecadosProntos = new Dictionary<int, int>();
            MissaoConcluidaTick = -1;
            RoupasTem = 7;
            // CarregaSlot, ColheitaAlvo, ReceitaAtual and, on the next line, FlechaEquipada start
            // at -1, outside any valid index.
            Ferramenta = new int[3]; CarregaSlot = -1; ColheitaAlvo = -1; ReceitaAtual = -1;
            FlechaEquipada = -1;
            Viagens = new List<Viagem>();
            // Reputacao has 5 entries, all starting at zero.
            Reputacao = new int[5];
        }
    }
}
