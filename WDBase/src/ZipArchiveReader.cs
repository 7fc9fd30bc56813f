/*
 * Opens a ZIP file with SharpZipLib's ZipInputStream when constructed. ReadEntries then copies
 * each entry's bytes into memory as an ExtractedFile and closes the stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Security.Principal;
using System.ServiceProcess;

/// <summary>
/// Reads all entries of a ZIP archive into memory (uses SharpZipLib).
/// </summary>
public class ZipArchiveReader
{
	string m_zipFile;
	ICSharpCode.SharpZipLib.Zip.ZipInputStream m_zipInputStream;
	public ZipArchiveReader(string zipFile)
	{
		m_zipFile = zipFile;
		m_zipInputStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(File.OpenRead(zipFile));
	}
	public void ReadEntries(out List<ExtractedFile> zippedFiles)
	{
		zippedFiles = new List<ExtractedFile>();
		ICSharpCode.SharpZipLib.Zip.ZipEntry ze;
		// GetNextEntry returns null after the last entry; within an entry, Read returns 0 at its
		// end, which stops the inner 2048-byte copy loop.
		while ((ze = m_zipInputStream.GetNextEntry()) != null)
		{
			var fullZipPath = ze.Name;
			var parentFolderOfActualEntry = Path.GetDirectoryName(fullZipPath);
			var filenameOfEntryOnly = Path.GetFileName(fullZipPath);

			var zippedFile = new ExtractedFile();
			// Only the last path segment is kept, so entries with the same name in different
			// folders get equal FileName values.
			zippedFile.FileName = filenameOfEntryOnly;

			MemoryStream ms_data = new MemoryStream();
			int size = 2048;
			byte[] data = new byte[2048];
			while (true)
			{
				size = m_zipInputStream.Read(data, 0, data.Length);
				if (size > 0)
				{
					ms_data.Write(data, 0, size);
				}
				else
				{
					break;
				}
			}

			zippedFile.FileData = ms_data.ToArray();

			zippedFiles.Add(zippedFile);
		}
		m_zipInputStream.Close();
	}
	public class ExtractedFile
	{
		public string FileName;
		public byte[] FileData;
	}
}
