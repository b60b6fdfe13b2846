using System.Numerics;

namespace GameSim;

/// <summary>
/// Um intento de plantar: uma arvore ou uma planta, marcado por <see cref="EhArvore"/>.
/// <see cref="Arvore"/> ou <see cref="Planta"/> diz o que nasce no ponto; a semente
/// escolhe a variacao; <see cref="Minerio"/> e <see cref="Grau"/> acompanham a planta.
/// </summary>
public readonly struct Plantio
{
    /// <summary>
    /// Check EhArvore first: the other kind's field holds a fixed filler (Moita or Copada), not a
    /// real choice. default(Plantio) reads as a plant.
    /// </summary>
    public readonly bool EhArvore;
    public readonly TipoArvore Arvore;
    public readonly TipoPlanta Planta;
    public readonly int Semente;
    public readonly Vector3 Pos;
    /// <summary>
    /// Trees always carry Minerio.Nenhum; only the plant constructor sets it.
    /// </summary>
    public readonly Minerio Minerio;
    public readonly byte Grau;
    public Plantio(TipoArvore a, int semente, Vector3 pos, byte grau = 0)
    {
        EhArvore = true;
        Arvore = a;
        Planta = TipoPlanta.Moita;
        Semente = semente;
        Pos = pos;
        Minerio = Minerio.Nenhum;
        Grau = grau;
    }
    public Plantio(TipoPlanta p, int semente, Vector3 pos, Minerio min = Minerio.Nenhum, byte grau = 0)
    {
        EhArvore = false;
        Arvore = TipoArvore.Copada;
        Planta = p;
        Semente = semente;
        Pos = pos;
        Minerio = min;
        Grau = grau;
    }
}
