/*
 * Builds an EmailReportModel from an agenda and checks what it reads from the seeded database:
 * collection, report code, default text blocks, subject macro, participants with their mail
 * addresses, and PDF path and name. A second model, built from a bare agenda, checks the
 * fall-backs when no report is attached and the collection was never loaded.
 */
using System.Data.Entity;
using System.Linq;
using Gartetix.GartetixX.Data;
using Xunit;

namespace Gartetix.GartetixX.EmailX.Tests
{
    public class AgendaModelTests
    {
        [Fact]
        public void AgendaModelReadsItsCollectionReportTextsAndParticipants()
        {
            Agenda lAgenda;
            // Agenda 2 has NULL where agenda 1 has 3; participant row 2 is flagged and belongs to
            // Bob, and Cy has no address row, which together decide the participant list asserted
            // below.
            using (Entities lContext = TestDatabase.Create(TestDatabase.Collection(PrintAttachmentRangeForPrint.All) + @"
                INSERT INTO Agenda VALUES (1, 0, 1, 3), (2, 0, 1, NULL);
                INSERT INTO CompanyProjectDatas VALUES (1, 'ACME');
                INSERT INTO EmployeeProjectDatas VALUES (1, NULL, 1, 'Ann Smith'), (2, NULL, 1, 'Bob Deleted'), (3, NULL, 1, 'Cy Nomail');
                INSERT INTO EmployeeProjectDataMailAddresses VALUES (1, 1, 'ann@project.example', 1), (2, 2, 'bob@project.example', 1);
                INSERT INTO AgendaProjectDatas VALUES (1, 1, 0, 1), (2, 1, 1, 2), (3, 1, 0, 3);
                INSERT INTO TextBlockTemplates VALUES (1, 1, 0, 'second'), (2, 1, 0, 'first'), (3, 1, 0, 'report text');
                INSERT INTO ReportCollectionDefaultMailTextblocks VALUES (1, 1, 2, 5, 1), (2, 1, 2, 1, 2), (3, 1, 0, 0, 3);"))
            {
                lAgenda = lContext.Agendas.Include(s => s.ReportCollection).Include(s => s.Report).Single(s => s.AgendaID == 1);
            }

            // The context is already disposed here, so the model can only use the included
            // collection and report or data it reads itself.
            EmailReportModel lModel = new EmailReportModel(lAgenda, 1);

            Assert.Equal(("PRJ", "COL", "12"), (lModel.ProjectShort, lModel.ReportCollectionShort, lModel.ReportCode));
            // Of the three default rows only those for templates 1 and 2 come back, 'first' ahead
            // of 'second' although its row is the later one.
            Assert.Equal(new[] { "first", "second" }, lModel.DefaultMailTexblocksList.Select(s => s.TextBlockTemplate.ContentRTF));
            Assert.Equal(3, lModel.TextBlockTemplateList.Count);
            Assert.Equal("Agenda {ReportCode}", lModel.SubjectMacroText);
            // Bob's flagged participant row drops him; Cy stays with an empty address and
            // EmailExists false, since he has no address row.
            Assert.Equal(new[] { ("Ann Smith", "ann@project.example", true), ("Cy Nomail", "", false) },
                         lModel.EmailAddressModelList.Select(s => (s.EmployeeLong, s.MailAddress, s.EmailExists)));
            Assert.Equal(("/tmp/Minutes", "{CollectionShort}-{ReportCode}"), (lModel.PdfPath, lModel.PdfFilename));
            Assert.Empty(lModel.EmailAttachmentModelList);
            Assert.Equal(EmailClients.Outlook, lModel.EmailClient);

            // An agenda without a report, whose collection is not loaded yet.
            lModel = new EmailReportModel(new Agenda { AgendaID = 2, ReportCollectionID = 1 }, 1);
            Assert.Equal(("0", "COL", "Agenda {ReportCode}"), (lModel.ReportCode, lModel.ReportCollectionShort, lModel.SubjectMacroText));
        }
    }
}
