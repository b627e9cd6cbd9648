/*
 * Checks what an EmailReportModel built for one report takes from a seeded test database. That
 * covers which documents it offers as attachments under each print range of the collection
 * setting, which mail texts, macros, paths and client it reads, and how it records the user's
 * attachment choices. Each test seeds a fresh database through TestDatabase and builds the model
 * for report id 3 through a shared helper. Attachment ids are compared sorted. Tests change static
 * RightsManager settings, and the next TestDatabase.Create sets them back.
 */
using System;
using System.Linq;
using Gartetix.GartetixX.Data;
using Xunit;

namespace Gartetix.GartetixX.EmailX.Tests
{
    public class EmailReportModelTests
    {
        // ReportItems: (ReportItemID, ReportID, IsRoot, RootID, NotPrintWholeItem, ChangesWereMade, HistoricItemIdsNotToBePrinted)

        private static EmailReportModel ModelOfReport12(Entities aContext)
        {
            // Report id 3 is the report coded 12 in the seeded collection. The model reads
            // everything else through the given context.
            return new EmailReportModel(TestDatabase.Environment, aContext.Reports.Single(s => s.ReportID == 3), 1, aContext);
        }

        /// <summary>
        /// Sorted by id so the assertions do not depend on the order in which the model lists its
        /// attachments.
        /// </summary>
        private static int[] DocumentIds(EmailReportModel aModel)
        {
            return aModel.EmailAttachmentModelList.Select(s => s.ReportItemDocument.ReportItemDocumentID).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void OnlyThisSheetTakesTheDocumentsOfThisReportThatArePrinted()
        {
            using (Entities lContext = TestDatabase.Create(TestDatabase.Collection(PrintAttachmentRangeForPrint.OnlyThisSheet) + @"
                INSERT INTO ReportItems VALUES (31, 3, 1, NULL, 0, 1, NULL), (32, 3, 1, NULL, 1, 1, NULL), (33, 3, 1, NULL, 0, 0, NULL),
                    (34, 3, 1, NULL, 0, 1, '34'), (21, 2, 1, NULL, 0, 1, NULL);
                INSERT INTO TextBlockTemplates VALUES (1, 1, 0, 'second'), (2, 1, 0, 'first'), (3, 1, 0, 'tailored'), (4, 2, 0, 'other project');
                INSERT INTO ReportCollectionDefaultMailTextblocks VALUES (1, 1, 0, 2, 1), (2, 1, 0, 1, 2), (3, 1, 1, 1, 3), (4, 1, 2, 1, 3);" +
                TestDatabase.Documents(1, 31, 2, 32, 3, 33, 4, 34, 5, 31, 6, 31, 7, 21) + @"
                UPDATE ReportItemDocuments SET IsDeleted = 1 WHERE ReportItemDocumentID = 5;
                UPDATE ReportItemDocuments SET ReportItemCommentID = 1 WHERE ReportItemDocumentID = 6;"))
            {
                EmailReportModel lModel = ModelOfReport12(lContext);

                // Only document 1 passes. Documents 5 and 6 sit on item 31 too, but 5 is deleted
                // and 6 is tied to a comment. Document 2 belongs to item 32, which is marked not
                // to be printed whole. Document 3 belongs to item 33, which has no changes.
                // Document 4 belongs to item 34, which lists itself as historic. Document 7
                // belongs to item 21 of report id 2.
                Assert.Equal(new[] { 1 }, DocumentIds(lModel));
                Assert.Equal("PRJ", lModel.ProjectShort);
                // The expected order puts template 2 before template 1, opposite to their ids and
                // to the order of the rows that link them. The row whose third value is 2 enters
                // neither this list nor the tailored one.
                Assert.Equal(new[] { "first", "second" }, lModel.DefaultMailTexblocksList.Select(s => s.TextBlockTemplate.ContentRTF));
                Assert.Equal("tailored", Assert.Single(lModel.DefaultMailTailoredTextblockList).TextBlockTemplate.ContentRTF);
                // Three templates are expected. Template 4 carries a different second value from
                // the other three and is left out.
                Assert.Equal(3, lModel.TextBlockTemplateList.Count);
                Assert.Equal("Minutes {ReportCode}", lModel.SubjectMacroText);
                Assert.Equal(("COL", "12", "Twelve"), (lModel.ReportCollectionShort, lModel.ReportCode, lModel.ReportSubject));
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), lModel.ReportMeetingDate);
                // The path and both macros come straight from the collection row that
                // TestDatabase.Collection seeds, where doubled braces become single ones. The file
                // name keeps its macros unexpanded.
                Assert.Equal(("/tmp/Minutes", "{CollectionShort}-{ReportCode}"), (lModel.PdfPath, lModel.PdfFilename));
                Assert.True(lModel.IsTemporaryFile);
                // Outlook comes from the EmailClient entry that TestDatabase.Create writes into
                // the current user settings.
                Assert.Equal(EmailClients.Outlook, lModel.EmailClient);

                // Hosting without Outlook reports no client; a web remote user gets the download path;
                // the Mobile family always mails through HTML5.
                RightsManager.OutlookEnabledByHosting = false;
                // The same model instance answers differently after the flag changes, so the
                // client is worked out on each read, not fixed when the model is built.
                Assert.Equal(EmailClients.None, lModel.EmailClient);
                RightsManager.OutlookEnabledByHosting = true;
                RightsManager.IsWebRemoteUser = true;
                RightsManager.WebRemoteDownloadPath = "/downloads";
                RightsManager.CurrentApplicationFamily = GartetixApplicationFamily.Mobile;
                // The model is rebuilt before the path is checked, because the download path is
                // expected only from a model built under the new settings.
                lModel = ModelOfReport12(lContext);
                Assert.Equal("/downloads", lModel.PdfPath);
                Assert.Equal(EmailClients.HTML5Mailer, lModel.EmailClient);
            }
        }

        [Fact]
        public void OnlyReportsAndExchangeTakesTheCollectionsDocumentsUpToThisReport()
        {
            // 11 (report 9) comes before report 12 as a number; 41 (report 13) after it. Threads 21 and 12 end in a
            // state not to be printed (item 51; item 24 in report 10, after report 9 as a number); item 31 lists 22
            // as a historic state; item 23 has no changes.
            using (Entities lContext = TestDatabase.Create(TestDatabase.Collection(PrintAttachmentRangeForPrint.OnlyReportsAndExchange) + @"
                INSERT INTO ReportItems VALUES (11, 1, 1, NULL, 0, 1, NULL), (41, 4, 1, NULL, 0, 1, NULL), (21, 2, 1, NULL, 0, 1, NULL),
                    (51, 5, 0, 21, 1, 1, NULL), (22, 2, 1, NULL, 0, 1, NULL), (31, 3, 1, NULL, 0, 1, '22'), (23, 2, 1, NULL, 0, 0, NULL),
                    (12, 1, 1, NULL, 0, 1, NULL), (24, 2, 0, 12, 1, 1, NULL);" +
                TestDatabase.Documents(11, 11, 41, 41, 21, 21, 22, 22, 31, 31, 23, 23, 12, 12)))
            {
                // Item 11 (report id 1, code 9) and item 31 (report id 3) are kept. Report 9
                // counts as earlier only when codes are compared as numbers, since as text '9'
                // sorts after '12'. Item 41 (code 13) is dropped. So are items 21 and 12, whose
                // threads end in items 51 and 24 marked not to be printed whole. Item 22 is named
                // historic by item 31, and item 23 has no changes.
                Assert.Equal(new[] { 11, 31 }, DocumentIds(ModelOfReport12(lContext)));
            }
        }

        [Fact]
        public void AllTakesTheNewestPrintableStateOfEachThreadThisReportTouches()
        {
            // Thread 21: item 31 has no changes and lists 26 as historic, so item 21 is the newest to print;
            // item 41 is in a later report. Thread 22 is not touched by report 12. Thread 23 ends in a state
            // not to be printed (item 19, newer than its root though its id and its report's id are lower).
            // Thread 11 starts in report 9, before report 12 as a number.
            using (Entities lContext = TestDatabase.Create(TestDatabase.Collection(PrintAttachmentRangeForPrint.All) + @"
                INSERT INTO ReportItems VALUES (21, 2, 1, NULL, 0, 1, NULL), (26, 5, 0, 21, 0, 1, NULL), (31, 3, 0, 21, 0, 0, '26'),
                    (41, 4, 0, 21, 0, 1, NULL), (22, 2, 1, NULL, 0, 1, NULL), (23, 5, 1, NULL, 0, 1, NULL), (19, 3, 0, 23, 1, 1, NULL),
                    (11, 1, 1, NULL, 0, 1, NULL), (33, 3, 0, 11, 0, 1, NULL);" +
                TestDatabase.Documents(21, 21, 26, 26, 31, 31, 41, 41, 22, 22, 23, 23, 19, 19, 11, 11)))
            {
                // Document 21 stands for thread 21 because item 31 has no changes and names item
                // 26 as historic. Thread 23 is dropped because its item 19, in report 12, is
                // marked not to be printed whole.
                Assert.Equal(new[] { 11, 21 }, DocumentIds(ModelOfReport12(lContext)));
                // Building the model is expected to leave no rows in SearchValues.
                Assert.Equal(0, lContext.SearchValues.Count());
            }
        }

        [Fact]
        public void RecordingTheChoicesMarksEachDocumentAndTheSetting()
        {
            using (Entities lContext = TestDatabase.Create(TestDatabase.Collection(PrintAttachmentRangeForPrint.OnlyThisSheet) +
                "INSERT INTO ReportItems VALUES (31, 3, 1, NULL, 0, 1, NULL);" + TestDatabase.Documents(1, 31, 2, 31, 3, 31)))
            {
                EmailReportModel lModel = ModelOfReport12(lContext);
                // Document 1 is both printed and sent, document 2 is only sent, and document 3
                // gets neither choice.
                lModel.EmailAttachmentModelList[0].WillBePrintedInPDF = true;
                lModel.EmailAttachmentModelList[0].WillBeSended = true;
                lModel.EmailAttachmentModelList[1].WillBeSended = true;
                ReportCollectionSetting lSetting = lContext.ReportCollections.Single().ReportCollectionSetting;

                lModel.UpdateReportCollectionSettingWithEmailAttachmentInformation(TestDatabase.Environment, lSetting, lContext);

                // For document 1, printing in the PDF wins over sending. A document with neither
                // choice is recorded as Activated.
                AttachmentType[] lExpected = { AttachmentType.PrintedInPDF, AttachmentType.Email, AttachmentType.Activated };
                Assert.Equal(lExpected, lModel.EmailAttachmentModelList.Select(s => s.ReportItemDocument.AttachmentType).ToArray());
                // The setting receives one (document id, type) pair per attachment in list order,
                // and one work log entry is written per document.
                Assert.Equal(new[] { 1, 2, 3 }.Zip(lExpected, Tuple.Create), lSetting.EMailAttachmentTypeList);
                Assert.Equal(new[] { "Documents attached by ID: 1", "Documents attached by ID: 2", "Documents attached by ID: 3" },
                    lContext.WorkLogs.OrderBy(s => s.WorkLogID).Select(s => s.Text).ToArray());
            }
        }

        [Fact]
        public void AnUnknownApplicationFamilyThrowsBeforeReadingAnything()
        {
            // Creating and disposing a database sets the static rights and settings back to their
            // defaults. Then the family is switched to one the model does not handle.
            TestDatabase.Create().Dispose();
            RightsManager.CurrentApplicationFamily = GartetixApplicationFamily.AENPlus;

            // No context is given: reading anything would fail with another exception.
            Exception lError = Assert.Throws<Exception>(() => new EmailReportModel(TestDatabase.Environment, new Report { ReportID = 3 }, 1, null));
            Assert.Equal("Current application family not recognized.", lError.Message);
        }
    }
}
