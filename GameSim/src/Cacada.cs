namespace GameSim;

/// <summary>
/// A caçada de um jogador: quem ofereceu, a ilha do alvo, o nível, a paga e se
/// já foi cumprida.
/// </summary>
public sealed class Cacada
{
    /// <summary>O bando que ofereceu a caçada.</summary>
    public Faccao Patrao;

    /// <summary>A semente da ilha da caçada.</summary>
    public int IlhaSemente;

    /// <summary>
    /// The island's radius is kept beside its seed. Nothing in this class derives one from the
    /// other.
    /// </summary>
    public int IlhaRaio;

    public System.Numerics.Vector3 IlhaCentro;

    /// <summary>O nível da caçada.</summary>
    public int Nivel;

    /// <summary>A paga.</summary>
    public int Paga;

    /// <summary>Se a caçada já foi entregue a <see cref="Patrao"/>.</summary>
    public bool Cumprida;
}
