using System;
using System.Numerics;

namespace GameSim;

/// <summary>
/// O balde: enche no porão do navio ou no mar à frente, e é jogado como uma
/// baldada que voa, cai e apaga o fogo onde passa.
/// </summary>
public static class Balde
{
    /// <summary>Um balde cheio, o mínimo que ele leva.</summary>
    public const float Volume = 0.9f;

    /// <summary>Quanto da água do porão leva um balde saído dele.</summary>
    public const float FatiaDoPorao = 0.34f;

    /// <summary>A duração do gesto, em segundos.</summary>
    public const float Gesto = 0.55f;

    /// <summary>O ponto do mundo para onde a água mira: um pouco à frente e
    /// acima do jogador.</summary>
    public static Vector3 Alvo(PlayerState p)
    {
        var fwd = new Vector3(MathF.Sin(p.FacingYaw), 0f, MathF.Cos(p.FacingYaw));
        // The target is 1.4 m ahead and 0.4 m up from the player's position.
        return p.Position + fwd * 1.4f
            + new Vector3(0f, 0.4f, 0f);
    }

    /// <summary>
    /// Tenta encher: dentro do casco, com a água do porão acima dos pés, tira a
    /// fatia dela; senão, com o mar ligado, procura água à frente do jogador.
    /// Devolve se encheu.
    /// </summary>
    public static bool Enche(SimWorld w, ShipState? sh, PlayerState p)
    {
        // The gesture is stamped before any check, so it plays even when filling fails.
        p.BaldeGesto = Gesto;
        p.BaldeArremesso = false;
        // A full bucket is never refilled.
        if (p.BaldeCheio) return false;

        // The hold path needs a ship, a hold level, the player inside the hull and water at least
        // 0.12 above the feet.
        if (sh != null && Casco.NivelNoMundo(sh) is float nivelAgora
            && ShipState.DentroDoCasco(sh, p.Position)
            && nivelAgora > p.Position.Y + 0.12f)
        {
            float baldes = sh.Agua * Casco.AreaEfetivaDoPorao(sh);
            // A third of the hold, but never less than a full bucket: 6 gives 2.04 and 1 gives
            // 0.9.
            float nivel = MathF.Max(Volume, baldes * FatiaDoPorao);
            // Exactly what the bucket takes is removed from the hold.
            Casco.Sai(sh, nivel);
            p.BaldeAgua = nivel;
            p.BaldeCheio = true;
            return true;
        }

        if (w.OceanEnabled)
        {
            // Os pontos à frente, de palmo em palmo, da altura dos pés para cima.
            var fwd = new Vector3(MathF.Sin(p.FacingYaw), 0f, MathF.Cos(p.FacingYaw));
            // Probes step 0.4 forward to about 1.6, at heights -0.4, -0.05, 0.3 and 0.65. The
            // first wet point wins.
            for (float frente = 0f; frente <= 1.6f; frente += 0.4f)
            {
                for (float altura = -0.4f; altura <= Volume; altura += 0.35f)
                {
                    var ponto = p.Position + fwd * frente + new Vector3(0f, altura, 0f);
                    if (OceanOccupancy.ContainsWater(w, ponto))
                    {
                        // Sea water always fills exactly one Volume.
                        p.BaldeAgua = Volume;
                        p.BaldeCheio = true;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Tenta jogar. Cheio, a ação lança uma baldada na direção do rosto, a 16 m
    /// por segundo mais 7 para cima.
    /// </summary>
    public static bool Joga(SimWorld w, ShipState? sh, PlayerState p,
        out bool apagou)
    {
        apagou = false;
        p.BaldeGesto = Gesto;
        p.BaldeArremesso = true;
        // An empty bucket only plays the gesture.
        if (!p.BaldeCheio) return false;
        p.BaldeCheio = false;

        var fwd = new Vector3(MathF.Sin(p.FacingYaw), 0f, MathF.Cos(p.FacingYaw));
        w.Baldadas.Add(new Baldada
        {
            Pos = p.Position + new Vector3(0f, 1.35f, 0f)
                               + fwd * 0.5f,
            Vel = fwd * 16f
                  + new Vector3(0f, 7f, 0f),
            Nasceu = w.Tick,
            Volume = p.BaldeAgua > 0f ? p.BaldeAgua : Volume,
        });
        p.BaldeAgua = 0f;
        return true;
    }

    /// <summary>
    /// Move as baldadas pela gravidade e vê onde cada uma para: no fogo que
    /// apaga, no convés, dentro do porão, ou no chão e na água do mundo.
    /// </summary>
    public static void TickBaldadas(SimWorld w)
    {
        var bs = w.Baldadas;
        // Walking backwards lets RemoveAt drop items without skipping the next one.
        for (int i = bs.Count - 1; i >= 0; i--)
        {
            var b = bs[i];
            // A landed throw survives one extra tick with Onde and OQue set, then goes.
            if (b.Caiu) { bs.RemoveAt(i); continue; }
            // Quatro segundos no ar e some.
            if (w.Tick - b.Nasceu > 240) { bs.RemoveAt(i); continue; }

            // Velocity is updated before position.
            b.Vel.Y -= SimConfig.Gravity * SimConfig.Dt;
            b.Pos += b.Vel * SimConfig.Dt;

            var sh = w.Ship;
            bool parou = false;
            if (sh != null)
            {
                // Fire is tested first, so water that reaches a fire puts it out rather than
                // landing on deck.
                if (Fogos.Apaga(sh, b.Pos))
                {
                    b.OQue = 3;
                    parou = true;
                }
                else
                {
                    // The transpose inverts Rot as long as Rot is a pure rotation, which takes the
                    // point into ship space.
                    var local = Vector3.Transform(b.Pos - sh.Position,
                        Matrix4x4.Transpose(sh.Rot));
                    if (MathF.Abs(local.X) < sh.HalfWid && MathF.Abs(local.Z) < sh.HalfLen)
                    {
                        float piso = ShipHull.Piso(sh.Spec, local.Z);
                        // The deck only catches falling water, from 0.05 above the floor to 0.6
                        // below it.
                        if (b.Vel.Y < 0f && local.Y <= piso + 0.05f && local.Y > piso - 0.6f)
                        {
                            b.OQue = 1;
                            parou = true;
                        }
                        else if (local.Y <= piso - 0.6f)
                        {
                            // Deeper than that, the water goes into the hold, with Volume as the
                            // fallback amount.
                            Casco.Entra(sh, b.Volume > 0f ? b.Volume : Volume);
                            b.OQue = 2;
                            parou = true;
                        }
                    }
                }
            }

            if (!parou)
            {
                float chao = w.TerrainAt(b.Pos.X, b.Pos.Z);
                // Water stops at height 0.05 or below, or on terrain. A terrain height of
                // float.MinValue is not counted.
                if (b.Pos.Y <= 0.05f || (chao > float.MinValue && b.Pos.Y <= chao))
                {
                    b.OQue = 0;
                    parou = true;
                }
            }

            if (parou)
            {
                b.Caiu = true;
                b.Onde = b.Pos;
            }
            // Baldada is a struct, so the changed copy has to be written back.
            bs[i] = b;
        }
    }

    /// <summary>Uma baldada no ar.</summary>
    public struct Baldada
    {
        public Vector3 Pos;
        public Vector3 Vel;
        public int Nasceu;
        public float Volume;
        public bool Caiu;
        /// <summary>Onde parou.</summary>
        public Vector3 Onde;
        /// <summary>No que parou: 0 chão, 1 convés, 2 porão, 3 fogo apagado.</summary>
        public byte OQue;
    }
}
