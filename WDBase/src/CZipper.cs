/*
 * Builds a zip archive in memory and saves it with EventLogger.WriteStreamToFile: entries are
 * added one at a time, and Finish_ must be called last to close the archive and write it out.
 */
using System;

using System.IO;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

[Serializable]
public class CZipper {
  string _fileName;
  MemoryStream _ms;
  ZipOutputStream _s;

  public CZipper(string fileName) {
    _fileName = fileName;
    _ms = new MemoryStream();
    _s = new ZipOutputStream(_ms);
    // Level 9 is the strongest, slowest compression.
    _s.SetLevel(9);
  }

  public void Finish_() {
    _s.Finish();
    _s.Close();
    EventLogger.WriteStreamToFile(_ms, _fileName);
    _ms.Dispose();
  }

  public void WriteFileToZip_(string fullFileName) {
    byte[] buffer = new Byte[4096];

    ZipEntry entry = new ZipEntry(Path.GetFileName(fullFileName));
    entry.DateTime = DateTime.Now;
    _s.PutNextEntry(entry);

    using (FileStream fs = File.OpenRead(fullFileName)) {
      int sourceBytes;
      do {
        sourceBytes = fs.Read(buffer, 0, buffer.Length);
        // The final read returns 0, so one empty write happens before the loop ends.
        _s.Write(buffer, 0, sourceBytes);
      } while (sourceBytes > 0);
    }
  }

  public void WriteBytesToZip_(byte[] buffer, string fileNameOnly) {
    ZipEntry entry = new ZipEntry(Path.GetFileName(fileNameOnly));
    entry.DateTime = DateTime.Now;
    _s.PutNextEntry(entry);
    _s.Write(buffer, 0, buffer.Length);
  }
}
