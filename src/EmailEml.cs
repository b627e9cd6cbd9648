/*
 * Turns an email model into an .eml draft file. Recipients are merged and deduplicated, subject
 * and body are filled per application family, and attachments are collected. SmtpClient then
 * writes the message into a freshly emptied pickup folder instead of sending it. The written file
 * is copied line by line to its final name, with draft-marker headers added at the top and the
 * fixed sender address blanked out. When aSaveToDb is set, the file is also stored through
 * PrintingUiStaticMethods. GenerateFallbackMailFolder supplies the folder,
 * EmailController.GenerateAttachmentsForMail the database-held attachments, and
 * CreateStringFromMacro the macro replacement.
 */
using System;
using System.Collections.Generic;
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.Log;
using System.Net.Mail;
using MailAddress = System.Net.Mail.MailAddress;
using System.IO;
using System.Net.Mime;
using System.Linq;
using DevExpress.XtraRichEdit;
using Gartetix.GartetixX.Tools;
using Gartetix.GartetixX.Printing;

namespace Gartetix.GartetixX.EmailX
{
    public static class EmailEml
    {
        /// <summary>
        /// Returns true once the .eml has been written and any database step has run, and false
        /// after any exception. aDownloadPath receives the written .eml path. With aSaveToDb the
        /// file is named after the report's document number inside the pickup folder; otherwise it
        /// goes to aEmlPath. The document number is built from aReport for both email types, so
        /// aReport and its collection's folder and project must be set.
        /// </summary>
        public static bool PrintReportToEml(CurrentUserEnvironment aEnvironment, Report aReport, ReportCollection aReportCollection, Agenda aAgenda, EmailReportModel aEmailModel, Entities aContext, string aTempPath, string aPdfPrintPath, bool aSaveToDb, string aEmlPath, EmailType aEmailType, out string aDownloadPath)
        {
            bool success = false;
            aDownloadPath = String.Empty;
            try
            {
                string lFolder = string.Empty;
                HashSet<EmailAddressModel> lMailHashSet = new HashSet<EmailAddressModel>(aEmailModel.EmailAddressModelList);
                lMailHashSet.UnionWith(aEmailModel.AlternativeDistributorsList);

                // Drops entries lacking ReceivesEmail or EmailExists and groups the rest by
                // address. From each group it keeps the entry with the lowest SendingAs value, so
                // an address listed in both lists lands in exactly one recipient field.
                List<EmailAddressModel> lMailList = lMailHashSet.Where(x => (x.ReceivesEmail && x.EmailExists)).GroupBy(x => x.MailAddress).Select(x => x.OrderBy(y => y.SendingAs)).Select(x => x.First()).ToList();

                // The pickup folder is emptied and recreated here, so after Send the .eml found in
                // it is the one this call wrote. The lookup after sending relies on that.
                lFolder = GenerateFallbackMailFolder();


                using (MailMessage mail = new MailMessage())
                {
                    using (SmtpClient smtpClient = new SmtpClient())
                    {
                        // Only the two families below get a subject, body and sender. For this
                        // one, the HTML text is used when it has non-whitespace content and the
                        // plain text otherwise, and IsBodyHtml follows the same test.
                        if (RightsManager.CurrentApplicationFamily == GartetixApplicationFamily.GartetixPro)
                        {
                            mail.Subject = aEmailModel.SubjectPlainText;
                            mail.Body = string.IsNullOrWhiteSpace(aEmailModel.HTMLMailtext) ? aEmailModel.PlainMailtext : aEmailModel.HTMLMailtext;
                            mail.IsBodyHtml = !string.IsNullOrWhiteSpace(aEmailModel.HTMLMailtext);
                            // SmtpClient.Send requires a From address, so a fixed sender is set
                            // here. The copy loop further down blanks this address out again.
                            mail.From = new MailAddress("noreply@mailer.example");
                        }
                        else if (RightsManager.CurrentApplicationFamily == GartetixApplicationFamily.AENPlus)
                        {
                            // This family's message carries draft-marker headers and a blank
                            // X-Sender. Macros are replaced in both the subject and the first text
                            // block's RTF, and the RTF is converted to HTML through
                            // RichEditDocumentServer. TextBlockTemplateList must hold at least one
                            // entry.
                            mail.Headers.Add("X-Unsent", "1");
                            mail.Headers.Add("X-Mozilla-Draft-Info", "internal/draft");
                            mail.Headers.Add("X-Uniform-Type-Identifier", "com.apple.mail-draft");
                            mail.Headers.Add("X-Sender", " ");
                            
                            mail.Subject = CreateStringFromMacro(aReport, aReportCollection, aEmailModel.SubjectMacroText);
                            using (RichEditDocumentServer rTFDocumentServer = new RichEditDocumentServer())
                            {
                                string lRTFText = CreateStringFromMacro(aReport, aReportCollection, aEmailModel.TextBlockTemplateList[0].ContentRTF);
                                rTFDocumentServer.RtfText = lRTFText;
                                mail.Body = rTFDocumentServer.HtmlText;
                                mail.IsBodyHtml = !string.IsNullOrWhiteSpace(rTFDocumentServer.HtmlText);
                            }
                            mail.From = new MailAddress("noreply@mailer.example");
                        }

                        foreach (EmailAddressModel item in lMailList)
                        {
                            if (item != null)
                            {
                                switch (item.SendingAs)
                                {
                                    case (EmailAddressingType.AddToCopyGroup):
                                        mail.To.Add(item.MailAddress);
                                        break;
                                    case (EmailAddressingType.AddToFurtherMailreceiver):
                                        mail.CC.Add(item.MailAddress);
                                        break;
                                    case (EmailAddressingType.AddToHiddenMailRecevier):
                                        mail.Bcc.Add(item.MailAddress);
                                        break;
                                    default:
                                        mail.To.Add(item.MailAddress);
                                        break;
                                }
                            }
                        }

                        // Attachment paths are gathered in this order: database documents written
                        // to the temp folder, existing on-disk documents marked for sending, the
                        // printed PDF, and the .xml beside it. Blank entries are removed, and the
                        // File.Exists check below skips any path with no file, so a missing .xml
                        // is simply left out.
                        List<string> lAttachmentPathList = EmailController.GenerateAttachmentsForMail(aEnvironment, aContext, aEmailModel.EmailAttachmentModelList, aTempPath);

                        lAttachmentPathList.AddRange(aEmailModel.EmailAttachmentModelList.Where(x => (x.WillBeSended && !x.ReportItemDocument.StoredInDatabase && x.isExisting)).Select(x => x.ReportItemDocument.DocumentFullPath).ToList());
                        lAttachmentPathList.Add(aPdfPrintPath);
                        string lXMLPathPDFPrint = Path.ChangeExtension(aPdfPrintPath, ".xml");
                        lAttachmentPathList.Add(lXMLPathPDFPrint);

                        lAttachmentPathList.RemoveAll(s => string.IsNullOrWhiteSpace(s));

                        foreach (string item in lAttachmentPathList)
                        {
                            if (File.Exists(item))
                            {
                                // The MIME type follows the extension, compared
                                // case-insensitively. Anything not listed is sent as
                                // application/octet-stream. The content disposition carries the
                                // file's creation, write and access times.
                                string lMimeType = "application/octet-stream";
                                if (item.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
                                    lMimeType = "application/pdf";
                                else if (item.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
                                    lMimeType = "application/xml";
                                else if (item.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase))
                                    lMimeType = "application/json";
                                else if (item.EndsWith(".rtf", StringComparison.InvariantCultureIgnoreCase))
                                    lMimeType = "application/rtf";
                                else if (item.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
                                    lMimeType = "application/zip";

                                Attachment lAttachment = new Attachment(item, lMimeType);
                                ContentDisposition lDisposition = lAttachment.ContentDisposition;
                                lDisposition.CreationDate = File.GetCreationTime(item);
                                lDisposition.ModificationDate = File.GetLastWriteTime(item);
                                lDisposition.ReadDate = File.GetLastAccessTime(item);
                                mail.Attachments.Add(lAttachment);
                            }
                        }

                        // SpecifiedPickupDirectory makes Send write the message as an .eml file
                        // into the folder instead of contacting a server.
                        smtpClient.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                        smtpClient.PickupDirectoryLocation = lFolder;
                        smtpClient.Send(mail);

                        // Disposing the attachments closes the file streams they opened.
                        foreach (Attachment item in mail.Attachments)
                        {
                            item.Dispose();
                        }
                    }
                }
                // The generated name of the file Send just wrote is not known here, so the folder
                // is searched for .eml files.
                string lTempFileName = Directory.GetFiles(lFolder, "*.eml").FirstOrDefault();

                aEmailModel.PdfFilename = PrintingStaticMethods.GetDocumentNumberStringForEmail(RightsManager.UserEnvironment, aReport, aReport.Predecessor, aReport.ReportCollection.Folder.Project, aReport.ReportCollection, (Agenda)null);

                string lEMLFilename;

                // Example: with aSaveToDb and document number "P-12", the target is "P-12.eml" in
                // the pickup folder. Otherwise aEmlPath is used, and ".eml" is appended unless it
                // already ends in exactly that extension.
                if (aSaveToDb)
                    lEMLFilename = Path.Combine(lFolder, aEmailModel.PdfFilename);
                else
                    lEMLFilename = aEmlPath;


                if (Path.GetExtension(lEMLFilename) != ".eml")
                    lEMLFilename = Path.Combine(lEMLFilename + ".eml");

                using (StreamWriter sw = new StreamWriter(lEMLFilename))
                {
                    using (StreamReader sr = new StreamReader(lTempFileName))
                    {
                        // The copy starts with three draft-marker header lines, placed ahead of
                        // the headers SmtpClient produced. Each line containing the fixed sender
                        // address keeps the rest of its text but loses the address.
                        sw.WriteLine("X-Unsent: 1\r\n" +
                        "X-Mozilla-Draft-Info: internal/draft" + "\r\n" +
                        "X-Uniform-Type-Identifier: com.apple.mail-draft"
                        );

                        while (!sr.EndOfStream)
                        {
                            string lLine = sr.ReadLine();

                            if (lLine.Contains("noreply@mailer.example"))
                                lLine = lLine.Replace("noreply@mailer.example", "");

                            sw.WriteLine(lLine);
                        }
                        sw.Flush();
                    }
                }

                aDownloadPath = lEMLFilename;

                // The pickup file is deleted after copying, so with aSaveToDb the copy written
                // above is the file left in the folder for the database step.
                File.Delete(lTempFileName);

                success = true;

                if (success)
                {
                    if (aSaveToDb)
                    {

                        // Agenda mails are stored as the agenda EML type and linked to the
                        // agenda's report and collection ids; every other type uses the report's
                        // ids. In both cases the project id comes from aReportCollection, so it
                        // must have a folder.
                        PrintDocumentType lDocType = PrintDocumentType.EmailReportEML;
                        if (aEmailType == EmailType.AgendaEMail)
                            lDocType = PrintDocumentType.EmailAgendaEML;
                        else
                            lDocType = PrintDocumentType.EmailReportEML;

                        bool lWillBeSaved = false;

                        DirectoryInfo directory = new DirectoryInfo(lFolder);

                        // The folder's first listed file is moved to the document-number name
                        // ending in .eml, the same name used for the copy above. The save runs
                        // only if a file exists at that path afterwards.
                        string lTempFile = directory.EnumerateFiles().Select(f => f.Name).FirstOrDefault();
                        string lFileName = aEmailModel.PdfFilename;
                        if (Path.GetExtension(lFileName) != ".eml")
                            lFileName = Path.Combine(lFileName + ".eml");

                        string lFilenameDocumentClass = Path.Combine(lFolder, lFileName);

                        File.Move(Path.Combine(lFolder, lTempFile), lFilenameDocumentClass);
                        if (File.Exists(lFilenameDocumentClass))
                        {
                            if (aEmailType == EmailType.AgendaEMail)
                                lWillBeSaved = PrintingUiStaticMethods.SavePrintToDatabase(lFilenameDocumentClass, "", lDocType, aAgenda.ReportID, aAgenda.ReportCollectionID, aReportCollection.Folder.ProjectID, aContext, AfterPrintAction.NothingSpecified, null);
                            else
                                lWillBeSaved = PrintingUiStaticMethods.SavePrintToDatabase(lFilenameDocumentClass, "", lDocType, aReport.ReportID, aReport.ReportCollectionID, aReportCollection.Folder.ProjectID, aContext, AfterPrintAction.NothingSpecified, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether in recipients, attachments, writing or saving, ends up here
                // and is reported only as false.
                aEnvironment.Log(ErrorLogLevel.Error, "QuanoTec.PrintingIO.PrintReportToEml", "Error sending Mail by Eml.", ex);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns the pickup folder for .eml output, emptied first: an existing folder is deleted
        /// with its contents and then created anew. If the deletion fails, the error is logged and,
        /// because the folder still exists, the fixed string "404" is returned instead of a path.
        /// Any other exception returns an empty string.
        /// </summary>
        private static string GenerateFallbackMailFolder()
        {
            string folder = "";
            try
            {
                folder = FileTools.CreateGartetixXTempFolder("EMail", false,"","");
                try
                {
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                }
                catch (Exception e1)
                {
                    ErrorLogger.StaticLogger.Log(ErrorLogLevel.Error, "QuanoTec.PrintingIO.GenerateFallBackMailFolder", "Email Fallback: Failed to delete FallbackTempfolder: Path: " + folder, e1);
                }

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                else
                {
                    return "404";
                }
                return folder;
            }
            catch (Exception e)
            {
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Error, "QuanoTec.PrintingIO.GenerateFallBackMailFolder", "Email Fallback Folder failed to Path: " + folder, e);
                return "";
            }
        }

        /// <summary>
        /// Builds the macro list from aReport's collection project and predecessor, together with
        /// aReportCollection and its printing culture, with no agenda.
        /// StringTools.ExchangeMacroForText then substitutes the macros in aMacroText.
        /// aReportCollection must have a setting, and aReport's collection must have a folder with
        /// a project.
        /// </summary>
        public static string CreateStringFromMacro(Report aReport, ReportCollection aReportCollection, string aMacroText)
        {
            string lReturnText = StringTools.ExchangeMacroForText(aReport.CreateDocumentNumberMacroList(aReport.ReportCollection.Folder.Project, aReport.Predecessor, aReportCollection, aReportCollection.ReportCollectionSetting.CultureInfoForPrinting, (Agenda)null), aMacroText);
            return lReturnText;
        }

    }
}
