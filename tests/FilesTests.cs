using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Xunit;

public class FilesTests
{
    [DllImport("libc")]
    private static extern int link(string oldPath, string newPath);

    private static string NewDir()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "wdfiles" + Guid.NewGuid().ToString("N"))).FullName;
    }

    private static CFilesM NewFilesM(bool secure)
    {
        CStop stop = new CStop("test");
        CFilesM files = new CFilesM();
        // Mode 1 writes zeros, then 0xFF: the last pattern is what a wiped file holds.
        Assert.Equal(WelbeTix.rcr_OK, files.Initialize(false, secure, false, 1, 2, ref stop, ref stop, null));
        return files;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FileAndFolderTreeAreRemovedAndSecureRemovalOverwritesFirst(bool secure)
    {
        string dir = NewDir();
        string file = Path.Combine(dir, "f.txt"), kept = Path.Combine(dir, "kept.txt"), tree = Path.Combine(dir, "tree");
        File.WriteAllText(file, "secret");
        File.WriteAllText(kept, "abc");
        Directory.CreateDirectory(Path.Combine(tree, "sub"));
        File.WriteAllText(Path.Combine(tree, "sub", "g.txt"), "g");
        // A second name for the file's data shows what was on disk when the file went.
        Assert.Equal(0, link(file, dir + ".link"));
        CFilesM files = NewFilesM(secure);

        Assert.Equal(WelbeTix.rcr_OK, files.RemoveFile(file));
        Assert.False(File.Exists(file));
        Assert.Equal(secure ? Enumerable.Repeat((byte)0xFF, 6).ToArray() : Encoding.ASCII.GetBytes("secret"), File.ReadAllBytes(dir + ".link"));
        Assert.Equal(WelbeTix.rcr_OK, files.RemoveFile(kept, true));
        Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF }, File.ReadAllBytes(kept));
        Assert.Equal(WelbeTix.rcr_OK, files.RemoveFolder(tree, true));
        Assert.False(Directory.Exists(tree));
        File.Delete(dir + ".link");
        Directory.Delete(dir, true);
    }

    [Fact]
    public void SkippedAndInvalidPathsAreRefusedAndKept()
    {
        string dir = NewDir();
        Directory.CreateDirectory(Path.Combine(dir, "hold"));
        string[] paths = { Path.Combine(dir, "keep.txt"), Path.Combine(dir, "a.cfg"), Path.Combine(dir, "hold", "x.txt"), Path.Combine(dir, "a*b.txt") };
        foreach (string p in paths)
            File.WriteAllText(p, "x");
        CFilesM files = NewFilesM(false);
        files.SetSkipLists(new List<string> { "KEEP" }, new List<string> { ".cfg" }, new List<string> { "hold" });

        Assert.Equal(WelbeTix.rcr_Skipped, files.RemoveFile(paths[0]));
        Assert.Equal(WelbeTix.rcr_Skipped, files.RemoveFile(paths[1]));
        Assert.Equal(WelbeTix.rcr_Skipped, files.RemoveFile(paths[2]));
        Assert.Equal(WelbeTix.rcr_NotProcessed, files.RemoveFile(paths[3]));
        Assert.Equal(WelbeTix.rcr_NotProcessed, files.RemoveFile("x/" + Path.GetFileName(paths[0])));
        Assert.All(paths, p => Assert.True(File.Exists(p)));
        Directory.Delete(dir, true);

        // A path of three characters or fewer is a whole drive: nothing under it goes.
        Directory.CreateDirectory("/wq/sub");
        try
        {
            Assert.Equal(WelbeTix.rcr_ExceptionEncountered, files.RemoveFolder("/wq", true));
            Assert.True(Directory.Exists("/wq/sub"));
        }
        finally
        {
            Directory.Delete("/wq", true);
        }
    }

    [Fact]
    public void FileThatCannotBeMovedRaisesFileLocked()
    {
        string dir = NewDir();
        string file = Path.Combine(dir, "f.txt"), marker = Guid.NewGuid().ToString();
        File.WriteAllText(file, marker);
        CFilesM files = NewFilesM(false);
        files.SetSid(new SecurityIdentifier("S-1-5-21-1-2-3-1001"));
        string seen = null;
        files.Event_FileLocked += (path, sid) => { seen = path + "|" + sid; return WelbeTix.rcr_OK; };

        // An immutable folder lets no name leave it, not even for root.
        Assert.Equal(0, Chattr("+i", dir));
        try
        {
            Assert.Equal(WelbeTix.rcr_GeneralExceptionOccurred, files.RemoveFile(file));
        }
        finally
        {
            Chattr("-i", dir);
        }
        Assert.Equal(file + "|S-1-5-21-1-2-3-1001", seen);
        Assert.True(File.Exists(file));
        Directory.Delete(dir, true);
        // Mono's File.Move links the file into the disposal folder before it fails to unlink it.
        foreach (string f in Directory.GetFiles("/Windisk Data 2").Where(f => File.ReadAllText(f) == marker))
            File.Delete(f);
    }

    private static int Chattr(string flag, string path)
    {
        using (Process p = Process.Start(new ProcessStartInfo("chattr", flag + " \"" + path + "\"") { UseShellExecute = false }))
        {
            p.WaitForExit();
            return p.ExitCode;
        }
    }
}
