using System.Collections.Generic;

namespace EVVELOR
{
    /// <summary>
    /// Reads the sections of a client backup file (the ZIP archive that ClientUtils.CreateBakFile
    /// writes): each entry's file name and contents. A file that is not such an archive throws.
    /// </summary>
    public class BackupReader
    {
        public class BackupEntry
        {
            public string filename;
            public byte[] buffer;
        }

        private readonly string fileName;

        public BackupReader(string fileName)
        {
            this.fileName = fileName;
        }

        public void ExportSections(out List<BackupEntry> sections)
        {
            List<ZipArchiveReader.ExtractedFile> files;
            new ZipArchiveReader(fileName).ReadEntries(out files);
            sections = files.ConvertAll(f => new BackupEntry { filename = f.FileName, buffer = f.FileData });
        }
    }
}
