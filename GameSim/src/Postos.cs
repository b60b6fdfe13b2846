using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

public readonly record struct PostoDePirata(int Semente, Vector3 Centro, float Raio, int Nivel, int IlhaA, int IlhaB, float LarguraDoCanal);

/// <summary>
/// Monta os postos de um setor a partir do arquipélago. A área extra no arquipélago é para não
/// perder canal, ilha ou posto na fronteira quando a rota contrária mora no setor vizinho.
/// </summary>
public static class Postos
{
    public const float CanalMinimo = 200f;
    public static float CanalMaximo => SimConfig.PirataCanalMaxM;
    public const float LongeDoPorto = 320f;
    public static float Ocupacao => SimConfig.PirataOcupacaoDaRota;
    public static float RaioDaPatrulha => SimConfig.PirataRaioDaPatrulhaM;

    public static void NaArea(int semente, float x0, float z0, float x1, float z1, List<PostoDePirata> saida)
    {
        saida.Clear();
        float minX = MathF.Min(x0, x1), maxX = MathF.Max(x0, x1);
        float minZ = MathF.Min(z0, z1), maxZ = MathF.Max(z0, z1);
        // Pad the island query by the widest channel plus a margin, so both islands of a pair
        // whose post centre falls inside the box are fetched even when they lie in a neighbouring
        // sector.
        float banda = CanalMaximo + 235f + 100f;

        var ilhas = new List<FichaDeIlha>();
        Arquipelago.NaArea(semente, minX - banda, minZ - banda, maxX + banda, maxZ + banda, ilhas);

        for (int a = 0; a < ilhas.Count; a++)
        for (int b = a + 1; b < ilhas.Count; b++)
        {
            FichaDeIlha ilhaA = ilhas[a], ilhaB = ilhas[b];
            // Equal seeds are treated as the same island and are never paired.
            if (ilhaA.Semente == ilhaB.Semente) continue;
            // Ordering the pair by seed means every sector feeds the same inputs to Sorteio and to
            // the post seed, whatever the list order.
            if (ilhaA.Semente > ilhaB.Semente) (ilhaA, ilhaB) = (ilhaB, ilhaA);

            float dx = ilhaA.Centro.X - ilhaB.Centro.X, dz = ilhaA.Centro.Z - ilhaB.Centro.Z;
            float distancia = MathF.Sqrt(dx * dx + dz * dz);
            float canal = distancia - ilhaA.RaioM - ilhaB.RaioM;
            if (canal < CanalMinimo || canal > CanalMaximo) continue;

            // Puts the centre in the middle of the gap between the shores. For example, radii 300
            // and 200 with centres 900 apart give a channel of 400 and t = 500/900, so the point
            // is 500 from A and 400 from B.
            float t = distancia <= 0.001f ? 0.5f : (ilhaA.RaioM + canal * 0.5f) / distancia;
            var centro = new Vector3(
                ilhaA.Centro.X + (ilhaB.Centro.X - ilhaA.Centro.X) * t,
                0f,
                ilhaA.Centro.Z + (ilhaB.Centro.Z - ilhaA.Centro.Z) * t);

            // O recorte é pelo centro do posto. A ilha pode ser de outro setor; o navio só nasce
            // no setor que realmente contém o ponto.
            if (centro.X < minX || centro.X > maxX || centro.Z < minZ || centro.Z > maxZ) continue;
            if (!Mundo.Dentro(centro.X, centro.Z)) continue;
            int nivel = Mundo.NivelEm(centro.X, centro.Z);
            if (nivel < Piratas.NivelMinimo) continue;
            float bercoX = centro.X - Mundo.Berco.X, bercoZ = centro.Z - Mundo.Berco.Z;
            // No post within 1600 units of Mundo.Berco.
            if (bercoX * bercoX + bercoZ * bercoZ < 1600f * 1600f) continue;
            if (PertoDeUmPorto(in ilhaA, centro) || PertoDeUmPorto(in ilhaB, centro)) continue;
            if (Arquipelago.Sorteio(semente, ilhaA.Semente, ilhaB.Semente, 41) >= Ocupacao) continue;

            int postoSemente = ilhaA.Semente * 31 + ilhaB.Semente * 5369127 + 590122;
            // The patrol radius is capped at 42% of the channel width; a 300-wide channel gives
            // 126.
            float raio = MathF.Min(RaioDaPatrulha, canal * 0.42f);
            saida.Add(new PostoDePirata(postoSemente, centro, raio, nivel, ilhaA.Semente, ilhaB.Semente, canal));
        }
    }

    private static bool PertoDeUmPorto(in FichaDeIlha f, Vector3 ponto)
    {
        bool temPorto = f.Papel is PapelDaIlha.Povoada or PapelDaIlha.Berco or PapelDaIlha.Mercador;
        if (!temPorto) return false;
        float dx = ponto.X - f.Centro.X, dz = ponto.Z - f.Centro.Z;
        // Distance is measured from the shoreline, not from the island centre.
        return MathF.Sqrt(dx * dx + dz * dz) - f.RaioM < LongeDoPorto;
    }

    /// <summary>Postos dentro de um raio do ponto. Os jogadores próximos podem ser de setores diferentes.</summary>
    public static void PertoDe(int semente, Vector3 onde, float raio, List<PostoDePirata> saida)
    {
        NaArea(semente, onde.X - raio, onde.Z - raio, onde.X + raio, onde.Z + raio, saida);
        // The box query is cut down to a circle. Iterating backwards keeps RemoveAt from skipping
        // entries.
        for (int i = saida.Count - 1; i >= 0; i--)
        {
            float dx = saida[i].Centro.X - onde.X, dz = saida[i].Centro.Z - onde.Z;
            if (dx * dx + dz * dz > raio * raio) saida.RemoveAt(i);
        }
    }
}
