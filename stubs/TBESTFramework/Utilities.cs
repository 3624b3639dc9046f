// Stand-in for the host program's framework library (TBESTFramework.Utilities), which can't be
// had: message boxes and plain file helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TBESTFramework.Utilities
{
    public enum MsgBoxStyle { Information, Exclamation }

    public static class TBESTInteraction
    {
        public static void MsgBox(string Prompt, MsgBoxStyle Style, string Title) =>
            MessageBox.Show(Prompt, Title, MessageBoxButtons.OK, Style == MsgBoxStyle.Exclamation ? MessageBoxIcon.Exclamation : MessageBoxIcon.Information);
    }

    public class ErrorHandling
    {
        public static void ErrHandlerMsg(Exception ex) =>
            MessageBox.Show(ex.Message, "TBEST", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public static class FileFunctions
    {
        public static string GetTextFile(string FilePath) => File.ReadAllText(FilePath);

        // The names in a folder, with its subfolders' names when IncludeFolders; none for a missing folder.
        public static List<string> GetFiles(string Folder, bool IncludeFolders)
        {
            if (!Directory.Exists(Folder)) return new List<string>();
            var entries = IncludeFolders ? Directory.GetFileSystemEntries(Folder) : Directory.GetFiles(Folder);
            return entries.Select(Path.GetFileName).ToList();
        }
    }
}
