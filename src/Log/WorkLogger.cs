using System.Collections.Generic;
using Gartetix.GartetixX.Data;

namespace Gartetix.GartetixX.Log
{
    public enum WorkLogModule
    {
        SendEmail = 0
    }

    public enum WorkLogMethod
    {
        Get = 0
    }

    /// <summary>
    /// The log of what users did: entries are collected first and then stored together.
    /// </summary>
    public class WorkLogger
    {
        public static WorkLogger Instance { get; } = new WorkLogger();

        private readonly List<WorkLog> _bulk = new List<WorkLog>();

        public void LogBulkAppend(WorkLogModule aModule, WorkLogMethod aMethod, string aText)
        {
            lock (_bulk)
            {
                _bulk.Add(new WorkLog { Module = (int)aModule, Method = (int)aMethod, Text = aText });
            }
        }

        /// <summary>
        /// Stores the collected entries in the database and starts a new collection.
        /// </summary>
        public void LogBulkCommit(CurrentUserEnvironment aEnvironment, Entities aContext)
        {
            lock (_bulk)
            {
                if (_bulk.Count == 0)
                    return;
                aContext.WorkLogs.AddRange(_bulk);
                aContext.SaveChanges();
                _bulk.Clear();
            }
        }
    }
}
