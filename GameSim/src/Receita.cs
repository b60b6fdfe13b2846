namespace GameSim;

public readonly struct Receita
{
    public readonly string Nome;
    public readonly TipoBancada Onde;
    public readonly TipoItem Saida;
    public readonly int SaidaSub;
    public readonly int SaidaQtd;
    public readonly float Tempo;       // seconds at the bench
    /// <summary>
    /// The params array is stored as passed.
    /// </summary>
    public readonly Ingrediente[] Custa;
    // Skill gate and training; Pericia.Nenhuma means none.
    public readonly Pericia Exige;
    public readonly int NivelMin;
    public readonly Pericia Treina;
    public readonly long Xp;
    /// <summary>
    /// A new recipe has no gate, no training and zero Xp.
    /// </summary>
    public Receita(string nome, TipoBancada onde, TipoItem saida, int sub, int qtd,
                   float tempo, params Ingrediente[] custa)
    { Nome = nome; Onde = onde; Saida = saida; SaidaSub = sub;
      SaidaQtd = qtd; Tempo = tempo; Custa = custa; Exige = Pericia.Nenhuma;
      NivelMin = 0; Treina = Pericia.Nenhuma; Xp = 0; }
    /// <summary>
    /// Copies every field from b and replaces only the four gate and training fields. Portao keeps
    /// b's Treina and Xp. Ensina trains the gated perícia for XpPorRefino(grau) × RitmoDe(p).
    /// </summary>
    private Receita(in Receita b, Pericia exige, int nivelMin, Pericia treina, long xp)
    { Nome = b.Nome; Onde = b.Onde; Saida = b.Saida; SaidaSub = b.SaidaSub;
      SaidaQtd = b.SaidaQtd; Tempo = b.Tempo; Custa = b.Custa;
      Exige = exige; NivelMin = nivelMin; Treina = treina; Xp = xp; }
    /// <summary>Requires perícia <paramref name="p"/> at the level for tier <paramref name="grau"/>.</summary>
    public Receita Portao(Pericia p, int grau) =>
        new(in this, p, Pericias.NivelExigido(grau), Treina, Xp);
    /// <summary>Gates on perícia <paramref name="p"/> for tier <paramref name="grau"/> and trains it.</summary>
    public Receita Ensina(Pericia p, int grau) =>
        new(in this, p, Pericias.NivelExigido(grau), p, Pericias.XpPorRefino(grau) * Pericias.RitmoDe(p));
}
