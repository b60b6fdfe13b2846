using System;

namespace GameSim;

/// <summary>
/// A bússola de bolso em voxels: a caixa de madeira com o disco da face, a rosa
/// com oito raios e as letras cardeais, e a agulha, a única parte que gira.
/// </summary>
public static class BussolaModelo
{
    /// <summary>O bloco do modelo.</summary>
    public const float B = 0.01f;

    // Os índices da paleta da bússola.
    public const byte Madeira = 1; public const byte MadeiraC = 2;
    public const byte Metal = 3; public const byte Face = 4;
    public const byte Tinta = 5; public const byte Norte = 6; public const byte Rabo = 7;

    private const int RaioFora = 11;   // meia caixa: o caso é de 22 blocos de lado
    private const int RaioFace = 9;    // raio do disco da face

    /// <summary>A caixa redonda: o fundo de madeira, a borda alta em madeira e
    /// metal, e o disco da face no meio.</summary>
    public static Voxels Caixa()
    {
        int r = RaioFora;
        // The box spans -11..11 on X and Z (23 blocks) and is 7 layers tall, with layers 0 to 4
        // filled.
        var v = new Voxels(-r, 0, -r, r * 2 + 1, 7, r * 2 + 1);
        for (int z = -r; z <= r; z++)
            for (int x = -r; x <= r; x++)
            {
                float d = MathF.Sqrt(x * x + z * z);
                // The half-block slack rounds the disc's edge.
                if (d > r + 0.5f) continue;   // os cantos saem
                v.Set(x, 0, z, Madeira);
                // Light wood sits under the face and dark wood under the rim.
                v.Set(x, 1, z, d > RaioFace + 0.5f ? Madeira : MadeiraC);
                // The rim is everything beyond radius 9.5. It is wood, light wood and metal on
                // layers 2 to 4.
                if (d > RaioFace + 0.5f)      // a borda
                {
                    v.Set(x, 2, z, Madeira);
                    v.Set(x, 3, z, MadeiraC);
                    v.Set(x, 4, z, Metal);
                }
                else
                {
                    v.Set(x, 2, z, Face);      // o disco da face
                }
            }
        return v;
    }

    /// <summary>
    /// A rosa: oito raios a cada 45°, os das cardeais mais compridos, e as
    /// quatro letras cardeais.
    /// </summary>
    public static Voxels Rosa()
    {
        int r = RaioFora;
        var v = new Voxels(-r, 0, -r, r * 2 + 1, 5, r * 2 + 1);
        for (int i = 0; i < 8; i++)
        {
            // With x = sin and z = cos, i = 0 points to +Z, where the N sits.
            float ang = i * MathF.PI / 4f;
            // Raios alternados: dois blocos nas cardeais, um nas colaterais.
            int comp = (i % 2 == 0) ? 2 : 1;
            // Cardinal rays cover radii 7 and 8. Collateral rays cover radius 8 only.
            for (int k = 9 - comp; k <= 8; k++)
            {
                // Rounding puts a collateral tip at k = 8 on (6, 6), since sin 45° · 8 ≈ 5.66.
                int x = (int)MathF.Round(MathF.Sin(ang) * k);
                int z = (int)MathF.Round(MathF.Cos(ang) * k);
                v.Set(x, 3, z, Tinta);
            }
        }

        // The letters sit at radius 6 on layer 3, the same layer as the rays.
        Letra(v, LetraN, 0, 6, Tinta);
        Letra(v, LetraS, 0, -6, Tinta);
        Letra(v, LetraL, 6, 0, Tinta);
        Letra(v, LetraO, -6, 0, Tinta);
        return v;
    }

    /// <summary>
    /// A agulha: a metade norte de uma cor e a outra de outra, comprida e chata
    /// sobre o centro do mostrador, com o eixo de metal no meio.
    /// </summary>
    public static Voxels Agulha()
    {
        // The needle spans x -2..2, z -6..6 and two layers.
        var v = new Voxels(-2, 0, -6, 5, 2, 13);   // chata: nada de cabeça
        for (int z = -5; z <= 5; z++)
        {
            // The needle is 3 blocks wide for |z| ≤ 2 and 1 block elsewhere.
            int meia = (z > -4 && z < 4 && MathF.Abs(z) <= 2f) ? 1 : 0;
            for (int x = -meia; x <= meia; x++)
                v.Set(x, 0, z, z >= 0 ? Norte : Rabo);
        }
        // The pivot sits one layer above the centre.
        v.Set(0, 1, 0, Metal);
        return v;
    }

    // letras 3×5; a primeira linha fica em z = +2 e a última em z = -2.
    static readonly string[] LetraN = { "X.X", "XXX", "XXX", "XXX", "X.X" };
    static readonly string[] LetraS = { "XXX", "X..", "XXX", "..X", "XXX" };
    static readonly string[] LetraL = { "X..", "X..", "X..", "X..", "XXX" };
    static readonly string[] LetraO = { "XXX", "X.X", "X.X", "X.X", "XXX" };

    static void Letra(Voxels v, string[] arte, int cx, int cz, byte cor)
    {
        for (int l = 0; l < arte.Length; l++)
            for (int c = 0; c < arte[l].Length; c++)
                if (arte[l][c] == 'X')
                {
                    // Columns 0..2 map to x -1..+1, and row 0 maps to z + 2.
                    int x = cx + c - 1;   // centrada no ponto dado
                    int z = cz + (2 - l);
                    v.Set(x, 3, z, cor);
                }
    }

}
