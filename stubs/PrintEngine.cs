// Stand-in for the print engine, a renderer of the larger program that is not rebuilt here. It
// writes a plain one-page PDF (PdfPig) of what it is given, so that the mail jobs have a real file
// to attach. It is compiled into the main assembly, since PrintingStaticMethods is partial.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data.Entity;
using Gartetix.GartetixX.Data;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Gartetix.GartetixX.Printing
{
    public static partial class PrintingStaticMethods
    {
        /// <summary>
        /// The report's heading, its items and the documents that the setting's EMailAttachmentTypeList
        /// marks as printed in the PDF; NothingToPrint when the report has no items.
        /// </summary>
        public static Status_PrintEngine EngangeGartetixXPrintEngine_ForPrint(CurrentUserEnvironment aEnvironment, LicenceCoreData aLicence, int aReportId, PrintType aPrintType, string aTargetFolder, string aFileName, Entities aContext, bool aCheckDocumentAvailability, bool aPreview, bool aForEmail, ReportCollection aReportCollection, bool? aWithComments, List<TemplateXBase> aTemplates, PrintingFilter aPrintingFilter)
        {
            Report lReport = aContext.Reports.FirstOrDefault(s => s.ReportID == aReportId);
            List<int> lItemIds = aContext.ReportItems.Where(s => s.ReportID == aReportId).OrderBy(s => s.ReportItemID).Select(s => s.ReportItemID).ToList();
            if (lReport == null || !lItemIds.Any())
                return Status_PrintEngine.NothingToPrint;

            List<int> lPrintedIds = (aReportCollection.ReportCollectionSetting?.EMailAttachmentTypeList ?? new List<System.Tuple<int, AttachmentType>>())
                                    .Where(s => s.Item2 == AttachmentType.PrintedInPDF).Select(s => s.Item1).ToList();
            List<string> lLines = new List<string> { $"{aReportCollection.CollectionShort} {lReport.ReportCode}: {lReport.ReportSubject}" };
            lLines.AddRange(lItemIds.Select(s => "Item " + s));
            lLines.AddRange(aContext.Set<ReportItemDocument>().Where(s => lPrintedIds.Contains(s.ReportItemDocumentID))
                                    .Select(s => s.DocumentNameWithExtension).ToList().Select(s => "Document: " + s));
            WritePdf(aTargetFolder, aFileName, lLines);
            return Status_PrintEngine.Written;
        }

        /// <summary>
        /// The agenda's heading and its participants who are not deleted.
        /// </summary>
        public static Status_PrintEngine EngageGartetixXPrintEngine_Agenda(CurrentUserEnvironment aEnvironment, LicenceCoreData aLicence, int aAgendaId, InvitationType aInvitationType, PrintType aPrintType, string aTargetFolder, string aFileName, Entities aContext, bool aForEmail, ReportCollection aReportCollection)
        {
            Agenda lAgenda = aContext.Agendas.Include(s => s.ReportCollection).FirstOrDefault(s => s.AgendaID == aAgendaId);
            if (lAgenda == null)
                return Status_PrintEngine.NothingToPrint;

            List<string> lLines = new List<string> { $"{lAgenda.ReportCollection.CollectionShort} {aInvitationType} {aAgendaId}" };
            lLines.AddRange(aContext.AgendaProjectDatas.Where(s => s.AgendaID == aAgendaId && !s.IsDeleted)
                                    .Select(s => s.EmployeeProjectData.EmployeeLongName).ToList().Select(s => "Participant: " + s));
            WritePdf(aTargetFolder, aFileName, lLines);
            return Status_PrintEngine.Written;
        }

        /// <summary>
        /// One A4 page with a line each, written as aFolder\aFileName (".pdf" added when missing).
        /// </summary>
        private static void WritePdf(string aFolder, string aFileName, List<string> aLines)
        {
            PdfDocumentBuilder lBuilder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont lFont = lBuilder.AddStandard14Font(Standard14Font.Helvetica);
            PdfPageBuilder lPage = lBuilder.AddPage(PageSize.A4);
            double lTop = 800;
            foreach (string lLine in aLines.Take(45))
            {
                lPage.AddText(lLine, 12, new PdfPoint(50, lTop), lFont);
                lTop -= 16;
            }
            string lPath = Path.Combine(aFolder, aFileName);
            if (Path.GetExtension(lPath) != ".pdf")
                lPath += ".pdf";
            File.WriteAllBytes(lPath, lBuilder.Build());
        }
    }
}
