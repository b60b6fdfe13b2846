/*
 * Runs the live creatures each tick and applies damage to them. Tick runs TickBicho for each
 * creature near an active home, then Separa pushes overlapping bodies apart. TickBicho handles
 * sleep, posture breaks, respawn, target choice and flight or gravity, then a state machine moves
 * the creature between grazing, fleeing, chasing and attacking. Attacks run in three timed phases
 * from the Golpe tables, and ResolveGolpe applies the hit to a player. Machuca takes damage from
 * players: it applies armor, posture and herd rallies, and on death emits events, scatters loot
 * and credits experience. Every per-tick step assumes 60 ticks a second.
 */
using System;
using System.Numerics;

namespace GameSim;

public static partial class Fauna
{
    /// <summary>
    /// The widest move in a set also widens the attack reach used by TickBicho and Altitude.
    /// </summary>
    public static Golpe[] Repertorio(TipoBicho t) => t switch
    {
        TipoBicho.Dragao => [Golpe.Baforada, Golpe.Patada, Golpe.Varredura, Golpe.Investida],
        TipoBicho.Corujorso => [Golpe.Patada, Golpe.Investida],
        TipoBicho.Beholder => [Golpe.Cuspe, Golpe.Baforada],
        TipoBicho.Grifo => [Golpe.Patada, Golpe.Investida],
        TipoBicho.Escaravelho => [Golpe.Investida],
        _ => [],
    };

    /// <summary>O quão rápido a criatura gira, em radianos por segundo.</summary>
    public static float GiroPorSegundo(TipoBicho t) => t switch
    {
        TipoBicho.Escaravelho => 1.5f,     // o pesado: vira devagarinho
        _ => float.PositiveInfinity,       // instantâneo — persegue reto
    };

    /// <summary>Vira <c>b.Yaw</c> na direção do alvo, no máximo o que a criatura gira neste passo.</summary>
    private static void Encara(Bicho b, float paraX, float paraZ)
    {
        float want = MathF.Atan2(paraX - b.Pos.X, paraZ - b.Pos.Z);
        // Per-tick turn limit: the beetle turns 1.5 / 60 = 0.025 radians a tick, about 2.1 s for a
        // half turn.
        float max = GiroPorSegundo(b.Tipo) * (1f / 60f);
        if (float.IsPositiveInfinity(max)) { b.Yaw = want; return; }
        float d = want - b.Yaw;
        // For want 3.0 and Yaw -3.0, d = 6.0 and floor((6.0 + π)/τ) = 1, so d becomes 6.0 - τ ≈
        // -0.28 and the turn goes the short way.
        d -= MathF.Tau * MathF.Floor((d + MathF.PI) / MathF.Tau);    // o menor caminho, entre -π e +π
        b.Yaw += System.Math.Clamp(d, -max, max);
    }

    /// <summary>
    /// An attack's timeline is telegraph, then active, then recovery, each measured on b.Timer in
    /// TickBicho; for Golpe.Nenhum TickBicho uses its own timings instead of these tables.
    /// </summary>
    public static float TelegrafoDoGolpe(Golpe g) => g switch
    {
        Golpe.Baforada => 0.85f, Golpe.Varredura => 0.55f, Golpe.Investida => 0.7f,
        Golpe.Cuspe => 0.6f, Golpe.Patada => 0.28f, _ => 0.35f,
    };

    /// <summary>A duração da parte ativa do golpe.</summary>
    public static float AtivoDoGolpe(Golpe g) => g switch
    {
        Golpe.Baforada => 1.3f,            // a rajada contínua, em pulsos
        Golpe.Varredura => PulsoDaBaforada,
        Golpe.Investida => 0.35f,
        _ => 0.12f,
    };

    /// <summary>A recuperação depois do golpe.</summary>
    public static float RecuperacaoDoGolpe(Golpe g) => g switch
    {
        Golpe.Baforada => AlongaNaCorrida,
        Golpe.Varredura => 0.8f,
        Golpe.Investida => 1.1f,
        Golpe.Cuspe => 0.7f,
        Golpe.Patada => 0.45f,
        _ => 0.35f,
    };

    /// <summary>O alcance do golpe, em fração do alcance base da criatura.</summary>
    public static float AlcanceDoGolpe(Golpe g) => g switch
    {
        Golpe.Baforada => QuebraDura, Golpe.Cuspe => 4f, Golpe.Varredura => 1.6f,
        Golpe.Investida => 1.5f, _ => 1.3f,
    };

    /// <summary>A abertura do cone do golpe, em radianos.</summary>
    public static float ConeDoGolpe(Golpe g) => g switch
    {
        Golpe.Varredura => 1.35f,          // o leque largo da cauda
        Golpe.Baforada => 0.42f,           // jato estreito de fogo
        Golpe.Cuspe => 0.3f, _ => 0.7f,
    };

    /// <summary>O dano de um golpe, em fração do <c>Dano</c> base.</summary>
    public static float DanoDoGolpe(Golpe g) => g switch
    {
        Golpe.Baforada => 0.55f, Golpe.Varredura => 1.15f, Golpe.Investida => 1.3f,
        Golpe.Cuspe => 0.85f, Golpe.Patada => 0.55f, _ => 1f,
    };

    /// <summary>
    /// Seconds of stun a hit leaves on the player. Only Investida and Patada stun, and ResolveGolpe
    /// cuts the stun when the player blocks while facing the creature.
    /// </summary>
    public static float AtordoaDoGolpe(Golpe g) => g switch
    {
        Golpe.Investida => 0.7f, Golpe.Patada => 1.1f, _ => 0f,
    };

    /// <summary>Morsa: some embaixo d'água e emerge atrás do alvo.</summary>
    private static void TickDaMorsa(SimWorld w, Bicho b)
    {
        // A broken or dead walrus neither dives nor surfaces.
        if (b.Estado is EstadoBicho.Quebrado or EstadoBicho.Morto) return;
        if (b.Submersa > 0f)
        {
            b.Submersa -= 1f / 60f;
            if (b.Submersa > 0f) return;
            // On surfacing, if the target is still in the world, the walrus tries a spot 3.2 m
            // behind where the player faces, searching for ground from 3 m above the player. With
            // no ground or no room there, it stays where it dived.
            if (b.AlvoId >= 0 && w.Players.TryGetValue(b.AlvoId, out var pj))
            {
                var corta = new Vector3(MathF.Sin(pj.FacingYaw + MathF.PI), 0f, MathF.Cos(pj.FacingYaw + MathF.PI));
                Vector3 onde = pj.Position + corta * SaidaDaMorsa;
                float yonde = Combate.ChaoPerto(w, new Vector3(onde.X, pj.Position.Y + 3f, onde.Z), out bool fure, 8f);
                if (yonde > float.MinValue && (fure || yonde > 0.35f))
                    if (Combate.CabeUmCorpo(w, new Vector3(onde.X, yonde, onde.Z), 1.2f, 0))
                    {
                        b.Pos = new Vector3(onde.X, yonde, onde.Z);
                        // It faces the player on arrival.
                        b.Yaw = MathF.Atan2(pj.Position.X - onde.X, pj.Position.Z - onde.Z);
                    }
            }
            // A wait of at least 7 s before the next dive is set whether or not the reposition
            // worked.
            b.Cooldown = MathF.Max(b.Cooldown, 7f);
            return;
        }
        // A dive needs an active chase with a target, an elapsed cooldown and a horizontal
        // distance of 6..34 m.
        if (b.Estado != EstadoBicho.Persegue || b.AlvoId < 0) return;
        if (b.Cooldown > 0f) return;
        if (!w.Players.TryGetValue(b.AlvoId, out var p)) return;
        float dx = b.Pos.X - p.Position.X, dz = b.Pos.Z - p.Position.Z;
        float d = MathF.Sqrt(dx * dx + dz * dz);
        if (d < 6f || d > 34f) return;
        b.Submersa = TempoSubmersa;
    }

    /// <summary>
    /// Wakes a sleeping creature straight into a chase with a full anger timer; the target is left
    /// to TickBicho's nearest-player search.
    /// </summary>
    public static void Levanta(SimWorld w, Bicho b)
    {
        b.Adormecido = false;
        b.Estado = EstadoBicho.Persegue;
        b.Bravo = TempoBravo;
        b.Timer = 0f;
        w.Toca(IdSom.ChefeMorre, b.Pos, 15, 1f);
    }

    /// <summary>
    /// Wakes every sleeping, living Rochoso within 15 m horizontally of the point, at any height.
    /// </summary>
    public static void AcordaOsRochosos(SimWorld w, Vector3 onde)
    {
        foreach (var b in w.Bichos)
        {
            if (b.Tipo != TipoBicho.Rochoso || !b.Adormecido || b.Estado == EstadoBicho.Morto) continue;
            float dx = b.Pos.X - onde.X, dz = b.Pos.Z - onde.Z;
            if (dx * dx + dz * dz > OuvidoDoRochoso * OuvidoDoRochoso) continue;
            Levanta(w, b);
        }
    }

    public static void Machuca(SimWorld w, Bicho b, float dano, bool crit, int deQuemId)
    {
        if (b.Estado == EstadoBicho.Morto) return;
        // A broken creature takes 1.9× damage.
        float mult = b.Estado == EstadoBicho.Quebrado ? 1.9f : 1f;
        if (b.Tipo == TipoBicho.Escaravelho && w.Players.TryGetValue(deQuemId, out var pj))
        {
            // Beetle shell: a blow from a player in its front half (a positive dot with its
            // facing) does no damage. It raises a zero-damage event and a short stagger, yet still
            // angers the beetle and locks it on the attacker. A non-player attacker, or one within
            // 0.1 m horizontally, skips this check.
            var de = new Vector3(pj.Position.X - b.Pos.X, 0f, pj.Position.Z - b.Pos.Z);
            if (de.LengthSquared() > 0.01f)
            {
                var parOndeOlha = new Vector3(MathF.Sin(b.Yaw), 0f, MathF.Cos(b.Yaw));
                if (Vector3.Dot(Vector3.Normalize(de), parOndeOlha) > 0f)
                {
                    b.Hurt = MeiaViagemDoPe;
                    w.Danos.Add(new EventoDano(new Vector3(b.Pos.X, b.Pos.Y + 0.7f, b.Pos.Z), 0f, false, false, false));
                    w.Toca(IdSom.AcertoEmMadeira, b.Pos, 0, 1f);
                    b.Bravo = TempoBravo;
                    b.AlvoId = deQuemId;
                    if (b.Estado != EstadoBicho.Quebrado) { b.Estado = EstadoBicho.Persegue; b.Timer = 0f; }
                    return;
                }
            }
        }
        // Armor from the creature's attributes reduces the raw damage first, and Marujada.Sofrido
        // then gives the amount that counts.
        float efetivo = Marujada.Sofrido(w, deQuemId, b.Pos,
            Ficha.DanoDepoisDaArmadura(dano * mult, Ficha.Armadura(in b.Atrib)));
        b.Vida -= efetivo;
        b.Hurt = 0.3f;
        if (EhMitica(b.Tipo) && b.Estado != EstadoBicho.Quebrado)
        {
            // Posture is filled on the first hit if it is still 0.
            if (b.PosturaMax <= 0f) { b.PosturaMax = PosturaMax(b); b.Postura = b.PosturaMax; }
            b.Postura -= efetivo;                        // a postura cai junto com a vida
            // When posture runs out the creature breaks; Cooldown then serves as the 3.4 s break
            // timer that TickBicho counts down.
            if (b.Postura <= 0f)
            {
                b.Postura = 0f;
                b.Estado = EstadoBicho.Quebrado;
                b.Timer = 0f;
                b.Cooldown = QuebraDura;                 // o cooldown é o tempo do break
            }
        }
        b.Bravo = TempoBravo;
        b.AlvoId = deQuemId;
        // A hit on a herd leader sends every living member of its herd after the attacker; members
        // already chasing or broken keep their state and timer.
        if (b.Lider && b.Bando != 0)
            foreach (var irmao in w.Bichos)
            {
                if (ReferenceEquals(irmao, b) || irmao.Bando != b.Bando || irmao.Estado == EstadoBicho.Morto) continue;
                irmao.AlvoId = deQuemId;
                irmao.Bravo = TempoBravo;
                if (irmao.Estado is not (EstadoBicho.Persegue or EstadoBicho.Quebrado)) { irmao.Estado = EstadoBicho.Persegue; irmao.Timer = 0f; }
            }
        // Fighting species turn on the attacker and others flee; a broken creature stays broken.
        if (b.Estado != EstadoBicho.Quebrado) { b.Estado = Da(b.Tipo).Briga ? EstadoBicho.Persegue : EstadoBicho.Foge; b.Timer = 0f; }
        w.Danos.Add(new EventoDano(new Vector3(b.Pos.X, b.Pos.Y + 0.9f, b.Pos.Z), efetivo, crit, false, b.Vida <= 0f));
        w.Toca(IdSom.AcertoEmCarne, b.Pos, 0, 1f);
        w.Toca(IdSom.BichoDor, b.Pos, (byte)b.Tipo, 1f);
        // Everything below runs once, on the hit that takes life to zero or below, since later
        // hits stop at the dead check.
        if (b.Vida > 0f) return;

        b.Estado = EstadoBicho.Morto;
        if (b.Tipo == TipoBicho.Escaravelho) Chefes.CaiUmaPlaca(w, b.Pos);
        w.Mortes.Add(new EventoMorte(b.Pos, b.Yaw, QuemMorreu.Bicho, (int)b.Tipo, 1f));
        w.Toca(IdSom.BichoMorre, b.Pos, (byte)b.Tipo, 1f);
        // Respawn is scheduled from the current tick; TickBicho also waits until players are away
        // from home.
        b.RespawnAtTick = w.Tick + RespawnTicks;

        var d = Da(b.Tipo);
        // Leaders drop twice the meat and hide.
        int mult2 = b.Lider ? 2 : 1;
        if (b.Tipo == TipoBicho.Rochoso)
        {
            // The Rochoso's extra drop count, 6..10, comes from a generator on its own seed, so it
            // is the same each time that creature dies.
            var rng = new Rng(b.Seed ^ 330826);
            Queda.Espalha(w, new Vector3(b.Pos.X, b.Pos.Y + 0.5f, b.Pos.Z),
                TipoItem.Recurso, 1, (int)(6u + rng.Next() % 5u), b.Seed, default, null);
        }
        if (d.CarneQtd > 0)
            Queda.Espalha(w, new Vector3(b.Pos.X, b.Pos.Y + 0.5f, b.Pos.Z),
                TipoItem.Comida, (int)d.Carne, d.CarneQtd * mult2, b.Seed, default, null);
        // Hide grade follows GrauDoCouroDe, so endemics drop better hide at higher levels.
        if (d.CouroQtd > 0)
            Queda.Espalha(w, new Vector3(b.Pos.X, b.Pos.Y + 0.5f, b.Pos.Z),
                TipoItem.Recurso, GrausDeMaterial.Sub(TipoRecurso.CouroCru, GrauDoCouroDe(b)),
                d.CouroQtd * mult2, b.Seed + 1, default, null);
        // Seed offsets +1 and +2 give the hide and the jewel a scatter different from the meat's.
        if (JoiaDa(b.Tipo) is { } joia)
            Queda.Espalha(w, new Vector3(b.Pos.X, b.Pos.Y + 0.5f, b.Pos.Z),
                TipoItem.Recurso, (int)joia, 1, b.Seed + 2, default, null);
        if (w.Players.TryGetValue(deQuemId, out var caca))
        {
            // Experience is 8 plus 4 per level, so a level-30 kill gives 128; it is credited only
            // when deQuemId is a player in w.Players.
            caca.Xp += 8 + b.Nivel * 4;
            caca.SubiuDeNivel += Ficha.Reavalia(caca);
            caca.BichosAbatidos++;
        }
    }

    public static void Tick(SimWorld w)
    {
        foreach (var b in w.Bichos)
        {
            // When Combate.Desperto returns false for the home with a 78 m radius, the creature is
            // skipped this tick, respawn timer and decay included, though Separa below still
            // pushes it.
            b.Dormindo = !Combate.Desperto(w, b.Home, 78f);
            if (b.Dormindo) continue;
            TickBicho(w, b);
        }
        // Separation runs after every creature has moved, so it pushes final positions.
        Separa(w);
    }

    /// <summary>Empurra os corpos que se sobrepõem: bichos entre si e bichos e jogadores.</summary>
    private static void Separa(SimWorld w)
    {
        var vivos = w.Bichos;
        for (int i = 0; i < vivos.Count; i++)
        {
            var a = vivos[i];
            if (a.Estado == EstadoBicho.Morto) continue;
            for (int j = i + 1; j < vivos.Count; j++)
            {
                var o = vivos[j];
                if (o.Estado == EstadoBicho.Morto) continue;
                if (MathF.Abs(a.Pos.Y - o.Pos.Y) > VooDeCombate) continue;
                float dx = o.Pos.X - a.Pos.X, dz = o.Pos.Z - a.Pos.Z;
                float dd = dx * dx + dz * dz;
                // Pairs closer than 0.84 m horizontally and within 1.4 m vertically each move half
                // the overlap apart; at 0.5 m each moves 0.17 m. Move may refuse, which leaves the
                // overlap for the next tick.
                if (dd >= 0.84f * 0.84f) continue;
                // Coincident bodies get a fixed nudge scaled by their index gap, so the direction
                // is defined and differs between pairs.
                if (dd < 1e-6f) { dx = 0.01f * (j - i); dz = 0.007f; dd = dx * dx + dz * dz; }
                float d = MathF.Sqrt(dd), cabe = (0.84f - d) * 0.5f;
                Move(w, a, -dx / d * cabe, -dz / d * cabe);
                Move(w, o, dx / d * cabe, dz / d * cabe);
            }
            foreach (var (_, p) in w.Players)
            {
                if (p.Morto) continue;
                if (MathF.Abs(a.Pos.Y - p.Position.Y) > VooDeCombate) continue;
                float dx = p.Position.X - a.Pos.X, dz = p.Position.Z - a.Pos.Z;
                float limpo = RaioBicho + SimConfig.PlayerRadius;
                float dd = dx * dx + dz * dz;
                if (dd >= limpo * limpo) continue;
                if (dd < 1e-6f) { dx = 0.01f; dz = 0.007f; dd = dx * dx + dz * dz; }
                float d = MathF.Sqrt(dd), cabe = (limpo - d) * 0.5f;
                // The player is moved directly with no collision test, while the creature goes
                // through Move.
                p.Position = new Vector3(p.Position.X + dx / d * cabe, p.Position.Y, p.Position.Z + dz / d * cabe);
                Move(w, a, -dx / d * cabe, -dz / d * cabe);
            }
        }
    }

    /// <summary>A fase do chefe sobe conforme a vida cai (um terço e dois terços); nunca desce.</summary>
    private static void AtualizaFase(Bicho b)
    {
        if (!EhMitica(b.Tipo)) return;
        float frac = b.Vida / MathF.Max(1f, VidaMax(b));
        // Life at or below 66% of max gives phase 1 and at or below 33% gives phase 2; Max(1, ...)
        // guards against a zero max life.
        int fase = frac <= 0.33f ? 2 : frac <= 0.66f ? 1 : 0;
        // The phase only rises; respawn resets it to 0.
        if (fase > b.Fase) b.Fase = fase;
    }

    /// <summary>O multiplicador do intervalo entre golpes em cada fase.</summary>
    public static float RitmoDaFase(Bicho b) => b.Fase switch
    {
        1 => 0.8f,
        2 => 0.62f,
        _ => 1f,
    };

    private static void TickBicho(SimWorld w, Bicho b)
    {
        // A sleeping Rochoso only listens: a living player within 4.5 m horizontally and 3 m
        // vertically wakes it. Otherwise the tick ends here, so it neither falls nor moves.
        if (b.Tipo == TipoBicho.Rochoso && b.Adormecido && b.Estado != EstadoBicho.Morto)
        {
            foreach (var (_, p) in w.Players)
            {
                if (p.Morto) continue;
                float dx = p.Position.X - b.Pos.X, dz = p.Position.Z - b.Pos.Z;
                if (MathF.Abs(p.Position.Y - b.Pos.Y) > AlturaDoBote) continue;
                if (dx * dx + dz * dz > BoteDoRochoso * BoteDoRochoso) continue;
                Levanta(w, b);
                break;
            }
            if (b.Adormecido) return;
        }
        if (b.Tipo == TipoBicho.Morsa) TickDaMorsa(w, b);
        if (EhMitica(b.Tipo) && b.Estado != EstadoBicho.Morto)
        {
            // Same first-use fill of the posture pool as in Machuca.
            if (b.PosturaMax <= 0f) { b.PosturaMax = PosturaMax(b); b.Postura = b.PosturaMax; }
            if (b.Estado == EstadoBicho.Quebrado)
            {
                // While broken the creature only counts down the break and the stagger, and
                // returns before gravity and movement. At zero it resumes the chase with full
                // posture.
                b.Cooldown -= 1f / 60f;
                b.Hurt = MathF.Max(0f, b.Hurt - 1f / 60f);
                if (b.Cooldown > 0f) return;
                b.Estado = EstadoBicho.Persegue;
                b.Postura = b.PosturaMax;
                b.Timer = 0f;
            }
            else if (b.Hurt <= 0f && b.Postura < b.PosturaMax)
            {
                // Posture regains 0.15 a tick, 9 a second, only while the creature is not
                // staggered.
                b.Postura = MathF.Min(b.PosturaMax, b.Postura + 0.15f);
            }
            AtualizaFase(b);
        }
        if (b.Estado == EstadoBicho.Morto)
        {
            // A dead creature revives at home only after its respawn tick and while no player is
            // within RespawnLongeM of home. It comes back grazing with full life and posture, no
            // target and phase 0.
            if (w.Tick < b.RespawnAtTick) return;
            foreach (var (_, p) in w.Players)
                if (Vector3.DistanceSquared(p.Position, b.Home) < SimConfig.RespawnLongeM * SimConfig.RespawnLongeM) return;
            b.Vida = VidaMax(b);
            b.Estado = EstadoBicho.Pasta;
            b.Pos = b.Home;
            b.Bravo = 0f;
            b.Hurt = 0f;
            b.AlvoId = -1;
            b.PosturaMax = PosturaMax(b);
            b.Postura = b.PosturaMax;
            b.Fase = 0;
            return;
        }
        // Timers drop by one tick each.
        b.Hurt = MathF.Max(0f, b.Hurt - 1f / 60f);
        b.Cooldown = MathF.Max(0f, b.Cooldown - 1f / 60f);
        // Speed decays 14% a tick, so it fades once the creature stops moving.
        b.Velocidade *= 0.86f;
        b.Bravo = MathF.Max(0f, b.Bravo - 1f / 60f);
        var f = Da(b.Tipo);
        // A target that died is dropped along with the anger, so the search below may pick anyone.
        if (b.AlvoId >= 0 && w.Players.TryGetValue(b.AlvoId, out var antigo) && antigo.Morto)
        {
            b.AlvoId = -1;
            b.Bravo = 0f;
        }

        PlayerState? alvo = null;
        float dist = float.MaxValue;
        foreach (var (id, p) in w.Players)
        {
            if (p.Morto) continue;
            float dx = p.Position.X - b.Pos.X, dz = p.Position.Z - b.Pos.Z;
            float d = MathF.Sqrt(dx * dx + dz * dz);
            // Picks the nearest living player by horizontal distance. While a target id is locked,
            // only that player qualifies, so alvo is null if that id is not in w.Players.
            if (d < dist && (b.AlvoId < 0 || b.AlvoId == id))
            {
                dist = d;
                alvo = p;
            }
        }

        if (Voa(b.Tipo))
        {
            // A chasing flyer is told to leave cover when its target is not under rock. Altitude
            // steers toward the target, or toward home when there is none.
            bool querSair = alvo != null && b.Estado == EstadoBicho.Persegue && !SobRocha(w, alvo.Position);
            Altitude(w, b, dist, querSair, alvo != null ? alvo.Position : b.Home);
        }
        else
        {
            Cai(w, b);
        }

        switch (b.Estado)
        {
            case EstadoBicho.Pasta:
            {
                // Aggression needs the player inside Aggro horizontally and within 6 m vertically;
                // for flyers the vertical window is Aggro as well.
                float janela = Voa(b.Tipo) ? f.Aggro : 6f;
                if (alvo != null && f.Agressivo && dist < f.Aggro && MathF.Abs(alvo.Position.Y - b.Pos.Y) < janela)
                {
                    b.Estado = EstadoBicho.Persegue;
                    b.AlvoId = alvo.Id;
                    b.Bravo = TempoBravo;
                    b.Timer = 0f;
                    return;
                }
                // Otherwise a player within 3.5 m sends the creature fleeing for 1.2 s.
                if (alvo != null && dist < 3.5f)
                {
                    b.Estado = EstadoBicho.Foge;
                    b.Timer = 1.2f;
                    return;
                }
                Pasta(w, b);
                return;
            }
            case EstadoBicho.Foge:
            {
                b.Timer -= 1f / 60f;
                // Fleeing ends when the target is gone, or when timer and anger have both run out
                // and the player is beyond 8 m; a creature that is still angry keeps running.
                if (alvo == null || b.Timer <= 0f && b.Bravo <= 0f && dist > 8f)
                {
                    b.Estado = EstadoBicho.Pasta;
                    b.AlvoId = -1;
                    return;
                }
                // The flee point is the player's position mirrored through the creature, so it
                // runs straight away at 1.15× top speed.
                var longe = new Vector3(b.Pos.X * 2f - alvo.Position.X, b.Pos.Y, b.Pos.Z * 2f - alvo.Position.Z);
                b.Yaw = MathF.Atan2(b.Pos.X - alvo.Position.X, b.Pos.Z - alvo.Position.Z);
                Anda(w, b, longe, f.Vel * 1.15f);
                return;
            }
            case EstadoBicho.Persegue:
            {
                // The chase is dropped when the target is gone, anger runs out or the player gets
                // beyond twice the aggro range.
                if (alvo == null || b.Bravo <= 0f || dist > f.Aggro * 2f)
                {
                    b.Estado = EstadoBicho.Pasta;
                    b.AlvoId = -1;
                    return;
                }
                Encara(b, alvo.Position.X, alvo.Position.Z);
                // Attack reach is the largest of the base reach and each move's reach.
                float alcance = f.Alcance;
                foreach (var g in Repertorio(b.Tipo))
                    alcance = MathF.Max(alcance, f.Alcance * AlcanceDoGolpe(g));
                bool voando = Voa(b.Tipo) && b.Voando;
                float dy = alvo.Position.Y - b.Pos.Y;
                float dist3 = MathF.Sqrt(dist * dist + dy * dy);
                // A flyer must be out of flight, which Altitude brings about near the target,
                // before an attack can start; the distance here includes height.
                if (!voando && dist3 < alcance && b.Cooldown <= 0f)
                {
                    // The move is drawn from a generator seeded by the creature and the tick, so
                    // the choice is reproducible.
                    var rng = new Rng(b.Seed ^ (int)(w.Tick * 2654435761L));
                    b.Golpe = EscolheGolpe(b, alvo, dist, f.Alcance, ref rng);
                    b.Estado = EstadoBicho.Ataca;
                    b.Timer = 0f;
                    return;
                }
                // A staggered creature holds still; otherwise it closes in while beyond 90% of the
                // base reach.
                if (b.Hurt <= 0f && dist > f.Alcance * 0.9f)
                    Anda(w, b, AlvoDeVoo(w, b, alvo.Position), f.Vel);
                break;
            }
            case EstadoBicho.Ataca:
            {
                float antes = b.Timer;
                b.Timer += 1f / 60f;
                Golpe g = b.Golpe;
                // Golpe.Nenhum uses a 0.35 s telegraph, a near-zero active window and a 0.35 s
                // recovery.
                float tele = g == Golpe.Nenhum ? 0.35f : TelegrafoDoGolpe(g);
                float ativo = g == Golpe.Nenhum ? 0.001f : AtivoDoGolpe(g);
                float recupera = g == Golpe.Nenhum ? 0.35f : RecuperacaoDoGolpe(g);
                // The creature tracks the target only during the telegraph; once the move is
                // active its facing is fixed.
                if (alvo != null && antes < tele) Encara(b, alvo.Position.X, alvo.Position.Z);
                if (b.Timer > tele && antes < tele + ativo && alvo != null)
                {
                    if (g == Golpe.Baforada)
                    {
                        float de = antes - tele, ate = b.Timer - tele;
                        int pulsoAntes = (int)MathF.Floor(de / PulsoDaBaforada);
                        int pulsoAgora = (int)MathF.Floor(ate / PulsoDaBaforada);
                        // Baforada hits on the first active tick and each time the active time
                        // crosses a 0.22 s boundary, about six pulses over its 1.3 s.
                        if (de < 0f || pulsoAgora > pulsoAntes) ResolveGolpe(w, b, alvo, in f, g);
                    }
                    else if (antes <= tele)
                    {
                        // Other moves hit once, on the tick that crosses the end of the telegraph.
                        ResolveGolpe(w, b, alvo, in f, g);
                    }
                }
                // After recovery the creature goes back to the chase with a 1.4 s cooldown, cut to
                // 1.12 s in phase 1 and about 0.87 s in phase 2.
                if (b.Timer >= tele + ativo + recupera)
                {
                    b.Estado = EstadoBicho.Persegue;
                    b.Timer = 0f;
                    b.Golpe = Golpe.Nenhum;
                    b.Cooldown = 1.4f * RitmoDaFase(b);
                }
                break;
            }
            default:
                return;
        }
    }

    /// <summary>
    /// The move a creature starts at this horizontal distance: one of its species' moves whose
    /// reach covers the target in 3D, as ResolveGolpe checks it, drawn evenly from rng.
    /// Golpe.Nenhum, the plain bite, for a species with no moves.
    /// </summary>
    private static Golpe EscolheGolpe(Bicho b, PlayerState alvo, float dist, float alcance, ref Rng rng)
    {
        float dy = alvo.Position.Y - b.Pos.Y;
        float dist3 = MathF.Sqrt(dist * dist + dy * dy);
        var cabem = Array.FindAll(Repertorio(b.Tipo), g => alcance * AlcanceDoGolpe(g) >= dist3);
        return cabem.Length == 0 ? Golpe.Nenhum : cabem[rng.Int(0, cabem.Length)];
    }

    /// <summary>Aplica o golpe ao alvo se ele estiver no alcance e no cone do golpe.</summary>
    private static void ResolveGolpe(SimWorld w, Bicho b, PlayerState alvo, in FichaBicho f, Golpe golpe)
    {
        float dx = alvo.Position.X - b.Pos.X, dz = alvo.Position.Z - b.Pos.Z;
        float dy = alvo.Position.Y - b.Pos.Y;
        float d = MathF.Sqrt(dx * dx + dz * dz);
        // A player directly above or below the creature is skipped, which keeps the division by d
        // defined.
        if (d < 0.001f) return;
        float alcance = f.Alcance * (golpe == Golpe.Nenhum ? 1.3f : AlcanceDoGolpe(golpe));
        // Reach is checked in 3D, so height counts against it.
        if (MathF.Sqrt(d * d + dy * dy) > alcance) return;
        if (golpe != Golpe.Nenhum)
        {
            float fx = MathF.Sin(b.Yaw), fz = MathF.Cos(b.Yaw);
            // The cone value is the largest angle allowed between the facing and the direction to
            // the target: Cuspe accepts up to 0.3 rad and Varredura up to 1.35 rad.
            if ((fx * dx + fz * dz) / d < MathF.Cos(ConeDoGolpe(golpe))) return;
        }
        // Each point of Destreza adds 2% to the base damage before the move's factor.
        float dano = f.Dano * (1f + b.Atrib.Destreza * 0.02f) * (golpe == Golpe.Nenhum ? 1f : DanoDoGolpe(golpe));
        var dir = new Vector3(dx / d, 0f, dz / d);
        Combate.MachucaJogador(w, alvo, dano, false, dir);
        float atordoa = golpe == Golpe.Nenhum ? 0f : AtordoaDoGolpe(golpe);
        if (atordoa > 0f)
        {
            var olha = new Vector3(MathF.Sin(alvo.FacingYaw), 0f, MathF.Cos(alvo.FacingYaw));
            // A player who blocks while facing the creature keeps only 35% of the stun, and a new
            // stun never shortens one already running.
            if (alvo.Bloqueando && Vector3.Dot(olha, -dir) > 0.2f) atordoa *= 0.35f;
            alvo.StunTempo = MathF.Max(alvo.StunTempo, atordoa);
        }
    }

    /// <summary>Passeia em volta de casa, trocando de destino a cada 300 ticks.</summary>
    private static void Pasta(SimWorld w, Bicho b)
    {
        // A hash of the seed and the 300-tick bucket picks a wander goal that stays fixed for 5 s
        // and changes with the next bucket.
        uint h = (uint)(b.Seed ^ w.Tick / 300 * 2654435761L);
        h ^= h << 13;
        h ^= h >> 17;
        h ^= h << 5;
        // One bucket in four, where the low two bits are zero, is a rest.
        if ((h & 3u) == 0u) return;
        // Ten bits give the angle and eight bits the distance, up to 5 m from home.
        float ang = (h >> 8 & 1023u) / 1024f * MathF.Tau;
        float raio = (h >> 18 & 255u) / 255f * 5f;
        Vector3 ate = b.Home + new Vector3(MathF.Sin(ang) * raio, 0f, MathF.Cos(ang) * raio);
        float dx = ate.X - b.Pos.X, dz = ate.Z - b.Pos.Z;
        // Within about 0.63 m of the goal it stops.
        if (dx * dx + dz * dz < 0.4f) return;
        b.Yaw = MathF.Atan2(dx, dz);
        Anda(w, b, ate, 1.1f);
    }

    private static void Anda(SimWorld w, Bicho b, Vector3 ate, float vel)
    {
        float dx = ate.X - b.Pos.X, dz = ate.Z - b.Pos.Z;
        float d = MathF.Sqrt(dx * dx + dz * dz);
        if (d < 0.01f) return;
        // One tick's step toward the goal at the given speed.
        float px = dx / d * vel * (1f / 60f);
        float pz = dz / d * vel * (1f / 60f);
        Vector3 antes = b.Pos;
        if (Voa(b.Tipo))
        {
            Planeia(w, b, px, pz);
            return;
        }
        // If the full step is blocked, each axis is tried alone, so creatures slide along walls
        // instead of stopping.
        if (Move(w, b, px, pz) || Move(w, b, px, 0f) || Move(w, b, 0f, pz))
        {
            float andou = Vector3.Distance(antes, b.Pos);
            // Speed and stride phase are updated only when a move succeeds, so a blocked
            // creature's speed fades through the per-tick damping.
            b.Velocidade = andou / (1f / 60f);
            b.Passada += andou * PassoPorMetro(b.Tipo, b.Seed, b.Velocidade);
        }
    }

    private static bool Move(SimWorld w, Bicho b, float dx, float dz)
    {
        if (dx == 0f && dz == 0f) return false;
        float x = b.Pos.X + dx, z = b.Pos.Z + dz;
        // Ground is searched within 3.2 m of the current height. A step of more than 2.2 m up or
        // down, no standing room or nearby solids refuse the move.
        float chao = Combate.ChaoPerto(w, new Vector3(x, b.Pos.Y, z), out bool fure, 3.2f);
        if (chao <= float.MinValue) return false;
        if (!fure && chao <= 0.35f) return false;
        float degrau = chao - b.Pos.Y;
        if (degrau > 2.2f || degrau < -2.2f) return false;
        if (!Combate.CabeDePe(w, new Vector3(x, chao, z), 4, 1.2f)) return false;
        if (!Combate.LivreDeSolidos(w, new Vector3(x, chao, z), 0.4f, 1.1f, 0.35f)) return false;
        // Stepping up lands on the new ground at once; stepping down keeps the height so Cai lets
        // the creature fall.
        b.Pos = new Vector3(x, degrau >= 0f ? chao : b.Pos.Y, z);
        return true;
    }

    /// <summary>Sobe ou desce quem voa: rente ao chão quando ataca ou está perto, acima do teto no resto.</summary>
    private static void Altitude(SimWorld w, Bicho b, float dist, bool querSair, Vector3 destino)
    {
        // Ground under a flyer is searched 120 m deep; with none found, the current height is the
        // base.
        float chao = Combate.ChaoPerto(w, b.Pos, out _, 120f);
        float base_ = chao > float.MinValue ? MathF.Max(chao, 0.35f) : b.Pos.Y;
        float teto = base_;
        // The ceiling is the highest TetoRealAt among four samples along the line to the
        // destination, at 25%, 50%, 75% and 100%, and it is never below the base.
        for (int i = 1; i <= 4; i++)
        {
            float k = i / 4f;
            float x = b.Pos.X + (destino.X - b.Pos.X) * k;
            float z = b.Pos.Z + (destino.Z - b.Pos.Z) * k;
            float t = w.TetoRealAt(x, z);
            if (t > teto) teto = t;
        }
        var f = Da(b.Tipo);
        float alcance = f.Alcance;
        foreach (var g in Repertorio(b.Tipo))
            alcance = MathF.Max(alcance, f.Alcance * AlcanceDoGolpe(g));
        // Flyers drop to the base while attacking or within 95% of their widest reach; otherwise
        // they cruise AlturaDeVoo above the ceiling, 9 m for the dragon.
        float alvo = b.Estado == EstadoBicho.Ataca || dist <= alcance * 0.95f ? base_ : teto + AlturaDeVoo(b.Tipo);
        // When told to leave cover while under rock, the flyer aims 5 m above the roof directly
        // overhead.
        if (querSair && SobRocha(w, b.Pos))
        {
            float acima = w.TetoRealAt(b.Pos.X, b.Pos.Z);
            if (acima > float.MinValue) alvo = acima + 5f;
        }
        // Height changes by at most 5.5 m/s, about 0.092 m a tick.
        float passo = SubidaDeVoo / 60f;
        float y = b.Pos.Y + System.Math.Clamp(alvo - b.Pos.Y, -passo, passo);
        // If the new height would put the body inside a solid, the descent is cancelled; rising
        // still goes ahead.
        if (w.SolidoEm(new Vector3(b.Pos.X, y + 0.2f, b.Pos.Z))) y = MathF.Max(y, b.Pos.Y);
        b.Pos = new Vector3(b.Pos.X, y, b.Pos.Z);
        b.VelY = 0f;
        // Voando holds more than 0.35 m above the base, and TickBicho blocks new attacks while it
        // is set.
        b.Voando = b.Pos.Y > base_ + 0.35f;
    }

    /// <summary>
    /// Under rock means the real ceiling is more than 2 m above the point.
    /// </summary>
    private static bool SobRocha(SimWorld w, Vector3 p) => w.TetoRealAt(p.X, p.Z) > p.Y + 2f;

    private static Vector3 AlvoDeVoo(SimWorld w, Bicho b, Vector3 destino) => destino;

    private static bool CabeVoando(SimWorld w, Bicho b, float nx, float nz)
    {
        float altura = Da(b.Tipo).Altura;
        // Room is tested at 0.3 m above the feet and at mid-body, plus a clearance test around the
        // feet.
        if (w.SolidoEm(new Vector3(nx, b.Pos.Y + 0.3f, nz)) || w.SolidoEm(new Vector3(nx, b.Pos.Y + altura * 0.5f, nz)))
            return false;
        return Combate.LivreDeSolidos(w, new Vector3(nx, b.Pos.Y, nz), 0.6f, 1.4f, 0.35f);
    }

    /// <summary>Anda no ar; se tudo estiver bloqueado, sobe.</summary>
    private static void Planeia(SimWorld w, Bicho b, float px, float pz)
    {
        float x = b.Pos.X + px, z = b.Pos.Z + pz;
        if (!CabeVoando(w, b, x, z))
        {
            // A blocked diagonal slides along one axis; if both axes are blocked, the flyer climbs
            // one tick's worth instead of moving.
            if (CabeVoando(w, b, b.Pos.X + px, b.Pos.Z)) z = b.Pos.Z;
            else if (CabeVoando(w, b, b.Pos.X, b.Pos.Z + pz)) x = b.Pos.X;
            else
            {
                b.Pos = new Vector3(b.Pos.X, b.Pos.Y + SubidaDeVoo / 60f, b.Pos.Z);
                return;
            }
        }
        Vector3 antes = b.Pos;
        b.Pos = new Vector3(x, b.Pos.Y, z);
        // Speed comes from the actual move; stride phase is not advanced for flyers.
        b.Velocidade = Vector3.Distance(antes, b.Pos) / (1f / 60f);
    }

    /// <summary>A gravidade de quem anda no chão.</summary>
    private static void Cai(SimWorld w, Bicho b)
    {
        // Ground is searched within 14 m; with none found, the creature neither falls nor is
        // snapped.
        float chao = Combate.ChaoPerto(w, b.Pos, out _, 14f);
        if (chao <= float.MinValue) return;
        // Within 2 cm of the ground or below it, the creature is snapped onto the ground and its
        // vertical speed cleared.
        if (b.Pos.Y <= chao + 0.02f)
        {
            if (b.Pos.Y < chao) b.Pos = new Vector3(b.Pos.X, chao, b.Pos.Z);
            b.VelY = 0f;
            return;
        }
        // Otherwise gravity builds up each tick and the fall stops at the ground.
        b.VelY -= SimConfig.Gravity * (1f / 60f);
        float y = b.Pos.Y + b.VelY * (1f / 60f);
        if (y <= chao)
        {
            y = chao;
            b.VelY = 0f;
        }
        b.Pos = new Vector3(b.Pos.X, y, b.Pos.Z);
    }
}
