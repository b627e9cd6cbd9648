/*
 * Builds recipient entries for an outgoing mail, each with an address, an addressing type and
 * display names for company and employee. An entry's source is either a participant mailing item
 * or agenda project data. The static GetAdresses overloads turn one source into a list with one
 * entry per default address of the employee. If no default address is found, the list gets a
 * single entry with an empty address and EmailExists false, so the person still appears.
 * EmployeeProjectData resolves the employee from whichever source is set.
 */
using System.Collections.Generic;
using System.Linq;
using Gartetix.GartetixX.Data;

namespace Gartetix.GartetixX.EmailX;

public class EmailAddressModel
{
    /// <summary>
    /// GetAdresses sets only one of this and AgendaProjectData; if both are set,
    /// EmployeeProjectData reads from this one.
    /// </summary>
    public ParticipantMailingItem ParticipantMailingItem { get; set; }
       public AgendaProjectData AgendaProjectData { get; set; }

    public EmailAddressingType SendingAs { get; set; }

    public string CompanyShort { get; set; }

    public string EmployeeLong { get; set; }

    public string MailAddress { get; set; }

    public bool EmailExists { get; set; }

    public bool ReceivesEmail { get; set; }

    /// <summary>
    /// Checks the participant item first, then the agenda data. With neither set, every read
    /// returns a new empty EmployeeProjectData, so changes made to that instance are not kept.
    /// </summary>
    public EmployeeProjectData EmployeeProjectData
    {
        get {
            EmployeeProjectData thEmployeeProjectData = null;
            if (ParticipantMailingItem != null)
            {
                thEmployeeProjectData = ParticipantMailingItem.EmployeeProjectData;
            }
            else if (AgendaProjectData != null)
            {
                thEmployeeProjectData = AgendaProjectData.EmployeeProjectData;
            }
            else
            {
                thEmployeeProjectData = new EmployeeProjectData();
            }
            return thEmployeeProjectData;
        }
    }

    public EmailAddressModel()
    {
    }

    /// <summary>
    /// Builds an entry without a source item; EmailExists is true only for a non-empty address, so
    /// null or "" gives false.
    /// </summary>
    public EmailAddressModel(string aMailAddress, EmailAddressingType aSendingType, bool aReceivesMail = true)
    {
        this.MailAddress = aMailAddress;
        this.SendingAs = aSendingType;
        this.ReceivesEmail = aReceivesMail;
        this.EmailExists = !string.IsNullOrEmpty(aMailAddress);
    }

    /// <summary>
    /// Each default address of the participant's employee becomes its own entry, so two default
    /// addresses give two entries. A default entry with an empty address is still added, with
    /// EmailExists false. SendingAs stays at the enum's default value in every entry.
    /// </summary>
    public static IEnumerable<EmailAddressModel> GetAdresses(ParticipantMailingItem aParticipantMailingItem)
    {
        List<EmailAddressModel> thAdresses = new List<EmailAddressModel>();

        if (aParticipantMailingItem.EmployeeProjectData.EmployeeMailAddresses != null)
        {
            foreach (MailAddress address in aParticipantMailingItem.EmployeeProjectData.EmployeeMailAddresses.Where(s => s.IsDefault))
            {
                thAdresses.Add(new EmailAddressModel
                {
                    ParticipantMailingItem = aParticipantMailingItem,
                    CompanyShort = aParticipantMailingItem.EmployeeProjectData.CompanyProjectData.CompanyShort,
                    EmployeeLong = aParticipantMailingItem.EmployeeProjectData.EmployeeLongName,
                    MailAddress = address.Address,
                    EmailExists = !string.IsNullOrEmpty(address.Address),
                    ReceivesEmail = true
                });
            }
        }

        // Reached when EmployeeMailAddresses is null or has no IsDefault entry; the placeholder
        // keeps the person in the list with no address.
        if (!thAdresses.Any())
        {
            thAdresses.Add(new EmailAddressModel
            {
                ParticipantMailingItem = aParticipantMailingItem,
                CompanyShort = aParticipantMailingItem.EmployeeProjectData.CompanyProjectData.CompanyShort,
                EmployeeLong = aParticipantMailingItem.EmployeeProjectData.EmployeeLongName,
                MailAddress = string.Empty,
                EmailExists = false,
                ReceivesEmail = true
            });
        }

        return thAdresses;
    }

      /// <summary>
      /// Same steps as the participant overload, but each entry keeps the agenda data as its
      /// source.
      /// </summary>
      public static IEnumerable<EmailAddressModel> GetAdresses(AgendaProjectData aAgendaProjectData)
    {
        List<EmailAddressModel> thAdresses = new List<EmailAddressModel>();

        if (aAgendaProjectData.EmployeeProjectData.EmployeeMailAddresses != null)
        {
            foreach (MailAddress address in aAgendaProjectData.EmployeeProjectData.EmployeeMailAddresses.Where(s => s.IsDefault))
            {
                thAdresses.Add(new EmailAddressModel
                {
                    AgendaProjectData = aAgendaProjectData,
                    CompanyShort = aAgendaProjectData.EmployeeProjectData.CompanyProjectData.CompanyShort,
                    EmployeeLong = aAgendaProjectData.EmployeeProjectData.EmployeeLongName,
                    MailAddress = address.Address,
                    EmailExists = !string.IsNullOrEmpty(address.Address),
                    ReceivesEmail = true
                });
            }
        }

        if (!thAdresses.Any())
        {
            thAdresses.Add(new EmailAddressModel
            {
                AgendaProjectData = aAgendaProjectData,
                CompanyShort = aAgendaProjectData.EmployeeProjectData.CompanyProjectData.CompanyShort,
                EmployeeLong = aAgendaProjectData.EmployeeProjectData.EmployeeLongName,
                MailAddress = string.Empty,
                EmailExists = false,
                ReceivesEmail = true
            });
        }

        return thAdresses;
    }


    /// <summary>
    /// Joins the addressing type name and the address with " | ". A CC entry reads as CC, the
    /// separator, then the address, and an empty address leaves the text ending in the separator.
    /// </summary>
    public override string ToString()
    {
        return SendingAs.ToString() + " | " + MailAddress;
    }
}
