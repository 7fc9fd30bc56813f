using System;
using System.IO;
using System.Linq;
using Xunit;

public class LoggingTests
{
    [Fact]
    public void StartedLogWritesTodaysLogAndSummaryWithTheException()
    {
        string name = "Test" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Assert.Equal(WelbeTix.OK, FileLogger.StartLogging(name, true));
        FileLogger.LogException(new InvalidOperationException("marker " + name));
        FileLogger.StopLogging();

        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Windisk", "Logs", name);
        string log = Directory.GetFiles(folder, "*.log").Single(f => !f.EndsWith("History.log"));
        string sum = Directory.GetFiles(folder, "*.sum").Single();
        Assert.Contains("marker " + name, File.ReadAllText(log));
        Assert.NotEqual(0, new FileInfo(sum).Length);
        Directory.Delete(folder, true);
    }
}
