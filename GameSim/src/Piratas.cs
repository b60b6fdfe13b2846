using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>A tripulação de um navio pirata: estado de caça e posto.</summary>
public sealed class Tripulacao
{
    public EstadoPirata Estado;
    public Vector3 Rumo;
    public float Timer;
    public int Nascido;
    public int Semente;
    /// Cooldown do abalroamento.
    public float Impacto;
    /// Espera até o próximo pulo para o convés do alvo.
    public float ProximoPulo;
    /// Posto a que serve (0 = navio livre).
    public int Posto;
    /// Centro da patrulha do posto.
    public Vector3 PostoCentro;
    public float PostoRaio;
    /// Bordo do alvo em que o navio corre a bordada.
    public float Lado = 1f;
    public readonly List<Esqueleto> Tripulantes = new();
}

/// <summary>Navios piratas errantes: nascem, caçam, afundam.</summary>
public static class Piratas
{
    /// Nível em que os piratas aparecem no mar.
    public static int NivelMinimo => (int)SimConfig.PirataNivelMinimo;
    public const float DistanciaDeSpawn = 420f;
    /// Além desta distância do jogador, o navio some.
    public const float DistanciaDeSumir = 2000f;
    public const float Avista = 700f;
    public const float Bordada = 55f;
    public const float LongeDoPorto = 260f;
    public const int OwnerId = -100;
    public const int RecargaTicks = 300;
    public const float AlcanceDoTiro = 150f;
    public const float FogeEm = 0.7f;
    public const int Tripulacao = 3;
    public const float DistanciaDoPulo = 15f;
    public const float EntrePulos = 2.2f;
    /// Raio em que os postos perto do jogador acordam.
    public const float RaioDeAcordar = 1050f;
    public const int TicksDeVistoria = 60;

    /// Um passo dos piratas: de tempos em tempos vistoria os postos perto do jogador;
    /// cada navio pensa, navega, atira, abalroa e aborda, ou some se ficou longe.
    public static void Tick(SimWorld w, IReadOnlyDictionary<int, InputCommand> inputs)
    {
        var alvo = w.Ship;
        if (alvo != null && w.Tick % TicksDeVistoria == 0)
            CuidaDosPostos(w, alvo);

        // Iterates backwards because ships are removed from the list during the loop.
        for (var i = w.Piratas.Count - 1; i >= 0; i--)
        {
            var sh = w.Piratas[i];
            var t = sh.Pirata;
            var d = alvo != null ? DistXZ(sh.Position, alvo.Position) : float.MaxValue;
            // O navio de posto mede a distância do próprio posto ao jogador.
            if ((t.Posto != 0 && alvo != null ? DistXZ(t.PostoCentro, alvo.Position) : d) > DistanciaDeSumir
                || (alvo == null && w.Tick - t.Nascido > 10800))             // sem jogador, some depois de três minutos
            {
                Desembarca(w, sh);   // a tripulação some junto com o navio
                w.Piratas.RemoveAt(i);
                continue;
            }
            if (sh.Naufragio <= 0f)
                Pensa(w, sh, t, alvo, d);
            Sailing.Tick(w, sh, inputs);          // mesmo motor dos jogadores
            Casco.Tick(w, sh, null);
            if (!w.Piratas.Contains(sh)) continue; // afundou
            Fogos.Tick(w, sh);
            if (sh.Naufragio <= 0f && alvo != null)
            {
                Artilharia(w, sh, t, alvo, d);
                Abalroa(w, sh, t, alvo);
                Aborda(w, sh, t, alvo, d);
            }
        }
    }

    /// Distância no plano XZ.
    private static float DistXZ(Vector3 a, Vector3 b) { var v = a - b; return MathF.Sqrt(v.X * v.X + v.Z * v.Z); }

    /// Leva o ângulo para entre −π e +π.
    private static float Enrola(float a)
    {
        while (a > MathF.PI) a -= MathF.PI * 2f;
        while (a < -MathF.PI) a += MathF.PI * 2f;
        return a;
    }

    /// Convoca um navio pirata em mar aberto, a `dist` do alvo. Retorna falso se não achou mar fundo no caminho.
    public static bool Invoca(SimWorld w, ShipState alvo, float dist = 320f)
    {
        // Seeded from the tick, so two calls on the same tick try the same 12 directions.
        var r = new Rng(w.Tick * 7919 + 17);
        for (var tent = 0; tent < 12; tent++)
        {
            var ang = r.Float() * MathF.PI * 2f;
            var dir = new Vector3(MathF.Sin(ang), 0f, MathF.Cos(ang));
            var mar = true;
            // Probes every 40 m, from 40 out to `dist` + 40. Any probe on terrain above −1.65
            // rejects that direction. With `dist` 320 this is 9 probes.
            for (float d = 40f; d <= dist + 40f && mar; d += 40f)
            {
                var p = alvo.Position + dir * d;
                if (w.TerrainAt(p.X, p.Z) > -1.65f) mar = false;
            }
            if (!mar) continue;
            var pos = alvo.Position + dir * dist;
            var sh = new ShipState(ShipKind.Chalupa)
            {
                Position = new Vector3(pos.X, 0f, pos.Z),
                Yaw = MathF.Atan2(-dir.X, -dir.Z),
                Pirata = new Tripulacao { Estado = EstadoPirata.Persegue, Nascido = w.Tick, Semente = (int)r.Next() },
            };
            for (var i = 0; i < sh.Sail.Length; i++) sh.Sail[i] = 1f;
            w.Piratas.Add(sh);
            Embarca(w, sh, ref r);
            return true;
        }
        return false;
    }

    /// Faz nascer o navio de um posto perto do jogador que esteja vago e não afundado há pouco;
    /// no máximo dois piratas no mar.
    private static void CuidaDosPostos(SimWorld w, ShipState alvo)
    {
        // No outpost spawns while two pirate ships are already at sea.
        if (w.Piratas.Count >= 2) return;
        var perto = new List<PostoDePirata>();
        Postos.PertoDe(w.SementeDoMundo, alvo.Position, RaioDeAcordar, perto);
        if (perto.Count == 0) return;
        foreach (var posto in perto)
        {
            var vivo = false;
            foreach (var sh in w.Piratas)
            {
                var t = sh.Pirata;
                if (t != null && t.Posto == posto.Semente) { vivo = true; break; }
            }
            if (vivo || w.Livro.PirataAindaAfundado(posto.Semente, w.Tick)) continue;
            // At most one ship spawns per check.
            if (Nasce(w, posto)) return;
        }
    }

    /// O navio do posto, nascido em mar fundo dentro do raio do posto.
    private static bool Nasce(SimWorld w, in PostoDePirata posto)
    {
        // Seeded only from the outpost, so an outpost always tries the same 10 candidate points.
        var r = new Rng(posto.Semente ^ 631166);
        for (var t = 0; t < 10; t++)
        {
            var ang = r.Float() * MathF.PI * 2f;
            // The square root spreads the points evenly over the disc's area instead of bunching
            // them at the centre.
            var raio = posto.Raio * MathF.Sqrt(r.Float());
            var pos = new Vector3(
                posto.Centro.X + MathF.Sin(ang) * raio, 0f,
                posto.Centro.Z + MathF.Cos(ang) * raio);
            if (w.TerrainAt(pos.X, pos.Z) > -1.65f) continue;
            var sh = new ShipState(ShipKind.Chalupa)
            {
                Position = pos,
                Yaw = r.Float() * MathF.PI * 2f,
                Pirata = new Tripulacao
                {
                    Estado = EstadoPirata.Patrulha,
                    Nascido = w.Tick,
                    Semente = (int)r.Next(),
                    Posto = posto.Semente,
                    PostoCentro = posto.Centro,
                    PostoRaio = posto.Raio,
                },
            };
            for (var i = 0; i < sh.Sail.Length; i++) sh.Sail[i] = 0.5f;
            w.Piratas.Add(sh);
            Embarca(w, sh, ref r);
            return true;
        }
        return false;
    }

    /// A tripulação que o navio embarca: três esqueletos, dois espadachins e um arqueiro.
    private static void Embarca(SimWorld w, ShipState sh, ref Rng r)
    {
        // Crew level is the area level plus 2, never below 1.
        var nivel = Math.Max(1, Mundo.NivelEm(sh.Position.X, sh.Position.Z) + 2);
        for (var i = 0; i < Tripulacao; i++)
        {
            // Crew alternate sides (−, +, −) and sit at −0.45, 0 and +0.45 of the half-length. The
            // last one, at +0.45, is the archer.
            var bordo = new Vector3((i % 2 == 0 ? -1f : 1f) * (sh.HalfWid - 1.1f), 0f,
                -sh.HalfLen * 0.45f + i * (sh.HalfLen * 0.45f));
            var esq = new Esqueleto
            {
                Navio = sh,
                LocalNavio = bordo,
                Pos = sh.LocalToWorld(bordo.X, bordo.Z, 0f),
                Home = sh.Position,
                Yaw = sh.Yaw,
                Seed = (int)r.Next(),
                Faccao = Faccao.Afogados,
                Classe = i == Tripulacao - 1 ? ClasseEsq.Arqueiro : ClasseEsq.Espadachim,
                Estado = EstadoEsq.Patrulha,
            };
            Combate.Ficheia(esq, nivel, ref r);
            w.Esqueletos.Add(esq);
            sh.Pirata.Tripulantes.Add(esq);
        }
    }

    /// Com o alvo encostado, os tripulantes que ainda estão a bordo pulam, um por vez,
    /// para o convés do alvo.
    private static void Aborda(SimWorld w, ShipState sh, Tripulacao t, ShipState alvo, float d)
    {
        // Assumes 60 ticks per second. The countdown keeps running while out of range.
        t.ProximoPulo = MathF.Max(0f, t.ProximoPulo - 1f / 60f);
        if (d > DistanciaDoPulo || t.ProximoPulo > 0f || alvo.Naufragio > 0f) return;
        foreach (var e in t.Tripulantes)
        {
            // Skips the dead and those already off this ship.
            if (e.Estado == EstadoEsq.Morto || e.Navio != sh) continue;
            // The transpose of the rotation is its inverse, so this gives the jumper's offset in
            // the target's own frame.
            var local = Vector3.Transform(e.Pos - alvo.Position, Matrix4x4.Transpose(alvo.Rot));
            // The landing point is kept inside the target's deck, 0.9 m from the sides and 1.5 m
            // from the ends.
            var lx = Math.Clamp(local.X, -(alvo.HalfWid - 0.9f), alvo.HalfWid - 0.9f);
            var lz = Math.Clamp(local.Z, -(alvo.HalfLen - 1.5f), alvo.HalfLen - 1.5f);
            e.Navio = alvo;
            e.LocalNavio = new Vector3(lx, 0f, lz);
            e.Pos = alvo.LocalToWorld(lx, lz, 1.2f);
            e.VelY = 2.5f;           // o pulo
            e.Estado = EstadoEsq.Patrulha;
            t.ProximoPulo = EntrePulos;
            // Only one jump per `EntrePulos` seconds.
            return;
        }
    }

    /// O navio que sai de cena leva embora a tripulação que ficou a bordo e os mortos.
    private static void Desembarca(SimWorld w, ShipState sh)
    {
        foreach (var e in sh.Pirata.Tripulantes)
            if (e.Navio == sh || e.Estado == EstadoEsq.Morto) w.Esqueletos.Remove(e);
        sh.Pirata.Tripulantes.Clear();
    }

    /// O ponto está perto de uma ilha (recifes não contam)?
    private static bool SobASombraDeUmaIlha(SimWorld w, Vector3 onde)
    {
        // Factor never below 1, so the shadow is at least the island's own radius.
        var fator = MathF.Max(1f, SimConfig.PirataSombraDaIlha);
        foreach (var il in w.Islands)
        {
            if (il.Papel == PapelDaIlha.Recife) continue;
            var raio = il.Radius * fator;
            var dx = onde.X - il.Center.X; var dz = onde.Z - il.Center.Z;
            if (dx * dx + dz * dz < raio * raio) return true;
        }
        return false;
    }

    private static void Pensa(SimWorld w, ShipState sh, Tripulacao t, ShipState alvo, float d)
    {
        var dt = 1f / 60f;
        t.Timer -= dt;
        var vida = Casco.Fracao(sh);
        // These checks go in priority order: leaving the outpost's leash, the target sheltering by
        // an island, `Casco.Fracao` at 0.7 or more, no target. Foge is sticky, because the range
        // rules below never apply once fleeing.
        if (t.Posto != 0 && alvo != null && DistXZ(t.PostoCentro, alvo.Position) > t.PostoRaio + SimConfig.PirataColeiraM)
            t.Estado = EstadoPirata.Patrulha;
        else if (alvo != null && SobASombraDeUmaIlha(w, alvo.Position))
            t.Estado = EstadoPirata.Patrulha;
        else if (vida >= FogeEm) t.Estado = EstadoPirata.Foge;
        else if (alvo == null) t.Estado = EstadoPirata.Patrulha;
        else if (t.Estado != EstadoPirata.Foge)
        {
            // Broadside begins at 73 m, wider than the 55 m lane it then holds. Beyond `Avista`,
            // Bordada falls back to Persegue, and Persegue or Patrulha is kept.
            if (d <= 73f) t.Estado = EstadoPirata.Bordada;
            else if (d <= Avista) t.Estado = EstadoPirata.Persegue;
            else if (t.Estado == EstadoPirata.Bordada) t.Estado = EstadoPirata.Persegue;
        }

        switch (t.Estado)
        {
            case EstadoPirata.Patrulha:
                // A new waypoint is chosen when the timer runs out or the ship comes within 25 m
                // of it.
                if (t.Timer <= 0f || DistXZ(sh.Position, t.Rumo) < 25f)
                {
                    var r = new Rng(t.Semente ^ w.Tick);
                    if (t.Posto != 0)
                    {
                        var ang = r.Float() * MathF.PI * 2f;
                        var raio = t.PostoRaio * MathF.Sqrt(r.Float());
                        t.Rumo = new Vector3(t.PostoCentro.X + MathF.Sin(ang) * raio, 0f, t.PostoCentro.Z + MathF.Cos(ang) * raio);
                        t.Timer = 30f;
                    }
                    else
                    {
                        var rumo = r.Float() * MathF.PI * 2f;
                        t.Rumo = sh.Position + new Vector3(MathF.Sin(rumo), 0f, MathF.Cos(rumo)) * 300f;
                        t.Timer = 25f;
                    }
                }
                var doPosto = t.Posto != 0 ? DistXZ(sh.Position, t.PostoCentro) : 0f;
                Governa(sh, t.Rumo, doPosto > t.PostoRaio + 120f ? 1f : 0.5f); // longe do posto, corre de volta
                break;
            case EstadoPirata.Persegue:
                // Mira à frente do alvo, antecipando no máximo seis segundos.
                var lead = MathF.Min(6f, d / 9f);
                var ponto = alvo.Position + alvo.Forward * (alvo.Speed * lead);
                Governa(sh, ponto, 1f);
                break;
            case EstadoPirata.Bordada:
                // Corre ao lado do alvo, a Bordada metros, para a bordada de canhão.
                var lat = sh.Position - alvo.Position;
                var lado = Vector3.Dot(alvo.Right, lat);
                // The 4 m dead zone keeps the chosen side from flipping while the pirate is
                // straight ahead of or behind the target.
                if (MathF.Abs(lado) > 4f) t.Lado = MathF.Sign(lado);
                var eAV = Vector3.Dot(lat, alvo.Forward);
                // Aims 18 m ahead of its own along-track position, so it keeps edging forward.
                // Sail is nearly furled more than 10 m ahead and nearly full more than 6 m behind.
                var onde = alvo.Position + alvo.Right * (t.Lado * Bordada) + alvo.Forward * (eAV + 18f);
                var vela = eAV > 10f ? 0.12f : eAV > 4f ? 0.35f : eAV < -6f ? 0.95f : 0.55f;
                Governa(sh, onde, vela);
                break;
            case EstadoPirata.Foge:
                if (alvo == null) { Governa(sh, sh.Position + sh.Forward * 200f, 1f); break; }
                // The tiny X offset keeps Normalize off a zero vector when the two positions
                // coincide.
                var fuga = sh.Position + Vector3.Normalize(new Vector3(sh.Position.X - alvo.Position.X, 0f, sh.Position.Z - alvo.Position.Z) + new Vector3(0.001f, 0f, 0f)) * 300f;
                Governa(sh, fuga, 1f);
                break;
        }
    }

    /// Leme para o ponto e vela no pano.
    private static void Governa(ShipState sh, Vector3 ponto, float vela)
    {
        var proa = MathF.Atan2(ponto.X - sh.Position.X, ponto.Z - sh.Position.Z);   // azimute a partir de +Z
        GovernaRumo(sh, proa, vela);
    }

    /// Leme para o rumo dado, todas as velas no pano pedido e âncora recolhida.
    private static void GovernaRumo(ShipState sh, float rumo, float vela)
    {
        var pede = Enrola(rumo - sh.Yaw);
        var max = sh.Spec.WheelTurns;
        // Gain 1.6, with the sign opposite to the heading error. For example, a 0.5 rad error asks
        // for −0.8 turns of `max`, clamped to ±`max`.
        sh.Wheel = Math.Clamp(-pede * max * 1.6f, -max, max);
        for (var i = 0; i < sh.Sail.Length; i++) { sh.Sail[i] = vela; sh.SailAngle[i] = 0f; }
        sh.Anchor = 0f;
    }

    /// Artilharia do pirata: dispara os canhões prontos cujo arco cobre o ponto antecipado
    /// do alvo, com erro de mira que cresce com a distância.
    private static void Artilharia(SimWorld w, ShipState sh, Tripulacao t, ShipState alvo, float d)
    {
        if (t.Estado != EstadoPirata.Persegue && t.Estado != EstadoPirata.Bordada) return;
        if (d > AlcanceDoTiro) return;
        var r = new Rng(t.Semente ^ w.Tick * 31);
        for (var i = 0; i < sh.Cannons.Length; i++)
        {
            var c = sh.Cannons[i];
            if (w.Tick < c.ReloadyAtTick) continue;
            var spec = sh.Spec.Cannons[i];
            var origem = sh.CannonWorld(i);
            // Flight time is approximated as distance over the 46 m/s muzzle speed.
            var voo = d / 46f;
            var alvoP = alvo.Position + alvo.Forward * (alvo.Speed * voo) + new Vector3(0f, 0.6f, 0f);
            var dx = alvoP.X - origem.X; var dz = alvoP.Z - origem.Z;
            var dist = MathF.Sqrt(dx * dx + dz * dz);
            var rumo = sh.Yaw + (spec.Side > 0f ? MathF.PI * 0.5f : -MathF.PI * 0.5f);
            var erro = Enrola(MathF.Atan2(dx, dz) - rumo);
            if (MathF.Abs(erro) > 0.62f) continue;  // fora do arco do canhão
            // Flat-ground range formula with g = 13.5, pitch = ½·asin(g·R/v²). The maximum reach
            // is 46²/13.5 ≈ 156.7 m. For example, at 100 m the sine is 0.638 and the pitch is
            // about 0.35 rad.
            var senoAlvo = 13.5f * dist / (46f * 46f);
            if (senoAlvo > 1f) continue;
            var pitch = 0.5f * MathF.Asin(senoAlvo);
            // Spread is ±(0.015 + d/1800) rad, about ±0.098 at 150 m.
            var erroYaw = (r.Float() - 0.5f) * 2f * (0.015f + d / 1800f);
            var erroPitch = (r.Float() - 0.5f) * 0.03f;
            c.Yaw = Math.Clamp(erro + erroYaw, -0.62f, 0.62f);
            c.Pitch = Math.Clamp(pitch + erroPitch, -0.09f, 0.52f);
            // Reload is 300 ticks plus up to 59 random ticks, so guns do not fire in lockstep.
            c.ReloadyAtTick = w.Tick + RecargaTicks + (int)(r.Float() * 60f);
            var mira = rumo + c.Yaw;
            var saida = new Vector3(
                MathF.Sin(mira) * MathF.Cos(c.Pitch),
                MathF.Sin(c.Pitch),
                MathF.Cos(mira) * MathF.Cos(c.Pitch));
            w.Balls.Add(new Cannonball
            {
                Position = origem + saida * 1.2f,
                Velocity = saida * 46f + sh.Forward * sh.Speed,
                OwnerId = OwnerId,
                DeathTick = w.Tick + 480,
                Alive = true,
            });
            w.LastShotTick = w.Tick;
        }
    }

    /// Dois cascos que se encostam se afastam e perdem velocidade; no choque forte, os dois furam.
    private static void Abalroa(SimWorld w, ShipState sh, Tripulacao t, ShipState alvo)
    {
        t.Impacto = MathF.Max(0f, t.Impacto - 1f / 60f);
        var dx = sh.Position.X - alvo.Position.X;
        var dz = sh.Position.Z - alvo.Position.Z;
        var diff = new Vector3(dx, 0f, dz);
        var dist = diff.Length();
        // Contact distance is 0.62 of the summed half-lengths, measured centre to centre.
        var alcance = (sh.HalfLen + alvo.HalfLen) * 0.62f;
        // Below 0.01 m the normal is undefined, so nothing is pushed.
        if (dist >= alcance || dist < 0.01f) return;

        var normal = diff / dist;
        var sobra = alcance - dist;
        // The overlap is split evenly, so both hulls move apart by half.
        sh.Position += normal * (sobra * 0.5f);
        alvo.Position -= normal * (sobra * 0.5f);
        // Positive when the pirate closes on the target along the contact normal.
        var velRel = Vector3.Dot(sh.Forward * sh.Speed - alvo.Forward * alvo.Speed, -normal);
        sh.Speed *= 0.5f;
        alvo.Speed *= 0.5f;
        // Only a collision faster than 3 m/s makes holes, then not again for 3 s.
        if (velRel > 3f && t.Impacto <= 0f)
        {
            t.Impacto = 3f;
            var meio = (sh.Position + alvo.Position) * 0.5f;
            Casco.Fura(sh, meio - new Vector3(0f, 0.6f, 0f));
            Casco.Fura(alvo, meio - new Vector3(0f, 0.6f, 0f));
            alvo.Abalo = MathF.Max(alvo.Abalo, 2f);
        }
    }

    /// O navio afundado larga madeira e tesouro, e a facção da ilha mais perto
    /// rende reputação a todos os jogadores.
    public static void Afundou(SimWorld w, ShipState sh)
    {
        // Removing the ship from the list first lets the loop in `Tick` see it as gone.
        // `Desembarca` then clears the crew still aboard.
        w.Piratas.Remove(sh);
        Desembarca(w, sh);
        // The outpost is recorded as sunk so `CuidaDosPostos` skips it while `PirataAindaAfundado`
        // holds.
        w.Livro.PoeOPirataNoFundo(sh.Pirata.Posto, w.Tick);
        // Seeded from the ship, so its loot is fixed at spawn.
        var r = new Rng(sh.Pirata.Semente ^ 1514);
        var nivel = Mundo.NivelEm(sh.Position.X, sh.Position.Z);

        // One to three treasures: one always, one more from level 40, one more on a 35% roll.
        var itens = 1 + (nivel >= 40 ? 1 : 0) + (r.Float() < 0.35f ? 1 : 0);
        var ang = r.Float() * MathF.PI * 2f;
        var fundo = new Vector3(sh.Position.X + MathF.Sin(ang) * 3f, 0.3f, sh.Position.Z + MathF.Cos(ang) * 3f);
        // 6 to 12 cannonballs.
        Queda.Larga(w, fundo, TipoItem.Recurso, 28, 6 + (int)(r.Next() % 7), ref r).Carencia = 30;
        for (var i = 0; i < itens; i++)
        {
            var tesouro = Viagens.TesouroDe(nivel, r.Next());
            var angItem = r.Float() * MathF.PI * 2f;
            var raio = 2f + i * 1.5f;
            var extra = new Vector3(sh.Position.X + MathF.Sin(angItem) * raio, 0.3f, sh.Position.Z + MathF.Cos(angItem) * raio);
            var got = Queda.Larga(w, extra, TipoItem.Tesouro, (byte)tesouro, 1, ref r);
            got.Carencia = 30;
            got.MapaDoTesouroSub = -1;
        }
        Island isla = null;
        float isle = float.MaxValue;
        foreach (var il in w.Islands)
        {
            var d = DistXZ(il.Center, sh.Position);
            if (d < isle) { isle = d; isla = il; }
        }
        if (isla != null)
            foreach (var (_, p) in w.Players) p.Reputacao[(int)isla.Faccao] += 2 + nivel / 20;
    }
}
