using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.Log;
using Gartetix.GartetixX.Tools;

namespace Gartetix.GartetixX.Printing
{
    /// <summary>
    /// 5 is the PDF that goes with an e-mail.
    /// </summary>
    public enum PrintType
    {
        EmailPdf = 5
    }

    public enum Status_PrintEngine
    {
        Written = 0,
        NothingToPrint = 1,
        Failed = 10
    }

    public enum PrintDocumentType
    {
        EmailReportEML = 0,
        EmailAgendaEML = 1
    }

    public enum AfterPrintAction
    {
        NothingSpecified = 0
    }

    public class PrintingFilter
    {
    }

    public class TemplateXBase
    {
    }

    /// <summary>
    /// The print engine's entry points and what they prepare; the engine itself is in PrintEngine.cs.
    /// </summary>
    public static partial class PrintingStaticMethods
    {
        /// <summary>
        /// The status of the last print that ran on a worker thread.
        /// </summary>
        public static Status_PrintEngine StatusForAsyncPrinting;

        /// <summary>
        /// Writes under aGuid the historic item states that the items of the report list as not to be printed.
        /// </summary>
        public static bool PrepareExclusionListHistory(CurrentUserEnvironment aEnvironment, ReportCollectionSetting aSetting, int aReportId, Entities aContext, Guid aGuid)
        {
            List<int> lIds = aContext.ReportItems.Where(s => s.ReportID == aReportId).ToList()
                                     .SelectMany(s => s.HistoricItemIdsNotToBePrinted).Distinct().ToList();
            SearchValue.InsertData(aGuid, lIds, aContext.Database.Connection);
            return true;
        }

        /// <summary>
        /// Writes under aGuid the items of the setting's collection without changes, in the reports up to
        /// aReportCode (or, with aOnlyThisReport, in that report alone); codes are compared as numbers.
        /// </summary>
        public static bool PrepareExclusionListChanges(CurrentUserEnvironment aEnvironment, ReportCollectionSetting aSetting, string aReportCode, bool aOnlyThisReport, Entities aContext, Guid aGuid)
        {
            int lCollectionId = aSetting.ReportCollectionID;
            double lLimit = ReportCodeAsNumber(aReportCode);
            List<int> lIds = aContext.ReportItems.Where(s => s.Report.ReportCollectionID == lCollectionId && !s.ChangesWereMade)
                                     .Select(s => new { s.ReportItemID, s.Report.ReportCode }).ToList()
                                     .Where(s => aOnlyThisReport ? ReportCodeAsNumber(s.ReportCode) == lLimit : ReportCodeAsNumber(s.ReportCode) <= lLimit)
                                     .Select(s => s.ReportItemID).ToList();
            SearchValue.InsertData(aGuid, lIds, aContext.Database.Connection);
            return true;
        }

        /// <summary>
        /// A report code as a number, as SQL's CAST(code AS float) reads it: text that is no number counts as 0.
        /// </summary>
        internal static double ReportCodeAsNumber(string aReportCode)
        {
            double lNumber;
            return double.TryParse(aReportCode, NumberStyles.Float, CultureInfo.InvariantCulture, out lNumber) ? lNumber : 0;
        }

        /// <summary>
        /// The collection's DefaultDocumentNumber with the report's macros replaced.
        /// </summary>
        public static string GetDocumentNumberStringForEmail(CurrentUserEnvironment aEnvironment, Report aReport, Report aPredecessor, Project aProject, ReportCollection aReportCollection, Agenda aAgenda)
        {
            return StringTools.ExchangeMacroForText(
                aReport.CreateDocumentNumberMacroList(aProject, aPredecessor, aReportCollection, aReportCollection.ReportCollectionSetting?.CultureInfoForPrinting, aAgenda),
                aReportCollection.DefaultDocumentNumber);
        }
    }

    public static class PrintingUiStaticMethods
    {
        /// <summary>
        /// Stores a printed file with its kind in the database; false, logged, when that fails.
        /// </summary>
        public static bool SavePrintToDatabase(string aFile, string aDescription, PrintDocumentType aDocumentType, int? aReportId, int? aReportCollectionId, int aProjectId, Entities aContext, AfterPrintAction aAfterPrintAction, object aAfterPrintArgument)
        {
            try
            {
                aContext.PrintDocuments.Add(new PrintDocument
                {
                    DocumentType = (int)aDocumentType,
                    FileName = Path.GetFileName(aFile),
                    Description = aDescription,
                    ReportID = aReportId,
                    ReportCollectionID = aReportCollectionId,
                    ProjectID = aProjectId,
                    BinaryDocument = new BinaryDocument { OriginalDocument = File.ReadAllBytes(aFile) }
                });
                aContext.SaveChanges();
                // NothingSpecified is the only action after printing: nothing more is done.
                return true;
            }
            catch (Exception ex)
            {
                ErrorLogger.StaticLogger.Log(ErrorLogLevel.Error, "PrintingUiStaticMethods.SavePrintToDatabase", "Error while saving the print: " + aFile, ex);
                return false;
            }
        }
    }
}
