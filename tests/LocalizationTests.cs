/*
 * Checks where LocalizedStringProvider takes the productName label of the installer section from.
 * Each test resets the user folders and points the localization context at a server address. It
 * then checks whether the text came from the server, from the per-language cache under the label
 * root, or from the shipped file.
 */
using System;
using System.IO;
using Tellerix.Localization;
using Xunit;

namespace Tellerix.Tests
{
    /// <summary>
    /// Label loading: the server first, then the cached file of the language, then the shipped
    /// 1033.xml.
    /// </summary>
    [Collection("Process-wide state")]
    public class LocalizationTests
    {
        /// <summary>
        /// Loopback port 9; the fallback tests rely on no label server answering there.
        /// </summary>
        private const string UnreachableServer = "http://127.0.0.1:9";

        /// <summary>
        /// Must run before a provider is built. Fresh user folders leave no cache from an earlier
        /// test, and the returned root is where providers cache a language as
        /// &lt;root&gt;/&lt;lcid&gt;/&lt;lcid&gt;.xml.
        /// </summary>
        private static string FreshResourceRoot()
        {
            TestEnvironment.UseFreshUserFolders();
            return LandanorLocalizationContext.Instance.Initialize(UnreachableServer).GetClientLabelRootPath();
        }

        [Fact]
        public void UnreachableServerWithoutCacheLoadsTheShippedFile()
        {
            FreshResourceRoot();
            var provider = new LocalizedStringProvider(UnreachableServer, 1033, null);
            Assert.Equal("Tellerix", provider.GetStrings(LocalizedSection.LANDANORInstaller)["productName"]);
        }

        [Fact]
        public void CachedFileOfTheLanguageWinsOverTheShippedFile()
        {
            string cacheDirectory = Path.Combine(FreshResourceRoot(), "1036");
            Directory.CreateDirectory(cacheDirectory);
            File.WriteAllText(Path.Combine(cacheDirectory, "1036.xml"),
                "<result><section name=\"LANDANORInstaller\"><param name=\"productName\">Cached</param></section></result>");
            var provider = new LocalizedStringProvider(UnreachableServer, 1036, null);
            Assert.Equal("Cached", provider.GetStrings(LocalizedSection.LANDANORInstaller)["productName"]);
        }

        [Fact]
        public void OtherLanguageWithoutCacheFallsBackToTheShippedFile()
        {
            FreshResourceRoot();
            var provider = new LocalizedStringProvider(UnreachableServer, 1036, null);
            Assert.Equal("Tellerix", provider.GetStrings(LocalizedSection.LANDANORInstaller)["productName"]);
        }

        [Fact]
        public void LabelsFromTheServerAreCachedAndLoadedFromTheCacheWhenItIsGone()
        {
            string server;
            using (var standIns = new StandIns())
            {
                // The CRM server of StandIns answers with language files placed next to its data
                // file, so the 1036.xml written there becomes the remote text.
                standIns.StartCrmServer();
                server = standIns.ServerUrl.GetLeftPart(UriPartial.Authority);
                File.WriteAllText(Path.Combine(Path.GetDirectoryName(standIns.DataFile), "1036.xml"),
                    "<result><section name=\"LANDANORInstaller\"><param name=\"productName\">Remote</param></section></result>");
                // The folders are reset after the server starts, so the first provider has to
                // fetch remotely and write this cache file.
                string cache = Path.Combine(FreshResourceRoot(), "1036", "1036.xml");
                Assert.Equal("Remote", new LocalizedStringProvider(server, 1036, null).GetStrings(LocalizedSection.LANDANORInstaller)["productName"]);
                Assert.True(File.Exists(cache));
            }
            // Once StandIns is disposed the server is gone, so this read can only be served from
            // the cache written above.
            Assert.Equal("Remote", new LocalizedStringProvider(server, 1036, null).GetStrings(LocalizedSection.LANDANORInstaller)["productName"]);
        }

        [Fact]
        public void MissingKeyGivesTheUnknownLabelText()
        {
            FreshResourceRoot();
            var provider = new LocalizedStringProvider(UnreachableServer, 1033, null);
            // A key missing from the section gives a placeholder built from the key, not an
            // exception.
            Assert.Equal("<<Unknown Label:noSuchKey>>", provider.GetStrings(LocalizedSection.LANDANORInstaller)["noSuchKey"]);
        }
    }
}
