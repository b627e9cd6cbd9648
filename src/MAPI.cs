/*
 * Sends or saves a mail through Extended MAPI using the MAPIEx wrapper, with the report model's
 * subject, RTF text, filtered recipients and attachments. Each step runs only if the one before it
 * succeeded: Init, Login, opening the message store and outbox, then creating the message. Logout
 * and Term run only when their matching Login and Init succeeded. The method returns true only
 * when Send or Save reports success.
 */
using MAPIEx;
using Gartetix.GartetixX.Data;
using System.Collections.Generic;
using System.Linq;
using static MAPIEx.MAPIMessage;

namespace Gartetix.GartetixX.EmailX
{
  public class MAPI
  {
    [System.STAThread]
    public static bool SendMail(EmailReportModel aEmailReportModel, string aPDFpath, List<EmailAddressModel> aFilteredTotalMailaddressList, List<string> aStoredInDBAttachmentPathList, bool aSendDirectly = false)
    {
      bool messageWasSended = false;
      if (NetMAPI.Init())
      {
        NetMAPI myMapi = new NetMAPI();
        if (myMapi.Login())
        {
          if (myMapi.OpenMessageStore() && myMapi.OpenOutbox())
          {
            MAPIMessage msg = new MAPIMessage();
            if (msg.Create(myMapi, Importance.Normal))
            {
              // building the mail
              msg.SetSender("From Sender Name", "from mail address");
              // The subject is used as given, with no filter suffix, and no XML file beside the
              // PDF is attached here.
              msg.SetSubject(aEmailReportModel.SubjectPlainText);
              msg.SetRTF(aEmailReportModel.RTFMailtext);

              // To uses the default recipient type of AddRecipient; other SendingAs values are
              // skipped.
              foreach (var item2 in aFilteredTotalMailaddressList)
              {
                switch (item2.SendingAs)
                {
                  case EmailAddressingType.To:
                    msg.AddRecipient(item2.MailAddress);
                    break;
                  case EmailAddressingType.Cc:
                    msg.AddRecipient(item2.MailAddress, RecipientType.CC);
                    break;
                  case EmailAddressingType.Bcc:
                    msg.AddRecipient(item2.MailAddress, RecipientType.BCC);
                    break;
                  default:
                    break;
                }
              }

              // The PDF goes first, then selected report documents that exist and are not stored
              // in the database, then the documents taken from the database.
              msg.AddAttachment(aPDFpath);

              foreach (string item in aEmailReportModel.EmailAttachmentModelList.Where(eam => eam.WillBeSended && eam.isExisting && !eam.ReportItemDocument.StoredInDatabase).Select(eam => eam.ReportItemDocument.DocumentFullPath).ToList())
              {
                msg.AddAttachment(item);
              }

              foreach (string item in aStoredInDBAttachmentPathList)
              {
                msg.AddAttachment(item);
              }

              // With aSendDirectly false, the message is saved unsent in the store, where the user
              // can check and send it.
              if (aSendDirectly)
              {
                if (msg.Send())
                {
                  messageWasSended = true;
                }
              }
              else
              {
                messageWasSended = msg.Save();
              }
            }
          }
          // Logout runs whether or not the message was built, but only after a successful Login.
          myMapi.Logout();
        }
        NetMAPI.Term();
      }

      if (messageWasSended)
        return true;
      return false;
    }
  }
}
