using System.Numerics;

namespace GameSim;

/// <summary>
/// Acha o inventário de um baú pelo id, seja ele de <b>chão</b> - um
/// <see cref="MovelNoMundo"/> - seja um dos <b>do navio</b>, cujos ids começam em
/// <see cref="IdDoNavio"/>.
/// </summary>
public static class BausDoMundo
{
    /// <summary>O primeiro id dos baús do navio: o id menos este é o índice
    /// do baú na lista do navio.</summary>
    public const int IdDoNavio = 100_000;

    /// <summary>
    /// O que se quer fazer com o baú.
    /// </summary>
    public enum Op : byte
    {
        /// <summary>Abre o baú.</summary>
        Abrir = 0,

        /// <summary>Tira uma casa do inventário do jogador para dentro do baú.</summary>
        DaMochila = 1,

        /// <summary>Devolve uma casa do baú para o jogador.</summary>
        PraMochila = 2,

        Dentro = 3,

        PegaTudo = 4,
    }

    /// <summary>
    /// O inventário <b>e a posição</b> de um baú, em coordenadas de mundo.
    /// <c>null</c> se o id não é de nenhum.
    /// </summary>
    public static (Inventario? inv, Vector3 pos) Acha(SimWorld w, int id)
    {
        if (id >= IdDoNavio)
        {
            // Id 100_002 is the ship's chest at index 2.
            int i = id - IdDoNavio;
            var sh = w.Ship;
            // With no ship, or an index out of range, the result is null.
            if (sh == null || i < 0 || i >= sh.Baus.Count) return (null, default);
            var b = sh.Baus[i];
            // A posição local do baú levada para o mundo pelo navio.
            var lx = new Vector3(b.Lx, b.Ly, b.Lz);
            // The local offset is rotated by the ship, then moved to its position.
            var pos = sh.Position + Vector3.Transform(lx, sh.Rot);
            return (b.Itens, pos);
        }
        // A piece of furniture with the id but not of type Bau is not returned.
        foreach (var m in w.Moveis)
            if (m.Id == id && m.Tipo == TipoItem.Bau)
                return (m.Itens, m.Pos);
        return (null, default);
    }
}
