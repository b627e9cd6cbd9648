/*
 * Keeps sets of ints in the SearchValues table under a Guid, using raw commands on the given
 * connection. InsertData writes one row per id, and DeleteData removes every row of the Guid. Both
 * go through RunOnConnection, which opens a closed connection and then restores its state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// A list of ids kept in the database under a Guid, so that queries can join against it.
    /// </summary>
    public class SearchValue
    {
        public Guid Guid { get; set; }
        public int IntValue { get; set; }

        public static void InsertData(Guid aGuid, IEnumerable<int> aIds, DbConnection aConnection)
        {
            // OR IGNORE skips a row that would break a constraint instead of failing, so a
            // repeated id such as 4 in [4, 4, 9] does not stop the loop.
            RunOnConnection(aConnection, "INSERT OR IGNORE INTO SearchValues (Guid, IntValue) VALUES (@guid, @value)", aGuid, aIds);
        }

        public static void DeleteData(Guid aGuid, DbConnection aConnection)
        {
            RunOnConnection(aConnection, "DELETE FROM SearchValues WHERE Guid = @guid", aGuid, null);
        }

        /// <summary>
        /// Runs the command once, or once per id; a closed connection is opened and closed again.
        /// </summary>
        private static void RunOnConnection(DbConnection aConnection, string aSql, Guid aGuid, IEnumerable<int> aIds)
        {
            // A connection that is already open, such as one the context is using, stays open
            // afterwards.
            bool lWasClosed = aConnection.State != ConnectionState.Open;
            if (lWasClosed)
                aConnection.Open();
            try
            {
                using (DbCommand lCommand = aConnection.CreateCommand())
                {
                    lCommand.CommandText = aSql;
                    DbParameter lGuid = lCommand.CreateParameter();
                    lGuid.ParameterName = "@guid";
                    lGuid.Value = aGuid;
                    lCommand.Parameters.Add(lGuid);
                    // A null id list means the statement runs once with only the Guid.
                    if (aIds == null)
                    {
                        lCommand.ExecuteNonQuery();
                        return;
                    }
                    DbParameter lValue = lCommand.CreateParameter();
                    lValue.ParameterName = "@value";
                    // One command is reused, and only the value changes per id, so an empty list
                    // runs nothing.
                    lCommand.Parameters.Add(lValue);
                    foreach (int lId in aIds)
                    {
                        lValue.Value = lId;
                        lCommand.ExecuteNonQuery();
                    }
                }
            }
            finally
            {
                // The connection is closed here even when a command throws.
                if (lWasClosed)
                    aConnection.Close();
            }
        }
    }
}
