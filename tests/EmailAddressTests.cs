/*
 * Checks which mail addresses an EmailReportModel built for a report collects: for each
 * participant marked to receive mail and not deleted, the default address of the project person
 * and of the linked company employee. After a row is changed, it checks the line kept for a
 * participant who has no default address.
 */
using System.Linq;
using Gartetix.GartetixX.Data;
using Xunit;

namespace Gartetix.GartetixX.EmailX.Tests
{
    public class EmailAddressTests
    {
        [Fact]
        public void ReportModelAddressesTheDefaultAddressesOfParticipantsWhoReceiveMail()
        {
            // Ann alone is linked to employee 1, so she also has a company-level address; Bob's
            // mailing row has 0 in its third value and Cy's has 1 in its fourth, which keeps both
            // out of the list.
            using (Entities lContext = TestDatabase.Create(@"
                INSERT INTO Projects VALUES (1, 'PRJ', 0);
                INSERT INTO Folders VALUES (1, 1);
                INSERT INTO ReportCollections VALUES (1, 1, 'COL', '/tmp/Minutes', 'Minutes', 'Subject', 'Agenda');
                INSERT INTO ReportCollectionSettings VALUES (1, 0);
                INSERT INTO Reports VALUES (1, '1', 'Kick-off', NULL, 1, NULL);
                INSERT INTO CompanyProjectDatas VALUES (1, 'ACME');
                INSERT INTO Companies VALUES (1);
                INSERT INTO Employees VALUES (1, 1);
                INSERT INTO EmployeeMailAddresses VALUES (1, 1, 'ann@acme.example', 1), (2, 1, 'old@acme.example', 0);
                INSERT INTO EmployeeProjectDatas VALUES (1, 1, 1, 'Ann Smith'), (2, NULL, 1, 'Bob Jones'), (3, NULL, 1, 'Cy Deleted'), (4, NULL, 1, 'Di Nomail');
                INSERT INTO EmployeeProjectDataMailAddresses VALUES (1, 1, 'ann@project.example', 1), (2, 1, 'ann2@project.example', 0),
                    (3, 2, 'bob@project.example', 1), (4, 3, 'cy@project.example', 1), (5, 4, '', 0);
                INSERT INTO ParticipantMailingItems VALUES (1, 1, 1, 0, 1), (2, 1, 0, 0, 2), (3, 1, 1, 1, 3);"))
            {
                Report lReport = lContext.Reports.Single(s => s.ReportID == 1);

                EmailReportModel lModel = new EmailReportModel(TestDatabase.Environment, lReport, 1, lContext);

                // Ordering by "project" only makes the assertion independent of the model's order;
                // ann2 and old are not default addresses and do not appear.
                Assert.Equal(new[] { "ann@project.example", "ann@acme.example" }, lModel.EmailAddressModelList.Select(s => s.MailAddress).OrderByDescending(s => s.Contains("project")));
                Assert.All(lModel.EmailAddressModelList, s =>
                {
                    Assert.Equal("ACME", s.CompanyShort);
                    Assert.Equal("Ann Smith", s.EmployeeLong);
                    Assert.True(s.EmailExists);
                    Assert.Equal(EmailAddressingType.To, s.SendingAs);
                });

                // A participant who receives mail and has no default address keeps an empty line.
                lContext.Database.ExecuteSqlCommand("UPDATE ParticipantMailingItems SET EmployeeProjectDataID = 4 WHERE ParticipantMailingItemID = 1");
                // A fresh context reads the changed row anew instead of the entities lContext
                // already holds from building the first model.
                using (Entities lFresh = CurrentState.GetDefaultEntities())
                {
                    EmailAddressModel lLine = Assert.Single(new EmailReportModel(TestDatabase.Environment, lFresh.Reports.Single(s => s.ReportID == 1), 1, lFresh).EmailAddressModelList);
                    Assert.Equal("", lLine.MailAddress);
                    Assert.False(lLine.EmailExists);
                    // Di has no employee link, so no company-level address is added for her
                    // either.
                    Assert.Equal("Di Nomail", lLine.EmployeeLong);
                }
            }
        }
    }
}
