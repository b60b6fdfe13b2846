using Microsoft.Data.Sqlite;
using System.Security.Cryptography;

namespace Server;

// Banco SQLite: armazenamento de contas.
public static class Db
{
    /// <summary>
    /// Empty until Init runs, so Init must be called before any other method here.
    /// </summary>
    static string _cs = "";

    public static void Init(string path)
    {
        _cs = "Data Source=" + path;
        // WAL: escreve em arquivo separado, não bloqueia leitura, mais rápido.
        Exec("PRAGMA journal_mode=WAL;");
        // datetime('now') grava SEMPRE em UTC (independe do fuso de quem grava).
        Exec(@"CREATE TABLE IF NOT EXISTS accounts (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    username TEXT UNIQUE COLLATE NOCASE NOT NULL,
    pass_hash TEXT NOT NULL,
    salt TEXT NOT NULL,
    created_at TEXT NOT NULL DEFAULT (datetime('now')),
    wins INTEGER NOT NULL DEFAULT 0,
    losses INTEGER NOT NULL DEFAULT 0,
    tds INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS loadouts (
    account_id INTEGER PRIMARY KEY REFERENCES accounts(id),
    w1 INTEGER NOT NULL, w2 INTEGER NOT NULL, w3 INTEGER NOT NULL,
    skill INTEGER NOT NULL
);");
        Exec(@"CREATE TABLE IF NOT EXISTS fichas (
    account_id INTEGER NOT NULL REFERENCES accounts(id),
    mundo INTEGER NOT NULL,
    corpo TEXT NOT NULL,
    atualizada_em TEXT NOT NULL DEFAULT (datetime('now')),
    PRIMARY KEY (account_id, mundo)
);
CREATE TABLE IF NOT EXISTS mundos (
    mundo INTEGER PRIMARY KEY,
    livro TEXT NOT NULL,
    atualizado_em TEXT NOT NULL DEFAULT (datetime('now'))
);");
    }

    /// <summary>
    /// Each call opens its own connection, so no transaction ever spans two calls.
    /// </summary>
    static SqliteConnection Open()
    {
        var c = new SqliteConnection(_cs);
        c.Open();
        return c;
    }

    static void Exec(string sql, params (string name, object value)[] args)
    {
        using var c = Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (name, value) in args)
            cmd.Parameters.AddWithValue(name, value);
        cmd.ExecuteNonQuery();
    }

    static string? Escalar(string sql, params (string name, object value)[] args)
    {
        using var c = Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (name, value) in args)
            cmd.Parameters.AddWithValue(name, value);
        // Gives null when no row matches, which callers read as "nothing saved".
        return cmd.ExecuteScalar() as string;
    }

    // "Conta criada pelo nome": não exige senha. O nome é tratado como
    // case-insensitive e sem espaços nas pontas. Se já existe uma conta sem
    // senha com esse nome, devolve o id dela; se o nome é de uma conta com
    // senha, devolve 0; se não existe, cria a conta e devolve o id novo.
    public static long ContaPeloNome(string nome)
    {
        nome = nome.Trim();
        using var c = Open();
        using (var cmd = c.CreateCommand())
        {
            // The column's COLLATE NOCASE makes this match ignore case, but SQLite folds only
            // ASCII letters.
            cmd.CommandText = "SELECT id, pass_hash FROM accounts WHERE username=$u";
            cmd.Parameters.AddWithValue("$u", nome);
            using var r = cmd.ExecuteReader();
            if (r.Read())
            {
                // Conta com senha só entra pelo Login.
                if (r.GetString(1).Length != 0) return 0;
                return r.GetInt64(0);
            }
        }
        // Conta nova sem senha: pass_hash/salt vazios sinalizam isso.
        using var ins = c.CreateCommand();
        // last_insert_rowid() is per connection, so it must run on the same connection as the
        // INSERT. ExecuteScalar returns the SELECT's value because the INSERT yields no rows.
        ins.CommandText = "INSERT INTO accounts (username, pass_hash, salt) VALUES ($u, '', '');\nSELECT last_insert_rowid();";
        ins.Parameters.AddWithValue("$u", nome);
        return (long)(ins.ExecuteScalar() ?? 0L);
    }

    // PBKDF2: torna senha quebrada por força bruta MUITO mais lenta.
    static string Hash(string pass, byte[] salt) =>
        Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(pass, salt, 100000, HashAlgorithmName.SHA256, 32));

    // Devolve (contaId>0 ok / 0 erro, mensagem de erro).
    public static (long accountId, string? erro) Register(string user, string pass)
    {
        user = user.Trim();
        int len = user.Length;
        // Length is counted in UTF-16 chars after trimming.
        if (len < 3 || len > 16) return (0, "usuario: 3-16 caracteres");
        if (pass.Length < 4) return (0, "senha: minimo 4 caracteres");

        // A fresh 16-byte salt per account, stored as 32 hex chars. The hash is 32 bytes, stored
        // as 64 hex chars.
        var salt = RandomNumberGenerator.GetBytes(16);
        try
        {
            using var c = Open();
            using var ins = c.CreateCommand();
            ins.CommandText = @"INSERT INTO accounts (username, pass_hash, salt)
VALUES ($u, $h, $s) RETURNING id;";
            ins.Parameters.AddWithValue("$u", user);
            ins.Parameters.AddWithValue("$h", Hash(pass, salt));
            ins.Parameters.AddWithValue("$s", Convert.ToHexString(salt));
            return ((long)ins.ExecuteScalar()!, null);
        }
        catch (SqliteException e) when (e.SqliteErrorCode == 19) // UNIQUE
        {
            return (0, "usuario ja existe");
        }
    }

    // Devolve (contaId>0 ok / 0 erro, mensagem de erro).
    public static (long accountId, string? erro) Login(string user, string pass)
    {
        using var c = Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT id, pass_hash, salt FROM accounts WHERE username = $u";
        cmd.Parameters.AddWithValue("$u", user.Trim());
        using var r = cmd.ExecuteReader();
        if (!r.Read()) return (0, "usuario nao existe");
        // The stored salt must be used so the same password gives the same hash. FixedTimeEquals
        // returns false if the lengths differ.
        var salt = Convert.FromHexString(r.GetString(2));
        // Comparação de tempo constante: não vaza por quanto tempo leva
        // até bater o erro (o .Equals normal para no 1º byte diferente).
        bool ok = CryptographicOperations.FixedTimeEquals(
            Convert.FromHexString(Hash(pass, salt)),
            Convert.FromHexString(r.GetString(1)));
        if (!ok) return (0, "senha errada");
        return (r.GetInt64(0), null);
    }

    public static byte[] GetLoadout(long accountId)
    {
        using var c = Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT w1, w2, w3, skill FROM loadouts WHERE account_id = $a";
        cmd.Parameters.AddWithValue("$a", accountId);
        using var r = cmd.ExecuteReader();
        // Default loadout when none is saved, in w1, w2, w3, skill order.
        if (!r.Read()) return new byte[] { 0, 4, 6, 0 };
        // Values were saved from bytes, so the casts keep 0..255.
        return new byte[] { (byte)r.GetInt32(0), (byte)r.GetInt32(1),
                            (byte)r.GetInt32(2), (byte)r.GetInt32(3) };
    }

    // ----- FICHA INDIVIDUAL -----
    //
    // O servidor é só um depósito opaco pra isso — não interpreta o conteúdo.
    // Uma linha por conta × mundo, atualizada a cada gravação.

    public static string? LeFicha(long accountId, int mundo)
    {
        return Escalar("SELECT corpo FROM fichas WHERE account_id=$a AND mundo=$m",
            ("$a", accountId), ("$m", mundo));
    }

    public static void GravaFicha(long accountId, int mundo, string corpo)
    {
        // Upsert keeps one row per account and world. The timestamp is refreshed on both insert
        // and update.
        Exec(@"INSERT INTO fichas (account_id, mundo, corpo, atualizada_em)
VALUES ($a, $m, $c, datetime('now'))
ON CONFLICT(account_id, mundo) DO UPDATE
  SET corpo = $c, atualizada_em = datetime('now');",
            ("$a", accountId), ("$m", mundo), ("$c", corpo));
    }

    // ----- LIVRO DE REGRAS POR MUNDO -----

    public static string? LeLivro(int mundo)
    {
        return Escalar("SELECT livro FROM mundos WHERE mundo=$m", ("$m", mundo));
    }

    public static void GravaLivro(int mundo, string livro)
    {
        // Same upsert pattern: one rulebook row per world, replaced whole on each save.
        Exec(@"INSERT INTO mundos (mundo, livro, atualizado_em)
VALUES ($m, $l, datetime('now'))
ON CONFLICT(mundo) DO UPDATE
  SET livro = $l, atualizado_em = datetime('now');",
            ("$m", mundo), ("$l", livro));
    }

    public static void SaveLoadout(long accountId, byte w1, byte w2, byte w3, byte skill)
    {
        Exec(@"INSERT INTO loadouts (account_id, w1, w2, w3, skill)
VALUES ($a, $1, $2, $3, $s)
ON CONFLICT(account_id) DO UPDATE
    SET w1 = $1, w2 = $2, w3 = $3, skill = $s;",
            ("$a", accountId), ("$1", w1), ("$2", w2), ("$3", w3), ("$s", skill));
    }

    /// <summary>
    /// An unknown account gives zeros, the same as a new account.
    /// </summary>
    public static (int wins, int losses, int tds) GetStats(long accountId)
    {
        using var c = Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT wins, losses, tds FROM accounts WHERE id = $a";
        cmd.Parameters.AddWithValue("$a", accountId);
        using var r = cmd.ExecuteReader();
        return r.Read() ? (r.GetInt32(0), r.GetInt32(1), r.GetInt32(2)) : (0, 0, 0);
    }

    /// <summary>
    /// A call that is not a win counts as a loss. tds is added either way. An id with no row
    /// changes nothing and raises no error.
    /// </summary>
    public static void AddResult(long accountId, bool win, int tds)
    {
        Exec(@"UPDATE accounts SET
    wins = wins + $w, losses = losses + $l, tds = tds + $t
WHERE id = $a;",
            ("$a", accountId), ("$w", win ? 1 : 0), ("$l", win ? 0 : 1),
            ("$t", tds));
    }
}
