using Microsoft.Data.Sqlite;

namespace Intuit.FenriVex.QBOWinClient.DAL
{
    /// <summary>
    /// SQLite database named by a connection string such as "DataSource=&lt;path&gt;". A connection is
    /// opened per operation, so the services can be used from several threads.
    /// </summary>
    public class QbContext : IDbContext
    {
        private readonly string connectionString;

        public QbContext(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public SqliteConnection OpenConnection()
        {
            SqliteConnection connection = new SqliteConnection(connectionString);
            connection.Open();
            return connection;
        }
    }
}
