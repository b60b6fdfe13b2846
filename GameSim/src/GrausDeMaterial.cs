using System;

namespace GameSim;

// Os graus de material (CONSTRUCAO 1.6, MELHORAR_MATERIAL.md): uma lista de cinco materiais de um
// mesmo ofício, do mais pobre ao mais raro, cada um com o multiplicador que ele traz. Os itens
// guardam o grau no sub: o item base do tipo é o grau 0, e cada grau a mais soma uma faixa de 100.
public static class GrausDeMaterial
{
    // O quinto grau, o último da lista: um item tem no máximo estes 5 graus.
    public const int Max = 4;

    // O passo de um grau no sub: a faixa de 100 por grau, acima do sub do item base.
    public const int Passo = 100;

    // O sub de um item de ofício: o base do tipo mais 100 por grau (MELHORAR_MATERIAL.md 2).
    public static int Sub(TipoRecurso r, int grau) => (int)r + Math.Clamp(grau, 0, 4) * Passo;

    // O grau de um sub de item de ofício (0 até 4): tira as faixas e segura no grau 4.
    public static int Grau(int sub) => Math.Clamp(sub / Passo, 0, 4);

    // O sub de um item de molde de enum que não é TipoRecurso (chapéu, veste): o selo do molde mais
    // 100 por grau.
    public static int Sub2<T>(T molde, int grau) where T : Enum =>
        Convert.ToInt32(molde) + Math.Clamp(grau, 0, 4) * Passo;

    // O recurso de base de um sub de item de ofício: `sub % 100` tira o grau.
    public static TipoRecurso Recurso(int sub) => (TipoRecurso)(sub % Passo);

    // O multiplicador do grau: 1.18/1.36/1.60 e 1.90 no quinto grau.
    public static float Mult(int grau) => Math.Clamp(grau, 0, 4) switch
    {
        0 => 1f,
        1 => 1.18f,
        2 => 1.36f,
        3 => 1.6f,
        _ => 1.9f,
    };

    // O nome do grau do material: as listas de Produção e Refino (CONSTRUCAO 1.6).
    public static string Nome(TipoRecurso r, int grau)
    {
        // Out-of-range grades take the nearest end: 7 gives the grade 4 name and -1 the grade 0
        // name.
        grau = Math.Clamp(grau, 0, 4);
        // Only these six resources have a name per grade. Each list has five entries, one per
        // grade 0 to 4.
        if (r == TipoRecurso.Linho)
        {
            return grau switch
            {
                0 => "LINHO CRU",
                1 => "LINHO BATIDO",
                2 => "LINHO FINO",
                3 => "LINHO ENCERADO",
                _ => "LINHO DE VELA MESTRA",
            };
        }
        // Couro and CouroCru keep separate ladders: the same grade reads COURO CURTIDO for one and
        // PELE CURTIVEL for the other.
        if (r == TipoRecurso.Couro)
        {
            return grau switch
            {
                0 => "COURO",
                1 => "COURO CURTIDO",
                2 => "COURO DE FERA",
                3 => "COURO DE MONSTRO",
                _ => "COURO DE DRAGAO",
            };
        }
        if (r == TipoRecurso.CouroCru)
        {
            return grau switch
            {
                0 => "PELE CRUA",
                1 => "PELE CURTIVEL",
                2 => "PELE DE FERA",
                3 => "PELE DE MONSTRO",
                _ => "PELE DE DRAGAO",
            };
        }
        if (r == TipoRecurso.Tecido)
        {
            return grau switch
            {
                0 => "ESTOPA",
                1 => "TECIDO BATIDO",
                2 => "TECIDO FINO",
                3 => "TECIDO ENCERADO",
                _ => "BROCADO DE VELA MESTRA",
            };
        }
        if (r == TipoRecurso.Madeira)
        {
            return grau switch
            {
                0 => "MADEIRA",
                1 => "MADEIRA RIJA",
                2 => "MADEIRA DE LEI",
                3 => "EBANO",
                _ => "CERNE MILENAR",
            };
        }
        if (r == TipoRecurso.Tabua)
        {
            return grau switch
            {
                0 => "TABUA",
                1 => "TABUA RIJA",
                2 => "TABUA DE LEI",
                3 => "TABUA DE EBANO",
                _ => "TABUA DE CERNE",
            };
        }
        // Any other resource gets the same name at all five grades, since the grade is not passed
        // on.
        return Oficio.NomeRecurso(r);
    }
}
