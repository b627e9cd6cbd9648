/*
 * Builds a Lotus Notes mail memo through late-bound COM calls on the Notes session and UI
 * workspace, then either sends it or brings the memo window to the front for the user. SendMail
 * opens the mail database named by the MailServer and MailFile environment entries. It then polls
 * once a second for the UI database, its back-end database and a composed Memo. A single counter
 * gives those three waits a shared limit of 45 tries. Attachments travel through the Windows
 * clipboard as a file drop list pasted into the memo. The static suffix fields are shared settings
 * that pick the subject ending.
 */
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.Log;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Gartetix.GartetixX.EmailX
{
  public class LotusNotesCOM
  {
    /// <summary>
    /// Read on each call when the filtered flag is set: 0 appends the localized "Filtered" word, 1
    /// appends _subjectSufix, 2 keeps the subject as it is, and any other value sets no subject.
    /// </summary>
    public static int _selectedIndexSuffixRadioButton = 0;
    public static int _selectedIndexTextPreviewRadioButton = 0;
    public static string _subjectSufix = string.Empty;

    /// <summary>
    /// Returns true once the memo exists with its attachments, even if sending or window activation
    /// then fails. Returns false if a polling limit is reached or an exception occurs before that
    /// point.
    /// </summary>
    public static bool SendMail(EmailReportModel aEmailReportModel, string aPDFpath, List<EmailAddressModel> aFilteredTotalMailaddressList, List<string> aStoredInDBAttachmentPathList, bool aSendDirectly = false, bool emailFilteredEmail = false)
    {
      bool messageWasCreated = false;
      Type notesSessionT = null, notesUIWorkspaceT = null;
      object notesSession = null, notesUIWorkspace = null;
      try
      {
        // GetTypeFromProgID returns null when the ProgID is not registered. CreateInstance then
        // throws a non-COM exception, which the catch turns into false without logging it.
        notesSessionT = Type.GetTypeFromProgID("Notes.NotesSession");
        notesUIWorkspaceT = Type.GetTypeFromProgID("Notes.NotesUIWorkspace");

        notesSession = Activator.CreateInstance(notesSessionT);
        notesUIWorkspace = Activator.CreateInstance(notesUIWorkspaceT);

        string MailServer = (string)notesSessionT.InvokeMember("GetEnvironmentString", BindingFlags.InvokeMethod, null, notesSession, new object[] { "MailServer", true });

        string MailFile = (string)notesSessionT.InvokeMember("GetEnvironmentString", BindingFlags.InvokeMethod, null, notesSession, new object[] { "MailFile", true });

        notesUIWorkspaceT.InvokeMember("OpenDatabase", BindingFlags.InvokeMethod, null, notesUIWorkspace, new object[] { MailServer, MailFile });

        // i is not reset between the three polling loops, and each loop sleeps a second before
        // every try, so the limits 15, 30 and 45 are cumulative. If the UI database appears on the
        // 3rd try, i is 3, and the back-end database then gets up to 27 tries.
        int i = 0;
        object notesUIDatabase = null;
        do
        {
          if (i < 15)
          {
            Thread.Sleep(1000);
            notesUIDatabase = notesUIWorkspaceT.InvokeMember("GetCurrentDatabase", BindingFlags.InvokeMethod, null, notesUIWorkspace, null);
            i++;
          }
          else
          {
            return false;
          }
        }
        while (notesUIDatabase == null)
          ;
        object notesDatabase = null;
        do
        {
          if (i < 30)
          {
            Thread.Sleep(1000);
            notesDatabase = notesUIWorkspaceT.InvokeMember("Database", BindingFlags.GetProperty, null, notesUIDatabase, null);
            i++;
          }
          else
          {
            return false;
          }
        }
        while (notesDatabase == null)
          ;
        var t = notesDatabase.GetType();

        // create a new memo document to be mailed
        object notesUIDocument = null;
        do
        {
          if (i < 45)
          {
            Thread.Sleep(1000);
            // Composes a Memo form in the same mail database, retrying until a document is
            // returned or the shared counter reaches 45.
            notesUIDocument = notesUIWorkspaceT.InvokeMember("ComposeDocument", BindingFlags.InvokeMethod, null, notesUIWorkspace, new object[] { MailServer, MailFile, "Memo", 0, 0, true });
            i++;
          }
          else
          {
            return false;
          }
        }
        while (notesUIDocument == null)
          ;

        Type notesUIDocumentT = notesUIDocument.GetType();

        // Addresses are appended to the To, Copy To or Blind Copy To entry fields, each followed
        // by ", " so that several addresses stay separated; other SendingAs values are skipped.
        foreach (EmailAddressModel item2 in aFilteredTotalMailaddressList)
        {
          switch (item2.SendingAs)
          {
            case EmailAddressingType.To:
              notesUIDocumentT.InvokeMember("FieldAppendText", BindingFlags.InvokeMethod, null, notesUIDocument, new object[] { "EnterSendTo", item2.MailAddress + ", " });
              break;
            case EmailAddressingType.Cc:
              notesUIDocumentT.InvokeMember("FieldAppendText", BindingFlags.InvokeMethod, null, notesUIDocument, new object[] { "EnterCopyTo", item2.MailAddress + ", " });
              break;
            case EmailAddressingType.Bcc:
              notesUIDocumentT.InvokeMember("FieldAppendText", BindingFlags.InvokeMethod, null, notesUIDocument, new object[] { "EnterBlindCopyTo", item2.MailAddress + ", " });
              break;
            default:
              break;
          }
        }

        if (!string.IsNullOrWhiteSpace(aEmailReportModel.SubjectPlainText))
        {
          if (emailFilteredEmail)
          {
            if (_selectedIndexSuffixRadioButton == 0)
              notesUIDocumentT.InvokeMember("FieldSetText", BindingFlags.InvokeMethod, null, notesUIDocument, new object[] { "Subject", aEmailReportModel.SubjectPlainText + " " + Localization.ProLocalization.resMan.GetString("Filtered") });
            if (_selectedIndexSuffixRadioButton == 1)
              notesUIDocumentT.InvokeMember("FieldSetText", BindingFlags.InvokeMethod, null, notesUIDocument, new object[] { "Subject", aEmailReportModel.SubjectPlainText + " " + _subjectSufix });
            if (_selectedIndexSuffixRadioButton == 2)
              notesUIDocumentT.InvokeMember("FieldSetText", BindingFlags.InvokeMethod, null, notesUIDocument, new object[] { "Subject", aEmailReportModel.SubjectPlainText });
          }
          else
          {
            notesUIDocumentT.InvokeMember("FieldSetText", BindingFlags.InvokeMethod, null, notesUIDocument, new object[] { "Subject", aEmailReportModel.SubjectPlainText });
          }
        }

        // The cursor is placed in Body so that the later Paste inserts the attachments into the
        // body field.
        notesUIDocumentT.InvokeMember("GotoField", BindingFlags.InvokeMethod, null, notesUIDocument, new object[] { "Body" });
        notesUIDocumentT.InvokeMember("FieldAppendText", BindingFlags.InvokeMethod, null, notesUIDocument, new object[] { "Body", aEmailReportModel.PlainMailtext + "\r\n\r\n" });

        // Attachment order: report documents that are selected, exist and are not held in the
        // database; then the PDF; then an XML file beside it if one exists; then the documents
        // taken from the database.
        List<string> pdfAttachPathsList = aEmailReportModel.EmailAttachmentModelList.Where(eam => eam.WillBeSended && eam.isExisting && !eam.ReportItemDocument.StoredInDatabase).Select(eam => eam.ReportItemDocument.DocumentFullPath).ToList();
        pdfAttachPathsList.Add(aPDFpath);

        string xmlPath = Path.ChangeExtension(aPDFpath, ".xml");
        if (File.Exists(xmlPath))
          pdfAttachPathsList.Add(xmlPath);
        pdfAttachPathsList.AddRange(aStoredInDBAttachmentPathList);

        // The list always holds at least the PDF path, so the file drop list is never empty.
        // Setting it replaces whatever the clipboard held, and the clipboard is cleared right
        // after Paste has inserted the files.
        StringCollection files = new StringCollection();
        files.AddRange(pdfAttachPathsList.ToArray());
        Clipboard.SetFileDropList(files);
        notesUIDocumentT.InvokeMember("Paste", BindingFlags.InvokeMethod, null, notesUIDocument, null);
        Clipboard.Clear();

        // From here on a failure still returns true, because the memo already exists in Notes.
        messageWasCreated = true;

        if (aSendDirectly)
        {
          notesUIDocumentT.InvokeMember("Send", BindingFlags.InvokeMethod, null, notesUIDocument, null);
          object currentView = notesUIWorkspaceT.InvokeMember("CurrentView", BindingFlags.InvokeMethod, null, notesUIWorkspace, null);
          currentView.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, currentView, null); // close outbox to prevent duplicate sending
        }
        else
        {
          // Without direct sending, the memo window is found by its title and activated so the
          // user can review and send it.
          Microsoft.VisualBasic.Interaction.AppActivate((string)notesUIDocumentT.InvokeMember("WindowTitle", BindingFlags.GetProperty, null, notesUIDocument, null));
        }

        return true;
      }
      catch (Exception ex)
      {
        // Only COM exceptions, also as InvokeMember wraps them, are logged; other exceptions return
        // false, or true after the memo exists, without being logged.
        if (ex is COMException || ex.InnerException is COMException)
        {
          ErrorLogger.StaticLogger.Log(ErrorLogLevel.ERROR, "LotusNotesCOM.SendMail: COM-Connection was terminated", ex);
        }
        if (messageWasCreated)
          return true;
        return false;
      }
      finally
      {
        // Runs on every exit path, including the early false returns from the polling loops.
        notesSessionT = null;
        notesUIWorkspaceT = null;
        notesSession = null;
        notesUIWorkspace = null;
      }
    }

  }
}
