/*
 * Holds the whole simulation state: players, the ship and pirates, islands, enemies, projectiles,
 * per-tick event lists, and the ocean weather with its seabed. Step advances one tick in a fixed
 * order. It moves each player, runs the ship systems if there is a ship, then island signs,
 * pirates, passages and the daily berth rent, and after that projectiles, combat, fauna and
 * missions. Tick increments last. Terrain queries take the highest value over every island, plus
 * the seabed while the ocean is on. Prevendo blocks sound events, and StepShipOnly sets it while
 * it advances sailing alone.
 */
using System.Numerics;

namespace GameSim;

public sealed class SimWorld
{
    private readonly Dictionary<int, PlayerState> _players = new();
    public IReadOnlyDictionary<int, PlayerState> Players => _players;
    public int Tick { get; private set; }
    /// <summary>
    /// Sets Tick directly; otherwise Tick only changes at the end of Step.
    /// </summary>
    public void ForceTick(int t) => Tick = t;
    public bool TrapacaLiberada;

    public readonly List<Aabb> Walls = new();

    public readonly HashSet<ShipKind> Frota = new();

    public readonly Dictionary<ShipKind, float> DesgasteDaFrota = new();

    public readonly Dictionary<ShipKind, byte[]> UpgradesDaFrota = new();
    public readonly Dictionary<ShipKind, byte> PinturaDaFrota = new();

    public int DividaDeVaga;

    /// <summary>
    /// -1 means no day recorded yet; the first Step stores the current day without charging rent.
    /// </summary>
    public int UltimoDiaDaVaga = -1;
    public const int AluguelDaVaga = 50;
    public readonly List<MovelNoMundo> Moveis = new();

    public readonly Dictionary<(int X, int Y, int Z), byte> BlocosPostos = new();
    public int BlocosVersao;

    public readonly List<Aabb> Grades = new();

    public readonly Dictionary<int, int> AndarMaisAlto = new();

    public readonly List<Aabb> SolidosVeg = new();
    public readonly List<Aabb> SolidosIA = new();
    public readonly List<Aabb> SolidosChao = new();

    public float GroundY;
    public float KillY = -50f;

    public ShipState Ship;
    public readonly List<ShipState> Piratas = new();
    public readonly List<Island> Islands = new();

    public int SementeDoMundo;

    public FormaDoMundo Forma;

    public readonly List<MarineCreature> MarineCreatures = new();
    public int NextMarineCreatureId;
    public readonly List<Esqueleto> Esqueletos = new();
    public readonly List<Chefe> Chefes = new();
    public readonly LivroDoMundo Livro = new();
    public readonly List<Assalto.EmCurso> Assaltos = new();
    public readonly List<Bicho> Bichos = new();
    public readonly List<EventoDano> Danos = new();
    public readonly List<EventoMorte> Mortes = new();
    public readonly List<Flecha> Flechas = new();
    public readonly List<FlechaCravada> Cravadas = new();
    public readonly List<ProjetilMagico> Dardos = new();
    public readonly List<Poca> Pocas = new();
    public readonly List<ArvoreCaindo> Tombos = new();
    public readonly List<ItemNoChao> NoChao = new();
    public readonly List<EventoColeta> Coletas = new();

    public PassagemDoNaufragio Passagem;

    public readonly List<EventoColheita> Colheitas = new();
    public readonly List<EventoTombo> Derrubadas = new();
    public int ProximoMovelId = 0;

    public bool Prevendo;

    public const float LimiteDoTerreno = 0.35f;
    public readonly List<Cannonball> Balls = new();
    public readonly List<Balde.Baldada> Baldadas = new();
    public readonly List<Estouro> Estouros = new();
    public readonly List<ImpactoMagico> ImpactosMagia = new();
    public int LastShotTick;
    /// <summary>
    /// OceanWeather and Seabed stay null until ConfigureOcean or RestoreOcean runs. The transition,
    /// storm, preset and tuning methods dereference OceanWeather, so one of those two must be
    /// called first.
    /// </summary>
    public OceanWeatherState OceanWeather { get; private set; } = null!;

    public Seabed Seabed { get; private set; } = null!;

    public bool OceanEnabled { get; private set; }

    public void ConfigureOcean(int seed, OceanPreset preset = OceanPreset.Normal, float windYaw = 0f, OceanTuning? tuning = null)
    {
        OceanWeather = OceanWeatherState.Initial(seed, preset, windYaw, 0, tuning);
        // The seabed is rebuilt from the same seed and the weather's tuning so the two stay
        // consistent.
        Seabed = new Seabed(seed, OceanWeather.Tuning);
        OceanEnabled = true;
    }

    public void RestoreOcean(in OceanWeatherSnapshot snapshot)
    {
        OceanWeather = OceanWeatherState.Restore(snapshot);
        Seabed = new Seabed(snapshot.OceanSeed, OceanWeather.Tuning);
        OceanEnabled = true;
    }

    // These toggles deliberately keep weather state running.
    public void EnableOcean() => OceanEnabled = true;

    /// <summary>
    /// With the flag off, SeabedAt returns float.MinValue, TerrainAt uses islands only, and the
    /// swimming steps in StepPlayerOnly are skipped.
    /// </summary>
    public void DisableOcean() => OceanEnabled = false;

    public void TransitionOcean(int startTick, int durationTicks, OceanPreset preset, float windYaw)
        => OceanWeather = OceanWeather.TransitionTo(startTick, durationTicks, preset, windYaw);

    public void StartRegionalStorm(int startTick, int durationTicks, Vector2 center, float radius, float feather, OceanPreset peakPreset = OceanPreset.Storm)
        => OceanWeather = OceanWeather.StartRegionalStorm(startTick, durationTicks, center, radius, feather, peakPreset);

    public void ClearRegionalStorm()
        => OceanWeather = OceanWeather.ClearRegionalStorm();

    // Compatibility instant whole-world replacement.
    public void SetOceanPreset(OceanPreset preset)
    {
        // Rejects numeric values that are not named members of OceanPreset.
        if (!Enum.IsDefined(preset)) throw new ArgumentOutOfRangeException(nameof(preset));
        var snapshot = OceanWeather.Snapshot;
        // Builds a zero-length transition that starts at the current Tick, has the same preset at
        // both ends, keeps the current target wind yaw and bumps Sequence. RestoreOcean then
        // rebuilds the weather and seabed from it.
        snapshot = snapshot with
        {
            Sequence = snapshot.Sequence + 1,
            TransitionStartTick = Tick,
            TransitionDurationTicks = 0,
            FromPreset = preset,
            ToPreset = preset,
            FromWindYaw = snapshot.ToWindYaw,
            ToWindYaw = snapshot.ToWindYaw,
        };
        RestoreOcean(snapshot);
    }

    public void TuneOcean(in OceanTuning tuning)
    {
        OceanWeather = OceanWeather.WithTuning(tuning);
        // The tuning changed, so the seabed is rebuilt from the weather's seed and new tuning.
        Seabed = new Seabed(OceanWeather.OceanSeed, OceanWeather.Tuning);
    }

    public void Toca(IdSom id,
        Vector3 pos, byte variacao = 0, float volume = 1f)
    {
        // StepShipOnly sets Prevendo, so its trial sailing steps add no sounds.
        if (Prevendo) return;
        // At most 32 sounds are kept; further calls are dropped. Sons is not cleared in this
        // class.
        if (Sons.Count >= MaxSonsPorTick) return;
        // Maps volume to 0..255 with round-half-up, then clamps. Examples: 0.5 gives 127.5 + 0.5 =
        // 128; 2.0 gives 510, clamped to 255; -0.1 gives -25, clamped to 0.
        int vol = (int)(volume * 255f + 0.5f);
        Sons.Add(new EventoSom(
            id, pos, variacao,
            (byte)(vol < 0 ? 0 : vol > 255 ? 255 : vol)));
    }
    public readonly List<EventoSom> Sons = new();
    public const int MaxSonsPorTick = 32;

    public float TerrainAt(float x, float z)
    {
        // Starts from the seabed, or float.MinValue with the ocean off, then keeps the highest
        // island height. With no islands and the ocean off it returns float.MinValue.
        var y = OceanEnabled ? SeabedAt(x, z) : float.MinValue;
        foreach (var i in Islands)
        {
            var h = i.HeightAt(x, z);
            if (h > y) y = h;
        }
        return y;
    }

    public float SeabedAt(float x, float z)
    {
        if (!OceanEnabled) return float.MinValue;
        return Seabed.HeightAt(x, z, Islands);
    }

    public float SoloAt(float x, float z)
    {
        var y = float.MinValue;
        foreach (var i in Islands)
        {
            var h = i.SoloAt(x, z);
            if (h > y) y = h;
        }
        return y;
    }

    public bool SolidoEm(Vector3 p)
    {
        foreach (var i in Islands)
            if (i.SolidoEm(p.X, p.Y, p.Z)) return true;
        return false;
    }

    public bool RochaAcima(Vector3 p)
    {
        foreach (var i in Islands)
            if (i.RochaAcima(p.X, p.Z, p.Y)) return true;
        return false;
    }

    /// <summary>
    /// Same island maximum as TerrainAt, but it never includes the seabed.
    /// </summary>
    public float TetoRealAt(float x, float z)
    {
        var y = float.MinValue;
        foreach (var i in Islands)
        {
            var h = i.HeightAt(x, z);
            if (h > y) y = h;
        }
        return y;
    }

    public bool Escavado(float x, float z)
    {
        foreach (var i in Islands)
            if (i.Escavada(x, z)) return true;
        return false;
    }

    public PlayerState AddPlayer(int id, Vector3 spawnPosition)
    {
        var p = new PlayerState { Id = id, Position = spawnPosition, SpawnPosition = spawnPosition };
        // Dictionary.Add throws if the id is already present.
        _players.Add(id, p);
        return p;
    }

    public void RemovePlayer(int id) => _players.Remove(id);

    /// <summary>
    /// Uses the ship's return point if a ship exists. Otherwise it picks the port whose island
    /// centre is nearest in X/Z and spawns 2 units off the port centre on X and Z, 0.05 above the
    /// ground. Failing both, it falls back to the default Respawn.
    /// </summary>
    public void Respawna(PlayerState p)
    {
        var ship = Ship;
        if (ship != null)
        {
            p.Respawn(ship.PontoDeRetorno);
            return;
        }

        Porto? maisPerto = null;
        float melhor = float.MaxValue;
        Island? ilhaDoPorto = null;
        foreach (var ilha in Islands)
        {
            var porto = ilha.Porto;
            if (porto == null) continue;
            float dx = ilha.Center.X - p.Position.X;
            float dz = ilha.Center.Z - p.Position.Z;
            // Squared distance gives the same ordering without a square root; on a tie the earlier
            // island is kept.
            float d2 = dx * dx + dz * dz;
            if (d2 < melhor)
            {
                melhor = d2;
                maisPerto = porto;
                ilhaDoPorto = ilha;
            }
        }

        if (maisPerto != null && ilhaDoPorto != null)
        {
            var alvo = maisPerto.Centro + new Vector3(2f, 0f, 2f);
            float chao = ilhaDoPorto.HeightAt(alvo.X, alvo.Z);
            // A height of float.MinValue counts as no ground and falls through to the default
            // respawn.
            if (chao > float.MinValue)
            {
                p.Respawn(new Vector3(alvo.X, chao + 0.05f, alvo.Z));
                return;
            }
        }
        p.Respawn();
    }

    public void Step(IReadOnlyDictionary<int, InputCommand> inputs)
    {
        foreach (var (id, player) in _players)
        {
            // A player with no input this tick steps with a default InputCommand.
            inputs.TryGetValue(id, out var input);
            StepPlayerOnly(player, in input);
        }

        var ship = Ship;
        if (ship != null)
        {
            Sailing.Tick(this, ship, inputs);
            Casco.Tick(this, ship, inputs);
            Fogos.Tick(this, ship);
            foreach (var (_, p) in Players)
                Casco.LembraOPorto(this, p);
            Gunnery.Tick(this, ship, inputs);
        }

        foreach (var ilha in Islands)
            ilha.TickPlacas(Tick);

        GameSim.Piratas.Tick(this, inputs);
        Passagens.Tick(this);

        // Each change of world day adds AluguelDaVaga per elapsed day, but only while Frota has
        // more than one ship. For example, going from day 3 to day 5 with two ships adds 2 × 50 =
        // 100.
        int dia = Ceu.DiaDoMundo(Tick);
        if (UltimoDiaDaVaga < 0)
        {
            UltimoDiaDaVaga = dia;
        }
        else if (dia != UltimoDiaDaVaga)
        {
            if (Frota.Count > 1)
                DividaDeVaga += AluguelDaVaga * (dia - UltimoDiaDaVaga);
            UltimoDiaDaVaga = dia;
        }

        Gunnery.TickBalls(this);
        Balde.TickBaldadas(this);
        Combate.Tick(this, inputs);
        Fauna.Tick(this);
        MarineLife.Tick(this);
        Combate.TickFlechas(this);
        Combate.TickCravadas(this);
        GameSim.Dardos.Tick(this);
        Queda.Tick(this);
        Manobras.Tick(this, inputs);
        Assalto.Tick(this);
        Missoes.Tick(this);
        // Incremented last, so every system in this step sees the same Tick.
        Tick++;
    }

    public void StepShipOnly(IReadOnlyDictionary<int, InputCommand> inputs)
    {
        var ship = Ship;
        if (ship == null) return;
        // Restores the previous Prevendo in finally, so an exception inside Sailing.Tick cannot
        // leave it set. Tick does not advance here.
        bool prevendo = Prevendo;
        Prevendo = true;
        try
        {
            Sailing.Tick(this, ship, inputs);
        }
        finally
        {
            Prevendo = prevendo;
        }
    }

    public void StepPlayerOnly(PlayerState player, in InputCommand input)
    {
        // BaldeGesto counts down by Dt and stops at zero. This and the cooldowns run before the
        // Morto check, so they keep ticking for dead players.
        player.BaldeGesto = MathF.Max(0f, player.BaldeGesto - SimConfig.Dt);
        Manobras.EsfriaAsRecargas(player);
        if (player.Morto) return;

        var ship = Ship;
        if (ship != null)
        {
            // IndexOf returns -1 for non-riggers. The pilot and riggers are pinned to the helm or
            // their rig spot, with zero velocity and the ship's yaw, and skip normal movement.
            int rig = Array.IndexOf(ship.RiggerId, player.Id);
            if (ship.PilotId == player.Id || rig >= 0)
            {
                player.Position = ship.PilotId == player.Id ? ship.HelmWorld : ship.RigWorld(rig);
                player.Velocity = Vector3.Zero;
                player.State = MovementState.Grounded;
                player.SupportY = player.Position.Y;
                player.FacingYaw = ship.Yaw;
                return;
            }
        }

        // PrepareMovement runs before Movement.Step and OceanSwimming.Tick after it, and only
        // while the ocean is enabled.
        if (OceanEnabled)
            OceanSwimming.PrepareMovement(this, player);
        Movement.Step(this, player, in input);
        if (OceanEnabled)
            OceanSwimming.Tick(this, player, in input);
        GameSim.Chefes.BarraNoCorpo(this, player);
        // Falling below KillY, which defaults to -50, kills the player through Combate.Mata.
        if (player.Position.Y < KillY)
            Combate.Mata(this, player);
    }
}
