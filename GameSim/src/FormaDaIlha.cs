using System.Numerics;

namespace GameSim;

/// <summary>O feitio de terra de UMA ilha: o tipo de borda, o giro e as duas grandezas do feitio,
/// mais a enseada à parte (centro, raio e sentido) das ilhas grandes.</summary>
public readonly struct FormaDaIlha
{
    public readonly Feitio Tipo;
    public readonly float Ang, A, B;
    public readonly bool TemEnseada;
    public readonly float EnsX, EnsZ, EnsRaio, EnsAng;

    public const float NivelDaEnseada = 3.6f;

    private FormaDaIlha(Feitio t, float ang, float a, float b, bool temEns = false, float ex = 0f, float ez = 0f, float eraio = 0f, float eang = 0f)
    { Tipo = t; Ang = ang; A = a; B = b; TemEnseada = temEns; EnsX = ex; EnsZ = ez; EnsRaio = eraio; EnsAng = eang; }

    /// <summary>O PESO da enseada no ponto (bx,bz): 1 no miolo, caindo suave até 0 na borda do raio dela.</summary>
    public float PesoDaEnseada(float bx, float bz)
    {
        if (!TemEnseada) return 0f;
        float ddx = bx - EnsX, ddz = bz - EnsZ;
        // The TemEnseada check above must stay first: without an inlet EnsRaio is 0, and this
        // division would give infinity or NaN.
        float t = MathF.Sqrt(ddx * ddx + ddz * ddz) / EnsRaio;
        if (t >= 1f) return 0f;                                   // só dentro da enseada conta
        // Up to 62% of the radius u is 1, so the weight is full. For example, t = 0.81 gives (0.81
        // - 0.62) / 0.38 = 0.5, so u = 0.5 and the weight is 0.5.
        float u = 1f - Math.Clamp((t - 0.62f) / 0.38f, 0f, 1f);   // 1 no centro, cai aos 62% do raio
        return u * u * (3f - 2f * u);                              // suavão só na queda, não no miolo
    }

    public static FormaDaIlha De(int semente, int raioEmBlocos)
    {
        if (raioEmBlocos > 150)
        {   // ilha grande: disco, com a enseada à parte numa direção sorteada
            // A different xor than the small-island path, so the inlet direction does not follow
            // the same draws as the shape.
            var rng3 = new Rng(semente ^ 935402);   // semente distinta da do feitio
            float ens3 = rng3.Float() * MathF.Tau;  // o sentido da enseada
            // 0.66 + 0.34 = 1, so the inlet's far edge touches the island radius. For example, R =
            // 200 puts the inlet centre 132 out, with radius 68.
            float rx3 = raioEmBlocos * 0.66f, rz3 = raioEmBlocos * 0.34f;
            return new FormaDaIlha(Feitio.Disco, 0f, 0f, 0f, temEns: true,
                                   MathF.Sin(ens3) * rx3, MathF.Cos(ens3) * rx3, rz3, ens3);
        }

        // ilha menor: o FEITIO é sorteado pela SEMENTE (o mesmo mundo dá a mesma ilha).
        var rng = new Rng(semente ^ 987514);
        // Draw order is part of the shape: reordering these calls changes every island for the
        // same seed.
        float ang = rng.Float() * MathF.Tau;
        int d = rng.Int(0, 100);
        bool enseada = false;
        if (d < 34) return new FormaDaIlha(Feitio.Disco, ang, 0f, 0f);     // ~34%: redonda
        if (d < 51) return new FormaDaIlha(Feitio.Comprida, ang,             // ~17%: comprida (elipse)
            0.98f, 0.40f + rng.Float() * 0.08f);
        if (d < 68) return new FormaDaIlha(Feitio.Enseada, ang,             // ~17%: com recorte de baía
            0.62f + rng.Float() * 0.16f, 0.50f + rng.Float() * 0.14f);
        if (d < 82) return new FormaDaIlha(Feitio.Lobada, ang,              // ~14%: dois lóbulos
            0.42f + rng.Float() * 0.04f, 0.58f);
        if (d < 93 || !enseada) return new FormaDaIlha(Feitio.Garras, ang,  // o resto: garras
            3 + rng.Int(0, 3), 0.44f);
        return new FormaDaIlha(Feitio.Atol, ang,                            // um anel, buraco no meio
            0.40f + rng.Float() * 0.12f, 0f);
    }

    /// <summary>A distância NORMALIZADA deste feitio no ponto (bx, bz), com o raio R: <br />
    /// 0 no centro, 1 onde a terra termina, > 1 no mar.</summary>
    public float Dist(float bx, float bz, int R)
    {
        // The disc ignores Ang, A and B.
        float g = MathF.Sqrt(bx * bx + bz * bz) / R;
        if (Tipo == Feitio.Disco) return g;

        float ca = MathF.Cos(Ang), sa = MathF.Sin(Ang);
        // Rotates the point by -Ang into the shape's own axes, in units of R.
        float x = (bx * ca + bz * sa) / R;           // no eixo deste feitio
        float y = (-bx * sa + bz * ca) / R;

        switch (Tipo)
        {
            // elipse de semi-eixos A e B
            case Feitio.Comprida: return MathF.Sqrt(x * x / (A * A) + y * y / (B * B));
            case Feitio.Enseada:
                // disco com um recesso centrado à frente, em x = A; B é o tamanho do recorte
                float pxE = (x - A) / 1.25f, pyE = y / 0.52f;
                float tE = MathF.Sqrt(pxE * pxE + pyE * pyE) / B;
                // At the recess centre tE = 0, so Suave gives 1 and adds 1.30, pushing it out to
                // sea. For tE >= 1 it adds nothing. For tE = 0.85 it adds 0.5 × 1.30 = 0.65.
                return g + Suave((1f - tE) / 0.30f) * 1.30f;
            // dois lóbulos em ±A, de raio B
            case Feitio.Lobada:
                float l1 = MathF.Sqrt((x - A) * (x - A) + y * y) / B;
                float l2 = MathF.Sqrt((x + A) * (x + A) + y * y) / B;
                // Land if inside either lobe.
                return MathF.Min(l1, l2);
            case Feitio.Garras:
                float th = MathF.Atan2(y, x);
                // The denominator runs from 1 - B to 1. With B = 0.44 the coast sits at 0.56R
                // between claws and at R on a claw tip.
                return g / (1f - B + B * (0.5f + 0.5f * MathF.Cos(A * th)));
            // At g <= 0.65A the full 1.30 is added, so the middle is water. At g >= A nothing is
            // added.
            case Feitio.Atol: return g + Suave((A - g) / (A * 0.35f)) * 1.30f;
            default: return g;
        }
    }

    /// <summary>A Smoothstep: 0 abaixo de 0; 1 acima de 1; cúbica entre os dois.</summary>
    private static float Suave(float t) { t = Math.Clamp(t, 0f, 1f); return t * t * (3f - 2f * t); }
}
