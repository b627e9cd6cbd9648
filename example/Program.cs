/*
 * Sets up a fresh SQLite database with one project, one report collection, a report with two items
 * and their documents, and two mail recipients. It then builds the report's mail model, prints its
 * PDF, copies that PDF, and writes an .eml draft. The static settings in CurrentState and
 * RightsManager are set before any context or model is made, because the later calls read them. A
 * single context, lContext, serves every step.
 */
using System;
using System.IO;
using System.Linq;
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.EmailX;
using Gartetix.GartetixX.Printing;

namespace Gartetix.GartetixX.Example
{
    /// <summary>
    /// The host's part: a database with a small project, then a report's mail model, its PDF and the .eml draft.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] aArgs)
        {
            // The first argument, or "example-output" under the working directory, is made
            // absolute because the path is later written into the collection row.
            string lFolder = Path.GetFullPath(aArgs.Length > 0 ? aArgs[0] : "example-output");
            string lTempFolder = Path.Combine(lFolder, "temp");
            // Creating the temp folder also creates its parent, lFolder, and does nothing if both
            // already exist.
            Directory.CreateDirectory(lTempFolder);
            // This path is inserted as the collection's document path in the seed script below.
            string lMinutes = Path.Combine(lFolder, "PRJ-COL-7");

            CurrentState.DatabaseFile = Path.Combine(lFolder, "minutes.db");
            // File.Delete does not throw for a missing file, and the folder exists by now, so
            // every run starts from an empty database that the schema script then builds.
            File.Delete(CurrentState.DatabaseFile);
            RightsManager.UserEnvironment = new CurrentUserEnvironment();
            RightsManager.CurrentApplicationFamily = GartetixApplicationFamily.GarteTix;
            RightsManager.OutlookEnabledByHosting = true;
            // SettingsManager.GetEmailClientByCurrentUserSetting reads this JSON, and the name
            // "Outlook" converts to EmailClients.Outlook.
            RightsManager.CurrentUserSettings = "{\"EmailClient\": \"Outlook\"}";

            // The context owns its connection, so disposing it closes the database, and lazy
            // loading lets lReport.ReportCollection load on first access.
            using (Entities lContext = CurrentState.GetDefaultEntities())
            {
                // Schema.sql is read from the application's base directory, and the seed rows are
                // appended after it. In the interpolated string, doubled braces become single
                // ones, so the templates hold {ProjectShort}-{CollectionShort}-{ReportCode}, which
                // yields PRJ-COL-7 for this report.
                lContext.Database.ExecuteSqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql")) + $@"
                    INSERT INTO Projects VALUES (1, 'PRJ', 0);
                    INSERT INTO Folders VALUES (1, 1);
                    INSERT INTO ReportCollections VALUES (1, 1, 'COL', '{lMinutes}', '{{ProjectShort}}-{{CollectionShort}}-{{ReportCode}}', 'Minutes {{ReportCode}}: {{ReportSubject}}', NULL);
                    INSERT INTO ReportCollectionSettings VALUES (1, 0);
                    INSERT INTO Reports VALUES (1, '7', 'Site meeting', '2026-12-01 10:00:00', 1, NULL);
                    INSERT INTO ReportItems VALUES (1, 1, 1, NULL, 0, 1, NULL), (2, 1, 1, NULL, 0, 1, NULL);
                    INSERT INTO BinaryDocuments VALUES (1, X'506c616e');
                    INSERT INTO ReportItemDocuments VALUES (1, 1, NULL, 0, 0, NULL, 'photo.jpg', 'D1', 0, NULL), (2, 2, 1, 0, 1, NULL, 'plan.txt', 'D2', 0, NULL);
                    INSERT INTO CompanyProjectDatas VALUES (1, 'ACME');
                    INSERT INTO EmployeeProjectDatas VALUES (1, NULL, 1, 'Ann Smith'), (2, NULL, 1, 'Bob Jones');
                    INSERT INTO EmployeeProjectDataMailAddresses VALUES (1, 1, 'ann@acme.example', 1), (2, 2, 'bob@acme.example', 1);
                    INSERT INTO ParticipantMailingItems VALUES (1, 1, 1, 0, 1), (2, 1, 1, 0, 2);");

                // Single throws unless exactly one report exists, and the script inserts exactly
                // one.
                Report lReport = lContext.Reports.Single();
                EmailReportModel lModel = new EmailReportModel(RightsManager.UserEnvironment, lReport, 1, lContext);
                lModel.EmailAttachmentModelList[0].WillBePrintedInPDF = true;
                lModel.EmailAttachmentModelList[1].WillBeSended = true;
                lModel.SubjectPlainText = EmailEml.CreateStringFromMacro(lReport, lReport.ReportCollection, lModel.SubjectMacroText);
                lModel.HTMLMailtext = "<p>Please find the minutes attached.</p>";
                foreach (EmailAddressModel lRecipient in lModel.EmailAddressModelList)
                    Console.WriteLine($"Recipient: {lRecipient.EmployeeLong} ({lRecipient.CompanyShort}) {lRecipient}");

                string lPdf = EmailController.GenerateProtocolPDFforMail(RightsManager.UserEnvironment, new LicenceCoreData(), lReport, 1, lModel, lContext, lTempFolder, false, out Status_PrintEngine lStatus);
                Console.WriteLine($"PDF ({lStatus}): {lPdf}");
                lModel.IsTemporaryFile = false;
                EmailController.CopyPDFFileToGivenDestination(lModel, lTempFolder);
                Console.WriteLine("PDF copied to: " + lModel.PdfPath + ".pdf");

                // The draft goes to lFolder\draft, and its file path comes back in lEml.
                EmailEml.PrintReportToEml(RightsManager.UserEnvironment, lReport, lReport.ReportCollection, null, lModel, lContext, lTempFolder, lPdf, false, Path.Combine(lFolder, "draft"), EmailType.ReportEMail, out string lEml);
                Console.WriteLine("Draft: " + lEml);
            }
        }
    }
}
