using System.Numerics;

namespace GameSim;

/// <summary>O catálogo de ilhotas, lido do arquivo texto (uma por linha).</summary>
public static class IslandCatalog
{
    /// <summary>Lê o arquivo texto. Linhas com menos de quatro campos ou iniciadas em "#" são puladas.
    /// Cada linha válida cria uma ilha povoada (`PapelDaIlha.Povoada`).</summary>
    public static List<Island> Load(string caminho)
    {
        var ilhas = new List<Island>();
        // A missing file gives an empty list, not an exception.
        if (!File.Exists(caminho)) return ilhas;
        foreach (string l in File.ReadAllLines(caminho))
        {
            var c = l.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A line whose seed is not an integer is skipped. A malformed coordinate or radius
            // makes float.Parse throw instead, ending the whole load.
            if (c.Length >= 4 && !l.StartsWith('#') && int.TryParse(c[0], out int seed))
                ilhas.Add(new Island(seed,
                    new Vector3(float.Parse(c[1]), 0f, float.Parse(c[2])),
                    (int)float.Parse(c[3]), PapelDaIlha.Povoada, sementeDoMundo: 0));
        }
        return ilhas;
    }

    /// <summary>Acrescenta uma ilha ao arquivo (`semente CX CZ R`), criando a pasta se faltar.</summary>
    public static void Append(string caminho, Island ilha)
    {
        string? dir = Path.GetDirectoryName(caminho);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        // Fields go out in the order Load reads them back: seed, X, Z, radius. Coordinates are
        // rounded to two decimals.
        File.AppendAllText(caminho, $"{ilha.Seed} {ilha.Center.X:0.##} {ilha.Center.Z:0.##} {ilha.R}\n");
    }
}
