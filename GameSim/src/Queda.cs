using System;
using System.Numerics;

namespace GameSim;

/// <summary>Algo que caiu este tick. O cliente planta a árvore caindo e espalha os pedaços dela.</summary>
public readonly struct EventoTombo
{
    public readonly Vector3 Pos;
    public readonly TipoArvore Tipo;
    public readonly int Variante;
    public readonly float DirX, DirZ;   // direção do tombo no chão

    public EventoTombo(Vector3 pos, TipoArvore tipo, int variante, float dx, float dz)
    { Pos = pos; Tipo = tipo; Variante = variante; DirX = dx; DirZ = dz; }
}

/// <summary>Uma árvore que tombou e ainda está caída. Vive uns 4 s antes de sumir.</summary>
public sealed class ArvoreCaindo
{
    public Vector3 Pos;
    public TipoArvore Tipo;
    public int Variante;
    public float Angulo;       // ângulo entre o tronco e a vertical
    public float Vel;          // velocidade angular
    public float DirX, DirZ;
    public bool Bateu;
    public int MorreNoTick;

    // O que a árvore dava. O espólio nasce quando ela bate no chão.
    public TipoItem Item;
    public int Sub;
    public int Qtd;
}

/// <summary>Um item que um jogador pegou do chão este tick.</summary>
public readonly struct EventoColeta
{
    public readonly Vector3 Pos;
    public readonly TipoItem Tipo;
    public readonly int Sub;
    public readonly int Qtd;

    public EventoColeta(Vector3 pos, TipoItem tipo, int sub, int qtd)
    { Pos = pos; Tipo = tipo; Sub = sub; Qtd = qtd; }
}

/// <summary>
/// O item que ficou no chão e que o jogador ainda não pegou. Fica no chão
/// <see cref="Queda.DuraNoChao"/> ticks (o tesouro, <see cref="Queda.DuraTesouroNoChao"/>) e some.
/// </summary>
public sealed class ItemNoChao
{
    public Vector3 Pos;
    public Vector3 Vel;
    public TipoItem Tipo;
    public int Sub;
    public int Qtd;
    public float Giro;
    public int NasceuNoTick;    // a carência conta daqui, para não ser pego ao nascer
    public int Carencia = 30;
    public int MorreNoTick;

    // No convés: anda junto com o navio.
    public bool NoNavio;
    public Vector3 LocalNavio;

    // Arma forjada que o item carrega, se houver.
    public ArmaForjada? Forja;

    /// <summary>Soldo em doblões da cabeça que este saque traz consigo. 0 no normal.</summary>
    public int PagaDaCabeca;

    /// <summary>Mapa do tesouro de onde este tesouro saiu; -1 se de nenhum.</summary>
    public int MapaDoTesouroSub = -1;
}

/// <summary>
/// Tesouro e queda das árvores: as duas coisas que o jogo larga no mundo. O chão é a altura do
/// terreno debaixo do ponto, e o deck do navio conta como chão quando o item está em cima dele.
/// </summary>
public static class Queda
{
    public const float TempoDeTombo = 1.6f;
    public const int DuraNoChao = 10800;         // 3 min
    public const int DuraTesouroNoChao = 432000; // 2 h

    private const float Dt = 1f / 60f;

    public static void Derruba(SimWorld w, Vector3 pos, TipoArvore tipo, int variante,
                               float dirX, float dirZ,
                               TipoItem item, int sub, int qtd)
    {
        w.Tombos.Add(new ArvoreCaindo
        {
            Pos = pos, Tipo = tipo, Variante = variante, DirX = dirX, DirZ = dirZ,
            MorreNoTick = w.Tick + 246,
            Item = item, Sub = sub, Qtd = qtd
        });
        w.Derrubadas.Add(new EventoTombo(pos, tipo, variante, dirX, dirZ));
    }

    /// <summary>
    /// Planta o tombo de um <see cref="EventoTombo"/> só pelo efeito: a árvore cai, mas não
    /// solta espólio.
    /// </summary>
    public static void DerrubaSemEspolio(SimWorld w, in EventoTombo e)
    {
        // No EventoTombo is recorded and Item is Nenhum, so Desmancha drops nothing for this tree.
        w.Tombos.Add(new ArvoreCaindo
        {
            Pos = e.Pos, Tipo = e.Tipo, Variante = e.Variante, DirX = e.DirX, DirZ = e.DirZ,
            MorreNoTick = w.Tick + 246,
            Item = TipoItem.Nenhum
        });
    }

    /// <summary>
    /// Quando a árvore bate no chão, o que ela dava nasce nela, espalhado ao longo da direção
    /// do tombo. Em no máximo 6 pilhas.
    /// </summary>
    private static void Desmancha(SimWorld w, ArvoreCaindo t)
    {
        if (t.Item == TipoItem.Nenhum || t.Qtd <= 0) return;
        // Seeded only from the tree's own data, so the scatter does not depend on when it is
        // processed.
        Rng r = new Rng(t.Variante * 7919 + (int)t.Pos.X * 31 + (int)t.Pos.Z);
        // Rounds up so there are at most 6 piles. Qtd 14 gives 3 per pile (3,3,3,3,2); Qtd 5 gives
        // five piles of 1.
        int porPilha = t.Qtd > 6 ? (t.Qtd + 5) / 6 : 1;
        int resto = t.Qtd;
        while (resto > 0)
        {
            float off = 0.8f + r.Float() * 3.2f;
            var p = new Vector3(t.Pos.X + t.DirX * off, t.Pos.Y + 0.5f, t.Pos.Z + t.DirZ * off);
            Larga(w, p, t.Item, t.Sub, Math.Min(porPilha, resto), ref r);
            // resto may go negative on the last pile; Math.Min above caps that pile at what is
            // left.
            resto -= porPilha;
        }
    }

    /// <summary>
    /// Joga <paramref name="qtd"/> do item em pilhas pequenas em <paramref name="pos"/>, cada uma
    /// com o seu desvio de <see cref="Larga"/>.
    /// </summary>
    public static void Espalha(SimWorld w, Vector3 pos, TipoItem tipo, int sub, int qtd, int semente,
                               Vector3 arremesso = default, ArmaForjada? forja = null)
    {
        var r = new Rng(semente * 31 + qtd);
        int porPilha = qtd > 6 ? (qtd + 5) / 6 : 1;
        for (int resto = qtd; resto > 0; resto -= porPilha)
            Larga(w, pos, tipo, sub, Math.Min(porPilha, resto), ref r, arremesso, false, forja);
    }

    /// <summary>
    /// Cria um <see cref="ItemNoChao"/> e devolve. Com <paramref name="assenta"/> ele nasce parado,
    /// sem o pulo inicial.
    /// </summary>
    public static ItemNoChao Larga(SimWorld w, Vector3 pos, TipoItem tipo, int sub, int qtd, ref Rng r,
                                   Vector3 arremesso = default, bool assenta = false,
                                   ArmaForjada? forja = null)
    {
        var it = new ItemNoChao
        {
            Pos = pos,
            Vel = assenta ? Vector3.Zero : arremesso + new Vector3(r.Sinal() * 1.2f, 2.2f + r.Float(), r.Sinal() * 1.2f),
            Tipo = tipo, Sub = sub, Qtd = qtd, Forja = forja,
            Giro = r.Float() * MathF.PI * 2f, NasceuNoTick = w.Tick,
            // Item arremessado tem carência maior antes de poder ser pego.
            Carencia = arremesso.LengthSquared() > 1f ? 110 : 30,
            MorreNoTick = w.Tick + (tipo == TipoItem.Tesouro ? DuraTesouroNoChao : DuraNoChao)
        };
        w.NoChao.Add(it);
        return it;
    }

    /// <summary>
    /// O que está no navio anda com ele: móveis e itens no convés acompanham quando o navio
    /// anda ou gira.
    /// </summary>
    public static void PregaNoConves(SimWorld w)
    {
        ShipState? sh = w.Ship;
        if (sh == null)
        {
            // Sem navio nenhum: quem ficou "no navio" volta a ser coisa de chão.
            foreach (MovelNoMundo am in w.Moveis) am.NoNavio = false;
            foreach (ItemNoChao qo in w.NoChao) qo.NoNavio = false;
            return;
        }

        // A peça gira inteira com o navio.
        Vector3 Na(Vector3 l) => Vector3.Transform(l, sh.Rot) + sh.Position;

        foreach (MovelNoMundo m in w.Moveis)
        {
            if (!m.NoNavio) continue;
            m.Pos = Na(m.LocalNavio);
            m.Yaw = sh.Yaw + m.YawLocal;   // gira no eixo dela, não em volta do navio
        }
        foreach (ItemNoChao it in w.NoChao)
        {
            if (!it.NoNavio) continue;
            it.Pos = Na(it.LocalNavio);
            // Clearing the velocity keeps gravity in TickNoChao from pulling deck items off their
            // spot.
            it.Vel = Vector3.Zero;
        }
    }

    public static void Tick(SimWorld w)
    {
        TickTombos(w);
        TickNoChao(w);
    }

    /// <summary>Árvores caindo: plantam a queda e, no fim, o espólio de verdade aparece no chão.</summary>
    public static void TickTombos(SimWorld w)
    {
        // Iterates backwards because entries are removed in place.
        for (int i = w.Tombos.Count - 1; i >= 0; i--)
        {
            ArvoreCaindo t = w.Tombos[i];
            // Loot spawns here, once MorreNoTick is reached, and not at the tick Bateu is set.
            if (w.Tick >= t.MorreNoTick) { Desmancha(w, t); w.Tombos.RemoveAt(i); continue; }

            if (t.Angulo < MathF.PI / 2f)
            {
                // Acceleration grows with the lean, from 0.9 upright to 3.5 flat. Once clamped at
                // PI/2 the angle is no longer updated.
                float aceleracao = 0.9f + MathF.Sin(t.Angulo) * 2.6f;
                t.Vel += aceleracao * Dt;
                t.Angulo += t.Vel * Dt;
                if (t.Angulo >= MathF.PI / 2f) { t.Angulo = MathF.PI / 2f; t.Bateu = true; }
            }
        }
    }

    /// <summary>Cai, verifica se alguém passou por cima e apaga quando o tempo acaba.</summary>
    private static void TickNoChao(SimWorld w)
    {
        // Runs first, so deck items already sit at the ship's current position when the pickup
        // distance is checked.
        PregaNoConves(w);
        for (int i = w.NoChao.Count - 1; i >= 0; i--)
        {
            ItemNoChao it = w.NoChao[i];
            if (w.Tick >= it.MorreNoTick) { w.NoChao.RemoveAt(i); continue; }

            if (it.NoNavio && w.Ship != null) it.Vel = Vector3.Zero;   // no navio não cai
            else
            {
                it.NoNavio = false;     // o navio foi embora: volta a ser item de terra

                // An item inside an island's ground comes out on top of it, in the first empty cell.
                while (w.SolidoEm(it.Pos)) it.Pos.Y += VoxelGrid.CellSize;
                // O chão é o mais alto perto do item; na água, um pouco acima do nível do mar.
                float chao = Combate.ChaoPerto(w, it.Pos, out _, 10f);
                // float.MinValue means nothing was found nearby; the world's GroundY is used
                // instead.
                if (chao <= float.MinValue) chao = w.GroundY;
                float deck = chao + 0.06f;
                // Terrain at or below 0.35 counts as water, and the item rests no lower than 0.10.
                if (w.TerrainAt(it.Pos.X, it.Pos.Z) <= 0.35f) deck = MathF.Max(deck, 0.10f);
                // Vel.Y > 0 lets an item that is already resting still make its upward hop.
                if (it.Pos.Y > deck || it.Vel.Y > 0)
                {
                    it.Vel.Y -= SimConfig.Gravity * Dt;
                    it.Pos += it.Vel * Dt;
                    if (it.Pos.Y <= deck)
                    {
                        it.Pos = new Vector3(it.Pos.X, deck, it.Pos.Z);
                        it.Vel = Vector3.Zero;
                    }
                }
            }
            // O tesouro não se pega passando por cima: anda carregado.
            if (w.Tick - it.NasceuNoTick < it.Carencia || it.Tipo == TipoItem.Tesouro) continue;

            foreach (var kv in w.Players)
            {
                PlayerState p = kv.Value;
                float dx = p.Position.X - it.Pos.X, dz = p.Position.Z - it.Pos.Z;
                // A player within 1.4 horizontally, and within 2 vertically of a point 0.9 above
                // their feet, can pick it up.
                if (dx * dx + dz * dz > 1.4f * 1.4f) continue;
                if (MathF.Abs((p.Position.Y + 0.9f) - it.Pos.Y) > 2.0f) continue;

                int sobra = 0;
                if (it.Forja is { } forjada)
                {
                    // Mochila sem espaço para a arma forjada: ele fica.
                    if (!p.Mochila.GuardaForjada(it.Tipo, it.Sub, forjada)) break;
                }
                // Nada coube na mochila: ele fica.
                else if ((sobra = p.Mochila.Guarda(it.Tipo, it.Sub, it.Qtd)) >= it.Qtd) break;

                w.Coletas.Add(new EventoColeta(it.Pos + new Vector3(0, 0.3f, 0), it.Tipo, it.Sub, it.Qtd - sobra));
                w.Toca(it.Tipo == TipoItem.Tesouro ? IdSom.Moeda : IdSom.Colhe, it.Pos, 0, 0.7f);
                // O que não coube fica no chão para o próximo jogador.
                if (sobra > 0) { it.Qtd = sobra; continue; }
                // Safe mid-loop because of the backward iteration; the break leaves the player
                // loop since the item is gone.
                w.NoChao.RemoveAt(i);
                break;
            }
        }
    }
}
