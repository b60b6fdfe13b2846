using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>
/// Carregar e largar. Carrega-se um item pesado (bau, bancada, mesa, tesouro) em frente ao
/// corpo; larga-se na frente: no convés do navio ou no chao (vira <see cref="MovelNoMundo"/>
/// solido, ou, no caso do tesouro, <see cref="ItemNoChao"/>).
/// </summary>
public static class Carga
{
    /// <summary>Afastamento a frente do corpo onde a carga fica segurada.</summary>
    public const float Frente = 1.35f;
    /// <summary>Alcance para pegar um tesouro do chao.</summary>
    public const float AlcancePegar = 2.2f;

    /// <summary>Itens que so andam carregados: so a classe pesada.</summary>
    public static bool Pesado(TipoItem t)
        => t == TipoItem.Bau || t == TipoItem.Bancada ||
           t == TipoItem.Mesa || t == TipoItem.Tesouro;

    /// <summary>Ponto onde a carga fica segurada: em frente ao corpo, do lado da camera.</summary>
    public static Vector3 PontoDeLargar(PlayerState p)
        => p.Position + new Vector3(MathF.Sin(p.FacingYaw), 0, MathF.Cos(p.FacingYaw)) * Frente;

    /// <summary>
    /// Pega um item da classe pesada. O tesouro anda so nas maos; o resto precisa estar na
    /// mochila, no slot de onde sai ao ser largado. Retorna false se nao for pesado ou ja carregar.
    /// </summary>
    public static bool Pega(PlayerState p, TipoItem tipo, int sub, int pagaDaCabeca = 0)
    {
        // Only one load at a time, and only the heavy class.
        if (p.Carregando || !Pesado(tipo)) return false;
        if (tipo == TipoItem.Tesouro)
        {
            // Treasure never enters the backpack. Slot -1 marks that, and the bounty travels in
            // CarregaPaga.
            p.CarregaTipo = tipo; p.CarregaSub = sub;
            p.CarregaSlot = -1; p.CarregaPaga = pagaDaCabeca;
            return true;
        }
        // The item is first stored in the backpack, and nothing is carried if any of it fails to
        // fit. The slot found next is the one Consome empties on drop.
        if (p.Mochila.Guarda(tipo, sub, 1) > 0) return false;
        int slot = p.Mochila.Acha(tipo, sub);
        if (slot < 0) return false;
        p.CarregaTipo = tipo; p.CarregaSub = sub;
        p.CarregaSlot = slot; p.CarregaPaga = 0;
        return true;
    }

    /// <summary>Pega do chao o tesouro de indice <paramref name="indice"/> em <see cref="SimWorld.NoChao"/>.</summary>
    public static bool PegaDoChao(SimWorld w, PlayerState p, int indice)
    {
        if (p.Carregando || indice < 0 || indice >= w.NoChao.Count) return false;
        ItemNoChao it = w.NoChao[indice];
        // The same pickup grace period as walking over items applies here.
        if (it.Tipo != TipoItem.Tesouro || w.Tick - it.NasceuNoTick < it.Carencia) return false;
        float dx = p.Position.X - it.Pos.X, dz = p.Position.Z - it.Pos.Z;
        if (dx * dx + dz * dz > AlcancePegar * AlcancePegar ||
            MathF.Abs(p.Position.Y + 0.8f - it.Pos.Y) > AlcancePegar) return false;

        // Computed before the removal below, because ignorarItem is this index and later indices
        // shift once it is removed.
        bool concluido = MapaConcluidoAoPegar(w, p, it.MapaDoTesouroSub, indice);
        if (!Pega(p, it.Tipo, it.Sub, it.PagaDaCabeca)) return false;
        // Only one treasure leaves the stack per pickup; the entry goes when the stack empties.
        if (--it.Qtd <= 0) w.NoChao.RemoveAt(indice);

        // O mapa que ja nao tem nada a achar sai da mao.
        if (concluido && p.MaoTipo == TipoItem.MapaDoTesouro && p.MaoSub == it.MapaDoTesouroSub)
        {
            p.MaoTipo = TipoItem.Nenhum;
            p.MaoSub = 0;
        }
        return true;
    }

    /// <summary>
    /// O mapa <paramref name="sub"/> fica concluido com esta pegada: nenhuma cova da ilha dele
    /// falta achar e nenhum outro tesouro dele segue no chao.
    /// </summary>
    private static bool MapaConcluidoAoPegar(SimWorld w, PlayerState p, int sub, int ignorarItem)
    {
        // sub indexes into the list returned by IlhasDosContratos.
        if (sub < 0 || p.Viagens.Count == 0) return false;
        List<int> ilhas = p.IlhasDosContratos();
        if (sub >= ilhas.Count) return false;
        int ilha = ilhas[sub];
        foreach (Viagem v in p.Viagens)
            foreach (Cova c in v.Covas)
                if (c.IlhaSemente == ilha && !c.Achada) return false;
        for (int i = 0; i < w.NoChao.Count; i++)
        {
            // The item being picked up is still in the list, so it is skipped here unless more of its stack remains.
            if (i == ignorarItem && w.NoChao[i].Qtd <= 1) continue;
            ItemNoChao it = w.NoChao[i];
            if (it.Tipo == TipoItem.Tesouro && it.MapaDoTesouroSub == sub) return false;
        }
        return true;
    }

    /// <summary>Pega nas maos o item pesado de um slot da mochila.</summary>
    public static bool PegaDoSlot(PlayerState p, int slot)
    {
        if (p.Carregando) return false;
        if (slot < 0 || slot >= 24) return false;
        ItemPilha pilha = p.Mochila[slot];
        // The backpack is not touched until the load is dropped; Consome removes it then.
        if (pilha.Vazio || !Pesado(pilha.Tipo)) return false;
        p.CarregaTipo = pilha.Tipo; p.CarregaSub = pilha.Sub;
        p.CarregaSlot = slot; p.CarregaPaga = 0;
        return true;
    }

    /// <summary>Solta a maos vazias sem mexer na mochila (carga que nao coube no convés).</summary>
    public static void Solta(PlayerState p)
    {
        p.CarregaTipo = TipoItem.Nenhum; p.CarregaSub = 0;
        p.CarregaSlot = -1; p.CarregaPaga = 0;
    }

    /// <summary>Tira da mochila a peca que foi largada e solta as maos.</summary>
    private static void Consome(PlayerState p)
    {
        int slot = p.CarregaSlot;
        if (slot >= 0 && slot < 24)
        {
            ItemPilha pilha = p.Mochila[slot];
            // One is removed only if the slot still holds the carried item. The hands are freed
            // either way.
            if (!pilha.Vazio && pilha.Tipo == p.CarregaTipo && pilha.Sub == p.CarregaSub)
                p.Mochila.TiraUm(slot);
        }
        Solta(p);
    }

    /// <summary>
    /// Onde o que esta carregado cairia se largado agora: o ponto a frente e se ele esta em
    /// cima do convés e se cabe la. Usado tanto para largar quanto para desenhar o fantasma,
    /// para a pre-visualizacao nunca mentir sobre o resultado.
    /// </summary>
    public static bool Alvo(SimWorld w, PlayerState p, out Vector3 mundo, out bool noNavio, out float yaw, out bool cabe)
    {
        mundo = PontoDeLargar(p);
        noNavio = false; yaw = p.FacingYaw; cabe = true;
        if (!p.Carregando) return false;
        ShipState? sh = w.Ship;
        if (sh != null)
        {
            // The transpose stands in for the inverse, which holds while Rot is a pure rotation.
            Matrix4x4 inv = Matrix4x4.Transpose(sh.Rot);
            Vector3 local = Vector3.Transform(mundo - sh.Position, inv);
            // The drop point must fall inside the deck rectangle in the ship's local frame.
            if (MathF.Abs(local.X) <= sh.HalfWid && MathF.Abs(local.Z) <= sh.HalfLen)
            {
                // Height snaps to the deck whatever the player's height.
                var ponto = new Vector3(local.X, sh.DeckY, local.Z);
                mundo = Vector3.Transform(ponto, sh.Rot) + sh.Position;
                noNavio = true; yaw = sh.Yaw;
                cabe = CabeNoConves(sh, p.CarregaTipo, p.CarregaSub, ponto);
                return true;
            }
        }
        // Off the deck this still returns true, with the point on the ground; false only means
        // nothing is carried.
        return true;
    }

    /// <summary>A bancada/baú/mesa no ponto (do navio) cabe sem esbarrar em algo do convés?</summary>
    public static bool CabeNoConves(ShipState sh, TipoItem tipo, int sub, Vector3 local)
    {
        List<Aabb> nova;
        if (tipo == TipoItem.Bancada)
            nova = new BancadaNoNavio((TipoBancada)sub, local.X, local.Y, local.Z).Solidos();
        else if (tipo == TipoItem.Bau)
            nova = new BauNoNavio(local.X, local.Y, local.Z).Solidos();
        else if (tipo == TipoItem.Mesa)
            nova = new MesaNoNavio(local.X, local.Y, local.Z, TipoMesaDeBordo.Cartas, false, 0f).Solidos();
        else return true;
        foreach (Aabb x in sh.Spec.Solids)
        {
            Aabb a = x;
            if (a.Max.Y <= local.Y + 0.06f) continue;   // o proprio deck da peça pode repousar no casco
            foreach (Aabb b in nova)
                if (Cruza(in a, in b)) return false;
        }
        // Pieces already placed on board also block the spot.
        foreach (BancadaNoNavio e in sh.Bancadas)
            foreach (Aabb z in e.Solidos())
                foreach (Aabb b in nova)
                    if (Cruza(in z, in b)) return false;
        foreach (BauNoNavio e in sh.Baus)
            foreach (Aabb z in e.Solidos())
                foreach (Aabb b in nova)
                    if (Cruza(in z, in b)) return false;
        return true;
    }

    private static bool Cruza(in Aabb a, in Aabb b)
        => a.Min.X < b.Max.X && a.Max.X > b.Min.X && a.Min.Y < b.Max.Y && a.Max.Y > b.Min.Y &&
           a.Min.Z < b.Max.Z && a.Max.Z > b.Min.Z;

    public static bool LargaNoNavio(SimWorld w, PlayerState p, ShipState sh)
    {
        if (!p.Carregando) return false;
        // Treasure cannot be placed this way; it goes through LargaNoChao.
        if (p.CarregaTipo != TipoItem.Bancada && p.CarregaTipo != TipoItem.Bau && p.CarregaTipo != TipoItem.Mesa) return false;
        Matrix4x4 inv = Matrix4x4.Transpose(sh.Rot);
        Vector3 local = Vector3.Transform(PontoDeLargar(p) - sh.Position, inv);
        if (MathF.Abs(local.X) > sh.HalfWid || MathF.Abs(local.Z) > sh.HalfLen) return false;
        var alvo = new Vector3(local.X, sh.DeckY, local.Z);
        if (!CabeNoConves(sh, p.CarregaTipo, p.CarregaSub, alvo)) return false;
        if (p.CarregaTipo == TipoItem.Bau) sh.PlantaBau(local.X, local.Z, sh.DeckY);
        else if (p.CarregaTipo == TipoItem.Mesa) sh.PlantaMesa(local.X, local.Z, sh.DeckY, TipoMesaDeBordo.Cartas, false, 0f);
        else sh.PlantaBancada((TipoBancada)p.CarregaSub, local.X, local.Z, sh.DeckY);
        // Taken from the backpack only after the piece is planted.
        Consome(p);
        return true;
    }

    public static void LargaNoChao(SimWorld w, PlayerState p)
    {
        if (!p.Carregando) return;
        if (p.CarregaTipo == TipoItem.Bau || p.CarregaTipo == TipoItem.Bancada || p.CarregaTipo == TipoItem.Mesa)
        {
            Vector3 o = PontoDeLargar(p);
            float tch = w.TerrainAt(o.X, o.Z);   // em terreno jogavel "chao" e a costa
            // float.MinValue means no terrain value, so the carried height is kept.
            if (tch > float.MinValue) o.Y = tch;
            var m = new MovelNoMundo(p.CarregaTipo, p.CarregaSub, o, p.FacingYaw) { Id = w.ProximoMovelId++ };

            // Largado em cima do navio: fica marcado "no navio" e anda com ele.
            ShipState? solto = w.Ship;
            if (solto != null)
            {
                Matrix4x4 invS = Matrix4x4.Transpose(solto.Rot);
                Vector3 local = Vector3.Transform(o - solto.Position, invS);
                if (MathF.Abs(local.X) <= solto.HalfWid && MathF.Abs(local.Z) <= solto.HalfLen)
                {
                    // Storing yaw relative to the ship lets PregaNoConves rebuild the world yaw as
                    // the ship turns.
                    local.Y = solto.DeckY;
                    m.NoNavio = true; m.LocalNavio = local; m.YawLocal = p.FacingYaw - solto.Yaw;
                }
            }
            w.Moveis.Add(m);
            Consome(p);
            return;
        }

        var r = new Rng(w.Tick * 17 + p.CarregaSub);
        // O tesouro largado vira item no chao, assentado no alvo; no convés, anda com o navio.
        Alvo(w, p, out Vector3 corpo, out bool noNavio, out _, out _);
        ItemNoChao it = Queda.Larga(w, corpo + new Vector3(0, 0.06f, 0), p.CarregaTipo, p.CarregaSub, 1, ref r, default, assenta: true);
        it.Giro = p.FacingYaw;
        it.PagaDaCabeca = p.CarregaPaga;
        if (noNavio)
        {
            ShipState? sh = w.Ship;
            if (sh != null)
            {
                Matrix4x4 inv = Matrix4x4.Transpose(sh.Rot);
                it.NoNavio = true;
                it.Giro = p.FacingYaw - sh.Yaw;
                // The 0.06 lift is applied in the ship frame. Pos is then rebuilt from LocalNavio
                // so both agree at once.
                it.LocalNavio = Vector3.Transform(corpo - sh.Position, inv) + new Vector3(0, 0.06f, 0);
                it.Pos = Vector3.Transform(it.LocalNavio, sh.Rot) + sh.Position;
            }
        }
        Consome(p);
    }
}
