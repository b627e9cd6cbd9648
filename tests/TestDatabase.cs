using System;
using System.IO;
using Gartetix.GartetixX.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gartetix.GartetixX.EmailX.Tests
{
    /// <summary>
    /// A new database made from Schema.sql, named as the host names it, with a host's default rights.
    /// </summary>
    public static class TestDatabase
    {
        public static readonly CurrentUserEnvironment Environment = new CurrentUserEnvironment();

        public static Entities Create(string aSeedSql = "")
        {
            CurrentState.DatabaseFile = Path.Combine(Path.GetTempPath(), "emailx-" + Guid.NewGuid().ToString("N") + ".db");
            RightsManager.UserEnvironment = Environment;
            RightsManager.CurrentApplicationFamily = GartetixApplicationFamily.GarteTix;
            RightsManager.OutlookEnabledByHosting = true;
            RightsManager.IsWebRemoteUser = false;
            RightsManager.CurrentUserSettings = "{\"EmailClient\": \"Outlook\", \"GWusr\": \"tester\"}";
            Entities lContext = CurrentState.GetDefaultEntities();
            lContext.Database.ExecuteSqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql")) + aSeedSql);
            return lContext;
        }

        public static string NewFolder()
        {
            string lFolder = Path.Combine(Path.GetTempPath(), "emailx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lFolder);
            return lFolder;
        }
    }
}
