/*
 * Produces the PDF that goes out with an email, puts it in place, gathers the other files to
 * attach, and checks whether the configured mail client can be used. The two async generators run
 * the print engine on a worker thread and report their outcome through shared static state: the
 * path goes to PathForAsync and the engine status to PrintingStaticMethods.StatusForAsyncPrinting.
 * The synchronous protocol variant returns the path and an out status instead. Every generator
 * names its output after the file name of EmailReportModel.PdfPath inside the given folder, adding
 * .pdf when needed. CopyPDFFileToGivenDestination then copies that file and its .xml sibling to
 * PdfPath itself.
 */
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.Log;
using Gartetix.GartetixX.Printing;
using Gartetix.GartetixX.Tools;
using Gartetix.GartetixX.Message;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;

namespace Gartetix.GartetixX.EmailX
{
    public static class EmailController
    {
        /// <summary>
        /// Holds the result of the most recent async generation: the full PDF path on success, and
        /// an empty string on any failure or exception. The generators are async void and cannot be
        /// awaited, so this field and StatusForAsyncPrinting are the only way their outcome reaches
        /// other code. Overlapping runs share the field, and the run that finishes last decides its
        /// value.
        /// </summary>
        public static string PathForAsync;
        /// <summary>
        /// Builds the protocol PDF for a report in the background. The report's own collection is
        /// first updated with the email attachment settings, and then the print engine writes the
        /// file into aTargetFolder. Example: with aTargetFolder "T:\tmp" and PdfPath "D:\docs\Prot
        /// 7", a successful run leaves PathForAsync as "T:\tmp\Prot 7.pdf".
        /// </summary>
        public static async void GenerateProtocolPDFforMailAsync(
          CurrentUserEnvironment aEnvironment,
          Report aReport,
          LicenceCoreData aLicence,
          int aProjectId,
          EmailReportModel aEmailModel,
          string aTargetFolder,
          bool aCheckDocumentAvailability,
          PrintingFilter aPrintingFilter)
        {
            bool lSuccess = false;
            Status_PrintEngine lStatus = (Status_PrintEngine)0;
            try
            {
                ReportCollection lCollectionForEmail = aReport.ReportCollection;
                // The context is opened here and stays open across the await, so the print engine
                // on the worker thread can use it. It is disposed only after the engine returns.
                using (Entities lContext = CurrentState.GetDefaultEntities(false))
                {
                    // Runs before printing because the engine receives this same collection
                    // object, so it sees the updated setting.
                    aEmailModel.UpdateReportCollectionSettingWithEmailAttachmentInformation(
                        aEnvironment,
                        lCollectionForEmail.ReportCollectionSetting,
                        lContext);
                    // The chained assignment publishes the engine status to the shared
                    // StatusForAsyncPrinting as soon as the engine returns, and keeps a local copy
                    // for the checks below. Only status 0 counts as success.
                    PrintingStaticMethods.StatusForAsyncPrinting = lStatus = await Task.Run(() => PrintingStaticMethods.EngangeGartetixXPrintEngine_ForPrint(RightsManager.UserEnvironment, aLicence, aReport.ReportID, (PrintType)5, aTargetFolder, Path.GetFileName(aEmailModel.PdfPath), lContext, aCheckDocumentAvailability, false, true, lCollectionForEmail, new bool?(), (List<TemplateXBase>)null, aPrintingFilter));
                    if ((int)lStatus == 0)
                        lSuccess = true;
                }
                if (!lSuccess)
                {
                    // Status 1 is logged at a lower level with the no-items message, and every
                    // other non-zero status is logged as a PDF creation error. In both cases
                    // PathForAsync is cleared, so readers do not pick up a path from an earlier
                    // run.
                    if (lStatus == (Status_PrintEngine)1)
                        ErrorLogger.StaticLogger.Log((ErrorLogLevel)2, "EmailController.GenerateProtocolPDFforMailAsync", (object)"No items found for printengine.", (Exception)null);
                    else
                        ErrorLogger.StaticLogger.Log((ErrorLogLevel)4, "EmailController.GenerateProtocolPDFforMailAsync", (object)"Error while creating pdf.", (Exception)null);
                    EmailController.PathForAsync = string.Empty;
                }
                else
                {
                    string str = Path.Combine(aTargetFolder, Path.GetFileName(aEmailModel.PdfPath));
                    // GetExtension compares case-sensitively, so "Prot 7" and "Prot.v2" both get
                    // ".pdf" appended, and "Prot.PDF" becomes "Prot.PDF.pdf". The engine was given
                    // the name without this suffix.
                    if (Path.GetExtension(str) != ".pdf")
                        str += ".pdf";
                    EmailController.PathForAsync = str;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends up here, including one thrown inside the print engine, which
                // the await rethrows. The shared status is set to 10 so it no longer reads as the
                // success value 0, and the path is cleared.
                ErrorLogger.StaticLogger.Log((ErrorLogLevel)4, "EmailController.GenerateProtocolPDFforMailAsync", (object)"Error while creating pdf.", ex);
                PrintingStaticMethods.StatusForAsyncPrinting = (Status_PrintEngine)10;
                EmailController.PathForAsync = string.Empty;
            }
            finally
            {
                // Runs on every exit path, so the progress message is hidden after success,
                // failure and exceptions alike.
                MessageProgress.Hide();
            }
        }

        /// <summary>
        /// Agenda counterpart of the protocol generator. It skips the attachment-setting update and
        /// passes the agenda's invitation type to the agenda print engine with no collection. It
        /// treats every non-zero status as an error, without the separate no-items message. Results
        /// reach callers through the same shared PathForAsync and StatusForAsyncPrinting.
        /// </summary>
        public static async void GenerateAgendaPDFforMailAsync(
          Agenda aAgenda,
          LicenceCoreData aLicence,
          int aProjectId,
          EmailReportModel aEmailModel,
          string aTargetFolder)
        {
            bool lSuccess = false;
            Status_PrintEngine lStatus = (Status_PrintEngine)0;
            try
            {
                using (Entities lContext = CurrentState.GetDefaultEntities(false))
                {
                    PrintingStaticMethods.StatusForAsyncPrinting = lStatus = await Task.Run(() => PrintingStaticMethods.EngageGartetixXPrintEngine_Agenda(RightsManager.UserEnvironment, aLicence, aAgenda.AgendaID, aAgenda.InvitationType, (PrintType)5, aTargetFolder, Path.GetFileName(aEmailModel.PdfPath), lContext, true, (ReportCollection)null));
                    if ((int)lStatus == 0)
                        lSuccess = true;
                }
                if (!lSuccess)
                {
                    ErrorLogger.StaticLogger.Log((ErrorLogLevel)4, "EmailController.GenerateAgendaPDFforMailAsync", (object)"Error while creating pdf.", (Exception)null);
                    EmailController.PathForAsync = string.Empty;
                }
                else
                {
                    string str = Path.Combine(aTargetFolder, Path.GetFileName(aEmailModel.PdfPath));
                    if (Path.GetExtension(str) != ".pdf")
                        str += ".pdf";
                    EmailController.PathForAsync = str;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.StaticLogger.Log((ErrorLogLevel)4, "EmailController.GenerateAgendaPDFforMailAsync", (object)"Error while creating pdf.", ex);
                PrintingStaticMethods.StatusForAsyncPrinting = (Status_PrintEngine)10;
                EmailController.PathForAsync = string.Empty;
            }
            finally
            {
                MessageProgress.Hide();
            }
        }

        /// <summary>
        /// Synchronous protocol generator that prints with the caller's context. It returns the PDF
        /// path, or an empty string on any failure, and puts the engine status in lStatus. It
        /// prints only when the report has a collection with a setting. Otherwise lStatus stays 0
        /// even though the result is empty, so the returned path, not the status, tells callers
        /// whether a file exists. No printing filter is passed.
        /// </summary>
        public static string GenerateProtocolPDFforMail(
          CurrentUserEnvironment aEnvironment,
          LicenceCoreData aLicence,
          Report aReport,
          int aProjectId,
          EmailReportModel aEmailModel,
          Entities aContext,
          string aTempFolder,
          bool aCheckDocumentAvailability,
          out Status_PrintEngine lStatus)
        {
            bool success = false;
            lStatus = (Status_PrintEngine)0;
            string lResultPath;
            try
            {
                if (aReport.ReportCollection != null)
                {
                    if (aReport.ReportCollection.ReportCollectionSetting != null)
                    {
                        ReportCollection reportCollection = aReport.ReportCollection;
                        aEmailModel.UpdateReportCollectionSettingWithEmailAttachmentInformation(aEnvironment, reportCollection.ReportCollectionSetting, aContext);
                        aContext.Projects.Include(s => s.UserRightsProject).FirstOrDefault(x => x.ProjectID == aProjectId);
                        lStatus = PrintingStaticMethods.EngangeGartetixXPrintEngine_ForPrint(RightsManager.UserEnvironment, aLicence, aReport.ReportID, (PrintType)5, aTempFolder, Path.GetFileName(aEmailModel.PdfPath), aContext, aCheckDocumentAvailability, false, true, reportCollection, new bool?(), (List<TemplateXBase>)null, (PrintingFilter)null);
                        if ((int)lStatus == 0)
                            success = true;
                    }
                }
                if (!success)
                {
                    if (lStatus == (Status_PrintEngine)1)
                        ErrorLogger.StaticLogger.Log((ErrorLogLevel)2, "EmailController.simpleButtonCreatePdf_Click", (object)"No items found for printengine.", (Exception)null);
                    else
                        ErrorLogger.StaticLogger.Log((ErrorLogLevel)4, "EmailController.simpleButtonCreatePdf_Click", (object)"Error while creating pdf.", (Exception)null);
                    return "";
                }
                string str = Path.Combine(aTempFolder, Path.GetFileName(aEmailModel.PdfPath));
                if (Path.GetExtension(str) != ".pdf")
                    str += ".pdf";
                lResultPath = str;
            }
            catch (Exception ex)
            {
                ErrorLogger.StaticLogger.Log((ErrorLogLevel)4, "EmailController.GenerateProtocolPDFforMail", (object)"Error while creating pdf.", ex);
                // An exception sets lStatus to 10, so the out value differs from 0, and an empty
                // string is returned.
                lStatus = (Status_PrintEngine)10;
                return "";
            }
            return lResultPath;
        }

        /// <summary>
        /// Copies the generated PDF from the temp folder to the location in PdfPath, then copies
        /// its .xml sibling if one exists. A temporary PdfPath means the file stays where it is.
        /// Example: with temp "T:\tmp" and PdfPath "D:\docs\Prot 7", it copies "T:\tmp\Prot 7.pdf"
        /// to "D:\docs\Prot 7.pdf" and "T:\tmp\Prot 7.xml" to "D:\docs\Prot 7.xml".
        /// </summary>
        public static void CopyPDFFileToGivenDestination(
          EmailReportModel aEmailModel,
          string aTempFolder)
        {
            try
            {
                if (aEmailModel.IsTemporaryFile)
                    return;
                string path1 = Path.Combine(aTempFolder, Path.GetFileName(aEmailModel.PdfPath));
                string path2 = aEmailModel.PdfPath;
                if (Path.GetExtension(path1) != ".pdf")
                    path1 += ".pdf";
                if (Path.GetExtension(path2) != ".pdf")
                    path2 += ".pdf";
                // Copying over the old file keeps it when the copy fails.
                File.Copy(path1, path2, true);
                // The .xml name is derived from the already suffixed PDF path, so it shares the
                // PDF's base name. A missing .xml ends the method quietly.
                string str1 = Path.ChangeExtension(path1, ".xml");
                if (!File.Exists(str1))
                    return;
                string str2 = Path.ChangeExtension(path2, ".xml");
                File.Copy(str1, str2, true);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers are not told. A failed PDF copy also skips
                // the .xml copy.
                ErrorLogger.StaticLogger.Log((ErrorLogLevel)4, "EmailController.CopyPDFFileToGivenDestination", (object)("Error while moving PDF File to the Path: " + aEmailModel.PdfPath), ex);
            }
        }

        /// <summary>
        /// Writes each attachment that is marked for sending and stored in the database into the
        /// temp folder, and returns the written paths. Attachments held as files on disk are not
        /// handled here. Each document's original bytes are looked up by its binary document id and
        /// saved under its name with extension. FileMode.Create overwrites existing files, so two
        /// documents with the same name end up as one file whose path is listed twice.
        /// </summary>
        public static List<string> GenerateAttachmentsForMail(
          CurrentUserEnvironment aEnvironment,
          Entities aContext,
          List<EmailAttachmentModel> aAttachmentList,
          string aTempFolder)
        {
            List<string> stringList = new List<string>();
            using (IEnumerator<EmailAttachmentModel> enumerator = aAttachmentList.Where(x =>
            {
                if (x.WillBeSended)
                    return ((DocumentBase)x.ReportItemDocument).StoredInDatabase;
                return false;
            }).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    EmailAttachmentModel current = enumerator.Current;
                    try
                    {
                        // If no binary document matches, FirstOrDefault yields null and the
                        // property access throws. That exception is caught below, like any write
                        // error, so only this attachment is skipped and its path is not added.
                        MemoryStream memoryStream = new MemoryStream(aContext.BinaryDocuments.FirstOrDefault(x => x.BinaryDocumentID == current.ReportItemDocument.BinaryDocumentID).OriginalDocument);
                        string path = Path.Combine(aTempFolder, ((DocumentBase)current.ReportItemDocument).DocumentNameWithExtension);
                        using (FileStream fileStream = new FileStream(path, FileMode.Create))
                        {
                            memoryStream.WriteTo((Stream)fileStream);
                        }
                        stringList.Add(path);
                    }
                    catch (Exception ex)
                    {
                        aEnvironment.Log((ErrorLogLevel)4, "EmailController.GenerateAttachmentsForMail", (object)("Error while Creating local (AttachmentFile) ReportItemDocumentCode: " + ((DocumentBase)current.ReportItemDocument).Code), ex);
                    }
                }
            }
            return stringList;
        }

        /// <summary>
        /// Reports whether the mail client from the user's settings can be used, and returns that
        /// setting through the out parameter. The result is true without any check when
        /// RightsManager.OutlookEnabledByHosting is false or the setting is 0 or 7. Settings 1, 2
        /// and 4 each call the matching SystemTools install check, and any other value returns
        /// false.
        /// </summary>
        public static bool CheckIfClientIsInstalled(out EmailClients aSettingMailClient)
        {
            bool flag = false;
            aSettingMailClient = SettingsManager.GetEmailClientByCurrentUserSetting();
            if (!RightsManager.OutlookEnabledByHosting || (int)aSettingMailClient == 0 || aSettingMailClient == (EmailClients)7)
                flag = true;
            else if (aSettingMailClient == (EmailClients)1)
                flag = SystemTools.OutlookInstalled();
            else if (aSettingMailClient == (EmailClients)2)
                flag = SystemTools.IBMLotusInstalled();
            else if (aSettingMailClient == (EmailClients)4)
                flag = SystemTools.GroupWiseInstalled();
            return flag;
        }
    }
}
