/*
 * Tests FtpDownload against the FTP server of a Host, which serves the files the test writes under
 * host.FtpRoot. Download starts a transfer and polls IsBusy until it ends. Complete then tells
 * whether SaveAs may copy the downloaded temporary file to its target, and SaveAs throws when it
 * may not or when the target cannot be written.
 */
using System;
using System.IO;
using System.Threading;
using FTP;
using Xunit;

public class FtpDownloadTests
{
    static FtpDownload Download(string name)
    {
        // Files written under FtpRoot/flash/www/events are the ones this directory reaches on the
        // server.
        FtpDownload download = new FtpDownload("127.0.0.1", new FtpFileInfo { Name = name, ParentDirectory = "/%2fflash/www/events" });
        download.DownloadFiles();
        // DownloadFiles returns at once, and IsBusy turns false whether the transfer finished,
        // failed or was cancelled.
        App.Until(() => !download.IsBusy);
        return download;
    }

    [Fact]
    public void DownloadSavesTheHostsFileAndFailsForAMissingOne()
    {
        using (Host host = new Host())
        {
            // Arbitrary bytes, compared byte for byte after the save.
            byte[] show = { 123, 10, 0, 255, 125 };
            File.WriteAllBytes(Path.Combine(host.FtpRoot, "flash", "www", "events", "show.json"), show);
            FtpDownload download = Download("show.json");
            Assert.True(download.Complete);
            string saved = Path.Combine(App.Home, "saved", "show.json");
            download.SaveAs(saved);
            Assert.Equal(show, File.ReadAllBytes(saved));

            FtpDownload missing = Download("missing.json");
            Assert.False(missing.Complete);
            // SaveAs throws for a download that did not complete.
            Assert.Throws<Exception>(() => missing.SaveAs(Path.Combine(App.Home, "saved", "missing.json")));
        }
    }

    [Fact]
    public void CancellingARunningDownloadLeavesItIncomplete()
    {
        using (Host host = new Host())
        {
            using (FileStream movie = File.Create(Path.Combine(host.FtpRoot, "flash", "www", "events", "show.mov")))
                movie.SetLength(100 << 20);
            FtpDownload download = new FtpDownload("127.0.0.1", new FtpFileInfo { Name = "show.mov", ParentDirectory = "/%2fflash/www/events" });
            download.DownloadFiles();
            // Waiting for the first bytes makes the cancel hit a running transfer.
            App.Until(() => download.CurrentFilePos > 0);
            download.CancelAsync();
            App.Until(() => !download.IsBusy);
            Assert.False(download.Complete);
            Assert.Throws<Exception>(() => download.SaveAs(Path.Combine(App.Home, "saved", "show.mov")));
        }
    }

    [Fact]
    public void SaveAsWaitsForALockedFileAndFailsWhenItStaysLockedOrCannotBeWritten()
    {
        using (Host host = new Host())
        {
            File.WriteAllBytes(Path.Combine(host.FtpRoot, "flash", "www", "events", "show.json"), new byte[] { 1, 2, 3 });
            FtpDownload download = Download("show.json");
            string saved = Path.Combine(App.Home, "locked.json");
            // FileShare.None keeps the target locked for as long as this handle is open.
            using (File.Open(saved, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.True(download.CheckIfFileIsBeingUsed(saved));
                Assert.Throws<IOException>(() => download.SaveAs(saved));   // still in use after 10 s
            }
            // A failed save leaves the temporary file in place, so SaveAs can be called again.
            Assert.True(File.Exists(download.TempFileName));

            FileStream released = File.Open(saved, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            // The lock is released after 2 s, within the time SaveAs keeps waiting.
            ThreadPool.QueueUserWorkItem(state => { Thread.Sleep(2000); released.Dispose(); });
            download.SaveAs(saved);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(saved));

            download = Download("show.json");
            Assert.Throws<UnauthorizedAccessException>(() => download.SaveAs("/sys/kernel/show.json"));   // no one may write there
            Assert.True(File.Exists(download.TempFileName));
        }
    }

    [Fact]
    public void ListedSizesBeyondTwoGigabytesAreRead()
    {
        FtpFileInfo info = new FtpFileInfo();
        // PadRight(30) puts the size where the parser looks for it. 3000000000 is more than
        // int.MaxValue (2,147,483,647), so it must be read as a long.
        info.ParseFileString("-rw-r--r--".PadRight(30) + "3000000000 Dec 11  2026 show.mov");
        Assert.Equal(3000000000L, info.Size);
        Assert.Equal("show.mov", info.Name);
    }
}
