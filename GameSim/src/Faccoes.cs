/*
 * Maps a Faccao to display names and a TipoChefe, and derives seeded picks: a faction for a bioma,
 * a level range, and a class adjustment. Da and Faixa each build their own Rng from the seed XORed
 * with a constant, so the same seed always gives the same result. Classe instead advances the
 * caller's Rng by ref, so its result depends on how many draws came before.
 */
using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace GameSim;

public static class Faccoes
{
    public static string Nome(Faccao f) => f switch
    {
        Faccao.Afogados => "OS AFOGADOS",
        Faccao.Bruma => "O CULTO DA BRUMA",
        Faccao.Pedra => "OS AUTOMATOS",
        Faccao.Feras => "O BANDO SELVAGEM",
        _ => "A TRIPULACAO DE OSSOS",
    };

    public static string Soldado(Faccao f) => f switch
    {
        Faccao.Afogados => "AFOGADO",
        Faccao.Bruma => "CULTISTA",
        Faccao.Pedra => "AUTOMATO",
        Faccao.Feras => "FERA",
        _ => "ESQUELETO",
    };

    /// <summary>
    /// Chefe has no Feras arm, so Feras and any unmatched value fall to GuardiaoDeOssos.
    /// </summary>
    public static TipoChefe Chefe(Faccao f) => f switch
    {
        Faccao.Afogados => TipoChefe.SenhorDaMare,
        Faccao.Bruma => TipoChefe.ArautoDaBruma,
        Faccao.Pedra => TipoChefe.ColossoDePedra,
        _ => TipoChefe.GuardiaoDeOssos,
    };

    // 1 chance em 3 de ser a facção do bioma, o resto sorteado entre as cinco.
    public static Faccao Da(int seed, Bioma bioma)
    {
        var r = new Rng(seed ^ 64193);
        Faccao Solto() => (Faccao)(r.Next() % 5);
        var Dela = bioma switch
        {
            Bioma.Serra => Faccao.Pedra,
            Bioma.Campo => Faccao.Afogados,
            Bioma.Bosque => Faccao.Feras,
            _ => Faccao.Bruma,
        };
        // The two Solto draws happen before the final pick. A random draw can also land on the
        // biome's faction, which raises that faction's chance.
        Span<Faccao> f = stackalloc Faccao[] { Solto(), Solto(), Dela };
        return f[(int)(r.Next() % 3)];
    }

    public static (int lo, int hi) Faixa(int seed, int cadeia, int nivelExtra)
    {
        // With nivelExtra 10 this gives (6, 22), while nivelExtra 2 clamps to (1, 17).
        if (cadeia <= 0) { var o = Math.Clamp(nivelExtra - 4, 1, 100); return (o, o + 16); }
        var r = new Rng(seed ^ 1024378);
        // With cadeia 2 and nivelExtra 0, lo is 24 plus a draw mod 7, and the span adds 10 plus a
        // draw mod 16.
        var lo = 6 + cadeia * 9 + (int)(r.Next() % 7) + nivelExtra;
        var h = 10 + (int)(r.Next() % 16);
        return (lo, lo + h);
    }

    // 1 chance em 3 de manter a classe sorteada; senão a facção puxa para a sua.
    public static ClasseEsq Classe(Faccao f, ClasseEsq sorteada, ref Rng r)
    {
        // Bruma and Pedra consume one extra draw but Feras and Afogados do not, so the faction
        // changes later draws from r.
        if (r.Next() % 3 == 0) return sorteada;
        return f switch
        {
            Faccao.Bruma => (r.Next() & 1) == 0 ? ClasseEsq.Mago : sorteada,
            Faccao.Pedra => (r.Next() & 1) == 0 ? ClasseEsq.Bruto : sorteada,
            Faccao.Feras => sorteada == ClasseEsq.Mago ? ClasseEsq.Espadachim : sorteada,
            Faccao.Afogados => sorteada == ClasseEsq.Arqueiro ? ClasseEsq.Espadachim : sorteada,
            _ => sorteada,
        };
    }
}
