// Stand-in for Microsoft.Office.Interop.Outlook (Outlook is a host program that these machines lack).
// It has the members that OutlookInterop.cs calls and keeps what it is given: the default folders
// live as long as the process, as a mailbox does, and each mail keeps its recipients, subject,
// body, attachments and whether it was displayed or sent, so that a caller can read them back.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderOutbox = 4, olFolderDrafts = 16 }
    public enum OlItemType { olMailItem = 0 }
    public enum OlImportance { olImportanceNormal = 1 }
    public enum OlMailRecipientType { olTo = 1, olCC = 2, olBCC = 3 }
    public enum OlAttachmentType { olByValue = 1 }
    public enum OlBodyFormat { olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }

    public class Application
    {
        /// <summary>
        /// The user's option for the format that new mails are written in.
        /// </summary>
        public static OlBodyFormat ComposeFormat = OlBodyFormat.olFormatHTML;

        /// <summary>
        /// A fixed version string in this stub; Outlook reports the version of the installed
        /// application.
        /// </summary>
        public string Version { get; } = "16.0.0.0";
        public string DefaultProfileName { get; } = "Outlook";

        public NameSpace GetNamespace(string aType)
        {
            return new NameSpace();
        }
    }

    public class NameSpace
    {
        private static readonly Dictionary<OlDefaultFolders, MAPIFolder> sFolders = new Dictionary<OlDefaultFolders, MAPIFolder>();

        public bool LoggedOn { get; private set; }

        public void Logon(object aProfile, object aPassword, object aShowDialog, object aNewSession)
        {
            LoggedOn = true;
        }

        public void Logoff()
        {
            LoggedOn = false;
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders aFolder)
        {
            lock (sFolders)
            {
                if (!sFolders.ContainsKey(aFolder))
                    sFolders[aFolder] = new MAPIFolder();
                return sFolders[aFolder];
            }
        }
    }

    public class MAPIFolder
    {
        public Items Items { get; } = new Items();
    }

    public class Items : IEnumerable<MailItem>
    {
        private readonly List<MailItem> _items = new List<MailItem>();

        public int Count { get { return _items.Count; } }

        /// <summary>
        /// The new mail enters the folder at once here; in Outlook an added item stays out of the
        /// folder until it is saved.
        /// </summary>
        public object Add(object aType)
        {
            MailItem lItem = new MailItem { BodyFormat = Application.ComposeFormat };
            _items.Add(lItem);
            return lItem;
        }

        public IEnumerator<MailItem> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class MailItem
    {
        public OlImportance Importance { get; set; }
        public Recipients Recipients { get; } = new Recipients();
        public Attachments Attachments { get; } = new Attachments();
        public string Subject { get; set; }
        public string Body { get; set; } = string.Empty;
        public string HTMLBody { get; set; } = string.Empty;
        public object RTFBody { get; set; }
        public OlBodyFormat BodyFormat { get; set; }
        public int InternetCodepage { get; set; } = Encoding.UTF8.CodePage;
        public bool Displayed { get; internal set; }
        public bool Sent { get; private set; }

        public Inspector GetInspector { get { return new Inspector(this); } }

        /// <summary>
        /// Only sets Displayed; Outlook opens the mail in an inspector window.
        /// </summary>
        public void Display(object aModal)
        {
            Displayed = true;
        }

        /// <summary>
        /// Only sets Sent; Outlook hands the mail on for delivery.
        /// </summary>
        public void Send()
        {
            Sent = true;
        }
    }

    public class Inspector
    {
        private readonly MailItem _item;

        internal Inspector(MailItem aItem)
        {
            _item = aItem;
        }

        public void Display(object aModal)
        {
            _item.Displayed = true;
        }
    }

    public class Recipients : IEnumerable<Recipient>
    {
        private readonly List<Recipient> _recipients = new List<Recipient>();

        public Recipient Add(string aName)
        {
            Recipient lRecipient = new Recipient { Address = aName, Type = (int)OlMailRecipientType.olTo };
            _recipients.Add(lRecipient);
            return lRecipient;
        }

        /// <summary>
        /// Always true with no lookup; Outlook returns false when a recipient cannot be resolved
        /// against the address books.
        /// </summary>
        public bool ResolveAll()
        {
            return true;
        }

        public IEnumerator<Recipient> GetEnumerator() { return _recipients.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Recipient
    {
        public string Address { get; set; }
        public int Type { get; set; }
    }

    /// <summary>
    /// The attached files' paths, in the order of their 1-based positions.
    /// </summary>
    public class Attachments : IEnumerable<string>
    {
        private readonly List<string> _files = new List<string>();

        public void Add(object Source, object Type, object Position, object DisplayName)
        {
            _files.Insert(System.Math.Min((int)Position - 1, _files.Count), (string)Source);
        }

        public IEnumerator<string> GetEnumerator() { return _files.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
