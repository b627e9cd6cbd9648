/*
 * Drives the Outlook, GroupWise, MAPI and Lotus Notes senders and EmailController's client check
 * with one mail model, then inspects what each client ends up holding. That means drafts, sent
 * items, recipients, subjects, bodies and attachments. The model marks three attachments for
 * sending, but only the one on disk is expected in the mail. Stored documents arrive through the
 * separate path list instead. The senders read static settings such as the subject suffix index,
 * and tests that depend on the user settings first create a database so RightsManager starts from
 * its defaults.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Gartetix.GartetixX.Data;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;
using static MAPIEx.MAPIMessage;

namespace Gartetix.GartetixX.EmailX.Tests
{
    public class MailClientTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty folder.
        /// </summary>
        private readonly string _folder = TestDatabase.NewFolder();
        private readonly List<EmailAddressModel> _recipients = new List<EmailAddressModel>
        {
            new EmailAddressModel("to@example.org", EmailAddressingType.To),
            new EmailAddressModel("cc@example.org", EmailAddressingType.Cc),
            new EmailAddressModel("bcc@example.org", EmailAddressingType.Bcc)
        };

        /// <summary>
        /// Writes the file with its own name as content and returns its full path, so one call both
        /// creates an attachment and names it.
        /// </summary>
        private string File(string aName)
        {
            string lPath = Path.Combine(_folder, aName);
            System.IO.File.WriteAllText(lPath, aName);
            return lPath;
        }

        /// <summary>
        /// A mail with a file marked for sending, one that does not exist, and one stored in the database
        /// (it comes through the stored paths instead).
        /// </summary>
        private EmailReportModel Model()
        {
            // Places the PDF, and an XML file of the same name, where Pdf points. The Outlook and
            // GroupWise tests expect both to be attached.
            File("Minutes.pdf");
            File("Minutes.xml");
            return new EmailReportModel
            {
                SubjectPlainText = "Minutes",
                PlainMailtext = "plain",
                HTMLMailtext = "<p>html</p>",
                RTFMailtext = @"{\rtf1\ansi Hello\par}",
                EmailAddressModelList = _recipients,
                EmailAttachmentModelList = new List<EmailAttachmentModel>
                {
                    new EmailAttachmentModel(new ReportItemDocument { DocumentFullPath = File("disk.txt") }) { WillBeSended = true },
                    new EmailAttachmentModel(new ReportItemDocument { DocumentFullPath = Path.Combine(_folder, "gone.txt") }) { WillBeSended = true },
                    new EmailAttachmentModel(new ReportItemDocument { StoredInDatabase = true, DocumentFullPath = "db" }) { WillBeSended = true }
                }
            };
        }

        private string Pdf { get { return Path.Combine(_folder, "Minutes.pdf"); } }

        private static MailItem LastItem(OlDefaultFolders aFolder)
        {
            // Returns the last item of the given default folder, which the tests take as the mail
            // just created.
            return new Application().GetNamespace("MAPI").GetDefaultFolder(aFolder).Items.Last();
        }

        [Fact]
        public void ClientCheckFollowsHostingTheSettingAndTheClientsRegistration()
        {
            TestDatabase.Create().Dispose();
            RightsManager.OutlookEnabledByHosting = false;
            // With hosting off, the check still succeeds and reports Outlook, the client from the
            // settings TestDatabase.Create wrote.
            Assert.True(EmailController.CheckIfClientIsInstalled(out EmailClients lClient));
            Assert.Equal(EmailClients.Outlook, lClient);

            RightsManager.OutlookEnabledByHosting = true;
            // Registering the Outlook.Application class makes the check pass. The finally block
            // removes it, so the next check and later tests see no registration.
            Registry.ClassesRoot.CreateSubKey("Outlook.Application").Dispose();
            try
            {
                Assert.True(EmailController.CheckIfClientIsInstalled(out lClient));
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree("Outlook.Application");
            }
            Assert.False(EmailController.CheckIfClientIsInstalled(out lClient));

            // The value 4 is reported as GroupWise and fails the check, as does 3, while empty
            // settings pass.
            RightsManager.CurrentUserSettings = "{\"EmailClient\": 4}";
            Assert.False(EmailController.CheckIfClientIsInstalled(out lClient));
            Assert.Equal(EmailClients.GroupWise, lClient);
            RightsManager.CurrentUserSettings = "{}";
            Assert.True(EmailController.CheckIfClientIsInstalled(out lClient));
            RightsManager.CurrentUserSettings = "{\"EmailClient\": 3}";
            Assert.False(EmailController.CheckIfClientIsInstalled(out lClient));
        }

        [Fact]
        public void OutlookDisplaysADraftOrSendsTheMail()
        {
            EmailReportModel lModel = Model();
            // Suffix index 0 appends Filtered to the subject, as the draft's subject shows.
            OutlookCOM._selectedIndexSuffixRadioButton = 0;

            // The model's database-stored attachment and its missing file do not reach the draft.
            // The stored PDF from the list comes first, then the disk file, the PDF and its XML.
            Assert.True(OutlookCOM.xMail_senden_Outlook(lModel, Pdf, new List<string> { File("stored.pdf") }, _recipients, true, false, true));

            MailItem lDraft = LastItem(OlDefaultFolders.olFolderDrafts);
            // Displayed but not sent, so with these flags the mail stays an open draft.
            Assert.Equal((true, false), (lDraft.Displayed, lDraft.Sent));
            Assert.Equal("Minutes Filtered", lDraft.Subject);
            Assert.Equal(new[] { ("to@example.org", OlMailRecipientType.olTo), ("cc@example.org", OlMailRecipientType.olCC), ("bcc@example.org", OlMailRecipientType.olBCC) },
                         lDraft.Recipients.Select(s => (s.Address, (OlMailRecipientType)s.Type)));
            Assert.Equal(new[] { "stored.pdf", "disk.txt", "Minutes.pdf", "Minutes.xml" }, lDraft.Attachments.Select(Path.GetFileName));
            Assert.Equal("<p>html</p>", lDraft.HTMLBody);

            // A mail written as RTF without a subject is sent through the Outbox.
            Application.ComposeFormat = OlBodyFormat.olFormatRichText;
            lModel.SubjectPlainText = "";
            // ComposeFormat is static, so the finally block restores HTML for the other tests even
            // if the send throws.
            try
            {
                Assert.True(OutlookCOM.xMail_senden_Outlook(lModel, Pdf, new List<string>(), _recipients, false, false, false));
            }
            finally
            {
                Application.ComposeFormat = OlBodyFormat.olFormatHTML;
            }
            MailItem lSent = LastItem(OlDefaultFolders.olFolderOutbox);
            // The empty subject arrives as a single space, and the body comes from the RTF text,
            // not the HTML.
            Assert.Equal((true, " "), (lSent.Sent, lSent.Subject));
            Assert.Contains("Hello", Encoding.UTF8.GetString((byte[])lSent.RTFBody));
        }

        [Fact]
        public void GroupWiseStoresADraftAndOpensItOrSendsIt()
        {
            TestDatabase.Create().Dispose();
            EmailReportModel lModel = Model();
            // Suffix index 1 appends the free suffix text, giving the subject Minutes Team A.
            GroupwiseCOM._selectedIndexSuffixRadioButton = 1;
            GroupwiseCOM._subjectSufix = "Team A";

            // With these flags the mail is kept as a draft in the work folder and then opened.
            Assert.Equal(GroupwiseErrorCodes.Completed, GroupwiseCOM.SendMail(lModel, Pdf, _recipients, new List<string> { File("stored.pdf") }, false, true));

            // Logs in as the user named by GWusr in the settings TestDatabase.Create wrote, to
            // read back the last message of the work folder.
            GroupwareTypeLibrary.Message lDraft = new GroupwareTypeLibrary.ApplicationClass().Login("tester", null, "", GroupwareTypeLibrary.LoginConstants.egwAllowPasswordPrompt, null).WorkFolder.Messages.Last();
            Assert.Equal(("Minutes Team A", lModel.RTFMailtext, false), (lDraft.Subject.PlainText, lDraft.BodyText.RTF, lDraft.Sent));
            Assert.Equal(GroupwareTypeLibrary.MessageBoxTypeConstants.egwDraft, lDraft.BoxType);
            Assert.Equal(new[] { GroupwareTypeLibrary.AddressTargetTypeConstants.egwTo, GroupwareTypeLibrary.AddressTargetTypeConstants.egwCC, GroupwareTypeLibrary.AddressTargetTypeConstants.egwBC },
                         lDraft.Recipients.Select(s => s.TargetType).ToArray());
            // Unlike Outlook, GroupWise puts the stored PDF after the disk file, the PDF and its
            // XML.
            Assert.Equal(new[] { "disk.txt", "Minutes.pdf", "Minutes.xml", "stored.pdf" }, lDraft.Attachments.Select(Path.GetFileName));
            // The draft is opened by an ItemOpen command that names its message id.
            Assert.Equal($"ItemOpen (\"{lDraft.MessageID}\")", GroupWiseCommander.GWCommanderClass.ExecutedCommands.Last());

            // With sending set, the same mail is sent instead of kept as a draft.
            Assert.Equal(GroupwiseErrorCodes.Completed, GroupwiseCOM.SendMail(lModel, Pdf, _recipients, new List<string>(), true));
            Assert.True(new GroupwareTypeLibrary.ApplicationClass().Login("tester", null, "", GroupwareTypeLibrary.LoginConstants.egwAllowPasswordPrompt, null).WorkFolder.Messages.Last().Sent);

            // Without a GroupWise user the login fails: the last step reached is returned.
            RightsManager.CurrentUserSettings = "{}";
            Assert.Equal(GroupwiseErrorCodes.ConnectionOpened, GroupwiseCOM.SendMail(lModel, Pdf, _recipients, new List<string>(), true));
        }

        [Fact]
        public void MapiSendsWhenToldToSendDirectlyAndElseSavesTheMessage()
        {
            EmailReportModel lModel = Model();
            // Counted first because the sent list is shared across tests, so only growth is
            // compared.
            int lSentBefore = MAPIEx.NetMAPI.SentMessages.Count;

            // Without direct sending the message is saved, and nothing is added to the sent list.
            Assert.True(MAPI.SendMail(lModel, Pdf, _recipients, new List<string> { File("stored.pdf") }, false));
            Assert.Equal(lSentBefore, MAPIEx.NetMAPI.SentMessages.Count);
            Assert.Equal("Minutes", MAPIEx.NetMAPI.SavedMessages.Last().Subject);

            Assert.True(MAPI.SendMail(lModel, Pdf, _recipients, new List<string> { File("stored.pdf") }, true));
            MAPIEx.MAPIMessage lSent = MAPIEx.NetMAPI.SentMessages.Last();
            Assert.Equal(("Minutes", lModel.RTFMailtext), (lSent.Subject, lSent.RTF));
            Assert.Equal(new[] { RecipientType.TO, RecipientType.CC, RecipientType.BCC }, lSent.Recipients.Select(s => s.Item2).ToArray());
            // MAPI attaches the PDF first and leaves out the XML file beside it.
            Assert.Equal(new[] { "Minutes.pdf", "disk.txt", "stored.pdf" }, lSent.Attachments.Select(Path.GetFileName));
        }

        [Fact]
        public void LotusNotesWithoutAClientReturnsFalse()
        {
            // Without a client installed, the Lotus Notes sender reports failure by returning
            // false.
            Assert.False(LotusNotesCOM.SendMail(Model(), Pdf, _recipients, new List<string>(), true));
        }
    }
}
