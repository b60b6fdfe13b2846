namespace GameSim;

/// <summary>
/// A forma do mundo: o tamanho do mapa e a malha do sorteio da ilha e do recife, como campos.
/// </summary>
/// <param name="MeiaLargura">X: leste/oeste</param>
/// <param name="MeiaAltura">Y: norte/sul</param>
/// <param name="Celula">Lado da célula da malha da ilha</param>
/// <param name="Ocupacao">Fração ocupada da malha da ilha</param>
/// <param name="CelulaRecife">Lado da célula da malha do recife</param>
/// <param name="OcupacaoRecife">Fração ocupada da malha do recife</param>
public readonly record struct FormaDoMundo(
    float MeiaLargura,
    float MeiaAltura,
    float Celula,
    float Ocupacao,
    float CelulaRecife,
    float OcupacaoRecife)
{
    /// <summary>Os valores padrão.</summary>
    public static FormaDoMundo Padrao => new(10000f, 4000f, 700f, 0.30f, 260f, 0.35f);

    /// <summary>A forma lida do SimConfig, já saneada.</summary>
    public static FormaDoMundo DoSimConfig() => Sanitiza(new FormaDoMundo(
        SimConfig.MundoMeiaLargura, SimConfig.MundoMeiaAltura,
        SimConfig.IlhaCelula, SimConfig.IlhaOcupacao,
        SimConfig.RecifeCelula, SimConfig.RecifeOcupacao));

    /// <summary>
    /// Trava cada campo na sua faixa; valor não finito ou não positivo volta ao padrão.</summary>
    public static FormaDoMundo Sanitiza(in FormaDoMundo r) => new(
        Trava(r.MeiaLargura, 3000f, 40000f, Padrao.MeiaLargura),
        Trava(r.MeiaAltura, 1500f, 40000f, Padrao.MeiaAltura),
        Trava(r.Celula, 320f, 4000f, Padrao.Celula),
        Trava(r.Ocupacao, 0.02f, 0.9f, Padrao.Ocupacao),
        Trava(r.CelulaRecife, 120f, 4000f, Padrao.CelulaRecife),
        Trava(r.OcupacaoRecife, 0f, 0.9f, Padrao.OcupacaoRecife));

    /// <summary>
    /// A non-finite, zero or negative value takes the default instead of being clamped. So
    /// OcupacaoRecife = 0 becomes 0.35, even though its range starts at 0.
    /// </summary>
    static float Trava(float v, float min, float max, float padrao)
        => !float.IsFinite(v) || v <= 0 ? padrao : Math.Clamp(v, min, max);

    /// <summary>Espaçamento médio do sorteio: célula/√ocupação.</summary>
    public float EspacamentoMedio => Celula / MathF.Sqrt(MathF.Max(Ocupacao, 0.001f));

    /// <summary>
    /// This is twice MeiaLargura minus 1400. The default gives 18600, and the sanitized minimum of
    /// 3000 gives 4600.
    /// </summary>
    public float CorridaOeste => MeiaLargura - 1400f + MeiaLargura;

    /// <summary>Células da malha da ilha.</summary>
    public int CelulasDeIlha =>
        (int)MathF.Ceiling(MeiaLargura * 2 / Celula) * (int)MathF.Ceiling(MeiaAltura * 2 / Celula);
}
