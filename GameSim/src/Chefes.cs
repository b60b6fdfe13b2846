/*
 * Places bosses on islands and runs their behaviour in the fixed-step simulation: where and at
 * what level each one spawns, how it picks a target and moves, how its attacks land on a player,
 * and what happens when it is hit or killed. Semear is called per island and chooses a placer by
 * island role and biome. Each placer draws candidate points from an Rng seeded with the island
 * seed, so an island always yields the same boss in the same spot. Tick then runs every boss
 * through a state machine (Dormindo, Persegue, Prepara, Recupera, Quebrado), while Machuca carries
 * damage the other way and can break or kill the boss. State is kept on the Chefe objects and in
 * the SimWorld lists they append to.
 */
using System;
using System.Numerics;

namespace GameSim;

public static partial class Chefes
{
    /// <summary>
    /// Lair radius for every type except DragaoAnciao (170) and Hidra (110). Through RaioDoCovil it
    /// limits both which players a boss targets and how far it may walk from Home.
    /// </summary>
    public const float RaioCovil = 26;
    /// <summary>
    /// Plate count a Rainha de Areia spawns with. ResistenciaDe scales her resistance by the share
    /// of plates still left.
    /// </summary>
    public const int PlacasDaRainha = 6;
    /// <summary>
    /// Resistance a Rainha de Areia falls to once every plate is gone.
    /// </summary>
    public const float ResistSemPlaca = 0.14f;
    /// <summary>
    /// Height kept above the floor while flying outside a dive. It is also added to the spawn point
    /// of a flying prime, so that boss starts in the air.
    /// </summary>
    public const float AltoDeVoo = 21;
    /// <summary>
    /// Radius of the ring a flying boss follows around its target in TickVoo.
    /// </summary>
    public const float RaioDeOrbita = 38;
    /// <summary>
    /// Seconds a dive lasts. Rasante runs down Mergulho from this value.
    /// </summary>
    public const float DuracaoDaRasante = 1.5f;
    /// <summary>
    /// Base seconds a boss stays broken. The Quebrado state multiplies it by 2.6 for the dragon or
    /// for any boss that is flying.
    /// </summary>
    public const float DuracaoQuebra = 2.6f;
    /// <summary>
    /// Wake distance for every type except DragaoAnciao (120) and Hidra (70).
    /// </summary>
    public const float Desperta = 11;
    /// <summary>
    /// A Hidra spawns between 12 and 34 units beyond the shore on its ray: this fixed gap plus up
    /// to VariaDaPraia.
    /// </summary>
    public const float DistanciaDaPraia = 12;
    public const float VariaDaPraia = 22;
    /// <summary>
    /// Share of the faction level band that is added to the band's low end when a wanderer's level
    /// is set.
    /// </summary>
    const float FatiaDoErrante = 0.4f;
    public const float RaioMinimoDoErrante = 70;
    /// <summary>
    /// Level cap for spawned bosses. It is also the fixed level of the dragon prime.
    /// </summary>
    public const int NivelDoFim = 100;
    /// <summary>
    /// Seconds the dragon stays landed after each RasantesPorPousada dives.
    /// </summary>
    public const float DuracaoDaPousada = 4.5f;
    public const int RasantesPorPousada = 3;
    public const float FundoDaHidra = 1.5f;
    /// <summary>
    /// Levels of primes 0 to 3. Index 4 and above is the dragon at NivelDoFim.
    /// </summary>
    public static readonly int[] NivelDoPrime = {55, 65, 75, 85};

    /// <summary>
    /// Every timer in this class drops by this step on each tick, so Tick must run once per 1/60 s
    /// of game time.
    /// </summary>
    const float Dt = 1f / 60f;
    
    /// <summary>
    /// Only the Rainha de Areia has variable resistance; it is interpolated linearly by plates
    /// left. Example with R = 0.62 and 3 of 6 plates: 0.14 + 0.48 × 0.5 = 0.38. Six plates give
    /// 0.62 and none give 0.14.
    /// </summary>
    public static float ResistenciaDe(Chefe c)
    {
        float R = Da(c.Tipo).Resistencia;
        if (c.Tipo != TipoChefe.RainhaDeAreia) return R;
        float placa = System.Math.Clamp(c.Placas / (float)PlacasDaRainha, 0, 1);
        return ResistSemPlaca + (R - ResistSemPlaca) * placa;
    }
    
    /// <summary>
    /// Takes one plate from the first living queen with plates left whose island circle, measured
    /// horizontally around Home, contains the point. It returns at once, so a call removes at most
    /// one plate.
    /// </summary>
    public static void CaiUmaPlaca(SimWorld w, Vector3 onde)
    {
        foreach (var b in w.Chefes)
        {
            if (b.Tipo != TipoChefe.RainhaDeAreia || b.Placas == 0 || b.Estado == EstadoChefe.Morto)
                continue;
            float cas = RaioDaIlhaDe(w, b);
            float dx = onde.X - b.Home.X;
            float dz = onde.Z - b.Home.Z;
            if (dx * dx + dz * dz > cas * cas) continue;
            b.Placas--;
            w.Toca(IdSom.MineraQuebra, b.Pos, 0, 1f);
            return;
        }
    }

    /// <summary>
    /// Matches the island by seed. If no island in the world has that seed, the lair radius is used
    /// instead.
    /// </summary>
    public static float RaioDaIlhaDe(SimWorld w, Chefe c)
    {
        foreach (var i in w.Islands) if (i.Seed == c.SementeDaIlha) return i.Radius;
        return RaioDoCovil(c);
    }
    
    /// <summary>
    /// Callers read true as "posture may not break", so the boss stays out of Quebrado even at zero
    /// posture. Only the Pastor de Gelo can ever be guarded.
    /// </summary>
    public static bool GuardaTravada(SimWorld w, Chefe c)
    {
        if (c.Tipo != TipoChefe.PastorDeGelo) return false;
        // O pastor so abaixa a cabeca se tiver quem guardar — a morsa, viva, segura a postura.
        float casca = RaioDaIlhaDe(w, c);
        foreach (var b in w.Bichos)
        {
            if (b.Tipo != TipoBicho.Morsa || b.Estado == EstadoBicho.Morto) continue;
            float dx = b.Pos.X - c.Home.X, dz = b.Pos.Z - c.Home.Z;
            if (dx * dx + dz * dz <= casca * casca) return true;
        }
        return false;
    }
    
    /// <summary>
    /// Passo refuses any step that leaves this circle around Home. TickChefe ignores players
    /// outside it.
    /// </summary>
    public static float RaioDoCovil(Chefe c) => c.Tipo switch
    {
        TipoChefe.DragaoAnciao => 170,
        TipoChefe.Hidra => 110,
        _ => RaioCovil,
    };
    
    /// <summary>
    /// Builds a new sheet on every call. Callers read Vida, Postura, Resistencia, Velocidade, Dano
    /// and Escala from it. Any type not listed falls into the last arm.
    /// </summary>
    public static FichaChefe Da(TipoChefe t) => t switch
    {
        TipoChefe.ColossoDePedra => new("COLOSSO DE PEDRA", 4500, RaioDeOrbita, 2.2f, 350, 0.34f, 2.9f),
        TipoChefe.SenhorDaMare   => new("SENHOR DA MARE", 3200, 31, 3.6f, 205, 0.16f, 2.4f),
        TipoChefe.ArautoDaBruma  => new("ARAUTO DA BRUMA", 3600, 34, 3.0f, 255, 0.24f, DuracaoQuebra),
        TipoChefe.DragaoAnciao   => new("DRAGAO ANCIAO", 16000, 230, 2.9f, 1500, 0.68f, 8.6f),
        TipoChefe.Hidra          => new("HIDRA DAS PROFUNDEZAS", 12000, 165, 2.4f, 1100, 0.64f, 7.4f),
        TipoChefe.PastorDeGelo   => new("O PASTOR DE GELO", 5200, RaioCovil, 2.2f, 620, 0.20f, 3.2f),
        TipoChefe.RainhaDeAreia  => new("A RAINHA DE AREIA", 6400, 44, 2.0f, 900, 0.62f, DuracaoQuebra),
        TipoChefe.CoracaoDaMina  => new("O CORACAO DA MINA", 7800, 62, 0.6f, 1000, 0.48f, 3.6f),
        _                        => new("GUARDIAO DE OSSOS", 3900, 33, 2.8f, 280, 0.22f, DuracaoQuebra)
    };
    
    /// <summary>
    /// Level 8 is the baseline (×1), and each level adds 0.26. Level 20 gives 1 + 12 × 0.26 = 4.12.
    /// The 0.35 floor is reached at level 5 and below: level 5 computes to 0.22 and is raised to
    /// 0.35.
    /// </summary>
    public static float EscalaDeVida(int nivel)
        => MathF.Max(0.35f, 1f + (nivel - 8) * 0.26f);

    /// <summary>
    /// Same curve, but never below 1, so low levels weaken health and leave posture at full.
    /// </summary>
    public static float EscalaDePostura(int nivel)
        => MathF.Max(1f, EscalaDeVida(nivel));
    
    public static TipoChefe DaIlha(Island ilha) => Faccoes.Chefe(ilha.Faccao);

    static TipoChefe PorBioma(Island ilha) => ilha.Bioma switch
    {
        Bioma.Serra => TipoChefe.ColossoDePedra,
        Bioma.Bosque => TipoChefe.ArautoDaBruma,
        Bioma.Campo => TipoChefe.SenhorDaMare,
        _ => TipoChefe.GuardiaoDeOssos,
    };
    
    /// <summary>
    /// Base level is the faction band's upper end plus 4, plus one level per 14 units of MaxHeight,
    /// plus a bonus for each zone ore. Example: band top 20 and MaxHeight 42 give 20 + 4 + 3 = 27,
    /// and one Ouro raises that to 29.
    /// </summary>
    public static int NivelDaIlha(Island ilha)
    {
        int n = Faccoes.Faixa(ilha.Seed, ilha.Cadeia, ilha.NivelExtra).Item2
              + 4
              + (int)(ilha.MaxHeight / 14);
        foreach (var m in ilha.MineriosDaZona)
        {
            n += m switch
            {
                Minerio.Mitral or Minerio.Adamante => 6,
                Minerio.FerroFrio => 4,
                Minerio.Prata or Minerio.Ouro => 2,
                _ => 0,
            };
        }
        // The ceiling grows by 2 for each NivelExtra. The floor of 8 matches the baseline of
        // EscalaDeVida.
        return Math.Clamp(n, 8, 60 + ilha.NivelExtra * 2);
    }

    /// <summary>
    /// A Hidra needs world level 70 or more at the island centre, a radius of at least 60, and a
    /// one-in-three draw. The spot is then searched along up to 40 random rays.
    /// </summary>
    static void SemeiaAHidra(SimWorld w, Island ilha)
    {
        if (Mundo.NivelEm(ilha.Center.X, ilha.Center.Z) < 70) return; // nível 70 abre a Hidra
        if (ilha.Radius < 60) return;
        var r = new Rng(ilha.Seed ^ 7514);
        if (r.Next() % 3 != 0) return; // nem toda ilha brava tem hidra

        for (int i = 0; i < 40; i++)
        {
            float ang = r.Float() * MathF.PI * 2;
            float sx = MathF.Sin(ang), sz = MathF.Cos(ang);
            // Walks inward from 1.25 radii in 3-unit steps. The first sample with ground above
            // 0.35 is the outermost shore on this ray.
            float praia = -1;
            for (float t = ilha.Radius * 1.25f; t > 4f; t -= 3f)
                if (ilha.SoloAt(ilha.Center.X + sx * t, ilha.Center.Z + sz * t) > 0.35f)
                { praia = t; break; }
            if (praia < 0) continue; // essa face da coroa já não tem chão nenhum
            // Example: shore at 80 plus a draw of 0.5 gives 80 + 12 + 11 = 103 units from the
            // centre.
            float dist = praia + DistanciaDaPraia + r.Float() * VariaDaPraia;
            float hx = ilha.Center.X + sx * dist, hz = ilha.Center.Z + sz * dist;
            if (!Mundo.Dentro(hx, hz)) continue;

            // A Hidra fica na água: nenhuma ilha pode ter chão no ponto escolhido.
            bool terra = false;
            foreach (var other in w.Islands)
                if (other.SoloAt(hx, hz) > 0.35f) { terra = true; break; }
            if (terra) continue;

            var pos = new Vector3(hx, 0, hz);
            var ficha = Da(TipoChefe.Hidra);
            // The level starts at the band's low end or 80, whichever is higher, and adds 0 to 7.
            // A low end of 60 therefore yields 80 to 87, capped at NivelDoFim.
            int nivel = Math.Clamp(Math.Max(Faccoes.Faixa(ilha.Seed, ilha.Cadeia, ilha.NivelExtra).Item1, 80) + (int)(r.Next() % 8), 1, NivelDoFim);
            float esc = EscalaDeVida(nivel), escP = EscalaDePostura(nivel);
            // Home sits at y 0 in water. Errante is set, which later cuts the Hidra's ore drop and
            // tags it as not a resident boss.
            w.Chefes.Add(new Chefe
            {
                Tipo = TipoChefe.Hidra, Pos = pos, Home = pos, Nivel = nivel,
                VidaMax = ficha.Vida * esc, Vida = ficha.Vida * esc,
                PosturaMax = ficha.Postura * escP, Postura = ficha.Postura * escP,
                Seed = ilha.Seed ^ 7514, SementeDaIlha = ilha.Seed, Errante = true,
                Yaw = r.Float() * MathF.PI * 2,
            });
            return;
        }
    }
    
    /// <summary>
    /// TomaUmTerreiro may move pos, and callers spawn at the adjusted point. This helper always
    /// reports true.
    /// </summary>
    static bool AbreOTerreiro(Island ilha, TipoChefe tipo, ref Vector3 pos)
    {
        ilha.TomaUmTerreiro(ref pos);
        return true;
    }
    
    /// <summary>
    /// Only Gelo, Deserto and Montanha islands get a climate boss. Any other biome, or 40 failed
    /// tries, returns false, and Semear then moves on to the wanderer and the Hidra.
    /// </summary>
    static bool SemeiaODonoDoClima(SimWorld w, Island ilha)
    {
        TipoChefe? srv = ilha.Bioma switch
        {
            Bioma.Gelo => TipoChefe.PastorDeGelo,
            Bioma.Deserto => TipoChefe.RainhaDeAreia,
            Bioma.Montanha => TipoChefe.CoracaoDaMina,
            _ => null,
        };
        if (srv is null) return false;
        var r = new Rng(ilha.Seed ^ 53441);
        var tipo = srv.Value;
        var ficha = Da(tipo);
        var (pe, tp) = Faccoes.Faixa(ilha.Seed, ilha.Cadeia, ilha.NivelExtra);
        // Places the level at 80% of the band plus 0 to 3. Example: pe 20 and tp 30 give 20 + 8 +
        // 0..3, so 28 to 31.
        int nivel = Math.Clamp(pe + (int)((tp - pe) * 0.8f) + (int)(r.Next() % 4), 1, NivelDoFim);
        float esc = EscalaDeVida(nivel), escP = EscalaDePostura(nivel);

        for (int i = 0; i < 40; i++)
        {
            float ang = r.Float() * MathF.PI * 2;
            // Candidates fall between 10% and 65% of the island radius from the centre.
            float raio = ilha.Radius * (0.1f + r.Float() * 0.55f);
            float cx = ilha.Center.X + MathF.Sin(ang) * raio;
            float cz = ilha.Center.Z + MathF.Cos(ang) * raio;
            float sp = ilha.SoloAt(cx, cz);
            // Skips low ground near the waterline. Only points with surface above 1.35 are tried.
            if (sp <= 1.35f) continue;
            // Nada de fincar o bicho em cima do acampamento.
            var porto = ilha.Porto;
            if (porto != null)
            {
                float dxp = porto.Centro.X - cx, dzp = porto.Centro.Z - cz;
                float lim = porto.RaioUrbano + 60f;
                // Compares squared distances, so no square root is needed. The point must lie at
                // least 60 units beyond the port's urban radius.
                if (dxp * dxp + dzp * dzp < lim * lim) continue;
            }
            // Probes for a floor within 10 units, starting 1 above the surface. float.MinValue
            // means no floor was found.
            float cy = Combate.ChaoPerto(w, new Vector3(cx, sp + 1f, cz), out bool terracota, 10f);
            if (cy <= float.MinValue) continue;
            // A floor at or below 0.35 is rejected unless ChaoPerto set the out flag.
            if (!terracota && cy <= 0.35f) continue;

            var pos = new Vector3(cx, cy, cz);
            if (!Combate.CabeUmCorpo(w, pos, 3.2f)) continue; // ninguém nasce sem lugar pra cair
            if (!AbreOTerreiro(ilha, tipo, ref pos)) continue;
            w.Chefes.Add(new Chefe
            {
                Tipo = tipo, Pos = pos, Home = pos, Nivel = nivel,
                VidaMax = ficha.Vida * esc, Vida = ficha.Vida * esc,
                PosturaMax = ficha.Postura * escP, Postura = ficha.Postura * escP,
                Seed = ilha.Seed ^ 53441, SementeDaIlha = ilha.Seed, Yaw = r.Float() * MathF.PI * 2,
                Placas = tipo == TipoChefe.RainhaDeAreia ? (byte)PlacasDaRainha : (byte)0,
            });
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Spawns a boss from a faction other than the island's owner. Islands smaller than
    /// RaioMinimoDoErrante get none.
    /// </summary>
    static void SemeiaOErrante(SimWorld w, Island ilha)
    {
        if (ilha.Radius < RaioMinimoDoErrante) return;
        var r = new Rng(ilha.Seed ^ 320586);
        var dona = ilha.Faccao;
        var vagando = dona;
        // Up to 8 draws among the 5 factions. If every draw matches the owner, the island gets no
        // wanderer.
        for (int tentativa = 0; tentativa < 8 && vagando == dona; tentativa++)
            vagando = (Faccao)(r.Next() % 5);
        if (vagando == dona) return;
        for (int i = 0; i < 24; i++)
        {
            float ang = r.Float() * MathF.PI * 2;
            // Ring between 30% and 80% of the radius, further out than the climate boss range. The
            // port margin is also smaller here, at 45.
            float raio = ilha.Radius * (0.3f + r.Float() * 0.5f);
            float cx = ilha.Center.X + MathF.Sin(ang) * raio;
            float cz = ilha.Center.Z + MathF.Cos(ang) * raio;
            float sp = ilha.SoloAt(cx, cz);
            if (sp <= 1.35f) continue;
            {
                var porto = ilha.Porto;
                if (porto != null)
                {
                    float dxp = porto.Centro.X - cx, dzp = porto.Centro.Z - cz;
                    float lim = porto.RaioUrbano + 45f;
                    if (dxp * dxp + dzp * dzp < lim * lim) continue;
                }
            }
            float cy = Combate.ChaoPerto(w, new Vector3(cx, sp + 1f, cz), out bool leve, 8f);
            if (cy <= float.MinValue) continue;
            if (!leve && cy <= 0.35f) continue;
            var pos = new Vector3(cx, cy, cz);
            if (!Combate.CabeUmCorpo(w, pos, 2.4f)) continue;
            var tipo = Faccoes.Chefe(vagando);
            if (!AbreOTerreiro(ilha, tipo, ref pos)) continue;
            var ficha = Da(tipo);
            var (pe, tp) = Faccoes.Faixa(ilha.Seed, ilha.Cadeia, ilha.NivelExtra);
            // Uses 40% of the band plus 0 to 2. Example: pe 20 and tp 30 give 24 to 26. The level
            // is drawn only after a spot is accepted, so the Rng sequence differs from the climate
            // placer.
            int nivel = Math.Clamp(pe + (int)((tp - pe) * FatiaDoErrante) + (int)(r.Next() % 3), 1, NivelDoFim);
            float esc = EscalaDeVida(nivel), escP = EscalaDePostura(nivel);
            w.Chefes.Add(new Chefe
            {
                Tipo = tipo, Pos = pos, Home = pos, Nivel = nivel,
                VidaMax = ficha.Vida * esc, Vida = ficha.Vida * esc,
                PosturaMax = ficha.Postura * escP, Postura = ficha.Postura * escP,
                Seed = ilha.Seed ^ 320586, SementeDaIlha = ilha.Seed, Errante = true,
                Yaw = r.Float() * MathF.PI * 2,
            });
            return;
        }
    }
    
    /// <summary>
    /// Example: level 10 gives 180 + 650 = 830, which is set as PagaDaCabeca on the dropped chest.
    /// </summary>
    public static int RecompensaDoCartaz(Chefe c) => 180 + c.Nivel * 65;
    
    /// <summary>
    /// Indices 0 to 3 spawn a faction boss chosen by indice % 5 at the level in NivelDoPrime. Index
    /// 4 and above spawns the elder dragon at NivelDoFim. There are 60 tries and no fallback spot.
    /// </summary>
    static void SemeiaOPrime(SimWorld w, Island ilha, int indice)
    {
        var r = new Rng(ilha.Seed ^ 594462);
        var gelo = indice >= 4;
        var favor = (Faccao)(indice % 5);
        var tipo = gelo ? TipoChefe.DragaoAnciao : Faccoes.Chefe(favor);
        var ficha = Da(tipo);
        int nivel = gelo ? NivelDoFim : NivelDoPrime[indice];
        float esc = EscalaDeVida(nivel);
        for (int i = 0; i < 60; i++)
        {
            float ang = r.Float() * MathF.PI * 2;
            float raio = ilha.Radius * (0.05f + r.Float() * 0.45f);
            float cx = ilha.Center.X + MathF.Sin(ang) * raio;
            float cz = ilha.Center.Z + MathF.Cos(ang) * raio;
            float sp = ilha.SoloAt(cx, cz);
            if (sp <= 0.85f) continue;
            // Probes from 4 above the island's highest point down 40 units, so the topmost surface
            // is found rather than a cave floor.
            float cy = Combate.ChaoPerto(w, new Vector3(cx, ilha.MaxHeight + 4f, cz), out bool leve, 40f);
            if (cy <= float.MinValue) continue;
            if (!leve && cy <= 0.35f) continue;
            var pos = new Vector3(cx, cy, cz);
            if (!Combate.CabeUmCorpo(w, pos, 3.2f)) continue;
            if (!AbreOTerreiro(ilha, tipo, ref pos)) continue;
            bool ar = indice >= 4;
            // The dragon's life and posture are fixed values, not scaled by level. Other primes
            // use the usual level curves.
            float vidaP = ar ? 12000 : ficha.Vida * esc;
            float postP = ar ? 1800 : ficha.Postura * EscalaDePostura(nivel);
            w.Chefes.Add(new Chefe
            {
                Tipo = tipo, Pos = pos + (ar ? new Vector3(0, AltoDeVoo, 0) : Vector3.Zero), Home = pos, Nivel = nivel,
                VidaMax = vidaP, Vida = vidaP,
                PosturaMax = postP, Postura = postP,
                Seed = ilha.Seed ^ 594462, SementeDaIlha = ilha.Seed, Prime = indice,
                Voando = ar, Yaw = r.Float() * MathF.PI * 2,
            });
            return;
        }
    }
    
    /// <summary>
    /// The place level sets the chain in steps of 9. Level 70 gives chain 7, and the band's upper
    /// end is returned.
    /// </summary>
    public static int NivelDoCovil(int semente, int nivelDoLugar)
        => Faccoes.Faixa(semente, nivelDoLugar / 9, 0).Item2;

    /// <summary>
    /// Spawns the owning faction's boss on a lair island, keeping the first clear point as a
    /// fallback. It skips dug-out cells and probes from above the highest point.
    /// </summary>
    static void SemeiaNoCovil(SimWorld w, Island ilha)
    {
        var r = new Rng(ilha.Seed ^ 788337);
        var tipo = Faccoes.Chefe(ilha.Faccao);
        var ficha = Da(tipo);
        int nivel = NivelDoCovil(ilha.Seed, Mundo.NivelEm(ilha.Center.X, ilha.Center.Z));
        float esc = EscalaDeVida(nivel), escP = EscalaDePostura(nivel);
        Vector3? deFora = null, chao = null;
        for (int i = 0; i < 40; i++)
        {
            float ang = r.Float() * MathF.PI * 2;
            float raio = ilha.Radius * (0.15f + r.Float() * 0.55f);
            float cx = ilha.Center.X + MathF.Sin(ang) * raio;
            float cz = ilha.Center.Z + MathF.Cos(ang) * raio;
            float sp = ilha.SoloAt(cx, cz);
            if (sp <= 0.85f) continue;
            if (ilha.Escavada(cx, cz)) continue;
            float cy = Combate.ChaoPerto(w, new Vector3(cx, ilha.MaxHeight + 4f, cz), out var leve, 40f);
            if (cy <= float.MinValue) continue;
            if (!leve && cy <= 0.35f) continue;
            var pos = new Vector3(cx, cy, cz);
            if (!Combate.CabeUmCorpo(w, pos, 2.4f)) continue; // nada de nascer encravado
            // Stored before AbreOTerreiro can move pos, so deFora keeps the raw point and chao
            // keeps the adjusted one.
            if (deFora is null) deFora = pos;
            if (AbreOTerreiro(ilha, tipo, ref pos))
            { chao = pos; break; }
        }
        var fora = chao ?? deFora;
        if (fora is null) return;
        w.Chefes.Add(new Chefe
        {
            Tipo = tipo, Pos = fora.Value, Home = fora.Value, Nivel = nivel,
            VidaMax = ficha.Vida * esc, Vida = ficha.Vida * esc,
            PosturaMax = ficha.Postura * escP, Postura = ficha.Postura * escP,
            Seed = ilha.Seed ^ 788337, SementeDaIlha = ilha.Seed, Errante = true, DoCovil = true,
            Yaw = r.Float() * MathF.PI * 2,
        });
    }

    /// <summary>
    /// One boss set per island: any boss already tied to this island seed, dead or alive, stops the
    /// call. Non-lair, non-secret islands try the climate boss. If that fails, they get a wanderer
    /// and then a possible Hidra, and both can spawn on the same island.
    /// </summary>
    public static void Semear(SimWorld w, Island ilha)
    {
        foreach (var c in w.Chefes)
            if (c.SementeDaIlha == ilha.Seed) return;
        if (ilha.Papel == PapelDaIlha.Covil)
        {
            SemeiaNoCovil(w, ilha);
            return;
        }
        if (ilha.Papel == PapelDaIlha.Secreta)
        {
            // A negative index means the secret island has no prime, so it gets no boss.
            int indice = Secretas.IndiceDe(w.SementeDoMundo, ilha.Seed);
            if (indice >= 0) SemeiaOPrime(w, ilha, indice);
            return;
        }
        if (SemeiaODonoDoClima(w, ilha)) return;
        SemeiaOErrante(w, ilha);
        SemeiaAHidra(w, ilha);
    }
    
    /// <summary>
    /// Example: level 10 gives 250 + 400 = 650 XP.
    /// </summary>
    public static int XpDe(Chefe c) => 250 + c.Nivel * 40;

    /// <summary>
    /// Telegraph seconds before a move lands. Phase 1 shortens it by 10% and phase 2 by 22%.
    /// Example: Baque in phase 2 takes 0.95 × 0.78 ≈ 0.74 s. Prepara multiplies this again by 2.2
    /// while flying.
    /// </summary>
    public static float Telegrafo(Golpe g, int fase)
    {
        float t = g switch
        {
            Golpe.Baque => 0.95f,
            Golpe.Varredura => 0.75f,
            Golpe.Investida => 1.1f,
            Golpe.Cuspe => 0.85f,
            Golpe.Patada => 0.32f,
            Golpe.MareDeOssos => 1.3f,
            Golpe.Vaga => 1f,
            Golpe.Salva => 0.9f,
            Golpe.Pisao => 1.25f,
            _ => 0.8f,
        };
        return t * (fase >= 2 ? 0.78f : fase == 1 ? 0.9f : 1f);
    }

    /// <summary>
    /// Seconds spent in Recupera after the move lands. Flying adds 1.4 s before Persegue resumes.
    /// </summary>
    public static float Recuperacao(Golpe g) => g switch
    {
        Golpe.Baque => 1.15f,
        Golpe.Varredura => 0.8f,
        Golpe.Investida => 1.35f,
        Golpe.Cuspe => 0.7f,
        Golpe.Patada => 0.45f,
        Golpe.MareDeOssos => 1.3f,
        Golpe.Vaga => 0.95f,
        Golpe.Salva => 1f,
        Golpe.Pisao => 1.25f,
        _ => 0.8f,
    };

    /// <summary>
    /// Horizontal reach used by ChegaLa and the melee checks in Acerta. For Cuspe and Salva it only
    /// gates selection, because the darts fly on their own.
    /// </summary>
    public static float Alcance(Golpe g) => g switch
    {
        Golpe.Baque => 3.4f,
        Golpe.Varredura => 4.6f,
        Golpe.Investida => 2.6f,
        Golpe.Cuspe => 26f,
        Golpe.Patada => 2.9f,
        Golpe.MareDeOssos => 7.5f,
        Golpe.Vaga => 14f,
        Golpe.Salva => 30f,
        Golpe.Pisao => 9f,
        Golpe.SalvaDeBocas => 11f,
        _ => 3f,
    };

    /// <summary>
    /// Multiplies the sheet's Dano in Acerta, before the level factor is applied.
    /// </summary>
    public static float MultDano(Golpe g) => g switch
    {
        Golpe.Baque => 3.1f,
        Golpe.Varredura => 2f,
        Golpe.Investida => 2.7f,
        Golpe.Cuspe => 1.5f,
        Golpe.Patada => 0.75f,
        Golpe.MareDeOssos => 2.4f,
        Golpe.Vaga => 2.2f,
        Golpe.Salva => 0.9f,
        Golpe.Pisao => 2.6f,
        Golpe.SalvaDeBocas => 0.62f,
        _ => 1f,
    };

    /// <summary>
    /// Every type without its own arm, such as the Pastor, the Rainha, the Coracao and the
    /// Guardiao, gets MareDeOssos as its weighted move.
    /// </summary>
    public static Golpe Assinatura(TipoChefe t) => t switch
    {
        TipoChefe.SenhorDaMare => Golpe.Vaga,
        TipoChefe.ArautoDaBruma => Golpe.Salva,
        TipoChefe.ColossoDePedra => Golpe.Pisao,
        TipoChefe.Hidra => Golpe.SalvaDeBocas,
        _ => Golpe.MareDeOssos,
    };

    /// <summary>
    /// Extra draw weight of the signature move per phase: ×1, ×2, then ×3 against each other move.
    /// </summary>
    const float AssinaturaPorFase = 1f;

    /// <summary>
    /// The move a boss on foot starts at this distance, drawn from r among the moves that can land
    /// on the target: the common ones plus its signature, or the Hidra's own pool. A projectile is
    /// always in reach, so the draw never comes up empty.
    /// </summary>
    static Golpe Escolhe(Chefe c, PlayerState alvo, float dist, ref Rng r)
    {
        // Height is split from the horizontal distance because ChegaLa gates the two separately.
        var rel = alvo.Position - c.Pos;
        float h = MathF.Sqrt(rel.X * rel.X + rel.Z * rel.Z);
        float dy = MathF.Abs(rel.Y);
        var assinatura = Assinatura(c.Tipo);
        Golpe[] pool = c.Tipo == TipoChefe.Hidra
            ? [Golpe.SalvaDeBocas, Golpe.Cuspe, Golpe.Salva]
            : [Golpe.Baque, Golpe.Varredura, Golpe.Investida, Golpe.Patada, Golpe.Cuspe, assinatura];
        // Unreachable moves keep weight 0 and are skipped in the draw below.
        Span<float> pesos = stackalloc float[pool.Length];
        float total = 0;
        for (int i = 0; i < pool.Length; i++)
        {
            if (!ChegaLa(c, pool[i], h, dy)) continue;
            pesos[i] = pool[i] == assinatura ? 1f + c.Fase * AssinaturaPorFase : 1f;
            total += pesos[i];
        }
        // Roulette draw. Example in phase 1 with all six reachable: weights 1,1,1,1,1,2 give a
        // total of 7. A draw of 5.5 subtracts through Baque to Cuspe, leaving 0.5, and goes
        // negative on the signature, so the signature is picked.
        float sorteio = r.Float() * total;
        // Returned as is only if no weight was positive.
        var escolhido = Golpe.Cuspe;
        for (int i = 0; i < pool.Length; i++)
        {
            if (pesos[i] <= 0) continue;
            escolhido = pool[i];
            if ((sorteio -= pesos[i]) < 0) break;
        }
        return escolhido;
    }

    /// <summary>
    /// Whether the move can land on a target h away horizontally and dy above or below, by the
    /// gates Acerta applies.
    /// </summary>
    static bool ChegaLa(Chefe c, Golpe g, float h, float dy) => g switch
    {
        // The ring spares anyone point-blank.
        Golpe.MareDeOssos => h > 2.2f && h < Alcance(g) && dy < 3f,
        Golpe.Vaga or Golpe.Pisao => h < Alcance(g) && dy < 3f,
        Golpe.SalvaDeBocas => h <= Alcance(g) && dy <= 4f,
        // Projectiles are aimed at the target, so height does not gate them.
        Golpe.Cuspe or Golpe.Salva => h < Alcance(g),
        // Investida closes in at 2.4× speed over the second half of its telegraph.
        Golpe.Investida => h <= Alcance(g) + Da(c.Tipo).Velocidade * 2.4f * Telegrafo(g, c.Fase) * 0.5f && dy <= 2.6f,
        _ => h <= Alcance(g) && dy <= 2.6f,
    };

    /// <summary>
    /// Bosses are updated in list order. Each one reads and changes shared world state, such as
    /// players, minions and darts, within the same tick.
    /// </summary>
    public static void Tick(SimWorld w)
    {
        foreach (var c in w.Chefes) TickChefe(w, c);
    }

    static void TickChefe(SimWorld w, Chefe c)
    {
        // A dead boss is frozen: no timers, movement or minions.
        if (c.Estado == EstadoChefe.Morto) return;
        var ficha = Da(c.Tipo);
        c.Hurt = MathF.Max(0, c.Hurt - Dt);
        c.Cooldown = MathF.Max(0, c.Cooldown - Dt);

        // Machuca keeps a guarded Pastor at zero posture without breaking him. This check breaks
        // him on the first tick the walrus guard is gone.
        bool pastorExposto = c.Tipo == TipoChefe.PastorDeGelo
            && c.Estado != EstadoChefe.Dormindo && c.Estado != EstadoChefe.Quebrado;
        if (pastorExposto && c.Postura <= 0 && !GuardaTravada(w, c))
        {
            c.Estado = EstadoChefe.Quebrado;
            c.Golpe = Golpe.Nenhum;
            c.Timer = 0;
        }

        // Position is settled before targeting, so distances below use this tick's position.
        if (c.Voando) SegueNoAr(w, c);
        else if (c.Pousado > 0) FicaOndePousou(w, c);
        else CaiOuBoia(w, c);

        PlayerState alvo = null;
        float melhor = float.MaxValue;
        // Picks the nearest living player whose 3D distance to Home is within the lair radius. A
        // closer player outside the lair is ignored.
        foreach (var (_, p) in w.Players)
        {
            if (p.Morto) continue;
            float dCasa = Vector3.DistanceSquared(p.Position, c.Home);
            float raio = RaioDoCovil(c);
            if (dCasa > raio * raio) continue;
            float d2 = Vector3.DistanceSquared(p.Position, c.Pos);
            if (d2 < melhor) { melhor = d2; alvo = p; }
        }

        if (alvo == null)
        {
            // With nobody in the lair, the boss fully resets once: life, posture, phase and
            // minions. The dragon takes off again instead of snapping back to Home.
            if (c.Estado != EstadoChefe.Dormindo)
            {
                c.Estado = EstadoChefe.Dormindo;
                c.Golpe = Golpe.Nenhum;
                c.Timer = 0;
                c.Cooldown = 0;
                c.Vida = c.VidaMax;
                c.Postura = c.PosturaMax;
                c.Fase = 0;
                c.Chamou = false;
                if (c.Tipo == TipoChefe.DragaoAnciao)
                {
                    c.Voando = true;
                    c.Mergulho = 0;
                    c.Pousado = 0;
                    c.Passadas = 0;
                }
                else c.Pos = c.Home;
                // Living minions are removed from the world. Dead ones are left for their own
                // handling. The slot lists are then emptied.
                foreach (var l in c.Lacaios)
                    if (l != null && l.Estado != EstadoEsq.Morto) w.Esqueletos.Remove(l);
                c.Lacaios.Clear();
                c.LacaioCd.Clear();
            }
            if (c.Voando) CirculaACasa(w, c);
            return;
        }

        float dist = MathF.Sqrt(melhor);
        c.Timer += Dt;
        // Posture recovers 14% of its max each second outside Quebrado. Example: max 1000 gives
        // 140/s, about 2.3 per tick.
        if (c.Estado != EstadoChefe.Quebrado)
            c.Postura = MathF.Min(c.PosturaMax, c.Postura + c.PosturaMax * 0.14f * Dt);

        // Fracao at or below 0.3 gives phase 2, and at or below 0.65 gives phase 1. Phase only
        // rises, and each new phase forces a recovery pause with full posture.
        int fase = c.Fracao <= 0.3f ? 2 : c.Fracao <= 0.65f ? 1 : 0;
        if (fase > c.Fase && c.Estado != EstadoChefe.Quebrado)
        {
            c.Fase = fase;
            c.Estado = EstadoChefe.Recupera;
            c.Golpe = Golpe.Nenhum;
            c.Timer = 0;
            c.Cooldown = 0.9f;
            c.Postura = c.PosturaMax;
        }

        // Minions are kept up every tick while a player is in the lair, even while the boss
        // sleeps.
        TickCorte(w, c);

        switch (c.Estado)
        {
            case EstadoChefe.Dormindo:
                if (c.Voando) CirculaACasa(w, c);
                // Waking only happens here or through Machuca, which wakes a sleeping boss when it
                // is hit.
                if (dist < DespertaDe(c))
                {
                    c.Estado = EstadoChefe.Persegue;
                    c.Timer = 0;
                    w.Toca(IdSom.ChefeRugido, c.Pos, (byte)c.Tipo, 1f);
                }
                break;

            case EstadoChefe.Persegue:
                // In the air the only move is Baforada, started whenever the cooldown reaches
                // zero, with no range gate.
                if (c.Voando)
                {
                    TickVoo(w, c, alvo, ficha);
                    if (c.Cooldown <= 0)
                    {
                        c.Golpe = Golpe.Baforada;
                        c.Estado = EstadoChefe.Prepara;
                        c.Timer = 0;
                        w.Toca(IdSom.ChefeTelegrafo, c.Pos, (byte)c.Tipo, 1f);
                    }
                }
                else
                {
                    Encara(c, alvo);
                    // Speed is ×1.1 in phase 1 and ×1.25 in phase 2.
                    float vel = ficha.Velocidade * (c.Fase >= 2 ? 1.25f : c.Fase == 1 ? 1.1f : 1f);
                    // Stops closing in within 2.6 units so it doesn't walk into the target.
                    if (dist > 2.6f) Anda(w, c, alvo.Position, vel);
                    if (c.Cooldown <= 0 && dist < AtacaAte(c))
                    {
                        // Seeded with the tick and the boss seed, so the draw is repeatable for
                        // the same world state.
                        var r = new Rng(w.Tick * 2749 + c.Seed);
                        c.Golpe = Escolhe(c, alvo, dist, ref r);
                        c.Estado = EstadoChefe.Prepara;
                        c.Timer = 0;
                        w.Toca(IdSom.ChefeTelegrafo, c.Pos, (byte)c.Tipo, 1f);
                    }
                }
                break;

            case EstadoChefe.Prepara:
            {
                // Keeps tracking during the wind-up but at a limited turn rate, 1.4 rad/s flying
                // or 2.4 on foot, so a player can sidestep.
                EncaraDevagar(c, alvo, c.Voando ? 1.4f : 2.4f);
                float tele = Telegrafo(c.Golpe, c.Fase) * (c.Voando ? 2.2f : 1f);
                // Investida lunges at 2.4× speed over the second half of the telegraph. ChegaLa
                // counts this extra distance as reach.
                if (c.Golpe == Golpe.Investida && c.Timer > tele * 0.5f)
                    Anda(w, c, alvo.Position, ficha.Velocidade * 2.4f);
                if (c.Timer >= tele)
                {
                    if (c.Voando)
                    {
                        // Starts the dive and clears the hull flag, so Rasante may burn the ship
                        // once in this dive.
                        c.Mergulho = DuracaoDaRasante;
                        c.FurouNaRasante = false;
                    }
                    Acerta(w, c, alvo, in ficha);
                    c.Estado = EstadoChefe.Recupera;
                    c.Timer = 0;
                }
                break;
            }

            case EstadoChefe.Recupera:
                // Taken before Rasante runs Mergulho down. It is true only if recovery had already
                // run out on the previous tick with no dive active.
                bool jaContou = c.Mergulho <= 0 && c.Timer - Dt >= Recuperacao(c.Golpe);
                if (c.Voando && c.Mergulho > 0) Rasante(w, c, ficha);
                // This block adds to Passadas once, on the first tick where the dive has ended and
                // the recovery time has run out. When the count reaches a multiple of
                // RasantesPorPousada, the dragon lands for DuracaoDaPousada seconds.
                if (c.Voando && c.Mergulho <= 0 && c.Golpe == Golpe.Baforada && c.Pousado <= 0
                    && c.Timer >= Recuperacao(c.Golpe) && !jaContou)
                {
                    c.Passadas++;
                    if (c.Passadas % RasantesPorPousada == 0)
                    {
                        c.Voando = false;
                        c.Pousado = DuracaoDaPousada;
                    }
                }
                if (c.Timer >= Recuperacao(c.Golpe) + (c.Voando ? 1.4f : 0f))
                {
                    c.Golpe = Golpe.Nenhum;
                    c.Estado = EstadoChefe.Persegue;
                    c.Timer = 0;
                    // A shorter cooldown in later phases: 0.8, then 0.55, then 0.35 s.
                    c.Cooldown = c.Fase >= 2 ? 0.35f : c.Fase == 1 ? 0.55f : 0.8f;
                }
                break;

            case EstadoChefe.Quebrado:
                // Example: a grounded non-dragon stays broken 2.6 s. The dragon, or anyone flying,
                // stays 2.6 × 2.6 = 6.76 s.
                if (c.Timer >= DuracaoQuebra * (c.Voando || c.Tipo == TipoChefe.DragaoAnciao ? 2.6f : 1f))
                {
                    c.Postura = c.PosturaMax;
                    c.Estado = EstadoChefe.Persegue;
                    c.Golpe = Golpe.Nenhum;
                    c.Timer = 0;
                    c.Cooldown = 0.5f;
                    if (c.Tipo == TipoChefe.DragaoAnciao)
                    {
                        c.Voando = true;
                        // Each break makes the dragon's posture max 35% larger, so 1800 becomes
                        // 2430 and then 3280.5. Breaking it again takes more damage.
                        c.PosturaMax *= 1.35f;
                        c.Postura = c.PosturaMax;
                    }
                }
                break;
        }
    }

    static void CirculaACasa(SimWorld w, Chefe c)
    {
        // Advances the bearing from Home by 0.22 rad/s. The boss eases 6% of the gap per tick
        // toward the point at radius 52, so it drifts onto the circle and stays on it.
        float ang = MathF.Atan2(c.Pos.X - c.Home.X, c.Pos.Z - c.Home.Z) + 0.22f * Dt;
        float tx = c.Home.X + MathF.Sin(ang) * 52f;
        float tz = c.Home.Z + MathF.Cos(ang) * 52f;
        c.Pos = new Vector3(c.Pos.X + (tx - c.Pos.X) * 0.06f, c.Pos.Y, c.Pos.Z + (tz - c.Pos.Z) * 0.06f);
        // Yaw is set along the tangent of the circle rather than toward Home.
        c.Yaw = ang + MathF.PI / 2;
    }

    static float AtacaAte(Chefe c) => c.Tipo != TipoChefe.Hidra ? 9f : 30f;

    static float DespertaDe(Chefe c) => c.Tipo switch
    {
        TipoChefe.DragaoAnciao => 120,
        TipoChefe.Hidra => 70,
        _ => Desperta,
    };

    /// <summary>
    /// Infinity means an instant turn. Only the queen turns slowly, at 1.2 rad/s.
    /// </summary>
    public static float GiroPorSegundo(TipoChefe t)
        => t == TipoChefe.RainhaDeAreia ? 1.2f : float.PositiveInfinity;

    static void Encara(Chefe c, PlayerState alvo)
    {
        float giro = GiroPorSegundo(c.Tipo);
        if (float.IsInfinity(giro))
        {
            c.Yaw = MathF.Atan2(alvo.Position.X - c.Pos.X, alvo.Position.Z - c.Pos.Z);
            return;
        }
        EncaraDevagar(c, alvo, giro);
    }

    static void EncaraDevagar(Chefe c, PlayerState alvo, float radPorSeg)
    {
        // IEEERemainder wraps the angle gap into [-π, π], so the boss turns the short way.
        // Example: yaw 3.0 and target bearing -3.0 give a raw gap of -6.0, which wraps to about
        // +0.28. At 2.4 rad/s the step is 0.04 per tick.
        float delta = MathF.IEEERemainder(MathF.Atan2(alvo.Position.X - c.Pos.X, alvo.Position.Z - c.Pos.Z) - c.Yaw, MathF.PI * 2);
        float passo = radPorSeg * Dt;
        c.Yaw += Math.Clamp(delta, -passo, passo);
    }

    static void Acerta(SimWorld w, Chefe c, PlayerState alvo, in FichaChefe ficha)
    {
        // Damage grows 3.5% per level above 8. Example: level 48 gives a factor of 1 + 40 × 0.035
        // = 2.4. Each branch below runs its own hit test and returns.
        float dano = ficha.Dano * MultDano(c.Golpe) * (1f + (c.Nivel - 8) * 0.035f);
        float alcance = Alcance(c.Golpe);
        // Facing vector built from (sin, cos) of Yaw, matching the Atan2(dx, dz) used to set Yaw.
        var frente = new Vector3(MathF.Sin(c.Yaw), 0, MathF.Cos(c.Yaw));

        if (c.Golpe == Golpe.MareDeOssos)
        {
            float dx = alvo.Position.X - c.Pos.X, dz = alvo.Position.Z - c.Pos.Z;
            float d = MathF.Sqrt(dx * dx + dz * dz);
            // A ring: a target closer than 2.2 or farther than the reach is not hit. The same
            // gates are used in ChegaLa.
            if (d > 2.2f && d < alcance && MathF.Abs(alvo.Position.Y - c.Pos.Y) < 3f)
            {
                if (Combate.Intocavel(alvo)) return;
                var dir = d < 0.01f ? frente : new Vector3(dx / d, 0, dz / d);
                alvo.StunTempo = MathF.Max(alvo.StunTempo, 1.2f);
                Combate.MachucaJogador(w, alvo, dano, false, dir);
            }
            return;
        }

        if (c.Golpe == Golpe.Vaga)
        {
            var rel = alvo.Position - c.Pos;
            // Side and forward components of the offset along the facing. The wave hits a strip
            // 6.4 wide in front of the boss.
            float lado = rel.X * -frente.Z + rel.Z * frente.X;
            float adiante = rel.X * frente.X + rel.Z * frente.Z;
            if (adiante > 0 && adiante < alcance && MathF.Abs(lado) < 3.2f && MathF.Abs(rel.Y) < 3f)
            {
                if (Combate.Intocavel(alvo)) return;
                alvo.Velocity += frente * 7f + Vector3.UnitY * 3.5f;
                Combate.MachucaJogador(w, alvo, dano, false, frente);
            }
            return;
        }

        if (c.Golpe == Golpe.Salva)
        {
            var boca = c.Pos + new Vector3(0, 1.5f * ficha.Escala * 0.5f, 0);
            var mira = Vector3.Normalize(alvo.Position + new Vector3(0, 0.9f, 0) - boca);
            // Five darts spread 0.16 rad apart around the vertical axis, for a total fan of ±0.32
            // rad. Speeds run from 13.4 to 16.6, so the darts also spread out over time.
            for (int i = -2; i <= 2; i++)
            {
                float ang = i * 0.16f;
                var rot = new Vector3(
                    mira.X * MathF.Cos(ang) - mira.Z * MathF.Sin(ang),
                    mira.Y,
                    mira.X * MathF.Sin(ang) + mira.Z * MathF.Cos(ang));
                w.Dardos.Add(new ProjetilMagico
                {
                    Pos = boca, Ant = boca, Vel = Vector3.Normalize(rot) * (15f + i * 0.8f),
                    Dano = dano, Critico = false, DonoId = -1, MorreNoTick = w.Tick + 150,
                });
            }
            return;
        }

        if (c.Golpe == Golpe.SalvaDeBocas)
        {
            var rel = alvo.Position - c.Pos;
            float d = MathF.Sqrt(rel.X * rel.X + rel.Z * rel.Z);
            if (d > alcance || MathF.Abs(rel.Y) > 4f) return;
            if (d > 0.01f)
            {
                var para = new Vector3(rel.X / d, 0, rel.Z / d);
                // A wide front cone: the target's direction must be within about 83° of the
                // facing.
                if (para.X * frente.X + para.Z * frente.Z < 0.12f) return;
            }
            if (Combate.Intocavel(alvo)) return;
            var dir = d < 0.01f ? frente : new Vector3(rel.X / d, 0, rel.Z / d);
            Combate.MachucaJogador(w, alvo, dano, false, dir);
            return;
        }

        if (c.Golpe == Golpe.Pisao)
        {
            var rel = alvo.Position - c.Pos;
            float d = MathF.Sqrt(rel.X * rel.X + rel.Z * rel.Z);
            if (d > alcance || MathF.Abs(rel.Y) > 3f) return;
            if (d > 0.01f)
            {
                var para = new Vector3(rel.X / d, 0, rel.Z / d);
                float lado = para.X * -frente.Z + para.Z * frente.X;
                float adiante = para.X * frente.X + para.Z * frente.Z;
                // Misses only when both the side and the forward share exceed 0.42. Hits therefore
                // follow the four axes of the facing. Example: a target at 45° has both at 0.707
                // and is missed.
                if (MathF.Abs(lado) > 0.42f && MathF.Abs(adiante) > 0.42f) return;
            }
            if (Combate.Intocavel(alvo)) return;
            alvo.StunTempo = MathF.Max(alvo.StunTempo, 1.8f);
            var dir = d < 0.01f ? frente : new Vector3(rel.X / d, 0, rel.Z / d);
            Combate.MachucaJogador(w, alvo, dano, false, dir);
            return;
        }

        if (c.Golpe == Golpe.Cuspe)
        {
            var boca = c.Pos + new Vector3(0, 1.5f * ficha.Escala * 0.5f, 0);
            var mira = Vector3.Normalize(alvo.Position + new Vector3(0, 0.9f, 0) - boca);
            w.Dardos.Add(new ProjetilMagico
            {
                Pos = boca, Ant = boca, Vel = mira * 17f,
                Dano = dano, Critico = false, DonoId = -1, MorreNoTick = w.Tick + 150,
            });
            return;
        }

        var r = alvo.Position - c.Pos;
        float h = MathF.Sqrt(r.X * r.X + r.Z * r.Z);
        if (h > alcance) return;
        if (MathF.Abs(r.Y) > 2.6f) return;
        if (c.Golpe != Golpe.Baque)
        {
            float dot = h < 0.01f ? 1f : r.X / h * frente.X + r.Z / h * frente.Z;
            // Baque hits all around. Varredura takes nearly the whole front half, and the rest
            // need a dot product of 0.55 or more, about 57°.
            float limite = c.Golpe == Golpe.Varredura ? 0.05f : 0.55f;
            if (dot < limite) return;
        }
        if (Combate.Intocavel(alvo)) return;
        var empurra = h < 0.01f ? frente : new Vector3(r.X / h, 0, r.Z / h);
        // Blocking cancels the Investida stun but not its damage. Baque always stuns for 2 s.
        if (c.Golpe == Golpe.Baque || (c.Golpe == Golpe.Investida && !alvo.Bloqueando))
            alvo.StunTempo = MathF.Max(alvo.StunTempo, c.Golpe == Golpe.Baque ? 2f : 1.4f);
        Combate.MachucaJogador(w, alvo, dano, false, empurra);
    }

    /// <summary>
    /// Keeps three minion slots filled. Classes depend on whether Fracao has dropped to 0.5. A slot
    /// already filled keeps its minion and class until that minion dies.
    /// </summary>
    static void TickCorte(SimWorld w, Chefe c)
    {
        ClasseEsq[] classes = c.Fracao <= 0.5f
            ? new[] { ClasseEsq.Mago, ClasseEsq.Arqueiro, ClasseEsq.Espadachim }
            : new[] { ClasseEsq.Bruto, ClasseEsq.Bruto, ClasseEsq.Espadachim };
        // The slot lists are created lazily on first use and are emptied when the boss resets.
        while (c.Lacaios.Count < 3)
        {
            c.Lacaios.Add(null);
            c.LacaioCd.Add(0f);
        }
        var r = new Rng(c.Seed ^ 6782 ^ w.Tick);
        for (int s = 0; s < 3; s++)
        {
            var l = c.Lacaios[s];
            if (l != null)
            {
                if (l.Estado == EstadoEsq.Morto)
                {
                    c.Lacaios[s] = null;
                    // After a minion dies, its slot waits 15 s before refilling.
                    c.LacaioCd[s] = 15f;
                }
            }
            else if (c.LacaioCd[s] > 0)
            {
                c.LacaioCd[s] -= Dt;
            }
            else
            {
                float ang = r.Float() * MathF.PI * 2;
                // Spawns on a ring 3.5 to 6.5 units from the boss.
                float raio = 3.5f + r.Float() * 3f;
                var pos = c.Pos + new Vector3(MathF.Sin(ang) * raio, 0, MathF.Cos(ang) * raio);
                var novo = new Esqueleto
                {
                    Pos = pos, Home = pos, Yaw = ang, Seed = (int)r.Next(), PisoPreso = c.Home.Y,
                    Estado = EstadoEsq.Persegue, Classe = classes[s],
                };
                // Level is Nivel plus r.Int(-2, 6), clamped between 1 and Nivel + 5.
                Combate.FicheiaPub(novo, Math.Clamp(c.Nivel + r.Int(-2, 6), 1, c.Nivel + 5), ref r);
                novo.Arma = Classes.ArmaDe(novo.Classe, novo.Nivel, 0);
                w.Esqueletos.Add(novo);
                c.Lacaios[s] = novo;
            }
        }
    }

    public static float RaioDoCorpo(TipoChefe t) => Da(t).Escala * 0.42f;

    /// <summary>
    /// Pushes the player out of each grounded boss's cylinder to its edge. The cylinder's radius is
    /// the body radius plus 0.35. Its height spans from 1.2 below to Escala × 1.8 above the boss.
    /// </summary>
    public static void BarraNoCorpo(SimWorld w, PlayerState p)
    {
        foreach (var b in w.Chefes)
        {
            if (b.Estado == EstadoChefe.Morto || b.Voando) continue;
            float alto = Da(b.Tipo).Escala * 1.8f;
            if (p.Position.Y > b.Pos.Y + alto || p.Position.Y < b.Pos.Y - 1.2f) continue;
            float raio = RaioDoCorpo(b.Tipo) + 0.35f;
            float dx = p.Position.X - b.Pos.X;
            float dz = p.Position.Z - b.Pos.Z;
            float d2 = dx * dx + dz * dz;
            if (d2 >= raio * raio) continue;
            float d = MathF.Sqrt(d2);
            // Exactly at the centre there is no direction, so the player is pushed out along the
            // boss's facing.
            if (d < 0.001f)
            {
                dx = MathF.Sin(b.Yaw);
                dz = MathF.Cos(b.Yaw);
                d = 1f;
            }
            p.Position = new Vector3(b.Pos.X + dx / d * raio, p.Position.Y, b.Pos.Z + dz / d * raio);
        }
    }

    static bool PelasCostas(SimWorld w, Chefe c, int deQuemId)
    {
        if (!w.Players.TryGetValue(deQuemId, out var p)) return false;
        float dx = p.Position.X - c.Pos.X;
        float dz = p.Position.Z - c.Pos.Z;
        float d = MathF.Sqrt(dx * dx + dz * dz);
        if (d < 0.01f) return false;
        // Counts as behind when the direction to the attacker is more than about 110° from the
        // facing, where the dot product is below -0.35. An unknown attacker id never counts.
        return dx / d * MathF.Sin(c.Yaw) + dz / d * MathF.Cos(c.Yaw) < -0.35f;
    }

    public static void Machuca(SimWorld w, Chefe c, float dano, bool crit, int donoId, float posturaExtra = 1f)
    {
        if (c.Estado == EstadoChefe.Morto) return;
        var ficha = Da(c.Tipo);
        // A hit from behind is made critical with ×1.8 damage. A hit that is already critical gets
        // no bonus.
        if (!crit && PelasCostas(w, c, donoId))
        {
            crit = true;
            dano *= 1.8f;
        }
        float resist = ResistenciaDe(c);
        // While broken, resistance is quartered. Example: dano 100 with resistance 0.62 gives 38
        // normally and 84.5 when broken, before Marujada.Sofrido adjusts it.
        float efetiva = c.Estado == EstadoChefe.Quebrado ? resist * 0.25f : resist;
        float sofrido = Marujada.Sofrido(w, donoId, c.Pos, dano * (1f - efetiva));
        c.Vida -= sofrido;
        c.Hurt = 0.22f;
        if (c.Estado == EstadoChefe.Dormindo)
        {
            c.Estado = EstadoChefe.Persegue;
            c.Timer = 0;
        }
        if (c.Estado != EstadoChefe.Quebrado)
        {
            // Posture falls by the damage actually taken, scaled by posturaExtra. Posture doesn't
            // drop while the boss is already broken.
            c.Postura -= sofrido * posturaExtra;
            if (c.Postura <= 0 && !GuardaTravada(w, c))
            {
                c.Postura = 0;
                c.Estado = EstadoChefe.Quebrado;
                c.Golpe = Golpe.Nenhum;
                c.Timer = 0;
                // Breaking brings the dragon down and ends any dive or landing. Quebrado later
                // sends it back into the air.
                c.Voando = false;
                c.Mergulho = 0;
                c.Pousado = 0;
            }
            else if (c.Postura < 0) c.Postura = 0;
        }
        w.Danos.Add(new EventoDano(new Vector3(c.Pos.X, c.Pos.Y + 2.4f, c.Pos.Z), sofrido, crit, false, c.Vida <= 0));
        w.Toca(IdSom.AcertoEmCarne, c.Pos, 0, 1f);
        if (c.Vida > 0) return;

        c.Vida = 0;
        c.Estado = EstadoChefe.Morto;
        c.Golpe = Golpe.Nenhum;
        w.Mortes.Add(new EventoMorte(c.Pos, c.Yaw, QuemMorreu.Chefe, (byte)c.Tipo, ficha.Escala));
        w.Toca(IdSom.ChefeMorre, c.Pos, (byte)c.Tipo, 1f);
        // XP only goes to a killer found in w.Players. Drops happen either way.
        if (w.Players.TryGetValue(donoId, out var dono))
        {
            dono.Xp += XpDe(c);
            dono.SubiuDeNivel += Ficha.Reavalia(dono);
            dono.ChefesAbatidos++;
        }
        Espolio(w, c);
        LargaOBauDaCabeca(w, c);
        LargaABussolaDoAchado(w, c, donoId);
    }

    static void LargaOBauDaCabeca(SimWorld w, Chefe c)
    {
        var r = new Rng(c.Seed ^ 762074);
        // The third argument is Nivel / 25 in integer division. Example: level 60 gives 2.
        var tesouro = Viagens.TesouroDe(c.Nivel, r.Next(), c.Nivel / 25);
        // The chest sits 0.4 above the floor found within 12 units below a point 3 above the boss.
        // Without a floor it uses the boss's own height.
        float chao = Combate.ChaoPerto(w, new Vector3(c.Pos.X, c.Pos.Y + 3f, c.Pos.Z), out _, 12f);
        var onde = new Vector3(c.Pos.X, (chao > float.MinValue ? chao : c.Pos.Y) + 0.4f, c.Pos.Z);
        var bau = Queda.Larga(w, onde, TipoItem.Tesouro, (byte)tesouro, 1, ref r, default(Vector3), true, null);
        bau.Carencia = 12;
        bau.MapaDoTesouroSub = -1;
        bau.PagaDaCabeca = RecompensaDoCartaz(c);
    }

    /// <summary>
    /// Only lair bosses can drop it. The killer must have at least 2 CacadasFeitas and not own one
    /// already, and none of sub 1 may be on the ground.
    /// </summary>
    static void LargaABussolaDoAchado(SimWorld w, Chefe c, int donoId)
    {
        if (!c.DoCovil) return;
        if (!w.Players.TryGetValue(donoId, out var p)) return;
        if (p.CacadasFeitas < 2) return;
        if (Bussolas.TemOAchado(p)) return;
        foreach (var item in w.NoChao)
            if (item.Tipo == TipoItem.Bussola && item.Sub == 1) return;
        var r = new Rng(c.Seed ^ 722260);
        Queda.Larga(w, c.Pos + new Vector3(0, 0.6f, 0), TipoItem.Bussola, 1, 1, ref r, default(Vector3), true, null);
    }

    static void Espolio(SimWorld w, Chefe c)
    {
        var r = new Rng(c.Seed ^ 24065);
        var onde = c.Pos + new Vector3(0, 0.6f, 0);
        // Primes and the Hidra have fixed drops and return before the island ore drop.
        if (c.Prime >= 0)
        {
            if (c.Prime < 4)
            {
                Queda.Larga(w, onde, TipoItem.Recurso, 13 + c.Prime, 1, ref r, default(Vector3), true, null);
                Queda.Larga(w, onde, TipoItem.PedacoDeMapa, c.Prime + 1, 1, ref r, default(Vector3), true, null);
                if (c.Prime == 0)
                    Queda.Larga(w, onde, TipoItem.Recurso, 17, 1, ref r, default(Vector3), true, null);
            }
            else
            {
                Queda.Larga(w, onde, TipoItem.Recurso, 12, 3, ref r, default(Vector3), true, null);
            }
            return;
        }
        if (c.Tipo == TipoChefe.Hidra)
        {
            Queda.Larga(w, onde, TipoItem.Recurso, 25, 3, ref r, default(Vector3), true, null);
            Queda.Larga(w, onde, TipoItem.Recurso, GrausDeMaterial.Sub(TipoRecurso.CouroCru, 4), 8, ref r, default(Vector3), true, null);
            return;
        }
        // Non-wanderers and lair bosses get one extra resource drop.
        if (!c.Errante || c.DoCovil)
            Queda.Larga(w, onde, TipoItem.Recurso, 11, 1, ref r, default(Vector3), true, null);
        foreach (var ilha in w.Islands)
        {
            if (ilha.Seed != c.SementeDaIlha) continue;
            var minerios = ilha.MineriosDaZona;
            if (minerios.Count == 0) return;
            // The last ore in the zone list is dropped: 2 for a wanderer, 4 otherwise. An empty
            // list drops nothing.
            var melhor = minerios[minerios.Count - 1];
            for (int i = 0; i < (c.Errante ? 2 : 4); i++)
                Queda.Larga(w, onde, TipoItem.Minerio, (byte)melhor, 1, ref r, default(Vector3), false, null);
            return;
        }
    }

    static void SegueNoAr(SimWorld w, Chefe c)
    {
        // The floor is the highest of terrain, the world ground and Home's height. Flight height
        // is 21 above it, or 4.5 during a dive.
        float piso = MathF.Max(w.SoloAt(c.Pos.X, c.Pos.Z), MathF.Max(w.GroundY, c.Home.Y));
        // Closes 2.2 × Dt, about 3.7%, of the height gap each tick, so altitude changes ease in.
        float sobe = (piso + (c.Mergulho > 0 ? 4.5f : AltoDeVoo) - c.Pos.Y) * MathF.Min(1f, 2.2f * Dt);
        c.Pos = new Vector3(c.Pos.X, c.Pos.Y + sobe, c.Pos.Z);
        c.VelY = 0;
    }

    static void CaiOuBoia(SimWorld w, Chefe c)
    {
        // The Hidra ignores gravity and stays at water level.
        if (c.Tipo == TipoChefe.Hidra)
        {
            c.Pos = new Vector3(c.Pos.X, 0, c.Pos.Z);
            c.VelY = 0;
            return;
        }
        Cai(w, c);
    }

    static void TickVoo(SimWorld w, Chefe c, PlayerState alvo, FichaChefe ficha)
    {
        // Bearing from the target to the boss, advanced each tick: 0.34 rad/s, or ×1.6 in phase 2.
        float ang = MathF.Atan2(c.Pos.X - alvo.Position.X, c.Pos.Z - alvo.Position.Z);
        ang += 0.34f * Dt * (c.Fase >= 2 ? 1.6f : 1f);
        float tx = alvo.Position.X + MathF.Sin(ang) * RaioDeOrbita;
        float tz = alvo.Position.Z + MathF.Cos(ang) * RaioDeOrbita;
        // Fraction of the gap closed per tick. Example: Velocidade 2.9 gives 2.9 × 1.6 / 60 / 38 ≈
        // 0.002.
        float k = MathF.Min(1f, ficha.Velocidade * 1.6f * Dt / MathF.Max(0.001f, RaioDeOrbita));
        c.Pos = new Vector3(c.Pos.X + (tx - c.Pos.X) * k, c.Pos.Y, c.Pos.Z + (tz - c.Pos.Z) * k);
        Encara(c, alvo);
    }

    static void FicaOndePousou(SimWorld w, Chefe c)
    {
        c.Pousado = MathF.Max(0, c.Pousado - Dt);
        var navio = w.Ship;
        // While landed it stands on the ship deck if it is at most 3 above it. Otherwise it falls
        // or floats as usual.
        if (navio != null && navio.TryDeckHeight(c.Pos, out float deck) && c.Pos.Y < deck + 3f)
            c.Pos = new Vector3(c.Pos.X, deck, c.Pos.Z);
        else
            CaiOuBoia(w, c);
        // It takes off when the landing ends, unless it is broken. Quebrado then handles the
        // take-off.
        if (c.Pousado <= 0 && c.Estado != EstadoChefe.Quebrado)
        {
            c.Voando = true;
            c.Cooldown = 1.2f;
        }
    }

    static void Rasante(SimWorld w, Chefe c, FichaChefe ficha)
    {
        // Dives straight ahead along the facing at 4.2× sheet speed.
        float vel = ficha.Velocidade * 4.2f;
        var frente = new Vector3(MathF.Sin(c.Yaw), 0, MathF.Cos(c.Yaw));
        c.Pos += frente * vel * Dt;
        c.Mergulho = MathF.Max(0, c.Mergulho - Dt);
        if (c.FurouNaRasante) return;
        var navio = w.Ship;
        if (navio == null) return;
        // Moves the boss position into the ship's local frame. For a rotation matrix the transpose
        // is its inverse.
        var local = Vector3.Transform(c.Pos - navio.Position, Matrix4x4.Transpose(navio.Rot));
        if (MathF.Abs(local.X) > navio.HalfWid + 3f || MathF.Abs(local.Z) > navio.HalfLen + 2f || local.Y > navio.DeckY + 5f)
            return;
        c.FurouNaRasante = true;
        Fogos.Ateia(navio, c.Pos);
        // The hole is punched on the side of the hull the boss is on, at its local Z.
        float bordo = local.X >= 0 ? 1f : -1f;
        var furo = navio.Position + Vector3.Transform(new Vector3(bordo * navio.HalfWid, 0.4f, local.Z), navio.Rot);
        Casco.Fura(navio, furo);
    }

    static void Cai(SimWorld w, Chefe c)
    {
        // With no floor within 14 units, the boss stays where it is.
        float chao = Combate.ChaoPerto(w, c.Pos, out _, 14f);
        if (chao <= float.MinValue) return;
        // Within 0.02 of the floor the boss counts as standing: it snaps up if below and its
        // vertical speed is cleared.
        if (c.Pos.Y <= chao + 0.02f)
        {
            if (c.Pos.Y < chao) c.Pos = new Vector3(c.Pos.X, chao, c.Pos.Z);
            c.VelY = 0;
            return;
        }
        c.VelY -= SimConfig.Gravity * Dt;
        float y = c.Pos.Y + c.VelY * Dt;
        if (y <= chao)
        {
            y = chao;
            c.VelY = 0;
        }
        c.Pos = new Vector3(c.Pos.X, y, c.Pos.Z);
    }

    static void Anda(SimWorld w, Chefe c, Vector3 ate, float vel)
    {
        float dx = ate.X - c.Pos.X;
        float dz = ate.Z - c.Pos.Z;
        float d = MathF.Sqrt(dx * dx + dz * dz);
        if (d < 0.01f) return;
        float passo = vel * Dt;
        float px = dx / d * passo;
        float pz = dz / d * passo;
        // Tries the full step first, then each axis alone, so the boss slides along walls.
        if (Passo(w, c, px, pz) || Passo(w, c, px, 0) || Passo(w, c, 0, pz))
        {
            c.Passada += passo * 2.2f;
            return;
        }
        float rumo = MathF.Atan2(dx, dz);
        // If that fails, fans out at growing angles on alternating sides, up to 1.9 rad, and takes
        // the first free step.
        foreach (float desvio in new[] { 0.6f, -0.6f, 1.2f, -1.2f, 1.9f, -1.9f })
        {
            float a = rumo + desvio;
            if (Passo(w, c, MathF.Sin(a) * passo, MathF.Cos(a) * passo))
            {
                c.Passada += passo * 2.2f;
                return;
            }
        }
    }

    /// <summary>
    /// Example: Escala 2 climbs steps of up to 0.8 + 0.9 = 1.7.
    /// </summary>
    public static float DegrauQueVence(in FichaChefe f) => 0.8f + f.Escala * 0.45f;

    static bool Passo(SimWorld w, Chefe c, float dx, float dz)
    {
        if (dx == 0 && dz == 0) return false;
        float nx = c.Pos.X + dx;
        float nz = c.Pos.Z + dz;
        float hx = nx - c.Home.X;
        float hz = nz - c.Home.Z;
        float raio = RaioDoCovil(c);
        // Steps that would leave the lair circle around Home are refused.
        if (hx * hx + hz * hz > raio * raio) return false;
        var ficha = Da(c.Tipo);
        if (c.Tipo == TipoChefe.Hidra)
        {
            // The Hidra moves only where terrain lies below -1.15, and its height stays at 0.
            if (w.TerrainAt(nx, nz) > -1.15f) return false;
            c.Pos = new Vector3(nx, 0, nz);
            return true;
        }
        float degrau = DegrauQueVence(in ficha);
        float chao = Combate.ChaoPerto(w, new Vector3(nx, c.Pos.Y, nz), out _, degrau + 2f);
        if (chao <= float.MinValue) return false;
        // A floor higher than the step limit is a wall, and a floor at or below 0.35 is water's
        // edge. Both are refused.
        if (chao - c.Pos.Y > degrau) return false;
        if (chao <= 0.35f) return false;
        float altura = MathF.Max(2.2f, ficha.Escala * 0.9f);
        // Checks the body's space at the new floor: radius at least 0.75 or 0.3 × Escala, height
        // at least 2.2 or 0.9 × Escala.
        if (!Combate.LivreDeSolidos(w, new Vector3(nx, chao, nz), MathF.Max(0.75f, ficha.Escala * 0.3f), altura, 0.35f * MathF.Max(1f, ficha.Escala)))
            return false;
        c.Pos = new Vector3(nx, chao, nz);
        return true;
    }
}
