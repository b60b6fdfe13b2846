// Ponto de entrada do servidor.
class Program
{
    /// <summary>
    /// All startup work, including argument handling, happens in Servidor.Roda.
    /// </summary>
    static void Main(string[] args) => Server.Servidor.Roda(args);
}
