/*
 * Checks the files EmailController writes for a mail: the protocol PDF of a report, in both
 * synchronous and asynchronous form, the agenda PDF, the copy of the PDF to the model's path, and
 * documents stored in the database. The seed gives report id 3 items 31 and 32, with one document
 * each, and an agenda with two people. Tests read page one of a written PDF to see what was
 * printed. Asynchronous jobs leave their results in static fields, and the tests treat the hiding
 * of the progress display as the sign that a job is done.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.Message;
using Gartetix.GartetixX.Printing;
using UglyToad.PdfPig;
using Xunit;

namespace Gartetix.GartetixX.EmailX.Tests
{
    public class PrintTests
    {
        /// <summary>
        /// The second person's agenda row carries 1 in its third value, and the agenda test expects
        /// that name to stay out of the PDF.
        /// </summary>
        private static readonly string Seed = TestDatabase.Collection(PrintAttachmentRangeForPrint.OnlyThisSheet) + @"
            INSERT INTO ReportItems VALUES (31, 3, 1, NULL, 0, 1, NULL), (32, 3, 1, NULL, 0, 1, NULL);
            INSERT INTO Agenda VALUES (1, 0, 1, 3);
            INSERT INTO EmployeeProjectDatas VALUES (1, NULL, NULL, 'Ann Smith'), (2, NULL, NULL, 'Bob Deleted');
            INSERT INTO AgendaProjectDatas VALUES (1, 1, 0, 1), (2, 1, 1, 2);" + TestDatabase.Documents(1, 31, 2, 32);

        private static string PdfText(string aPath)
        {
            using (PdfDocument lPdf = PdfDocument.Open(aPath))
            {
                // Only the first page is read. Its words are joined by newlines so Contains can
                // look for single words.
                return string.Join("\n", lPdf.GetPage(1).GetWords().Select(s => s.Text));
            }
        }

        private static void WaitForTheJob()
        {
            // Fails the test if the job has not hidden the progress within 60 seconds.
            Assert.True(SpinWait.SpinUntil(() => !MessageProgress.IsShown, TimeSpan.FromSeconds(60)));
        }

        [Fact]
        public void ProtocolPdfListsTheItemsAndTheDocumentsPrintedInIt()
        {
            using (Entities lContext = TestDatabase.Create(Seed))
            {
                Report lReport = lContext.Reports.Single(s => s.ReportID == 3);
                EmailReportModel lModel = new EmailReportModel(TestDatabase.Environment, lReport, 1, lContext);
                lModel.EmailAttachmentModelList.Single(s => s.ReportItemDocument.ReportItemDocumentID == 1).WillBePrintedInPDF = true;
                string lFolder = TestDatabase.NewFolder();

                // The file is named after the last part of the model's PdfPath, here Minutes, and
                // written into the given folder, not into that path.
                string lPath = EmailController.GenerateProtocolPDFforMail(TestDatabase.Environment, new LicenceCoreData(), lReport, 1, lModel, lContext, lFolder, false, out Status_PrintEngine lStatus);

                Assert.Equal((Path.Combine(lFolder, "Minutes.pdf"), Status_PrintEngine.Written), (lPath, lStatus));
                string lText = PdfText(lPath);
                Assert.Contains("31", lText);
                Assert.Contains("32", lText);
                // Only document 1 was marked to be printed in the PDF, so only its file name
                // appears.
                Assert.Contains("d1.pdf", lText);
                Assert.DoesNotContain("d2.pdf", lText);

                // Report 9 has no items; a report without a collection setting is not printed.
                Report lEmpty = lContext.Reports.Single(s => s.ReportID == 1);
                // Report id 1 has no items, so an empty path and NothingToPrint come back.
                Assert.Equal("", EmailController.GenerateProtocolPDFforMail(TestDatabase.Environment, null, lEmpty, 1, lModel, lContext, lFolder, false, out lStatus));
                Assert.Equal(Status_PrintEngine.NothingToPrint, lStatus);
                // The PDF is removed so the check below shows that a report without a collection
                // setting writes no file at all.
                File.Delete(lPath);
                Report lWithoutSetting = new Report { ReportID = 3, ReportCollection = new ReportCollection() };
                Assert.Equal("", EmailController.GenerateProtocolPDFforMail(TestDatabase.Environment, null, lWithoutSetting, 1, lModel, lContext, lFolder, false, out lStatus));
                Assert.Empty(Directory.GetFiles(lFolder));
            }
        }

        [Fact]
        public void AsyncPrintsPublishTheirPathAndStatusAndHideTheProgress()
        {
            using (Entities lContext = TestDatabase.Create(Seed))
            {
                Report lReport = lContext.Reports.Single(s => s.ReportID == 3);
                EmailReportModel lModel = new EmailReportModel(TestDatabase.Environment, lReport, 1, lContext);
                string lFolder = TestDatabase.NewFolder();

                // The progress is shown first so that its hiding marks the end of the job.
                MessageProgress.Show();
                EmailController.GenerateProtocolPDFforMailAsync(TestDatabase.Environment, lReport, null, 1, lModel, lFolder, false, null);
                WaitForTheJob();
                // The job leaves its path and status in static fields rather than returning them.
                Assert.Equal((Path.Combine(lFolder, "Minutes.pdf"), Status_PrintEngine.Written), (EmailController.PathForAsync, PrintingStaticMethods.StatusForAsyncPrinting));

                // Changing PdfPath renames the output, so the agenda lands in Agenda.pdf.
                lModel.PdfPath = "/tmp/Agenda";
                MessageProgress.Show();
                EmailController.GenerateAgendaPDFforMailAsync(lContext.Agendas.Single(), null, 1, lModel, lFolder);
                WaitForTheJob();
                Assert.Equal(Path.Combine(lFolder, "Agenda.pdf"), EmailController.PathForAsync);
                string lText = PdfText(EmailController.PathForAsync);
                Assert.Contains("Smith", lText);
                // The person whose agenda row is flagged is left out of the printed text.
                Assert.DoesNotContain("Deleted", lText);

                // A report without a collection fails inside the job.
                MessageProgress.Show();
                EmailController.GenerateProtocolPDFforMailAsync(TestDatabase.Environment, new Report(), null, 1, lModel, lFolder, false, null);
                WaitForTheJob();
                // A failing job still hides the progress, and leaves an empty path with status
                // Failed.
                Assert.Equal(("", Status_PrintEngine.Failed), (EmailController.PathForAsync, PrintingStaticMethods.StatusForAsyncPrinting));
            }
        }

        [Fact]
        public void CopyReplacesTheDestinationPdfAndItsXmlUnlessTheFileIsTemporary()
        {
            string lTemp = TestDatabase.NewFolder();
            string lDestination = TestDatabase.NewFolder();
            File.WriteAllText(Path.Combine(lTemp, "Minutes.pdf"), "new pdf");
            File.WriteAllText(Path.Combine(lTemp, "Minutes.xml"), "new xml");
            File.WriteAllText(Path.Combine(lDestination, "Minutes.pdf"), "old pdf");
            // PdfPath has no extension. The copy adds .pdf and .xml to it.
            EmailReportModel lModel = new EmailReportModel { PdfPath = Path.Combine(lDestination, "Minutes"), IsTemporaryFile = true };

            EmailController.CopyPDFFileToGivenDestination(lModel, lTemp);
            // A temporary file leaves the destination untouched.
            Assert.Equal("old pdf", File.ReadAllText(Path.Combine(lDestination, "Minutes.pdf")));

            lModel.IsTemporaryFile = false;
            EmailController.CopyPDFFileToGivenDestination(lModel, lTemp);
            Assert.Equal("new pdf", File.ReadAllText(Path.Combine(lDestination, "Minutes.pdf")));
            // Without the flag, the PDF is overwritten and the XML beside it is copied too.
            Assert.Equal("new xml", File.ReadAllText(Path.Combine(lDestination, "Minutes.xml")));
        }

        [Fact]
        public void StoredAttachmentsAreWrittenAndOneWithoutItsBinaryIsLeftOut()
        {
            // Every document is marked stored and points to the binary with its own id, but only
            // binary 1 exists.
            using (Entities lContext = TestDatabase.Create(Seed + @"
                INSERT INTO BinaryDocuments VALUES (1, X'616263');
                UPDATE ReportItemDocuments SET StoredInDatabase = 1, BinaryDocumentID = ReportItemDocumentID;"))
            {
                EmailReportModel lModel = new EmailReportModel(TestDatabase.Environment, lContext.Reports.Single(s => s.ReportID == 3), 1, lContext);
                lModel.EmailAttachmentModelList.ForEach(s => s.WillBeSended = true);
                string lFolder = TestDatabase.NewFolder();

                // Document 2 has no binary row, so only document 1 is written, under its file name
                // in the given folder.
                string lPath = Assert.Single(EmailController.GenerateAttachmentsForMail(TestDatabase.Environment, lContext, lModel.EmailAttachmentModelList, lFolder));

                Assert.Equal(Path.Combine(lFolder, "d1.pdf"), lPath);
                Assert.Equal("abc", File.ReadAllText(lPath));
            }
        }
    }
}
