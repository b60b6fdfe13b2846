using System;
using System.Numerics;

namespace GameSim;

/// <summary>
/// O TIMAO de guiar — a roda de leme em voxels, e o pedestal que a sustenta.
/// </summary>
public static class TimaoModelo
{
    /// <summary>Tamanho de um bloco do modelo.</summary>
    public const float B = 0.06f;

    /// <summary>O raio externo do aro, em BLOCOS; os pegadores saem daqui.</summary>
    const int RaioAro = 13;

    /// <summary>Uma roda de leme: um anel de tabua, oito raios, o cubo de metal no meio
    /// e oito pegadores de corrimao que saem do aro.</summary>
    public static Voxels Roda()
    {
        // 16 is where the handles end; the grid must reach it or the handles fall outside.
        int raio = 16;
        var v = new Voxels(-raio, -raio, -1, raio * 2 + 1, raio * 2 + 1, 3);
        for (int x = -raio; x <= raio; x++)
        for (int z = -raio; z <= raio; z++)
        {
            float d = MathF.Sqrt(x * x + z * z);
            // The rim covers distances 11.5 to 13.5 from the centre.
            bool aro = d <= RaioAro + .5f && d >= RaioAro - 1.5f;
            // Raios so por dentro do aro.
            bool raios = false;
            if (d <= RaioAro - 1f && d > 1.5f)
            {
                const float Oito = MathF.PI / 4f;
                var dif = MathF.Atan2(x, z);
                // The angle off the nearest multiple of 45°, times the distance, approximates the
                // distance to the spoke line; under 1 gives a spoke about two blocks wide.
                raios = MathF.Abs(dif - MathF.Round(dif / Oito) * Oito) * d < 1f;
            }
            bool cubo = d <= 2.5f;
            if (!(aro || raios || cubo)) continue;
            var bloco = cubo ? BlocoCasa.Metal : BlocoCasa.Tabua;
            // Rim and hub fill all three layers; spokes fill only the middle one.
            for (int y = -1; y <= 1; y++)
                if (aro || cubo || y == 0) v.Set(z, x, y, (byte)bloco);
        }
        // Os pegadores: oito hastes de corrimao do aro ate a beirada.
        for (int i = 0; i < 8; i++)
        {
            var dif = i * MathF.PI / 4f;
            // From the rim out to 16 gives four blocks per handle, at the same angles as the
            // spokes.
            for (int r = RaioAro; r <= 16; r++)
            {
                int bx = (int)MathF.Round(MathF.Cos(dif) * r);
                int bz = (int)MathF.Round(MathF.Sin(dif) * r);
                for (int y = -1; y <= 1; y++) v.Set(bx, bz, y, (byte)BlocoCasa.Viga);
            }
        }
        return v;
    }

    /// <summary>O suporte da roda: uma base escalonada e uma coluna redonda, com um eixo
    /// de metal no alto.</summary>
    public static Voxels Pedestal()
    {
        var v = new Voxels(-5, 0, -5, 11, 15, 11);
        // Base de viga nas duas primeiras camadas, coluna de tabua acima.
        for (int y = 0; y < 14; y++)
        {
            // Steps: radius 4.2 in layers 0-1, 3.2 in layers 2-3, and 2.2 up to layer 13.
            var r = y < 2 ? 4.2f : y < 4 ? 3.2f : 2.2f;
            for (int x = -5; x <= 5; x++)
            for (int z = -5; z <= 5; z++)
            {
                if (MathF.Sqrt(x * x + z * z) > r) continue;
                var b = y < 2 ? BlocoCasa.Viga : BlocoCasa.Tabua;
                v.Set(z, y, x, (byte)b);
            }
        }
        const int LadoEixo = 3;
        // The axle top is tied to RaioAro, and the grid is 15 tall, so RaioAro must stay at most
        // 14. Layers 11-13 overwrite the column with metal, 3.2 wide against the column's 2.2.
        for (int y = 11; y <= RaioAro; y++)
        for (int x = -LadoEixo; x <= LadoEixo; x++)
        for (int z = -LadoEixo; z <= LadoEixo; z++)
            if (MathF.Sqrt(x * x + z * z) <= LadoEixo + .2f) v.Set(z, y, x, (byte)BlocoCasa.Metal);
        return v;
    }
}
