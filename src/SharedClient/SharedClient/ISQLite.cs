namespace SharedClient
{
    /// <summary>
    /// Supplies the SQLite.Net connection; nothing here states who owns or disposes it.
    /// </summary>
    public interface ISQLite
    {
        SQLite.Net.SQLiteConnection GetConnection();
    }
}
