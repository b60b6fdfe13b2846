using System;
using System.Numerics;

namespace GameSim;

/// <summary>
/// Um pedido do jogador ao servidor: tipo, dois inteiros e um ponto.
/// </summary>
public readonly struct PedidoDoMarujo
{
    public readonly TipoPedido Tipo;
    public readonly int A, B;
    /// <summary>
    /// Branches cast these coordinates to int to carry slots, quantities and ids.
    /// </summary>
    public readonly Vector3 Onde;       // onde colhe / onde cava / slots e quantias
    public PedidoDoMarujo(TipoPedido tipo, int a = 0, int b = 0, Vector3 onde = default)
    { Tipo = tipo; A = a; B = b; Onde = onde; }
}

public static class Pedidos
{
    /// <summary>Alcance pra tocar algo no mundo.</summary>
    public const float Alcance = 6f;

    /// <summary>
    /// Aplica um pedido. Devolve false se nao pode (sem moedas, sem espaco, etc.).
    /// So roda no servidor.
    /// </summary>
    public static bool Aplica(SimWorld w, PlayerState p, in PedidoDoMarujo pd) => Aplica(w, p, in pd, out _);
    /// <summary>
    /// porque stays empty unless a branch sets it; many false returns give no reason.
    /// </summary>
    public static bool Aplica(SimWorld w, PlayerState p, in PedidoDoMarujo pd, out string porque)
    {
        porque = "";
        // Handled before the dead check below because this is the only request a dead player can
        // make.
        if (pd.Tipo == TipoPedido.Renascer)
        {
            // Pedido do proprio jogador morto. So respawna quem esta morto.
            if (!p.Morto) return false;
            w.Respawna(p);
            return true;
        }

        // Daqui pra baixo so vivo.
        if (p.Morto) return false;

        // May be null; every branch that uses the ship checks it.
        var sh = w.Ship;
        switch (pd.Tipo)
        {
            case TipoPedido.BaldeEncher: return Balde.Enche(w, sh, p);
            case TipoPedido.BaldeJogar:  return Balde.Joga(w, sh, p, out _);

            case TipoPedido.RomboSegurar:
            {
                // Segurar um rombo no casco: tem que estar encostado nele.
                if (sh == null || pd.A < 0 || pd.A >= sh.Rombos.Length) return false;
                if (!PertoDoRombo(sh, p, pd.A)) return false;
                Casco.Tapando(w, sh, pd.A);
                return true;
            }
            case TipoPedido.RomboTapar:
                return sh != null && Casco.Repara(sh, p);

            case TipoPedido.Atravessar:
                // Atravessa a brecha do casco, ou volta da sereia.
                return Passagens.Atravessa(w, p) || Sereias.Volta(w, p);

            case TipoPedido.Colher:
            {
                // A planta e o ponto pedido, nao onde o personagem parou.
                // Tem que estar perto do ponto.
                if (!AoAlcance(p, pd.Onde)) return false;
                // Islands are tried in list order; where their ranges overlap, the first one wins.
                var ilha = IlhaEm(w, pd.Onde);
                if (ilha == null) return false;
                return Colheita.Colhe(w, ilha, p, pd.Onde);
            }

            case TipoPedido.Cavar:
                // Cava o ponto escolhido (mapa do tesouro).
                if (!AoAlcance(p, pd.Onde)) return false;
                return Viagens.Cava(w, p, pd.Onde);

            case TipoPedido.Comprar:
            {
                var port = IlhaDoPortoPerto(w, p)?.Porto;
                if (port == null) return false;
                if (pd.A < 0 || pd.A >= port.Mercadorias.Count) return false;
                return Loja.Compra(p, port.Mercadorias[pd.A], out porque);
            }

            case TipoPedido.RecadoAceitar:
            {
                // So perto do porto da ilha.
                var orig = IlhaDoPortoPerto(w, p);
                if (orig == null) return false;
                return Recados.Aceita(p, orig, pd.A);
            }

            case TipoPedido.ForjaBater:
            {
                // A forja na mao vive no player: bate um cubo e devolve o motivo.
                var caixa = p.ForjaNaMao;
                // Only the low byte of A selects the cube. The Onde coordinates are truncated to
                // ints.
                var mot = Forjas.Bate(p, (TipoEspada)Materias.Molde(p.EspadaAtual), ref caixa,
                                      (TipoCubo)(byte)pd.A, (int)pd.Onde.X, (int)pd.Onde.Y, (int)pd.Onde.Z, pd.B);
                // The copy passed by ref is written back even when the hit fails, so any change
                // Bate made is kept.
                p.ForjaNaMao = caixa;
                porque = Forjas.DizMotivo(mot);
                return mot == MotivoForja.Ok;
            }
            case TipoPedido.ForjaArrancar:
                { var caixa = p.ForjaNaMao; bool o = Forjas.Arranca(ref caixa, pd.A); p.ForjaNaMao = caixa; return o; }

            case TipoPedido.BarrilAbastecer:
                if (sh == null) return false;
                // Counts as done only when at least one shot was loaded.
                return Balas.Abastece(sh, p) > 0;

            case TipoPedido.MercadorComprar:
                // Mercador itinerante: index = posicao na lista do dia.
                { int dia = Ceu.DiaDoMundo(w.Tick); return Mercador.Compra(p, pd.A, dia, out porque); }

            case TipoPedido.PlacaPisar:
                // Placa de pressao: ativa a primeira placa perto do jogador.
                foreach (var il in w.Islands)
                {
                    // The first island with a plate near the player decides. If that plate opens
                    // nothing, no other island is tried.
                    if (il.Placas.Count == 0) continue;
                    int pi = il.PlacaPerto(p.Position);
                    if (pi >= 0)
                    {
                        if (il.AtivaPlaca(pi, w.Tick)) return true;
                        porque = "ESTA PLACA NAO ABRE NADA";
                        return false;
                    }
                }
                return false;

            // ---- tela de inventario ----
            case TipoPedido.Arrumar:
                // Only the low byte of A picks the action.
                switch ((Arrumo)(byte)pd.A)
                {
                    case Arrumo.EquipaSlot:       return Equipamento.EquipaSlot(p, pd.B) || Carga.PegaDoSlot(p, pd.B);   // clique na mochila: veste, ou levanta o pesado
                    case Arrumo.Desequipa:        return EhItem(pd.B) && Equipamento.Desequipa(p, (TipoItem)(byte)pd.B);
                    case Arrumo.Troca:            return EhItem(pd.B) && Equipamento.Troca(p, (TipoItem)(byte)pd.B, (int)pd.Onde.X);
                    case Arrumo.TrocaFerramenta:  return Equipamento.TrocaFerramenta(p, pd.B, (int)pd.Onde.X);
                    case Arrumo.EquipaTipo:       return EhItem(pd.B) && Equipamento.EquipaTipo(p, (TipoItem)(byte)pd.B, (int)pd.Onde.X);

                    case Arrumo.Aljava:           return Aljava.Equipa(p, pd.B);                 // bala equipa na aljava, nao no slot de mochila

                    case Arrumo.MoveSlot:
                    {
                        // troca dois slots de lugar.
                        int de = pd.B, para = (int)pd.Onde.X;
                        // The backpack has 24 slots, and the carried slot is locked for both ends.
                        if (de < 0 || de >= 24) return false;
                        if (para < 0 || para >= 24) return false;
                        if (de == p.CarregaSlot || para == p.CarregaSlot) return false;   // carregando nao mexe
                        p.Mochila.Move(de, para);
                        return true;
                    }

                    case Arrumo.Vender:
                    {
                        // Vende o slot ao papel indicado; com Onde.Y > 0.5 repete ate nao vender mais.
                        int idx = (int)pd.Onde.X;
                        // Validated as int before the byte cast, so out-of-range values can't wrap
                        // into a valid role.
                        if (!Enums.Vale<Papel>(idx)) return false;
                        var pap = (Papel)(byte)idx;
                        bool tudo = pd.Onde.Y > 0.5f;
                        int soma = 0;
                        // Selling all is capped at 999 sales; a sale worth 0 coins ends the loop.
                        for (int passo = 0; passo < 999; passo++)
                        {
                            int m = Economia.VenderSlotPara(p, pd.B, pap);
                            if (m <= 0) break;
                            soma += m;
                            if (!tudo) break;
                        }
                        return soma > 0;                                              // vendeu nada = false
                    }

                    case Arrumo.Largar:
                    {
                        // Arrastar pro chao tira o item e ele nasce na frente do corpo.
                        // Origem 0 = mochila (pilha inteira); 1 = cinto de ferramentas.
                        var dir = new Vector3(MathF.Sin(p.FacingYaw), 0f, MathF.Cos(p.FacingYaw));
                        // Spawns 2.6 m in front at 1.3 m up, pushed along the facing direction.
                        var saida = p.Position + dir * 2.6f + new Vector3(0f, 1.3f, 0f);
                        int origem = (int)pd.Onde.X;
                        if (origem == 0)
                        {
                            if (pd.B < 0 || pd.B >= 24) return false;
                            if (pd.B == p.CarregaSlot) return false;             // o que carrega nao larga por aqui
                            var pl = p.Mochila[pd.B];
                            if (pl.Vazio) return false;
                            // A nonempty stack always drops at least one.
                            Queda.Espalha(w, saida, pl.Tipo, pl.Sub, Math.Max(1, pl.Qtd), w.Tick * 31 + pl.Sub, dir * 5.5f, pl.Forja);
                            // Cleared only after the drop is spawned.
                            p.Mochila[pd.B] = default;
                            return true;
                        }
                        if (origem == 1)
                        {
                            // The tool belt has 3 slots; a value of 0 or less means empty.
                            if (pd.B < 0 || pd.B >= 3) return false;
                            int ferr = p.Ferramenta[pd.B];
                            if (ferr <= 0) return false;
                            // The tool drops as a Ferramenta item whose sub is the tool id.
                            Queda.Espalha(w, saida, TipoItem.Ferramenta, ferr, 1, w.Tick * 31 + ferr, dir * 5.5f, null);
                            p.Ferramenta[pd.B] = 0;
                            return true;
                        }
                        return false;                                             // origem desconhecida
                    }

                    case Arrumo.TrocaCinto:
                    {
                        int de = pd.B, para = (int)pd.Onde.X;
                        if (de < 0 || de >= 3) return false;
                        if (para < 0 || para >= 3) return false;
                        // Swapping through refs; de == para is a harmless no-op.
                        ref int a = ref p.Ferramenta[de]; ref int b = ref p.Ferramenta[para];
                        int tmp = a; a = b; b = tmp;                               // arrasta um quadrado do cinto
                        return true;
                    }

                    default: return false;
                }

            // ---- estaleiro ----
            case TipoPedido.Estaleiro:
            {
                // Every shipyard job, even ones that don't take the port, needs the player at a
                // port.
                var port = IlhaDoPortoPerto(w, p)?.Porto;
                if (port == null) return false;
                switch ((Obra)(byte)pd.A)
                {
                    case Obra.PagaVaga:      return Estaleiro.PagaVaga(w, p, out porque);
                    case Obra.Repara:        return Estaleiro.Repara(w, p, out porque);
                    case Obra.CompraChalupa: return Estaleiro.Compra(w, p, port, out porque);
                    case Obra.ConstroiChalupa: return Estaleiro.Crafta(w, p, port, out porque);
                    case Obra.Brigue:        return Estaleiro.Melhora(w, p, port, out porque);
                    case Obra.TrocaCasco:    return Enums.Vale<ShipKind>(pd.B)
                                                    && Estaleiro.Troca(w, port, (ShipKind)pd.B, out porque);
                    case Obra.Melhoria:
                    {
                        var barco = w.Ship;
                        if (barco == null) return false;
                        if (!Enums.Vale<Upgrade>(pd.B)) return false;
                        return Melhorias.Compra(barco, p, (Upgrade)(byte)pd.B, out porque);   // so dono do navio
                    }
                    case Obra.Pintura:       { var barco = w.Ship; if (barco == null) return false; return Pinturas.Pinta(barco, p, pd.B, out porque); }
                    case Obra.Balas:
                    {
                        // Compra balas pro barril do navio: paga em moedas, ate a capacidade.
                        var barco = w.Ship;
                        if (barco == null) { porque = "SEM NAVIO NA AGUA"; return false; }
                        if (!Enums.Vale<TipoBala>(pd.B)) return false;
                        var tipo = (TipoBala)(byte)pd.B;
                        // Quantity is clamped to 1..64, so 0 buys 1 and 100 buys 64. The price is
                        // unit value × quantity, e.g. value 3 × 10 = 30 coins.
                        int quantia = Math.Clamp((int)pd.Onde.X, 1, 64);
                        int preco = Oficio.ValorRecurso(Balas.RecursoDe(tipo)) * quantia;
                        if (p.Moedas < preco) { porque = $"CUSTA {preco} MOEDAS"; return false; }
                        // Can be negative if the barrel is already over capacity, hence the Max in
                        // the message.
                        int cabe = barco.CapDoBarril - barco.Balas[(int)tipo];
                        if (cabe < quantia) { porque = $"O BARRIL SO CABE MAIS {Math.Max(0, cabe)} DESSA"; return false; }
                        // Coins are taken only after both checks pass, so a refusal costs nothing.
                        p.Moedas -= preco;
                        barco.Balas[(int)tipo] += quantia;
                        return true;
                    }
                    default: return false;
                }
            }

            // ---- bau: mexe em qualquer inventario do mundo pelo id ----
            case TipoPedido.Bau:
            {
                var (inv, portaPos) = BausDoMundo.Acha(w, pd.B);
                if (inv == null) return false;
                // Tem que estar perto do bau: 5 m no plano e nao muito acima ou abaixo.
                if (Vector3.DistanceSquared(portaPos, p.Position) > 25f && MathF.Abs(portaPos.Y - p.Position.Y) > 4f) return false;
                // Horizontal distance must be within 5 m (25 = 5²).
                if (Vector3.DistanceSquared(new Vector3(portaPos.X, 0f, portaPos.Z), new Vector3(p.Position.X, 0f, p.Position.Z)) > 25f) return false;
                // Both slot indexes also come from Onde.
                int origem = (int)pd.Onde.X, destino = (int)pd.Onde.Y;          // slots dentro do inventario alvo
                switch ((BausDoMundo.Op)(byte)pd.A)
                {
                    case BausDoMundo.Op.Abrir:      return true;                 // so confirma o acesso
                    case BausDoMundo.Op.DaMochila:  // origem = slot da mochila, destino = slot do bau
                        // The carried slot cannot be the source.
                        if (!Slot(origem) || !Slot(destino) || origem == p.CarregaSlot) return false;
                        Inventario.MovePilha(ref p.Mochila[origem], ref inv[destino]);
                        return true;
                    case BausDoMundo.Op.PraMochila:  // origem = slot do bau, destino = slot da mochila
                        // The carried slot cannot receive a stack.
                        if (!Slot(origem) || !Slot(destino) || destino == p.CarregaSlot) return false;
                        Inventario.MovePilha(ref inv[origem], ref p.Mochila[destino]);
                        return true;
                    case BausDoMundo.Op.Dentro:      // troca/empilha dentro do bau
                        if (!Slot(origem) || !Slot(destino) || origem == destino) return false;
                        Inventario.MovePilha(ref inv[origem], ref inv[destino]);
                        return true;
                    case BausDoMundo.Op.PegaTudo:    // leva a pilha do slot pra mochila; o que nao cabe fica
                    {
                        if (!Slot(origem)) return false;
                        var tudo = inv[origem];
                        if (tudo.Vazio) return false;
                        // Guarda returns what did not fit; the chest slot keeps that remainder or
                        // is cleared.
                        int resto = p.Mochila.Guarda(tudo.Tipo, tudo.Sub, tudo.Qtd);
                        inv[origem] = resto > 0 ? ItemPilha.De(tudo.Tipo, tudo.Sub, resto) : default;
                        return true;
                    }
                    default: return false;
                }
            }

            case TipoPedido.Fabricar:
                // A = a receita a fabricar.
                return Oficina.Fabricar(p, pd.A);

            case TipoPedido.Evoluir:
                // A selects the kind: 0 attribute, 1 skill, 2 learn an active spell, 3 equip one.
                if (pd.A == 0) return Ficha.Distribui(p, pd.B);       // atributo: A=0,B=atributo
                if (pd.A == 2)
                {
                    // Aprende a magia ativa B.
                    if (!Enums.Vale<Ativa>(pd.B)) return false;
                    return Ativas.Aprender(p, (Ativa)pd.B);
                }
                if (pd.A == 3)
                {
                    // Equipa magia ativa: slot = B/64 (0..2), id = B%64.
                    int slot = pd.B / 64, id = pd.B % 64;
                    if (slot < 0 || slot > 2) return false;
                    if (!Enums.Vale<Ativa>(id)) return false;
                    Ativas.Prender(p, slot, (Ativa)id);
                    return true;
                }
                if (pd.A == 1)                                        // habilidade: A=1,B=idHab
                { if (!Enums.Vale<Hab>(pd.B)) return false; return Habilidades.Comprar(p, (Hab)pd.B); }
                return false;

            case TipoPedido.RecadoEntregar:
                return Recados.Entrega(p, pd.A);                      // A = index do recado

            case TipoPedido.ViagemAceitar:
                // O tesouro nasce perto do ponto pedido: tem que estar ao alcance.
                if (!AoAlcance(p, pd.Onde)) return false;
                return Viagens.Aceita(w, p, pd.A, pd.Onde);

            case TipoPedido.ViagemEntregar:
                if (IlhaDoPortoPerto(w, p) == null) return false;     // entrega no porto
                return Viagens.Entrega(p, out _, out porque);

            case TipoPedido.CacadaAceitar:
                // O alvo e a coordenada da fauna: tem que estar ao alcance dele.
                if (!AoAlcance(p, pd.Onde)) return false;
                return Cacadas.Aceita(w, p, pd.A, pd.Onde);

            case TipoPedido.SeguroContratar:
            {
                var port = IlhaDoPortoPerto(w, p)?.Porto;
                if (port == null) return false;
                return Seguros.Contrata(w, p, port, out porque);
            }

            case TipoPedido.CargaPegar:
            {
                // Pega o tesouro no chao mais perto do ponto (2,5 m), so pra quem nao carrega nada.
                if (p.Carregando) return false;
                // Uses full 3D distance, unlike harvesting, and only Tesouro items count.
                int melhor = -1; float melhorD = 2.5f * 2.5f;
                for (int i = 0; i < w.NoChao.Count; i++)
                {
                    var it = w.NoChao[i];
                    if (it.Tipo != TipoItem.Tesouro) continue;
                    float dx = it.Pos.X - pd.Onde.X, dy = it.Pos.Y - pd.Onde.Y, dz = it.Pos.Z - pd.Onde.Z;
                    float d2 = dx * dx + dy * dy + dz * dz;
                    if (d2 < melhorD) { melhorD = d2; melhor = i; }
                }
                if (melhor < 0) return false;
                return Carga.PegaDoChao(w, p, melhor);
            }

            case TipoPedido.CargaLargar:
            {
                if (!p.Carregando) return false;
                // Larga em cima do convés quando da; senao no chao.
                var barco = w.Ship;
                // When the ship refuses the drop, this falls through to the ground path.
                if (barco != null && Carga.LargaNoNavio(w, p, barco)) return true;
                // Ferramenta de construir e mesa nao vao pro chao se o ponto cai dentro do convés.
                var navio = w.Ship;
                bool noNavio = navio != null &&
                    (p.CarregaTipo == TipoItem.Bau || p.CarregaTipo == TipoItem.Bancada || p.CarregaTipo == TipoItem.Mesa);
                if (noNavio)
                {
                    // For a pure rotation the transpose is its inverse, so this maps the drop
                    // point into ship-local space.
                    var local = Vector3.Transform(Carga.PontoDeLargar(p) - navio.Position, Matrix4x4.Transpose(navio.Rot));
                    // These items are refused rather than dropped when the point falls inside the
                    // deck footprint.
                    if (MathF.Abs(local.X) <= navio.HalfWid && MathF.Abs(local.Z) <= navio.HalfLen)
                    {
                        porque = "NAO CABE NESSE PEDACO DO CONVES";
                        return false;
                    }
                }
                Carga.LargaNoChao(w, p);
                return true;
            }

            case TipoPedido.ResgataNaufrago:
            {
                // Tem que estar na ilha ou perto dela.
                Island? ilha = null;
                foreach (var il in w.Islands)
                {
                    float dx = il.Center.X - p.Position.X, dz = il.Center.Z - p.Position.Z;
                    float lim = il.Radius + 60f;
                    // Horizontal, within 60 m beyond the island radius; the first match in list
                    // order wins.
                    if (dx * dx + dz * dz < lim * lim) { ilha = il; break; }
                }
                if (ilha == null) { porque = "SEM ILHA AQUI"; return false; }
                return Naufragos.Resgata(p, ilha, out porque);
            }

            case TipoPedido.Trapaca:
                // So onde o mundo libera trapaca.
                if (!w.TrapacaLiberada) { porque = "NESTE MAR NAO"; return false; }
                return Trapacas.Aplica(w, p, in pd, out porque);

            case TipoPedido.Respec:
                // Atributos: A=0. Habilidades: o resto.
                if (pd.A == 0)
                {
                    if (Treinador.RedistribuiAtributos(p)) return true;
                    // On failure the reason is fetched separately.
                    Treinador.PodeAtributos(p, out porque);
                    return false;
                }
                if (Treinador.EsqueceHabilidades(p)) return true;
                Treinador.PodeHabilidades(p, out porque);
                return false;

            case TipoPedido.BalaDoCanhao:
            {
                // A=TipoBala, B=idx posicional do canhao no barco.
                var barco = w.Ship;
                if (barco == null) { porque = "SEM NAVIO"; return false; }
                if (pd.B < 0 || pd.B >= barco.Cannons.Length) return false;
                if (!Enums.Vale<TipoBala>(pd.A)) return false;
                // A was validated as a TipoBala, so storing it as a byte keeps the value.
                barco.Cannons[pd.B].Bala = (byte)pd.A;
                return true;
            }

            case TipoPedido.Comer:
                // A = o tipo da comida (TipoComida).
                return Comidas.Come(p, pd.A, out porque);

            case TipoPedido.EntradaPagar:
                if (!Enums.Vale<Faccao>(pd.A)) return false;
                // Only the port check is needed; the faction is validated before the byte cast.
                if (IlhaDoPortoPerto(w, p) == null) return false;         // paga no porto, cara a cara
                return Viagens.PagaEntrada(p, (Faccao)(byte)pd.A, out porque);

            default: return false;
        }
    }

    /// <summary>
    /// Validates before callers cast to byte, so values above 255 cannot wrap into a valid item.
    /// </summary>
    static bool EhItem(int v) => Enums.Vale<TipoItem>(v);
    /// <summary>
    /// The same 0..23 bound is used for backpack and chest slots.
    /// </summary>
    static bool Slot(int i) => i >= 0 && i < 24;

    /// <summary>So mexe no mundo perto do corpo: 6 m no plano e menos de 6 m de altura.</summary>
    static bool AoAlcance(PlayerState p, Vector3 onde)
    {
        float dx = onde.X - p.Position.X, dz = onde.Z - p.Position.Z;
        // Horizontal reach is inclusive at 6 m; the height gap must be strictly under 6 m.
        return dx * dx + dz * dz <= Alcance * Alcance && System.MathF.Abs(onde.Y - p.Position.Y) < 6f;
    }

    static bool PertoDoRombo(ShipState sh, PlayerState p, int rombo)
    {
        var centro = Casco.RomboNoMundo(sh, rombo);
        // Full 3D distance, at most 2.2 m.
        return Vector3.DistanceSquared(centro, p.Position) <= 2.2f * 2.2f;
    }

    /// <summary>A ilha do porto em que o jogador esta — null se nenhuma.</summary>
    internal static Island? IlhaDoPortoPerto(SimWorld w, PlayerState p)
    {
        foreach (var il in w.Islands)
        {
            var port = il.Porto;
            if (port == null) continue;
            float dx = port.Centro.X - p.Position.X, dz = port.Centro.Z - p.Position.Z;
            // Ports are tried in island list order; the first in range wins.
            float lim = port.RaioUrbano + 40f;        // ao alcance perto da divisa
            if (dx * dx + dz * dz <= lim * lim) return il;
        }
        return null;
    }

    static Island? IlhaEm(SimWorld w, Vector3 onde)
    {
        foreach (var il in w.Islands)
        {
            float dx = onde.X - il.Center.X, dz = onde.Z - il.Center.Z;
            // Allows 40 m beyond the island radius, less than the 60 m used for rescuing
            // castaways.
            float lim = il.Radius + 40f;
            if (dx * dx + dz * dz <= lim * lim) return il;
        }
        return null;
    }
}
