using DeltaMasterApp.Core.Pgk.Extensions;
using Microsoft.Extensions.Logging;
using SQLite;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage
{
    /// <summary>
    /// Encapsulates a SQLite3 transaction
    /// </summary>
    public class Transaction
    {
        /// <summary>
        /// Every step is logged at Debug level under the offline storage scope, so the transaction
        /// lifecycle can be traced.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Creates a transaction for the specified connection and logger and
        /// immediately begins the transaction.
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="logService">Logger</param>
        public Transaction(SQLiteConnection connection, ILogger logService)
        {
            Connection = connection;
            _logger = logService;

            // The log entry is written before BeginTransaction, so it appears even when beginning
            // fails.
            _logger.Log(LogLevel.Debug, Pelmerel.Mobile.DeltaMaster.Core.Diagnostics.LogScopes.OfflineStorageDB, "Begin transaction");
            // The transaction is already open once the constructor returns, so callers must end it
            // with Commit or Rollback on this connection.
            Connection.BeginTransaction();
        }

        /// <summary>
        /// Connection for this transaction
        /// </summary>
        public SQLiteConnection Connection { get; }

        /// <summary>
        /// Aborts the transaction
        /// </summary>
        public void Rollback()
        {
            // Logged before the call, so a failing rollback still leaves a trace.
            _logger.Log(LogLevel.Debug, Pelmerel.Mobile.DeltaMaster.Core.Diagnostics.LogScopes.OfflineStorageDB, "Rollback");
            Connection.Rollback();
        }

        /// <summary>
        /// Commits the transaction
        /// </summary>
        public void Commit()
        {
            // Logged before the call, so the entry does not prove that the commit succeeded.
            _logger.Log(LogLevel.Debug, Pelmerel.Mobile.DeltaMaster.Core.Diagnostics.LogScopes.OfflineStorageDB, "Commit");
            Connection.Commit();
        }
    }
}
