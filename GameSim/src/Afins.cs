using System;
using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>Ficha dos chefes: nome, vida, dano, velocidade, postura,
/// resistencia e escala.</summary>
public readonly struct FichaChefe
{
    public readonly string Nome;
    public readonly float Vida;
    public readonly float Dano;
    public readonly float Velocidade;
    public readonly float Postura;
    public readonly float Resistencia;
    public readonly float Escala;

    public FichaChefe(string nome, float vida, float dano, float vel,
        float postura, float resist, float escala)
    {
        Nome = nome;
        Vida = vida;
        Dano = dano;
        Velocidade = vel;
        Postura = postura;
        Resistencia = resist;
        Escala = escala;
    }
}

/// <summary>O chefe em jogo: posicao, vida, postura e estado de luta.</summary>
public sealed class Chefe
{
    // == o que ele e e onde esta
    public TipoChefe Tipo = TipoChefe.GuardiaoDeOssos;
    public Vector3 Pos, Home;
    public float Yaw, VelY;
    public int Nivel = 10;
    public float Vida, VidaMax, Postura, PosturaMax;
    // == estado de luta e o golpe em andamento
    public EstadoChefe Estado;
    public Golpe Golpe;
    public float Timer, Cooldown, Hurt, Passada;
    public byte Placas;
    public int Fase;
    public bool Chamou;
    public int Seed;

    // == origem: semente da ilha de casa, se vagueia em volta do `Home` e se
    //    veio de um covil
    public int SementeDaIlha;
    public bool Errante;
    public bool DoCovil;
    public float Pousado;

    // == voo: se esta no ar, o mergulho, se ja furou na rasante e as
    //    passadas contadas
    public bool Voando;
    public float Mergulho;
    public bool FurouNaRasante;
    public int Passadas;
    /// <summary>
    /// Every state other than Morto counts as alive.
    /// </summary>
    public bool Vivo => Estado != EstadoChefe.Morto;
    /// <summary>
    /// Returns 0 instead of dividing when VidaMax is zero or negative. Negative health clamps to 0,
    /// but the result is not capped at 1 if Vida exceeds VidaMax.
    /// </summary>
    public float Fracao => VidaMax <= 0 ? 0 : MathF.Max(0, Vida / VidaMax);

    // os lacaios convocados e o tempo de recarga de cada um
    public readonly List<Esqueleto> Lacaios = new();
    /// <summary>
    /// Holds one cooldown per minion alongside Lacaios, so adds and removals must touch both lists
    /// at the same position.
    /// </summary>
    public readonly List<float> LacaioCd = new();
    public int Prime = -1;
}
