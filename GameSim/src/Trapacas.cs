/*
 * Applies developer cheat requests to the player and the world. Aplica takes the cheat kind from
 * pd.A, unpacks pd.B in a layout that depends on that kind, then changes player fields or adds a
 * creature, skeleton, boss or dropped item to the world lists. Each branch returns true on
 * success, or false with a reason in porque. Item requests carry type, subtype and quantity packed
 * into one int by Empacota and read back by Desempacota. Spawned creatures seed themselves from
 * the tick plus the size of their list, so two spawns in the same tick still differ.
 */
using System.Numerics;

namespace GameSim;

/// <summary>
/// TRAPACAS — os comandos de desenvolvimento aplicados ao jogador e ao mundo.
/// Item empacotado num int: tipo nos bits 20+, sub em 12 bits, quantidade em 8.
/// </summary>
public static class Trapacas
{
    /// <summary>
    /// Example: type 3, sub 5, quantity 10 gives 3&lt;&lt;20 + 5&lt;&lt;8 + 10 = 3147018. A sub
    /// above 0xFFF or a quantity above 255 is cut by its mask, so quantity 300 packs as 44.
    /// </summary>
    public static int Empacota(TipoItem tipo, int sub, int qtd)
        => ((byte)tipo << 20) | ((sub & 0xFFF) << 8) | (qtd & 0xFF);
    /// <summary>
    /// Reads back the same three fields Empacota writes; the type is taken from bits 20 to 27 only.
    /// </summary>
    public static (TipoItem tipo, int sub, int qtd) Desempacota(int b)
        => ((TipoItem)((b >> 20) & 0xFF), (b >> 8) & 0xFFF, b & 0xFF);

    /// <summary>Uma semente derivada do tick.</summary>
    static Rng UmaSemente(SimWorld w) => new(unchecked(w.Tick * unchecked((int)0x9E3779B1)));

    /// <summary>Sobe a pericia <paramref name="per"/> ate o nivel <paramref name="nivel"/>.
    /// O ganho em XP e o DELTA entre a atual e o degrau alvo, nao o total; se ja esta
    /// nesse nivel ou acima, nada muda.</summary>
    static bool PoeAPericia(PlayerState p, Pericia per, int nivel, out string porque)
    {
        // Cleared up front so that a successful call leaves an empty reason.
        porque = "";
        // Compares cumulative XP totals: if reaching the level takes 1000 and the skill has 400,
        // the skill gains 600.
        long alvo = Pericias.XpAte(nivel);
        long atual = Pericias.Xp(p, per);
        if (atual >= alvo)
        {
            porque = Pericias.Nome(per) + " JA ESTA NESSE NIVEL";
            return false;
        }
        Pericias.Ganha(p, per, alvo - atual);
        return true;
    }

    public static bool Aplica(SimWorld w, PlayerState p, in PedidoDoMarujo pd, out string porque)
    {
        porque = "";
        // A value that matches no case falls through to the default branch and is refused.
        var tr = (Trapaca)pd.A;
        switch (tr)
        {
            case Trapaca.Nivel:
            {
                // Reavalia a ficha depois de subir o nivel.
                int mais = System.Math.Clamp(pd.B, 1, 200);
                // XP is set to the total for the current level plus 1 to 200 more, not added to.
                // Whatever Reavalia returns is added to SubiuDeNivel.
                p.Xp = Ficha.XpDoNivel(p.Nivel + mais); p.SubiuDeNivel += Ficha.Reavalia(p);
                return true;
            }
            case Trapaca.Curar:
                // Life and mana go back to their maximums, and stun time and the submersion count
                // are cleared.
                p.Vida = Ficha.VidaMax(p.Atrib); p.Mana = Habilidades.ManaMax(p);
                p.StunTempo = 0f; p.SubmergedTicks = 0;
                return true;
            // A negative B takes coins away but stops at zero: 50 coins with B = -80 leaves 0.
            case Trapaca.Moedas: p.Moedas = System.Math.Max(0, p.Moedas + pd.B); return true;
            // A negative B is clamped to 0, so these two cheats can only add points.
            case Trapaca.PontosDeAtributo: p.PontosLivres += System.Math.Clamp(pd.B, 0, 500); return true;
            case Trapaca.PontosDeHabilidade: p.PontosHab += System.Math.Clamp(pd.B, 0, 500); return true;
            case Trapaca.Item:
            {
                var (t, s, q) = Desempacota(pd.B);
                // The quantity is only 8 bits, so a packed quantity of 0, or any multiple of 256,
                // lands here.
                if (q <= 0) { porque = "QUANTIDADE ZERO"; return false; }
                int sobrou = p.Mochila.Guarda(t, s, q);
                if (sobrou > 0) porque = $"MOCHILA CHEIA — SOBRARAM {sobrou}";
                // A partial store still counts as success; the call returns false only when
                // nothing fit in the backpack.
                return sobrou < q;
            }
            case Trapaca.Teleporte:
                // Velocity is zeroed so the player does not carry earlier momentum to the
                // destination.
                p.Position = pd.Onde; p.Velocity = Vector3.Zero;
                return true;
            case Trapaca.AfundarNavio:
            {
                var nv = w.Ship;
                // A ship whose Naufragio is already above zero is refused like a missing ship.
                if (nv == null || nv.Naufragio > 0) { porque = "SEM NAVIO PRA AFUNDAR"; return false; }
                Casco.Entra(nv, 1e6f);
                return true;
            }
            case Trapaca.AbrirRombo:
            {
                var nv = w.Ship;
                if (nv == null) { porque = "SEM NAVIO PRA FURAR"; return false; }
                if (!Casco.FuraOMaisBaixo(nv)) { porque = "NAO HA MAIS ONDE FURAR"; return false; }
                return true;
            }
            case Trapaca.Bicho:
            {
                if (!Enums.Vale<TipoBicho>(pd.B)) { porque = "BICHO DESCONHECIDO"; return false; }
                var tb = (TipoBicho)pd.B;
                // Multiplying the tick by 7919 and adding the list count keeps seeds apart for
                // creatures spawned in the same tick.
                var b = new Bicho { Tipo = tb, Pos = pd.Onde, Home = pd.Onde,
                                    Seed = unchecked(w.Tick * 7919 + w.Bichos.Count),
                                    Nivel = Fauna.Da(tb).Nivel };
                b.Vida = Fauna.VidaMax(b); w.Bichos.Add(b);
                return true;
            }
            case Trapaca.Esqueleto:
            {
                // B: classe nos bits 16-23, faccao nos bits 8-15, nivel no byte de baixo.
                int rc = (pd.B >> 16) & 0xFF, rf = (pd.B >> 8) & 0xFF, nivel = System.Math.Clamp(pd.B & 0xFF, 1, 100);
                // Class and faction are both checked before the casts. The level byte is clamped,
                // so a level of 0 becomes 1.
                if (!Enums.Vale<ClasseEsq>(rc) || !Enums.Vale<Faccao>(rf)) { porque = "ESQUELETO DESCONHECIDO"; return false; }

                var e = new Esqueleto { Pos = pd.Onde, Home = pd.Onde,
                                        Seed = unchecked(w.Tick * 6151 + w.Esqueletos.Count),
                                        Classe = (ClasseEsq)(byte)rc, Faccao = (Faccao)(byte)rf };
                // The seed comes only from the tick, so all skeletons spawned in one tick draw the
                // same stats roll.
                var rng = UmaSemente(w);
                Combate.FicheiaPublico(e, nivel, ref rng);
                w.Esqueletos.Add(e);
                return true;
            }
            case Trapaca.Chefe:
            {
                int rc = (pd.B >> 8) & 0xFF, nivel = System.Math.Clamp(pd.B & 0xFF, 1, 100);
                // Zero is refused here even when it is a defined enum value.
                if (!Enums.Vale<TipoChefe>(rc) || rc == 0) { porque = "CHEFE DESCONHECIDO"; return false; }
                var ct = (TipoChefe)(byte)rc; var fc = Chefes.Da(ct);
                // Current and maximum life and posture start at the same scaled value, so the boss
                // spawns at full strength.
                float escV = Chefes.EscalaDeVida(nivel), escP = Chefes.EscalaDePostura(nivel);
                w.Chefes.Add(new Chefe { Tipo = ct, Pos = pd.Onde, Home = pd.Onde, Nivel = nivel,
                    VidaMax = fc.Vida * escV, Vida = fc.Vida * escV, PosturaMax = fc.Postura * escP,
                    Postura = fc.Postura * escP, Seed = unchecked(w.Tick * 4099 + w.Chefes.Count) });
                return true;
            }
            case Trapaca.ItemNoChao:
            {
                // SO o chao: pra mochila existe o Item.
                var (t, s, q) = Desempacota(pd.B);
                if (q <= 0) { porque = "QUANTIDADE ZERO"; return false; }
                w.NoChao.Add(new ItemNoChao { Tipo = t, Sub = s, Qtd = q, Pos = pd.Onde,
                    NasceuNoTick = w.Tick, MorreNoTick = w.Tick + 7200 }); // some 7200 ticks depois
                return true;
            }
            case Trapaca.Pericia:
            {
                int per = (pd.B >> 8) & 0xFF, nivel = System.Math.Clamp(pd.B & 0xFF, 1, 100);
                // Zero is refused just as for bosses; on success PoeAPericia fills porque itself.
                if (!Enums.Vale<Pericia>(per) || per == 0) { porque = "PERICIA DESCONHECIDA"; return false; }
                return PoeAPericia(p, (Pericia)(byte)per, nivel, out porque);
            }
            case Trapaca.TodasAsPericias:
            {
                // So conta a pericia que ainda nao esta nesse nivel — nivel nao desce.
                int nivel = System.Math.Clamp(pd.B, 1, 100);
                // Stays false unless at least one skill actually rose.
                bool mudou = false;
                foreach (Pericia per in System.Enum.GetValues<Pericia>())
                {
                    if ((byte)per == 0) continue; // Nenhuma nao e pericia
                    if (PoeAPericia(p, per, nivel, out _)) mudou = true;
                }
                if (!mudou) porque = "JA ESTAVAM NESSE NIVEL OU ACIMA";
                return mudou;
            }
            case Trapaca.Habilidade:
            {
                if (!Enums.Vale<Hab>(pd.B) || pd.B == 0) { porque = "HABILIDADE DESCONHECIDA"; return false; }
                var h = (Hab)pd.B;
                // Sem pontos, a trapaca paga o custo; sem o no anterior, nao compra.
                if (!Habilidades.PodeComprar(p, h))
                {
                    // Grants exactly the next node's cost. If buying still fails, the points are
                    // taken back so the player's balance does not change.
                    var custo = Habilidades.CustoDoProximo(p, h);
                    p.PontosHab += custo;
                    if (!Habilidades.PodeComprar(p, h)) { p.PontosHab -= custo; porque = "FALTA O NO ANTERIOR NA ARVORE"; return false; }
                }
                return Habilidades.Comprar(p, h);
            }
            case Trapaca.ChamarPirata:
            {
                var nv = w.Ship;
                if (nv == null) { porque = "SEM NAVIO — O PIRATA CACA NAVIO"; return false; }
                if (!Piratas.Invoca(w, nv, 320f)) { porque = "SEM MAR LIVRE EM VOLTA"; return false; }
                return true;
            }
            // Any cheat code without a case is refused.
            default: porque = "TRAPACA DESCONHECIDA"; return false;
        }
    }
}
