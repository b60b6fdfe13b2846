/*
 * The hull of one ship at sea: its holes, the water in its hold, its wear and its sinking. All the
 * state lives on ShipState; this class is the logic over it. Holes and the pump sit in the hull
 * frame (origin Position, y = 0 at the waterline); Agua is the depth of water over the hold floor,
 * in metres. Tick runs on the server only, after Sailing; Fracao, the factors, Calado and
 * AfundadoEm run in client prediction too and change nothing.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>O casco: rombos, porão alagando, bomba, desgaste e naufrágio.</summary>
public static class Casco
{
    /// <summary>Vazão de um rombo, m³/s por m² de buraco e por √m de fundura (Torricelli, Cd 0,6).</summary>
    public const float VazaoDoRombo = 2.66f;
    /// <summary>Quanto cada marujo na bomba tira do porão, m³/s.</summary>
    public const float VazaoDaBomba = 0.6f;
    /// <summary>Ticks que a mão segura o rombo depois do último pedido.</summary>
    public const int SeguraPor = 120;
    /// <summary>Segundos de naufrágio até o navio sumir no fundo.</summary>
    public const float TempoDeAfundar = 6f;
    /// <summary>Metros por segundo que o navio desce enquanto naufraga.</summary>
    public const float VelocidadeDeAfundar = 0.8f;
    /// <summary>Blocos que cada golpe arranca: o desgaste é isso sobre a vida do navio.</summary>
    public const float BlocosPorGolpe = 100f;
    /// <summary>Com o porão cheio, o navio perde esta parte do empuxo e do giro.</summary>
    public const float PerdaDeEmpuxo = 0.6f, PerdaDeGiro = 0.4f;
    /// <summary>O reparo de um casco todo gasto; o brigue paga 1,6x.</summary>
    public const int ReparoCompleto = 200;
    /// <summary>Alcance da mão num rombo, m (o mesmo de Pedidos).</summary>
    public const float AlcanceDoRombo = 2.2f;

    /// <summary>
    /// Um tick do casco: entra água pelos rombos abertos abaixo do mar (menos o que alguém segura),
    /// sai pela bomba; com o porão cheio o navio naufraga e, passado TempoDeAfundar, some.
    /// </summary>
    public static void Tick(SimWorld w, ShipState sh, IReadOnlyDictionary<int, InputCommand>? inputs)
    {
        float dt = SimConfig.Dt;
        sh.Abalo = MathF.Max(0f, sh.Abalo - dt);
        if (sh.RomboTampado >= 0 && w.Tick - sh.RomboTampadoTick > SeguraPor) sh.RomboTampado = -1;

        for (int i = 0; i < sh.Rombos.Length; i++)
        {
            if (!sh.Rombos[i] || i == sh.RomboTampado) continue;
            Vector3 onde = RomboNoMundo(sh, i);
            // Without the ocean the sea is flat at 0.
            float mar = w.OceanEnabled
                ? OceanCoast.SampleWorld(w, new Vector2(onde.X, onde.Z), w.OceanWeather.FrameAt(w.Tick)).Height
                : 0f;
            float fundura = mar - onde.Y;
            if (fundura <= 0f) continue;
            float area = sh.Spec.Rombos[i].Cels.Length * ShipHull.B * ShipHull.B;
            Entra(sh, VazaoDoRombo * area * MathF.Sqrt(fundura) * dt);
        }

        if (inputs != null)
        {
            Vector3 bomba = sh.Position + Vector3.Transform(sh.Spec.Bomba, sh.Rot);
            foreach (var (id, p) in w.Players)
            {
                inputs.TryGetValue(id, out var cmd);
                if (p.Morto || !cmd.IsHeld(Buttons.Interact)
                    || Vector3.DistanceSquared(p.Position, bomba) > Sailing.BoardRange * Sailing.BoardRange)
                {
                    p.Bombeando = 0f;
                    continue;
                }
                p.Bombeando += dt;
                Sai(sh, VazaoDaBomba * dt);
            }
        }

        // Once begun, foundering does not stop.
        if (sh.Naufragio > 0f || sh.Agua >= AguaMax(sh)) sh.Naufragio += dt;
        if (sh.Naufragio < TempoDeAfundar) return;
        if (sh.Pirata != null)
        {
            Piratas.Afundou(w, sh);
            // Quem abordou o pirata e ficou longe do próprio navio volta pela brecha do naufrágio.
            Passagens.AbreSePreciso(w, sh.Position);
            return;
        }
        // A carga segurada no convés volta ao cais do seguro.
        foreach (var (_, p) in w.Players) Seguros.Resgata(w, p);
        w.Ship = null;
    }

    /// <summary>Num porto, o jogador guarda a raiz da doca: é para lá que volta sem navio.</summary>
    public static void LembraOPorto(SimWorld w, PlayerState p)
    {
        if (Pedidos.IlhaDoPortoPerto(w, p)?.Porto is not Porto pt) return;
        p.UltimoPorto = pt.RaizDoca;
        p.TemUltimoPorto = true;
    }

    /// <summary>
    /// Um golpe no casco: gasta o casco e abre o rombo fechado mais perto do ponto. True só se
    /// abriu um rombo novo.
    /// </summary>
    public static bool Fura(ShipState sh, Vector3 pontoNoMundo)
    {
        Desgasta(sh, BlocosPorGolpe / sh.Spec.VidaMax * Melhorias.FatorDesgaste(sh));
        Vector3 l = Vector3.Transform(pontoNoMundo - sh.Position, Matrix4x4.Transpose(sh.Rot));
        int achou = -1;
        float melhor = float.MaxValue;
        for (int i = 0; i < sh.Rombos.Length; i++)
        {
            if (sh.Rombos[i]) continue;
            var r = sh.Spec.Rombos[i];
            float d = Vector3.DistanceSquared(l, new Vector3(r.X, r.Y, r.Z));
            if (d < melhor) { melhor = d; achou = i; }
        }
        if (achou < 0) return false;
        sh.Rombos[achou] = true;
        return true;
    }

    /// <summary>Abre o rombo fechado mais baixo (o primeiro, no empate); false se não há nenhum.</summary>
    public static bool FuraOMaisBaixo(ShipState sh)
    {
        int achou = -1;
        for (int i = 0; i < sh.Rombos.Length; i++)
            if (!sh.Rombos[i] && (achou < 0 || sh.Spec.Rombos[i].Y < sh.Spec.Rombos[achou].Y)) achou = i;
        if (achou < 0) return false;
        sh.Rombos[achou] = true;
        return true;
    }

    /// <summary>Põe no porão um volume de água, m³; o porão não passa de cheio.</summary>
    public static void Entra(ShipState sh, float volume) =>
        sh.Agua = MathF.Min(AguaMax(sh), sh.Agua + volume / AreaEfetivaDoPorao(sh));

    /// <summary>Tira do porão um volume de água, m³.</summary>
    public static void Sai(ShipState sh, float volume) =>
        sh.Agua = MathF.Max(0f, sh.Agua - volume / AreaEfetivaDoPorao(sh));

    /// <summary>A altura (mundo Y) da água do porão; null com o porão seco.</summary>
    public static float? NivelNoMundo(ShipState sh) => sh.Agua > 0f
        ? (sh.Position + Vector3.Transform(new Vector3(0f, PisoDoPorao(sh) + sh.Agua, 0f), sh.Rot)).Y
        : null;

    /// <summary>O fundo do porão, m², com a melhoria do casco ("porão maior").</summary>
    public static float AreaEfetivaDoPorao(ShipState sh) => sh.Spec.AreaDoPorao * Melhorias.FatorPorao(sh);

    /// <summary>O rasgo do casco, 0 inteiro a 1 destruído: é o desgaste.</summary>
    public static float Fracao(ShipState sh) => sh.Desgaste;

    /// <summary>Gasta (ou, negativo, restaura) o casco, entre 0 e 1.</summary>
    public static void Desgasta(ShipState sh, float quanto) =>
        sh.Desgaste = Math.Clamp(sh.Desgaste + quanto, 0f, 1f);

    /// <summary>O empuxo que a água do porão deixa; nada enquanto naufraga.</summary>
    public static float FatorDeEmpuxo(ShipState sh) => sh.Naufragio > 0f ? 0f : 1f - PerdaDeEmpuxo * Cheio(sh);

    /// <summary>O giro que a água do porão deixa; nada enquanto naufraga.</summary>
    public static float FatorDeGiro(ShipState sh) => sh.Naufragio > 0f ? 0f : 1f - PerdaDeGiro * Cheio(sh);

    /// <summary>Quanto o navio afunda com água no porão, m: cheio, o convés chega à linha d'água.</summary>
    public static float Calado(ShipState sh) => Cheio(sh) * sh.DeckY;

    /// <summary>Quanto o navio já desceu depois de naufragio segundos de naufrágio, m.</summary>
    public static float AfundadoEm(float naufragio) => naufragio * VelocidadeDeAfundar;

    /// <summary>O preço do estaleiro para zerar o desgaste; o brigue paga mais.</summary>
    public static int PrecoDoReparo(ShipState sh) =>
        (int)MathF.Ceiling(ReparoCompleto * sh.Desgaste * (sh.Spec.Kind == ShipKind.Brigue ? 1.6f : 1f));

    /// <summary>O jogador tapa o rombo aberto mais perto, ao alcance da mão; false se não há.</summary>
    public static bool Repara(ShipState sh, PlayerState p)
    {
        int achou = -1;
        float melhor = AlcanceDoRombo * AlcanceDoRombo;
        for (int i = 0; i < sh.Rombos.Length; i++)
        {
            if (!sh.Rombos[i]) continue;
            float d = Vector3.DistanceSquared(RomboNoMundo(sh, i), p.Position);
            if (d <= melhor) { melhor = d; achou = i; }
        }
        if (achou < 0) return false;
        sh.Rombos[achou] = false;
        if (sh.RomboTampado == achou) sh.RomboTampado = -1;
        return true;
    }

    /// <summary>Um jogador segura o rombo: não entra água por ele por SeguraPor ticks.</summary>
    public static void Tapando(SimWorld w, ShipState sh, int rombo)
    {
        sh.RomboTampado = rombo;
        sh.RomboTampadoTick = w.Tick;
    }

    /// <summary>O centro do rombo no mundo (pelo casco, não pelo convés).</summary>
    public static Vector3 RomboNoMundo(ShipState sh, int rombo)
    {
        var r = sh.Spec.Rombos[rombo];
        return sh.Position + Vector3.Transform(new Vector3(r.X, r.Y, r.Z), sh.Rot);
    }

    /// <summary>O piso do porão, a meia-nau, no casco: a camada de cima do fundo.</summary>
    static float PisoDoPorao(ShipState sh) => ShipHull.Fundo(sh.Spec, 0f) + ShipHull.B;

    /// <summary>A fundura do porão cheio: do piso até a camada de baixo do convés, m.</summary>
    static float AguaMax(ShipState sh) => ShipHull.Piso(sh.Spec, 0f) - ShipHull.B - PisoDoPorao(sh);

    static float Cheio(ShipState sh) => sh.Agua / AguaMax(sh);
}
