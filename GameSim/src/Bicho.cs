/*
 * Two data holders with no behavior. FichaBicho is a read-only struct whose fields are set once,
 * through its constructor. Bicho is a mutable class whose public fields hold per-instance state
 * for other code to read and write.
 */
using System.Numerics;

namespace GameSim;

public readonly struct FichaBicho
{
    public readonly string Nome;
    public readonly int Nivel;
    public readonly float Vel;
    public readonly float Alcance;
    public readonly float Dano;
    public readonly float Aggro;
    public readonly bool Briga;
    public readonly bool Agressivo;
    public readonly TipoComida Carne;
    public readonly int CarneQtd;
    public readonly int CouroQtd;
    public readonly float Altura;
    public readonly float Raio;

    /// <summary>
    /// Each parameter is copied into the field of the same position. Because the struct is
    /// readonly, a FichaBicho cannot be changed after construction.
    /// </summary>
    public FichaBicho(string nome, int nivel, float vel, float alcance,
        float dano, float aggro, bool briga, bool agressivo, TipoComida carne, int carneQtd, int couroQtd,
        float altura, float raio)
    {
        Nome = nome;
        Nivel = nivel;
        Vel = vel;
        Alcance = alcance;
        Dano = dano;
        Aggro = aggro;
        Briga = briga;
        Agressivo = agressivo;
        Carne = carne;
        CarneQtd = carneQtd;
        CouroQtd = couroQtd;
        Altura = altura;
        Raio = raio;
    }
}

public sealed class Bicho
{
    public TipoBicho Tipo;
    /// <summary>
    /// Atributos.Inicial() runs once for every Bicho created.
    /// </summary>
    public Atributos Atrib = Atributos.Inicial();
    public int Nivel = 1;
    public Vector3 Pos, Home;
    public float Yaw, Vida, VelY;
    public EstadoBicho Estado;
    public float Timer, Cooldown, Hurt, Passada;
    public float Postura, PosturaMax;
    public int Fase;
    public bool Voando;
    public Golpe Golpe;
    /// <summary>
    /// AlvoId starts at -1 and Nivel at 1. Every other field begins at its default of zero, false
    /// or null.
    /// </summary>
    public int AlvoId = -1;
    public bool Dormindo, Adormecido;
    public float Submersa;
    public float Velocidade;
    public float Bravo;
    public bool Lider;
    public int Bando;
    public int RespawnAtTick;
    public int Seed;
}
