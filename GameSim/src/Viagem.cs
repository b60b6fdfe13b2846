/*
 * Describes one contract trip offered by a faction post, as a list of dig sites with a pay per
 * site. Completa and Fechada are true once every site is found or delivered, and both are true for
 * an empty list. MesmaQue compares trips site by site in order; CovaDaIlha picks the first unfound
 * site on an island.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim
{

    public sealed class Viagem
    {
        public Faccao Patrao;
        public PostoDeContrato Posto;
        public int Nivel;
        public int PagaPorCova;
        public readonly List<Cova> Covas = new();

        /// <summary>
        /// Requires at least three sites, all sharing a single island seed.
        /// </summary>
        public bool Farta => Covas.Count >= 3 && Ilhas().Count == 1;

        public bool Completa
        {
            get
            {
                foreach (var c in Covas) if (!c.Achada) return false;
                return true;
            }
        }

        public List<int> Ilhas()
        {
            var lista = new List<int>();
            foreach (var c in Covas)
                if (!lista.Contains(c.IlhaSemente)) lista.Add(c.IlhaSemente);
            return lista;
        }

        public bool Fechada
        {
            get
            {
                foreach (var c in Covas) if (!c.Entregue) return false;
                return true;
            }
        }

        /// <summary>
        /// Order matters. Marks match when they lie within 2 units, since the squared distance is
        /// compared against 4.
        /// </summary>
        public bool MesmaQue(Viagem o)
        {
            if (o.Patrao != Patrao || o.Covas.Count != Covas.Count) return false;
            for (int i = 0; i < Covas.Count; i++)
                if (o.Covas[i].IlhaSemente != Covas[i].IlhaSemente
                    || Vector3.DistanceSquared(o.Covas[i].Marca, Covas[i].Marca) > 4f)
                    return false;
            return true;
        }

        public Cova? CovaDaIlha(int semente)
        {
            foreach (var c in Covas)
                if (c.IlhaSemente == semente && !c.Achada) return c;
            return null;
        }
    }
}
