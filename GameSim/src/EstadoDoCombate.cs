/*
 * Plain data for the combat simulation: two immutable event structs, one for a damage hit and one
 * for a death, and mutable classes for a skeleton enemy, an arrow in flight and an arrow stuck in
 * a skeleton. Callers set the public fields directly. Each struct constructor copies every
 * argument into the matching field.
 */
using System.Numerics;

namespace GameSim;

/// <summary>
/// Immutable record of one hit: where it landed, how much damage, and the Critico, NoJogador and
/// Matou flags.
/// </summary>
public readonly struct EventoDano
{
    public readonly Vector3 Pos; public readonly float Valor; public readonly bool Critico;
    public readonly bool NoJogador; public readonly bool Matou;
    public EventoDano(Vector3 pos, float valor, bool crit, bool noJogador, bool matou)
    { Pos = pos; Valor = valor; Critico = crit; NoJogador = noJogador; Matou = matou; }
}

/// <summary>
/// Immutable record of one death: position, yaw, Quem and Sub, and the scale that the fallen body
/// reuses.
/// </summary>
public readonly struct EventoMorte
{
    public readonly Vector3 Pos; public readonly float Yaw;
    public readonly QuemMorreu Quem; public readonly int Sub;
    public readonly float Escala;   // o corpo caído repete a escala de quem morreu
    public EventoMorte(Vector3 pos, float yaw, QuemMorreu quem, int sub, float escala)
    { Pos = pos; Yaw = yaw; Quem = quem; Sub = sub; Escala = escala; }
}

public sealed class Esqueleto
{
    public Vector3 Pos, Home; public float Yaw;
    public float PisoPreso = float.MinValue;
    public int AndarDaTorre = -1;  // -1 = fora da Torre
    /// <summary>
    /// VidaMax and Vida both start from Ficha.VidaMax of the initial attributes, so a new skeleton
    /// starts at full life.
    /// </summary>
    public ClasseEsq Classe; public bool Dormindo; public float VidaMax = Ficha.VidaMax(Atributos.Inicial()); public int TorreDaIlha;
    public Faccao Faccao;
    public Atributos Atrib = Atributos.Inicial();
    public int Arma;          // molde+material do equipamento (Materias)
    public int Nivel = 1;
    public float Vida = Ficha.VidaMax(Atributos.Inicial());
    public EstadoEsq Estado; public float Timer; public float Cooldown;
    public float Hurt;

    // Efeitos de status: fogo queima em DPS; gelo tem força e duração.
    public float QueimaDps;
    public float QueimaTempo;
    public float Lentidao;
    public float GeloForca;
    public float GeloTempo;
    public float Passada;
    /// <summary>
    /// Starts at float.MaxValue, above any real distance.
    /// </summary>
    public float DistAnterior = float.MaxValue;
    public float SemAvanco;
    public float ContornaTempo; public float ContornaLado = 1f;
    public float Escala = 1f;
    public int ComboEtapa;
    public float VelY;
    public ShipState Navio; public Vector3 LocalNavio;  // no convés: posição local no navio
    public int RespawnAtTick;
    public int Seed;
}

public sealed class Flecha
{
    /// <summary>
    /// Classes.Dispara starts Pos, Ant and Origem at the same point, with DonoId -1 and MorreNoTick
    /// set to w.Tick + 240.
    /// </summary>
    public Vector3 Pos, Vel, Ant, Origem;
    public float Dano; public bool Critico;
    public float Fura;
    public float Escala = 1f;
    public Minerio Material;
    public int DonoId;
    /// <summary>
    /// Absolute tick number, not a countdown.
    /// </summary>
    public int MorreNoTick;
}

public sealed class FlechaCravada
{
    public Vector3 Pos, Dir;
    public Esqueleto Presa;       // o esqueleto em que a flecha está cravada
    public Vector3 Offset;        // posição local no esqueleto
    public Minerio Material;
    public int MorreNoTick;
    public float VelY;
}
