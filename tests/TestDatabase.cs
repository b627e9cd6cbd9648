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

        /// <summary>
        /// Project PRJ with the collection COL (its setting prints aRange) and the reports 9, 10, 11, 12 and 13
        /// (ids 1, 2, 5, 3 and 4); report 12 has a meeting date and report 11 as its predecessor.
        /// </summary>
        public static string Collection(PrintAttachmentRangeForPrint aRange, string aDocumentPath = "/tmp/Minutes")
        {
            return $@"
                INSERT INTO Projects VALUES (1, 'PRJ', 0);
                INSERT INTO Folders VALUES (1, 1);
                INSERT INTO ReportCollections VALUES (1, 1, 'COL', '{aDocumentPath}', '{{CollectionShort}}-{{ReportCode}}', 'Minutes {{ReportCode}}', 'Agenda {{ReportCode}}');
                INSERT INTO ReportCollectionSettings VALUES (1, {(int)aRange});
                INSERT INTO Reports VALUES (1, '9', 'Nine', NULL, 1, NULL), (2, '10', 'Ten', NULL, 1, 1), (3, '12', 'Twelve', '2026-12-01 10:00:00', 1, 5),
                    (4, '13', 'Thirteen', NULL, 1, 3), (5, '11', 'Eleven', NULL, 1, 2);";
        }

        /// <summary>
        /// Documents on disk named d{id}.pdf, one for each (document id, item id).
        /// </summary>
        public static string Documents(params int[] aDocumentAndItemIds)
        {
            string lSql = "";
            for (int i = 0; i < aDocumentAndItemIds.Length; i += 2)
            {
                lSql += $"INSERT INTO ReportItemDocuments VALUES ({aDocumentAndItemIds[i]}, {aDocumentAndItemIds[i + 1]}, NULL, 0, 0, '/tmp/d{aDocumentAndItemIds[i]}.pdf', 'd{aDocumentAndItemIds[i]}.pdf', 'D{aDocumentAndItemIds[i]}', 0, NULL);";
            }
            return lSql;
        }

        public static string NewFolder()
        {
            string lFolder = Path.Combine(Path.GetTempPath(), "emailx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(lFolder);
            return lFolder;
        }
    }
}
