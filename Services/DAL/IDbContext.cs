using Microsoft.Data.Sqlite;

namespace Intuit.FenriVex.QBOWinClient.DAL
{
    /// <summary>
    /// The local database the repositories read and write.
    /// </summary>
    public interface IDbContext
    {
        /// <summary>
        /// Gives a new open connection; the caller disposes it.
        /// </summary>
        SqliteConnection OpenConnection();
    }
}
