/*
 * Builds a GroupWise mail from a report model through the GroupWise COM object model, saves it as
 * a draft, and then either sends it or opens the draft in the client for the user. SendMail runs
 * one linear sequence. It connects and logs in, then creates a message in the work folder. It
 * fills in the recipients, subject, RTF body and attachments. It registers the message as a draft
 * and then sends or opens it. The public static suffix fields are shared settings read on each
 * call to pick the subject ending when the filter flag is set.
 */
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Gartetix.GartetixX.EmailX
{
  public class GroupwiseCOM
  {
    /// <summary>
    /// Shared by all callers. For a filtered mail, 0 appends the localized "Filtered" word, 1
    /// appends _subjectSufix, 2 keeps the subject as it is, and any other value sets no subject on
    /// the message.
    /// </summary>
    public static int _selectedIndexSuffixRadioButton = 0;
    public static int _selectedIndexTextPreviewRadioButton = 0;
    public static string _subjectSufix = string.Empty;

    /// <summary>
    /// Returns the last stage reached as a GroupwiseErrorCodes value: Completed on success,
    /// otherwise the stage held in resultCode when the exception was thrown, so the caller can tell
    /// how far the call got.
    /// </summary>
    public static GroupwiseErrorCodes SendMail(EmailReportModel aEmailReportModel, string aPDFpath, List<EmailAddressModel> aFilteredTotalMailaddressList, List<string> aStoredInDBAttachmentPathList, bool aSendDirectly = false, bool aEmailFilterActivated = false)
    {
      // resultCode is advanced before each step that can fail. It stays GettingMessages from the
      // work folder access through recipients, subject, body and attachments, so a failure
      // anywhere there reports GettingMessages; only the direct send path moves it to
      // SendingMessage.
      GroupwiseErrorCodes resultCode = GroupwiseErrorCodes.OpeningConnection;
      GroupwareTypeLibrary.Account mySifAcc = null;
      GroupwareTypeLibrary.Messages myGWMessages = null;
      GroupwareTypeLibrary.Message gwMessage = null;
      try
      {
        GroupwareTypeLibrary.ApplicationClass myApplication = new GroupwareTypeLibrary.ApplicationClass();
        resultCode = GroupwiseErrorCodes.ConnectionOpened;
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Info, "Groupwise COM Interface", "Connection established");
        // The user name comes from the "GWusr" entry of the current user's JSON settings. The
        // password argument is empty, and egwAllowPasswordPrompt lets GroupWise ask the user for
        // it.
        mySifAcc = myApplication.Login(SettingsManager.GetPropertyFromJsonText<string>(RightsManager.CurrentUserSettings, "GWusr"), null, "", GroupwareTypeLibrary.LoginConstants.egwAllowPasswordPrompt, null);
        resultCode = GroupwiseErrorCodes.LoginEstablished;
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Info, "Groupwise COM Interface", "Login successful");
        resultCode = GroupwiseErrorCodes.GettingMessages;
        myGWMessages = mySifAcc.WorkFolder.Messages;
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Info, "Groupwise COM Interface", "Messages opened");
        gwMessage = myGWMessages.Add();
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Info, "Groupwise COM Interface", "New message created");

        GroupwareTypeLibrary.Recipients gwRecipients = gwMessage.Recipients;
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Info, "Groupwise COM Interface", "Recipients opened");

        // Each address goes to To, CC or blind copy according to its SendingAs value; any other
        // value is skipped. Every recipient gets the same display name.
        foreach (var gwRecipient in aFilteredTotalMailaddressList)
        {
          switch (gwRecipient.SendingAs)
          {
            case EmailAddressingType.To:
              gwRecipients.Add(gwRecipient.MailAddress, "GARTETIX", GroupwareTypeLibrary.AddressTargetTypeConstants.egwTo);
              break;
            case EmailAddressingType.Cc:
              gwRecipients.Add(gwRecipient.MailAddress, "GARTETIX", GroupwareTypeLibrary.AddressTargetTypeConstants.egwCC);
              break;
            case EmailAddressingType.Bcc:
              gwRecipients.Add(gwRecipient.MailAddress, "GARTETIX", GroupwareTypeLibrary.AddressTargetTypeConstants.egwBC);
              break;
          }
        }
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Info, "Groupwise COM Interface", "Recipients added");

        // Resolution is done once for the whole list, after every recipient has been added.
        gwRecipients.Resolve();
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Info, "Groupwise COM Interface", "Recipients resolved");
        gwMessage.FromText = mySifAcc.RootFolder.Name;

        // A blank or whitespace-only subject is never written, whatever the filter settings are.
        if (!string.IsNullOrWhiteSpace(aEmailReportModel.SubjectPlainText))
        {
          if (aEmailFilterActivated)
          {
            if (_selectedIndexSuffixRadioButton == 0)
              gwMessage.Subject.PlainText = aEmailReportModel.SubjectPlainText + " " + Localization.ProLocalization.resMan.GetString("Filtered");
            if (_selectedIndexSuffixRadioButton == 1)
              gwMessage.Subject.PlainText = aEmailReportModel.SubjectPlainText + " " + _subjectSufix;
            if (_selectedIndexSuffixRadioButton == 2)
              gwMessage.Subject.PlainText = aEmailReportModel.SubjectPlainText;
          }
          else
          {
            gwMessage.Subject.PlainText = aEmailReportModel.SubjectPlainText;
          }
        }

        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Info, "Groupwise COM Interface", "Mail-Subject added");

        gwMessage.BodyText.RTF = aEmailReportModel.RTFMailtext;
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Info, "Groupwise COM Interface", "Mail text added");


        GroupwareTypeLibrary.Attachments gwAttachments = gwMessage.Attachments;
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Info, "Groupwise COM Interface", "Attachments-Interface opened");

        // Attachment order: report documents that are marked to be sent, exist and are not stored
        // in the database; then the PDF; then an XML file beside it if one exists; then the paths
        // of documents taken from the database.
        List<string> pdfAttachPathsList = aEmailReportModel.EmailAttachmentModelList.Where(eam => eam.WillBeSended && eam.isExisting && !eam.ReportItemDocument.StoredInDatabase).Select(eam => eam.ReportItemDocument.DocumentFullPath).ToList();
        pdfAttachPathsList.Add(aPDFpath);

        // Only the extension changes: C:\r\a.pdf gives C:\r\a.xml.
        string xmlPath = Path.ChangeExtension(aPDFpath, ".xml");
        if (File.Exists(xmlPath))
          pdfAttachPathsList.Add(xmlPath);
        pdfAttachPathsList.AddRange(aStoredInDBAttachmentPathList);

        foreach (var attPath in pdfAttachPathsList)
          gwAttachments.Add(attPath, GroupwareTypeLibrary.AttachmentTypeConstants.egwFile, Path.GetFileName(attPath));

        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Info, "Groupwise COM Interface", "Attachments added");

        // Registers the composed message in the work folder as a draft from the account owner,
        // stamped with the current time. The returned message carries the MessageID that is opened
        // below.
        var gwCommitedMessage = myGWMessages.AddExistingMessage(mySifAcc.Owner.DisplayName, mySifAcc.Owner.EMailAddress, null, DateTime.Now, GroupwareTypeLibrary.MessageBoxTypeConstants.egwDraft, default(GroupwareTypeLibrary.MessageStatusConstants), GroupwareTypeLibrary.MessagePriorityConstants.egwNormal, default(GroupwareTypeLibrary.MessageSecurityConstants), gwMessage);

        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Info, "Groupwise COM Interface", "Mail message synchronized with client");

        if (aSendDirectly)
        {
          resultCode = GroupwiseErrorCodes.SendingMessage;
          gwMessage.Send();
        }
        else
        {
          // Without direct sending, the GroupWise Commander ItemOpen command opens the stored
          // draft by its MessageID so the user can review and send it. The command's output string
          // is not read.
          GroupWiseCommander.GWCommanderClass gwCommander = new GroupWiseCommander.GWCommanderClass();
          gwCommander.Execute($"ItemOpen (\"{gwCommitedMessage.MessageID}\")", out string gwCommanderOut);
        }
        resultCode = GroupwiseErrorCodes.Completed;
        return resultCode;
      }
      catch (Exception ex)
      {
        // The exception is logged together with the stage reached, and that stage is returned
        // instead of rethrowing.
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.ERROR, "Groupwise COM Interface", resultCode, ex);
        return resultCode;
      }
      finally
      {
        // Runs on success and failure alike, so "Connection closed" is logged after every call.
        mySifAcc = null;
        myGWMessages = null;
        gwMessage = null;
        ErrorLogger.StaticLogger.Log(ErrorLogLevel.Info, "Groupwise COM Interface", "Connection closed");
      }
    }
  }
}
