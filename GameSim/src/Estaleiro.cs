/*
 * Manages the player's single ship in the water (w.Ship) and the set of owned hulls (w.Frota).
 * Compra and Crafta deliver a sloop through Entrega at the berth from Berco. Melhora swaps the
 * current hull for a brig and carries the deck contents across. Troca puts another owned hull in
 * the water. Wear, upgrades and paint of the hull being left are stored in SimWorld dictionaries
 * keyed by ShipKind, and restored when that kind returns. Every public action reports success as a
 * bool and writes its refusal text to porque, which is empty on success.
 */
using System;
using System.Numerics;

namespace GameSim;

/// <summary>O estaleiro do porto: compra, fabrica, melhora, troca e repara o navio do jogador.</summary>
public static class Estaleiro
{
    /// <summary>
    /// Sloop price in coins, and the material quantities Crafta takes instead of coins.
    /// </summary>
    public const int PrecoChalupa = 400, Madeira = 30, Pedra = 20, Fibra = 15;
    public const int PrecoBrigue = 2600, BrigueMadeira = 120, BriguePedra = 40, BrigueFibra = 60, BrigueFerro = 25;

    /// <summary>Onde o navio entregue fica: 24 unidades além da raiz da doca, na linha do mar.</summary>
    public static Vector3 Berco(Porto pt)
    {
        Vector3 dir = pt.RaizDoca - pt.Centro;
        dir.Y = 0f;
        // The direction is flattened to the horizontal. If its length is nearly zero, +Z is used
        // to avoid normalizing a zero vector. Example: RaizDoca (10,5,0) and Centro at the origin
        // give dir (1,0,0), pos (34,5,0), and the result (34,0,0).
        dir = dir.LengthSquared() < 0.001f ? new Vector3(0f, 0f, 1f) : Vector3.Normalize(dir);
        Vector3 pos = pt.RaizDoca + dir * 24f;
        return new Vector3(pos.X, 0f, pos.Z);
    }

    public static bool Compra(SimWorld w, PlayerState p, Porto pt, out string porque)
    {
        // Only a ship in the water blocks the purchase. Coins are taken before delivery.
        if (w.Ship != null) { porque = "VOCE JA TEM NAVIO"; return false; }
        if (p.Moedas < PrecoChalupa) { porque = $"A CHALUPA CUSTA {PrecoChalupa} MOEDAS"; return false; }
        p.Moedas -= PrecoChalupa;
        Entrega(w, pt);
        porque = "";
        return true;
    }

    /// <summary>
    /// Returns the fixed brig price; w is not read.
    /// </summary>
    public static int PrecoBrigueAgora(SimWorld w) => PrecoBrigue;

    /// <summary>Troca o navio atual por um brigue, pago em moedas ou em material. O que estava no convés
    /// (estações, mesas soltas e baús com o conteúdo) e as balas passam para o casco novo.</summary>
    public static bool Melhora(SimWorld w, PlayerState p, Porto pt, out string porque)
    {
        ShipState velho = w.Ship;
        // Only an existing brig, in the water or in the fleet, is refused. With no ship in the
        // water and no brig owned, the brig can still be bought outright.
        if (velho != null && velho.Spec.Kind == ShipKind.Brigue) { porque = "O BRIGUE JA E O MAIOR ESTALEIRO DAQUI"; return false; }
        if (w.Frota.Contains(ShipKind.Brigue)) { porque = "O BRIGUE JA E SEU, TROQUE DE CASCO"; return false; }

        int preco = PrecoBrigueAgora(w);
        // Coins and material can both be enough. In that case coins are charged and the material
        // stays in the backpack.
        bool temMaterial = p.Mochila.Conta(TipoItem.Recurso, 5) >= BrigueMadeira
            && p.Mochila.Conta(TipoItem.Recurso, 1) >= BriguePedra
            && p.Mochila.Conta(TipoItem.Recurso, 3) >= BrigueFibra
            && p.Mochila.Conta(TipoItem.Recurso, 9) >= BrigueFerro;
        bool temMoedas = p.Moedas >= preco;
        if (!temMoedas && !temMaterial)
        {
            porque = $"O BRIGUE PEDE {preco} MOEDAS OU {BrigueMadeira} MADEIRA, {BriguePedra} PEDRA, {BrigueFibra} FIBRA E {BrigueFerro} FERRO";
            return false;
        }
        if (temMoedas) p.Moedas -= preco;
        else
        {
            // Material is removed only after all four counts have passed.
            p.Mochila.Tira(TipoItem.Recurso, 5, BrigueMadeira);
            p.Mochila.Tira(TipoItem.Recurso, 1, BriguePedra);
            p.Mochila.Tira(TipoItem.Recurso, 3, BrigueFibra);
            p.Mochila.Tira(TipoItem.Recurso, 9, BrigueFerro);
        }

        Vector3 berco = Berco(pt);
        Vector3 rumo = pt.RaizDoca - pt.Centro;
        // The brig takes the old ship's position and heading. With no ship in the water, it
        // appears at the berth facing from the port centre towards the dock root.
        var novo = new ShipState(ShipKind.Brigue)
        {
            Position = velho != null ? velho.Position : berco,
            Yaw = velho != null ? velho.Yaw : MathF.Atan2(rumo.X, rumo.Z)
        };
        if (velho != null)
        {
            // Stations, loose tables and chests are replanted at the same local coordinates, at
            // the new hull's deck height. Fixed tables are not copied.
            foreach (BancadaNoNavio b in velho.Bancadas) novo.PlantaBancada(b.Tipo, b.Lx, b.Lz, novo.DeckY);
            foreach (MesaNoNavio m in velho.Mesas)
                if (!m.Fixa) novo.PlantaMesa(m.Lx, m.Lz, novo.DeckY, m.Tipo, false, m.LocalYaw);
            foreach (BauNoNavio bau in velho.Baus)
            {
                novo.PlantaBau(bau.Lx, bau.Lz, novo.DeckY);
                // The chest just planted is read back as the last entry of the list, and its 24
                // slots are copied one by one.
                Inventario itens = novo.Baus[novo.Baus.Count - 1].Itens;
                for (int i = 0; i < 24; i++) itens[i] = bau.Itens[i];
            }
            for (int i = 0; i < 4; i++) novo.Balas[i] = velho.Balas[i];
        }
        // Adds 20 balls to slot 0, capped by the new barrel. Example: 15 balls with a capacity of
        // 30 gives 30.
        novo.Balas[0] = Math.Min(novo.CapDoBarril, novo.Balas[0] + 20);
        if (velho != null)
        {
            // The old hull's wear, upgrades and paint are stored under its kind so Troca can
            // restore them. Upgrades are cloned so that later changes to the live array do not
            // reach the stored copy.
            w.DesgasteDaFrota[velho.Spec.Kind] = velho.Desgaste;
            w.UpgradesDaFrota[velho.Spec.Kind] = (byte[])velho.Upgrades.Clone();
            w.PinturaDaFrota[velho.Spec.Kind] = velho.Pintura;
        }
        w.Ship = novo;
        // The old hull is not removed from Frota, so it can still be brought back with Troca.
        w.Frota.Add(ShipKind.Brigue);
        porque = "";
        return true;
    }

    public static bool Crafta(SimWorld w, PlayerState p, Porto pt, out string porque)
    {
        if (w.Ship != null) { porque = "VOCE JA TEM NAVIO"; return false; }
        bool temMaterial = p.Mochila.Conta(TipoItem.Recurso, 5) >= Madeira
            && p.Mochila.Conta(TipoItem.Recurso, 1) >= Pedra
            && p.Mochila.Conta(TipoItem.Recurso, 3) >= Fibra;
        if (!temMaterial) { porque = $"PEDE {Madeira} MADEIRA, {Pedra} PEDRA E {Fibra} FIBRA"; return false; }
        // Material is removed only once all three counts have passed.
        p.Mochila.Tira(TipoItem.Recurso, 5, Madeira);
        p.Mochila.Tira(TipoItem.Recurso, 1, Pedra);
        p.Mochila.Tira(TipoItem.Recurso, 3, Fibra);
        Entrega(w, pt);
        porque = "";
        return true;
    }

    /// <summary>Só se troca de casco com o convés livre de estações, mesas e baús.</summary>
    public static bool ConvesVazio(SimWorld w, out string porque)
    {
        porque = "";
        ShipState navio = w.Ship;
        // With no ship in the water the deck counts as empty. Fixed tables never block a swap.
        if (navio == null) return true;
        if (navio.Bancadas.Count > 0) { porque = "TIRE AS ESTACOES DO CONVES ANTES DE TROCAR"; return false; }
        if (navio.Mesas.Exists(m => !m.Fixa)) { porque = "TIRE A MESA DE CARTAS ANTES DE TROCAR"; return false; }
        if (navio.Baus.Count > 0) { porque = "TIRE OS BAUS DO CONVES ANTES DE TROCAR"; return false; }
        return true;
    }

    /// <summary>Põe na água outro casco da frota. O atual deixa guardados desgaste, melhorias e pintura.</summary>
    public static bool Troca(SimWorld w, Porto pt, ShipKind alvo, out string porque)
    {
        if (!w.Frota.Contains(alvo)) { porque = "ESSE CASCO AINDA NAO E SEU"; return false; }
        if (w.Ship != null && w.Ship.Spec.Kind == alvo) { porque = "VOCE JA ESTA NELE"; return false; }
        if (w.DividaDeVaga > 0) { porque = $"A VAGA ESTA DEVENDO {w.DividaDeVaga} MOEDAS"; return false; }
        // ConvesVazio fills porque with its own refusal text, which is passed straight on.
        if (!ConvesVazio(w, out porque)) return false;

        Vector3 berco = Berco(pt);
        Vector3 rumo = pt.RaizDoca - pt.Centro;
        ShipState atual = w.Ship;
        // The current hull's state is saved before it is replaced; otherwise its wear and upgrades
        // would be lost.
        if (atual != null)
        {
            w.DesgasteDaFrota[atual.Spec.Kind] = atual.Desgaste;
            w.UpgradesDaFrota[atual.Spec.Kind] = (byte[])atual.Upgrades.Clone();
            w.PinturaDaFrota[atual.Spec.Kind] = atual.Pintura;
        }
        w.Ship = new ShipState(alvo)
        {
            Position = atual?.Position ?? berco,
            Yaw = atual?.Yaw ?? MathF.Atan2(rumo.X, rumo.Z),
            Desgaste = w.DesgasteDaFrota.TryGetValue(alvo, out float desgaste) ? desgaste : 0f
        };
        // Cloned again, so the stored copy and the ship's live array do not share changes.
        if (w.UpgradesDaFrota.TryGetValue(alvo, out byte[] upgrades)) w.Ship.Upgrades = (byte[])upgrades.Clone();
        if (w.PinturaDaFrota.TryGetValue(alvo, out byte pintura)) w.Ship.Pintura = pintura;
        if (atual != null)
            for (int i = 0; i < 4; i++) w.Ship.Balas[i] = Math.Min(w.Ship.CapDoBarril, atual.Balas[i]);
        porque = "";
        return true;
    }

    public static bool PagaVaga(SimWorld w, PlayerState p, out string porque)
    {
        if (w.DividaDeVaga <= 0) { porque = "A VAGA ESTA EM DIA"; return false; }
        if (p.Moedas < w.DividaDeVaga) { porque = $"A VAGA DEVE {w.DividaDeVaga} MOEDAS"; return false; }
        p.Moedas -= w.DividaDeVaga;
        w.DividaDeVaga = 0;
        porque = "";
        return true;
    }

    public static bool Repara(SimWorld w, PlayerState p, out string porque)
    {
        ShipState navio = w.Ship;
        if (navio == null) { porque = "SEM NAVIO NA AGUA"; return false; }
        // Wear below 0.005 counts as a new hull, so no repair is charged.
        if (navio.Desgaste < 0.005f) { porque = "O CASCO ESTA NOVO"; return false; }
        int preco = Casco.PrecoDoReparo(navio);
        if (p.Moedas < preco) { porque = $"O REPARO CUSTA {preco} MOEDAS"; return false; }
        p.Moedas -= preco;
        // A paid repair always sets wear back to zero, whatever the amount.
        navio.Desgaste = 0f;
        porque = "";
        return true;
    }

    /// <summary>
    /// Replaces w.Ship without saving the old one, so both callers first make sure no ship is in
    /// the water. The new sloop starts with 20 balls in slot 0.
    /// </summary>
    static void Entrega(SimWorld w, Porto pt)
    {
        Vector3 berco = Berco(pt);
        Vector3 rumo = pt.RaizDoca - pt.Centro;
        float yaw = MathF.Atan2(rumo.X, rumo.Z);
        w.Ship = new ShipState(ShipKind.Chalupa) { Position = berco, Yaw = yaw };
        w.Ship.Balas[0] = 20;
        w.Frota.Add(ShipKind.Chalupa);
    }
}
