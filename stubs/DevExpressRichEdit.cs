// Stand-in for DevExpress.XtraRichEdit (a commercial word-processing library): a document server
// that holds RTF text, appends RTF documents and hands the RTF to HTML conversion on to RtfPipe.
// Only the members that the module calls are here.
using System;
using System.Text.RegularExpressions;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    public class RichEditDocumentServer : IDisposable
    {
        public Document Document { get; private set; } = new Document();

        public string RtfText
        {
            get { return Document.Rtf; }
            set { Document = new Document { Rtf = value ?? string.Empty }; }
        }

        public string HtmlText
        {
            get { return string.IsNullOrWhiteSpace(RtfText) ? string.Empty : RtfPipe.Rtf.ToHtml(RtfText); }
        }

        public void CreateNewDocument()
        {
            Document = new Document();
        }

        public void Dispose()
        {
        }
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    public enum InsertOptions
    {
        KeepSourceFormatting,
        MatchDestinationFormatting
    }

    public class Document
    {
        internal string Rtf { get; set; } = string.Empty;

        /// <summary>
        /// Appends an RTF document: the first one becomes the document, a later one is added as a group
        /// (a new paragraph) before the document's closing brace; with MatchDestinationFormatting it starts from plain
        /// formatting (\plain), so it takes the formatting of the document it is added to.
        /// </summary>
        public void AppendRtfText(string aRtfText, InsertOptions aInsertOptions)
        {
            if (string.IsNullOrWhiteSpace(aRtfText))
                return;
            if (string.IsNullOrWhiteSpace(Rtf))
            {
                Rtf = aRtfText;
                return;
            }
            // The appended document's outer braces and \rtf1 word go; the rest becomes one group.
            string lBody = Regex.Replace(aRtfText.Trim(), @"^\{\\rtf\d*\s?(.*)\}$", "$1", RegexOptions.Singleline);
            if (aInsertOptions == InsertOptions.MatchDestinationFormatting)
                lBody = "\\plain " + lBody;
            int lEnd = Rtf.LastIndexOf('}');
            Rtf = Rtf.Substring(0, lEnd) + "\\par {" + lBody + "}" + Rtf.Substring(lEnd);
        }
    }
}
