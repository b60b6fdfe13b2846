using System.Numerics;

namespace GameSim;
/// <summary>O nome de cada ilha da roda. O tamanho da ilha escolhe a fila de palavras:
///
/// - Pequenas (**até 45 blocos** de raio): ILHOTA, ROCHEDO, RECIFE, COROA, LAJE ou PONTAL;
/// - Médias (de 46 a 379): ILHA, MORRO, CABO, PONTA ou ENSEADA;
/// - Grandes (de 380 para cima): ILHA, TERRA ou COSTA.
///
/// O adjetivo, quando vem, concorda com o gênero da palavra, e o sufixo fecha o nome.</summary>
public static class NomeDaIlha
{
    static readonly (string Tipo, bool SourceFem)[] PequenaTipo = {
        ("ILHOTA", true), ("ROCHEDO", false), ("RECIFE", false), ("COROA", true), ("LAJE", true), ("PONTAL", false) };
    static readonly (string Tipo, bool SourceFem)[] MediaTipo = {
        ("ILHA", true), ("MORRO", false), ("CABO", false), ("PONTA", true), ("ENSEADA", true) };
    static readonly (string Tipo, bool SourceFem)[] GrandeTipo = { ("ILHA", true), ("TERRA", true), ("COSTA", true) };
    static readonly (string Femi, string Masc)[] Adjetivo = {
        ("VELHA", "VELHO"), ("NEGRA", "NEGRO"), ("ALTA", "ALTO"), ("PERDIDA", "PERDIDO"), ("QUEBRADA", "QUEBRADO"),
        ("SECA", "SECO"), ("FUNDA", "FUNDO"), ("TORTA", "TORTO"),
        ("GRANDE", "GRANDE"), ("PEQUENA", "PEQUENO") };
    static readonly string[] Sufixo = {
        "DA CAVEIRA", "DO CORVO", "DO NAUFRAGO", "DA SEREIA", "DO BREU", "DAS GAIVOTAS", "DO ALBATROZ",
        "DA FORCA", "DO ENFORCADO", "DA BRUMA", "DO SAL", "DA MARE", "DO VENTO", "DA TEMPESTADE", "DOS OSSOS",
        "DO ESPINHO", "DA LAGRIMA", "DO ANZOL", "DO TIMONEIRO", "DA ANCORA", "DO CARTOGRAFO", "DA VIGIA", "DO PAPAGAIO", "DA PALMEIRA", "DO COQUEIRO", "DA AREIA",
        "DO CORAL", "DA PEROLA", "DO OURO", "DA PRATA", "DO FERRO", "DA FOGUEIRA", "DO FAROL",
        "DA VIUVA", "DO ORFAO", "DO DEGREDO", "DA REVOLTA", "DO MOTIM", "DO RESGATE", "DA CALMARIA",
        "DO ARPAO", "DA CARRANCA", "DO ESQUELETO" 
    };

    /// <summary>As partes do nome: a palavra do tamanho, o adjetivo (vazio quando não sorteado) e o sufixo.
    /// Tudo sai do mesmo sorteio, a partir da semente da ilha.</summary>
    public static (string Nome, string Apelido, string Ilha) Pedacos(int semente, int raioEmBlocos)
    {
        // The XOR gives the name draw a different stream from an Rng built on the bare seed;
        // changing the constant renames every island.
        var r = new Rng(semente ^ 0xA0DE);
        (string, bool)[] tipos = raioEmBlocos <= 45 ? PequenaTipo : raioEmBlocos >= 380 ? GrandeTipo : MediaTipo;
        (string T, bool Feminina) = tipos[r.Int(0, tipos.Length)];
        string suf = Sufixo[r.Int(0, Sufixo.Length)];
        int a = r.Int(0, Adjetivo.Length + 4); // 4 em 14 sem adjetivo
        // An empty adjective makes De leave it out, so the name has only the word and the suffix.
        if (a >= Adjetivo.Length) return (T, "", suf);
        (string f, string m) = Adjetivo[a];
        // GRANDE has one form for both genders, so it reads the same either way.
        return (T, Feminina ? f : m, suf);
    }
    public static string De(int semente, int raioEmBlocos)
    {
        var (t, a, s) = Pedacos(semente, raioEmBlocos);
        return a.Length == 0 ? $"{t} {s}" : $"{t} {a} {s}";
    }
}
