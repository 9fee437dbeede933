// Stand-in for the Windows shell's link object (COM), which Mono does not have: compiled into the
// installer, it offers only the members the installer calls, and Save writes the link as a small
// text file holding its target and description.
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace Installer
{
    public interface IShellLink
    {
        void SetDescription(string description);

        void SetPath(string file);
    }

    public class ShellLink : IShellLink, IPersistFile
    {
        private string description = string.Empty;
        private string path = string.Empty;

        public void SetDescription(string description) => this.description = description;

        public void SetPath(string file) => path = file;

        public void Save(string fileName, bool remember)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(folder);
            File.WriteAllText(fileName, "Target=" + path + Environment.NewLine + "Description=" + description + Environment.NewLine);
        }

        public void GetClassID(out Guid pClassID) => throw new NotSupportedException();

        public int IsDirty() => throw new NotSupportedException();

        public void Load(string pszFileName, int dwMode) => throw new NotSupportedException();

        public void SaveCompleted(string pszFileName) => throw new NotSupportedException();

        public void GetCurFile(out string ppszFileName) => throw new NotSupportedException();
    }
}
