using System.IO;

namespace Installer.Properties
{
    /// <summary>
    /// The installer's embedded files, read from the assembly's manifest resources of the same names.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] Ionic_Zip => Read("Ionic_Zip");

        internal static byte[] Uninstaller => Read("Uninstaller");

        internal static byte[] Data => Read("Data");

        private static byte[] Read(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
