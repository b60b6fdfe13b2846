using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>
/// A hotbar: 3 slots, each holding one Ativa (or nothing). Every tick it
/// counts the manoeuvre timers down, keeps a running dash hitting, and throws
/// the manoeuvre in the selected slot when the button goes down.
/// </summary>
public static class Manobras
{
    /// <summary>
    /// Count the timers down, then play the selected slot.
    /// </summary>
    public static void Tick(SimWorld w,
        IReadOnlyDictionary<int, InputCommand> inputs)
    {
        // Timers count down before the slot is read, so a manoeuvre thrown this tick starts with
        // its full timer and loses nothing until the next tick.
        foreach (var (id, p) in w.Players)
        {
            if (p.FuriaTempo > 0f) p.FuriaTempo -= SimConfig.Dt;

            if (p.CuraTempo > 0f)
            {
                p.CuraTempo -= SimConfig.Dt;
                // The heal is added every tick and capped at VidaMax. CuraPorSeg 10 with a Dt
                // of 1/60 adds about 0.167 a tick.
                p.Vida = MathF.Min(Ficha.VidaMax(p.Atrib),
                    p.Vida + p.CuraPorSeg * SimConfig.Dt);
            }

            if (p.ManobraTempo > 0f) p.ManobraTempo -= SimConfig.Dt;

            if (p.InvestidaTempo > 0f)
            {
                p.InvestidaTempo -= SimConfig.Dt;
                // A running dash sweeps every tick with the damage stamped when it was thrown, so
                // a body that stays in the 0.2 cone is hit on each of those ticks.
                Varre(w, p, p.InvestidaDano, 1.6f, 0.2f, volta: false);
            }

            // With no input for this player, cmd keeps its default value and no slot is played.
            inputs.TryGetValue(id, out var cmd);
            byte sel = cmd.AtivaSel;
            // AtivaSel is 1-based and 0 means no slot, so slot n reads Atalho[n - 1].
            if (sel > 0 && sel <= 3
                && cmd.WasPressed(Buttons.Ativa))
                Usa(w, p, (Ativa)p.Atalho[sel - 1], cmd);
        }
    }

    /// <summary>
    /// Count the manoeuvre recharges down and nothing else.
    /// </summary>
    public static void EsfriaAsRecargas(PlayerState p)
    {
        // Only positive recharges are counted down, so one may end a fraction of a tick below
        // zero.
        for (int i = 0; i < p.CdAtiva.Length; i++)
            if (p.CdAtiva[i] > 0f) p.CdAtiva[i] -= SimConfig.Dt;
    }

    /// <summary>
    /// Everything <see cref="Usa"/> would stop at, asked without playing:
    /// nothing in the slot, the manoeuvre not ready, or the player on a
    /// ladder, climbing, carrying, rolling or stunned.
    /// </summary>
    public static bool PodeUsar(PlayerState p, Ativa a)
    {
        return a != Ativa.Nenhuma && Ativas.Pronta(p, a)
            && !p.OnLadder && !p.Climbing && !p.Carregando
            && p.RollTime <= 0f && p.StunTempo <= 0f;
    }

    /// <summary>
    /// Stamps the recharge <see cref="Usa"/> would stamp for
    /// <paramref name="a"/>, if it could be used right now.
    /// </summary>
    public static void PreveARecarga(PlayerState p, Ativa a)
    {
        if (!PodeUsar(p, a)) return;
        // This stamps the same Recarga that Usa stamps, but spends no cost and does nothing else.
        p.CdAtiva[(int)a] = Ativas.Ficha(a).Recarga;
    }

    /// <summary>
    /// Throw one manoeuvre.
    /// </summary>
    /// <param name="cmd">
    /// Read for the aim (<see cref="InputCommand.AimX"/>/<c>AimZ</c> and
    /// <see cref="InputCommand.HasAim"/>) and handed on to the shots.
    /// </param>
    private static void Usa(SimWorld w, PlayerState p, Ativa a,
        in InputCommand cmd)
    {
        // Tick does not check PodeUsar, so this is the only place that stops an unready manoeuvre.
        if (!PodeUsar(p, a)) return;

        // The aim turns the player before fwd is built, so dashes, cones and shots all follow the
        // stick.
        if (cmd.HasAim)
            p.FacingYaw = MathF.Atan2(cmd.AimX, cmd.AimZ);

        var f = Ativas.Ficha(a);
        // Mana manoeuvres pay mana. The rest pay stamina and restart StaminaHoldTick.
        if (Ativas.UsaMana(a)) p.Mana -= f.Custo;
        else { p.Stamina -= f.Custo; p.StaminaHoldTick = SimConfig.StaminaHold; }
        // The recharge is indexed by the Ativa value itself, not by the slot it sits in.
        p.CdAtiva[(int)a] = f.Recarga;

        // The manoeuvre the building was ranked on hits harder while it stands.
        float casa = Ativas.NaCasa(p, a) ? 1.5f : 1f;

        // Mana manoeuvres scale with the magic multipliers, the rest with the
        // melee one.
        float d = f.Potencia * casa * (Ativas.UsaMana(a)
            ? Ficha.MultDanoMagico(p.Atrib) * Habilidades.MultDanoMagico(p)
            : Habilidades.MultDanoMelee(p));

        // A yaw of 0 faces +Z. Sin and cos give a unit vector flat on XZ.
        var fwd = new Vector3(MathF.Sin(p.FacingYaw), 0f, MathF.Cos(p.FacingYaw));

        switch (a)
        {
            case Ativa.Investida:
                // The dash replaces horizontal velocity and leaves Y alone.
                p.Velocity.X = fwd.X * 14f;
                p.Velocity.Z = fwd.Z * 14f;
                p.InvestidaTempo = 0.42f;
                p.InvestidaDano = d;
                // Max keeps any longer invulnerability that is already running.
                p.InvulTime = MathF.Max(p.InvulTime, 0.3f);
                break;

            case Ativa.Giratorio:
                // volta skips the cone test, so this hits a full circle.
                Varre(w, p, d, f.Alcance, cone: 0f, volta: true);
                p.ManobraTipo = 1; p.ManobraTempo = 0.55f;
                break;

            case Ativa.QuebraGuarda:
                // cone is the lowest cosine to the facing. 0.35 allows about 69.5° to either side.
                Varre(w, p, d, f.Alcance, cone: 0.35f, volta: false,
                    atordoa: 1.6f, empurra: 1.2f);
                p.ManobraTipo = 2; p.ManobraTempo = 0.4f;
                break;

            case Ativa.Rasgo:
                // Three sweeps in the same tick hit each body three times, and armour is taken off
                // each hit on its own.
                for (int i = 0; i < 3; i++)
                    Varre(w, p, d, f.Alcance, cone: 0.3f, volta: false);
                p.ManobraTipo = 3; p.ManobraTempo = 0.5f;
                break;

            case Ativa.Cabecada:
                Varre(w, p, d, f.Alcance, cone: 0.5f, volta: false,
                    atordoa: 2.2f, empurra: 0.6f);
                p.ManobraTipo = 4; p.ManobraTempo = 0.4f;
                break;

            case Ativa.Furia:
                // For Furia, Potencia is a duration in seconds. It is not scaled by the building
                // or by any multiplier.
                p.FuriaTempo = f.Potencia;
                break;

            case Ativa.TiroTriplo:
                // The three shots are offset by -0.13, 0 and +0.13. Their damage takes only the
                // building factor.
                for (int i = -1; i <= 1; i++)
                    Combate.AtiraDaManobra(w, p, cmd, i * 0.13f, f.Potencia * casa, 1f);
                break;

            case Ativa.Perfurante:
                Combate.AtiraDaManobra(w, p, cmd, 0f, f.Potencia * casa, 1.6f);
                break;

            case Ativa.RajadaAbissal:
                Combate.DardoMagico(w, p, cmd, d, f.Alcance);
                break;

            case Ativa.MareCurativa:
                // f.Potencia is the whole heal, stretched over its six seconds.
                p.CuraTempo = 6f;
                // With d = 60, 10 a second is healed over 6 s.
                p.CuraPorSeg = d / 6f;
                break;

            case Ativa.GrilhaoEspuma:
                Combate.DardoDePoca(w, p, cmd, f.Alcance,
                    2.6f + d * 0.06f, d);
                break;

            case Ativa.SaltoDeRecuo:
                // The leap goes backwards, away from fwd.
                p.Velocity.X = -fwd.X * 9f;
                p.Velocity.Z = -fwd.Z * 9f;
                // Max keeps any upward speed that is already higher than the leap's.
                p.Velocity.Y = MathF.Max(p.Velocity.Y, SimConfig.JumpVelocity * 0.8f);
                p.State = MovementState.Airborne;
                p.StateTime = 0f;
                p.InvulTime = MathF.Max(p.InvulTime, 0.35f);
                Combate.AtiraDaManobra(w, p, cmd, 0f, f.Potencia * casa, 1f);
                break;
        }
    }

    /// <summary>
    /// The nearest living skeleton within <paramref name="alcance"/> and inside
    /// the aim cone - the stick's direction when there is one, the player's
    /// facing otherwise.
    /// </summary>
    private static Esqueleto MaisPertoNaMira(SimWorld w, PlayerState p,
        in InputCommand cmd, float alcance)
    {
        var dir = cmd.HasAim
            ? Vector3.Normalize(new Vector3(cmd.AimX, 0f, cmd.AimZ))
            : new Vector3(MathF.Sin(p.FacingYaw), 0f, MathF.Cos(p.FacingYaw));

        Esqueleto melhor = null;
        float melhorDist = float.MaxValue;
        foreach (var e in w.Esqueletos)
        {
            if (e.Estado == EstadoEsq.Morto) continue;
            float dX = e.Pos.X - p.Position.X;
            float dZ = e.Pos.Z - p.Position.Z;
            float distXz = dX * dX + dZ * dZ;
            // Distances are compared squared. A body almost on the player is skipped so the
            // division below never uses zero.
            if (distXz > alcance * alcance || distXz < 0.0001f) continue;
            if (MathF.Abs(e.Pos.Y - p.Position.Y) > 4f) continue;
            float distXzLen = MathF.Sqrt(distXz);
            // The dot product must be at least 0.55, about 56.6° to either side of the aim.
            if ((dX / distXzLen) * dir.X + (dZ / distXzLen) * dir.Z < 0.55f) continue;
            if (distXz < melhorDist)
            {
                melhorDist = distXz;
                melhor = e;
            }
        }
        return melhor;
    }

    /// <summary>
    /// Every body one manoeuvre hits: bosses, fauna and skeletons in reach and,
    /// unless <paramref name="volta"/>, inside the cone in front of the player.
    /// </summary>
    private static void Varre(SimWorld w, PlayerState p, float dano,
        float alcance, float cone, bool volta, float atordoa = 0f,
        float empurra = 0f)
    {
        var forward = new Vector3(MathF.Sin(p.FacingYaw), 0f, MathF.Cos(p.FacingYaw));

        foreach (var b in w.Chefes)
        {
            if (b.Estado == EstadoChefe.Morto) continue;

            // A boss's reach is widened by its body. An Escala of 5 adds 2.1.
            float raio = Chefes.Da(b.Tipo).Escala * 0.42f;
            float dX = b.Pos.X - p.Position.X;
            float dZ = b.Pos.Z - p.Position.Z;
            float distXz = dX * dX + dZ * dZ;
            if (distXz > (alcance + raio) * (alcance + raio)) continue;
            // Bosses get a 2.6 vertical band, skeletons 1.8 and fauna whatever NoAlcance is given.
            if (MathF.Abs(b.Pos.Y - p.Position.Y) > 2.6f) continue;

            // The floor keeps the division finite when the player stands on the body.
            float distXzLen = MathF.Max(0.001f, MathF.Sqrt(distXz));
            if (!volta)
            {
                float dot = (dX / distXzLen) * forward.X + (dZ / distXzLen) * forward.Z;
                if (dot < cone) continue;
            }

            Chefes.Machuca(w, b, dano, false, p.Id, 2.6f);
        }

        foreach (var b in w.Bichos)
        {
            if (b.Estado == EstadoBicho.Morto) continue;
            if (!Fauna.NoAlcance(b, p.Position, alcance, 1.8f)) continue;
            float dX2 = b.Pos.X - p.Position.X;
            float dZ2 = b.Pos.Z - p.Position.Z;
            float distXz = MathF.Max(0.001f, MathF.Sqrt(dX2 * dX2 + dZ2 * dZ2));
            if (!volta
                && (dX2 / distXz) * forward.X + (dZ2 / distXz) * forward.Z < cone)
                continue;

            Fauna.Machuca(w, b, dano, false, p.Id);
            if (empurra > 0f)
                b.Pos += new Vector3(dX2 / distXz * empurra, 0f, dZ2 / distXz * empurra);
        }

        foreach (var e in w.Esqueletos)
        {
            if (e.Estado == EstadoEsq.Morto) continue;
            float dX = e.Pos.X - p.Position.X;
            float dZ = e.Pos.Z - p.Position.Z;
            float distXz = dX * dX + dZ * dZ;
            if (distXz > alcance * alcance) continue;
            if (MathF.Abs(e.Pos.Y - p.Position.Y) > 1.8f) continue;
            float distXzLen = MathF.Max(0.001f, MathF.Sqrt(distXz));
            if (!volta)
            {
                float dot = (dX / distXzLen) * forward.X + (dZ / distXzLen) * forward.Z;
                if (dot < cone) continue;
            }

            // Armour comes off first, and Sofrido then takes the reduced value.
            float sofrido = Marujada.Sofrido(w, p.Id, e.Pos,
                Ficha.DanoDepoisDaArmadura(dano, Ficha.Armadura(e.Atrib)));
            e.Vida -= sofrido;
            // Every hit stuns for at least 0.3 s, and a longer stun already running is kept.
            e.Hurt = MathF.Max(e.Hurt, MathF.Max(0.3f, atordoa));
            // A hit pulls a skeleton out of Patrulha into pursuit, with its timer restarted.
            if (e.Estado == EstadoEsq.Patrulha)
            {
                e.Estado = EstadoEsq.Persegue;
                e.Timer = 0f;
            }
            w.Danos.Add(new EventoDano(
                new Vector3(e.Pos.X, e.Pos.Y + 1.15f, e.Pos.Z),
                sofrido, false, false, e.Vida <= 0f));
            if (empurra > 0f)
                e.Pos += new Vector3(dX / distXzLen * empurra, 0f,
                    dZ / distXzLen * empurra);

            // Only skeleton deaths are settled here. Bosses and fauna are handed to their own
            // Machuca.
            if (e.Vida <= 0f)
            {
                e.Estado = EstadoEsq.Morto;
                Combate.AnunciaMorte(w, e);
                e.RespawnAtTick = w.Tick + Combate.RespawnTicks;
                p.Xp += Combate.XpDe(e);
                p.Abates++;
                // This adds up, so several kills in one sweep can each add levels.
                p.SubiuDeNivel += Ficha.Reavalia(p);
            }
        }
    }
}
