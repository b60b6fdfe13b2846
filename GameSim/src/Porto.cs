using System.Collections.Generic;
using System.Numerics;

namespace GameSim;

/// <summary>
/// O ESQUELETO DO PORTO. O layout é uma função PURA da seed da ilha:
/// reproduzível, e o visual é montado em cima destas posições.
/// </summary>
public sealed class Porto
{
    public Vector3 Centro;
    public float RaioUrbano;
    public int NivelPlato;

    /// <summary>Raiz da doca, na beira da água.</summary>
    public Vector3 RaizDoca;

    /// <summary>Fogueira da praça, ao lado do centro.</summary>
    public Vector3 FogueiraPraca;
    public bool TemFogueira;

    /// <summary>Mural da praça: o lugar mais livre de props perto do centro.</summary>
    public Vector3 Mural;
    public bool TemMural;
    public int MuralYawQ;

    /// <summary>Mural da Carta, em frente à cabana do cartógrafo, virado para a praça.</summary>
    public Vector3 MuralDaCarta;
    public bool TemMuralDaCarta;
    public int MuralDaCartaYawQ;
    public readonly List<Predio> Predios = new();
    public readonly List<PropDoPorto> Props = new();
    public readonly List<NpcDoPorto> Npcs = new();
    public readonly List<Andarilho> Andarilhos = new();
    public readonly List<Papel> OficiosQueFaltam = new();
    public readonly List<BancadaPosto> Bancadas = new();

    /// <summary>Mercadorias expostas pelas lojas.</summary>
    public readonly List<MercadoriaPosto> Mercadorias = new();

    /// <summary>Gira a caixa em quartos de volta: (x,z) → (z,-x) repetido em graus de 90°.</summary>
    public static Aabb GiraCaixa(Aabb c, int q)
    {
        // Masking with 3 keeps q in 0..3, and also wraps negative q (-1 gives 3). Both corners are
        // rotated and then re-sorted, because a rotation can swap which corner is the minimum. Y
        // is left as it is.
        if ((q & 3) == 0) return c;
        var (ax, az) = RotQ(c.Min.X, c.Min.Z, q);
        var (bx, bz) = RotQ(c.Max.X, c.Max.Z, q);
        return new Aabb(new Vector3(MathF.Min(ax, bx), c.Min.Y, MathF.Min(az, bz)),
                        new Vector3(MathF.Max(ax, bx), c.Max.Y, MathF.Max(az, bz)));
    }

    /// <summary>
    /// One quarter-turn maps (x,z) to (z,-x). For example, (1,0) with q 1 becomes (0,-1).
    /// </summary>
    public static (float, float) RotQ(float x, float z, int q)
        => (q & 3) switch { 1 => (z, -x), 2 => (-x, -z), 3 => (-z, x), _ => (x, z) };

    /// <summary>Quarto de volta cuja frente (0,-1) girada mais se alinha a (dx,dz).</summary>
    private static int QuartoPara(float dx, float dz)
    {
        // Ties keep the lower q because of the strict comparison. A zero or NaN direction leaves q
        // at 0.
        int melhorQ = 0;
        float melhor = float.MinValue;
        for (int q = 0; q < 4; q++)
        {
            var (fx, fz) = RotQ(0f, -1f, q);
            float alinh = fx * dx + fz * dz;
            if (alinh > melhor) { melhor = alinh; melhorQ = q; }
        }
        return melhorQ;
    }

    /// <summary>Posição de um andarilho no tempo t: dá voltas na praça ou vai e volta até o cais.</summary>
    public Vector3 PosAndarilho(in Andarilho a, float t, out float yaw)
    {
        if (!a.NoCais)
        {
            // Dividing by Raio gives a ground speed of 0.55 units per unit of t at any radius.
            // Raio is at least 5.5 for the walkers created below.
            float ang = a.Fase + t * a.Sentido * 0.55f / a.Raio;
            var p = Centro + new Vector3(MathF.Sin(ang) * a.Raio, 0f, MathF.Cos(ang) * a.Raio);
            yaw = ang + a.Sentido * MathF.PI * 0.5f;
            return p;
        }
        var rumo = RaizDoca - Centro;
        rumo.Y = 0f;
        // The floor of 1 avoids dividing by zero if the dock sits on the centre.
        float comp = MathF.Max(1f, rumo.Length());
        var dir = rumo / comp;
        // One cycle is 2*comp: outward for the first comp, back for the second. For example, with
        // comp 20 and ciclo 30, the walker is returning and stands 10 from the centre.
        float ciclo = (t * 0.55f + a.Fase * comp * 0.3f) % (2f * comp);
        bool volta = ciclo > comp;
        float s = volta ? 2f * comp - ciclo : ciclo;
        yaw = MathF.Atan2(volta ? -dir.X : dir.X, volta ? -dir.Z : dir.Z);
        return Centro + dir * s;
    }

    public static Porto? Gerar(Island ilha)
    {
        var w = new Geracao { ilha = ilha };
        // Every later draw from w.r comes from this one stream, so adding, removing or reordering
        // any call that draws from it shifts every position, seed and name generated after that
        // call.
        w.r = new Rng(w.ilha.Seed ^ 0x9047);
        var f = FormaDaIlha.De(w.ilha.Seed, w.ilha.R);

        // --- o site: percorre 48 raios, acha a margem e aceita o ponto só se o
        // --- terreno logo por dentro for baixo e plano e o mar logo por fora for fundo.
        Vector3 site = default;
        float melhor = float.MinValue;
        float melhorAng = 0f;
        for (int di = 0; di < 48; di++)
        {
            float ang = di / 48f * MathF.PI * 2f;
            float cx = MathF.Sin(ang), cz = MathF.Cos(ang);
            float raioBorda = -1f;
            // Walks outward in steps of 2 until the ground is 0.35 or lower. If no step reaches
            // it, raioBorda stays -1 and the test below rejects the ray.
            for (float r = 20f; r < w.ilha.Radius; r += 2f)
                if (w.ilha.SoloAt(w.ilha.Center.X + cx * r, w.ilha.Center.Z + cz * r) <= 0.35f) { raioBorda = r; break; }
            if (raioBorda < 40f) continue;                  // margem estreita/fininha demais
            float baixo = 0f, dif = 0f; int n = 0; bool fora = false;
            // Takes eight samples, from 8 to 29 inside the margin.
            for (float r = 8f; r <= 30f; r += 3f)
            {
                float s = w.ilha.SoloAt(w.ilha.Center.X + cx * (raioBorda - r), w.ilha.Center.Z + cz * (raioBorda - r));
                // A sample at or below float.MinValue counts as outside the island and discards
                // the whole ray.
                if (s <= float.MinValue) { fora = true; break; }
                baixo += s; n++;
            }
            if (fora || n == 0) continue;
            float bxAvg = baixo / n;
            // The variance needs the mean first, hence the second pass over the same samples.
            for (float r = 8f; r <= 30f; r += 3f)
            {
                float s = w.ilha.SoloAt(w.ilha.Center.X + cx * (raioBorda - r), w.ilha.Center.Z + cz * (raioBorda - r));
                dif += (s - bxAvg) * (s - bxAvg);
            }
            dif /= n;
            if (bxAvg < 1.2f || bxAvg > 7f) continue;
            float soloAlemDaBorda = w.ilha.SoloAt(w.ilha.Center.X + cx * (raioBorda + 10f),
                                           w.ilha.Center.Z + cz * (raioBorda + 10f));
            if (soloAlemDaBorda > -1.2f) continue;                 // precisa de mar fundo logo depois da margem
            // Flatter ground and a mean nearer 2.5 score higher. Because of the <= test below, an
            // equal score keeps the earlier ray.
            float pontuacao = -dif - MathF.Abs(bxAvg - 2.5f);

            // ENSEADA: pontua mais o site que fica do lado da enseada da ilha.
            if (f.TemEnseada)
            {
                const float TAU = MathF.PI * 2f;
                // The difference is wrapped into [-π, π], so the bonus runs from 6 when facing the
                // cove to 0 when opposite. A ray 90° off gets 3.
                float idif = MathF.Abs(MathF.IEEERemainder(ang - f.EnsAng, TAU));
                pontuacao += (1f - idif / MathF.PI) * 6f;
            }

            if (pontuacao <= melhor) continue;
            melhor = pontuacao; melhorAng = ang;
            site = new Vector3(w.ilha.Center.X + cx * (raioBorda - 17f), bxAvg, w.ilha.Center.Z + cz * (raioBorda - 17f));
        }
        // If no ray passed every test, there is no harbour for this island.
        if (melhor <= float.MinValue) return null;
        w.pt = new Porto();
        float dirx = MathF.Sin(melhorAng), dirz = MathF.Cos(melhorAng);

        // NÍVEL DO CHÃO urbano = terreno real do site escolhido, entre 3 e 14 células.
        // Em volta da praça o aplainamento suaviza até o relevo real.
        w.pt.NivelPlato = Math.Clamp((int)MathF.Round(site.Y / 0.5f), 3, 14);
        // Cells are 0.5 tall and nivelM is the top of the plateau level. For example, site.Y 2.6
        // gives level 5 and nivelM 3.0. The clamp keeps nivelM between 2 and 7.5.
        w.nivelM = (w.pt.NivelPlato + 1) * 0.5f;
        w.pt.Centro = new Vector3(site.X, w.nivelM, site.Z);
        w.pt.RaioUrbano = 33f;
        var (ccx, ccz) = w.ilha.ToCell(w.pt.Centro.X, w.pt.Centro.Z);
        int cell = (int)(w.pt.RaioUrbano / 0.5f);
        for (int dz = -cell; dz <= cell; dz++)
        for (int dx = -cell; dx <= cell; dx++)
        {
            float raio = MathF.Sqrt(dx * dx + dz * dz) * 0.5f;
            if (raio > w.pt.RaioUrbano) continue;
            int dcx = ccx + dx, dcz = ccz + dz;
            var p = w.ilha.CellWorld(dcx, dcz);
            float h = w.ilha.SoloAt(p.X, p.Z);
            // Sea cells and cells more than 4.5 off the plateau are left untouched.
            if (h <= 0.35f || MathF.Abs(h - w.nivelM) > 4.5f) continue;
            // Smoothstep gives the full plateau within 18, fading to the real relief at 33. At
            // radius 25.5, t is 0.5 and the target is halfway.
            float t = Math.Clamp((raio - 18f) / (w.pt.RaioUrbano - 18f), 0f, 1f);
            t = t * t * (3f - 2f * t);
            int alvo = (int)MathF.Round(w.pt.NivelPlato + ((h / 0.5f) - w.pt.NivelPlato) * t);
            w.ilha.Aplainar(dcx, dcz, alvo, Bloco.Grama);
        }

        // A praça ganha calçada.
        for (int dz = -9; dz <= 9; dz++)
        for (int dx = -9; dx <= 9; dx++)
            if (dx * dx + dz * dz <= 81) w.ilha.PintaTopo(ccx + dx, ccz + dz, Bloco.Calcada);

        // --- decoração da praça: poço no centro e bancos em volta ---
        w.pt.Props.Add(new PropDoPorto(TipoProp.Poco, (int)w.r.Next(), w.pt.Centro, 0));
        for (int i = 0; i < 3; i++)
        {
            float a = w.r.Float() * MathF.PI * 2f;
            w.pt.Props.Add(new PropDoPorto(TipoProp.Banco, (int)w.r.Next(),
                w.pt.Centro + new Vector3(MathF.Sin(a) * 3.2f, 0f, MathF.Cos(a) * 3.2f), 0));
        }

        // --- a doca: onde a direção do site chega na borda da ilha.
        float dmax = 17f;
        while (dmax < 60f && w.ilha.SoloAt(w.pt.Centro.X + dirx * dmax, w.pt.Centro.Z + dirz * dmax) > 0.35f) dmax += 1f;
        // The dock root is one step back from the first water step found. dmax starts at 17, so
        // the root is at least 16 from the centre.
        Vector3 doca = new(w.pt.Centro.X + dirx * (dmax - 1f), 0.35f, w.pt.Centro.Z + dirz * (dmax - 1f));
        int shedSeed = (int)w.r.Next();
        // Grid cells times 0.5 gives the size in world units, and another 0.5 gives the
        // half-extent. For example, NZ 20 gives 5.
        float shedMalha = Construcao.Gerar(TipoCasa.Doca, shedSeed, Papel.Casa).V.NZ * 0.5f * 0.5f;
        int shedYawQ = QuartoPara(-dirx, -dirz);

        // O cais nasce no relevo, entre 1 e 2,5 de altura.
        float alturaNaDoca = w.ilha.HeightAt(doca.X, doca.Z);
        if (alturaNaDoca <= float.MinValue) alturaNaDoca = 1f;
        float nivelCaisBloco = Math.Clamp(alturaNaDoca, 1f, 2.5f);
        var (docx, docz) = w.ilha.ToCell(doca.X, doca.Z);
        // The quay level in cells, one below the rounded height and never below 1. For example,
        // 1.8 gives 3.
        int alvoDoca = Math.Max(1, (int)MathF.Round(nivelCaisBloco / 0.5f) - 1);
        for (int dz = -5; dz <= 5; dz++)
        for (int dx = -5; dx <= 5; dx++)
            if (dx * dx + dz * dz <= 25)
            {
                var p = w.ilha.CellWorld(docx + dx, docz + dz);
                float altura = w.ilha.SoloAt(p.X, p.Z);
                // Only land within 2.5 of the quay height is levelled, so the sea keeps its bed.
                if (altura <= 0.35f || MathF.Abs(altura - nivelCaisBloco) > 2.5f) continue;
                w.ilha.Aplainar(docx + dx, docz + dz, alvoDoca, Bloco.Areia);
            }
        var cais = doca + new Vector3(dirx, 0f, dirz) * (shedMalha - 1.5f);
        cais.Y = nivelCaisBloco - 2f;
        w.pt.Predios.Add(new Predio(TipoCasa.Doca, Papel.Casa, shedSeed, cais, shedYawQ));

        // O depósito fica ao lado da doca.
        var lateral = new Vector3(-dirz, 0f, dirx);  // perpendicular à doca, no plano
        var pos = doca - new Vector3(dirx, 0f, dirz) * 8f + lateral * 9f;
        pos.Y = w.nivelM;  // prédio comum apoia no topo do plato
        w.pt.Predios.Add(new Predio(TipoCasa.Armazem, Papel.Deposito, (int)w.r.Next(), pos, QuartoPara(-lateral.X, -lateral.Z)));

        // Registra os dois lotes (cais+depósito) para nenhuma outra construção cair neles.
        w.lotes = new List<(float, float, float, float)>();
        // Both lots must be registered before any later LoteLivre test, or other buildings could
        // land on the quay or warehouse.
        float qAr = shedMalha + 1f;
        ReservarLote(cais, qAr, qAr, 1f, ref w);
        ReservarLote(pos, 5.5f, 5.5f, 1f, ref w);

        // Cabana do cartógrafo do outro lado da doca, com o Mural da Carta à frente.
        bool temCartografo = false;
        int cartSeed = (int)w.r.Next();
        var cabana = Construcao.Gerar(TipoCasa.Cabana, cartSeed, Papel.Cartografo);
        float cabMx = cabana.V.NX * 0.5f * 0.5f;
        float cabMz = cabana.V.NZ * 0.5f * 0.5f;
        int cabYawQ = QuartoPara(lateral.X, lateral.Z);
        float cabX = cabMx, cabZ = cabMz;
        // On odd quarter-turns the footprint lies rotated by 90°, so the X and Z half-extents swap
        // before the lot test.
        if ((cabYawQ & 1) == 1) { var t = cabZ; cabZ = cabX; cabX = t; }
        // Candidate spots are tried in this order and the first free one wins. If none fits, there
        // is no hut, and the cartographer joins the trades.
        foreach (var (recuo, desvio) in new[] { (8f, 9f), (10f, 9f), (6f, 10f), (12f, 10f), (8f, 12f), (14f, 12f) })
        {
            var pc = doca - new Vector3(dirx, 0f, dirz) * recuo - lateral * desvio;
            pc.Y = w.nivelM;
            if (!LoteLivre(pc, cabX, cabZ, 1f, 8, ref w)) continue;
            ReservarLote(pc, cabX, cabZ, 1f, ref w);
            var paraPraca = w.pt.Centro - pc;
            paraPraca.Y = 0f;
            paraPraca = paraPraca.LengthSquared() < 0.01f ? new Vector3(0f, 0f, 1f) : Vector3.Normalize(paraPraca);
            w.pt.MuralDaCarta = pc + paraPraca * (MathF.Max(cabX, cabZ) + 2.2f);
            w.pt.MuralDaCarta.Y = w.nivelM;
            w.pt.TemMuralDaCarta = true;
            w.pt.MuralDaCartaYawQ = QuartoPara(w.pt.Centro.X - w.pt.MuralDaCarta.X, w.pt.Centro.Z - w.pt.MuralDaCarta.Z);
            w.pt.Props.Add(new PropDoPorto(TipoProp.MuralDaCarta, (int)w.r.Next(), w.pt.MuralDaCarta, w.pt.MuralDaCartaYawQ));
            w.pt.Predios.Add(new Predio(TipoCasa.Cabana, Papel.Cartografo, cartSeed, pc, cabYawQ));
            temCartografo = true;
            break;
        }

        // Os ofícios que ganham casa-oficina no anel em volta da praça.
        var oficios = new List<Papel>
            { Papel.Alfaiate, Papel.Casa, Papel.Ferreiro, Papel.Casa,
              Papel.Taberna, Papel.Armas, Papel.Mercador, Papel.Itens };
        // Inserting at the front changes τ and so shifts every trade's base angle.
        if (!temCartografo) oficios.Insert(0, Papel.Cartografo);
        w.oficios = oficios.ToArray();
        w.ang0 = melhorAng + MathF.PI;
        int τ = w.oficios.Length;
        // Primeira volta: cada ofício tenta o seu ângulo no anel (82% da volta,
        // deixando livre o lado da doca), com pequenos desvios e raio até 25.
        var naoCabem = new List<int>();
        for (int j = 0; j < τ; j++)
        {
            // 5.152212 is 0.82 of a full turn. The offsets are centred on ang0, which points away
            // from the dock, so the dock side stays open. For example, with τ 8 and j 0 the offset
            // is -3.5/8 of that span, about -2.25 rad.
            float baseAng = w.ang0 + (j - τ / 2f + 0.5f) / τ * 5.152212f;
            bool assentou = false;
            // A taberna pede casa larga: nas 5 primeiras tentativas só aceita NX >= 17.
            bool requerLarguraTaberna = w.oficios[j] == Papel.Taberna;
            for (int tent = 0; tent < 8 && !assentou; tent++)
            {
                int cSeed = (int)w.r.Next();
                var constr = Construcao.Gerar(TipoCasa.Casebre, cSeed, w.oficios[j]);
                // Rejected tavern drafts still consume a draw from w.r.
                if (requerLarguraTaberna && tent < 5 && constr.V.NX < 17) continue;
                float malhaNX = constr.V.NX * 0.5f * 0.5f;
                float malhaNZ = constr.V.NZ * 0.5f * 0.5f;
                foreach (float dx in new[] { 0f, 0.18f, -0.18f, 0.36f, -0.36f, 0.55f, -0.55f, 0.8f, -0.8f })
                {
                    for (float r = 11.5f; r <= 25f && !assentou; r += 1.6f)
                    {
                        float ang = baseAng + dx;
                        var p = w.pt.Centro + new Vector3(MathF.Sin(ang) * r, 0f, MathF.Cos(ang) * r);
                        p.Y = w.nivelM;  // casinha comum apoia no topo do plato
                        int casaYawQ = QuartoPara(w.pt.Centro.X - p.X, w.pt.Centro.Z - p.Z);
                        float cmx = malhaNX, cmz = malhaNZ;
                        if ((casaYawQ & 1) == 1) { var t = cmz; cmz = cmx; cmx = t; }
                        if (!LoteLivre(p, cmx, cmz, 1f, 8, ref w)) continue;
                        ReservarLote(p, cmx, cmz, 1f, ref w);
                        w.pt.Predios.Add(new Predio(TipoCasa.Casebre, w.oficios[j], cSeed, p, casaYawQ));
                        assentou = true;
                    }
                    if (assentou) break;
                }
            }
            // Trades that found no spot here get two wider passes below. Trades that still fail
            // end up in OficiosQueFaltam.
            if (!assentou) naoCabem.Add(j);
        }

        // Quem não coube tenta o anel inteiro, depois com folga e tolerância menores.
        var porFalta = new List<int>();
        foreach (int j in naoCabem)
        {
            // Second pass: the whole ring out to 40, with the same margin and tolerance.
            if (!EncaixarNoAnel(j, 1f, 8, 40f, ref w)) porFalta.Add(j);
        }
        foreach (int j in porFalta)
        {
            // Last pass: margin 0.2, up to a quarter of bad cells, and radius up to 56.
            if (!EncaixarNoAnel(j, 0.2f, 4, 56f, ref w)) w.pt.OficiosQueFaltam.Add(w.oficios[j]);
        }

        // DOIS OU TRÊS moradores sem profissão, em casas populares no lado oposto à doca.
        int casasExtra = w.r.Int(2, 4);
        for (int x = 0; x < casasExtra; x++)
        {
            int cSeed = (int)w.r.Next();
            var con = Construcao.Gerar(TipoCasa.Casebre, cSeed, Papel.Casa);
            var ang = w.ang0 + w.r.Sinal() * 1.4f;
            float mx = con.V.NX * 0.5f * 0.5f, mz = con.V.NZ * 0.5f * 0.5f;
            // If no radius fits, that house is dropped.
            for (float r = 15f; r <= 21f; r += 1.6f)
            {
                var p = w.pt.Centro + new Vector3(MathF.Sin(ang) * r, 0f, MathF.Cos(ang) * r);
                p.Y = w.nivelM;  // casinha comum apoia no topo do plato
                var extraYawQ = QuartoPara(w.pt.Centro.X - p.X, w.pt.Centro.Z - p.Z);
                var em = mx; var ez = mz;
                if ((extraYawQ & 1) == 1) { var t = ez; ez = em; em = t; }
                if (!LoteLivre(p, em, ez, 1f, 8, ref w)) continue;
                ReservarLote(p, em, ez, 1f, ref w);
                w.pt.Predios.Add(new Predio(TipoCasa.Casebre, Papel.Casa, cSeed, p, extraYawQ));
                break;
            }
        }

        // Em cada prédio com ofício: bancadas dos móveis, o NPC no balcão e a vitrine da loja.
        foreach (var pred in w.pt.Predios)
        {
            // Plain houses get no benches, NPC or wares.
            if (pred.Papel == Papel.Casa) continue;
            // The building is rebuilt from its stored seed, so the furniture and wares placed here
            // line up with the building that was placed earlier.
            var com = Construcao.Gerar(pred.Tipo, pred.Seed, pred.Papel);
            // Pivot is the centre of the building's grid in world units, with 0.5 per cell. For
            // example, X0 0 and NX 16 give 4. Furniture offsets are rotated about this pivot and
            // then added to Pos.
            float pivoX = (com.V.X0 + com.V.NX * 0.5f) * 0.5f;
            float pivoZ = (com.V.Z0 + com.V.NZ * 0.5f) * 0.5f;
            var moveis = Mobiliador.Para(com, pred.Papel, pred.Seed);
            foreach (var mob in moveis)
            {
                var bancada = GameSim.Bancadas.Do(mob.Tipo);
                if (bancada == TipoBancada.Nenhuma) continue;
                var (q, u) = RotQ(mob.PosLocal.X - pivoX, mob.PosLocal.Z - pivoZ, pred.YawQ);
                w.pt.Bancadas.Add(new BancadaPosto(bancada,
                    new Vector3(q + pred.Pos.X, mob.PosLocal.Y + pred.Pos.Y, u + pred.Pos.Z)));
            }
            // Procura o lugar do NPC perto da fila da prateleira, sem colidir com nenhum móvel.
            float zDaPrateleira = (com.V.Z0 + com.V.NZ - 3) * 0.5f;
            // Fallback if every offset collides: 0.6 in front of the shelf line.
            float npcX = pivoX, npcZ = zDaPrateleira - 0.6f;
            foreach (var (ox, oz) in new[] { (0f, -1.3f), (1.5f, -0.9f), (-1.5f, -0.9f), (0f, -2.1f), (2.2f, -1.6f), (-2.2f, -1.6f) })
            {
                float cx = pivoX + ox, cz = zDaPrateleira + oz;
                bool livre = true;
                foreach (var mm in moveis)
                {
                    float ddx = cx - mm.PosLocal.X, ddz = cz - mm.PosLocal.Z;
                    // 1.21 is 1.1 squared.
                    if (ddx * ddx + ddz * ddz < 1.21f) { livre = false; break; }
                }
                if (!livre) continue;
                npcX = cx; npcZ = cz; break;
            }
            // Na cabana, o NPC fica do lado de fora, em frente à porta.
            float npcY = pred.Pos.Y + 0.5f;
            if (pred.Tipo == TipoCasa.Cabana)
            {
                npcX = ((com.V.NX - 2) / 2 + 1) * 0.5f;
                npcZ = (com.V.Z0 + 1) * 0.5f - 1.7f;
                npcY = pred.Pos.Y + 0.05f;
            }
            var (lsx, lsz) = RotQ(npcX - pivoX, npcZ - pivoZ, pred.YawQ);
            var (frx, frz) = RotQ(0f, -1f, pred.YawQ);
            w.pt.Npcs.Add(new NpcDoPorto(pred.Papel, Nomes.Sortear(ref w.r),
                new Vector3(lsx + pred.Pos.X, npcY, lsz + pred.Pos.Z),
                MathF.Atan2(frx, frz)));

            // Vitrine: as mercadorias vão nas laterais e no fundo da sala, longe dos móveis e do NPC.
            var vitrine = Loja.Vitrine(pred.Papel);
            if (vitrine.Length == 0) continue;
            float lxEsquerda = (com.V.X0 + 2) * 0.5f, lxDireita = (com.V.X0 + com.V.NX - 3) * 0.5f;
            float lz = (com.V.Z0 + 3) * 0.5f, lzN = zDaPrateleira;
            var slotsEsquerda = new List<Vector3>();
            var slotsDireita = new List<Vector3>();
            for (float z = lzN; z >= lz; z -= 1.15f)
            {
                slotsEsquerda.Add(new Vector3(lxEsquerda, 0f, z));
                slotsDireita.Add(new Vector3(lxDireita, 0f, z));
            }
            var slotsEmOrdem = new List<Vector3>();
            // Interleaving alternates the wares between the two side walls. The back row then
            // fills between them.
            for (int i = 0; i < slotsEsquerda.Count || i < slotsDireita.Count; i++)
            {
                if (i < slotsEsquerda.Count) slotsEmOrdem.Add(slotsEsquerda[i]);
                if (i < slotsDireita.Count) slotsEmOrdem.Add(slotsDireita[i]);
            }
            for (float x = lxEsquerda + 1.15f; x <= lxDireita - 1.15f; x += 1.15f)
                slotsEmOrdem.Add(new Vector3(x, 0f, lzN));
            int proximaDaVitrine = 0;
            foreach (var cand in slotsEmOrdem)
            {
                if (proximaDaVitrine >= vitrine.Length) break;
                bool livre = true;
                foreach (var mm in moveis)
                {
                    float ddx = cand.X - mm.PosLocal.X, ddz = cand.Z - mm.PosLocal.Z;
                    if (ddx * ddx + ddz * ddz < 1.05f * 1.05f) { livre = false; break; }
                }
                if (!livre) continue;
                float nx = cand.X - npcX, nz = cand.Z - npcZ;
                // Keeps wares at least 1.3 from the NPC's spot.
                if (nx * nx + nz * nz < 1.3f * 1.3f) continue;
                var (cx2, cz2) = RotQ(cand.X - pivoX, cand.Z - pivoZ, pred.YawQ);
                var (tipoVendido, subVendido) = vitrine[proximaDaVitrine];
                w.pt.Mercadorias.Add(new MercadoriaPosto(tipoVendido, subVendido, Loja.Preco(tipoVendido, subVendido),
                    new Vector3(cx2 + pred.Pos.X, pred.Pos.Y + 0.5f, cz2 + pred.Pos.Z), pred.Papel));
                // The index advances only on a placement, so wares left over once the slots run
                // out are not placed.
                proximaDaVitrine++;
            }
        }

        // PosAndarilho reads RaizDoca, so walkers depend on it being set.
        w.pt.RaizDoca = doca;

        // --- a FOGUEIRA DA PRAÇA: 3,5 ao lado do centro, perpendicular à doca.
        var paraDoca = doca - w.pt.Centro;
        paraDoca.Y = 0f;
        paraDoca = paraDoca.LengthSquared() < 0.001f ? new Vector3(0f, 0f, 1f) : Vector3.Normalize(paraDoca);
        var lado = new Vector3(-paraDoca.Z, 0f, paraDoca.X);
        var fog = w.pt.Centro + lado * 3.5f;
        float soloFog = w.ilha.SoloAt(fog.X, fog.Z);
        fog.Y = soloFog > float.MinValue ? soloFog : w.pt.Centro.Y;
        w.pt.FogueiraPraca = fog;
        w.pt.TemFogueira = true;
        w.pt.Bancadas.Add(new BancadaPosto(TipoBancada.Fogueira, fog));

        // O estaleiro fica no cais, olhando para o mar.
        var est = doca + paraDoca * 4f + lado * 0.9f;
        est.Y = nivelCaisBloco + 0.05f;
        w.pt.Npcs.Add(new NpcDoPorto(Papel.Estaleiro, Nomes.Sortear(ref w.r), est, MathF.Atan2(paraDoca.X, paraDoca.Z)));

        // Andarilhos circulam a praça dentro do raio livre de prédios; o primeiro anda até o cais.
        float raioLivre = 9f;
        foreach (var pred in w.pt.Predios)
        {
            var con = Construcao.Gerar(pred.Tipo, pred.Seed, pred.Papel);
            float meiaDiag = MathF.Sqrt(con.V.NX * con.V.NX + con.V.NZ * con.V.NZ) * 0.5f * 0.5f;
            var d = pred.Pos - w.pt.Centro;
            d.Y = 0f;
            // For example, a building 14 away with NX 20 and NZ 16 has a half-diagonal of about
            // 6.4, which gives 14 - 6.4 - 0.8 = 6.8.
            raioLivre = MathF.Min(raioLivre, d.Length() - meiaDiag - 0.8f);
        }
        // The floor keeps the radius range for walkers from being empty.
        raioLivre = MathF.Max(5.5f, raioLivre);
        int nAndarilhos = w.r.Int(3, 6);
        for (int i = 0; i < nAndarilhos; i++)
        {
            w.pt.Andarilhos.Add(new Andarilho(Nomes.Sortear(ref w.r), (int)w.r.Next(), w.r.Float() * MathF.PI * 2f,
                5.5f + w.r.Float() * (raioLivre - 5.5f), w.r.Float() < 0.5f ? 1 : -1, i == 0));
        }

        // Rampa da praça até o cais: calçada no meio, areia nas bordas.
        var rumoDoca = doca - w.pt.Centro;
        rumoDoca.Y = 0f;
        float distDoca = rumoDoca.Length();
        // distDoca is at least 16, so this division is defined.
        var dirDoca = rumoDoca / distDoca;
        int nivel0 = w.pt.NivelPlato;
        for (float passo = 6f; passo <= distDoca; passo += 0.5f)
        {
            // The ramp starts 6 out and reaches the quay level 2 before the dock. For example,
            // with a distance of 26, the height is halfway at step 15.
            float t = MathF.Min(1f, (passo - 6f) / MathF.Max(1f, distDoca - 8f));
            int alvo = (int)MathF.Round(nivel0 + (alvoDoca - nivel0) * t);
            var pc = w.pt.Centro + dirDoca * passo;
            var (pcx, pcz) = w.ilha.ToCell(pc.X, pc.Z);
            for (int dz = -2; dz <= 2; dz++)
            for (int dx = -2; dx <= 2; dx++)
            {
                var p = w.ilha.CellWorld(pcx + dx, pcz + dz);
                if (w.ilha.SoloAt(p.X, p.Z) <= 0.35f) continue;
                // The inner 3x3 cells are paved and the outer ring is sand. Water cells are
                // skipped.
                w.ilha.Aplainar(pcx + dx, pcz + dz, alvo, Math.Abs(dx) <= 1 && Math.Abs(dz) <= 1 ? Bloco.Calcada : Bloco.Areia);
            }
        }

        // --- caminhos de calçada da praça até casebres e cabana
        foreach (var pred in w.pt.Predios)
            if (pred.Tipo is TipoCasa.Casebre or TipoCasa.Cabana) PintarCaminho(w.pt.Centro, w.pt.Centro + (pred.Pos - w.pt.Centro) * 0.72f, ref w);

        // ---- DECOR: 4 lampiões nas diagonais da praça, mais um no caminho da doca,
        // caixas e barril no cais.
        for (int i = 0; i < 4; i++)
        {
            // The lamps sit on the diagonals relative to ang0, at radius 5.6.
            float ang = w.ang0 + MathF.PI / 4f + i * MathF.PI * 0.5f;
            w.pt.Props.Add(new PropDoPorto(TipoProp.Lampiao, (int)w.r.Next(),
                w.pt.Centro + new Vector3(MathF.Sin(ang) * 5.6f, 0f, MathF.Cos(ang) * 5.6f), 0));
        }
        w.pt.Props.Add(new PropDoPorto(TipoProp.Lampiao, (int)w.r.Next(), w.pt.Centro + new Vector3(dirx, 0f, dirz) * 10f + lateral * 1.5f, 0));
        w.pt.Props.Add(new PropDoPorto(TipoProp.Caixas, (int)w.r.Next(), doca - new Vector3(dirx, 0f, dirz) * 4f - lateral * 3f, 0));
        w.pt.Props.Add(new PropDoPorto(TipoProp.Barril, (int)w.r.Next(), doca - new Vector3(dirx, 0f, dirz) * 5.5f - lateral * 1.5f, 0));

        // POR ÚLTIMO o mural: o ponto de 3 anéis x 24 amostras com maior folga até os
        // props, penalizado se o lote dele ou o espaço à frente não servirem.
        {
            float melhorP = float.MinValue;
            Vector3 mel = default;
            for (int raio = 0; raio < 3; raio++)
                for (int amostra = 0; amostra < 24; amostra++)
                {
                    float raioF = 5f + raio * 1.7f;
                    // The jitter also draws from w.r for every one of the 72 samples.
                    float ang = amostra * MathF.PI * 2f / 24f + w.r.Float() * 0.05f;
                    var cand = w.pt.Centro + new Vector3(MathF.Sin(ang), 0f, MathF.Cos(ang)) * raioF;
                    float mp = float.MaxValue;
                    foreach (var pr in w.pt.Props)
                    {
                        // The mural is treated as a bar 3 wide along X, so only the X gap is
                        // reduced by its half-width.
                        float ex = MathF.Max(0f, MathF.Abs(pr.Pos.X - cand.X) - 1.5f);
                        float ez = pr.Pos.Z - cand.Z;
                        mp = MathF.Min(mp, MathF.Sqrt(ex * ex + ez * ez) - RaioDoProp(pr.Tipo));
                    }
                    // Penalties: 8 if its own lot is blocked, and 3 if the space 2.5 toward -Z is
                    // blocked.
                    if (!LoteLivre(cand, 1.5f, 0.9f, 0.8f, 8, ref w)) mp -= 8f;
                    if (!LoteLivre(cand - new Vector3(0f, 0f, 2.5f), 1.5f, 1.2f, 0.2f, 8, ref w)) mp -= 3f;
                    if (mp <= melhorP) continue;
                    melhorP = mp; mel = cand;
                }
            w.pt.Mural = mel;
            // The well is always in Props, so every sample scores above float.MinValue.
            w.pt.TemMural = melhorP > float.MinValue;
            w.pt.MuralYawQ = QuartoPara(w.pt.Centro.X - w.pt.Mural.X, w.pt.Centro.Z - w.pt.Mural.Z);
            if (w.pt.TemMural) w.pt.Props.Add(new PropDoPorto(TipoProp.Mural, (int)w.r.Next(), w.pt.Mural, w.pt.MuralYawQ));
        }

        // Por fim, todo prop vai para a altura real do chão.
        for (int i = 0; i < w.pt.Props.Count; i++)
        {
            var pr = w.pt.Props[i];
            // Props whose ground height is unknown keep their Y. The mural fields are updated to
            // match their props.
            float h = w.ilha.HeightAt(pr.Pos.X, pr.Pos.Z);
            if (h > float.MinValue)
            {
                w.pt.Props[i] = new PropDoPorto(pr.Tipo, pr.Seed, new Vector3(pr.Pos.X, h, pr.Pos.Z), pr.YawQ);
                if (pr.Tipo == TipoProp.Mural) w.pt.Mural = new Vector3(pr.Pos.X, h, pr.Pos.Z);
                if (pr.Tipo == TipoProp.MuralDaCarta) w.pt.MuralDaCarta = new Vector3(pr.Pos.X, h, pr.Pos.Z);
            }
        }
        return w.pt;
    }

    /// <summary>Raio ocupado por cada tipo de prop, usado na escolha do mural.</summary>
    private static float RaioDoProp(TipoProp t) => t switch
    {
        TipoProp.Poco => 2.4f,
        TipoProp.Lampiao => 1f,
        TipoProp.Banco => 1.3f,
        TipoProp.Caixas => 1.3f,
        TipoProp.Barril => 0.9f,
        TipoProp.MuralDaCarta => 6f,
        _ => 1.2f
    };

    /// <summary>Registra o lote e aplaina no nível do plato as células de terra próximas dele.</summary>
    private static void ReservarLote(Vector3 pos, float mx, float mz, float folga, ref Geracao w)
    {
        w.lotes.Add((pos.X - mx - folga, pos.Z - mz - folga, pos.X + mx + folga, pos.Z + mz + folga));
        var (x0, z0) = w.ilha.ToCell(pos.X - mx - folga, pos.Z - mz - folga);
        var (x1, z1) = w.ilha.ToCell(pos.X + mx + folga, pos.Z + mz + folga);
        for (int z = z0; z <= z1; z++)
        for (int x = x0; x <= x1; x++)
        {
            var p = w.ilha.CellWorld(x, z);
            float h = w.ilha.SoloAt(p.X, p.Z);
            // Only land within 5.5 of nivelM is levelled to the plateau, so cliffs and sea inside
            // the lot stay as they are.
            if (h <= 0.35f || MathF.Abs(h - w.nivelM) > 5.5f) continue;
            w.ilha.Aplainar(x, z, w.pt.NivelPlato, Bloco.Grama);
        }
    }

    /// <summary>O terreno serve se no máximo 1/tolDiv das células for água ou alto demais.</summary>
    private static bool TerrenoServe(Vector3 pos, float mx, float mz, int tolDiv, ref Geracao w)
    {
        var (x0, z0) = w.ilha.ToCell(pos.X - mx - 1.5f, pos.Z - mz - 1.5f);
        var (x1, z1) = w.ilha.ToCell(pos.X + mx + 1.5f, pos.Z + mz + 1.5f);
        int ruins = 0;
        int total = 0;
        for (int z = z0; z <= z1; z++)
        for (int x = x0; x <= x1; x++)
        {
            var p = w.ilha.CellWorld(x, z);
            float solo = w.ilha.SoloAt(p.X, p.Z);
            total++;
            // A cell is bad if either height rises more than 3.5 above the plateau, or if it is
            // water.
            if (MathF.Max(solo, w.ilha.HeightAt(p.X, p.Z)) > w.nivelM + 3.5f) ruins++;
            else if (solo <= 0.35f) ruins++;
        }
        // Integer division: for example, 40 cells with tolDiv 8 allow 5 bad cells. An empty range
        // fails.
        return total > 0 && ruins <= total / tolDiv;
    }

    /// <summary>O lote serve se o terreno serve e ele não cruza nenhum lote reservado.</summary>
    private static bool LoteLivre(Vector3 pos, float mx, float mz, float folga, int tolDiv, ref Geracao w)
    {
        if (!TerrenoServe(pos, mx, mz, tolDiv, ref w)) return false;
        float x0 = pos.X - mx - folga;
        float z0 = pos.Z - mz - folga;
        float x1 = pos.X + mx + folga;
        float z1 = pos.Z + mz + folga;
        foreach (var l in w.lotes)
        {
            // Strict comparisons, so lots that only touch edges do not count as overlapping.
            if (x0 < l.x1 && x1 > l.x0 && z0 < l.z1 && z1 > l.z0) return false;
        }
        return true;
    }

    /// <summary>Procura lugar para o ofício em todo o anel, até raioMax. Nas 16 primeiras
    /// tentativas só aceita casas estreitas (NX até 13).</summary>
    private static bool EncaixarNoAnel(int i, float folga, int tolDiv, float raioMax, ref Geracao w)
    {
        for (int tent = 0; tent < 24; tent++)
        {
            int cSeed = (int)w.r.Next();
            var con = Construcao.Gerar(TipoCasa.Casebre, cSeed, w.oficios[i]);
            // The first 16 attempts accept only narrow houses.
            if (tent < 16 && con.V.NX > 13) continue;
            float mx = con.V.NX * 0.5f * 0.5f;
            float mz = con.V.NZ * 0.5f * 0.5f;
            for (int g = 0; g < 32; g++)
            {
                // 32 directions 11.25° apart, starting at ang0.
                float ang = w.ang0 + g / 32f * MathF.PI * 2f;
                for (float r = 11.5f; r <= raioMax; r += 1.4f)
                {
                    var p = w.pt.Centro + new Vector3(MathF.Sin(ang) * r, 0f, MathF.Cos(ang) * r);
                    p.Y = w.nivelM;
                    int yawQ = QuartoPara(w.pt.Centro.X - p.X, w.pt.Centro.Z - p.Z);
                    float em = mx, ez = mz;
                    if ((yawQ & 1) == 1) { var t = ez; ez = em; em = t; }
                    if (!LoteLivre(p, em, ez, folga, tolDiv, ref w)) continue;
                    ReservarLote(p, em, ez, folga, ref w);
                    w.pt.Predios.Add(new Predio(TipoCasa.Casebre, w.oficios[i], cSeed, p, yawQ));
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>Pinta um caminho de calçada de duas células de largura entre dois pontos.</summary>
    private static void PintarCaminho(Vector3 de, Vector3 ate, ref Geracao w)
    {
        var delta = ate - de;
        delta.Y = 0f;
        float comp = delta.Length();
        if (comp < 0.5f) return;
        var dir = delta / comp;
        // A step of 0.4 is shorter than a 0.5 cell, so the path has no gaps. Each step also paints
        // the +X and +Z neighbours.
        for (float s = 0f; s <= comp; s += 0.4f)
        {
            var p = de + dir * s;
            var (cx, cz) = w.ilha.ToCell(p.X, p.Z);
            w.ilha.PintaTopo(cx, cz, Bloco.Calcada);
            w.ilha.PintaTopo(cx + 1, cz, Bloco.Calcada);
            w.ilha.PintaTopo(cx, cz + 1, Bloco.Calcada);
        }
    }

    /// <summary>Estado da geração, passado por ref entre os passos.</summary>
    private struct Geracao
    {
        /// <summary>
        /// Helpers take this struct by ref, so changes to its fields, including r and lotes, reach
        /// the caller.
        /// </summary>
        public List<(float x0, float z0, float x1, float z1)> lotes;
        public Island ilha;
        public float nivelM;
        public Porto pt;
        public Rng r;
        public Papel[] oficios;
        public float ang0;
    }
}
