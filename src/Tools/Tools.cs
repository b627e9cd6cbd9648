using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Gartetix.GartetixX.Tools
{
    public static class FileTools
    {
        /// <summary>
        /// The folder GartetixX\aFolderName (and the sub folders that are not empty) under the temp path;
        /// it is created only when aCreate is true.
        /// </summary>
        public static string CreateGartetixXTempFolder(string aFolderName, bool aCreate, string aSubFolder, string aSubSubFolder)
        {
            string lFolder = Path.Combine(Path.GetTempPath(), "GartetixX", aFolderName);
            foreach (string lSub in new[] { aSubFolder, aSubSubFolder })
            {
                if (!string.IsNullOrEmpty(lSub))
                    lFolder = Path.Combine(lFolder, lSub);
            }
            if (aCreate)
                Directory.CreateDirectory(lFolder);
            return lFolder;
        }
    }

    public static class StringTools
    {
        /// <summary>
        /// The text with each macro (Item1) replaced by its value (Item2).
        /// </summary>
        public static string ExchangeMacroForText(IEnumerable<Tuple<string, string>> aMacros, string aText)
        {
            if (string.IsNullOrEmpty(aText))
                return aText;
            foreach (Tuple<string, string> lMacro in aMacros)
            {
                aText = aText.Replace(lMacro.Item1, lMacro.Item2);
            }
            return aText;
        }
    }

    /// <summary>
    /// Whether a mail client is installed: its COM registration (ProgID) under HKEY_CLASSES_ROOT.
    /// </summary>
    public static class SystemTools
    {
        public static bool OutlookInstalled()
        {
            return IsRegistered("Outlook.Application");
        }

        public static bool IBMLotusInstalled()
        {
            return IsRegistered("Notes.NotesSession");
        }

        public static bool GroupWiseInstalled()
        {
            return IsRegistered("NovellGroupWareSession");
        }

        private static bool IsRegistered(string aProgId)
        {
            using (RegistryKey lKey = Registry.ClassesRoot.OpenSubKey(aProgId))
            {
                return lKey != null;
            }
        }
    }
}
