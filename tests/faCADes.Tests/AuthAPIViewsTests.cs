/*
 * Checks two helpers of the AuthAPI views. ValidationChecks decides whether an e-mail address or a
 * login token is well formed. ReporterDialog.WriteReport packs a thrown exception, the user's
 * message, a screenshot and the log folder into one zip. The report test builds its own temporary
 * folder with a log and a screenshot file and keeps the log open while writing. That shows the zip
 * can copy a log the logger still holds.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Brimeto.AuthAPI.Util;
using Brimeto.AuthAPI.View;
using Xunit;

public class AuthAPIViewsTests
{
    [Fact]
    public void EmailAndTokenChecks()
    {
        Assert.True(ValidationChecks.IsEmailAddress("ana.perez@example.com"));
        Assert.False(ValidationChecks.IsEmailAddress("ana.perez@example"));
        Assert.False(ValidationChecks.IsEmailAddress("ana perez@example.com"));
        // A domain whose MX look-up found no mail server makes the address invalid.
        ValidationChecks.DomainCache["nomx.example.org"] = false;
        Assert.False(ValidationChecks.IsEmailAddress("ana@NoMX.example.org"));

        // Eight hex digits is the shape of the tokens the licence server prints. An embedded space
        // or an empty string is rejected.
        Assert.True(ValidationChecks.IsToken("3FA9C01B"));
        Assert.False(ValidationChecks.IsToken("3FA9 C01B"));
        Assert.False(ValidationChecks.IsToken(""));
    }

    [Fact]
    public void ReportZipHoldsExceptionMessageScreenshotAndLogs()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string logs = Directory.CreateDirectory(Path.Combine(dir, "logs")).FullName;
        File.WriteAllText(Path.Combine(logs, "faCADes.log"), "log line");
        File.WriteAllText(Path.Combine(dir, "shot.png"), "png");
        Exception thrown = null;
        // The exception is actually thrown so that it carries a stack trace. That is why
        // exception.txt must name this test method.
        try { throw new InvalidOperationException("drawing failed"); }
        catch (Exception ex) { thrown = ex; }
        // The log file stays open for writing, as the logger keeps it.
        using (new FileStream(Path.Combine(logs, "faCADes.log"), FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
        {
            var report = new ReportFlowModel { Name = "Ana", Email = "ana@example.com", Message = "It crashed", ScreenshotPath = Path.Combine(dir, "shot.png") };
            // Returns the path of the zip it wrote under the given Reports folder.
            string zipPath = ReporterDialog.WriteReport(thrown, report, logs, Path.Combine(dir, "Reports"));

            using ZipArchive zip = ZipFile.OpenRead(zipPath);
            string Read(string name) => new StreamReader(zip.GetEntry(name)!.Open()).ReadToEnd();
            // Entry names are sorted before comparing, so the order in which WriteReport adds them
            // does not matter. The log keeps its logs/ prefix.
            Assert.Equal(new[] { "exception.txt", "logs/faCADes.log", "report.txt", "screenshot.png" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            Assert.Contains("drawing failed", Read("exception.txt"));
            Assert.Contains(nameof(ReportZipHoldsExceptionMessageScreenshotAndLogs), Read("exception.txt"));
            Assert.Contains("It crashed", Read("report.txt"));
            Assert.Equal("log line", Read("logs/faCADes.log"));
        }
    }
}
