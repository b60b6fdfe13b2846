/*
 * Builds the furniture list for one house. The island role picks a fixed layout, and each piece is
 * placed in the house's local space at offsets from bounds derived from its voxel grid. One random
 * generator, seeded from the given seed, supplies both the optional extras and each piece's own
 * seed, so equal inputs give identical layouts.
 */
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>
/// Decide o mobiliário de uma casa a partir do PAPEL da ilha e da geometria.
/// </summary>
public static class Mobiliador
{
    public static List<MovelPosto> Para(Construcao cs, Papel papel, int seed)
    {
        var lista = new List<MovelPosto>();
        if (cs.Tipo == TipoCasa.Doca) return lista; // doca não tem mobília
        // Ed and Ee draw a piece seed from this generator in call order, so reordering or adding
        // calls changes the seed of every later piece.
        var r = new Rng(seed ^ 0xB11A);
        // Interior bounds are the voxel bounds inset by 2 and halved: X0 0 and NX 12 give cx 1,
        // cxe 5 and xm 3; Z0 0 and NZ 10 give pz 1, doPz 4, frente 3.45 and trasZ 1.55.
        float cx = (cs.V.X0 + 2) / 2f, cxe = (cs.V.X0 + cs.V.NX - 2) / 2f;
        float pz = (cs.V.Z0 + 2) / 2f, doPz = (cs.V.Z0 + cs.V.NZ - 2) / 2f;
        float xm = (cx + cxe) / 2f, frente = doPz - 0.55f, trasZ = pz + 0.55f, chao = 0.5f;

        Papel? desenho = papel;
        switch (desenho)
        {
            case Papel.Cartografo:
                if (cs.Tipo == TipoCasa.Cabana)
                {
                    // Pairs of chests fill rows stepping back 1.45 from the front until trasZ +
                    // 0.5. With frente 3.45 and trasZ 1.55 only the row at 3.15 fits, and a hut
                    // shallow enough that frente - 0.3 is below trasZ + 0.5 gets no row at all.
                    for (float base1 = frente - 0.3f; base1 >= trasZ + 0.5f; base1 -= 1.45f)
                    {
                        Ed(TipoMovel.Bau, cx + 0.5f, base1, q: 1);
                        Ed(TipoMovel.Bau, cxe - 0.5f, base1, q: 1);
                    }
                    // Widths of at least 3.8 take the map table; narrower huts get a third chest
                    // in its place.
                    if (cxe - cx >= 3.8f) Ed(TipoMovel.MesaMapas, xm, frente - 0.2f);
                    else Ed(TipoMovel.Bau, xm, frente - 0.3f);
                }
                else
                {
                    Ed(TipoMovel.MesaMapas, xm, frente - 0.6f);
                    Ed(TipoMovel.Estante, cx + 0.9f, frente);
                    Ed(TipoMovel.Bau, cxe - 0.8f, frente);
                }
                break;
            case Papel.Ferreiro:
                // Forja + bigorna.
                Ee(TipoMovel.Forja, -1); Ee(TipoMovel.Bigorna, 1);
                Ed(TipoMovel.Bau, cx + 0.8f, frente);
                break;
            case Papel.Armas:
                // The counter sits 0.4 toward the front from the midpoint between pz and doPz.
                Ed(TipoMovel.Balcao, xm, (pz + doPz) / 2 + 0.4f);
                Ee(TipoMovel.Bancada, -1);
                Ed(TipoMovel.CavaleteArmas, xm + 1.6f, frente);
                break;
            case Papel.Armaduras:
                Ed(TipoMovel.Balcao, xm, (pz + doPz) / 2 + 0.4f);
                Ed(TipoMovel.Manequim, xm - 1.4f, frente);
                Ed(TipoMovel.Manequim, xm + 1.4f, frente);
                Ee(TipoMovel.MesaCostura, -1);
                Ee(TipoMovel.Bigorna, 1);
                break;
            case Papel.Itens:
                Ed(TipoMovel.Balcao, xm, (pz + doPz) / 2 + 0.4f);     // exposição
                Ed(TipoMovel.Estante, cx + 0.9f, frente);            // e mercadoria ao fundo
                Ed(TipoMovel.Estante, cxe - 0.9f, frente);
                break;
            case Papel.Identificador:
                Ed(TipoMovel.MesaMapas, xm, frente - 0.6f);
                Ed(TipoMovel.Bau, cx + 0.8f, frente);
                Ed(TipoMovel.Estante, cxe - 0.9f, frente);
                break;
            case Papel.Treinador:
                Ed(TipoMovel.CavaleteArmas, xm, frente);
                Ed(TipoMovel.Rede, cx + 1.3f, frente - 0.5f);
                Ed(TipoMovel.Tamborete, cxe - 0.8f, (pz + doPz) / 2);
                break;
            case Papel.Taberna:
                Ed(TipoMovel.Balcao, xm + 1.0f, frente - 0.5f);
                Ed(TipoMovel.Estante, cxe - 0.9f, frente);
                Ed(TipoMovel.MesaRedonda, cx + 1.6f, trasZ + 1.6f);
                Ed(TipoMovel.Tamborete, cx + 0.8f, trasZ + 1.6f);
                Ed(TipoMovel.Tamborete, cx + 2.4f, trasZ + 1.0f);
                Ed(TipoMovel.MesaRedonda, cxe - 1.8f, trasZ + 1.2f);
                Ed(TipoMovel.Tamborete, cxe - 1.0f, trasZ + 2.0f);
                break;
            case Papel.Alfaiate:
                Ed(TipoMovel.Balcao, xm, (pz + doPz) / 2 + 0.4f);
                Ee(TipoMovel.MesaCostura, -1);
                Ed(TipoMovel.Manequim, xm + 1.5f, frente);
                Ed(TipoMovel.Estante, cx + 0.9f, frente);
                break;
            case Papel.Deposito:
                // Serraria + bancada + baús.
                Ee(TipoMovel.Serraria, -1);
                Ee(TipoMovel.Bancada, 1);
                Ed(TipoMovel.Bau, cx + 1.0f, frente);
                Ed(TipoMovel.Bau, cx + 2.4f, frente - 0.3f);
                break;
            default: // Generico
                Ed(TipoMovel.Cama, cx + 0.9f, frente - 1.0f);
                Ed(TipoMovel.Bau, cx + 0.8f, trasZ + 0.4f);
                Ed(TipoMovel.MesaRedonda, cxe - 1.4f, (pz + doPz) / 2);
                Ed(TipoMovel.Tamborete, cxe - 2.4f, (pz + doPz) / 2 - 0.6f);
                // Half of generic houses get a hammock, decided by a draw from the shared
                // generator.
                if (r.Float() < 0.5f) Ed(TipoMovel.Rede, cxe - 1.3f, frente - 0.4f);
                break;
        }
        return lista;

        // Free-standing pieces sit at height chao 0.5; q is the quarter-turn yaw, passed only by
        // the hut chests.
        void Ed(TipoMovel t, float x, float z, int q = 0)
            => lista.Add(new MovelPosto(t, (int)r.Next(), new Vector3(x, chao, z), q));
        // Paired work pieces go 2.2 either side of xm, with lado -1 on the lower X side and 1 on
        // the higher, at height 0.05 and z = trasZ - 2.3; with pz 1 that z is -0.75.
        void Ee(TipoMovel t, int lado)
            => lista.Add(new MovelPosto(t, (int)r.Next(), new Vector3(xm + lado * 2.2f, 0.05f, trasZ - 2.3f), 0));
    }
}
