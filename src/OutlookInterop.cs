/*
 * Creates a mail in the local Outlook client through COM interop and either sends it from the
 * outbox or leaves it open in drafts. xMail_senden_Outlook sets the subject, adds recipients and
 * attaches database and file documents, followed by the report PDF and any XML beside it. It then
 * shows the inspector and calls addBodyTextesToMail. For RTF bodies that method merges the mail
 * text with the default signature, named by GetOutlookDefaultSignatureFromRegistry from the
 * registry and loaded by ReadSignature from the user's signature folder. Public static fields hold
 * the subject suffix choice, the send method releases the COM objects held in its locals in a
 * finally block, and EmailAttachmentModel pairs a report document with its send and print flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.Localization;
using Gartetix.GartetixX.Log;
using Exception = System.Exception;
using NameSpace = Microsoft.Office.Interop.Outlook.NameSpace;

namespace Gartetix.GartetixX.EmailX;


public class OutlookCOM
{
    /// <summary>
    /// These static values stay set between calls and are read only when emailFilteredActivated is
    /// true. Index 0 appends the localized "Filtered" text, 1 appends _subjectSufix and 2 adds
    /// nothing.
    /// </summary>
    public static int _selectedIndexSuffixRadioButton = 0;
    public static int _selectedIndexTextPreviewRadioButton = 0;
    public static string _subjectSufix = string.Empty;
 
    /// <summary>
    /// Returns true once the mail is sent or shown as a draft, and false when Outlook fails or the
    /// PDF cannot be attached; failures are logged, not thrown. Recipients come only from
    /// aFilteredTotalMailaddressList. With entwurf the item is created among drafts and stays open;
    /// otherwise it is created in the outbox and sent.
    /// </summary>
    public static bool xMail_senden_Outlook(EmailReportModel aEmailReportModel, string aPDFpath, List<string> aStoredInDBAttachmentPathList, 
                                            List<EmailAddressModel> aFilteredTotalMailaddressList, bool entwurf = false, bool openOutlookModal = true, bool emailFilteredActivated = false)
    {

        List<EmailAddressModel> thEmailAdressModelList = aEmailReportModel.EmailAddressModelList;

        List<EmailAttachmentModel> thEmailAttachmentModelList = aEmailReportModel.EmailAttachmentModelList;

        var MyMailSubject = aEmailReportModel.SubjectPlainText;

        // A blank or whitespace subject gets no suffix, and an index outside 0 to 2 keeps the
        // plain subject. Example: subject "Report" with index 1 and suffix "v2" becomes "Report
        // v2".
        if (!string.IsNullOrWhiteSpace(aEmailReportModel.SubjectPlainText))
        {
            if (emailFilteredActivated)
            {
                if (OutlookCOM._selectedIndexSuffixRadioButton == 0)
                {
                    MyMailSubject = aEmailReportModel.SubjectPlainText + " " + ProLocalization.resMan.GetString("Filtered");
                }
                if (OutlookCOM._selectedIndexSuffixRadioButton == 1)
                {
                    MyMailSubject = aEmailReportModel.SubjectPlainText + " " + OutlookCOM._subjectSufix;
                }
                if (OutlookCOM._selectedIndexSuffixRadioButton == 2)
                {
                    MyMailSubject = aEmailReportModel.SubjectPlainText;
                }
            }
            else
            {
                MyMailSubject = aEmailReportModel.SubjectPlainText;
            }
        }

        Microsoft.Office.Interop.Outlook.MailItem objOutlookMsg = null;
        MAPIFolder outbox = null;
        NameSpace ns = null;
        Application oApp = null;
        Recipient outlookRecipientInterOp = null;

        try
        {
            #region „Create OutlookInterOp“
            oApp = new Application { };
            ns = oApp.GetNamespace("mapi");
            // Logs on with no profile or password given, no dialog and a new session; Logoff
            // further down runs only on the success path.
            ns.Logon(Missing.Value, Missing.Value, false, true);

            if (entwurf)
            {
                outbox = ns.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
            }
            else
            {
                outbox = ns.GetDefaultFolder(OlDefaultFolders.olFolderOutbox);
            }

            System.Threading.Thread.Sleep(2000);

            // The item is created inside the chosen folder, so a draft already sits in the drafts
            // folder before anything else is set.
            objOutlookMsg = (MailItem)outbox.Items.Add(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
            objOutlookMsg.Importance = OlImportance.olImportanceNormal;
            #endregion

            #region „Start and configurate Outlook“
            foreach (EmailAddressModel MyMailAddress in aFilteredTotalMailaddressList)
            {
                // Null entries in the list are skipped.
                if (MyMailAddress != null)
                {
                    // Each recipient is released before the next is added; the finally block
                    // releases the last one.
                    if (outlookRecipientInterOp != null && Marshal.IsComObject(outlookRecipientInterOp))
                    {
                        Marshal.ReleaseComObject(outlookRecipientInterOp);
                    }
                    // Only MailAddress is passed; the company and employee names of the model are
                    // not used for the recipient.
                    outlookRecipientInterOp = objOutlookMsg.Recipients.Add(MyMailAddress.MailAddress);

                    // A SendingAs value other than SendTo, CC or BCC leaves the type the recipient
                    // received from Recipients.Add.
                    if (MyMailAddress.SendingAs == EmailAddressingType.SendTo)
                    {
                        outlookRecipientInterOp.Type = (int)OlMailRecipientType.olTo;
                    }
                    if (MyMailAddress.SendingAs == EmailAddressingType.CC)
                    {
                        outlookRecipientInterOp.Type = (int)OlMailRecipientType.olCC;
                    }
                    if (MyMailAddress.SendingAs == EmailAddressingType.BCC)
                    {
                        outlookRecipientInterOp.Type = (int)OlMailRecipientType.olBCC;
                    }
                }
            }

            // Resolves all recipients once after they are added; its result is not checked here.
            objOutlookMsg.Recipients.ResolveAll();

            // An empty subject is replaced by a single space.
            if (MyMailSubject.Length > 0)
            {
                objOutlookMsg.Subject = MyMailSubject;
            }
            else
            {
                objOutlookMsg.Subject = " ";
            }

            // 1-based position for the next attachment. It rises by one for each attachment added
            // across the database, file, PDF and XML steps.
            int counter_attachment = 1;
            #endregion

            #region „DB Attachments“
            try
            {
                #region "DBAttachments"
                // Each path in aStoredInDBAttachmentPathList is attached by value under its file
                // name, in list order.
                foreach (string attachmentPath in aStoredInDBAttachmentPathList)
                {
                    objOutlookMsg.Attachments.Add(attachmentPath,
                                                  Type: OlAttachmentType.olByValue,
                                                  Position: counter_attachment,
                                                  DisplayName: Path.GetFileName(attachmentPath));
                    counter_attachment++;
                }
                #endregion



                // Takes only documents marked WillBeSended and not stored in the database;
                // database documents are left to the path list above. A file missing on disk is
                // skipped without a log entry and uses up no position.
                foreach (EmailAttachmentModel attachment in from attachment in thEmailAttachmentModelList where attachment.WillBeSended && !attachment.ReportItemDocument.StoredInDatabase select attachment)
                {
                    string attachmentName = Path.GetFileName(attachment.ReportItemDocument.DocumentFullPath);
                    if (File.Exists(attachment.ReportItemDocument.DocumentFullPath))
                    {
                        objOutlookMsg.Attachments.Add(attachment.ReportItemDocument.DocumentFullPath,
                                                      Type: OlAttachmentType.olByValue,
                                                      Position: counter_attachment,
                                                      DisplayName: attachmentName);
                        counter_attachment++;
                    }
                }

     
            }
            catch (Exception except)
            {
                // After a failure in this step, the mail goes on without the remaining database or
                // file attachments.
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Error, "EmailController.xMail_senden_Outlook", "Error: Attach Attachments to Outlook Obj", except);
            }
            #endregion

            #region „PDF and XML“
            try
            {
                string attachmentname = Path.GetFileName(aPDFpath);
                // GetFullPath turns a relative aPDFpath into an absolute one against the current
                // directory.
                string fullname = Path.GetFullPath(aPDFpath);

                objOutlookMsg.Attachments.Add(fullname,
                                              Type: Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue,
                                              Position: counter_attachment,
                                              DisplayName: attachmentname);

                // The XML is expected next to the PDF with the same name.
                string xmlname = Path.ChangeExtension(attachmentname, ".xml");
                string xmlfullname = Path.ChangeExtension(fullname, ".xml");
                if (File.Exists(xmlfullname))
                {
                    // Example: report.pdf at position 3 puts report.xml at position 4 and leaves
                    // the counter at 5.
                    counter_attachment++;
                    objOutlookMsg.Attachments.Add(xmlfullname,
                                                  Type: Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue,
                                                  Position: counter_attachment,
                                                  DisplayName: xmlname);

                }
                counter_attachment++;
            }
            catch (Exception except)
            {
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Error, "EmailController.xMail_senden_Outlook", "Error: Attach PDF Protocoll", except);
                // Without the report the mail is neither shown nor sent.
                return false;
            }
            #endregion

            // The inspector is displayed before the body is written, so the plain or HTML text is
            // placed in front of whatever body the item holds at that point.
            objOutlookMsg.GetInspector.Display(Type.Missing);

            addBodyTextesToMail(aEmailReportModel, objOutlookMsg, oApp);

            if (entwurf)
            {
                // openOutlookModal decides whether Display blocks until the user closes the mail
                // window.
                objOutlookMsg.Display(openOutlookModal);
            }
            else
            {
                objOutlookMsg.Display(Type.Missing);
                // Without entwurf the window is shown and the item is sent straight away.
                objOutlookMsg.Send();
            }

            #region „COM Cleanup“
            // The finally block below releases the COM objects whether this is reached or not,
            // including after the early return on a PDF failure.
            ns.Logoff();
            #endregion

            return true;
        }
        catch (Exception except)
        {
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Error,
            "EmailController.xMail_senden_Outlook", 
            "Error while interacting with Outlook Interop ", 
            except);
            return false;
        }
        finally
        {
            #region "Cleanup"
            if (objOutlookMsg != null && Marshal.IsComObject(objOutlookMsg))
            {
                Marshal.ReleaseComObject(objOutlookMsg);
            }
            if (outbox != null && Marshal.IsComObject(outbox))
            {
                Marshal.ReleaseComObject(outbox);
            }
            if (ns != null && Marshal.IsComObject(ns))
            {
                Marshal.ReleaseComObject(ns);
            }
            if (oApp != null && Marshal.IsComObject(oApp))
            {
                Marshal.ReleaseComObject(oApp);
            }
            if (outlookRecipientInterOp != null && Marshal.IsComObject(outlookRecipientInterOp))
            {
                Marshal.ReleaseComObject(outlookRecipientInterOp);
            }
            #endregion
        }
    }

    /// <summary>
    /// Returns the name of the signature Outlook uses for new mails, read from the current user's
    /// registry under the default profile, or an empty string. Only a version starting with "16" is
    /// looked up. Any other version, a null application or an empty version gives an empty name.
    /// </summary>
    private static string GetOutlookDefaultSignatureFromRegistry(Application oApp)
    {
        var thSignatureName = string.Empty;

        string EmailVersion = string.Empty;
        RegistryKey rk = null;
        try
        {
            if (oApp != null)
            {
                if (!string.IsNullOrWhiteSpace(oApp.Version))
                {
                    EmailVersion = oApp.Version;
                    // The first two characters are the major version, so "16.0" yields "16".
                    EmailVersion = EmailVersion.Substring(0, 2);

                    ////14.0	Outlook 2010
                    ////16.0	Outlook 2016
                    ////16.0	Outlook 2019
                    ////16.0	Outlook 2019 ProPlus
                    ////16.0	Microsoft 365	

                    if (EmailVersion == "16") // 
                    {
                        // Registry Path for Outlook 2016.
                        rk = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office\\16.0\\Outlook\\Profiles\\" + oApp.DefaultProfileName + "\\9375CFF0413111d3B88A00104B2A6676"); // 

                        var subkeys = rk.GetSubKeyNames();

                        // Scans every subkey of the profile key; when several carry a "New
                        // Signature" value, the last one read wins.
                        foreach (var item in subkeys)
                        {
                            using (RegistryKey lSubKey = rk.OpenSubKey(item))
                            {
                                if (lSubKey.GetValueNames().Contains("New Signature"))
                                {
                                    thSignatureName = lSubKey.GetValue("New Signature").ToString();
                                }
                            }
                        }
                    }

                    return thSignatureName;
                }
            }
            return string.Empty;
        }
        catch (Exception except)
        {
            // Any failure, such as an absent profile key, is logged with the version and key name
            // and yields an empty name.
            ErrorLogger.StaticLogger.Log(ErrorLogLevel.Error, "GetOutlookDefaultSignatureFromRegistry", "failed to get DefaultSignature from Registry Version: " + EmailVersion + " | RegistryKey: " + rk?.Name, except);
            return string.Empty;
        }
        finally
        {
            // rk is closed on every path; the subkeys are closed by their using blocks.
            rk?.Close();
        }
    }

    // Routine zum Auslesen der Signatur  
    public static string ReadSignature(string SignatureName, int aTextType)
    {
        // Legt Signaturordner fest (Standordt Windows)
        string SigPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Signatures";

        // aTextType selects the file type: 0 for .txt, 1 for .htm, 2 for .rtf. Any other value, a
        // missing folder or no matching file returns an empty string.
        var sigstring = string.Empty;

        // Prüft, ob Signaturordner existiert
        DirectoryInfo dirInfo = new DirectoryInfo(SigPath);
        if (dirInfo.Exists)
        {
            if (aTextType == 0)
            {
                //die Signatur txt
                foreach (FileInfo file in dirInfo.GetFiles("*.txt"))
                {
                    // The name match ignores case, so "Work" finds WORK.TXT, and the first match
                    // is returned at once.
                    if (file.Name.ToUpper() == SignatureName.ToUpper() + ".TXT")
                    {
                        sigstring = File.ReadAllText(file.FullName, System.Text.Encoding.Default);

                        if (!string.IsNullOrEmpty(sigstring))
                        {
                            // Strips the extension, so Work.txt gives Work.
                            string filenameWithoutExtension = file.Name.Replace(file.Extension, string.Empty);
                            // Relative references to the signature's "<name>_files/" folder become
                            // absolute under SigPath. For example, "Work_files/image1.png" turns
                            // into SigPath + "/Work_files/image1.png".
                            sigstring = sigstring.Replace(filenameWithoutExtension + "_files/", SigPath + "/" + filenameWithoutExtension + "_files/");

                        }
                        return sigstring;
                    }
                }
            }
            else if (aTextType == 1)
            {
                //die Signatur html
                foreach (var file in dirInfo.GetFiles("*.htm"))
                {
                    if (file.Name.ToUpper() == SignatureName.ToUpper() + ".HTM")
                    {
                        sigstring = File.ReadAllText(file.FullName, System.Text.Encoding.Default);

                        if (!string.IsNullOrEmpty(sigstring))
                        {
                            string filenameWithoutExtension = file.Name.Replace(file.Extension, string.Empty);
                            sigstring = sigstring.Replace(filenameWithoutExtension + "_files/", SigPath + "/" + filenameWithoutExtension + "_files/");

                        }
                        return sigstring;
                    }
                }
            }
            else if (aTextType == 2)
            {
                //die Signatur rtf
                foreach (FileInfo file in dirInfo.GetFiles("*.rtf"))
                {
                    if (file.Name.ToUpper() == SignatureName.ToUpper() + ".RTF")
                    {
                        // RTF is read with this fixed code page, instead of the Encoding.Default
                        // used for the text and HTML files.
                        var encode28591 = System.Text.Encoding.GetEncoding(28591);

                       sigstring = File.ReadAllText(file.FullName, encode28591);

                        if (!string.IsNullOrEmpty(sigstring))
                        {
                            string filenameWithoutExtension = file.Name.Replace(file.Extension, string.Empty);
                            sigstring = sigstring.Replace(filenameWithoutExtension + "_files/", SigPath + "/" + filenameWithoutExtension + "_files/");

                        }
                        return sigstring;
                    }
                }
            }
        }

        return sigstring;
    }

    /// <summary>
    /// Writes the mail text in the item's current body format. Plain and HTML text go in front of
    /// the existing body, while RTF replaces the body with the text plus the default signature read
    /// from disk. Any other format leaves the body unchanged.
    /// </summary>
    public static void addBodyTextesToMail(EmailReportModel aEmailReportModel, MailItem objOutlookMsg, Application oApp)
    {
        // Plain text is added only when non-empty, while the HTML branch below adds the text even
        // when it is empty.
        if (aEmailReportModel.PlainMailtext.Length > 0 && objOutlookMsg.BodyFormat == OlBodyFormat.olFormatPlain)
        {
            objOutlookMsg.Body = aEmailReportModel.PlainMailtext + objOutlookMsg.Body;
        }

        if (objOutlookMsg.BodyFormat == OlBodyFormat.olFormatRichText)
        {
            string RTFwithSign = "";

            // An empty or whitespace RTFMailtext leaves the RTF body as it is.
            if (!string.IsNullOrWhiteSpace(aEmailReportModel.RTFMailtext))
            {
                byte[] rtfArray;
                string signatur = string.Empty;


                signatur = ReadSignature(GetOutlookDefaultSignatureFromRegistry(oApp), 2);



                // Merges two RTF documents into one: the mail text keeps its own formatting and
                // the signature takes the formatting of the text it is appended to. With no
                // signature found, an empty string is appended.
                using (RichEditDocumentServer server = new RichEditDocumentServer
                {
                }
                   )
                {
                    server.CreateNewDocument();
                    server.Document.AppendRtfText(aEmailReportModel.RTFMailtext, InsertOptions.KeepSourceFormatting);
                    server.Document.AppendRtfText(signatur, InsertOptions.MatchDestinationFormatting);
                    RTFwithSign = server.RtfText;
                }

                // RTFBody takes bytes, so the merged text is encoded with the mail's internet code
                // page.
                Encoding oEncoding = Encoding.GetEncoding(objOutlookMsg.InternetCodepage);

                // If the merge produced no text, the raw mail RTF is used without a signature.
                if (RTFwithSign == "")
                {
                    rtfArray = oEncoding.GetBytes(aEmailReportModel.RTFMailtext);
                }
                else
                {
                    rtfArray = oEncoding.GetBytes(RTFwithSign);
                }

                objOutlookMsg.RTFBody = rtfArray;
            }
        }


        if (objOutlookMsg.BodyFormat == OlBodyFormat.olFormatHTML)
        {
            objOutlookMsg.HTMLBody = aEmailReportModel.HTMLMailtext + objOutlookMsg.HTMLBody;
        }
    }
}

public class EmailAttachmentModel
{
    public ReportItemDocument ReportItemDocument { get; set; }

    public bool WillBeSended { get; set; }

    public bool WillBePrintedInPDF { get; set; }

    public EmailAttachmentModel(ReportItemDocument aDocument)
    {
        ReportItemDocument = aDocument;
    }

    public bool isExisting
    {
        get
        {
            // Documents stored in the database count as existing without a disk check; other
            // documents need a file at DocumentFullPath.
            if (ReportItemDocument.StoredInDatabase || File.Exists(ReportItemDocument.DocumentFullPath))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Writes the flags back as the document's AttachmentType, with printing taking precedence.
    /// Both flags true gives PrintedInPDF, only WillBeSended gives Email, and neither gives
    /// Activated.
    /// </summary>
    public void UpdateReportItemDocumentWithEmailInformation()
    {
        if (WillBePrintedInPDF)
        {
            ReportItemDocument.AttachmentType = AttachmentType.PrintedInPDF;
        }
        else if (WillBeSended)
        {
            ReportItemDocument.AttachmentType = AttachmentType.Email;
        }
        else
        {
            ReportItemDocument.AttachmentType = AttachmentType.Activated;
        }
    }
}
