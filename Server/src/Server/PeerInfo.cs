namespace Server;

/// <summary>
/// Metadados por conexão.
/// </summary>
public sealed class PeerInfo
{
    /// <summary>
    /// Stays 0 until set, the same value Db uses for failure.
    /// </summary>
    public long AccountId;
    public string Username = "";
    public int? PlayerId;
}
