using System.Numerics;

namespace GameSim;
/// <summary>Um andarilho do povoado: nome, semente, fase e raio da volta, sentido do giro e se fica no cais.</summary>
public readonly struct Andarilho
{
    public readonly string Nome;
    public readonly int Seed;
    public readonly float Fase, Raio;
    public readonly int Sentido;
    public readonly bool NoCais;
    /// <summary>
    /// Every field is readonly and set only here, so a walker never changes once built; a new
    /// phase, radius or direction means building a new value.
    /// </summary>
    public Andarilho(string nome, int seed, float fase, float raio, int sentido, bool noCais)
    { Nome = nome; Seed = seed; Fase = fase; Raio = raio; Sentido = sentido; NoCais = noCais; }
}


/// <summary>Um habitante do porto: o papel dele (o que vende), o nome, a posição e o rumo para onde olha.</summary>
public readonly struct NpcDoPorto
{
    public readonly Papel Papel;
    public readonly string Nome;
    public readonly System.Numerics.Vector3 Pos;
    public readonly float Yaw;
    /// <summary>
    /// Built the same way: the port character's role, name, position and yaw are fixed at
    /// construction.
    /// </summary>
    public NpcDoPorto(Papel papel, string nome, System.Numerics.Vector3 pos, float yaw)
    { Papel = papel; Nome = nome; Pos = pos; Yaw = yaw; }
}
