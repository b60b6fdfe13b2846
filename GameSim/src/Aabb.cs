using System;
using System.Numerics;

namespace GameSim;

/// <summary>Caixa alinhada ao eixo. Intersecção de um raio (slab test), ideal para casas e paredes das cidades.</summary>
public readonly struct Aabb
{
    public readonly Vector3 Min;
    public readonly Vector3 Max;

    public Aabb(Vector3 min, Vector3 max) { Min = min; Max = max; }

    /// <summary>Raio contra a caixa (slab test). Devolve em <paramref name="t"/> a distância de entrada,
    /// entre 0 e <paramref name="maxT"/>.</summary>
    public bool IntersectRay(Vector3 origin, Vector3 dir, float maxT, out float t)
    {
        t = 0f;
        // tMin starts at 0, so faces behind the origin are ignored. An origin already inside the
        // box returns t = 0.
        float tMin = 0f, tMax = maxT;
        for (int axis = 0; axis < 3; axis++)
        {
            float o  = axis switch { 0 => origin.X, 1 => origin.Y, _ => origin.Z };
            float d  = axis switch { 0 => dir.X,    1 => dir.Y,    _ => dir.Z };
            float lo = axis switch { 0 => Min.X,    1 => Min.Y,    _ => Min.Z };
            float hi = axis switch { 0 => Max.X,    1 => Max.Y,    _ => Max.Z };

            // Near-zero direction components would divide by almost nothing, so they are treated
            // as exactly parallel.
            if (MathF.Abs(d) < 1e-6f)
            {
                // Raio paralelo a este par de faces: só acerta se já estiver entre elas.
                if (o < lo || o > hi) return false;
                continue;
            }

            float t1 = (lo - o) / d, t2 = (hi - o) / d;
            // The swap keeps t1 as the entry and t2 as the exit whatever the sign of d.
            if (t1 > t2) (t1, t2) = (t2, t1);
            tMin = MathF.Max(tMin, t1);
            tMax = MathF.Min(tMax, t2);
            // The slab intervals stopped overlapping, or the entry lies beyond maxT.
            if (tMin > tMax) return false;
        }
        t = tMin;
        return true;
    }

    /// <summary>
    /// Empurra um círculo (raio em XZ, com altura) para fora da caixa, a partir do ponto da caixa
    /// MAIS PRÓXIMO da posição.
    /// <para>Por cima (os pés além do topo) ou por baixo: livre — devolve <c>false</c>.</para>
    /// <para>Fora do alcance do raio: devolve <c>false</c> e não mexe na posição.</para>
    /// <para>Tocando a borda: recua ao longo da normal até o raio ficar encostado.</para>
    /// <para>Centro dentro da caixa: sai pela face mais próxima.</para>
    /// </summary>
    public bool ResolveCircle(ref Vector3 position, float radius, float height, out Vector3 normal)
    {
        normal = Vector3.Zero;
        // Only the vertical span [Y, Y + height] is tested. Feet at the top or a head at the
        // bottom counts as no contact.
        if (position.Y >= Max.Y || position.Y + height <= Min.Y) return false;
        float cx = Math.Clamp(position.X, Min.X, Max.X);
        float cz = Math.Clamp(position.Z, Min.Z, Max.Z);
        float dx = position.X - cx, dz = position.Z - cz;
        float d2 = dx * dx + dz * dz;
        // A circle exactly touching (d2 equal to radius squared) still returns true, with a push
        // of zero.
        if (d2 > radius * radius) return false;

        // When the centre is on or inside the footprint, d is about 0 and cannot give a normal, so
        // the face fallback below is used.
        if (d2 > 1e-8f)
        {
            float d = MathF.Sqrt(d2);
            normal = new Vector3(dx / d, 0f, dz / d);
            // Example: radius 0.5 and d 0.2 push the centre 0.3 out along the normal. Y is never
            // changed.
            position += normal * (radius - d);
            return true;
        }

        // Centro dentro da caixa: recua pelo eixo mais curto.
        float left   = position.X - (Min.X - radius);
        float right  = (Max.X + radius) - position.X;
        float front  = position.Z - (Min.Z - radius);
        float back   = (Max.Z + radius) - position.Z;
        // Ties go to left, then right, then front, then back. The centre ends exactly radius
        // beyond that face.
        float m = MathF.Min(MathF.Min(left, right), MathF.Min(front, back));
        if (m == left)
        {
            normal = new Vector3(-1, 0, 0); position.X = Min.X - radius;
        }
        else if (m == right)
        {
            normal = new Vector3(1, 0, 0);  position.X = Max.X + radius;
        }
        else if (m == front)
        {
            normal = new Vector3(0, 0, -1); position.Z = Min.Z - radius;
        }
        else
        {
            normal = new Vector3(0, 0, 1);  position.Z = Max.Z + radius;
        }
        return true;
    }

    /// <summary>True se o círculo (no chão, em XZ) toca o footprint da caixa.</summary>
    public bool OverlapsCircleXZ(Vector3 position, float radius)
    {
        float cx = Math.Clamp(position.X, Min.X, Max.X);
        float cz = Math.Clamp(position.Z, Min.Z, Max.Z);
        float dx = position.X - cx, dz = position.Z - cz;
        // Touching the edge counts as an overlap.
        return dx * dx + dz * dz <= radius * radius;
    }
}
