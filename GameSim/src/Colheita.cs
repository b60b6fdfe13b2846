using System;
using System.Numerics;

namespace GameSim;

/// <summary>
/// Colher a planta. Cada fruto pede a ferramenta da sua familia e o grau —
/// machado na arvore, picareta no minerio, foice no cogumelo e no linho.
/// </summary>
public static class Colheita
{
    /// <summary>Que pede cada fruto e em que nivel.</summary>
    public static bool Pede(in Plantio pl, out int nivel, out FamiliaFerr fam, out TipoItem tipo, out int sub, out int qtd)
    {
        // Every out is set before branching so a false return still leaves them defined; qtd stays
        // 1 unless a case changes it.
        nivel = 0; fam = FamiliaFerr.Nenhuma; tipo = TipoItem.Nenhum; sub = 0; qtd = 1;
        if (pl.EhArvore)
        {
            nivel = Oficio.NivelDoGrau(pl.Grau);
            fam = FamiliaFerr.Machado; tipo = TipoItem.Recurso;
            sub = GrausDeMaterial.Sub(TipoRecurso.Madeira, pl.Grau);
            // Pine gives 6 logs, birch 4, any other tree 5.
            qtd = pl.Arvore == TipoArvore.Pinheiro ? 6 : pl.Arvore == TipoArvore.Betula ? 4 : 5;
            // Grade 3 and up loses two logs but never drops below 2: pine 6→4, birch 4→2, others
            // 5→3.
            if (pl.Grau >= 3) qtd = Math.Max(2, qtd - 2);      // as de grau alto rendem menos
            return true;
        }
        switch (pl.Planta)
        {
            case TipoPlanta.Pedra:
                // Plain stone needs no tool family at level 1. Ore needs a pickaxe, its sub is the
                // ore value itself, and qtd keeps the default 1.
                if (pl.Minerio == Minerio.Nenhum) { nivel = 1; fam = FamiliaFerr.Nenhuma; tipo = TipoItem.Recurso; sub = 1; qtd = 2; }
                else { nivel = Oficio.NivelDoMinerio(pl.Minerio); fam = FamiliaFerr.Picareta; tipo = TipoItem.Minerio; sub = (int)pl.Minerio; }
                return true;
            case TipoPlanta.Cogumelo:
                nivel = 1; fam = FamiliaFerr.Foice; tipo = TipoItem.Recurso; sub = 2; qtd = 2;
                return true;
            case TipoPlanta.Linhal:
                nivel = Oficio.NivelDoGrau(pl.Grau);
                fam = FamiliaFerr.Foice; tipo = TipoItem.Recurso;
                sub = GrausDeMaterial.Sub(TipoRecurso.Linho, pl.Grau);
                // Grade 3 and up yields 1 linen instead of 2.
                qtd = pl.Grau >= 3 ? 1 : 2;
                return true;
            case TipoPlanta.Ostra:
                nivel = 1; fam = FamiliaFerr.Nenhuma; tipo = TipoItem.Recurso; sub = 32; qtd = 1;
                return true;
            case TipoPlanta.Ninho:
                nivel = 1; fam = FamiliaFerr.Nenhuma; tipo = TipoItem.Comida; sub = 15; qtd = 2;
                return true;
            case TipoPlanta.Garrafa:
                nivel = 1; fam = FamiliaFerr.Nenhuma; tipo = TipoItem.MapaDoTesouro; sub = 0; qtd = 1;
                return true;
            case TipoPlanta.Arbusto:
                // The bush is a berry bush when the seed's two low bits are zero. This also holds
                // for negative seeds, since & works on the two's-complement bits.
                bool ehAmora = (pl.Semente & 3) == 0;
                nivel = 1; fam = FamiliaFerr.Nenhuma; tipo = TipoItem.Recurso;
                sub = ehAmora ? 4 : 3;
                qtd = ehAmora ? 1 : 2;
                return true;
            // Unknown plants report false with the defaults from the top.
            default: return false;
        }
    }

    /// <summary>Colhe a planta mais proxima do ponto, se estiver a ate 2,5 m. Tira do mundo, agenda rebrote, solta o fruto.</summary>
    public static bool Colhe(SimWorld w, Island ilha, PlayerState p, Vector3 onde)
    {
        // Squared radius avoids a square root. Only X and Z count, so height is ignored. Strict <
        // means a plant at exactly 2.5 m is not taken, and on a tie the lower index wins.
        int melhor = -1; float melhorD = 2.5f * 2.5f;
        for (int i = 0; i < ilha.Plantios.Count; i++)
        {
            var pl = ilha.Plantios[i];
            float dx = pl.Pos.X - onde.X, dz = pl.Pos.Z - onde.Z;
            float d2 = dx * dx + dz * dz;
            if (d2 < melhorD) { melhorD = d2; melhor = i; }
        }
        if (melhor < 0) return false;
        var pp = ilha.Plantios[melhor];
        // Tool and level are checked before extraction, so a refused harvest leaves the plant in
        // place.
        if (!PodeColher(p, in pp, out _)) return false;
        if (!Pede(in pp, out _, out _, out var tipo, out var sub, out var qtd)) return false;

        // The regrowth tick is computed once so the island and the harvest event agree on it.
        int rebrota = w.Tick + Island.RebrotaTicks;
        // If extraction fails, no event is recorded and nothing drops.
        if (!ilha.ExtrairMatacao(melhor, rebrota)) return false;
        w.Colheitas.Add(new EventoColheita(pp.Pos, ilha.Seed, rebrota));
        if (pp.Minerio != Minerio.Nenhum) Fauna.AcordaOsRochosos(w, pp.Pos);     // quebrou minerio: ele acorda

        // A Garrafa entrega o mapa do tesouro.
        if (tipo == TipoItem.MapaDoTesouro)
        {
            // The bottle drops no item; the map goes straight to the player.
            Viagens.Avulsa(w.SementeDoMundo, pp.Pos, p, out _);
            return true;
        }

        // A arvore cai: deita o tronco em vez de soltar a madeira na mao.
        if (pp.EhArvore)
        {
            // Cai pra longe de quem corta.
            Vector3 doMane = pp.Pos - p.Position;
            // Horizontal distance only, so the fall stays level.
            float dist = MathF.Sqrt(doMane.X * doMane.X + doMane.Z * doMane.Z);
            // Within 1 cm of the trunk the direction is undefined, so the tree falls along +X.
            float fx = dist > 0.01f ? doMane.X / dist : 1f;
            float fz = dist > 0.01f ? doMane.Z / dist : 0f;
            // Clearing the sign bit keeps the remainder in 0..47 even for a negative seed.
            Queda.Derruba(w, pp.Pos, pp.Arvore, (pp.Semente & int.MaxValue) % 48, fx, fz, tipo, sub, qtd);
        }
        else
        {
            // O resto solta no chao.
            var saida = new Vector3(pp.Pos.X, pp.Pos.Y + 0.4f, pp.Pos.Z);
            // Mixing in the tick makes the scatter differ between harvests of the same plant.
            Queda.Espalha(w, saida, tipo, sub, qtd, pp.Semente ^ w.Tick);
        }
        return true;
    }

    /// <summary>Pode colher essa planta — a ferramenta da familia e o nivel pedidos. Motivo em texto.</summary>
    public static bool PodeColher(PlayerState p, in Plantio pl, out string porque)
    {
        // Stays empty on success.
        porque = "";
        if (!Pede(in pl, out int nivel, out var fam, out _, out _, out _)) { porque = "NAO SE COLHE"; return false; }
        var ferr = Oficio.MelhorPara(p, fam);
        // Family Nenhuma skips the tool check, so bare hands pass; the level check below still
        // applies.
        if (fam != FamiliaFerr.Nenhuma && Oficio.FamiliaDa(ferr) != fam)
        {
            porque = "PRECISA DE " + Oficio.NomeFamilia(fam);
            return false;
        }
        if (!Oficio.PodeColher(Oficio.NivelDa(ferr), nivel))
        {
            porque = $"PRECISA DE {Oficio.NomeFamilia(fam)} NIVEL {nivel - 1}";
            return false;
        }
        return true;
    }

    /// <summary>Quanto demora pra quebrar essa planta agora.</summary>
    public static float Tempo(PlayerState p, in Plantio pl)
    {
        // The result of Pede is ignored, so an unharvestable plant is timed with level 0 and
        // family Nenhuma.
        Pede(in pl, out int nivel, out var fam, out _, out _, out _);
        return Oficio.TempoDeColheita(nivel, Oficio.MelhorPara(p, fam));
    }

    /// <summary>Qual ferramenta seria usada aqui — a certa da familia, se tem; senao a mao.</summary>
    public static TipoFerramenta Usada(PlayerState p, in Plantio pl)
    {
        // For an unharvestable plant this yields the best pick for family Nenhuma.
        Pede(in pl, out _, out var fam, out _, out _, out _);
        return Oficio.MelhorPara(p, fam);
    }
}
