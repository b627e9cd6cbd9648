// Stand-in for MAPIEx (a MAPI wrapper around the mail client, a host program that these machines
// lack). It has the members that MAPI.cs calls; a message keeps what it is given and, once sent,
// stands in NetMAPI.SentMessages (once saved unsent, in NetMAPI.SavedMessages), so that a caller
// can read it back.
using System;
using System.Collections.Generic;

namespace MAPIEx
{
    public class NetMAPI
    {
        public static readonly List<MAPIMessage> SentMessages = new List<MAPIMessage>();
        public static readonly List<MAPIMessage> SavedMessages = new List<MAPIMessage>();

        public static bool Init() { return true; }
        public static void Term() { }

        public bool Login() { return true; }
        public bool OpenMessageStore() { return true; }
        public bool OpenOutbox() { return true; }
        public void Logout() { }
    }

    public class MAPIMessage
    {
        public enum Importance { Low, Normal, High }
        public enum RecipientType { TO, CC, BCC }

        public string SenderName { get; private set; }
        public string SenderAddress { get; private set; }
        public string Subject { get; private set; }
        public string RTF { get; private set; }
        public List<Tuple<string, RecipientType>> Recipients { get; } = new List<Tuple<string, RecipientType>>();
        public List<string> Attachments { get; } = new List<string>();

        public bool Create(NetMAPI aMapi, Importance aImportance) { return true; }
        public void SetSender(string aName, string aAddress) { SenderName = aName; SenderAddress = aAddress; }
        public void SetSubject(string aSubject) { Subject = aSubject; }
        public void SetRTF(string aRtf) { RTF = aRtf; }
        public void AddRecipient(string aAddress, RecipientType aType = RecipientType.TO) { Recipients.Add(Tuple.Create(aAddress, aType)); }
        public void AddAttachment(string aPath) { Attachments.Add(aPath); }

        public bool Send()
        {
            lock (NetMAPI.SentMessages)
            {
                NetMAPI.SentMessages.Add(this);
            }
            return true;
        }

        public bool Save()
        {
            lock (NetMAPI.SavedMessages)
            {
                NetMAPI.SavedMessages.Add(this);
            }
            return true;
        }
    }
}
