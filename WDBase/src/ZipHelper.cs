/*
 * Static wrappers over SharpZipLib's FastZip that zip a directory tree or unpack an archive,
 * either between disk paths or through a memory stream.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

public class ZipHelper {
  public static void CreateZipFile(string inputZipDirName, string outputPath) {
    FastZip fastZip = new FastZip();
    // true recurses into subdirectories.
    fastZip.CreateZip(inputZipDirName, outputPath, true, ""); // filter is "" default = all files
  }

  public static void ExtractZipFile(string inputZipFile, string outputDir) {
    FastZip fastZip = new FastZip();
    fastZip.ExtractZip(inputZipFile, outputDir, null);
	}

	public static void CreateZipStream(MemoryStream ms, string zipFileAbsPath_) {
	  FastZip fastZip = new FastZip();
    fastZip.CreateZip(ms, zipFileAbsPath_, true, null, null);
  }

	public static void ExtractZipStream(string zipFileAbsPath, MemoryStream ms) {
		FastZip fastZip = new FastZip();
		// Existing files are overwritten without asking, and the last true lets FastZip close the
		// memory stream.
		fastZip.ExtractZip(ms, zipFileAbsPath, FastZip.Overwrite.Always, null, null, null, false, true);
  }
}
