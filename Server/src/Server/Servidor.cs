/*
 * Runs one authoritative game server over LiteNetLib UDP until the token is cancelled. Startup
 * parses flags, opens the database, picks the world shape from the saved book or the tuning
 * config, seeds the starting island and restores the saved world. Network callbacks fill shared
 * dictionaries keyed by peer and by player id: auth, per-tick input queues and requests. A fixed
 * 60 Hz loop drains those queues into world.Step and sends snapshots, state, events and character
 * sheets to authenticated peers. Books and sheets are saved on disconnect, every 30 s and on
 * shutdown.
 */
using System.Diagnostics;
using System.Numerics;
using GameSim;
using LiteNetLib;
using LiteNetLib.Utils;

namespace Server;

public static class Servidor
{
    /// <summary>
    /// O mar inteiro, num método que o pai pode ligar numa thread e cancelar.
    /// </summary>
    public static void Roda(string[] args, CancellationToken parar = default)
    {
        int port = 7778;
        string? dbPath = null;
        string senhaDoMar = "";
        bool treino = false;
        // Any negative value, the default included, leaves the saved balance alone; the override
        // is applied only together with --treino.
        int moedasDeTreino = -1;     // >= 0 substitui o saldo guardado na entrada
        int worldSeed = 140140;
        float wind = 0f;
        OceanPreset preset = OceanPreset.Normal;
        // Each flag reads the following argument as its value, so the loop stops one short of the
        // end; a value that fails int.Parse or float.Parse throws and aborts startup, while a bad
        // --ocean name is ignored.
        for (int i = 0; i < args.Length - 1; i++)
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--seed") worldSeed = int.Parse(args[i + 1]);
            else if (args[i] == "--wind") wind = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
            else if (args[i] == "--banco") dbPath = args[i + 1];
            else if (args[i] == "--senha") senhaDoMar = args[i + 1];
            else if (args[i] == "--treino") treino = true;
            else if (args[i] == "--moedas") moedasDeTreino = int.Parse(args[i + 1]);
            else if (args[i] == "--ocean"
                     && Enum.TryParse(args[i + 1], true, out OceanPreset p)) preset = p;
        // A bare --treino as the very last argument is never visited by the loop above, which
        // stops at args.Length - 2, so it is checked separately here.
        if (args.Length > 0 && args[^1] == "--treino") treino = true;

        Db.Init(dbPath ?? "zone14.db");
        FormaDoMundo forma = FormaDoMundo.DoSimConfig();
        // o mar que abre segue a forma salva (se o livro dessa semente a tem); sem livro é o do tuning
        try
        {
            RegistroDoMar? antigo = RegistroDoMar.DoJson(Db.LeLivro(worldSeed));
            // Only a saved shape with at least six entries is trusted; a missing book, a null
            // record or a shorter array falls back to the tuning shape read above.
            if (antigo?.Forma is { Length: >= 6 })
            {
                forma = antigo.FormaOuPadrao();
                Console.WriteLine("[forma] a do mundo salvo");
            }
            else Console.WriteLine("[forma] mundo novo: a do tuning.json");
        }
        catch (Exception e)
        {
            // A book that cannot be parsed does not stop startup; the tuning shape stays in force.
            Console.WriteLine($"[forma] registro ilegivel ({e.Message}); abrindo com a forma do tuning.json");
        }
        // The shape is applied before the census and before the world is built, so both work from
        // the same shape.
        Mundo.Aplica(ref forma);
        CensoDoMar censo = Censo.Conta(worldSeed, ref forma);
        Console.WriteLine($"[forma] {Mundo.MeiaLargura * 2f / 1000f:0.#} x {Mundo.MeiaAltura * 2f / 1000f:0.#} km | " +
            $"celula {Arquipelago.Celula:0} m x {Arquipelago.Ocupacao:0.##}");
        Console.WriteLine($"[censo] {censo.Ilhas} ilhas ({censo.Povoadas} povoadas, {censo.Fortalezas} fortalezas, " +
            $"{censo.Selvagens} selvagens, {censo.Covis} covis, {censo.Ilhotas} ilhotas) + {censo.Recifes} recifes " +
            $"| ~{censo.EspacamentoMedio:0} m entre elas");

        var world = new SimWorld { SementeDoMundo = worldSeed, Forma = forma, GroundY = -1000f, KillY = float.MinValue };
        // mar hospedado ou exercício: o mundo fica aberto. Dedicado: nada.
        world.TrapacaLiberada = parar.CanBeCanceled || treino;
        Console.WriteLine(world.TrapacaLiberada
            ? "trapaca: LIBERADA (mar hospedado ou --treino)"
            : "trapaca: trancada (servidor dedicado)");
        var residencia = new Residencia
        {
            SementeDoMundo = worldSeed,
            TetoMB = parar.CanBeCanceled ? Residencia.TetoDividido() : Residencia.TetoPadrao(),
            // nascer: planta o que falta da ilha
            AoNascer = il =>
            {
                // Seeding runs first, and only then does the book replay saved state onto the new
                // island, so recorded changes land on a freshly planted island.
                Combate.Semear(world, il);
                Fauna.Semear(world, il);
                world.Livro.Aplica(il, world.Esqueletos, world.Tick);
                foreach (var (_, ps) in world.Players)
                    foreach (Viagem v in ps.Viagens) Viagens.AjustaCovas(v, il);
                Console.WriteLine($"[ilha] {NomeDaIlha.De(il.Seed, il.R)} " +
                                  $"({il.Center.X:0}, {il.Center.Z:0}) r={il.R} {Residencia.CustoMB(il):0.0} MB");
                foreach (Chefe c in world.Chefes)
                {
                    float dx = c.Home.X - il.Center.X, dz = c.Home.Z - il.Center.Z;
                    // Bosses farther than the island radius plus 200 m are skipped; comparing
                    // squared distances avoids a square root per boss.
                    if (dx * dx + dz * dz > (il.Radius + 200f) * (il.Radius + 200f)) continue;
                    Console.WriteLine($"  [chefe] {c.Tipo} nv{c.Nivel} em " +
                                      $"({c.Home.X:0}, {c.Home.Z:0}) a {MathF.Sqrt(dx * dx + dz * dz):0} m do centro");
                }
                Console.WriteLine($"  [ilha] {il.Terreiros.Count} terreiros, " +
                                  $"{il.Acampamentos.Count} acampamentos, {world.Esqueletos.Count} esqueletos no mundo");
            },
            // largar: anota os esqueletos dela no livro
            AoSair = il => world.Livro.Anota(il, world.Esqueletos),
        };
        // Reused once per second to hand Residencia the positions that keep islands loaded,
        // cleared each time so stale positions never linger.
        var ameacas = new List<Vector3>();
        // Counts, per player id, the steps in which that player pressed Use; filled and printed
        // only in --treino runs.
        var aRegrava = new Dictionary<int, int>();

        var nomesPorId = new Dictionary<int, string>();
        world.ConfigureOcean(worldSeed, preset, wind);
        Console.WriteLine($"mundo: oceano {preset} seed={worldSeed}");

        // The starting island is built and seeded directly rather than through AoNascer, so the
        // book is applied to it only after the saved record loads below.
        FichaDeIlha fichaDoBerco = Arquipelago.FichaDoBerco(worldSeed);
        var berco = new Island(fichaDoBerco.Semente, fichaDoBerco.Centro, fichaDoBerco.Raio, fichaDoBerco.Papel, worldSeed);
        world.Islands.Add(berco);
        Combate.Semear(world, berco);
        Fauna.Semear(world, berco);
        Console.WriteLine($"berço: {NomeDaIlha.De(berco.Seed, berco.R)} " +
                          $"({berco.Center.X:0}, {berco.Center.Z:0}) r={berco.R}");
        Console.WriteLine($"  [berço] {berco.Terreiros.Count} terreiros, {berco.Acampamentos.Count} acampamentos, " +
                          $"{world.Chefes.Count} chefes, {world.Esqueletos.Count} esqueletos, {world.Bichos.Count} bichos");
        foreach (Chefe ch in world.Chefes)
            Console.WriteLine($"  [chefe] {ch.Tipo} nv{ch.Nivel} em " +
                              $"({ch.Home.X:0}, {ch.Home.Z:0}) estado {ch.Estado}");

        // o livro do mar: as ilhas da corrida anterior
        // voltam junto com o casco, numa conta só
        try
        {
            // The book is read a second time here: the first read only chose the shape, this one
            // restores the world itself.
            RegistroDoMar? antigo = RegistroDoMar.DoJson(Db.LeLivro(worldSeed));
            if (antigo != null)
            {
                // The record is applied to the world first, then the book state is replayed onto
                // the starting island, which was seeded before any book existed.
                antigo.Aplica(world);
                world.Livro.Aplica(berco, world.Esqueletos, world.Tick);
                ShipState? casco = world.Ship;
                Console.WriteLine(casco != null
                    ? $"livro: {casco.Spec.Nome} na agua em ({casco.Position.X:0}, {casco.Position.Z:0}), " +
                      $"frota de {world.Frota.Count}"
                    : $"livro: sem casco na agua, frota de {world.Frota.Count}");
            }
        }
        catch (Exception e)
        {
            // livro ilegível: abre o mar sem casco em vez de morrer; o próximo
            // autosave regrava do mundo vazio e o registro volta pra ordem
            Console.WriteLine($"[livro] nao consegui ler o mundo salvo: {e.Message}");
            Console.WriteLine("[livro] o mar abre sem casco. O proximo autosave reescreve o registro.");
            // The record may have been applied partly before the failure, so the ship and fleet
            // are cleared to leave a consistent empty sea.
            world.Ship = null;
            world.Frota.Clear();
        }
        // Peers exist from connection on, but only authenticated ones get a PlayerId; the four
        // dictionaries below are keyed by that id, which starts at 1 and only ever counts up.
        var peers = new Dictionary<NetPeer, PeerInfo>();
        var inputs = new Dictionary<int, InputCommand>();
        var queues = new Dictionary<int, SortedList<uint, InputCommand>>();
        var lastUsed = new Dictionary<int, InputCommand>();
        var inputAcks = new Dictionary<int, uint>();
        int nextPlayerId = 1;

        var listener = new EventBasedNetListener();
        // Connection attempts carrying any other key are refused by LiteNetLib before a PeerInfo
        // is made.
        listener.ConnectionRequestEvent += req => req.AcceptIfKey("seaofcubes");
        listener.PeerConnectedEvent += peer =>
        {
            peers[peer] = new PeerInfo();
            Console.WriteLine($"~ conexão de {peer.Address} (aguardando auth)");
        };
        listener.PeerDisconnectedEvent += (peer, info) =>
        {
            // A peer that never authenticated only leaves the peer table; there is no player to
            // save or remove.
            if (!peers.Remove(peer, out var pi)) return;
            if (pi.PlayerId is not int playerId) return;
            // The sheet is saved before RemovePlayer, while the player state still exists to be
            // serialised.
            if (world.Players.TryGetValue(playerId, out var leaving))
                Db.GravaFicha(pi.AccountId, worldSeed, FichaDoMarujo.De(leaving).ParaJson());
            world.RemovePlayer(playerId);
            inputs.Remove(playerId);
            queues.Remove(playerId);
            lastUsed.Remove(playerId);
            inputAcks.Remove(playerId);
            nomesPorId.Remove(playerId);
            // The remaining peers get the reduced name list right away.
            BroadcastNames();
            Console.WriteLine($"- {pi.Username} (jogador {playerId}, {info.Reason})");
        };
        listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
        {
            // Packets from unknown peers are dropped, but the reader is still recycled.
            if (!peers.TryGetValue(peer, out var pi)) { reader.Recycle(); return; }
            // Every packet is one kind byte followed by a payload, the same framing SendPacket
            // writes.
            byte kind = reader.GetByte();
            byte[] rest = reader.GetRemainingBytes();
            reader.Recycle();

            if (kind == 4)
            {
                var (_, username, senha, vocacao) = NetProtocol.ReadAuthRequest(rest);
                // An empty sea password accepts any password. The checks run in order: password,
                // blank name, account already online, full sea. Each refusal answers with kind 5
                // and stops.
                if (senhaDoMar.Length > 0 && senha != senhaDoMar)
                { SendPacket(peer, 5, NetProtocol.WriteAuthResponse(false, "senha do mar errada"), DeliveryMethod.ReliableOrdered); return; }
                if (username.Trim().Length == 0)
                { SendPacket(peer, 5, NetProtocol.WriteAuthResponse(false, "sem nome"), DeliveryMethod.ReliableOrdered); return; }
                // a conta é o nome: acha a dela (ou abre uma na hora) antes de
                // olhar se já tem alguém em pé com ela no mar
                long nowAccountId = Db.ContaPeloNome(username);
                // Only peers that finished auth count, so two half-connected peers using the same
                // name are not refused here.
                if (peers.Values.Any(outroPeer => outroPeer.PlayerId is not null && outroPeer.AccountId == nowAccountId))
                { SendPacket(peer, 5, NetProtocol.WriteAuthResponse(false, "conta ja esta online"), DeliveryMethod.ReliableOrdered); return; }
                // Limit of four players, counted from the world and not from connected peers.
                if (world.Players.Count >= 4)
                { SendPacket(peer, 5, NetProtocol.WriteAuthResponse(false, "mar cheio (4 marujos)"), DeliveryMethod.ReliableOrdered); return; }
                pi.AccountId = nowAccountId;
                pi.Username = username.Trim();
                var playerId = nextPlayerId++;
                pi.PlayerId = playerId;
                // The player is placed at the spawn point first and that spot is recorded as
                // SpawnPosition; a saved sheet applied next may then move the player elsewhere.
                var p = world.AddPlayer(playerId, FindSpawnPoint());
                p.SpawnPosition = p.Position;
                FichaDoMarujo? ficha = FichaDoMarujo.DoJson(Db.LeFicha(nowAccountId, worldSeed));
                if (ficha is not null)
                {
                    ficha.Aplica(p, true);
                    foreach (Island fi in world.Islands)
                        foreach (Viagem v in p.Viagens) Viagens.AjustaCovas(v, fi);
                    Console.WriteLine($"  ficha de {pi.Username}: nivel {p.Nivel}, {p.Moedas} moedas, em ({p.Position.X:0}, {p.Position.Z:0})");
                }
                else
                {
                    // marujo novo: a vocação entra na ficha
                    Vocacoes.Embarca(p, vocacao);
                    Console.WriteLine($"  {pi.Username} embarca como {Vocacoes.Nome(vocacao)}");
                }
                SendPacket(peer, 5, NetProtocol.WriteAuthResponse(true, "ok"), DeliveryMethod.ReliableOrdered);
                // The id assignment is built by hand as kind 0 followed by the int id, not through
                // SendPacket.
                var assign = new NetDataWriter();                 // tiny binary assign — not JSON
                assign.Put((byte)0);
                assign.Put(playerId);
                peer.Send(assign, DeliveryMethod.ReliableOrdered);
                p.Nome = pi.Username;
                // The training coin override comes after the sheet is applied, so it replaces the
                // saved balance, and before the sheet is sent so the client sees the overridden
                // value.
                if (treino && moedasDeTreino >= 0)
                {
                    p.Moedas = moedasDeTreino;
                    Console.WriteLine($"  [treino] {pi.Username} entra com {moedasDeTreino} moedas");
                }
                // a ficha sai logo depois da atribuição: save e moedas não esperam o primeiro autosave
                SendPacket(peer, 10, NetProtocol.WriteFicha(FichaDoMarujo.De(p)), DeliveryMethod.ReliableOrdered);
                nomesPorId[playerId] = pi.Username;
                BroadcastNames();    // todo mundo sabe o nome de todo mundo
                Console.WriteLine($"+ {pi.Username} (conta {nowAccountId}, jogador {playerId})");
                return;
            }

            // Every packet kind below needs a finished auth; anything else from an unauthenticated
            // peer is ignored.
            if (pi.PlayerId is not int pid) return;

            if (kind == 1)
            {
                // Inputs are kept per tick in a SortedList, so the queue is consumed in tick order
                // whatever the arrival order.
                if (!queues.TryGetValue(pid, out var q)) queues[pid] = q = [];
                foreach (var cmdIn in NetProtocol.ReadInputBatch(rest))
                {
                    // Batches may repeat ticks already received; the first copy of a tick wins and
                    // later copies are dropped.
                    if (!q.ContainsKey(cmdIn.Tick)) q[cmdIn.Tick] = cmdIn;
                }
                while (q.Count > 12) q.RemoveAt(0);   // cap small to bound stale carry-over
            }
            else if (kind == 6
                     && world.Players.TryGetValue(pid, out var pedindo))
            {
                PedidoDoMarujo pedido = NetProtocol.ReadPedido(rest);
                string? motivo = null;
                bool deuCerto = Pedidos.Aplica(world, pedindo, ref pedido, out motivo);
                SendPacket(peer, 15, NetProtocol.WriteResposta(deuCerto, motivo), DeliveryMethod.ReliableOrdered);
                // The chest broadcast goes out whether or not the request succeeded, as long as
                // the chest is found, so every authenticated peer sees its current contents.
                if (pedido.Tipo == TipoPedido.Bau
                    && BausDoMundo.Acha(world, pedido.B).Item1 is Inventario baú)
                {
                    byte[] aviso = NetProtocol.WriteBau(pedido.B, baú);
                    foreach (NetPeer outro in peers.Keys)
                        if (peers[outro].PlayerId is not null)
                        {
                            SendPacket(outro, 12, aviso, DeliveryMethod.ReliableOrdered);
                        }
                }
                // bolso e cinto voltam já assentados: o cliente mostra sem esperar o autosave
                SendPacket(peer, 10, NetProtocol.WriteFicha(FichaDoMarujo.De(pedindo)), DeliveryMethod.ReliableUnordered);
            }
            else if (kind == 13)
            {
                int seedIlha = NetProtocol.ReadPedidoDeColheita(rest);
                IReadOnlyList<(Vector3 pos, int typeId)> colhidos = [];
                bool ilhaCarregada = false;
                // An island that is loaded answers from its live harvest list; otherwise the
                // book's record for that seed is used, and if neither has it the reply carries an
                // empty list.
                foreach (Island ilhaCarr in world.Islands)
                    if (ilhaCarr.Seed == seedIlha)
                    {
                        colhidos = ilhaCarr.Colhidos;       // ilha na memória: o agora
                        ilhaCarregada = true;
                        break;
                    }
                if (!ilhaCarregada && world.Livro.Colhido.TryGetValue(seedIlha, out var colhidosSalvos))
                    colhidos = colhidosSalvos;              // ilha morta: o memorial
                SendPacket(peer, 14, NetProtocol.WriteColheitaDaIlha(seedIlha, colhidos, world.Tick), DeliveryMethod.ReliableOrdered);
            }
            else if (kind == 9 && treino
                && world.Players.TryGetValue(pid, out var depois))
            {
                // exercício: cai do lado do marujo vivo mais perto
                PlayerState? perto = null;
                float melhor = float.MaxValue;
                foreach (var (qid, q) in world.Players)
                {
                    if (qid == pid || q.Morto) continue;
                    float d = Vector3.DistanceSquared(q.Position, depois.Position);
                    if (d < melhor) { melhor = d; perto = q; }
                }
                if (perto is null) return;
                // Lands the player beside the target, offset by 2.5 m on each horizontal axis and
                // 1.5 m up, with velocity cleared.
                depois.Position = perto.Position + new Vector3(2.5f, 1.5f, 2.5f);
                depois.Velocity = Vector3.Zero;
            }
        };

        var mgr = new NetManager(listener);
        mgr.Start(port);
        Console.WriteLine($"ZONE14 server UDP :{port} | contas + oceano autoritativo");
        const float Dt = 1f / 60f;
        var clock = Stopwatch.StartNew();
        // simAcc holds real time not yet simulated; quedaDeRitmoEm is when the last lag warning
        // was printed.
        double simAcc = 0, lastT = clock.Elapsed.TotalSeconds, quedaDeRitmoEm = 0;
        int stepsRecentes = 0;
        int passos = 0;
        while (!parar.IsCancellationRequested)
        {
            mgr.PollEvents();

            double agora = clock.Elapsed.TotalSeconds;
            simAcc += agora - lastT;
            lastT = agora;
            // Backlog is capped at five ticks and the excess is counted as lost; for example 0.2 s
            // of backlog is 12 ticks, so 7 are counted and simAcc drops to 5/60 s.
            if (simAcc > 5f * Dt) { stepsRecentes += (int)(simAcc / Dt) - 5; simAcc = 5f * Dt; }   // nunca mais de 5 ticks por passo
            // The lag warning is printed at most once every 5 s and reports the ticks lost since
            // the previous one.
            if (stepsRecentes > 0 && agora - quedaDeRitmoEm > 5.0)
            {
                Console.WriteLine($"[perf] servidor atrasado: {stepsRecentes} ticks " +
                    $"perdidos nos ultimos 5 s (o passo nao esta fechando)");
                stepsRecentes = 0;
                quedaDeRitmoEm = agora;
            }

            int passosAgora = 0;
            while (simAcc >= Dt && passosAgora < 5)   // cap catch-up so one slow iteration can't stack more than this per frame
            {
                passosAgora++;
                // Inputs are rebuilt every step; a player with no queued command and no earlier
                // command sends nothing into this step.
                inputs.Clear();
                foreach (var (qid, fila) in queues)
                {
                    if (fila.Count > 0)
                    {
                        var cmdEntrada = fila.Values[0];
                        fila.RemoveAt(0);
                        // The remembered copy has Pressed cleared, so when the queue runs dry the
                        // held motion repeats but one-shot presses do not fire again.
                        var used = cmdEntrada with { Pressed = 0 };   // click edges apply once only
                        lastUsed[qid] = used;
                        inputs[qid] = cmdEntrada;        // full Pressed for the step that consumes X
                        // The last consumed tick per player goes out in the state packet so each
                        // client knows which of its inputs were applied.
                        inputAcks[qid] = cmdEntrada.Tick;
                        if (treino && cmdEntrada.WasPressed(Buttons.Use))
                            aRegrava[qid] = aRegrava.GetValueOrDefault(qid) + 1;
                    }
                    else if (lastUsed.TryGetValue(qid, out var repeat)) inputs[qid] = repeat; // repeat last motion when the queue waits
                }
                world.Step(inputs);
                simAcc -= Dt;
                passos++;

                // Step counters assume 60 steps per second: every 6 steps is 10 Hz, every 60 is
                // once a second, every 1800 is 30 s.
                if (passos % 6 == 0)   // snapshot ~10 Hz
                {
                    var snap = NetProtocol.WriteVivos(world);
                    foreach (var (peer, info) in peers)
                    {
                        if (info.PlayerId is not null)
                            SendPacket(peer, 7, snap, DeliveryMethod.ReliableUnordered);
                    }
                }
                // a ficha de cada marujo, uma vez por segundo
                if (passos % 60 == 30)
                    foreach (var (peer, info) in peers)
                        if (info.PlayerId is int pidC && world.Players.TryGetValue(pidC, out var ps))
                            SendPacket(peer, 10, NetProtocol.WriteFicha(FichaDoMarujo.De(ps)), DeliveryMethod.ReliableUnordered);
                // just for visibility in tests
                if (treino && passos % 300 == 0 && aRegrava.Count > 0)
                {
                    string resumo = string.Join("  ", aRegrava.Select(kv => $"{nomesPorId.GetValueOrDefault(kv.Key, "#" + kv.Key)}={kv.Value}"));
                    Console.WriteLine($"[treino] golpes recebidos: {resumo}");
                }
                // autosave a cada 30 s: livro e fichas
                if (passos % 1800 == 0)
                {
                    // The book is saved first, then the sheet of every player still connected.
                    SaveAll();
                    foreach (var (_, info) in peers)
                        if (info.PlayerId is int pidB && world.Players.TryGetValue(pidB, out var ps))
                            Db.GravaFicha(info.AccountId, worldSeed, FichaDoMarujo.De(ps).ParaJson());
                }
                if (passos % 60 == 0)   // a cada segundo: quem está perto de quais ilhas
                {
                    ameacas.Clear();
                    foreach (var (_, p) in world.Players) ameacas.Add(p.Position);
                    // The ship counts as a position that keeps nearby islands loaded even when no
                    // player is near it.
                    if (world.Ship is { } casco) ameacas.Add(casco.Position);
                    residencia.Passo(world, ameacas);
                }

                if (passos % 2 == 0)   // state ~30 Hz
                {
                    // Sent unreliably at 30 Hz because the next packet replaces a lost one.
                    var state = NetProtocol.WriteWorld(world, inputAcks);
                    foreach (var (peer, info) in peers)
                    {
                        if (info.PlayerId is not null)
                            SendPacket(peer, 2, state, DeliveryMethod.Unreliable);
                    }

                    // eventos que chegaram a ser gerados neste passo, desde o último envio de anúncios
                    if (world.Sons.Count > 0 || world.Danos.Count > 0 || world.Mortes.Count > 0
                     || world.Colheitas.Count > 0 || world.ImpactosMagia.Count > 0 || world.Coletas.Count > 0
                     || world.Derrubadas.Count > 0 || world.Estouros.Count > 0)
                    {
                        var anuncios = NetProtocol.WriteAnuncios(world);
                        foreach (var (peer, info) in peers)
                            if (info.PlayerId is not null)
                                SendPacket(peer, 8, anuncios, DeliveryMethod.ReliableUnordered);
                        world.Sons.Clear();
                        world.Danos.Clear();
                        world.Mortes.Clear();
                        world.Coletas.Clear();
                        world.Colheitas.Clear();
                        world.ImpactosMagia.Clear();
                        world.Derrubadas.Clear();
                        world.Estouros.Clear();
                    }
                }
            }
            // Yields the thread between iterations instead of spinning while waiting for the next
            // tick.
            System.Threading.Thread.Sleep(1);
        }
        // Network stops first so no callback changes peers or the world while the final save runs.
        mgr.Stop();
        SaveAll();
        foreach (var (_, info) in peers)
        {
            if (info.PlayerId is int pidD && world.Players.TryGetValue(pidD, out var ps))
                Db.GravaFicha(info.AccountId, worldSeed, FichaDoMarujo.De(ps).ParaJson());
        }
        Console.WriteLine("o mar fechou: livro e fichas gravados.");

        // Every loaded island first writes its skeletons into the book, so the saved record
        // includes islands that are still in memory.
        void SaveAll()
        {
            foreach (Island ilhaViva in world.Islands)
                world.Livro.Anota(ilhaViva, world.Esqueletos);
            Db.GravaLivro(worldSeed, RegistroDoMar.De(world).ParaJson());
        }

        Vector3 FindSpawnPoint()
        {
            // Spawns 2 m off the port centre on each horizontal axis when that spot has ground;
            // HeightAt returning float.MinValue counts as no ground.
            if (berco.Porto is Porto porto)
            {
                Vector3 cais = porto.Centro + new Vector3(2f, 0f, 2f);
                float y = berco.HeightAt(cais.X, cais.Z);
                if (y > float.MinValue) return new Vector3(cais.X, y + 0.6f, cais.Z);
            }
            float h = berco.HeightAt(berco.Center.X, berco.Center.Z);
            // Fallback is the island centre, using height 2 when even the centre has no ground;
            // both paths lift 0.6 m above the surface.
            return new Vector3(berco.Center.X, (h > float.MinValue ? h : 2f) + 0.6f, berco.Center.Z);
        }

        void BroadcastNames()
        {
            // The full name table is resent to every authenticated peer, which makes it a complete
            // replacement rather than a change.
            byte[] nomes = NetProtocol.WriteNomes(nomesPorId.Select(kv => (kv.Key, kv.Value)));
            foreach (var (destino, dados) in peers)
                if (dados.PlayerId is not null)
                    SendPacket(destino, 11, nomes, DeliveryMethod.ReliableOrdered);
        }
    }

    /// <summary>
    /// Writes the kind byte followed by the payload in one NetDataWriter, matching how the receive
    /// handler splits kind from the remaining bytes.
    /// </summary>
    internal static void SendPacket(NetPeer peer, byte kind, byte[] payload, DeliveryMethod dm)
    {
        var w = new NetDataWriter();
        w.Put(kind);
        w.Put(payload);
        peer.Send(w, dm);
    }
}
