/*
 * Declares the entity classes that Entities maps onto the tables from Schema.sql. Navigation
 * properties are virtual so that a lazy-loading context can fill them on first access. The
 * NotMapped members are worked out from stored data: a comma-separated column becomes a list of
 * ids, and two address tables are merged into one sequence. Report supplies the macro pairs that
 * turn a collection's number or subject template into text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;

namespace Gartetix.GartetixX.Data
{
    // The mapped entities of the module; Schema.sql creates their tables.

    public class Project
    {
        public int ProjectID { get; set; }
        public string ProjectShort { get; set; }
        public bool IsDeleted { get; set; }
        public virtual ICollection<UserRightsProject> UserRightsProject { get; set; }
    }

    public class UserRightsProject
    {
        public int UserRightsProjectID { get; set; }
        public int ProjectID { get; set; }
    }

    public class Folder
    {
        public int FolderID { get; set; }
        public int ProjectID { get; set; }
        public virtual Project Project { get; set; }
    }

    public class ReportCollection
    {
        public int ReportCollectionID { get; set; }
        public int FolderID { get; set; }
        public virtual Folder Folder { get; set; }
        /// <summary>
        /// Entities.OnModelCreating maps this as an optional one-to-one, so a collection may have
        /// no setting row.
        /// </summary>
        public virtual ReportCollectionSetting ReportCollectionSetting { get; set; }
        public string CollectionShort { get; set; }
        public string CollectionDocumentPath { get; set; }
        /// <summary>
        /// This template holds {Name} macros, which GetDocumentNumberStringForEmail replaces with
        /// the report's values.
        /// </summary>
        public string DefaultDocumentNumber { get; set; }
        public string DefaultEMailSubject { get; set; }
        public string DefaultAgendaEMailSubject { get; set; }
    }

    /// <summary>
    /// The print setting of a collection; it shares the collection's key.
    /// </summary>
    public class ReportCollectionSetting
    {
        /// <summary>
        /// The key is not generated: it must equal the id of an existing collection, because
        /// setting and collection share one key.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ReportCollectionID { get; set; }
        public PrintAttachmentRangeForPrint PrintAttachments { get; set; }

        // The culture is not stored: a setting prints in the culture it was loaded under.
        [NotMapped]
        public CultureInfo CultureInfoForPrinting { get; set; } = CultureInfo.CurrentCulture;

        /// <summary>
        /// Nothing is stored for this list, so it stays null until code sets it.
        /// </summary>
        [NotMapped]
        public List<Tuple<int, AttachmentType>> EMailAttachmentTypeList { get; set; }
    }

    public class Report
    {
        public int ReportID { get; set; }
        public string ReportCode { get; set; }
        public string ReportSubject { get; set; }
        public DateTime? MeetingDate { get; set; }
        public int ReportCollectionID { get; set; }
        public virtual ReportCollection ReportCollection { get; set; }
        public int? PredecessorID { get; set; }
        /// <summary>
        /// The ForeignKey links this self-reference to PredecessorID, so a null id means no
        /// predecessor. CreateDocumentNumberMacroList takes the predecessor as a parameter and does
        /// not read this property.
        /// </summary>
        [ForeignKey("PredecessorID")]
        public virtual Report Predecessor { get; set; }

        /// <summary>
        /// The macros of a document number or subject, each written as {Name} in the template.
        /// </summary>
        public List<Tuple<string, string>> CreateDocumentNumberMacroList(Project aProject, Report aPredecessor, ReportCollection aReportCollection, CultureInfo aCulture, Agenda aAgenda)
        {
            // An agenda mail numbers its document like its report, so aAgenda adds no macro.
            return new List<Tuple<string, string>>
            {
                Tuple.Create("{ProjectShort}", aProject?.ProjectShort ?? ""),
                Tuple.Create("{CollectionShort}", aReportCollection?.CollectionShort ?? ""),
                Tuple.Create("{ReportCode}", ReportCode ?? ""),
                Tuple.Create("{ReportSubject}", ReportSubject ?? ""),
                Tuple.Create("{MeetingDate}", MeetingDate?.ToString("d", aCulture ?? CultureInfo.CurrentCulture) ?? ""),
                Tuple.Create("{PredecessorCode}", aPredecessor?.ReportCode ?? "")
            };
        }
    }

    public class ReportItem
    {
        public int ReportItemID { get; set; }
        public int ReportID { get; set; }
        public virtual Report Report { get; set; }
        public bool IsRoot { get; set; }
        public int? RootID { get; set; }
        public bool NotPrintWholeItem { get; set; }
        public bool ChangesWereMade { get; set; }

        /// <summary>
        /// The stored form of HistoricItemIdsNotToBePrinted: ids separated by commas.
        /// </summary>
        [Column("HistoricItemIdsNotToBePrinted")]
        public string HistoricItemIdsNotToBePrintedText { get; set; }

        [NotMapped]
        public List<int> HistoricItemIdsNotToBePrinted
        {
            get
            {
                // Each get builds a new list, so changes to the returned list never reach the
                // stored text.
                return (HistoricItemIdsNotToBePrintedText ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                                               .Select(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToList();
            }
        }

        public virtual ICollection<ReportItemDocument> ReportItemDocuments { get; set; }
    }

    /// <summary>
    /// Entities ignores this class, so its four properties become columns of ReportItemDocument's
    /// own table.
    /// </summary>
    public class DocumentBase
    {
        public bool StoredInDatabase { get; set; }
        public string DocumentFullPath { get; set; }
        public string DocumentNameWithExtension { get; set; }
        public string Code { get; set; }
    }

    public class ReportItemDocument : DocumentBase
    {
        public int ReportItemDocumentID { get; set; }
        public int ReportItemID { get; set; }
        public virtual ReportItem ReportItem { get; set; }
        /// <summary>
        /// The value is nullable, so a document may have no BinaryDocuments row.
        /// </summary>
        public int? BinaryDocumentID { get; set; }
        /// <summary>
        /// The value is stored as its integer. Because of the enum's aliases, 0 reads as both
        /// Document and PrintedInPDF, 1 as both Attachment and Email, and 2 as both Image and
        /// Activated.
        /// </summary>
        public AttachmentType AttachmentType { get; set; }
    }

    public class BinaryDocument
    {
        public int BinaryDocumentID { get; set; }
        public byte[] OriginalDocument { get; set; }
    }

    public class ReportCollectionDefaultMailTextblock
    {
        public int ReportCollectionDefaultMailTextblockID { get; set; }
        public int ReportCollectionID { get; set; }
        /// <summary>
        /// This holds an EmailTextBlockType value as a plain int, so queries compare it with a
        /// cast.
        /// </summary>
        public int EmailTextBlockType { get; set; }
        public int SortingNumber { get; set; }
        public int TextBlockTemplateID { get; set; }
        public virtual TextBlockTemplate TextBlockTemplate { get; set; }
    }

    public class TextBlockTemplate
    {
        public int TextBlockTemplateID { get; set; }
        public int ProjectID { get; set; }
        /// <summary>
        /// This holds a TextBlockTemplateType value as a plain int.
        /// </summary>
        public int TextBlockTemplateType { get; set; }
        public string ContentRTF { get; set; }
    }

    public class ParticipantMailingItem
    {
        public int ParticipantMailingItemID { get; set; }
        public int ReportID { get; set; }
        public bool ReceivesMail { get; set; }
        public bool IsDeleted { get; set; }
        public int EmployeeProjectDataID { get; set; }
        public virtual EmployeeProjectData EmployeeProjectData { get; set; }
    }

    public class Agenda
    {
        public int AgendaID { get; set; }
        public InvitationType InvitationType { get; set; }
        public int ReportCollectionID { get; set; }
        public virtual ReportCollection ReportCollection { get; set; }
        /// <summary>
        /// The value is nullable: an agenda may exist without a report.
        /// </summary>
        public int? ReportID { get; set; }
        public virtual Report Report { get; set; }
    }

    public class AgendaProjectData
    {
        public int AgendaProjectDataID { get; set; }
        public int AgendaID { get; set; }
        public bool IsDeleted { get; set; }
        public int EmployeeProjectDataID { get; set; }
        public virtual EmployeeProjectData EmployeeProjectData { get; set; }
    }

    /// <summary>
    /// A person as a member of a project, with the person's company in that project.
    /// </summary>
    public class EmployeeProjectData
    {
        public int EmployeeProjectDataID { get; set; }
        /// <summary>
        /// The value is nullable, and EmployeeMailAddresses adds the employee's addresses only when
        /// it is set.
        /// </summary>
        public int? EmployeeID { get; set; }
        public virtual Employee Employee { get; set; }
        public int? CompanyProjectDataID { get; set; }
        public virtual CompanyProjectData CompanyProjectData { get; set; }
        public string EmployeeLongName { get; set; }
        public virtual ICollection<EmployeeProjectDataMailAddress> EmployeeProjectDataMailAddresses { get; set; }

        /// <summary>
        /// The person's own project addresses and, when EmployeeID is set, the employee's.
        /// </summary>
        [NotMapped]
        public IEnumerable<MailAddress> EmployeeMailAddresses
        {
            get
            {
                // A null collection, as on an object not attached to a context, counts as empty.
                IEnumerable<MailAddress> lAddresses = EmployeeProjectDataMailAddresses ?? new List<EmployeeProjectDataMailAddress>();
                if (EmployeeID.HasValue && Employee?.EmployeeMailAddresses != null)
                {
                    // The project addresses come first, followed by the employee's. The same
                    // address held in both tables appears twice.
                    lAddresses = lAddresses.Concat(Employee.EmployeeMailAddresses);
                }
                // ToList takes a copy at the moment of the get, so later changes to either
                // collection are not seen through a value already read.
                return lAddresses.ToList();
            }
        }
    }

    public class CompanyProjectData
    {
        public int CompanyProjectDataID { get; set; }
        public string CompanyShort { get; set; }
    }

    public class Employee
    {
        public int EmployeeID { get; set; }
        public int? CompanyID { get; set; }
        public virtual Company Company { get; set; }
        public virtual ICollection<EmployeeMailAddress> EmployeeMailAddresses { get; set; }
    }

    public class Company
    {
        public int CompanyID { get; set; }
    }

    /// <summary>
    /// What a stored mail address has; each kind of owner keeps its addresses in its own table.
    /// </summary>
    public abstract class MailAddress
    {
        public string Address { get; set; }
        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// Entities ignores MailAddress, so Address and IsDefault are columns of this table and of
    /// EmployeeMailAddress's table separately.
    /// </summary>
    public class EmployeeProjectDataMailAddress : MailAddress
    {
        public int EmployeeProjectDataMailAddressID { get; set; }
        public int EmployeeProjectDataID { get; set; }
    }

    public class EmployeeMailAddress : MailAddress
    {
        public int EmployeeMailAddressID { get; set; }
        public int EmployeeID { get; set; }
    }

    /// <summary>
    /// An entry of the work log (Gartetix.GartetixX.Log.WorkLogger).
    /// </summary>
    public class WorkLog
    {
        public int WorkLogID { get; set; }
        /// <summary>
        /// This holds the int of a WorkLogModule, and Method holds the int of a WorkLogMethod, both
        /// as set by WorkLogger.LogBulkAppend.
        /// </summary>
        public int Module { get; set; }
        public int Method { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// A printed file stored in the database (PrintingUiStaticMethods.SavePrintToDatabase).
    /// </summary>
    public class PrintDocument
    {
        public int PrintDocumentID { get; set; }
        /// <summary>
        /// This holds the int of a PrintDocumentType, as written by SavePrintToDatabase.
        /// </summary>
        public int DocumentType { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
        public int? ReportID { get; set; }
        public int? ReportCollectionID { get; set; }
        public int ProjectID { get; set; }
        /// <summary>
        /// The value is required. SavePrintToDatabase attaches a new BinaryDocument through the
        /// navigation property, so saving inserts that row first and fills in this id.
        /// </summary>
        public int BinaryDocumentID { get; set; }
        public virtual BinaryDocument BinaryDocument { get; set; }
    }
}
