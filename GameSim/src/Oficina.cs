/*
 * Builds the crafting recipe book and the logic that checks and performs a craft. The fixed Base
 * recipes are copied into the book first. Generated entries are then appended: arrows per ore,
 * five grades of leather, cloth and planks, a hat and a vest per armor school and grade, and each
 * weapon mold in each material. Callers work with indices into Livro: Da lists the indices for a
 * bench, optionally filtered by a tab that Abas derives from each recipe's output, and Fabricar
 * takes one such index. Porque and Fabricar run the same three checks in the same order, so the
 * reason text matches what actually blocks a craft.
 */
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>A quem pertence cada receita do livro.</summary>
public enum AbaOficina
{
    /// <summary>
    /// Tudo means no tab filter, and Abas.Da never returns it, so no recipe is ever classed under
    /// it.
    /// </summary>
    Tudo,
    Recursos,
    Leve,
    Media,
    Pesada,
    Armas,
    Flechas,
    Ferramentas,
    Construcao,
    Outros
}

/// <summary>
/// O fichário do ofício.
/// </summary>
public static class Abas
{
    /// <summary>
    /// Gives the display label for a tab; any value without its own arm, Outros included, shows as
    /// OUTROS.
    /// </summary>
    public static string Nome(AbaOficina a) => a switch
    {
        AbaOficina.Tudo => "TUDO",
        AbaOficina.Recursos => "RECURSOS",
        AbaOficina.Leve => "ARMADURA LEVE",
        AbaOficina.Media => "ARMADURA MEDIA",
        AbaOficina.Pesada => "ARMADURA PESADA",
        AbaOficina.Armas => "ARMAS",
        AbaOficina.Flechas => "FLECHAS",
        AbaOficina.Ferramentas => "FERRAMENTAS",
        AbaOficina.Construcao => "CONSTRUCAO",
        _ => "OUTROS"
    };
    /// <summary>
    /// Classifies a recipe by its output type alone. For hats and vests only SaidaSub % 100 is read
    /// as the piece type, so any hundreds part of the sub is dropped (203 and 3 give the same
    /// piece) before the armor class picks the tab. Weapons whose mold from Materias.Molde is 5 go
    /// to Outros and every other weapon goes to Armas. Output types that are not listed also land
    /// in Outros.
    /// </summary>
    public static AbaOficina Da(in Receita r) => r.Saida switch
    {
        TipoItem.Recurso => AbaOficina.Recursos,
        TipoItem.Flecha => AbaOficina.Flechas,
        TipoItem.Ferramenta => AbaOficina.Ferramentas,
        TipoItem.Bancada or TipoItem.Bau or TipoItem.Peca or TipoItem.Bloco or TipoItem.Mesa => AbaOficina.Construcao,
        TipoItem.Chapeu => DaClasse(Armaduras.ClasseDoChapeu((TipoChapeu)(r.SaidaSub % 100))),
        TipoItem.Veste => DaClasse(Armaduras.ClasseDaVeste((TipoVeste)(r.SaidaSub % 100))),
        TipoItem.Espada => Materias.Molde(r.SaidaSub) == 5 ? AbaOficina.Outros : AbaOficina.Armas,
        _ => AbaOficina.Outros
    };
    /// <summary>
    /// Maps an armor class to its tab, and any other class falls to Outros.
    /// </summary>
    private static AbaOficina DaClasse(ClasseArmadura c) => c switch
    {
        ClasseArmadura.Leve => AbaOficina.Leve,
        ClasseArmadura.Media => AbaOficina.Media,
        ClasseArmadura.Pesada => AbaOficina.Pesada,
        _ => AbaOficina.Outros
    };
}

/// <summary>
/// O livro das receitas.
/// </summary>
public static class Oficina
{
    /// <summary>
    /// Shorthand for a raw-resource ingredient, with type Recurso, the resource as sub and n as
    /// quantity.
    /// </summary>
    static Ingrediente Rec(TipoRecurso r, int n) => new(TipoItem.Recurso, (int)r, n);

    //  receita, bancada, saida(sub), qtd da saida, tempo-base
    //  ingredientes

    /// <summary>
    /// As receitas fixas do livro.
    /// </summary>
    private static readonly Receita[] Base =
    {
        // === F O R J A ===
        new Receita("LINGOTE DE COBRE", TipoBancada.Forja, TipoItem.Recurso, 8, 1, 2.0f,
                   Min(Minerio.Cobre, 2), Rec(TipoRecurso.Madeira, 1)).Ensina(Pericia.Forja, 0),
        new Receita("LINGOTE DE FERRO", TipoBancada.Forja, TipoItem.Recurso, 9, 1, 2.5f,
                   Min(Minerio.Ferro, 2), Rec(TipoRecurso.Madeira, 1)).Ensina(Pericia.Forja, 1),
        new Receita("LINGOTE DE MITRAL", TipoBancada.Forja, TipoItem.Recurso, 10, 1, 4.0f,
                   Min(Minerio.Mitral, 2), Rec(TipoRecurso.Madeira, 2)).Ensina(Pericia.Forja, 3),
        new Receita("LINGOTE DE PRATA", TipoBancada.Forja, TipoItem.Recurso, 18, 1, 2.6f,
                   Min(Minerio.Prata, 2), Rec(TipoRecurso.Madeira, 1)).Ensina(Pericia.Forja, 1),
        new Receita("LINGOTE DE OURO", TipoBancada.Forja, TipoItem.Recurso, 19, 1, 3.0f,
                   Min(Minerio.Ouro, 2), Rec(TipoRecurso.Madeira, 1)).Ensina(Pericia.Forja, 2),
        new Receita("LINGOTE DE FERRO FRIO", TipoBancada.Forja, TipoItem.Recurso, 20, 1, 4.5f,
                   Min(Minerio.FerroFrio, 2), Rec(TipoRecurso.Madeira, 2)).Ensina(Pericia.Forja, 2),
        new Receita("LINGOTE DE ADAMANTE", TipoBancada.Forja, TipoItem.Recurso, 21, 1, 5.5f,
                   Min(Minerio.Adamante, 2), Rec(TipoRecurso.Madeira, 3)).Ensina(Pericia.Forja, 4),
        // === S E R R A R I A ===
        new Receita("TABUAS CLARAS", TipoBancada.Serraria, TipoItem.Bloco, 0, 4, 1.0f, Rec(TipoRecurso.Tabua, 4)),
        new Receita("TABUAS ESCURAS", TipoBancada.Serraria, TipoItem.Bloco, 1, 4, 1.0f, Rec(TipoRecurso.Tabua, 4)),
        new Receita("TABUAS BRANCAS", TipoBancada.Serraria, TipoItem.Bloco, 2, 4, 1.0f, Rec(TipoRecurso.Tabua, 4)),
        new Receita("TABUAS VERMELHAS", TipoBancada.Serraria, TipoItem.Bloco, 3, 4, 1.0f, Rec(TipoRecurso.Tabua, 4)),
        new Receita("TABUAS DE CONVES", TipoBancada.Serraria, TipoItem.Bloco, 4, 4, 1.0f, Rec(TipoRecurso.Tabua, 4)),
        new Receita("CONVES ESCURO", TipoBancada.Serraria, TipoItem.Bloco, 5, 4, 1.0f, Rec(TipoRecurso.Tabua, 4)),
        new Receita("FRISO VERMELHO", TipoBancada.Serraria, TipoItem.Bloco, 6, 4, 1.0f, Rec(TipoRecurso.Tabua, 4)),
        new Receita("MADEIRA ESCURA", TipoBancada.Serraria, TipoItem.Bloco, 7, 4, 1.0f, Rec(TipoRecurso.Tabua, 4)),
        new Receita("BAU DE CARGA", TipoBancada.Serraria, TipoItem.Bau, 0, 1, 3.0f, Rec(TipoRecurso.Tabua, 6), Rec(TipoRecurso.LingoteFerro, 1)),
        // === B A N C A D A ===
        new Receita("PICARETA DE PEDRA", TipoBancada.Bancada, TipoItem.Ferramenta, 1, 1, 1.6f, Rec(TipoRecurso.Pedra, 4)),
        // === F O G U E I R A ===
        new Receita("ASSADO DE VEADO", TipoBancada.Fogueira, TipoItem.Comida, 6, 1, 2.5f, Rec(TipoRecurso.Madeira, 1), new Ingrediente(TipoItem.Comida, 1, 1)),
        new Receita("ASSADO DE LOBO", TipoBancada.Fogueira, TipoItem.Comida, 7, 1, 2.5f, Rec(TipoRecurso.Madeira, 1), new Ingrediente(TipoItem.Comida, 2, 1)),
        new Receita("ASSADO DE PORCO", TipoBancada.Fogueira, TipoItem.Comida, 8, 1, 2.5f, Rec(TipoRecurso.Madeira, 1), new Ingrediente(TipoItem.Comida, 3, 1)),
        new Receita("COGUMELO SALTEADO", TipoBancada.Fogueira, TipoItem.Comida, 11, 1, 2.0f, Rec(TipoRecurso.Cogumelo, 2), Rec(TipoRecurso.Madeira, 1)),
        // === CONSTRUCAO ===
        new Receita("FOGUEIRA", TipoBancada.Bancada, TipoItem.Bancada, 6, 1, 2.5f, Rec(TipoRecurso.Pedra, 4), Rec(TipoRecurso.Madeira, 3), Rec(TipoRecurso.Fibra, 1)),
        // === B A N C A D A ===
        new Receita("MACHADO DE PEDRA", TipoBancada.Bancada, TipoItem.Ferramenta, 5, 1, 1.6f, Rec(TipoRecurso.Pedra, 3)),
        new Receita("FOICE DE PEDRA", TipoBancada.Bancada, TipoItem.Ferramenta, 7, 1, 1.4f, Rec(TipoRecurso.Pedra, 2)),
        new Receita("MACO DE FLECHAS", TipoBancada.Bancada, TipoItem.Flecha, 0, 40, 1.2f, Rec(TipoRecurso.Tabua, 1), Rec(TipoRecurso.Fibra, 1)),
        new Receita("ARCO DE CACA", TipoBancada.Bancada, TipoItem.Espada, 7, 1, 3.2f, Rec(TipoRecurso.Tabua, 4), Rec(TipoRecurso.Fibra, 4)),
        // === B I G O R N A ===
        new Receita("PICARETA DE COBRE", TipoBancada.Bigorna, TipoItem.Ferramenta, 2, 1, 2.2f, Rec(TipoRecurso.LingoteCobre, 2), Rec(TipoRecurso.Tabua, 1)),
        new Receita("PICARETA DE FERRO", TipoBancada.Bigorna, TipoItem.Ferramenta, 3, 1, 3.0f, Rec(TipoRecurso.LingoteFerro, 3), Rec(TipoRecurso.Tabua, 1)),
        new Receita("PICARETA DE MITRAL", TipoBancada.Bigorna, TipoItem.Ferramenta, 4, 1, 4.0f, Rec(TipoRecurso.LingoteMitral, 2), Rec(TipoRecurso.LingoteFerro, 2)),
        new Receita("MACHADO DE COBRE", TipoBancada.Bigorna, TipoItem.Ferramenta, 10, 1, 2.2f, Rec(TipoRecurso.LingoteCobre, 2), Rec(TipoRecurso.Tabua, 1)),
        new Receita("MACHADO DE FERRO", TipoBancada.Bigorna, TipoItem.Ferramenta, 6, 1, 3.0f, Rec(TipoRecurso.LingoteFerro, 2), Rec(TipoRecurso.Tabua, 1)),
        new Receita("MACHADO DE MITRAL", TipoBancada.Bigorna, TipoItem.Ferramenta, 11, 1, 4.0f, Rec(TipoRecurso.LingoteMitral, 2), Rec(TipoRecurso.LingoteFerro, 2)),
        new Receita("FOICE DE COBRE", TipoBancada.Bigorna, TipoItem.Ferramenta, 12, 1, 2.0f, Rec(TipoRecurso.LingoteCobre, 2), Rec(TipoRecurso.Tabua, 1)),
        new Receita("FOICE DE MITRAL", TipoBancada.Bigorna, TipoItem.Ferramenta, 13, 1, 3.8f, Rec(TipoRecurso.LingoteMitral, 2), Rec(TipoRecurso.LingoteFerro, 2)),
        new Receita("FOICE DE FERRO", TipoBancada.Bigorna, TipoItem.Ferramenta, 8, 1, 2.8f, Rec(TipoRecurso.LingoteFerro, 2), Rec(TipoRecurso.Tabua, 1)),
        new Receita("MARLIM", TipoBancada.Bigorna, TipoItem.Espada, 2, 1, 3.5f, Rec(TipoRecurso.LingoteFerro, 3), Rec(TipoRecurso.Couro, 1)),
        new Receita("GARRAS DE ACO", TipoBancada.Bigorna, TipoItem.Espada, 6, 1, 3.5f, Rec(TipoRecurso.LingoteFerro, 3), Rec(TipoRecurso.Couro, 2)),
        new Receita("FERRO FRIO", TipoBancada.Bigorna, TipoItem.Espada, 4, 1, 5.0f, Rec(TipoRecurso.LingoteFerro, 5), Rec(TipoRecurso.LingoteMitral, 1), Rec(TipoRecurso.Couro, 2)),
        new Receita("ANEL ABISSAL", TipoBancada.Bigorna, TipoItem.Espada, 10, 1, 7.0f, Rec(TipoRecurso.NucleoDeTorre, 1), Rec(TipoRecurso.LingoteMitral, 1), Rec(TipoRecurso.Resina, 3)),
        // === A L F A I A T A R I A ===
        new Receita("CHAPEU DE PALHA", TipoBancada.Alfaiataria, TipoItem.Chapeu, 3, 1, 1.6f, Rec(TipoRecurso.Fibra, 4)),
        new Receita("TRICORNIO", TipoBancada.Alfaiataria, TipoItem.Chapeu, 1, 1, 3.0f, Rec(TipoRecurso.Couro, 3), Rec(TipoRecurso.Fibra, 3)),
        new Receita("CAPA DO MAR", TipoBancada.Alfaiataria, TipoItem.Veste, 3, 1, 3.0f, Rec(TipoRecurso.Fibra, 6), Rec(TipoRecurso.Couro, 1)),
    };
    /// <summary>
    /// Ore ingredients carry the Minerio value narrowed to byte as their sub, matching the byte
    /// cast used for arrow subs in MontaOLivro.
    /// </summary>
    private static Ingrediente Min(Minerio m, int n) => new(TipoItem.Minerio, (byte)m, n);

    /// <summary>
    /// Gabaritinho das receitas de FORA da matriz.
    /// </summary>
    private static readonly Receita GabaritoDoSabre = new("SABRE", TipoBancada.Bigorna, TipoItem.Espada, 1, 1, 3.0f, Rec(TipoRecurso.LingoteFerro, 3), Rec(TipoRecurso.Couro, 1));
    private static readonly Receita GabaritoDoAnel = new("ANEL", TipoBancada.Bigorna, TipoItem.Espada, 9, 1, 3.2f, Rec(TipoRecurso.LingoteFerro, 2), Rec(TipoRecurso.Resina, 3));
    private static readonly Receita GabaritoDaLuva = new("LUVA", TipoBancada.Bigorna, TipoItem.Espada, 5, 1, 2.4f, Rec(TipoRecurso.LingoteFerro, 1), Rec(TipoRecurso.Couro, 2), Rec(TipoRecurso.Fibra, 2));
    private static readonly Receita GabaritoDaAbissal = new("LAMINA ABISSAL", TipoBancada.Bigorna, TipoItem.Espada, 3, 1, 8.0f, Rec(TipoRecurso.NucleoDeTorre, 1), Rec(TipoRecurso.LingoteFerro, 2), Rec(TipoRecurso.Couro, 2));
    /// <summary>
    /// Supplies the template for a matrix mold that has no iron weapon recipe in Base, and returns
    /// null for any other mold, which makes MontaOLivro skip that mold. Templates are never added
    /// to the book themselves, only used as the source of material variants, which is why such
    /// molds also get an iron variant.
    /// </summary>
    private static Receita? GabaritoDeFora(TipoEspada m) => m switch
    {
        TipoEspada.Sabre => GabaritoDoSabre,
        TipoEspada.AnelCobre => GabaritoDoAnel,
        TipoEspada.Luva => GabaritoDaLuva,
        TipoEspada.Abissal => GabaritoDaAbissal,
        _ => null
    };

    /// <summary>
    /// A escola de cada armadura.
    /// </summary>
    private static readonly (ClasseArmadura Classe, TipoChapeu Chapeu, TipoVeste Veste, TipoBancada Onde)[] EscolasDeArmadura =
    {
        (ClasseArmadura.Leve, TipoChapeu.Coifa, TipoVeste.Gibao, TipoBancada.Alfaiataria),
        (ClasseArmadura.Media, TipoChapeu.AbaLarga, TipoVeste.Colete, TipoBancada.Alfaiataria),
        (ClasseArmadura.Pesada, TipoChapeu.Elmo, TipoVeste.Cota, TipoBancada.Bigorna),
    };

    /// <summary>
    /// Os moldes de arma que a matriz faz em cada materia.
    /// </summary>
    private static readonly TipoEspada[] MoldesDaMatriz = { TipoEspada.Sabre, TipoEspada.Marlim, TipoEspada.FerroFrio, TipoEspada.Garra, TipoEspada.Arco, TipoEspada.AnelCobre, TipoEspada.Luva, TipoEspada.Abissal };
    /// <summary>
    /// Gives the ingot paid by heavy armor at a grade: 0 copper, 1 iron, 2 cold iron, 3 mitral; 4
    /// and any value outside 0–3 give adamante.
    /// </summary>
    private static TipoRecurso LingoteDoGrau(int grau) => grau switch { 0 => TipoRecurso.LingoteCobre, 1 => TipoRecurso.LingoteFerro, 2 => TipoRecurso.LingoteFerroFrio, 3 => TipoRecurso.LingoteMitral, _ => TipoRecurso.LingoteAdamante };
    /// <summary>
    /// Returns a roman-style suffix for grades 1–3; every other grade, 0 included, yields V.
    /// </summary>
    private static string GrauCurto(int grau) => grau switch
    {
        1 => "II",
        2 => "III",
        3 => "IV",
        _ => "V"
    };
    /// <summary>
    /// Any hat type not listed falls back to the plain name CHAPEU.
    /// </summary>
    private static string NomeDoChapeu(TipoChapeu c) => c switch { TipoChapeu.AbaLarga => "CHAPEU DE ABA LARGA", TipoChapeu.Elmo => "ELMO", TipoChapeu.Coifa => "COIFA DE LINHO", _ => "CHAPEU" };
    /// <summary>
    /// Any vest type not listed falls back to the plain name VESTE.
    /// </summary>
    private static string NomeDaVeste(TipoVeste v) => v switch { TipoVeste.Colete => "COLETE DE COURO", TipoVeste.Cota => "COTA DE MALHA", TipoVeste.Gibao => "GIBAO DE LINHO", _ => "VESTE" };
    /// <summary>
    /// Static fields initialize in declaration order, so Livro must stay below Base, the templates,
    /// EscolasDeArmadura and MoldesDaMatriz, all of which MontaOLivro reads. If it were moved above
    /// them, they would still be null when the book is built.
    /// </summary>
    public static readonly Receita[] Livro = MontaOLivro();
    /// <summary>
    /// Sets the ingot multiplier per material: copper 0.8, cold iron 1.2, mitral 1.4, adamante 1.7,
    /// and 1.0 for iron or any other material.
    /// </summary>
    private static float FatorDoCusto(MateriaEquip m) => m switch { MateriaEquip.Cobre => 0.8f, MateriaEquip.FerroFrio => 1.2f, MateriaEquip.Mitral => 1.4f, MateriaEquip.Adamante => 1.7f, _ => 1.0f };

    /// <summary>
    /// A matriz.
    /// </summary>
    private static Receita[] MontaOLivro()
    {
        // Copying Base first keeps each Base recipe at the same index in Livro, so an index into
        // Base is also a valid book index.
        List<Receita> l = new(Base);
        // Adds one bundle of 20 arrows per ore, using the ore value as sub and adding 0.2 time per
        // step; ore value 3 gives 1.6 + 0.6 = 2.2.
        foreach (Minerio m in Aljava.Materiais)
            l.Add(new Receita(Aljava.Nome(m), TipoBancada.Bigorna, TipoItem.Flecha, (byte)m, 20, 1.6f + 0.2f * (byte)m,
                              Rec(Aljava.Lingote(m), 1), Rec(TipoRecurso.Tabua, 1), Rec(TipoRecurso.Fibra, 1)));
        //  tres materiais em cinco graus cada.
        foreach (int grau in new[] { 0, 1, 2, 3, 4 })
        {
            // The raw input sits at the same grade as the output via GrausDeMaterial.Sub, with
            // grau captured from the current iteration.
            Ingrediente Cru(TipoRecurso r, int de) { return new Ingrediente(TipoItem.Recurso, GrausDeMaterial.Sub(r, grau), de); }
            // Each grade adds 25% to the base time, so leather at grade 2 takes 2 × 1.5 = 3.0 from
            // two raw hides and teaches Curtume at that grade.
            l.Add(new Receita(GrausDeMaterial.Nome(TipoRecurso.Couro, grau), TipoBancada.Alfaiataria, TipoItem.Recurso,
                              GrausDeMaterial.Sub(TipoRecurso.Couro, grau), 1, 2f * (1f + 0.25f * grau), Cru(TipoRecurso.CouroCru, 2)).Ensina(Pericia.Curtume, grau));
            // Cloth follows the same pattern from two linen, with a base time of 1.8 and the
            // Tecelagem skill.
            l.Add(new Receita(GrausDeMaterial.Nome(TipoRecurso.Tecido, grau), TipoBancada.Alfaiataria, TipoItem.Recurso,
                              GrausDeMaterial.Sub(TipoRecurso.Tecido, grau), 1, 1.8f * (1f + 0.25f * grau), Cru(TipoRecurso.Linho, 2)).Ensina(Pericia.Tecelagem, grau));
            // Planks yield 3 per single wood, with a base time of 1.4, so grade 4 takes 1.4 × 2 =
            // 2.8.
            l.Add(new Receita(GrausDeMaterial.Nome(TipoRecurso.Tabua, grau), TipoBancada.Serraria, TipoItem.Recurso,
                              GrausDeMaterial.Sub(TipoRecurso.Tabua, grau), 3, 1.4f * (1f + 0.25f * grau), Cru(TipoRecurso.Madeira, 1)).Ensina(Pericia.Carpintaria, grau));
        }
        //  a escola de cada armadura: chapeu e veste em cinco graus, na
        //  bancada da escola
        foreach (var (classe, chapeu, veste, onde) in EscolasDeArmadura)
        {
            // Each of the three schools gets grades 0 to 4, giving ten armor recipes per school.
            foreach (int grau in new[] { 0, 1, 2, 3, 4 })
            {
                TipoRecurso mat = Armaduras.MateriaDe(classe);
                // Heavy armor pays in the ingot chosen by LingoteDoGrau; the other classes pay in
                // their school material from Armaduras.MateriaDe at this grade.
                Ingrediente Custo(int dt) => classe == ClasseArmadura.Pesada ? Rec(LingoteDoGrau(grau), dt) : new Ingrediente(TipoItem.Recurso, GrausDeMaterial.Sub(mat, grau), dt);
                // At grade 4 the hat takes 2.4 × 2 = 4.8 and the vest 1.3 times that, 6.24.
                float tempo = 2.4f * (1f + 0.25f * grau);
                Pericia exigida = Armaduras.PericiaDe(classe);
                // The hat costs 2 units for heavy armor and 3 otherwise, and Portao receives the
                // school's skill with the grade as level.
                l.Add(new Receita(Vestuario.NomeDaPeca(TipoItem.Chapeu, GrausDeMaterial.Sub2(chapeu, grau)), onde, TipoItem.Chapeu,
                                  GrausDeMaterial.Sub2(chapeu, grau), 1, tempo, Custo(classe == ClasseArmadura.Pesada ? 2 : 3)).Portao(exigida, grau));
                // The vest costs 3 units for heavy armor and 5 otherwise, and the same output sub
                // is used for both its name and its SaidaSub.
                l.Add(new Receita(Vestuario.NomeDaPeca(TipoItem.Veste, GrausDeMaterial.Sub2(veste, grau)), onde, TipoItem.Veste,
                                  GrausDeMaterial.Sub2(veste, grau), 1, tempo * 1.3f, Custo(classe == ClasseArmadura.Pesada ? 3 : 5)).Portao(exigida, grau));
            }
        }
        //  cada molde em cada materia; o de ferro dos moldes da base ja
        //  esta no livro.
        foreach (TipoEspada molde in MoldesDaMatriz)
        {
            // Searches the fixed recipes for an iron version of this mold by output type and sub;
            // -1 means none was found.
            int i = System.Array.FindIndex(Base, r => r.Saida == TipoItem.Espada && r.SaidaSub == (int)molde);
            bool defora = i < 0;
            // A mold with neither a Base recipe nor a template produces no variants at all.
            if (defora && GabaritoDeFora(molde) == null) continue;
            Receita gabarito = defora ? GabaritoDeFora(molde)!.Value : Base[i];
            foreach (MateriaEquip m in Materias.Todas)
            {
                // The Base recipe already is the iron variant, so iron is skipped here to avoid a
                // duplicate; template molds do get an iron entry.
                if (m == MateriaEquip.Ferro && !defora) continue;
                float fator = FatorDoCusto(m);
                List<Ingrediente> custo = new();
                bool cobriu = false;
                // Each iron-ingot line is swapped for the material's ingot, scaled by the factor,
                // rounded and never below 1, while every other line is copied unchanged. For
                // example, Marlim's 3 iron ingots in mitral become round(3 × 1.4) = 4, and a
                // single ingot in copper gives round(0.8) = 1.
                foreach (var c in gabarito.Custa)
                {
                    if (c.Tipo == TipoItem.Recurso && c.Sub == (int)TipoRecurso.LingoteFerro)
                    {
                        cobriu = true;
                        custo.Add(new Ingrediente(TipoItem.Recurso, (int)Materias.Lingote(m), System.Math.Max(1, (int)System.MathF.Round(c.Qtd * fator))));
                    }
                    else custo.Add(c);
                }
                // A gabarito with no iron-ingot line still gets a material cost of 2 × factor; for
                // adamante that is round(3.4) = 3.
                if (!cobriu) custo.Add(new Ingrediente(TipoItem.Recurso, (int)Materias.Lingote(m), System.Math.Max(1, (int)System.MathF.Round(2f * fator))));
                // The required skill level is the material value minus one, clamped to 0–4, so
                // value 0 and value 1 both require level 0.
                int grau = System.Math.Clamp((byte)m - 1, 0, 4);
                // The name comes from the gabarito name combined with Compoe(0, m), and time grows
                // 25% per material step; a 3.5 gabarito at material value 2 takes 3.5 × 1.5 =
                // 5.25.
                l.Add(new Receita(Materias.NomeCom(gabarito.Nome, Materias.Compoe(0, m)), gabarito.Onde, TipoItem.Espada,
                                  Materias.Compoe((int)molde, m), 1, gabarito.Tempo * (1f + 0.25f * (byte)m), custo.ToArray()).Portao(Pericia.Forja, grau));
            }
        }
        return l.ToArray();
    }

    /// <summary>
    /// As receitas de uma bancada.
    /// </summary>
    public static List<int> Da(TipoBancada b) { return Da(b, AbaOficina.Tudo); }

    /// <summary>
    /// Returns book indices in book order rather than recipes. Tudo skips the tab test, so every
    /// recipe at the bench is listed, and a bench with no recipes gives an empty list.
    /// </summary>
    public static List<int> Da(TipoBancada b, AbaOficina aba)
    {
        List<int> l = new();
        for (int i = 0; i < Livro.Length; i++) if (Livro[i].Onde == b && (aba == AbaOficina.Tudo || Abas.Da(Livro[i]) == aba)) l.Add(i);
        return l;
    }

    /// <summary>
    /// As abas com alguma receita na mesa, TUDO antes.
    /// </summary>
    public static List<AbaOficina> AbasDe(TipoBancada b)
    {
        List<AbaOficina> l = new() { AbaOficina.Tudo };
        // Tabs are added in enum declaration order, each at most once because the inner loop
        // breaks on the first match.
        foreach (AbaOficina a in System.Enum.GetValues<AbaOficina>())
        {
            if (a == AbaOficina.Tudo) continue;
            foreach (Receita r in Livro) if (r.Onde == b && Abas.Da(r) == a) { l.Add(a); break; }
        }
        // A bench whose recipes all share one tab gets an empty list rather than Tudo plus that
        // tab, and so does a bench with no recipes.
        return l.Count > 2 ? l : new List<AbaOficina>();
    }

    /// <summary>
    /// Each ingredient, summed over all cost lines of the same type and sub, is compared with the
    /// bag count by type and sub alone.
    /// </summary>
    public static bool TemMaterial(PlayerState p, in Receita r)
    {
        // An empty cost list passes. Duplicate lines are summed and the sum is checked once per
        // line, so two lines of 2 planks each need 4 planks in the bag.
        foreach (var c in r.Custa)
        {
            int precisa = 0;
            foreach (var d in r.Custa) if (d.Tipo == c.Tipo && d.Sub == c.Sub) precisa += d.Qtd;
            if (p.Mochila.Conta(c.Tipo, c.Sub) < precisa) return false;
        }
        return true;
    }

    /// <summary>
    /// A recipe with no required skill passes whatever its NivelMin.
    /// </summary>
    public static bool TemPericia(PlayerState p, in Receita r) { return r.Exige == Pericia.Nenhuma || Pericias.Nivel(p, r.Exige) >= r.NivelMin; }

    /// <summary>
    /// Returns the first blocking reason, or an empty string when the craft can go ahead. The
    /// full-bag reason applies only when the bag holds none of the output yet.
    /// </summary>
    public static string Porque(PlayerState p, in Receita r)
    {
        if (!TemPericia(p, r)) return $"PRECISA {Pericias.Nome(r.Exige)} {r.NivelMin}";
        if (!TemMaterial(p, r)) return "FALTA MATERIAL";
        if (p.Mochila.Cheia && p.Mochila.Conta(r.Saida, r.SaidaSub) == 0) return "MOCHILA CHEIA";
        return "";
    }

    public static bool Fabricar(PlayerState p, int receita) { return Fabricar(p, receita, out _, out _); }

    /// <summary>
    /// Both outs are set before any check, so a failed craft always reports Nenhuma and 0.
    /// </summary>
    public static bool Fabricar(PlayerState p, int receita, out Pericia qual, out int subiu)
    {
        qual = Pericia.Nenhuma; subiu = 0;
        // An index outside the book fails before any check is run.
        if (receita < 0 || receita >= Livro.Length) return false;
        Receita r = Livro[receita];
        if (!TemPericia(p, r)) return false;
        if (!TemMaterial(p, r)) return false;
        if (p.Mochila.Cheia && p.Mochila.Conta(r.Saida, r.SaidaSub) == 0) return false;
        // Removes one unit at a time from the first matching non-empty slot among 24, rescanning
        // for every unit. No count is checked here, so this step relies on TemMaterial having
        // confirmed the totals just above.
        foreach (var c in r.Custa)
            for (int k = 0; k < c.Qtd; k++)
                for (int i = 0; i < 24; i++)
                    if (!p.Mochila[i].Vazio && p.Mochila[i].Tipo == c.Tipo && p.Mochila[i].Sub == c.Sub) { p.Mochila.TiraUm(i); break; }
        // The output is stored only after every input has been taken out.
        p.Mochila.Guarda(r.Saida, r.SaidaSub, r.SaidaQtd);
        // Only recipes with a Treina skill train it, and subiu receives whatever Pericias.Ganha
        // returns for r.Xp.
        if (r.Treina != Pericia.Nenhuma) { qual = r.Treina; subiu = Pericias.Ganha(p, r.Treina, r.Xp); }
        return true;
    }
}
