using System.Numerics;

namespace GameSim;

/// <summary>Resgatar o NÁUFRAGO de uma ilhota: paga moedas, sobe a reputação com uma facção e tira o
/// náufrago da ilha.</summary>
public static class Naufragos
{
    /// <summary>A RECOMPENSA do resgate, fixa por ilha: sorteada pela semente dela e pelo nível da zona.</summary>
    public static (int Moedas, Faccao Org, int Rep) Recompensa(Island ilha)
    {
        // The same seed always gives the same reward; coins are drawn before the faction.
        var rng = new Rng(ilha.Seed ^ 1958);
        int zona = Mundo.NivelEm(ilha.Center.X, ilha.Center.Z);
        // Coins are 60 + 3 × zone + 0..39, so zone 10 gives 90 to 129.
        return (60 + zona * 3 + (int)(rng.Next() % 40), (Faccao)(rng.Next() % 5), 2);
    }
    /// <summary>O JOGADOR salva o náufrago: as moedas caem, a reputação com a facção sobe e o náufrago
    /// sai da ilha. Cada ilha só pode ser resgatada uma vez.</summary>
    public static bool Resgata(PlayerState p, Island ilha, out string porque)
    {
        // as sementes das ilhas já resgatadas
        if (p.NaufragosSalvos.Contains(ilha.Seed)) { porque = "JA FOI RESGATADO"; return false; }
        var (moedas, org, rep) = Recompensa(ilha);
        p.Moedas += moedas;
        // Reputacao is indexed by faction, 0 to 4.
        p.Reputacao[(int)org] += rep;
        p.NaufragosSalvos.Add(ilha.Seed);
        // Removes every castaway on the island.
        ilha.NpcsSoltos.RemoveAll(n => n.Papel == Papel.Naufrago);
        porque = $"RESGATADO: +{moedas} MOEDAS E +{rep} DE NOME COM {Faccoes.Nome(org)}";
        return true;
    }
}
