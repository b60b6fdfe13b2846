namespace GameSim;

// A aljava: as flechas que o jogador carrega sem ocupar a mochila grande. Ela não guarda nada;
// olha a mochila. O cliente pergunta qual é a flecha em uso, quantas sobram e de que metal é, e
// desenha, monta e atira a partir disso.
//
// Os 7 materiais que viram flecha (CONSTRUCAO 1.6).
public static class Aljava
{
    // 20 flechas (CONSTRUCAO_E_MURO 12.7).
    public const int FlechasPorMacoMetal = 20;

    // Índice do sub do item -> o minério. 0 é a flecha crua (madeira e pedra) que existe desde o
    // começo; 1..7 são as metálicas.
    public static Minerio Material(int sub) => sub switch
    {
        1 => Minerio.Cobre,
        2 => Minerio.Ferro,
        3 => Minerio.Prata,
        4 => Minerio.Ouro,
        5 => Minerio.Mitral,
        6 => Minerio.Adamante,
        7 => Minerio.FerroFrio,
        _ => Minerio.Nenhum,
    };

    // O nome de uma flecha pelo metal da ponta: FLECHAS DE COBRE. A crua é FLECHAS COMUNS.
    public static string Nome(Minerio material) =>
        material == Minerio.Nenhum ? "FLECHAS COMUNS" : "FLECHAS DE " + Minerios.Nome(material);

    // A sigla de três letras na aljava.
    public static string Sigla(Minerio material) => material switch
    {
        Minerio.Cobre => "COB",
        Minerio.Ferro => "FER",
        Minerio.Prata => "PRA",
        Minerio.Ouro => "OUR",
        Minerio.Mitral => "MIT",
        Minerio.Adamante => "ADA",
        Minerio.FerroFrio => "FRI",
        _ => "COM",
    };

    // O multiplicador de dano de cada ponta sobre a flecha comum.
    public static float MultDano(Minerio material) => material switch
    {
        Minerio.Cobre => 1.1f,
        Minerio.Ferro => 1.2f,
        Minerio.Prata => 1.3f,
        Minerio.Ouro => 1.35f,
        Minerio.Mitral => 1.5f,
        Minerio.FerroFrio => 1.65f,
        Minerio.Adamante => 1.85f,
        _ => 1f,
    };

    // O lingote que vira o fuste e a pluma de cada metal.
    public static TipoRecurso Lingote(Minerio material) => material switch
    {
        Minerio.Cobre => TipoRecurso.LingoteCobre,
        Minerio.Ferro => TipoRecurso.LingoteFerro,
        Minerio.Prata => TipoRecurso.LingotePrata,
        Minerio.Ouro => TipoRecurso.LingoteOuro,
        Minerio.Mitral => TipoRecurso.LingoteMitral,
        Minerio.FerroFrio => TipoRecurso.LingoteFerroFrio,
        Minerio.Adamante => TipoRecurso.LingoteAdamante,
        _ => TipoRecurso.Nenhum,
    };

    // A cor da ponta: o tom da pedra do minério.
    public static (byte R, byte G, byte B) Cor(Minerio material) => material switch
    {
        Minerio.Cobre => (198, 118, 62),
        Minerio.Ferro => (176, 180, 190),
        Minerio.Prata => (222, 226, 236),
        Minerio.Ouro => (234, 186, 62),
        Minerio.Mitral => (178, 232, 246),
        Minerio.FerroFrio => (150, 186, 214),
        Minerio.Adamante => (120, 116, 150),
        _ => (198, 204, 216),
    };

    /// <summary>
    /// Valid subs are 0 to 7, the same range Material maps. Any other value in FlechaEquipada, such
    /// as -1, counts as no arrow chosen.
    /// </summary>
    public static bool SubValido(int sub) => sub >= 0 && sub <= 7;

    // O jogador escolhe uma flecha: o slot da mochila que traz o item. Não mexe de onde ela estava:
    // a aljava não guarda nada. True se o slot é uma flecha.
    public static bool Equipa(PlayerState jogador, int slot)
    {
        // Only the first 24 slots can hold the chosen arrow, and nothing can be chosen while
        // Carregando is set.
        if (slot < 0 || slot >= 24 || jogador.Carregando)
        {
            return false;
        }
        ItemPilha item = jogador.Mochila[slot];
        if (item.Vazio || item.Tipo != TipoItem.Flecha || !SubValido(item.Sub))
        {
            return false;
        }
        // Only the sub is kept, not the slot. Every read looks the slot up again by type and sub,
        // so moving the stack inside the backpack keeps the choice.
        jogador.FlechaEquipada = item.Sub;
        return true;
    }

    // Se o jogador ainda não escolheu e carrega alguma flecha, a aljava aponta a primeira que achar
    // na mochila. True quando há uma em uso depois disso.
    public static bool EquipaPrimeira(PlayerState jogador)
    {
        // A valid sub already chosen is kept as is, even when the backpack no longer holds that
        // arrow. The scan below runs only when nothing is chosen.
        if (SubValido(jogador.FlechaEquipada))
        {
            return true;
        }
        // Scans from slot 0 up, so the lowest slot holding an arrow wins.
        for (int slot = 0; slot < 24; slot++)
        {
            if (Equipa(jogador, slot))
            {
                return true;
            }
        }
        return false;
    }

    // O slot da mochila cuja flecha está na aljava, ou -1.
    public static int SlotEmUso(PlayerState jogador)
    {
        // Reading may change FlechaEquipada, since the first arrow found gets chosen here.
        EquipaPrimeira(jogador);
        return SubValido(jogador.FlechaEquipada)
            ? jogador.Mochila.Acha(TipoItem.Flecha, jogador.FlechaEquipada)
            : -1;
    }

    // O metal da flecha em uso.
    public static Minerio MaterialEmUso(PlayerState jogador)
    {
        EquipaPrimeira(jogador);
        return SubValido(jogador.FlechaEquipada) ? Material(jogador.FlechaEquipada) : Minerio.Nenhum;
    }

    // O total de flechas que o jogador carrega em todos os metais.
    public static int Total(Inventario inventario) => inventario.ContaTipo(TipoItem.Flecha);

    // Quantas flechas do metal em uso sobram na mochila: a numeral da aljava.
    public static int QuantidadeEmUso(PlayerState jogador)
    {
        EquipaPrimeira(jogador);
        return SubValido(jogador.FlechaEquipada)
            ? jogador.Mochila.Conta(TipoItem.Flecha, jogador.FlechaEquipada)
            : 0;
    }

    /// <summary>
    /// True only when the chosen arrow's slot is found in the backpack, not merely when a sub is
    /// chosen.
    /// </summary>
    public static bool TemEmUso(PlayerState jogador) => SlotEmUso(jogador) >= 0;

    // Tira uma flecha da flecha em uso, para o disparo. False com a aljava vazia.
    public static bool TiraEmUso(PlayerState jogador, out Minerio material)
    {
        int slot = SlotEmUso(jogador);
        if (slot < 0)
        {
            material = Minerio.Nenhum;
            return false;
        }
        // The material is set before the removal and stays set even when TiraUm returns false.
        material = Material(jogador.FlechaEquipada);
        return jogador.Mochila.TiraUm(slot);
    }

    // Os 7 materiais, do mais comum ao mais raro: a ordem dos ícones em barra e dos controles.
    public static readonly Minerio[] Materiais =
    {
        Minerio.Cobre, Minerio.Ferro, Minerio.Prata, Minerio.Ouro,
        Minerio.Mitral, Minerio.FerroFrio, Minerio.Adamante,
    };
}
