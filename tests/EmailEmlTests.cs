/*
 * Writes mail drafts for report 3 with EmailEml.PrintReportToEml and checks the .eml text and the
 * copies stored in the database. Prepare seeds one participant and three documents on item 31, the
 * first stored in the database and the third pointed at a file on disk, and marks the second as
 * not sent. Write passes a new temp folder, the PDF in it and a draft path without extension. The
 * tests cover plain drafts, the AEN Plus path where subject and HTML body come from macro
 * templates, and drafts saved as report or agenda mail.
 */
using System.Data.Entity;
using System.IO;
using System.Linq;
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.Printing;
using Xunit;

namespace Gartetix.GartetixX.EmailX.Tests
{
    public class EmailEmlTests
    {
        /// <summary>
        /// The three documents all hang on item 31; document 1 takes its content from binary row 1,
        /// and Ann's mailing row points at report 3.
        /// </summary>
        private static readonly string Seed = TestDatabase.Collection(PrintAttachmentRangeForPrint.OnlyThisSheet) + @"
            INSERT INTO ReportItems VALUES (31, 3, 1, NULL, 0, 1, NULL);
            INSERT INTO Agenda VALUES (1, 0, 1, 3);
            INSERT INTO BinaryDocuments VALUES (1, X'616263');
            INSERT INTO CompanyProjectDatas VALUES (1, 'ACME');
            INSERT INTO EmployeeProjectDatas VALUES (1, NULL, 1, 'Ann Smith');
            INSERT INTO EmployeeProjectDataMailAddresses VALUES (1, 1, 'ann@project.example', 1);
            INSERT INTO ParticipantMailingItems VALUES (1, 3, 1, 0, 1);" + TestDatabase.Documents(1, 31, 2, 31, 3, 31) + @"
            UPDATE ReportItemDocuments SET StoredInDatabase = 1, BinaryDocumentID = 1 WHERE ReportItemDocumentID = 1;";

        private static (Entities, Report, EmailReportModel, string) Prepare()
        {
            Entities lContext = TestDatabase.Create(Seed);
            Report lReport = lContext.Reports.Single(s => s.ReportID == 3);
            EmailReportModel lModel = new EmailReportModel(TestDatabase.Environment, lReport, 1, lContext);
            string lFolder = TestDatabase.NewFolder();
            // Index 2 is document 3; its path is moved into the test folder so that the file
            // written next is the one attached.
            lModel.EmailAttachmentModelList[2].ReportItemDocument.DocumentFullPath = Path.Combine(lFolder, "d3.txt");
            File.WriteAllText(Path.Combine(lFolder, "d3.txt"), "on disk");
            // Only the PDF path is passed to the writer, yet Minutes.xml, written beside it, is
            // expected among the attachments in the first test.
            File.WriteAllText(Path.Combine(lFolder, "Minutes.pdf"), "pdf");
            File.WriteAllText(Path.Combine(lFolder, "Minutes.xml"), "xml");
            lModel.EmailAttachmentModelList.ForEach(s => s.WillBeSended = true);
            // Only the second document is left unsent, so d2 is the one file missing from the
            // attachment names asserted later.
            lModel.EmailAttachmentModelList[1].WillBeSended = false;
            return (lContext, lReport, lModel, lFolder);
        }

        /// <summary>
        /// aFolder serves as the working folder and holds the PDF; the draft path has no extension,
        /// and aDownloadPath returns the path of the file actually written.
        /// </summary>
        private static bool Write(Entities aContext, Report aReport, EmailReportModel aModel, string aFolder, bool aSaveToDb, EmailType aType, out string aDownloadPath)
        {
            return EmailEml.PrintReportToEml(TestDatabase.Environment, aReport, aReport.ReportCollection, aContext.Agendas.Single(), aModel, aContext, aFolder,
                                             Path.Combine(aFolder, "Minutes.pdf"), aSaveToDb, Path.Combine(aFolder, "draft"), aType, out aDownloadPath);
        }

        [Fact]
        public void DraftHoldsHeadersRecipientsByKindAttachmentsAndBody()
        {
            (Entities lContext, Report lReport, EmailReportModel lModel, string lFolder) = Prepare();
            lModel.SubjectPlainText = "Minutes 12";
            lModel.HTMLMailtext = "<p>Hello all</p>";
            lModel.AlternativeDistributorsList.Add(new EmailAddressModel("cc@example.org", EmailAddressingType.Cc));
            lModel.AlternativeDistributorsList.Add(new EmailAddressModel("ann@project.example", EmailAddressingType.Bcc));
            lModel.AlternativeDistributorsList.Add(new EmailAddressModel("bcc@example.org", EmailAddressingType.Bcc));
            lModel.AlternativeDistributorsList.Add(new EmailAddressModel("nomail@example.org", EmailAddressingType.To, false));

            Assert.True(Write(lContext, lReport, lModel, lFolder, false, EmailType.ReportEMail, out string lPath));

            // With aSaveToDb false the draft is written at the given path with ".eml" added.
            Assert.Equal(Path.Combine(lFolder, "draft.eml"), lPath);
            string[] lLines = File.ReadAllLines(lPath);
            Assert.Equal(new[] { "X-Unsent: 1", "X-Mozilla-Draft-Info: internal/draft", "X-Uniform-Type-Identifier: com.apple.mail-draft" }, lLines.Take(3));
            Assert.Contains("Subject: Minutes 12", lLines);
            // ann is a To recipient and a Bcc alternative: she stays To. Bcc stands in the envelope only.
            Assert.Contains("To: ann@project.example", lLines);
            Assert.Contains("Cc: cc@example.org", lLines);
            // The nomail address is built with false and is not written at all; the check also
            // catches a bcc@ address on any line other than a Bcc header.
            Assert.DoesNotContain(lLines, s => s.Contains("nomail@") || s.Contains("noreply@mailer.example") || (s.Contains("bcc@") && !s.StartsWith("Bcc:")));
            // d1 comes from the database binary and d3 from disk, and the two report files follow
            // after the documents.
            Assert.Equal(new[] { "d1.pdf", "d3.txt", "Minutes.pdf", "Minutes.xml" },
                         lLines.Where(s => s.StartsWith("content-type:") && s.Contains("name=")).Select(s => s.Substring(s.IndexOf("name=") + 5)));
            Assert.Contains("content-type: text/html; charset=us-ascii", lLines);
            Assert.Contains("<p>Hello all</p>", lLines);
        }

        [Fact]
        public void AenPlusDraftTakesItsSubjectAndHtmlBodyFromTheMacroTemplates()
        {
            (Entities lContext, Report lReport, EmailReportModel lModel, string lFolder) = Prepare();
            // The family is set on RightsManager, not on the model; subject and body then come
            // from SubjectMacroText and the templates instead of the plain texts, which Prepare
            // leaves unset.
            RightsManager.CurrentApplicationFamily = GartetixApplicationFamily.AENPlus;
            lModel.SubjectMacroText = "Minutes {ReportCode} of {ProjectShort}";
            lModel.TextBlockTemplateList = new[] { new TextBlockTemplate { ContentRTF = @"{\rtf1\ansi Hello {\b {ReportSubject}}\par}" } }.ToList();

            Assert.True(Write(lContext, lReport, lModel, lFolder, false, EmailType.ReportEMail, out string lPath));

            string lEml = File.ReadAllText(lPath);
            // {ReportCode} becomes 12 and {ProjectShort} PRJ; {ReportSubject} inside the bold
            // group becomes Twelve, and the RTF is turned into HTML, giving
            // <strong>Twelve</strong>.
            Assert.Contains("Subject: Minutes 12 of PRJ", lEml);
            Assert.Contains("text/html", lEml);
            Assert.Contains("<strong>Twelve</strong>", lEml);

            // Without a template there is no body to write: no draft.
            File.Delete(lPath);
            lModel.TextBlockTemplateList.Clear();
            Assert.False(Write(lContext, lReport, lModel, lFolder, false, EmailType.ReportEMail, out lPath));
            Assert.False(File.Exists(Path.Combine(lFolder, "draft.eml")));
        }

        [Fact]
        public void SavedDraftIsNamedByTheDocumentNumberAndStoredAsReportOrAgendaMail()
        {
            (Entities lContext, Report lReport, EmailReportModel lModel, string lFolder) = Prepare();
            lModel.SubjectPlainText = "Minutes 12";
            lModel.PlainMailtext = "Hello";

            Assert.True(Write(lContext, lReport, lModel, lFolder, true, EmailType.ReportEMail, out string lPath));
            // With aSaveToDb the file is named from the collection short and the report code, not
            // from the draft path.
            Assert.Equal("COL-12.eml", Path.GetFileName(lPath));
            // Read before the agenda write, so the comparison with the first stored copy holds
            // even if that write reuses the same file name.
            byte[] lFile = File.ReadAllBytes(lPath);
            Assert.True(Write(lContext, lReport, lModel, lFolder, true, EmailType.AgendaEMail, out lPath));

            PrintDocument[] lStored = lContext.PrintDocuments.Include("BinaryDocument").OrderBy(s => s.PrintDocumentID).ToArray();
            // Each write adds one PrintDocument: its type follows the EmailType, while report 3,
            // collection 1 and project 1 come from the report.
            Assert.Equal(new[] { ((int)PrintDocumentType.EmailReportEML, 3, 1, 1), ((int)PrintDocumentType.EmailAgendaEML, 3, 1, 1) },
                         lStored.Select(s => (s.DocumentType, s.ReportID.Value, s.ReportCollectionID.Value, s.ProjectID)));
            Assert.Equal(lFile, lStored[0].BinaryDocument.OriginalDocument);
            Assert.Equal(File.ReadAllBytes(lPath), lStored[1].BinaryDocument.OriginalDocument);
        }
    }
}
