// Stand-in for GroupwareTypeLibrary and GroupWiseCommander (GroupWise is a host program that these
// machines lack). It has the members that GroupwiseCOM.cs calls and keeps what it is given: each
// user's mailbox lives as long as the process, its messages keep their recipients, subject, body,
// attachments, and whether they were stored as a draft or sent; the commander keeps its commands.
using System;
using System.Collections.Generic;
using System.IO;

namespace GroupwareTypeLibrary
{
    public enum LoginConstants { egwAllowPasswordPrompt = 1 }
    public enum AddressTargetTypeConstants { egwTo = 0, egwCC = 1, egwBC = 2 }
    public enum AttachmentTypeConstants { egwFile = 0 }
    public enum MessageBoxTypeConstants { egwDraft = 4 }
    public enum MessageStatusConstants { }
    public enum MessagePriorityConstants { egwNormal = 1 }
    public enum MessageSecurityConstants { }

    public class ApplicationClass
    {
        private static readonly Dictionary<string, Account> sAccounts = new Dictionary<string, Account>();

        /// <summary>
        /// The user's account; a login without a user id fails.
        /// </summary>
        public Account Login(string aUserId, object aCommandLine, string aPassword, LoginConstants aWhenToPrompt, object aReserved)
        {
            if (string.IsNullOrEmpty(aUserId))
                throw new InvalidOperationException("GroupWise: no user id to log in.");
            lock (sAccounts)
            {
                if (!sAccounts.ContainsKey(aUserId))
                    sAccounts[aUserId] = new Account(aUserId);
                return sAccounts[aUserId];
            }
        }
    }

    public class Account
    {
        internal Account(string aUserId)
        {
            Owner = new Address { DisplayName = aUserId, EMailAddress = aUserId };
            RootFolder = new Folder { Name = aUserId };
        }

        public Address Owner { get; }
        public Folder RootFolder { get; }
        public Folder WorkFolder { get; } = new Folder { Name = "Work In Progress" };
    }

    public class Address
    {
        public string DisplayName { get; set; }
        public string EMailAddress { get; set; }
    }

    public class Folder
    {
        public string Name { get; set; }
        public Messages Messages { get; } = new Messages();
    }

    public class Messages : List<Message>
    {
        /// <summary>
        /// A new message, not yet stored.
        /// </summary>
        public Message Add()
        {
            return new Message();
        }

        /// <summary>
        /// Stores the message in the folder as the given kind of message and gives it its id.
        /// </summary>
        public Message AddExistingMessage(string aFromName, string aFromAddress, object aRecipients, DateTime aDate, MessageBoxTypeConstants aBoxType, MessageStatusConstants aStatus, MessagePriorityConstants aPriority, MessageSecurityConstants aSecurity, Message aMessage)
        {
            aMessage.MessageID = Guid.NewGuid().ToString("N");
            aMessage.BoxType = aBoxType;
            base.Add(aMessage);
            return aMessage;
        }
    }

    public class Message
    {
        public string MessageID { get; internal set; }
        public MessageBoxTypeConstants? BoxType { get; internal set; }
        public string FromText { get; set; }
        public FormattedText Subject { get; } = new FormattedText();
        public FormattedText BodyText { get; } = new FormattedText();
        public Recipients Recipients { get; } = new Recipients();
        public Attachments Attachments { get; } = new Attachments();
        public bool Sent { get; private set; }

        public void Send()
        {
            Sent = true;
        }
    }

    public class FormattedText
    {
        public string PlainText { get; set; }
        public string RTF { get; set; }
    }

    public class Recipient
    {
        public string Address { get; set; }
        public AddressTargetTypeConstants TargetType { get; set; }
    }

    public class Recipients : List<Recipient>
    {
        public Recipient Add(string aAddress, string aAddressType, AddressTargetTypeConstants aTargetType)
        {
            Recipient lRecipient = new Recipient { Address = aAddress, TargetType = aTargetType };
            base.Add(lRecipient);
            return lRecipient;
        }

        public void Resolve()
        {
        }
    }

    /// <summary>
    /// The attached files' paths; a file that does not exist cannot be attached.
    /// </summary>
    public class Attachments : List<string>
    {
        public void Add(string aPath, AttachmentTypeConstants aType, string aDisplayName)
        {
            if (!File.Exists(aPath))
                throw new FileNotFoundException("GroupWise: the file to attach does not exist.", aPath);
            base.Add(aPath);
        }
    }
}

namespace GroupWiseCommander
{
    public class GWCommanderClass
    {
        /// <summary>
        /// The commands that the client was given, oldest first.
        /// </summary>
        public static readonly List<string> ExecutedCommands = new List<string>();

        public bool Execute(string aCommand, out string aResult)
        {
            lock (ExecutedCommands)
            {
                ExecutedCommands.Add(aCommand);
            }
            aResult = string.Empty;
            return true;
        }
    }
}
