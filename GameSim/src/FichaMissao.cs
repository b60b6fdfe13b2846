namespace GameSim;

/// <summary>
/// Ficha de uma missão.
/// </summary>
public readonly struct FichaMissao
{
    public readonly string Titulo;
    public readonly string Diz;      // a frase dita ao entregar
    public readonly AlvoMissao Alvo;
    public readonly int Sub;         // Forjado: o sub do molde dele.
    public readonly int Meta, Paga;
    public readonly bool Tutorial;

    /// <summary>
    /// Tutorial defaults to false, so only entries that pass true are tutorial missions.
    /// </summary>
    public FichaMissao(string titulo, string diz, AlvoMissao alvo, int sub, int meta, int paga, bool tutorial = false)
    {
        Titulo = titulo; Diz = diz; Alvo = alvo; Sub = sub; Meta = meta; Paga = paga; Tutorial = tutorial;
    }
}
