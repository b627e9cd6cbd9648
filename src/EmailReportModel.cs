/*
 * Gathers what is needed to compose one e-mail for a report or an agenda: project and collection
 * short names, report code, meeting date, subject macro, default and tailored mail text blocks,
 * recipient addresses built from participants, the PDF path and file name, and the documents to
 * attach. The report constructor works on a context supplied by the caller. It picks attachment
 * documents according to the collection's PrintAttachments range, using SearchValue rows keyed by
 * per-call GUIDs as temporary id lists, and deletes those rows before it returns. The agenda
 * constructor opens and disposes its own context, loads agenda participants and leaves the
 * attachment list empty. UpdateReportCollectionSettingWithEmailAttachmentInformation iterates
 * EmailAttachmentModelList, which only the two filling constructors create, and copies the
 * resulting document ids and types onto a setting after writing them to the work log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Gartetix.GartetixX.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Gartetix.GartetixX.Log;
using Gartetix.GartetixX.Printing;

namespace Gartetix.GartetixX.EmailX
{
  /// <summary>
  /// Data is held in public fields and auto-properties, so a caller can read or replace any of it
  /// after construction.
  /// </summary>
  public class EmailReportModel
  {
    /// <summary>
    /// Filled only by the report constructor: the report's mailing items that receive mail and are
    /// not deleted, with their employee data loaded.
    /// </summary>
    public List<ParticipantMailingItem> ParticipantsList;
    /// <summary>
    /// Filled only by the agenda constructor: the agenda's non-deleted participants, with their
    /// employee data loaded.
    /// </summary>
    public List<AgendaProjectData> AgendaProjectDataList;
    /// <summary>
    /// Set by the report constructor in the branch that matches the collection's PrintAttachments
    /// range, then trimmed by that branch's exclusion rules.
    /// </summary>
    public List<ReportItemDocument> ReportItemDocumentsList;
    public string tempPath;
    /// <summary>
    /// Set by the report constructor and passed on when the history exclusion list is prepared in
    /// the OnlyReportsAndExchange branch.
    /// </summary>
    private int _reportId;
    private int _agendaId;
    /// <summary>
    /// Backing field for EmailClient; the setter stores into it whatever the hosting rights are.
    /// </summary>
    private EmailClients _emailClient;

    public EmailClients EmailClient
    {
      get
      {
        // Without Outlook enabled by hosting, None is returned even if a client was stored, and
        // the stored value shows again once hosting allows it.
        EmailClients result = EmailClients.None;

        if (RightsManager.OutlookEnabledByHosting)
        {
          result = _emailClient;
        }

        return result;
      }
      set { _emailClient = value; }
    }
    public string ProjectShort { get; set; }
    public string ReportCollectionShort { get; set; }
    public string ReportCode { get; set; }

    /// <summary>
    /// Stays null when the report has no meeting date.
    /// </summary>
    public DateTime? ReportMeetingDate { get; set; }

    public string ReportSubject { get; set; }

    /// <summary>
    /// Both filling constructors set this to true.
    /// </summary>
    public bool IsTemporaryFile { get; set; }
    /// <summary>
    /// Set from the web remote download path for web remote users, otherwise from the collection's
    /// document path.
    /// </summary>
    public string PdfPath { get; set; }
    public string PdfFilename { get; set; }
    #region default mailtext

    /// <summary>
    /// For a report these are the collection's general text blocks, for an agenda its agenda text
    /// blocks; both are sorted by SortingNumber and carry their TextBlockTemplate.
    /// </summary>
    public List<ReportCollectionDefaultMailTextblock> DefaultMailTexblocksList { get; set; }
    /// <summary>
    /// Set only by the report constructor, so it stays null for an agenda.
    /// </summary>
    public List<ReportCollectionDefaultMailTextblock> DefaultMailTailoredTextblockList { get; set; }
    /// <summary>
    /// The project's templates of type TailoredTextBlock, in database order.
    /// </summary>
    public List<TextBlockTemplate> TextBlockTemplateList { get; set; }

    public string RTFMailtext { get; set; }
    public string HTMLMailtext { get; set; }
    public string PlainMailtext { get; set; }
    public string SubjectPlainText { get; set; }
    /// <summary>
    /// Taken from the collection's default e-mail subject for a report, or its default agenda
    /// e-mail subject for an agenda.
    /// </summary>
    public string SubjectMacroText { get; set; }
    
    #endregion
    /// <summary>
    /// Addresses from every participant are appended in participant order, and no duplicates are
    /// removed here.
    /// </summary>
    public List<EmailAddressModel> EmailAddressModelList { get; set; }
    /// <summary>
    /// Both filling constructors start this as an empty list.
    /// </summary>
    public List<EmailAddressModel> AlternativeDistributorsList { get; set; }
    /// <summary>
    /// One entry per selected document, in the order of ReportItemDocumentsList; empty for an
    /// agenda.
    /// </summary>
    public List<EmailAttachmentModel> EmailAttachmentModelList { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    public EmailReportModel()
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public EmailReportModel(CurrentUserEnvironment aEnvironment, Report aReport, int aProjectId, Entities aContext)
    {
      // These locals are the values captured by the LINQ lambdas below.
      Report lReport = aReport;
      int lProjectId = aProjectId;
      _reportId = aReport.ReportID;
      // The mail client depends on the application family, and an unknown family throws before any
      // query runs.
      if (RightsManager.CurrentApplicationFamily == GartetixApplicationFamily.GarteTix)
      {
        EmailClient = SettingsManager.GetEmailClientByCurrentUserSetting();
      }
      else if (RightsManager.CurrentApplicationFamily == GartetixApplicationFamily.Mobile)
      {
        // Mobile uses HTML5Mailer regardless of the user's setting; the hosting check in the
        // getter still applies.
        EmailClient = EmailClients.HTML5Mailer;
      }
      else
      {
        throw new Exception("Current application family not recognized.");
      }
      AlternativeDistributorsList = new List<EmailAddressModel>();



      //Loading all informations for project, collection-setting, defaultmailtexts, tailored textblocks
      #region project

      ProjectShort = aContext.Projects.FirstOrDefault(x => x.ProjectID == aProjectId && x.IsDeleted == false).ProjectShort;
      #endregion
      #region Default EMail

      // General text blocks of the report's collection, with their template loaded eagerly and
      // sorted by SortingNumber.
      DefaultMailTexblocksList = aContext.ReportCollectionDefaultMailTextblocks.Include(x => x.TextBlockTemplate).
                                  Where(x => x.ReportCollectionID == lReport.ReportCollectionID &&
                                            x.EmailTextBlockType == (int)EmailTextBlockType.GeneralText).OrderBy(s => s.SortingNumber).ToList();
      // The same query as above, restricted to the TailoredText type.
      DefaultMailTailoredTextblockList = aContext.ReportCollectionDefaultMailTextblocks.Include(x => x.TextBlockTemplate).
                                  Where(x => x.ReportCollectionID == lReport.ReportCollectionID &&
                                            x.EmailTextBlockType == (int)EmailTextBlockType.TailoredText).OrderBy(s => s.SortingNumber).ToList();
      TextBlockTemplateList = aContext.TextBlockTemplates.
                                  Where(x => x.ProjectID == lProjectId &&
                                            x.TextBlockTemplateType == (int)TextBlockTemplateType.TailoredTextBlock).ToList();
      SubjectMacroText = lReport.ReportCollection.DefaultEMailSubject;
      #endregion
      #region Reportitem/Historic Items/Risks/Changeorders for attachments

      // Three GUIDs key separate SearchValue sets: the ids of the threads touched by this report,
      // the history exclusion list and the changes exclusion list.
      var lSessionId = Guid.NewGuid();
      var lSessionIDForHistory = Guid.NewGuid();
      var lSessionIDForChanges = Guid.NewGuid();
      // These flags keep each exclusion list from being prepared more than once, including across
      // iterations of the loop in the All branch.
      bool lIdListLoadedHistory = false;
      bool lIdListLoadedChanges = false;
      // Each query is assigned only when its exclusion list is prepared, and it reads back the
      // rows stored under that list's GUID.
      DbQuery<int> lSearchValuesForHistoryExclusion = null;
      DbQuery<int> lSearchValuesForChangesExclusion = null;
      // Ids of the root items that appear in this report.
      var lItemsId = aContext.ReportItems.Where(s => s.ReportID == lReport.ReportID && s.IsRoot == true).Select(s => s.ReportItemID).ToList();
      // For follow-up items the root id is taken, so a thread continued in this report is counted
      // by its root.
      var lRootsId = aContext.ReportItems.Where(s => s.ReportID == lReport.ReportID && s.IsRoot == false).Select(s => s.RootID.Value).ToList();
      // The union removes duplicates: root 5 in this report plus a follow-up whose RootID is 5
      // give a single entry 5.
      HashSet<int> lListIdRep = new HashSet<int>(lItemsId);
      lListIdRep.UnionWith(lRootsId);
      try
      {
        // These rows are read back only by the All branch, through the searchvalues query.
        SearchValue.InsertData(lSessionId, lListIdRep, aContext.Database.Connection);
      }
      catch (Exception ex)
      {
        // A failed insert is only logged and construction continues; if no rows were written, the
        // All branch finds no threads and attaches nothing.
        aEnvironment.Log(ErrorLogLevel.Warning, this, "Error while inserting ReportIDs to SearchValues.", ex);
      }

      EmailAttachmentModelList = new List<EmailAttachmentModel>();
      string lDocumentIds = "";

      //get relevant documents
      if (lReport.ReportCollection.ReportCollectionSetting.PrintAttachments == PrintAttachmentRangeForPrint.OnlyThisSheet)
      {
        // Documents of this report's items that are not deleted and not attached to a comment,
        // joined with their binary documents.
        lDocumentIds =
          "SELECT * FROM ReportItemDocuments LEFT JOIN BinaryDocuments ON ReportItemDocuments.BinaryDocumentID = BinaryDocuments.BinaryDocumentID" +
          " LEFT JOIN ReportItems ON ReportItemDocuments.ReportItemID = ReportItems.ReportItemID WHERE ReportID = " + lReport.ReportID +
          " and ReportItemDocuments.isdeleted = 0 and ReportItemCommentID is null";
        // The raw SQL query does not fill navigation properties, so ReportItem is loaded for each
        // document separately in the loop below, with one query per document.
        ReportItemDocumentsList = new List<ReportItemDocument>(aContext.Database.SqlQuery<ReportItemDocument>(lDocumentIds));
        foreach (ReportItemDocument lDocument in ReportItemDocumentsList)
        {
          lDocument.ReportItem = aContext.ReportItems.FirstOrDefault(s => s.ReportItemID == lDocument.ReportItemID);
        }

        // A document is dropped if its item is NotPrintWholeItem, has no changes, or lists its own
        // id in HistoricItemIdsNotToBePrinted. Collecting the hits in a set first keeps each
        // document to a single removal match.
        HashSet<ReportItemDocument> lDocumentsToRemove =
            new HashSet<ReportItemDocument>(ReportItemDocumentsList.Where(s => s.ReportItem.NotPrintWholeItem).ToList());
        lDocumentsToRemove.UnionWith(ReportItemDocumentsList.Where(s => !s.ReportItem.ChangesWereMade).ToList());
        lDocumentsToRemove.UnionWith(ReportItemDocumentsList
            .Where(s => s.ReportItem.HistoricItemIdsNotToBePrinted.Contains(s.ReportItemID)).ToList());

        ReportItemDocumentsList.RemoveAll(s => lDocumentsToRemove.Contains(s));
      }
      else if (lReport.ReportCollection.ReportCollectionSetting.PrintAttachments == PrintAttachmentRangeForPrint.OnlyReportsAndExchange)
      {
        // Documents of all reports in the collection whose code does not exceed this report's
        // code, which is bound as @p0 and cast to float. With code "3", reports "1", "2" and "3"
        // qualify and "10" does not.
        lDocumentIds =
          "SELECT * FROM ReportItemDocuments LEFT JOIN BinaryDocuments ON ReportItemDocuments.BinaryDocumentID = BinaryDocuments.BinaryDocumentID" +
          " LEFT JOIN ReportItems ON ReportItemDocuments.ReportItemID = ReportItems.ReportItemID LEFT JOIN Reports ON Reports.ReportID = ReportItems.ReportID " +
          "WHERE ReportCollectionID =" + lReport.ReportCollectionID + " AND ReportCode <= CAST(@p0 AS float) " +
          "and ReportItemDocuments.isdeleted = 0 and ReportItemCommentID is null";
        // The report code is passed as the query's first parameter, which is the @p0 placeholder.
        ReportItemDocumentsList = new List<ReportItemDocument>(aContext.Database.SqlQuery<ReportItemDocument>(lDocumentIds, lReport.ReportCode));
        foreach (ReportItemDocument lDocument in ReportItemDocumentsList)
        {
          lDocument.ReportItem = aContext.ReportItems.FirstOrDefault(s => s.ReportItemID == lDocument.ReportItemID);
        }

        // Holds one entry per document whose item is a root, so a root with two documents is
        // checked twice with the same result.
        List<int> lRootIds = ReportItemDocumentsList.Where(s => s.ReportItem.IsRoot).Select(s => s.ReportItemID).ToList();
        // Used only to decide whether the exclusion lists are needed at all.
        List<ReportItem> lReportItemsWithDocs = ReportItemDocumentsList.Select(s => s.ReportItem).ToList();

        #region Check if all roots and comments have changes

        foreach (int rootId in lRootIds)
        {
          // Ordering by report code as a number makes the last element the newest state of the thread.
          // If that state is marked NotPrintWholeItem, the documents of the whole thread are dropped.
          var lReportItems = aContext.ReportItems.Include(s => s.Report).Where(s => (s.RootID == rootId || s.ReportItemID == rootId)).ToList().OrderBy(s => PrintingStaticMethods.ReportCodeAsNumber(s.Report.ReportCode)).ToList();
          //Last item is not to be printed
          if (lReportItems.Any() && lReportItems.Last().NotPrintWholeItem)
          {
            // Drops the documents of the root and of every follow-up in its thread.
            ReportItemDocumentsList.RemoveAll(s => s.ReportItem.ReportItemID == rootId || s.ReportItem.RootID == rootId);
            // Both lists come from the same tracking context, so the matching entities are the
            // same instances and Contains finds them.
            lReportItemsWithDocs.RemoveAll(s => lReportItems.Contains(s));
          }
        }

        #endregion

        // The exclusion lists are prepared only if some item still has documents.
        if (lReportItemsWithDocs.Any())
        {
          if (!lIdListLoadedHistory)
          {
            // The prepare call's return value becomes the flag, and the list is then read back
            // from SearchValues under the history GUID.
            lIdListLoadedHistory = PrintingStaticMethods.PrepareExclusionListHistory(aEnvironment, lReport.ReportCollection.ReportCollectionSetting, _reportId, aContext, lSessionIDForHistory);
            lSearchValuesForHistoryExclusion = aContext.SearchValues.Where(sv => sv.Guid == lSessionIDForHistory)
                                                       .Select(sv => sv.IntValue) as DbQuery<int>;
          }
          if (!lIdListLoadedChanges)
          {
            // The exclusion list for changes is prepared against this report's code and read back
            // under the changes GUID.
            lIdListLoadedChanges = PrintingStaticMethods.PrepareExclusionListChanges(aEnvironment, lReport.ReportCollection.ReportCollectionSetting, lReport.ReportCode, false, aContext, lSessionIDForChanges);
            lSearchValuesForChangesExclusion = aContext.SearchValues.Where(sv => sv.Guid == lSessionIDForChanges)
                                                       .Select(sv => sv.IntValue) as DbQuery<int>;

          }
        }

        #region Remove Items that are excluded

        // Each Contains call on the query runs a database query per document.
        ReportItemDocumentsList.RemoveAll(s => lSearchValuesForHistoryExclusion.Contains(s.ReportItem.ReportItemID));
        ReportItemDocumentsList.RemoveAll(s => lSearchValuesForChangesExclusion.Contains(s.ReportItem.ReportItemID));

        #endregion
      }
      else if (lReport.ReportCollection.ReportCollectionSetting.PrintAttachments == PrintAttachmentRangeForPrint.All)
      {
        ReportItemDocumentsList = new List<ReportItemDocument>();
        // This query is deferred and reads the thread ids inserted for this session at the start.
        var searchvalues = aContext.SearchValues.Where(sv => sv.Guid == lSessionId).Select(sv => sv.IntValue);
        // Report codes are compared as numbers, as in the branch above, so report "10" counts as
        // later than "9": these are the collection's reports up to this one.
        List<int> lReportIdsUpToThis = aContext.Reports.Where(s => s.ReportCollectionID == lReport.ReportCollectionID).Select(s => new { s.ReportID, s.ReportCode }).ToList()
                                               .Where(s => PrintingStaticMethods.ReportCodeAsNumber(s.ReportCode) <= PrintingStaticMethods.ReportCodeAsNumber(lReport.ReportCode)).Select(s => s.ReportID).ToList();
        // Each root item that lies in a report up to this one starts one thread to examine.
        foreach (int lRootId in aContext.ReportItems.Where(s => s.IsRoot && lReportIdsUpToThis.Contains(s.ReportID)).Select(s => s.ReportItemID).ToList())
        {
          // Only items of this collection that belong to a thread touched by this report (found
          // through the session's search values) and that have documents are loaded, without
          // tracking, together with their documents, and ordered by their report, oldest first.
          List<ReportItem> lReportItems = aContext.ReportItems.AsNoTracking().Include(s => s.ReportItemDocuments).Include(s => s.Report).Where
            (s => (searchvalues.Contains(s.ReportItemID) || (s.RootID != null && searchvalues.Contains(s.RootID.Value))) &&
                  (s.RootID == lRootId || s.ReportItemID == lRootId) && s.Report.ReportCollectionID == lReport.ReportCollectionID &&
                  lReportIdsUpToThis.Contains(s.ReportID) && s.ReportItemDocuments.Any()).ToList()
                  .OrderBy(s => PrintingStaticMethods.ReportCodeAsNumber(s.Report.ReportCode)).ToList();
          //Last item is not to be printed or no document is printable
          if (lReportItems.Any() && lReportItems.Last().NotPrintWholeItem)
          {
            // If the newest entry with documents is NotPrintWholeItem, the whole thread
            // contributes nothing.
            lReportItems.Clear();
          }

          if (lReportItems.Any())
          {
            if (!lIdListLoadedHistory)
            {
              // The same preparation as in the branch above, done at most once across all threads.
              lIdListLoadedHistory = PrintingStaticMethods.PrepareExclusionListHistory(aEnvironment, lReport.ReportCollection.ReportCollectionSetting, lReport.ReportID, aContext, lSessionIDForHistory);
              lSearchValuesForHistoryExclusion = aContext.SearchValues.Where(sv => sv.Guid == lSessionIDForHistory)
                                                         .Select(sv => sv.IntValue) as DbQuery<int>;
            }
            if (!lIdListLoadedChanges)
            {
              lIdListLoadedChanges = PrintingStaticMethods.PrepareExclusionListChanges(aEnvironment, lReport.ReportCollection.ReportCollectionSetting, lReport.ReportCode, false, aContext, lSessionIDForChanges);
              lSearchValuesForChangesExclusion = aContext.SearchValues.Where(sv => sv.Guid == lSessionIDForChanges)
                                                         .Select(sv => sv.IntValue) as DbQuery<int>;

            }
            // Walks from newest to oldest, and only the first item found in neither exclusion list
            // adds its documents. For a thread with items in reports 1, 2 and 4, if report 4's
            // item is excluded, report 2's documents are attached and report 1's are not.
            for (int i = lReportItems.Count() - 1; i >= 0; i--)
            {
              if (!lSearchValuesForHistoryExclusion.Contains(lReportItems[i].ReportItemID) &&
                  !lSearchValuesForChangesExclusion.Contains(lReportItems[i].ReportItemID))
              {
                ReportItemDocumentsList.AddRange(lReportItems[i].ReportItemDocuments);
                break;
              }
            }
          }
        }
      }
      // The session rows written for this constructor are removed whichever range was chosen.
      SearchValue.DeleteData(lSessionId, aContext.Database.Connection);
      SearchValue.DeleteData(lSessionIDForHistory, aContext.Database.Connection);
      SearchValue.DeleteData(lSessionIDForChanges, aContext.Database.Connection);



      #endregion
      #region participants

      // Only mailing items of this report that receive mail and are not deleted.
      ParticipantsList = aContext.ParticipantMailingItems.Where(x => x.ReportID == lReport.ReportID && x.ReceivesMail && x.IsDeleted == false).ToList();
      foreach (ParticipantMailingItem lParticipant in ParticipantsList)
      {
        // The reference chain is loaded explicitly so that GetAdresses can read the project mail
        // addresses and, when there is an employee, the employee's own addresses and company.
        aContext.Entry(lParticipant).Reference(s => s.EmployeeProjectData).Load();
        aContext.Entry(lParticipant.EmployeeProjectData).Reference(s => s.CompanyProjectData).Load();
        aContext.Entry(lParticipant.EmployeeProjectData).Collection(s => s.EmployeeProjectDataMailAddresses).Load();
        // The employee, company and employee addresses are loaded only when the project data is
        // linked to an employee.
        if (lParticipant.EmployeeProjectData.EmployeeID.HasValue)
        {
          aContext.Entry(lParticipant.EmployeeProjectData).Reference(s => s.Employee).Load();
          aContext.Entry(lParticipant.EmployeeProjectData.Employee).Reference(s => s.Company).Load();
          aContext.Entry(lParticipant.EmployeeProjectData.Employee).Collection(s => s.EmployeeMailAddresses).Load();
        }
      }
      EmailAddressModelList = new List<EmailAddressModel>();
      foreach (ParticipantMailingItem lParticipant in ParticipantsList)
      {
        // Each participant can contribute several addresses.
        EmailAddressModelList.AddRange(EmailAddressModel.GetAdresses(lParticipant));
      }

      #endregion
      #region ReadReport Informations

      ReportCollectionShort = lReport.ReportCollection.CollectionShort;
      // The meeting date and subject are copied unchanged from the report.
      ReportCode = lReport.ReportCode;
      if (lReport.MeetingDate != null)
      {
        ReportMeetingDate = lReport.MeetingDate;
      }
      else
      {
        ReportMeetingDate = null;
      }
      ReportSubject = lReport.ReportSubject;
      // Web remote users receive the download path instead of the collection's document path.
      if (RightsManager.IsWebRemoteUser)
      {
        PdfPath = RightsManager.WebRemoteDownloadPath;
      }
      else
      {
        PdfPath = lReport.ReportCollection.CollectionDocumentPath;
      }
      PdfFilename = lReport.ReportCollection.DefaultDocumentNumber;

      #endregion

      IsTemporaryFile = true;
      #region ReportItemDocumnets as Attachments

      // Wraps each remaining document in an attachment model, keeping the list order.
      EmailAttachmentModelList = new List<EmailAttachmentModel>();
      foreach (ReportItemDocument lReportDocument in ReportItemDocumentsList)
      {
        EmailAttachmentModelList.Add(new EmailAttachmentModel(lReportDocument));
      }

      #endregion

    }

    /// <summary>
    /// Constructor
    /// </summary>
    public EmailReportModel(Agenda aAgenda, int aProjectId)
    {
      Agenda lAgenda = aAgenda;
      int lProjectId = aProjectId;
      // Only the agenda id is kept; no report id is stored in this path.
      _agendaId = lAgenda.AgendaID;
      // No application family check is made here; the client always comes from the user setting.
      EmailClient = SettingsManager.GetEmailClientByCurrentUserSetting();
      AlternativeDistributorsList = new List<EmailAddressModel>();

      #region Loading all informations for project, collection-setting, defaultmailtexts, tailored textblocks

      // This context is created and disposed within this constructor, unlike the report path,
      // which uses the caller's context.
      using (Entities lContext = CurrentState.GetDefaultEntities())
      {
        if (lAgenda.ReportCollection == null)
        {
          // Fills the collection on the caller's agenda object when it has not been loaded.
          lAgenda.ReportCollection = lContext.ReportCollections.FirstOrDefault(s => s.ReportCollectionID == lAgenda.ReportCollectionID);
        }
        // Uses the agenda's loaded report, otherwise loads it by ReportID; with no ReportID an
        // unsaved Report with code "0" is used, so ReportCode becomes "0".
        Report lReport = lAgenda.Report ?? (lAgenda.ReportID == null
                                                ? new Report
                                                    {
                                                      ReportCode = "0",
                                                    }
                                                : lContext.Reports.FirstOrDefault(s => s.ReportID == lAgenda.ReportID));
        #region project

        ProjectShort = lContext.Projects.FirstOrDefault(x => x.ProjectID == aProjectId && x.IsDeleted == false).ProjectShort;


        #endregion
        #region collection / report

        ReportCollectionShort = lAgenda.ReportCollection.CollectionShort;
        ReportCode = lReport.ReportCode;

        #endregion
        #region Default EMail

        // Agenda text blocks of the collection, sorted by SortingNumber; no tailored list is
        // loaded for agendas.
        DefaultMailTexblocksList = lContext.ReportCollectionDefaultMailTextblocks.Include(x => x.TextBlockTemplate).
                                  Where(x => x.ReportCollectionID == lAgenda.ReportCollectionID &&
                                            x.EmailTextBlockType == (int)EmailTextBlockType.AgendaText).OrderBy(s => s.SortingNumber).ToList();
        TextBlockTemplateList = lContext.TextBlockTemplates.
                                  Where(x => x.ProjectID == lProjectId &&
                                            x.TextBlockTemplateType == (int)TextBlockTemplateType.TailoredTextBlock).ToList();
        SubjectMacroText = lAgenda.ReportCollection.DefaultAgendaEMailSubject;
        #endregion
        #region participants

        // All non-deleted agenda participants are loaded, with no receives-mail filter like the
        // report path has.
        AgendaProjectDataList = lContext.AgendaProjectDatas.Where(x => x.AgendaID == lAgenda.AgendaID && x.IsDeleted == false).ToList();
        foreach (AgendaProjectData lAPD in AgendaProjectDataList)
        {
          // The same explicit loading chain as for report participants, so that GetAdresses finds
          // the addresses.
          lContext.Entry(lAPD).Reference(s => s.EmployeeProjectData).Load();
          lContext.Entry(lAPD.EmployeeProjectData).Reference(s => s.CompanyProjectData).Load();
          lContext.Entry(lAPD.EmployeeProjectData).Collection(s => s.EmployeeProjectDataMailAddresses).Load();
          if (lAPD.EmployeeProjectData.EmployeeID != null)
          {
            lContext.Entry(lAPD.EmployeeProjectData).Reference(s => s.Employee).Load();
            lContext.Entry(lAPD.EmployeeProjectData.Employee).Reference(s => s.Company).Load();
            lContext.Entry(lAPD.EmployeeProjectData.Employee).Collection(s => s.EmployeeMailAddresses).Load();
          }
        }
        EmailAddressModelList = new List<EmailAddressModel>();
        foreach (AgendaProjectData lAPD in AgendaProjectDataList)
        {
          // Appends every address of each agenda participant.
          EmailAddressModelList.AddRange(EmailAddressModel.GetAdresses(lAPD));
        }

        #endregion
        #region AgendaInformations

        // The PDF path is chosen as in the report path.
        if (RightsManager.IsWebRemoteUser)
        {
          PdfPath = RightsManager.WebRemoteDownloadPath;
        }
        else
        {
          PdfPath = lAgenda.ReportCollection.CollectionDocumentPath;
        }
        PdfFilename = lAgenda.ReportCollection.DefaultDocumentNumber;

        #endregion
      }
      #endregion

      IsTemporaryFile = true;
      #region AgendaCollectionDocumnets as Attachments

      // Agendas get an empty attachment list.
      EmailAttachmentModelList = new List<EmailAttachmentModel>();


      #endregion

    }

    /// <summary>
    /// Methode to load/change default settings for displaing mails if necessary
    /// </summary>
    public void UpdateReportCollectionSettingWithEmailAttachmentInformation(CurrentUserEnvironment aEnvironment, ReportCollectionSetting aSetting, Entities aContext)
    {
      // Pairs of ReportItemDocumentID and AttachmentType, one per attachment.
      List<Tuple<int, AttachmentType>> lEMailAttachmentTypeList = new List<Tuple<int, AttachmentType>>();
      foreach (EmailAttachmentModel lEmailAttachment in EmailAttachmentModelList)
      {
        // The update runs before the type is read, so each pair holds the type as it stands
        // afterwards.
        lEmailAttachment.UpdateReportItemDocumentWithEmailInformation();
        lEMailAttachmentTypeList.Add(new Tuple<int, AttachmentType>(lEmailAttachment.ReportItemDocument.ReportItemDocumentID, lEmailAttachment.ReportItemDocument.AttachmentType));
      }
      if (lEMailAttachmentTypeList != null)
      {
        // One work log entry is appended for each attachment type present, listing its ids
        // comma-joined, e.g. "Documents attached by ID: 12,15".
        if (lEMailAttachmentTypeList.Any(s => s.Item2 == AttachmentType.Document))
        {
          WorkLogger.Instance.LogBulkAppend(WorkLogModule.SendEmail, WorkLogMethod.Get, $"Documents attached by ID: {String.Join(",", lEMailAttachmentTypeList.Where(s => s.Item2 == AttachmentType.Document).Select(s => s.Item1))}");
        }

        if (lEMailAttachmentTypeList.Any(s => s.Item2 == AttachmentType.Attachment))
        {
          WorkLogger.Instance.LogBulkAppend(WorkLogModule.SendEmail, WorkLogMethod.Get, $"Documents attached by ID: {String.Join(",", lEMailAttachmentTypeList.Where(s => s.Item2 == AttachmentType.Attachment).Select(s => s.Item1))}");
        }

        if (lEMailAttachmentTypeList.Any(s => s.Item2 == AttachmentType.Image))
        {
          WorkLogger.Instance.LogBulkAppend(WorkLogModule.SendEmail, WorkLogMethod.Get, $"Documents attached by ID: {String.Join(",", lEMailAttachmentTypeList.Where(s => s.Item2 == AttachmentType.Image).Select(s => s.Item1))}");
        }
        // The commit runs after the appends, also when no attachment was listed.
        WorkLogger.Instance.LogBulkCommit(aEnvironment, aContext);
      }

      // Replaces the setting's list with the pairs collected above.
      aSetting.EMailAttachmentTypeList = lEMailAttachmentTypeList;
    }

  }

}
