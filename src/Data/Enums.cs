namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// How a recipient is addressed; each kind has the three names that the mail clients use.
    /// </summary>
    public enum EmailAddressingType
    {
        To = 0,
        SendTo = To,
        AddToCopyGroup = To,
        Cc = 1,
        CC = Cc,
        AddToFurtherMailreceiver = Cc,
        Bcc = 2,
        BCC = Bcc,
        AddToHiddenMailRecevier = Bcc
    }

    public enum EmailClients
    {
        None = 0,
        Outlook = 1,
        LotusNotes = 2,
        GroupWise = 4,
        HTML5Mailer = 7
    }

    public enum GartetixApplicationFamily
    {
        GarteTix = 0,
        GartetixPro = GarteTix,
        Mobile = 1,
        AENPlus = 2
    }

    public enum EmailTextBlockType
    {
        GeneralText = 0,
        TailoredText = 1,
        AgendaText = 2
    }

    public enum TextBlockTemplateType
    {
        TailoredTextBlock = 0
    }

    public enum PrintAttachmentRangeForPrint
    {
        OnlyThisSheet = 0,
        OnlyReportsAndExchange = 1,
        All = 2
    }

    /// <summary>
    /// The mail choice of a document is stored under its second name and logged under its first.
    /// </summary>
    public enum AttachmentType
    {
        Document = 0,
        Attachment = 1,
        Image = 2,
        PrintedInPDF = Document,
        Email = Attachment,
        Activated = Image
    }

    public enum EmailType
    {
        ReportEMail = 0,
        AgendaEMail = 1
    }

    /// <summary>
    /// The steps of a GroupWise mail, in the order they are reached.
    /// </summary>
    public enum GroupwiseErrorCodes
    {
        OpeningConnection = 0,
        ConnectionOpened = 1,
        LoginEstablished = 2,
        GettingMessages = 3,
        SendingMessage = 4,
        Completed = 5
    }

    public enum InvitationType
    {
        Invitation = 0
    }
}
