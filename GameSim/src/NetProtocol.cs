/*
 * Turns game state into compact byte arrays with BinaryWriter and reads them back with
 * BinaryReader, so each message has one writer and one reader whose field order must match byte
 * for byte. Player inputs go out singly or in batches. The world snapshot (tick, world shape,
 * ocean weather, players, ship, cannonballs, sea creatures, wreck passage) is trimmed to fit
 * TetoDoSnapshot, while events, living entities, fleet, names, chests, requests and login each
 * travel in their own message. Most lists start with a one-byte count, and readers consume every
 * field of an entry even when they drop it, to keep the stream aligned. The Apply and Read methods
 * write straight into a SimWorld, replacing, trimming or reusing local objects.
 */
using System.Numerics;

namespace GameSim;

/// <summary>
/// Protocolo binário do jogo em rede. O formato de cada mensagem fica aqui, num lugar só,
/// para servidor e cliente lerem o mesmo.
/// </summary>
public static class NetProtocol
{
    public const int Port = 7778;
    public const string Key = "seaofcubes";
    /// <summary>
    /// Teto em bytes do snapshot do mundo: cabe num datagrama só, sem fragmentar.
    /// </summary>
    public const int TetoDoSnapshot = 1000;
    /// <summary>
    /// O teto do datagrama não confirmado.
    /// </summary>
    public const int TetoDuroDoDatagrama = 1000;

    public const int MaxMarujos = 4;
    /// <summary>
    /// Caps how many assaults WriteAssaltos sends; it stays private because no caller outside this
    /// class needs it.
    /// </summary>
    const int MaxAssaltos = 2;
    /// <summary>
    /// Teto dos acampamentos limpos mandados por snapshot.
    /// </summary>
    const int MaxLimpos = 24;
    /// <summary>
    /// Teto dos navios piratas mandados por snapshot.
    /// </summary>
    public const int MaxPiratas = 2;
    /// <summary>
    /// MaxMoveis caps WriteMoveis, MaxPocas caps WritePocas, MaxFlechas and MaxDardos cap
    /// WriteVoando, and MaxNoChao caps WriteNoChao; WriteCravadas, WriteBichos, WriteEsqueletos and
    /// WriteChefes use their own literal caps.
    /// </summary>
    public const int MaxCravadas = 32, MaxMoveis = 32, MaxPocas = 16;
    public const int MaxFlechas = 24, MaxDardos = 16;
    public const int MaxNoChao = 48, MaxBichos = 32, MaxEsqueletos = 24, MaxChefes = 3;
    /// <summary>
    /// Teto das balas de canhão no snapshot.
    /// </summary>
    public const int MaxBalas = 14;

    public static byte[] WriteInput(in InputCommand c)
    {
        // One command is 41 bytes (three 4-byte integers, seven 4-byte floats and one byte), so
        // the initial capacity already holds it without a resize.
        using var ms = new MemoryStream(MaxNoChao); using var w = new BinaryWriter(ms);
        // Delegates to EscreveInput so the single message and the batch share the exact same field
        // layout.
        EscreveInput(w, in c);
        return ms.ToArray();
    }

    /// <summary>
    /// Field order here is the wire format: Tick, Held, Pressed, four movement floats, three aim
    /// floats, then AtivaSel. LeInput must read in the same order, or every later field shifts.
    /// </summary>
    static void EscreveInput(BinaryWriter w, in InputCommand c)
    {
        w.Write(c.Tick);
        // Buttons flags travel as full 32-bit unsigned values, so any flag bit set locally
        // survives the round trip through LeInput.
        w.Write((uint)c.Held); w.Write((uint)c.Pressed);
        w.Write(c.MoveX); w.Write(c.MoveZ); w.Write(c.RawFwd); w.Write(c.RawSide);
        w.Write(c.AimX); w.Write(c.AimY); w.Write(c.AimZ);
        w.Write(c.AtivaSel);
    }

    public static InputCommand ReadInput(byte[] data)
    {
        // The whole array is treated as one command; trailing bytes after the 41 read are ignored.
        using var ms = new MemoryStream(data); using var r = new BinaryReader(ms);
        return LeInput(r);
    }

    /// <summary>
    /// Mirrors EscreveInput field for field; a short array makes BinaryReader throw
    /// EndOfStreamException instead of returning a partial command.
    /// </summary>
    static InputCommand LeInput(BinaryReader r) => new()
    {
        Tick = r.ReadUInt32(), Held = (Buttons)r.ReadUInt32(), Pressed = (Buttons)r.ReadUInt32(),
        MoveX = r.ReadSingle(), MoveZ = r.ReadSingle(), RawFwd = r.ReadSingle(), RawSide = r.ReadSingle(),
        AimX = r.ReadSingle(), AimY = r.ReadSingle(), AimZ = r.ReadSingle(),
        AtivaSel = r.ReadByte(),
    };

    /// <summary>
    /// Os comandos de um pacote só, na ordem em que rodaram.
    /// </summary>
    public static byte[] WriteInputBatch(IReadOnlyList<InputCommand> cmds)
    {
        // The capacity is only a size hint of about 40 bytes per command; the stream grows if more
        // is needed.
        using var ms = new MemoryStream(16 + cmds.Count * 40); using var w = new BinaryWriter(ms);
        // The count is a single byte, so the batch format can describe at most 255 commands;
        // readers trust this byte to know how many 41-byte entries follow.
        w.Write((byte)cmds.Count);
        foreach (var c in cmds) EscreveInput(w, in c);
        return ms.ToArray();
    }

    public static List<InputCommand> ReadInputBatch(byte[] data)
    {
        using var ms = new MemoryStream(data); using var r = new BinaryReader(ms);
        // Reads the leading count byte and then exactly that many commands, in the order they were
        // written.
        int n = r.ReadByte();
        var lista = new List<InputCommand>(n);
        for (int i = 0; i < n; i++) lista.Add(LeInput(r));
        return lista;
    }

    /// <summary>
    /// A vector is three consecutive 4-byte floats, X then Y then Z, 12 bytes in all; ReadV3 reads
    /// them back in the same order.
    /// </summary>
    static void WriteV3(BinaryWriter w, Vector3 v) { w.Write(v.X); w.Write(v.Y); w.Write(v.Z); }
    static Vector3 ReadV3(BinaryReader r) => new(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());

    /// <summary>
    /// Serializes the whole weather state: five integers, two preset bytes, two wind yaws, seven
    /// tuning floats and the regional storm block. ReadOcean rebuilds it positionally, so adding a
    /// field means touching both methods.
    /// </summary>
    static void WriteOcean(BinaryWriter w, in OceanWeatherSnapshot ocean)
    {
        w.Write(ocean.OceanSeed);
        w.Write(ocean.DefinitionVersion);
        w.Write(ocean.Sequence);
        w.Write(ocean.TransitionStartTick);
        w.Write(ocean.TransitionDurationTicks);
        w.Write((byte)ocean.FromPreset);
        w.Write((byte)ocean.ToPreset);
        w.Write(ocean.FromWindYaw);
        w.Write(ocean.ToWindYaw);
        w.Write(ocean.Tuning.WaveHeightScale);
        w.Write(ocean.Tuning.WavelengthScale);
        w.Write(ocean.Tuning.WaveSpeedScale);
        w.Write(ocean.Tuning.ChopScale);
        w.Write(ocean.Tuning.FoamScale);
        // SeabedDepth and SeabedReliefScale are the sixth and seventh tuning floats, matching the
        // seven ReadSingle calls passed to OceanTuning in ReadOcean.
        w.Write(ocean.Tuning.SeabedDepth); w.Write(ocean.Tuning.SeabedReliefScale);
        var zona = ocean.RegionalStorm;
        w.Write(zona.Sequence); w.Write(zona.StartTick); w.Write(zona.DurationTicks);
        // The storm block is three integers (sequence, start, duration), four floats (center X and
        // Z, radius, feather) and the peak preset as one byte.
        w.Write(zona.CenterX); w.Write(zona.CenterZ); w.Write(zona.Radius); w.Write(zona.Feather); w.Write((byte)zona.PeakPreset);
    }

    static OceanWeatherSnapshot ReadOcean(BinaryReader r)
    {
        // Locals are read in the exact order WriteOcean wrote them; C# evaluates arguments left to
        // right, which keeps the inline reads in the constructor calls below in order too.
        var seed = r.ReadInt32(); var version = r.ReadInt32(); var sequence = r.ReadInt32(); var start = r.ReadInt32(); var duration = r.ReadInt32();
        var fromPreset = (OceanPreset)r.ReadByte(); var toPreset = (OceanPreset)r.ReadByte();
        var fromYaw = r.ReadSingle(); var toYaw = r.ReadSingle();
        var tuning = new OceanTuning(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        // The storm constructor receives three ints, four floats and a preset byte, the same 25
        // bytes WriteOcean wrote for RegionalStorm.
        var zona = new OceanRegionalStorm(r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), (OceanPreset)r.ReadByte());
        return new OceanWeatherSnapshot(seed, version, sequence, start, duration, fromPreset, toPreset, fromYaw, toYaw, tuning, zona);
    }

    /// <summary>Escreve os itens até o teto de contagem, ou até o snapshot passar de
    /// <see cref="TetoDoSnapshot"/> menos a reserva; o item que não coube é desfeito.
    /// Devolve quantos couberam.</summary>
    static int AteCaber<T>(BinaryWriter w, MemoryStream ms, IReadOnlyList<T> itens, int teto, int reserva, Action<BinaryWriter, T> escreve)
    {
        // Remembers where the count byte goes so it can be patched after the loop, once the real
        // number of written items is known.
        long marca = ms.Position;
        w.Write((byte)0);   // reservado; escreve-se por cima no fim com a contagem que coube
        int wrote = 0;
        // Three limits stop the loop: the end of the list, the caller's count cap, and 255, the
        // most a one-byte count can hold.
        for (int i = 0; i < itens.Count && wrote < teto && wrote < 255; i++, wrote++)
        {
            long antes = ms.Position;
            // The item is written first and measured afterwards, since the callback's size is only
            // known once it has run.
            escreve(w, itens[i]);
            // If the stream now passes TetoDoSnapshot minus the reserve, the partial item is cut
            // off by resetting both position and length, and the loop stops. Example: with a
            // reserve of 26 the limit is 974; an 18-byte cannonball starting at 960 would end at
            // 978, so it is removed and the stream stays at 960.
            if (ms.Position > TetoDoSnapshot - reserva) { ms.Position = antes; ms.SetLength(antes); break; }
        }
        // Jumps back to the placeholder, writes the final count, then restores the position so
        // later writes continue after the items.
        long fim = ms.Position; ms.Position = marca; w.Write((byte)wrote); ms.Position = fim;
        return wrote;
    }

    /// <summary>
    /// Builds the world snapshot in a fixed order: header and shape, ocean, players, optional ship,
    /// cannonballs, sea creatures, optional passage. ApplyWorld reads in the same order. Only the
    /// ship fires, cannonballs and creatures are trimmed by AteCaber, so everything else always
    /// goes whole.
    /// </summary>
    public static byte[] WriteWorld(SimWorld world, IReadOnlyDictionary<int, uint>? inputAcks = null)
    {
        // The stream must stay a MemoryStream because AteCaber inspects and rewinds its position
        // and length directly.
        using var ms = new MemoryStream(512);
        using var w = new BinaryWriter(ms);
        // The tick comes first so ApplyWorld can set the world clock before anything that depends
        // on it.
        w.Write(world.Tick);
        w.Write(world.SementeDoMundo);
        // A forma do mundo vai inteira, pelo mesmo motivo do seed: cada um gerar por conta dá
        // um mar diferente de cada lado.
        w.Write(world.Forma.MeiaLargura); w.Write(world.Forma.MeiaAltura); w.Write(world.Forma.Celula);
        w.Write(world.Forma.Ocupacao); w.Write(world.Forma.CelulaRecife); w.Write(world.Forma.OcupacaoRecife);
        // OceanEnabled goes before the weather, while the weather itself is written every time,
        // even when the ocean is off.
        w.Write(world.OceanEnabled);
        WriteOcean(w, world.OceanWeather.Snapshot);

        // Player count is a single byte, then per player a 4-byte id followed by the fixed-size
        // player record.
        w.Write((byte)world.Players.Count);
        foreach (var (id, p) in world.Players)
        {
            w.Write(id);
            WriteV3(w, p.Position); WriteV3(w, p.Velocity);
            // The movement state enum travels as one byte.
            w.Write(p.FacingYaw); w.Write((byte)p.State); w.Write(p.SupportY);
            w.Write(p.SprintActive); w.Write(p.OnLadder); w.Write(p.Swimming);
            w.Write(p.Submerged); w.Write(p.SubmergedTicks);
            w.Write(p.Vida); w.Write(p.Morto); w.Write(p.HurtTime);
            w.Write(p.Stamina); w.Write(p.Mana); w.Write(p.Deaths);
            // O tick do último comando aplicado desse jogador — a base da reconciliação.
            w.Write(inputAcks != null && inputAcks.TryGetValue(id, out var ack) ? ack : 0u);
            // Os tempos da animação de ataque, rolamento e escalada, para o golpe aparecer nos outros.
            w.Write((Half)p.AttackTime); w.Write((Half)p.AtaqueDur); w.Write((Half)p.RollTime);
            // Puxada is quantized to one byte: 0.5 gives 127.5, which the byte cast truncates to
            // 127, and ApplyWorld turns 127 back into about 0.498. Values outside 0 to 1 are
            // clamped.
            w.Write((byte)Math.Clamp(p.Puxada * 255f, 0, 255));
            // Combo, bloqueio, escalada e balde cheio num byte só.
            w.Write((byte)((p.ComboEtapa & 7) | (p.Bloqueando ? 8 : 0) | (p.Climbing ? 16 : 0) | (p.BaldeCheio ? 32 : 0)));
            // MantleTime is scaled by 400 and clamped into a byte, so the largest value that
            // survives is 255 / 400 = 0.6375; 0.2 becomes 80 and reads back as exactly 0.2.
            w.Write((byte)Math.Clamp(p.MantleTime * 400f, 0, 255));
        }

        // A presence flag precedes the ship block; ApplyWorld drops the local ship when it reads
        // false.
        w.Write(world.Ship != null);
        if (world.Ship != null)
        {
            var s = world.Ship;
            WriteV3(w, s.Position); w.Write((byte)s.Spec.Kind);
            w.Write(s.Yaw); w.Write(s.Speed);
            // The sail count is sent so the reader knows how many 12-byte sail entries (front,
            // angle, rigger id) follow, even if its own ship has a different number of sails.
            w.Write((byte)s.Sail.Length);
            for (int i = 0; i < s.Sail.Length; i++) { w.Write(s.Sail[i]); w.Write(s.SailAngle[i]); w.Write(s.RiggerId[i]); }
            w.Write(s.Wheel); w.Write(s.Pitch); w.Write(s.Roll);
            w.Write(s.PilotId); w.Write(s.Anchor); w.Write(s.AnchorRaising);
            w.Write(s.Agua); w.Write(s.Desgaste); w.Write(s.Naufragio);
            // Each ammunition count is clamped to 0 to 65535 to fit a ushort.
            w.Write((byte)s.Balas.Length); foreach (var b in s.Balas) w.Write((ushort)Math.Clamp(b, 0, 65535));
            w.Write(s.Pintura); w.Write((byte)s.Upgrades.Length); foreach (var u in s.Upgrades) w.Write(u);
            // Baús e bancadas do navio com a posição local; das mesas vão só as soltas,
            // as fixas o cliente já tem.
            w.Write((byte)Math.Min(255, s.Baus.Count));
            for (int i = 0; i < s.Baus.Count && i < 255; i++)
            {
                var b = s.Baus[i];
                // Local chest positions go as Half, which is why ApplyWorld compares them with a
                // tolerance.
                w.Write((Half)b.Lx); w.Write((Half)b.Ly); w.Write((Half)b.Lz);
            }
            w.Write((byte)Math.Min(255, s.Bancadas.Count));
            for (int i = 0; i < s.Bancadas.Count && i < 255; i++)
            {
                var b = s.Bancadas[i]; w.Write((byte)b.Tipo);
                w.Write((Half)b.Lx); w.Write((Half)b.Ly); w.Write((Half)b.Lz);
            }
            // Counts the loose tables first, because the count byte must precede the entries.
            int soltas = 0; foreach (var m in s.Mesas) if (!m.Fixa) soltas++;
            w.Write((byte)Math.Min(255, soltas));
            int enviadas = 0;
            foreach (var m in s.Mesas)
            {
                if (m.Fixa) continue;
                // Stops at 255 entries so the count written above, itself capped at 255, matches
                // what follows.
                if (enviadas >= 255) break; enviadas++;
                w.Write((byte)m.Tipo); w.Write((Half)m.Lx); w.Write((Half)m.Ly); w.Write((Half)m.Lz); w.Write((Half)m.LocalYaw);
            }
            // O rombo tampado e o tick em que foi tampado.
            w.Write(s.RomboTampado); w.Write(s.RomboTampadoTick);
            // Os rombos do casco.
            w.Write((byte)s.Rombos.Length);
            // One boolean byte per hull breach, in array order.
            for (int i = 0; i < s.Rombos.Length; i++) w.Write(s.Rombos[i]);
            // Os fogos de bordo, só os que couberem no teto do snapshot, com reserva para os
            // canhões e o que vem depois.
            int resto = 1 + s.Cannons.Length * 16 + 1 + 1 + 25;
            // Each fire entry is 16 bytes: a 12-byte local position and a float age.
            AteCaber<FogoDeBordo>(w, ms, s.Fogos, 255, resto, (bw, f) => { WriteV3(bw, f.Local); bw.Write(f.Idade); });
            w.Write((byte)s.Cannons.Length);
            // Cannons are never trimmed; their room was reserved above.
            foreach (var cs in s.Cannons) { w.Write(cs.GunnerId); w.Write(cs.Yaw); w.Write(cs.Pitch); w.Write(cs.ReloadyAtTick); }
        }

        // Each cannonball is 18 bytes (12-byte position plus a velocity in three Halfs), capped at
        // MaxBalas. The reserve of 26 leaves room for the creature count and the passage block.
        AteCaber<Cannonball>(w, ms, world.Balls, MaxBalas, 26, (bw, b) =>
        { WriteV3(bw, b.Position); bw.Write((Half)b.Velocity.X); bw.Write((Half)b.Velocity.Y); bw.Write((Half)b.Velocity.Z); });

        // Each creature entry is 41 bytes. The reserve of 25 covers the passage block, which takes
        // at most 1 + 12 + 4 + 4 = 21 bytes.
        AteCaber<MarineCreature>(w, ms, world.MarineCreatures, 255, 25, (bw, c) =>
        { bw.Write(c.Id); bw.Write((byte)c.Kind); WriteV3(bw, c.Position); WriteV3(bw, c.Velocity); bw.Write(c.Yaw); bw.Write(c.Seed); bw.Write(c.NextAttackTick); });

        w.Write(world.Passagem != null);
        // Passage position plus its creation and expiry ticks, only when one exists.
        if (world.Passagem != null) { WriteV3(w, world.Passagem.Pos); w.Write(world.Passagem.CriadaNoTick); w.Write(world.Passagem.MorreNoTick); }
        return ms.ToArray();
    }

    /// <summary>
    /// Applies a snapshot from WriteWorld onto a local world in the same field order. Players and
    /// the ship are updated in place when possible; cannonballs, creatures and most ship sublists
    /// are rebuilt. When an ack dictionary is given, each player's acknowledged tick is stored in
    /// it.
    /// </summary>
    public static void ApplyWorld(SimWorld world, byte[] data, IDictionary<int, uint>? inputAcks = null)
    {
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        // Sets the tick first so later relative values line up with the server clock.
        world.ForceTick(r.ReadInt32());
        world.SementeDoMundo = r.ReadInt32();
        {
            var lido = new FormaDoMundo(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            // The received shape is passed through Sanitiza before use, and only a changed result
            // is applied through Mundo.Aplica, avoiding a rebuild on every snapshot.
            var limpa = FormaDoMundo.Sanitiza(in lido);
            if (limpa != world.Forma)
            {
                world.Forma = limpa;
                Mundo.Aplica(in limpa);
            }
            var on = r.ReadBoolean();
            // The weather block is always read, even when the ocean is off, so the stream stays
            // aligned.
            var ocean = ReadOcean(r);
            // Restores only when the received weather differs from the local one (a new world has
            // none yet). Otherwise it just turns the ocean on, leaving the running state untouched.
            if (on)
            {
                if (world.OceanWeather?.Snapshot != ocean) world.RestoreOcean(in ocean);
                else world.EnableOcean();
            }
            else world.DisableOcean();
        }

        int n = r.ReadByte();
        // Collects ids seen in this snapshot so players missing from it can be removed afterwards.
        var seen = new HashSet<int>();
        for (int i = 0; i < n; i++)
        {
            int id = r.ReadInt32(); seen.Add(id);
            // Unknown ids get a new player at the origin; the position is overwritten on the next
            // line.
            if (!world.Players.TryGetValue(id, out var p)) p = world.AddPlayer(id, Vector3.Zero);
            p.Position = ReadV3(r); p.Velocity = ReadV3(r);
            p.FacingYaw = r.ReadSingle(); p.State = (MovementState)r.ReadByte(); p.SupportY = r.ReadSingle();
            p.SprintActive = r.ReadBoolean(); p.OnLadder = r.ReadBoolean(); p.Swimming = r.ReadBoolean();
            p.Submerged = r.ReadBoolean(); p.SubmergedTicks = r.ReadInt32();
            p.Vida = r.ReadSingle(); p.Morto = r.ReadBoolean(); p.HurtTime = r.ReadSingle();
            p.Stamina = r.ReadSingle(); p.Mana = r.ReadSingle(); p.Deaths = r.ReadInt32();
            // The ack is always read to keep the stream aligned, and stored only when the caller
            // supplied a dictionary.
            var ack = r.ReadUInt32(); if (inputAcks != null) inputAcks[id] = ack;
            p.AttackTime = (float)r.ReadHalf(); p.AtaqueDur = (float)r.ReadHalf(); p.RollTime = (float)r.ReadHalf();
            p.Puxada = r.ReadByte() / 255f;
            var flags = r.ReadByte();
            p.ComboEtapa = flags & 7; p.Bloqueando = (flags & 8) != 0; p.Climbing = (flags & 16) != 0; p.BaldeCheio = (flags & 32) != 0;
            // Reverses the 400 scaling from WriteWorld; the flags byte was unpacked with the same
            // bit layout it was packed with.
            p.MantleTime = r.ReadByte() / 400f;
        }
        // ToList copies the ids to remove so the Players dictionary is not modified while being
        // enumerated.
        foreach (var id in world.Players.Keys.Where(k => !seen.Contains(k)).ToList()) world.RemovePlayer(id);

        if (r.ReadBoolean())
        {
            var spos = ReadV3(r); var kind = (ShipKind)r.ReadByte();
            var s = world.Ship;
            // The local ship is replaced only when absent or of another kind; otherwise the same
            // object is updated so its other state survives.
            if (s == null || s.Spec.Kind != kind) world.Ship = s = new ShipState(kind);
            s.Position = spos; s.Yaw = r.ReadSingle(); s.Speed = r.ReadSingle();
            {
                int sails = r.ReadByte();
                for (int i = 0; i < sails; i++)
                {
                    float front = r.ReadSingle(); float angle = r.ReadSingle(); int riggerId = r.ReadInt32();
                    // Every sail entry is read, but only those that fit the local arrays are
                    // stored; extras are skipped without breaking alignment.
                    if (i < s.Sail.Length) { s.Sail[i] = front; s.SailAngle[i] = angle; s.RiggerId[i] = riggerId; }
                }
            }
            s.Wheel = r.ReadSingle(); s.Pitch = r.ReadSingle(); s.Roll = r.ReadSingle();
            s.PilotId = r.ReadInt32(); s.Anchor = r.ReadSingle(); s.AnchorRaising = r.ReadBoolean();
            s.Agua = r.ReadSingle(); s.Desgaste = r.ReadSingle(); s.Naufragio = r.ReadSingle();
            {
                int nBalas = r.ReadByte();
                // Same pattern as the sails: read all ammunition counts, keep those that fit.
                for (int i = 0; i < nBalas; i++) { int bala = r.ReadUInt16(); if (i < s.Balas.Length) s.Balas[i] = bala; }
            }
            s.Pintura = r.ReadByte();
            {
                int upn = r.ReadByte();
                for (int i = 0; i < upn; i++) { byte up = r.ReadByte(); if (i < s.Upgrades.Length) s.Upgrades[i] = up; }
            }
            int baus = r.ReadByte();
            // Só troca o que mudou, para não recriar os baús a cada snapshot.
            while (s.Baus.Count > baus) s.Baus.RemoveAt(s.Baus.Count - 1);
            for (int i = 0; i < baus; i++)
            {
                float bx = (float)r.ReadHalf(), by = (float)r.ReadHalf(), bz = (float)r.ReadHalf();
                if (i < s.Baus.Count)
                {
                    // A tolerância da comparação cobre o arredondamento do Half: sem ela trocava
                    // o baú a cada snapshot.
                    var atual = s.Baus[i];
                    // Only the X and Z difference is checked; a chest is rebuilt when either axis
                    // moved 0.05 or more. Written as not-less-than so a NaN coordinate also counts
                    // as a change.
                    if (!(MathF.Abs(atual.Lx - bx) < 0.05f) || !(MathF.Abs(atual.Lz - bz) < 0.05f))
                        s.Baus[i] = new BauNoNavio(bx, by, bz);
                }
                else s.Baus.Add(new BauNoNavio(bx, by, bz));
            }
            int bans = r.ReadByte();
            // Benches are rebuilt from scratch on every snapshot.
            s.Bancadas.Clear();
            for (int i = 0; i < bans; i++)
            {
                var tipo = (TipoBancada)r.ReadByte();
                float bx = (float)r.ReadHalf(), by = (float)r.ReadHalf(), bz = (float)r.ReadHalf();
                s.Bancadas.Add(new BancadaNoNavio(tipo, bx, by, bz));
            }
            int mesas = r.ReadByte();
            // Removes only the loose tables; fixed ones are kept locally and the loose ones from
            // the snapshot are re-added with fixed set to false.
            s.Mesas.RemoveAll(m => !m.Fixa);
            for (int i = 0; i < mesas; i++)
            {
                var tipo = (TipoMesaDeBordo)r.ReadByte();
                float lx = (float)r.ReadHalf(), ly = (float)r.ReadHalf(), lz = (float)r.ReadHalf(), yaw = (float)r.ReadHalf();
                s.Mesas.Add(new MesaNoNavio(lx, ly, lz, tipo, false, yaw));
            }
            s.RomboTampado = r.ReadInt32();
            s.RomboTampadoTick = r.ReadInt32();
            {
                int nroms = r.ReadByte();
                // Reads every breach flag and keeps those that fit the local array.
                for (int i = 0; i < nroms; i++) { bool rom = r.ReadBoolean(); if (i < s.Rombos.Length) s.Rombos[i] = rom; }
            }
            int nfog = r.ReadByte();
            // Fires are rebuilt from whatever count AteCaber managed to fit on the sending side.
            s.Fogos.Clear();
            for (int i = 0; i < nfog; i++) { var lo = ReadV3(r); float la = r.ReadSingle(); s.Fogos.Add(new FogoDeBordo { Local = lo, Idade = la }); }
            {
                int cn = r.ReadByte();
                for (int i = 0; i < cn; i++)
                {
                    int gid = r.ReadInt32(); float cyaw = r.ReadSingle(), cpitch = r.ReadSingle(); int reloady = r.ReadInt32();
                    // Cannon data is applied by index; entries beyond the local cannon array are
                    // read and dropped.
                    if (i < s.Cannons.Length) { s.Cannons[i].GunnerId = gid; s.Cannons[i].Yaw = cyaw; s.Cannons[i].Pitch = cpitch; s.Cannons[i].ReloadyAtTick = reloady; }
                }
            }
        }
        else world.Ship = null;

        int balls = r.ReadByte();
        world.Balls.Clear();
        for (int i = 0; i < balls; i++)
        {
            var p = ReadV3(r);
            var v = new Vector3((float)r.ReadHalf(), (float)r.ReadHalf(), (float)r.ReadHalf());
            // Received balls are marked alive with no death tick and owner -1, since the snapshot
            // carries neither.
            world.Balls.Add(new Cannonball { Position = p, Velocity = v, Alive = true, DeathTick = int.MaxValue, OwnerId = -1 });
        }

        int marine = r.ReadByte();
        world.MarineCreatures.Clear();
        int maxId = 0;
        for (int i = 0; i < marine; i++)
        {
            var creature = new MarineCreature
            {
                Id = r.ReadInt32(),
                Kind = (MarineKind)r.ReadByte(),
                Position = ReadV3(r), Velocity = ReadV3(r),
                Yaw = r.ReadSingle(), Seed = r.ReadInt32(), NextAttackTick = r.ReadInt32(),
            };
            maxId = Math.Max(maxId, creature.Id);
            world.MarineCreatures.Add(creature);
        }
        // The next creature id continues after the highest received one, so locally spawned
        // creatures do not collide with server ids. With no creatures, maxId stays 0 and the next
        // id is 1.
        world.NextMarineCreatureId = maxId + 1;
        // Object initializer members run in order, so position, creation tick and expiry tick are
        // read in the written order.
        world.Passagem = r.ReadBoolean() ? new PassagemDoNaufragio { Pos = ReadV3(r), CriadaNoTick = r.ReadInt32(), MorreNoTick = r.ReadInt32() } : null;
    }

    /// <summary>
    /// Packs the event lists (damage, deaths, sounds, harvests, cannon blasts, magic impacts,
    /// felled trees, pickups), each with a one-byte count and its own cap of 16 to 64 entries. Only
    /// the first entries of each list go; the rest are dropped from this message.
    /// </summary>
    public static byte[] WriteAnuncios(SimWorld world)
    {
        using var ms = new MemoryStream(512); using var w = new BinaryWriter(ms);
        int dn = Math.Min(32, world.Danos.Count); w.Write((byte)dn);
        for (int i = 0; i < dn; i++) { var d = world.Danos[i]; WriteV3(w, d.Pos); w.Write(d.Valor); w.Write(d.Critico); w.Write(d.NoJogador); w.Write(d.Matou); }
        int mn = Math.Min(32, world.Mortes.Count); w.Write((byte)mn);
        // Death entries carry position, yaw, a one-byte who-died enum, an int subtype and a float
        // scale.
        for (int i = 0; i < mn; i++) { var m = world.Mortes[i]; WriteV3(w, m.Pos); w.Write(m.Yaw); w.Write((byte)m.Quem); w.Write(m.Sub); w.Write(m.Escala); }
        int sn = Math.Min(32, world.Sons.Count); w.Write((byte)sn);
        // The sound id fits a ushort; variation and volume are already bytes.
        for (int i = 0; i < sn; i++) { var s = world.Sons[i]; w.Write((ushort)s.Id); WriteV3(w, s.Pos); w.Write(s.Var); w.Write(s.Vol); }
        int cn = Math.Min(64, world.Colheitas.Count); w.Write((byte)cn);
        // Harvest entries identify the island by its seed and carry the tick when the plant
        // regrows.
        for (int i = 0; i < cn; i++) { var c = world.Colheitas[i]; WriteV3(w, c.Onde); w.Write(c.Ilha); w.Write(c.RebrotaEm); }
        // Estouros de canhão, com a direção em Half.
        int en = Math.Min(24, world.Estouros.Count); w.Write((byte)en);
        for (int i = 0; i < en; i++)
        {
            var e = world.Estouros[i];
            // Blast direction is compressed to three Halfs while the origin stays at full
            // precision.
            WriteV3(w, e.Pos); w.Write((Half)e.Dir.X); w.Write((Half)e.Dir.Y); w.Write((Half)e.Dir.Z);
            w.Write((byte)e.Tipo); w.Write(e.Dono);
        }
        int mi = Math.Min(32, world.ImpactosMagia.Count); w.Write((byte)mi);
        for (int i = 0; i < mi; i++) { var m = world.ImpactosMagia[i]; WriteV3(w, m.Pos); w.Write(m.Agua); }
        // As árvores derrubadas, para o cliente derrubar as mesmas.
        int dn2 = Math.Min(16, world.Derrubadas.Count); w.Write((byte)dn2);
        for (int i = 0; i < dn2; i++)
        {
            var d = world.Derrubadas[i]; WriteV3(w, d.Pos);
            // Tree variant is narrowed to a short, and the fall direction travels as two Halfs on
            // X and Z.
            w.Write((byte)d.Tipo); w.Write((short)d.Variante);
            w.Write((Half)d.DirX); w.Write((Half)d.DirZ);
        }
        // As coletas feitas no servidor.
        int cln = Math.Min(32, world.Coletas.Count); w.Write((byte)cln);
        // Pickup quantity is clamped into a ushort, subtype narrowed to a short.
        for (int i = 0; i < cln; i++) { var c = world.Coletas[i]; WriteV3(w, c.Pos); w.Write((byte)c.Tipo); w.Write((short)c.Sub); w.Write((ushort)Math.Clamp(c.Qtd, 0, 65535)); }
        return ms.ToArray();
    }

    /// <summary>
    /// Appends the received events to the local lists rather than replacing them. Every field is
    /// read even when a local cap (128 or 64 entries) drops the event, keeping the stream aligned.
    /// </summary>
    public static void ApplyAnuncios(SimWorld world, byte[] data)
    {
        using var ms = new MemoryStream(data); using var r = new BinaryReader(ms);
        int dn = r.ReadByte();
        for (int i = 0; i < dn; i++) { var p = ReadV3(r); float v = r.ReadSingle(); bool c = r.ReadBoolean(), j = r.ReadBoolean(), m = r.ReadBoolean(); if (world.Danos.Count < 128) world.Danos.Add(new EventoDano(p, v, c, j, m)); }
        int mn = r.ReadByte();
        for (int i = 0; i < mn; i++) { var p = ReadV3(r); float y = r.ReadSingle(); var q = (QuemMorreu)r.ReadByte(); int u = r.ReadInt32(); float e = r.ReadSingle(); if (world.Mortes.Count < 128) world.Mortes.Add(new EventoMorte(p, y, q, u, e)); }
        int sn = r.ReadByte();
        for (int i = 0; i < sn; i++) { var id = (IdSom)r.ReadUInt16(); var p = ReadV3(r); byte v = r.ReadByte(), vol = r.ReadByte(); if (world.Sons.Count < 128) world.Sons.Add(new EventoSom(id, p, v, vol)); }
        int cn = r.ReadByte();
        for (int i = 0; i < cn; i++)
        {
            var onde = ReadV3(r); int seed = r.ReadInt32(), rebrota = r.ReadInt32();
            // Harvests are matched to the local island by seed; if none has that seed the entry is
            // ignored.
            Island? ilha = null; foreach (var x in world.Islands) if (x.Seed == seed) { ilha = x; break; }
            // A colheita vai para o plantio mais perto do ponto, dentro do raio.
            if (ilha != null)
            {
                // Starts the best distance at 6.25, the square of 2.5 m, so only plantings closer
                // than that on the XZ plane qualify; the closest one wins. Example: plantings at 1
                // m and 2 m give 1 and 4, so the first is picked.
                int alvo = -1; float melhor = 6.25f;      // raio de 2,5 m, ao quadrado
                for (int j = 0; j < ilha.Plantios.Count; j++)
                {
                    var pl = ilha.Plantios[j];
                    float dx = pl.Pos.X - onde.X, dz = pl.Pos.Z - onde.Z, d = dx * dx + dz * dz;
                    if (d < melhor) { melhor = d; alvo = j; }
                }
                if (alvo >= 0) ilha.ExtrairMatacao(alvo, rebrota);
            }
        }
        int en = r.ReadByte();
        // Blast types are checked with Enums.Vale before the cast, and unchecked bytes are
        // dropped; this list has no local cap.
        for (int i = 0; i < en; i++) { var orig = ReadV3(r); var dir = new Vector3((float)r.ReadHalf(), (float)r.ReadHalf(), (float)r.ReadHalf()); byte tipo = r.ReadByte(); int dono = r.ReadInt32(); if (Enums.Vale<TipoDeEstouro>(tipo)) world.Estouros.Add(new Estouro(orig, dir, (TipoDeEstouro)tipo, dono)); }
        int mi = r.ReadByte();
        for (int i = 0; i < mi; i++) { var p = ReadV3(r); bool agua = r.ReadBoolean(); if (world.ImpactosMagia.Count < 64) world.ImpactosMagia.Add(new ImpactoMagico(p, agua)); }
        int dn2 = r.ReadByte();
        // Felled trees are applied immediately through Queda.DerrubaSemEspolio instead of being
        // queued.
        for (int i = 0; i < dn2; i++) { var p = ReadV3(r); var tipo = (TipoArvore)r.ReadByte(); int var = r.ReadInt16(); float dx = (float)r.ReadHalf(), dz = (float)r.ReadHalf(); Queda.DerrubaSemEspolio(world, new EventoTombo(p, tipo, var, dx, dz)); }
        int cln = r.ReadByte();
        for (int i = 0; i < cln; i++) { var p = ReadV3(r); var tipo = (TipoItem)r.ReadByte(); int sub = r.ReadInt16(), qtd = r.ReadUInt16(); if (world.Coletas.Count < 64) world.Coletas.Add(new EventoColeta(p, tipo, sub, qtd)); }
    }

    /// <summary>Os bichos, esqueletos e o resto do que vive e se mexe no mundo, à parte do
    /// snapshot do mundo.</summary>
    public static byte[] WriteVivos(SimWorld world)
    {
        // Writes the twelve living-entity sections back to back with no separators; ApplyVivos
        // must read them in exactly this order.
        using var ms = new MemoryStream(1024); using var w = new BinaryWriter(ms);
        WriteBichos(w, world);
        WriteEsqueletos(w, world);
        WriteChefes(w, world);
        WriteNoChao(w, world);
        WriteVoando(w, world);
        WriteMoveis(w, world);
        WritePocas(w, world);
        WriteCravadas(w, world);
        WriteAssaltos(w, world);
        WriteAcampamentosLimpos(w, world);
        WritePiratas(w, world);
        WriteEstaleiro(w, world);
        return ms.ToArray();
    }

    // Os assaltos em curso: o centro, a onda e quantos vêm nela.
    static void WriteAssaltos(BinaryWriter w, SimWorld world)
    {
        // Only the first MaxAssaltos assaults go, with wave number and wave size clamped to a
        // byte.
        int n = Math.Min(MaxAssaltos, world.Assaltos.Count); w.Write((byte)n);
        for (int i = 0; i < n; i++)
        {
            var a = world.Assaltos[i]; WriteV3(w, a.Centro);
            w.Write((byte)Math.Clamp(a.Onda, 0, 255)); w.Write((byte)Math.Clamp(a.DaOnda.Count, 0, 255));
        }
    }

    static void ReadAssaltos(BinaryReader r, SimWorld world)
    {
        int n = r.ReadByte(); world.Assaltos.Clear();
        for (int i = 0; i < n; i++)
        {
            var a = new Assalto.EmCurso { Centro = ReadV3(r) };
            // The received wave size is stored as VivosNaTela; other assault fields keep their
            // defaults on the receiving side.
            a.Onda = r.ReadByte(); int vivos = r.ReadByte(); a.VivosNaTela = vivos;
            world.Assaltos.Add(a);
        }
    }

    /// <summary>
    /// Mirrors WriteVivos section by section; reordering either list misaligns every section after
    /// the change.
    /// </summary>
    public static void ApplyVivos(SimWorld world, byte[] data)
    {
        using var ms = new MemoryStream(data); using var r = new BinaryReader(ms);
        ReadBichos(r, world);
        ReadEsqueletos(r, world);
        ReadChefes(r, world);
        ReadNoChao(r, world);
        ReadVoando(r, world);
        ReadMoveis(r, world);
        ReadPocas(r, world);
        ReadCravadas(r, world);
        ReadAssaltos(r, world);
        ReadAcampamentosLimpos(r, world);
        ReadPiratas(r, world);
        ReadEstaleiro(r, world);
    }

    // A frota guardada, a dívida de vaga e o desgaste de cada navio da frota.
    static void WriteEstaleiro(BinaryWriter w, SimWorld world)
    {
        // Fleet count is one byte, then one byte per ship kind, then the berth debt and the
        // per-kind wear as Half values.
        w.Write((byte)world.Frota.Count);
        foreach (var kind in world.Frota) w.Write((byte)kind);
        w.Write(world.DividaDeVaga);
        w.Write((byte)world.DesgasteDaFrota.Count);
        foreach (var (kind, frac) in world.DesgasteDaFrota) { w.Write((byte)kind); w.Write((Half)frac); }
    }

    static void ReadEstaleiro(BinaryReader r, SimWorld world)
    {
        int n = r.ReadByte(); world.Frota.Clear();
        // Unknown ship kinds are read and skipped, so the fleet may end up shorter than the count
        // byte.
        for (int i = 0; i < n; i++) { int k = r.ReadByte(); if (Enums.Vale<ShipKind>(k)) world.Frota.Add((ShipKind)k); }
        // A negative debt is clamped to zero.
        world.DividaDeVaga = Math.Max(0, r.ReadInt32());
        int dn = r.ReadByte(); world.DesgasteDaFrota.Clear();
        for (int i = 0; i < dn; i++)
        {
            int k = r.ReadByte(); float f = (float)r.ReadHalf();
            // Wear is clamped to 0 to 1 after the Half conversion; entries with unknown kinds are
            // dropped.
            if (Enums.Vale<ShipKind>(k)) world.DesgasteDaFrota[(ShipKind)k] = Math.Clamp(f, 0f, 1f);
        }
    }

    // Os navios piratas do mundo, até MaxPiratas.
    static void WritePiratas(BinaryWriter w, SimWorld world)
    {
        // Sends at most MaxPiratas ships, in list order.
        int n = Math.Min(MaxPiratas, world.Piratas.Count);
        w.Write((byte)n);
        for (int i = 0; i < n; i++)
        {
            var s = world.Piratas[i];
            w.Write((byte)s.Spec.Kind);
            WriteV3(w, s.Position); w.Write(s.Yaw); w.Write(s.Speed);
            // Pitch, roll, wreck progress and wear go as Half, while position, yaw and speed stay
            // full floats.
            w.Write((Half)s.Pitch); w.Write((Half)s.Roll);
            w.Write((Half)s.Naufragio); w.Write((Half)s.Desgaste);
            w.Write(s.Pintura);
            w.Write((byte)s.Sail.Length);
            // Each sail value as Half, preceded by the count.
            foreach (var pano in s.Sail) w.Write((Half)pano);
        }
    }

    static void ReadPiratas(BinaryReader r, SimWorld world)
    {
        int n = r.ReadByte();
        // A lista local nunca cresce além da recebida: sobrando a cauda é porque afundaram.
        while (world.Piratas.Count > n) world.Piratas.RemoveAt(world.Piratas.Count - 1);
        for (int i = 0; i < n; i++)
        {
            // All fields are read into locals before touching the list, so the stream advances the
            // same way whichever branch runs below.
            var kind = (ShipKind)r.ReadByte();
            var pos = ReadV3(r);
            float yaw = r.ReadSingle(), speed = r.ReadSingle();
            float pitch = (float)r.ReadHalf(), roll = (float)r.ReadHalf(), naufragio = (float)r.ReadHalf(), desgaste = (float)r.ReadHalf();
            byte pintura = r.ReadByte();
            int paes = r.ReadByte();
            // O navio local só é reaproveitado se for do mesmo tipo.
            ShipState? s = null;
            if (i < world.Piratas.Count && world.Piratas[i].Spec.Kind == kind) s = world.Piratas[i];
            else
            {
                s = new ShipState(kind);
                // A ship of a different kind at this index is replaced, not edited.
                if (i < world.Piratas.Count) world.Piratas[i] = s;
                else world.Piratas.Add(s);
            }
            s.Position = pos; s.Yaw = yaw; s.Speed = speed;
            s.Pitch = pitch; s.Roll = roll; s.Naufragio = naufragio; s.Desgaste = desgaste;
            s.Pintura = pintura;
            for (int p = 0; p < paes; p++)
            {
                float f = (float)r.ReadHalf();
                // Sail values beyond the local ship's sail array are read and discarded.
                if (p < s.Sail.Length) s.Sail[p] = f;
            }
        }
    }

    /// <summary>
    /// Os acampamentos que o livro registra como limpos, até <see cref="MaxLimpos"/>, como pares
    /// de semente da ilha e do acampamento.
    /// </summary>
    static void WriteAcampamentosLimpos(BinaryWriter w, SimWorld world)
    {
        // First pass only counts cleared camps, stopping at MaxLimpos, because the count byte must
        // precede the pairs.
        int n = 0;
        foreach (var isl in world.Islands)
            foreach (var a in isl.Acampamentos)
                if (world.Livro.AcampamentoLimpo(isl.Seed, a.Seed) && n < MaxLimpos) n++;
        w.Write((byte)n);
        int escritos = 0;
        foreach (var isl in world.Islands)
            foreach (var a in isl.Acampamentos)
            {
                // The break exits only the inner loop, but every later inner loop breaks at once
                // as well, so exactly n pairs are written.
                if (escritos >= n) break;
                if (!world.Livro.AcampamentoLimpo(isl.Seed, a.Seed)) continue;
                // Each pair is the island seed followed by the camp seed, 8 bytes.
                w.Write(isl.Seed); w.Write(a.Seed); escritos++;
            }
    }

    static void ReadAcampamentosLimpos(BinaryReader r, SimWorld world)
    {
        int n = r.ReadByte();
        // The local record of cleared camps is wiped and rebuilt from the received pairs, so a
        // camp missing from the list is no longer cleared locally.
        world.Livro.EsqueceOsAcampamentos();
        for (int i = 0; i < n; i++)
        {
            int semente = r.ReadInt32(), idAcampamento = r.ReadInt32();
            world.Livro.LimpaOAcampamento(semente, idAcampamento);
        }
    }

    /// <summary>Resposta a um pedido mandado — OK ou o motivo do impedimento.</summary>
    public static byte[] WriteResposta(bool ok, string porque)
    {
        using var ms = new MemoryStream(64); using var w = new BinaryWriter(ms);
        // A null reason is written as an empty string; BinaryWriter prefixes strings with their
        // length and encodes them as UTF-8.
        w.Write(ok); w.Write(porque ?? "");
        return ms.ToArray();
    }

    public static (bool ok, string porque) ReadResposta(byte[] corpo)
    {
        using var ms = new MemoryStream(corpo); using var r = new BinaryReader(ms);
        bool ok = r.ReadBoolean(); string porque = r.ReadString();
        return (ok, porque);
    }

    /// <summary>O pedido da colheita de uma ilha: só a semente dela.</summary>
    public static byte[] WritePedidoDeColheita(int semente)
    {
        using var ms = new MemoryStream(4); using var w = new BinaryWriter(ms);
        w.Write(semente);
        return ms.ToArray();
    }

    public static int ReadPedidoDeColheita(byte[] corpo)
    {
        using var ms = new MemoryStream(corpo); using var r = new BinaryReader(ms);
        return r.ReadInt32();
    }

    /// <summary>
    /// A colheita que a ilha guarda: só o que ainda não rebrotou em <paramref name="tickAgora"/>,
    /// até 65535 entradas de posição e tick de rebrota.
    /// </summary>
    public static byte[] WriteColheitaDaIlha(int semente, IReadOnlyList<(Vector3 Pos, int Cresce)> colhidos, int tickAgora)
    {
        // Initial capacity is 4 bytes of seed, 2 of count and 16 per entry; it is only a hint.
        using var ms = new MemoryStream(6 + colhidos.Count * 16);
        using var w = new BinaryWriter(ms);
        w.Write(semente);
        // Writes a zero placeholder for the count and remembers its position for back-patching.
        long contagem = ms.Position; w.Write((ushort)0);
        int n = 0;
        foreach (var (pos, cresce) in colhidos)
        {
            // Plants whose regrowth tick is at or before tickAgora have already regrown and are
            // skipped. Example: with tickAgora 500, an entry at 500 is skipped and one at 501 is
            // sent.
            if (cresce <= tickAgora) continue;
            // Stops at 65535 entries, the largest value the ushort count can carry.
            if (n == ushort.MaxValue) break;
            WriteV3(w, pos); w.Write(cresce); n++;
        }
        // Flushes the writer before seeking so the bytes are in the stream, then overwrites the
        // placeholder with the real count.
        w.Flush(); ms.Position = contagem; w.Write((ushort)n);
        return ms.ToArray();
    }

    /// <summary>Restaura a colheita na ilha da semente recebida; sem essa ilha, devolve 0.</summary>
    public static int ApplyColheitaDaIlha(SimWorld world, byte[] corpo)
    {
        using var ms = new MemoryStream(corpo); using var r = new BinaryReader(ms);
        int semente = r.ReadInt32();
        int n = r.ReadUInt16();
        var colhidos = new List<(Vector3 Pos, int Cresce)>(n);
        // Tuple elements are evaluated left to right, so the position is read before the regrowth
        // tick.
        for (int i = 0; i < n; i++) colhidos.Add((ReadV3(r), r.ReadInt32()));
        foreach (var isl in world.Islands)
            if (isl.Seed == semente) return isl.RestauraColhidos(colhidos);
        return 0;
    }

    /// <summary>As flechas cravadas, as 32 mais perto dos jogadores.</summary>
    static void WriteCravadas(BinaryWriter w, SimWorld world)
    {
        // Sends the 32 arrows closest to any player, or all of them when there are 32 or fewer.
        var mandadas = MaisPerto(world, world.Cravadas, 32, c => c.Pos);
        w.Write((byte)mandadas.Count);
        foreach (var c in mandadas)
        {
            WriteV3(w, c.Pos);
            w.Write((Half)c.Dir.X); w.Write((Half)c.Dir.Y); w.Write((Half)c.Dir.Z);
            w.Write((byte)c.Material);
            // O que falta de vida, em ticks: quem recebe soma ao próprio tick, sem precisar
            // que os dois relógios comecem juntos.
            w.Write((ushort)Math.Clamp(c.MorreNoTick - world.Tick, 0, 65535));
        }
    }

    static void ReadCravadas(BinaryReader r, SimWorld world)
    {
        int n = r.ReadByte();
        world.Cravadas.Clear();
        for (int i = 0; i < n; i++)
        {
            var pos = ReadV3(r);
            var dir = new Vector3((float)r.ReadHalf(), (float)r.ReadHalf(), (float)r.ReadHalf());
            // Enums.Ou takes the material byte with Minerio.Nenhum as the fallback.
            var mat = Enums.Ou(r.ReadByte(), Minerio.Nenhum);
            int dura = r.ReadUInt16();
            // The lifetime is rebased onto the receiver's own tick.
            world.Cravadas.Add(new FlechaCravada { Pos = pos, Dir = dir, Material = mat, MorreNoTick = world.Tick + dura });
        }
    }

    /// <summary>A mobília, a mais perto dos jogadores; no navio vão a posição e o rumo
    /// locais dele.</summary>
    static void WriteMoveis(BinaryWriter w, SimWorld world)
    {
        // Sends up to MaxMoveis items, nearest to players first when over the cap; distance uses
        // the world position even for items on the ship.
        var mandados = MaisPerto(world, world.Moveis, MaxMoveis, m => m.Pos);
        w.Write((byte)mandados.Count);
        foreach (var m in mandados)
        {
            w.Write(m.Id); w.Write((byte)m.Tipo); w.Write((short)m.Sub);
            // Items on the ship send their ship-local position and yaw, so the receiver can place
            // them relative to its own ship.
            WriteV3(w, m.NoNavio ? m.LocalNavio : m.Pos);
            w.Write((Half)(m.NoNavio ? m.YawLocal : m.Yaw));
            w.Write(m.NoNavio);
        }
    }

    static void ReadMoveis(BinaryReader r, SimWorld world)
    {
        int n = r.ReadByte();
        var vistos = new HashSet<int>();
        for (int i = 0; i < n; i++)
        {
            int id = r.ReadInt32(); var tipo = (TipoItem)r.ReadByte(); int sub = r.ReadInt16();
            var pos = ReadV3(r); float yaw = (float)r.ReadHalf();
            // No navio, a posição e o rumo chegam no referencial dele.
            bool noNavio = r.ReadBoolean();
            var onde = pos; float rumo = yaw;
            // Without a local ship the ship-local values are used as world values unchanged.
            if (noNavio && world.Ship != null)
            {
                var sp = world.Ship;
                // Rotates the local position by the ship rotation, then offsets by the ship
                // position; the ship yaw is added to the local yaw.
                onde = Vector3.Transform(pos, sp.Rot) + sp.Position;
                rumo = sp.Yaw + yaw;
            }
            vistos.Add(id);
            MovelNoMundo? vivo = null;
            foreach (var m in world.Moveis) if (m.Id == id) { vivo = m; break; }
            // Existing items are found by id with a linear search and updated; new ids are
            // appended.
            if (vivo == null) world.Moveis.Add(vivo = new MovelNoMundo(tipo, sub, onde, rumo) { Id = id });
            else { vivo.Pos = onde; vivo.Yaw = rumo; }
            vivo.NoNavio = noNavio;
            // Keeps the ship-local values as received so they can be resent or repositioned later.
            if (noNavio) { vivo.LocalNavio = pos; vivo.YawLocal = yaw; }
        }
        // Items not present in this message are removed, so the local list mirrors the server's
        // nearest set.
        world.Moveis.RemoveAll(m => !vistos.Contains(m.Id));
    }

    /// <summary>As poças de óleo, as dezesseis primeiras da lista.</summary>
    static void WritePocas(BinaryWriter w, SimWorld world)
    {
        // Takes the first MaxPocas puddles in list order, with no distance sorting.
        int n = Math.Min(MaxPocas, world.Pocas.Count);
        w.Write((byte)n);
        for (int i = 0; i < n; i++)
        {
            var p = world.Pocas[i];
            WriteV3(w, p.Pos); w.Write((Half)p.Raio);
            // Remaining lifetime is sent relative to the current tick, clamped to a ushort, as
            // with arrows.
            w.Write((ushort)Math.Clamp(p.MorreNoTick - world.Tick, 0, 65535));
        }
    }

    static void ReadPocas(BinaryReader r, SimWorld world)
    {
        int n = r.ReadByte();
        world.Pocas.Clear();
        for (int i = 0; i < n; i++)
        {
            var pos = ReadV3(r); float raio = (float)r.ReadHalf(); int resta = r.ReadUInt16();
            // Received puddles get owner id -1, since the message does not carry the owner.
            world.Pocas.Add(new Poca { Pos = pos, Raio = raio, MorreNoTick = world.Tick + resta, DonoId = -1 });
        }
    }

    /// <summary>Os nomes da tripulação conhecida, na ordem, até 255. O número é o Id do
    /// marujo no mundo.</summary>
    public static byte[] WriteNomes(IEnumerable<(int id, string nome)> quem)
    {
        using var ms = new MemoryStream(128); using var w = new BinaryWriter(ms);
        var lista = quem.ToList();
        // Count is capped at 255 and Take(255) keeps the entries in line with it; each entry is a
        // 4-byte id plus a length-prefixed string.
        w.Write((byte)Math.Min(255, lista.Count));
        foreach (var (id, nome) in lista.Take(255)) { w.Write(id); w.Write(nome); }
        return ms.ToArray();
    }

    public static List<(int id, string nome)> ReadNomes(byte[] data)
    {
        using var ms = new MemoryStream(data); using var r = new BinaryReader(ms);
        int n = r.ReadByte();
        var lista = new List<(int, string)>(n);
        for (int i = 0; i < n; i++) lista.Add((r.ReadInt32(), r.ReadString()));
        return lista;
    }

    /// <summary>
    /// O conteúdo de um baú, sob demanda — 24 entradas com tipo, subtipo e quantidade.
    /// </summary>
    public static byte[] WriteBau(int id, Inventario inv)
    {
        using var ms = new MemoryStream(128);
        using var w = new BinaryWriter(ms);
        w.Write(id);
        // Always writes exactly 24 slots, 5 bytes each after the 4-byte id, so ReadBau can read a
        // fixed layout.
        for (int i = 0; i < 24; i++)
        {
            var s = inv[i];
            // Empty slots are written as TipoItem.Nenhum whatever type they still hold.
            w.Write((byte)(s.Vazio ? TipoItem.Nenhum : s.Tipo));
            w.Write((short)s.Sub);
            // Quantities are clamped into 0 to 65535.
            w.Write((ushort)Math.Clamp(s.Qtd, 0, 65535));
        }
        return ms.ToArray();
    }

    public static (int id, ItemPilha[] itens) ReadBau(byte[] data)
    {
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        int id = r.ReadInt32();
        var itens = new ItemPilha[24];
        for (int i = 0; i < 24; i++)
        {
            var t = (TipoItem)r.ReadByte(); int sub = r.ReadInt16(); int qtd = r.ReadUInt16();
            // A slot becomes default when its type byte is 0 or its quantity is 0; otherwise
            // ItemPilha.De builds it.
            itens[i] = (byte)t != 0 && qtd > 0 ? ItemPilha.De(t, sub, qtd) : default;
        }
        return (id, itens);
    }

    /// <summary>As flechas e os dardos no ar, os primeiros da lista até o teto, com a
    /// velocidade para o cliente adiantar o voo entre snapshots.</summary>
    static void WriteVoando(BinaryWriter w, SimWorld world)
    {
        // Only the first MaxFlechas arrows and MaxDardos darts go, in list order.
        int nf = Math.Min(MaxFlechas, world.Flechas.Count);
        w.Write((byte)nf);
        for (int i = 0; i < nf; i++)
        {
            var f = world.Flechas[i];
            WriteV3(w, f.Pos); w.Write((Half)f.Vel.X); w.Write((Half)f.Vel.Y); w.Write((Half)f.Vel.Z);
            // The origin goes at full precision while the velocity goes as Half.
            WriteV3(w, f.Origem);          // de onde a flecha saiu
            // Scale is sent in hundredths and clamped to 20 to 255, so it reads back between 0.2
            // and 2.55; 1.0 becomes 100.
            w.Write((byte)Math.Clamp((int)(f.Escala * 100f), 20, 255));
        }
        int nd = Math.Min(MaxDardos, world.Dardos.Count);
        w.Write((byte)nd);
        for (int i = 0; i < nd; i++)
        {
            var d = world.Dardos[i];
            WriteV3(w, d.Pos); w.Write((Half)d.Vel.X); w.Write((Half)d.Vel.Y); w.Write((Half)d.Vel.Z);
            // One byte, 1 or 0, for whether the dart leaves a puddle.
            w.Write((byte)(d.DeixaPoca ? 1 : 0));
        }
    }

    static void ReadVoando(BinaryReader r, SimWorld world)
    {
        int nf = r.ReadByte();
        world.Flechas.Clear();
        for (int i = 0; i < nf; i++)
        {
            var pos = ReadV3(r); var vel = new Vector3((float)r.ReadHalf(), (float)r.ReadHalf(), (float)r.ReadHalf());
            var origem = ReadV3(r); float escala = r.ReadByte() / 100f;
            // Ant is set equal to Pos so the first local step starts from the received point.
            world.Flechas.Add(new Flecha { Pos = pos, Ant = pos, Vel = vel, Origem = origem, Escala = escala });
        }
        int nd = r.ReadByte();
        world.Dardos.Clear();
        for (int i = 0; i < nd; i++)
        {
            var pos = ReadV3(r); var vel = new Vector3((float)r.ReadHalf(), (float)r.ReadHalf(), (float)r.ReadHalf());
            bool poca = r.ReadByte() != 0;
            // Darts are rebuilt the same way; the puddle flag decides whether VoaLocalmente
            // applies gravity to them.
            world.Dardos.Add(new ProjetilMagico { Pos = pos, Ant = pos, Vel = vel, DeixaPoca = poca });
        }
    }

    /// <summary>A integração local do cliente entre snapshots: a mesma parábola do
    /// servidor, sem colisão.</summary>
    public static void VoaLocalmente(SimWorld world, float dt)
    {
        // Moves the received projectiles forward by dt until the next snapshot replaces them; no
        // collision is checked.
        foreach (var f in world.Flechas)
        {
            // The previous position is saved before moving, so each step keeps the segment from
            // Ant to Pos.
            f.Ant = f.Pos;
            // Arrows fall at 0.55 of SimConfig.Gravity. Example: with gravity 9.81 and dt 0.05,
            // vertical speed drops by about 0.27 per step.
            f.Vel.Y -= SimConfig.Gravity * 0.55f * dt;
            f.Pos += f.Vel * dt;
        }
        foreach (var d in world.Dardos)
        {
            d.Ant = d.Pos;
            // Only darts that leave a puddle fall, at 0.45 of gravity; the others fly straight.
            if (d.DeixaPoca) d.Vel.Y -= SimConfig.Gravity * 0.45f * dt;
            d.Pos += d.Vel * dt;
        }
    }

    static void WriteNoChao(BinaryWriter w, SimWorld world)
    {
        // Nem todo item no chão vai: só os mais perto dos jogadores, até o teto.
        var mandados = MaisPerto(world, world.NoChao, MaxNoChao, i => i.Pos);
        w.Write((byte)mandados.Count);
        foreach (var it in mandados)
        {
            WriteV3(w, it.NoNavio ? it.LocalNavio : it.Pos);
            // No navio vai o referencial dele, e o cliente desenha a partir de onde o navio
            // está agora.
            w.Write((byte)it.Tipo); w.Write((short)it.Sub);
            // Quantity and PagaDaCabeca are each clamped into a ushort.
            w.Write((ushort)Math.Clamp(it.Qtd, 0, 65535));
            // The spin angle goes as a Half.
            w.Write((Half)it.Giro);
            w.Write((byte)(it.NoNavio ? 1 : 0));
            w.Write((ushort)Math.Clamp(it.PagaDaCabeca, 0, 65535));
        }
    }

    static void ReadNoChao(BinaryReader r, SimWorld world)
    {
        int n = r.ReadByte();
        world.NoChao.Clear();
        for (int i = 0; i < n; i++)
        {
            var pos = ReadV3(r);
            var tipo = (TipoItem)r.ReadByte();
            int sub = r.ReadInt16(); int qtd = r.ReadUInt16();
            float giro = (float)r.ReadHalf();
            bool navio = r.ReadByte() != 0;
            int paga = r.ReadUInt16();
            var it = new ItemNoChao { Tipo = tipo, Sub = sub, Qtd = qtd, Giro = giro,
                NoNavio = navio, PagaDaCabeca = paga, MorreNoTick = int.MaxValue, Carencia = 0 };
            if (navio)
            {
                it.LocalNavio = pos;
                // Without a local ship the ship-local position is used as the world position.
                var sp = world.Ship;
                // A posição local gira com o rumo do navio e vai para onde ele está.
                it.Pos = sp != null
                    ? sp.Position + Vector3.Transform(pos, Matrix4x4.CreateRotationY(sp.Yaw))
                    : pos;
            }
            else it.Pos = pos;
            world.NoChao.Add(it);
        }
    }

    /// <summary>
    /// As <paramref name="teto"/> mais perto de qualquer jogador; com a lista dentro do teto,
    /// ela volta inteira.
    /// </summary>
    static List<T> MaisPerto<T>(SimWorld w, List<T> todos, int teto, Func<T, Vector3> onde)
    {
        // When the list fits under the cap, the same list object is returned, not a copy.
        if (todos.Count <= teto) return todos;
        var ord = new List<(float d, T v)>(todos.Count);
        foreach (var v in todos)
        {
            float d = float.MaxValue;
            // Distance to an item is the squared distance to the nearest player; comparing squares
            // gives the same order as real distances without square roots.
            foreach (var (_, p) in w.Players) d = MathF.Min(d, Vector3.DistanceSquared(onde(v), p.Position));
            ord.Add((d, v));
        }
        // Sorts ascending so the nearest items come first, then keeps exactly teto of them.
        ord.Sort((a, b) => a.d.CompareTo(b.d));
        var r = new List<T>(teto);
        for (int i = 0; i < teto; i++) r.Add(ord[i].v);
        return r;
    }

    static void WriteBichos(BinaryWriter w, SimWorld world)
    {
        // Up to 32 creatures, nearest to players first.
        var mandados = MaisPerto(world, world.Bichos, 32, b => b.Pos);
        w.Write((byte)mandados.Count);
        foreach (var b in mandados)
        {
            w.Write((byte)b.Tipo); WriteV3(w, b.Pos);
            // Health and yaw stay full floats; state, level, phase and strike type each go as one
            // byte.
            w.Write(b.Yaw); w.Write(b.Vida); w.Write((byte)b.Estado);
            w.Write((byte)b.Nivel); w.Write(b.Hurt); w.Write(b.Passada);
            w.Write(b.Seed);
            w.Write((byte)b.Fase);
            w.Write((Half)b.Timer);
            // Bit 0 flying, bit 1 sleeping, bit 2 angry, bit 3 leader, bit 4 dozing, bit 5
            // submerged. Anger and submersion are timers on the sender, reduced here to whether
            // they are positive.
            w.Write((byte)((b.Voando ? 1 : 0) | (b.Dormindo ? 2 : 0) | (b.Bravo > 0 ? 4 : 0) | (b.Lider ? 8 : 0) | (b.Adormecido ? 16 : 0) |
                (b.Submersa > 0 ? 32 : 0)));
            w.Write((byte)b.Golpe);
        }
    }

    static void ReadBichos(BinaryReader r, SimWorld world)
    {
        int n = r.ReadByte();
        world.Bichos.Clear();
        for (int i = 0; i < n; i++)
        {
            var b = new Bicho { Tipo = (TipoBicho)r.ReadByte(), Pos = ReadV3(r) };
            b.Yaw = r.ReadSingle(); b.Vida = r.ReadSingle(); b.Estado = (EstadoBicho)r.ReadByte();
            b.Nivel = r.ReadByte(); b.Hurt = r.ReadSingle(); b.Passada = r.ReadSingle();
            b.Seed = r.ReadInt32();
            b.Fase = r.ReadByte();
            b.Timer = (float)r.ReadHalf();
            byte fl = r.ReadByte();
            b.Voando = (fl & 1) != 0; b.Dormindo = (fl & 2) != 0;
            // Anger comes back as a fixed 12 when the bit is set, since only the bit travelled.
            b.Bravo = (fl & 4) != 0 ? 12f : 0f;
            b.Lider = (fl & 8) != 0;
            b.Adormecido = (fl & 16) != 0;
            // Submersion is likewise restored as a fixed 2.5 when its bit is set.
            b.Submersa = (fl & 32) != 0 ? 2.5f : 0f;
            b.Golpe = (Golpe)r.ReadByte();
            // Home is set to the received position.
            b.Home = b.Pos;
            float vida = b.Vida;
            // Renivela runs with the received level, and the health saved just before is then put
            // back so the server's value wins.
            Fauna.Renivela(b, b.Nivel);
            b.Vida = vida;  // a vida que chegou fica, mesmo depois de renivelar
            world.Bichos.Add(b);
        }
    }

    static void WriteEsqueletos(BinaryWriter w, SimWorld world)
    {
        // Up to 24 skeletons, nearest to players first.
        var mandados = MaisPerto(world, world.Esqueletos, 24, e => e.Pos);
        w.Write((byte)mandados.Count);
        foreach (var e in mandados)
        {
            WriteV3(w, e.Pos);
            w.Write(e.Yaw); w.Write(e.Vida); w.Write(e.VidaMax);
            w.Write((byte)e.Classe); w.Write((byte)e.Estado); w.Write((byte)e.Nivel);
            w.Write(e.Hurt); w.Write(e.Arma); w.Write(e.Dormindo);
            // The stride is wrapped to one turn of 2π before the Half conversion, keeping the
            // value small and its Half precision high.
            w.Write((Half)e.Lentidao); w.Write((Half)(e.Passada % (MathF.PI * 2f)));
            // Scale in hundredths clamped to 40 to 255, so it reads back between 0.4 and 2.55.
            w.Write((Half)e.Timer); w.Write((byte)Math.Clamp((int)(e.Escala * 100f), 40, 255));
            // Only the two low bits of the combo stage go, values 0 to 3.
            w.Write((byte)(e.ComboEtapa & 3));
            w.Write(e.Seed);
            w.Write((byte)e.Faccao);
        }
    }

    static void ReadEsqueletos(BinaryReader r, SimWorld world)
    {
        int n = r.ReadByte();
        world.Esqueletos.Clear();
        for (int i = 0; i < n; i++)
        {
            var e = new Esqueleto { Pos = ReadV3(r) };
            e.Yaw = r.ReadSingle(); e.Vida = r.ReadSingle(); e.VidaMax = r.ReadSingle();
            e.Classe = (ClasseEsq)r.ReadByte(); e.Estado = (EstadoEsq)r.ReadByte(); e.Nivel = r.ReadByte();
            e.Hurt = r.ReadSingle(); e.Arma = r.ReadInt32(); e.Dormindo = r.ReadBoolean();
            e.Lentidao = (float)r.ReadHalf(); e.Passada = (float)r.ReadHalf(); e.Timer = (float)r.ReadHalf();
            e.Escala = r.ReadByte() / 100f;
            e.ComboEtapa = r.ReadByte() & 3;
            e.Seed = r.ReadInt32();
            e.Faccao = (Faccao)r.ReadByte();
            // Home is set to the received position.
            e.Home = e.Pos;
            world.Esqueletos.Add(e);
        }
    }

    static void WriteChefes(BinaryWriter w, SimWorld world)
    {
        // Up to 3 bosses, nearest to players first; unlike creatures and skeletons, their home
        // position travels too.
        var mandados = MaisPerto(world, world.Chefes, 3, c => c.Pos);
        w.Write((byte)mandados.Count);
        foreach (var c in mandados)
        {
            w.Write((byte)c.Tipo); WriteV3(w, c.Pos); WriteV3(w, c.Home);
            w.Write(c.Yaw); w.Write(c.Vida); w.Write(c.VidaMax);
            w.Write(c.Postura); w.Write(c.PosturaMax);
            // Level is clamped into a byte.
            w.Write((byte)Math.Clamp(c.Nivel, 0, 255));
            // A semente da ilha e a semente do chefe.
            w.Write(c.SementeDaIlha);
            w.Write(c.Seed);
            w.Write((byte)c.Estado); w.Write((byte)c.Golpe); w.Write((byte)c.Fase);
            // Timer, hurt and stride stay full floats.
            w.Write(c.Timer); w.Write(c.Hurt); w.Write(c.Passada);
            w.Write(c.Voando); w.Write(c.DoCovil);
            // The last field of each boss entry.
            w.Write(c.Placas);
        }
    }

    static void ReadChefes(BinaryReader r, SimWorld world)
    {
        int n = r.ReadByte();
        world.Chefes.Clear();
        for (int i = 0; i < n; i++)
        {
            var c = new Chefe { Tipo = (TipoChefe)r.ReadByte(), Pos = ReadV3(r), Home = ReadV3(r) };
            c.Yaw = r.ReadSingle(); c.Vida = r.ReadSingle(); c.VidaMax = r.ReadSingle();
            c.Postura = r.ReadSingle(); c.PosturaMax = r.ReadSingle(); c.Nivel = r.ReadByte();
            c.SementeDaIlha = r.ReadInt32();
            c.Seed = r.ReadInt32();
            c.Estado = (EstadoChefe)r.ReadByte(); c.Golpe = (Golpe)r.ReadByte();
            c.Fase = r.ReadByte(); c.Timer = r.ReadSingle(); c.Hurt = r.ReadSingle(); c.Passada = r.ReadSingle();
            c.Voando = r.ReadBoolean(); c.DoCovil = r.ReadBoolean();
            c.Placas = r.ReadByte();
            world.Chefes.Add(c);
        }
    }

    /// <summary>O que o jogador pede, por canal confiável — o pedido não pode se perder
    /// num datagrama.</summary>
    public static byte[] WritePedido(in PedidoDoMarujo pd)
    {
        using var ms = new MemoryStream(20);
        using var w = new BinaryWriter(ms);
        // Type byte, two ints A and B, then the position: 21 bytes in all.
        w.Write((byte)pd.Tipo); w.Write(pd.A); w.Write(pd.B); WriteV3(w, pd.Onde);
        return ms.ToArray();
    }

    public static PedidoDoMarujo ReadPedido(byte[] data)
    {
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        var tipo = (TipoPedido)r.ReadByte();
        int a = r.ReadInt32(); int b = r.ReadInt32(); var onde = ReadV3(r);
        // Reads the same 21-byte layout in order.
        return new PedidoDoMarujo(tipo, a, b, onde);
    }

    public static byte[] WriteAuthRequest(bool register, string user, string pass, Vocacao vocacao = Vocacao.Espadachim)
    {
        using var ms = new MemoryStream(64);
        using var w = new BinaryWriter(ms);
        // Register flag, user, password, each string length-prefixed, and the vocation as the last
        // byte.
        w.Write(register); w.Write(user); w.Write(pass); w.Write((byte)vocacao);
        return ms.ToArray();
    }

    /// <summary>A vocação do cadastro vem no fim; sem ela, ou inválida, vale Espadachim.</summary>
    public static (bool register, string user, string pass, Vocacao vocacao) ReadAuthRequest(byte[] data)
    {
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        bool register = r.ReadBoolean(); string user = r.ReadString(), pass = r.ReadString();
        // If the stream ends right after the password, 0 is used in place of the vocation byte.
        int v = ms.Position < ms.Length ? r.ReadByte() : 0;
        // The byte passes through Enums.Ou with Espadachim as the fallback.
        return (register, user, pass, Enums.Ou((byte)v, Vocacao.Espadachim));
    }

    /// <summary>
    /// A ficha do marujo, em JSON UTF-8.
    /// </summary>
    public static byte[] WriteFicha(FichaDoMarujo ficha) => System.Text.Encoding.UTF8.GetBytes(ficha.ParaJson());

    /// <summary>
    /// Decodes the bytes as UTF-8 and hands the text to FichaDoMarujo.DoJson.
    /// </summary>
    public static FichaDoMarujo ReadFicha(byte[] data) => FichaDoMarujo.DoJson(System.Text.Encoding.UTF8.GetString(data));

    public static byte[] WriteAuthResponse(bool ok, string msg)
    {
        using var ms = new MemoryStream(64);
        using var w = new BinaryWriter(ms);
        // Same layout as WriteResposta, a boolean then a length-prefixed string, except that a
        // null message is not replaced here.
        w.Write(ok); w.Write(msg);
        return ms.ToArray();
    }

    public static (bool ok, string msg) ReadAuthResponse(byte[] data)
    {
        using var ms = new MemoryStream(data);
        using var r = new BinaryReader(ms);
        // The tuple is built left to right, so the boolean is read before the string.
        return (r.ReadBoolean(), r.ReadString());
    }
}
