using System.IO;
using FTP;
using Xunit;

public class FtpDownloadTests
{
    static FtpDownload Download(string name)
    {
        FtpDownload download = new FtpDownload("127.0.0.1", new FtpFileInfo { Name = name, ParentDirectory = "/%2fflash/www/events" });
        download.DownloadFiles();
        App.Until(() => !download.IsBusy);
        return download;
    }

    [Fact]
    public void DownloadSavesTheHostsFileAndFailsForAMissingOne()
    {
        using (Host host = new Host())
        {
            byte[] show = { 123, 10, 0, 255, 125 };
            File.WriteAllBytes(Path.Combine(host.FtpRoot, "flash", "www", "events", "show.json"), show);
            FtpDownload download = Download("show.json");
            Assert.True(download.Complete);
            string saved = Path.Combine(App.Home, "saved", "show.json");
            download.SaveAs(saved);
            Assert.Equal(show, File.ReadAllBytes(saved));

            Assert.False(Download("missing.json").Complete);
        }
    }
}
