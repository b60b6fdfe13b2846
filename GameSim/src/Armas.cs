/*
 * Replaces every long bow in the world with a plain bow. The material part of the weapon code is
 * kept (Materias.Da into Materias.Compoe), and any forge is rebuilt as an Arco forge carrying the
 * same cubes. RemoveArcosLongos walks player hands and backpacks, furniture, ship chests, items on
 * the ground and skeletons, in that order. EhArco, EhAnel and Carrega classify a weapon code by
 * its mold alone.
 */
using System.Collections.Generic;

namespace GameSim;

public static class Armas
{
    public static bool EhArco(int arma)
    {
        int m = Materias.Molde(arma);
        return m == (int)TipoEspada.Arco || m == (int)TipoEspada.ArcoLongo;
    }

    public static bool EhAnel(int arma)
    {
        int m = Materias.Molde(arma);
        return m == (int)TipoEspada.AnelCobre || m == (int)TipoEspada.AnelAbissal;
    }

    public static bool Carrega(int arma) => EhArco(arma) || EhAnel(arma);

    /// <summary>
    /// Codes whose mold is not ArcoLongo come back unchanged, so skeleton weapons can be passed
    /// through without a check first.
    /// </summary>
    public static int SemArcoLongo(int sub)
    {
        if (Materias.Molde(sub) != (int)TipoEspada.ArcoLongo) return sub;
        return Materias.Compoe((int)TipoEspada.Arco, Materias.Da(sub));
    }

    /// <summary>
    /// A null forge stays null; otherwise a new Arco forge gets a copy of the old cube list.
    /// </summary>
    private static ArmaForjada ForjaSemArcoLongo(ArmaForjada antiga)
    {
        if (antiga == null) return null;
        var nova = new ArmaForjada(TipoEspada.Arco);
        nova.Cubos.AddRange(antiga.Cubos);
        return nova;
    }

    private static void Converte(ref ItemPilha item)
    {
        if (item.Vazio || item.Tipo != TipoItem.Espada) return;
        if (Materias.Molde(item.Sub) != (int)TipoEspada.ArcoLongo) return;
        item.Sub = SemArcoLongo(item.Sub);
        item.Forja = ForjaSemArcoLongo(item.Forja);
    }

    private static void Converte(Inventario inventario)
    {
        // Only slots 0 to 23 are visited; each slot is converted in place through its ref.
        for (int i = 0; i < 24; i++) Converte(ref inventario[i]);
    }


    public static void RemoveArcosLongos(SimWorld world)
    {
        foreach (var (_, p) in world.Players)
        {
            if (Materias.Molde(p.EspadaAtual) == (int)TipoEspada.ArcoLongo)
            {
                p.EspadaAtual = SemArcoLongo(p.EspadaAtual);
                // The forge is swapped together with the weapon code so the hand's stats and its
                // forge stay paired.
                p.ForjaNaMao = ForjaSemArcoLongo(p.ForjaNaMao);
            }
            Converte(p.Mochila);
        }

        foreach (var m in world.Moveis) Converte(m.Itens);

        var ship = world.Ship;
        if (ship != null)
            foreach (var b in ship.Baus) Converte(b.Itens);

        foreach (var it in world.NoChao)
        {
            if (it.Tipo != TipoItem.Espada) continue;
            if (Materias.Molde(it.Sub) != (int)TipoEspada.ArcoLongo) continue;
            it.Sub = SemArcoLongo(it.Sub);
            it.Forja = ForjaSemArcoLongo(it.Forja);
        }

        foreach (var eq in world.Esqueletos) eq.Arma = SemArcoLongo(eq.Arma);
    }
}
