/*
 * The world's shape for the whole process, like SimConfig: one FormaDoMundo and what follows from
 * it. The Berço sits 700 m inside the east edge on the centre line, the wall band takes the last
 * 700 m of the west edge, and the western run between them carries the zone level from 1 to 100.
 * Islands are built on worker threads, so the shape lives in one immutable Retrato swapped
 * atomically: a reader takes one Retrato and sees a consistent shape. Near the edges wind, thrust
 * and waves fade, so the sea ends softly and a ship that drifts out can still sail back.
 */
using System.Numerics;

namespace GameSim;

/// <summary>A forma do mundo aplicada no processo, e a geografia que sai dela.</summary>
public static class Mundo
{
    /// <summary>Do Berço à borda leste e do muro à borda oeste, em metros (FormaDoMundo.CorridaOeste).</summary>
    const float MargemDaCorrida = 700f;

    /// <summary>O nível no muro, o fim da corrida (Chefes.NivelDoFim).</summary>
    const int NivelDoMuro = 100;

    /// <summary>
    /// A faixa, dentro das bordas norte, sul e leste, em que o mar vai morrendo; a oeste é a faixa
    /// do muro. Menor que os 510 m entre a praia do Berço e a borda leste.
    /// </summary>
    const float FaixaDaBorda = 400f;

    /// <summary>O que resta do empuxo além da borda: o navio perdido ainda volta.</summary>
    const float PisoDoEmpuxo = 0.3f;

    /// <summary>O que resta das ondas além da borda.</summary>
    const float PisoDoMar = 0.2f;

    /// <summary>Uma forma e o que se deriva dela, nunca alterados depois de montados.</summary>
    sealed class Retrato
    {
        public readonly FormaDoMundo Forma;
        public readonly Vector3 Berco;
        public readonly float XdoMuro;

        public Retrato(FormaDoMundo forma)
        {
            Forma = forma;
            Berco = new Vector3(forma.MeiaLargura - MargemDaCorrida, 0f, 0f);
            XdoMuro = -forma.MeiaLargura + MargemDaCorrida;
        }
    }

    /// <summary>Antes de qualquer Aplica vale a forma padrão, a mesma do registro sem forma.</summary>
    static Retrato _atual = new(FormaDoMundo.Padrao);

    static Retrato Atual => Volatile.Read(ref _atual);

    /// <summary>
    /// Aplica a forma, saneada, ao processo inteiro. Reaplicar a mesma forma não muda nada.
    /// </summary>
    public static void Aplica(in FormaDoMundo forma)
    {
        var limpa = FormaDoMundo.Sanitiza(in forma);
        if (limpa == Atual.Forma) return;
        Volatile.Write(ref _atual, new Retrato(limpa));
    }

    public static FormaDoMundo Forma => Atual.Forma;
    public static float MeiaLargura => Atual.Forma.MeiaLargura;
    public static float MeiaAltura => Atual.Forma.MeiaAltura;

    /// <summary>O centro da ilha do Berço: 700 m dentro da borda leste, na linha do meio.</summary>
    public static Vector3 Berco => Atual.Berco;

    /// <summary>A face leste do muro, 700 m dentro da borda oeste: onde a corrida termina.</summary>
    public static float XdoMuro => Atual.XdoMuro;

    /// <summary>Se o ponto está no mapa, a faixa do muro inclusive.</summary>
    public static bool Dentro(float x, float z)
    {
        var f = Atual.Forma;
        return MathF.Abs(x) <= f.MeiaLargura && MathF.Abs(z) <= f.MeiaAltura;
    }

    /// <summary>
    /// O nível da zona, 1 no Berço e a leste dele, subindo pela corrida para oeste até 100 no muro.
    /// </summary>
    public static int NivelEm(float x, float z)
    {
        var a = Atual;
        float t = Math.Clamp((a.Berco.X - x) / (a.Berco.X - a.XdoMuro), 0f, 1f);
        return 1 + (int)(t * (NivelDoMuro - 1));
    }

    /// <summary>O vento que a borda deixa: 1 no mar aberto, 0 além da borda.</summary>
    public static float VentoNaBorda(float x, float z) => Borda(x, z);

    /// <summary>O empuxo que a borda deixa ao pano: 1 no mar aberto, nunca menos que o piso.</summary>
    public static float EmpuxoDoPano(float x, float z) => PisoDoEmpuxo + (1f - PisoDoEmpuxo) * Borda(x, z);

    /// <summary>A força das ondas: 1 no mar aberto, acalmando até o piso além da borda.</summary>
    public static float MarVivo(float x, float z) => PisoDoMar + (1f - PisoDoMar) * Borda(x, z);

    /// <summary>
    /// 1 longe das bordas, caindo em curva suave até 0 na borda: nas faixas norte, sul e leste, e a
    /// oeste na faixa do muro.
    /// </summary>
    static float Borda(float x, float z)
    {
        var a = Atual;
        float w = a.Forma.MeiaLargura, h = a.Forma.MeiaAltura;
        float oeste = (x + w) / (a.XdoMuro + w);
        float leste = (w - x) / FaixaDaBorda;
        float norteSul = (h - MathF.Abs(z)) / FaixaDaBorda;
        float t = Math.Clamp(MathF.Min(oeste, MathF.Min(leste, norteSul)), 0f, 1f);
        return t * t * (3f - 2f * t);
    }
}
