/*
 * Decides when a swimmer counts as stranded and brings them back. Chamando is the shared test:
 * Volta checks it again before teleporting, and Onde picks the point the call seems to come from.
 * With a ship, distance from its position decides; without one, distance from every nearby island
 * decides.
 */
using System;
using System.Numerics;

namespace GameSim;

/// Sereia: canta no fundo do casco e arrasta o navegador de pano aberto de
/// volta para o porto. Tudo daqui e puro do sim.
public static class Sereias
{
    public const float LongeDoCasco = 120.0f;
    public const float PertoDoCascoDeNovo = LongeDoCasco * 0.72f;
    public const float Alcance = 6.0f;

    /// Canta quando a navegacao acabou de verdade: o jogador esta vivo e nadando,
    /// nao esta numa passagem, o navio nao naufraga e o nadador esta longe do
    /// casco ou, sem navio, longe de qualquer terra.
    public static bool Chamando(SimWorld w, PlayerState p)
    {
        // The checks run cheapest first, and a sinking ship (Naufragio above zero) suppresses the
        // call entirely.
        if (p.Morto) return false;
        if (!p.Swimming) return false;
        if (w.Passagem != null) return false;
        if (w.Ship != null && w.Ship.Naufragio > 0.0f) return false;
        if (w.Ship != null)
        {
            float dxn = w.Ship.Position.X - p.Position.X;
            float dzn = w.Ship.Position.Z - p.Position.Z;
            // With a ship present, only horizontal distance to it matters, even when land is
            // close.
            return dxn * dxn + dzn * dzn > 120.0f * 120.0f;
        }
        return LongeDeTerra(w, p.Position);
    }

    static bool LongeDeTerra(SimWorld w, Vector3 onde)
    {
        var todas = new System.Collections.Generic.List<FichaDeIlha>();
        // Only islands found within 240 of the swimmer are tested.
        Arquipelago.EmVolta(w.SementeDoMundo, new Vector3(onde.X, 0, onde.Z), 240.0f, todas, true);
        foreach (var il in todas)
        {
            float dx = il.Centro.X - onde.X, dz = il.Centro.Z - onde.Z;
            float margem = il.Raio + LongeDoCasco;
            // Being within an island's radius plus 120 of its centre counts as near land.
            if (dx * dx + dz * dz <= margem * margem) return false;
        }
        return true;
    }

    /// Em que direcao a voz vem: do navio, senao do ultimo porto; sem porto, do
    /// spawn.
    public static Vector3 Onde(SimWorld w, PlayerState p)
    {
        Vector3 fonte;
        if (w.Ship != null)
            fonte = w.Ship.Position;
        else if (p.TemUltimoPorto)
            fonte = p.UltimoPorto;
        else
            fonte = p.SpawnPosition;
        var d = new Vector3(fonte.X - p.Position.X, 0, fonte.Z - p.Position.Z);
        // If the swimmer stands right on the source, Normalize would divide by zero, so a fixed +Z
        // direction is used instead.
        if (d.LengthSquared() < 0.001f) d = Vector3.UnitZ;
        d = Vector3.Normalize(d);
        // The voice sits 3.72 units toward the source and 0.35 below the swimmer.
        return new Vector3(p.Position.X + d.X * 3.72f, p.Position.Y - 0.35f,
                           p.Position.Z + d.Z * 3.72f);
    }

    /// Resolve a trava: se ainda ha o que cantar, teleporta o nadador para cima
    /// do convés, do ultimo porto ou do spawn.
    public static bool Volta(SimWorld w, PlayerState p)
    {
        // Because of this check, calling Volta when the swimmer is not stranded changes nothing
        // and returns false.
        if (!Chamando(w, p)) return false;
        Vector3 pe;
        if (w.Ship != null)
            pe = new Vector3(w.Ship.Position.X,
                             w.Ship.Position.Y + w.Ship.Spec.DeckY + 0.6f,
                             w.Ship.Position.Z);
        else if (p.TemUltimoPorto)
            pe = new Vector3(p.UltimoPorto.X, 1.6f, p.UltimoPorto.Z);
        else
            pe = p.SpawnPosition;
        p.Position = pe;
        p.Velocity = Vector3.Zero;
        // Swim state, submersion and velocity are all cleared so nothing carries over from the
        // water, and movement restarts as Airborne.
        p.Swimming = false;
        p.Submerged = false;
        p.SubmergedTicks = 0;
        p.State = MovementState.Airborne;
        w.Toca(IdSom.Respawn, pe, 0, 1f);
        return true;
    }
}
