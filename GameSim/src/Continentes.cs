using System;
using System.Collections.Generic;

namespace GameSim
{
    /// <summary>
    /// As ilhas grandes do mundo, e o clima próprio de cada uma.
    /// </summary>
    public static class Continentes
    {
        /// <summary>
        /// Quantas ilhas, no mínimo, a lista procura juntar.
        /// </summary>
        public const int Cargos = 4;

        /// <summary>
        /// The memo is keyed by world seed and Mundo.Forma; a change in either rebuilds the list.
        /// </summary>
        static int _memoSemente;
        static FormaDoMundo _memoForma;
        static List<FichaDeIlha>? _memo;

        public static void Todos(int sementeDoMundo, List<FichaDeIlha> saida)
        {
            // The lock guards only the memo. The list is built outside it, so callers that meet a
            // cold memo each build their own.
            lock (_trava)
            {
                if (_memo != null && _memoSemente == sementeDoMundo && _memoForma == Mundo.Forma)
                {
                    saida.Clear();
                    saida.AddRange(_memo);
                    return;
                }
            }
            var ilhas = new List<FichaDeIlha>();
            Arquipelago.NaArea(sementeDoMundo, -Mundo.MeiaLargura, -Mundo.MeiaAltura, Mundo.MeiaLargura, Mundo.MeiaAltura, ilhas);
            saida.Clear();
            // First pass: islands of at least Biomas.PorteMinimo, reefs excluded.
            foreach (var f in ilhas)
                if (f.Raio >= Biomas.PorteMinimo && f.Papel != PapelDaIlha.Recife) saida.Add(f);   // terra firme o bastante
            if (saida.Count < Cargos)               // mundo de poucas ilhas: abaixa a porta e pega as maiores
            {
                // Largest first, so the fallback takes the biggest islands.
                ilhas.Sort((a, b) => b.Raio.CompareTo(a.Raio));
                foreach (var f in ilhas)
                {
                    if (saida.Count >= Cargos) break;
                    bool fora = f.Papel is PapelDaIlha.Berco or PapelDaIlha.Recife or PapelDaIlha.Ilhota;
                    // The negated test skips islands the first pass already took. Below
                    // PorteMinimo, only a radius of 250 or more qualifies here.
                    if (!fora && !(f.Raio >= Biomas.PorteMinimo) && f.Raio >= 250) saida.Add(f);
                }
                foreach (var f in ilhas)
                {
                    if (saida.Count >= Cargos) break;
                    if (f.Papel is PapelDaIlha.Berco or PapelDaIlha.Recife or PapelDaIlha.Ilhota) continue;
                    bool usada = false;
                    // Duplicates are matched by Semente. The list can still end under Cargos when
                    // too few islands qualify.
                    foreach (var o in saida) if (o.Semente == f.Semente) usada = true;
                    if (!usada) saida.Add(f);
                }
            }
            // Sorting by seed fixes the order Clima indexes, so ties there go to the lower seed.
            saida.Sort((a, b) => a.Semente.CompareTo(b.Semente));
            lock (_trava)
            {
                _memoSemente = sementeDoMundo;
                _memoForma = Mundo.Forma;
                // The memo keeps its own list, apart from the caller's.
                _memo = new List<FichaDeIlha>(saida);
            }
        }

        /// <summary>
        /// O clima da ilha: a de maior Z é gelo, a de menor Z deserto, a de menor X montanha; as outras vão pelo
        /// sorteio da semente. Sem clima próprio, null.
        /// </summary>
        public static Bioma? Clima(int sementeDoMundo, int sementeDaIlha)
        {
            var ilhas = new List<FichaDeIlha>();
            Todos(sementeDoMundo, ilhas);
            if (ilhas.Count == 0) return null;
            int sul = -1, ocidente = -1, leste = -1, ocultas = -1;
            float maiorNorte = float.MinValue, maiorSul = float.MaxValue, maisOeste = float.MaxValue, maisLeste = float.MinValue;
            // Largest Z gives Gelo. Each later pick excludes the earlier ones, and with fewer
            // islands some indices stay -1.
            for (int i = 0; i < ilhas.Count; i++) if (ilhas[i].Centro.Z > maiorNorte) { maiorNorte = ilhas[i].Centro.Z; sul = i; }
            for (int i = 0; i < ilhas.Count; i++)
                if (i != sul && ilhas[i].Centro.Z < maiorSul) { maiorSul = ilhas[i].Centro.Z; ocidente = i; }
            for (int i = 0; i < ilhas.Count; i++)
                if (i != sul && i != ocidente && ilhas[i].Centro.X < maisOeste) { maisOeste = ilhas[i].Centro.X; leste = i; }
            // se nenhuma das outras cai sem clima pelo sorteio, a de maior X fica sem clima próprio
            bool sorte = false;
            for (int i = 0; i < ilhas.Count; i++)
            {
                if (i == sul || i == ocidente || i == leste) continue;
                if (DoSorteio(ilhas[i].Semente) == null) { sorte = true; break; }
            }
            if (!sorte)
                for (int i = 0; i < ilhas.Count; i++)
                    if (i != sul && i != ocidente && i != leste && ilhas[i].Centro.X > maisLeste)
                    { maisLeste = ilhas[i].Centro.X; ocultas = i; }
            for (int i = 0; i < ilhas.Count; i++)
            {
                if (ilhas[i].Semente != sementeDaIlha) continue;
                if (i == sul) return Bioma.Gelo;
                if (i == ocidente) return Bioma.Deserto;
                if (i == leste) return Bioma.Montanha;
                if (i == ocultas) return null;
                return DoSorteio(sementeDaIlha);
            }
            return null;
        }

        /// <summary>Gelo, Deserto, Montanha ou nenhum clima próprio, por um hash da semente da ilha.</summary>
        static Bioma? DoSorteio(int sementeDaIlha)
        {
            // The multiplication is done in long and cannot overflow; the cast keeps the low 32
            // bits.
            uint h = unchecked((uint)(sementeDaIlha * 2654435761L + 40503));
            h = unchecked((h ^ (h >> 15)) * 2246822519u);
            // Four outcomes, one of which is no climate of its own.
            switch ((h ^ (h >> 13)) % 4u)
            {
                case 0: return Bioma.Gelo;
                case 1: return Bioma.Deserto;
                case 2: return Bioma.Montanha;
                default: return null;               // o número quatro, das comuns: o arquipélago de sempre
            }
        }

        public static float RelevoDaMontanha => SimConfig.BiomaRelevoDaMontanha;

        static readonly object _trava = new object();
    }
}
