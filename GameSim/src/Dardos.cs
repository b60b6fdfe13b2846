/*
 * Advances magic projectiles each tick, resolves what they hit, then ages the slowing puddles that
 * landed balls leave behind. A projectile with a negative DonoId is hostile and tests only living
 * players and terrain. Any other is tested in order against bosses, creatures, skeletons (darts
 * only) and terrain, and it stops at the first hit. Each hit removal goes through Estoura, which
 * queues an impact into ImpactosMagia. A ball that stops on terrain or ground also adds a Poca.
 * Both lists are walked backwards so RemoveAt never skips the next element.
 */
using System.Numerics;

namespace GameSim;

public static class Dardos
{
    public static void Tick(SimWorld w)
    {
        // Darts run first, so a puddle created this tick already slows skeletons in the TickPocas
        // pass that follows.
        TickDardos(w);
        TickPocas(w);
    }

    /// <summary>
    /// Queues the impact at the current position, carrying the DeixaPoca flag along with it.
    /// </summary>
    private static void Estoura(SimWorld w, ProjetilMagico d) =>
        w.ImpactosMagia.Add(new ImpactoMagico(d.Pos, d.DeixaPoca));

    // A poça no chão: ocupa um raio e dura segundos. Esqueleto que pisa perde velocidade.
    private static void TickPocas(SimWorld w)
    {
        for (int i = w.Pocas.Count - 1; i >= 0; i--)
        {
            var p = w.Pocas[i];
            // Expiry is checked before any effect, so on the tick equal to MorreNoTick the puddle
            // no longer slows anything.
            if (w.Tick >= p.MorreNoTick) { w.Pocas.RemoveAt(i); continue; }
            foreach (var e in w.Esqueletos)
            {
                if (e.Estado == EstadoEsq.Morto) continue;
                float dx = e.Pos.X - p.Pos.X, dz = e.Pos.Z - p.Pos.Z;
                // This is a horizontal circle test on squared distances; height is checked
                // separately below.
                if (dx * dx + dz * dz > p.Raio * p.Raio) continue;
                if (MathF.Abs(e.Pos.Y - p.Pos.Y) > 2f) continue;     // andar certo do poço: outro andar não molha
                // Max keeps any stronger slow already set, and overlapping puddles don't stack:
                // two puddles still give 0.7.
                e.Lentidao = MathF.Max(e.Lentidao, 0.7f);
            }
        }
    }

    private static void TickDardos(SimWorld w)
    {
        for (int i = w.Dardos.Count - 1; i >= 0; i--)
        {
            var d = w.Dardos[i];
            if (w.Tick >= d.MorreNoTick) { w.Dardos.RemoveAt(i); continue; }

            // Ant keeps the pre-move position, which is where a landing ball places its puddle
            // instead of at the point past the hit.
            d.Ant = d.Pos;
            // Velocity is updated before position, and only balls feel gravity, at 0.45 of the
            // world value; darts fly straight.
            if (d.DeixaPoca) d.Vel.Y -= SimConfig.Gravity * 0.45f * SimConfig.Dt;   // bola é mais pesada que dardo
            d.Pos += d.Vel * SimConfig.Dt;

            bool acabou = false;
            if (d.DonoId < 0)
            {
                // INIMIGO: só o jogador está na mira - machuca quem encostar, fora isso o terreno para.
                foreach (var p in w.Players.Values)
                {
                    if (p.Morto) continue;
                    float dx = p.Position.X - d.Pos.X, dz = p.Position.Z - d.Pos.Z;
                    // A hit needs 0.75 horizontally and vertical distance within 1.2 of a point
                    // 0.9 above the feet, so dart Y from Position.Y - 0.3 to Position.Y + 2.1.
                    if (dx * dx + dz * dz > 0.75f * 0.75f) continue;
                    if (MathF.Abs(d.Pos.Y - (p.Position.Y + 0.9f)) > 1.2f) continue;
                    // The 0.001 floor avoids dividing by zero when the dart sits exactly over the
                    // player; knockback is flat, from dart toward player.
                    float l = MathF.Max(0.001f, MathF.Sqrt(dx * dx + dz * dz));
                    Combate.MachucaJogador(w, p, d.Dano, false, new Vector3(dx / l, 0f, dz / l));
                    acabou = true;
                    break;
                }
                if (!acabou) acabou = Combate.ProjetilBateu(w, d.Pos);
                if (acabou) { Estoura(w, d); w.Dardos.RemoveAt(i); }
                // Hostile projectiles end their tick here and never reach the boss, creature or
                // skeleton checks.
                continue;
            }

            // O CHEFE é parede pro tiro do jogador.
            if (d.DonoId >= 0)
                foreach (var ch in w.Chefes)
                {
                    if (ch.Estado == EstadoChefe.Morto) continue;
                    // The boss hit cylinder scales with the type's Escala: Escala 2 gives radius
                    // 0.84, with height from Pos.Y up to Pos.Y + 2.6.
                    float hr = Chefes.Da(ch.Tipo).Escala * 0.42f;
                    float dx = ch.Pos.X - d.Pos.X, dz = ch.Pos.Z - d.Pos.Z;
                    if (dx * dx + dz * dz > hr * hr) continue;
                    if (d.Pos.Y < ch.Pos.Y || d.Pos.Y > ch.Pos.Y + 2.6f) continue;
                    Chefes.Machuca(w, ch, d.Dano, d.Critico, d.DonoId, 1.4f);
                    acabou = true; break;
                }
            if (acabou)
            {
                Estoura(w, d);
                w.Dardos.RemoveAt(i);
                continue;
            }

            // No bicho.
            foreach (var b in w.Bichos)
            {
                // The hit shape is left to Fauna.Acerta with a 0.20 margin.
                if (b.Estado == EstadoBicho.Morto || !Fauna.Acerta(b, d.Pos, 0.20f)) continue;
                Fauna.Machuca(w, b, d.Dano, d.Critico, d.DonoId);
                acabou = true;
                break;
            }
            if (acabou)
            {
                Estoura(w, d);
                w.Dardos.RemoveAt(i);
                continue;
            }

            // No esqueleto: no dardo isso é dano; na bola mágica não, ela passa e cai no chão.
            if (!d.DeixaPoca)
                foreach (var e in w.Esqueletos)
                {
                    if (e.Estado == EstadoEsq.Morto) continue;
                    float bust = e.Pos.X - d.Pos.X, bustz = e.Pos.Z - d.Pos.Z;
                    if (bust * bust + bustz * bustz > 0.55f * 0.55f) continue;
                    if (MathF.Abs(d.Pos.Y - (e.Pos.Y + 0.85f)) > 1.0f) continue;
                    // Armor reduces the damage first; then Marujada divides it by the crew scale
                    // around the skeleton when the owner is a player.
                    float danoSofrido = Marujada.Sofrido(w, d.DonoId, e.Pos,
                        Ficha.DanoDepoisDaArmadura(d.Dano, Ficha.Armadura(in e.Atrib)));
                    e.Vida -= danoSofrido; e.Hurt = 0.30f;
                    // A patrolling skeleton that gets hit switches to chasing, with its timer
                    // reset.
                    if (e.Estado == EstadoEsq.Patrulha) { e.Estado = EstadoEsq.Persegue; e.Timer = 0f; }
                    w.Danos.Add(new EventoDano(new Vector3(e.Pos.X, e.Pos.Y + 1.15f, e.Pos.Z),
                        danoSofrido, d.Critico, false, e.Vida <= 0f));
                    w.Toca(IdSom.MagiaEstoura, d.Pos, 0, 1f);
                    // Death bookkeeping (state, respawn tick, xp, kill count, level re-evaluation)
                    // runs only when the owner is found in Players.
                    if (e.Vida <= 0f && w.Players.TryGetValue(d.DonoId, out var dono))
                    {
                        e.Estado = EstadoEsq.Morto; Combate.AnunciaMorte(w, e);
                        e.RespawnAtTick = w.Tick + Combate.RespawnTicks;
                        dono.Xp += Combate.XpDe(e); dono.Abates++;
                        // abate direto tambem aplica os atributos vindos do patamar do nivel novo.
                        dono.SubiuDeNivel += Ficha.Reavalia(dono);
                    }
                    acabou = true; break;
                }
            if (acabou) { Estoura(w, d); w.Dardos.RemoveAt(i); continue; }

            // Terrain stops any projectile; a ball also stops once it is within 0.05 of GroundY.
            if (Combate.ProjetilBateu(w, d.Pos))
            { acabou = true; }
            else if (d.DeixaPoca && d.Pos.Y <= w.GroundY + 0.05f)
            { acabou = true; }   // bola magica pousou no chao: vira poca onde cai

            if (acabou)
            {
                if (d.DeixaPoca)
                    w.Pocas.Add(new Poca
                    {
                        Pos = new Vector3(d.Ant.X, d.Ant.Y, d.Ant.Z),    // no ponto de antes da batida
                        Raio = d.PocaRaio,
                        MorreNoTick = w.Tick + (int)(d.PocaDur * OceanClock.TickRate),
                        DonoId = d.DonoId,
                    });
                Estoura(w, d);
                w.Dardos.RemoveAt(i);
            }
        }
    }
}
