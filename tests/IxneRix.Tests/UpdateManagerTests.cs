using System;
using System.IO;
using Xunit;

namespace IxneRix.Tests
{
    public class UpdateManagerTests : TestFolder
    {
        private string WriteVersionFile(string version)
        {
            string installer = Path.Combine(m_folder, "served-setup.exe");
            File.WriteAllBytes(installer, new byte[] { 77, 90, 1, 2, 3 });
            string versionFile = Path.Combine(m_folder, "version.json");
            // The version is plain digits. The description and url are read back from this file.
            File.WriteAllText(versionFile, "{\"name\": \"setup.exe\", \"version\": \"" + version
                + "\", \"description\": \"Faster sync\", \"url\": \"" + new Uri(installer).AbsoluteUri + "\"}");
            // Both files are served as file URIs, so reading and downloading need no network.
            return new Uri(versionFile).AbsoluteUri;
        }

        [Fact]
        public void OnlyANewerVersionIsReportedAndItsInstallerDownloaded()
        {
            Assert.Equal("1.2.05", UpdateManager.GetCurrentVersion());
            // 1206 is above the current 1.2.05, so it counts as newer.
            tagUpdateInfo info = UpdateManager.ReadUpdateInfo(WriteVersionFile("1206"));

            Assert.True(info.hasNewVer);
            Assert.Equal(1206, info.newVersion);
            Assert.Equal("Faster sync", info.description);
            Assert.EndsWith("served-setup.exe", info.url);
            // Beside the log folder, which feedback uploads whole.
            Assert.Equal(Environment.GetEnvironmentVariable("temp") + "\\evritra\\setup.exe", info.filePath);
            Assert.True(UpdateManager.DownloadNewVerion(info));
            // The download must copy the served installer byte for byte.
            Assert.Equal(new byte[] { 77, 90, 1, 2, 3 }, File.ReadAllBytes(info.filePath));

            // 1205 matches the current 1.2.05, and an equal version is not reported as new.
            Assert.False(UpdateManager.ReadUpdateInfo(WriteVersionFile("1205")).hasNewVer);
        }
    }
}
