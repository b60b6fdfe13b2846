using System;
using System.Linq;

namespace GameSim;

// Enums podem chegar como números — jamais converter com cast direto.
// Enum.ToObject com número fora da faixa vira um valor que NINGUÉM conhece, e o
// código que confia nele quebra depois, longe da origem.
// Estes helpers aceitam o que bate com um valor declarado, senão devolvem o padrão.
public static class Enums
{
    // O estático de Tabela<T> é criado uma vez por tipo, então funciona como um
    // cache dos valores de cada enum sem precisar de dicionário.
    public static bool Vale<T>(long v) where T : struct, Enum
    {
        // A linear scan over the declared values, so a combination of flags that is not itself
        // declared is rejected.
        foreach (var c in Tabela<T>.Valores) if (c == v) return true;
        return false;
    }

    public static T Ou<T>(long v, T padrao) where T : struct, Enum
    {
        if (!Vale<T>(v)) return padrao;
        // Converts only after the check, so the result always equals a declared member.
        return (T)Enum.ToObject(typeof(T), v);
    }

    private static class Tabela<T> where T : struct, Enum
    {
        public static readonly long[] Valores = Enum.GetValues<T>().Select(static v => Convert.ToInt64(v)).ToArray();
    }
}
