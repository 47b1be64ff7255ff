namespace CalneTia
{
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>What the program remembers between starts (ProgramData.xml in its AppData folder).</summary>
    public class ProgramData
    {
        public string LastWorkspace;
        // Culture name of the UI language, e.g. "es".
        public string Idiom;

        public void Save(string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(ProgramData)).Serialize(writer, this);
            }
        }
    }

    /// <summary>The sounder versions: entry n - 1 describes version n (VersionData.xml).</summary>
    public class VersionsDetails
    {
        public VersionDetail[] VersionTable =
        {
            new VersionDetail(500000, 1),
            new VersionDetail(4000000, 5)
        };

        public void SaveToFile(string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(VersionsDetails)).Serialize(writer, this);
            }
        }
    }

    public class VersionDetail
    {
        // Memory of the sounder in bytes.
        public long Memory;
        public byte nLanguage;

        public VersionDetail() { }

        public VersionDetail(long memory, byte languages)
        {
            Memory = memory;
            nLanguage = languages;
        }
    }

    public static class CopyDir
    {
        /// <summary>
        /// Copies the folder source into target with all its files and subfolders; nothing when
        /// they are one folder (Save As under the open project's own name and folder).
        /// </summary>
        public static void Copy(string source, string target)
        {
            DirectoryInfo from = new DirectoryInfo(source);
            if (from.FullName == new DirectoryInfo(target).FullName) return;
            Directory.CreateDirectory(target);
            foreach (FileInfo file in from.GetFiles())
            {
                file.CopyTo(Path.Combine(target, file.Name), true);
            }
            foreach (DirectoryInfo folder in from.GetDirectories())
            {
                Copy(folder.FullName, Path.Combine(target, folder.Name));
            }
        }
    }
}
