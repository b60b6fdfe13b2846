/*
 * Sells hull paints for coins, with index 0 free and paint p costing 300 + 60p.
 */
using System;

namespace GameSim;

/// <summary>Pinturas do casco. 0 e a madeira do estaleiro de graca; o resto se
/// compra num porto.</summary>
public static class Pinturas
{
    public const int Quantas = 6;

    public static readonly string[] Nomes =
        { "MADEIRA", "PRETO DE PICHE", "AZUL DO ABISMO", "VERMELHO SANGUE", "BRANCO DE CAL", "VERDE MUSGO" };

    /// <summary>
    /// Paint 1 costs 360 and paint 5 costs 600.
    /// </summary>
    public static int Preco(int p) => p == 0 ? 0 : 300 + 60 * p;

    public static bool Pinta(ShipState sh, PlayerState p, int pintura, out string porque)
    {
        // Out-of-range requests clamp to the nearest valid paint.
        pintura = Math.Clamp(pintura, 0, Quantas - 1);
        if (sh.Pintura == pintura) { porque = "JA ESTA ASSIM"; return false; }
        int custo = Preco(pintura);
        if (p.Moedas < custo) { porque = $"{Nomes[pintura]} CUSTA {custo}"; return false; }
        // Coins are deducted only after both refusals are ruled out, so a refused call changes
        // nothing.
        p.Moedas -= custo;
        sh.Pintura = (byte)pintura;
        porque = "";
        return true;
    }
}
