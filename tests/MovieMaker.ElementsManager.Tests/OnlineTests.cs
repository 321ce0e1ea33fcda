/*
 * Tests ElementsServiceImpl's online path and the ConfigVersionService singleton against a local
 * FileServer that each test owns. InitiateOnlineVersion fetches a version list, checks it, caches
 * it in config_version_content.json and reads the cache back when the server is gone.
 * LoadMaterials merges bundled, saved and downloaded catalogues. DownLoadAsync fetches,
 * hash-checks and unpacks a material archive, and ResolveMaterialResource re-checks a material's
 * files. The singleton's list outlives each service, so each test starts from the empty list
 * TestBase installs and calls InitiateOnlineVersion before LoadMaterials wherever it needs online
 * data.
 */
using MovieMaker.Common.Base;
using MovieMaker.Common.Utls;
using MovieMaker.Common.WebService;
using MovieMaker.Models.Model.ResourceUpdateModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MovieMaker.ElementsManager.Tests
{
    public class OnlineTests : TestBase
    {
        /// <summary>
        /// Each test gets its own server; some tests dispose it early to simulate the server going
        /// away.
        /// </summary>
        private readonly FileServer m_server = new FileServer();
        /// <summary>
        /// One shared instance: every ElementsServiceImpl in a test reads and writes the same
        /// version list.
        /// </summary>
        private static ConfigVersionService Versions => SingletonBase<ConfigVersionService>.Instance;
        private static string CacheFile => Path.Combine(PathUtils.CachePath, "config_version_content.json");

        public override void Dispose()
        {
            // The server is stopped before the base class deletes the temporary home folder.
            m_server.Dispose();
            base.Dispose();
        }

        private static string VersionList(string version, string url, string app = "1.0")
        {
            // Builds a one-entry version list of type Sound; Suport_Apps defaults to "1.0", the
            // application version every test passes to InitiateOnlineVersion.
            return JsonConvert.SerializeObject(new[] { new { ID = Guid.NewGuid(), Version = version, Url = url, Type = "Sound", Suport_Apps = new[] { app } } });
        }

        [Fact]
        public async Task InitiateOnlineVersion_SavesTheListEncryptedAndUsesItWhenTheServerIsGone()
        {
            var url = m_server.Put("config_version.json", VersionList("2.0", "http://127.0.0.1/music.json"));

            await NewService().InitiateOnlineVersion(url, "1.0");
            Assert.Equal("2.0", Assert.Single(Versions.ConfigVersions).Version);
            // The catalogue URL must not appear in plain text in the cache file, so the list is
            // stored encoded.
            Assert.DoesNotContain("music.json", File.ReadAllText(CacheFile));

            // Emptying the singleton and stopping the server leaves the cache file as the only
            // source for the next call.
            Versions.ResolveConfigVersion("[]");
            m_server.Dispose();
            await NewService().InitiateOnlineVersion(url, "1.0");
            Assert.Equal("2.0", Assert.Single(Versions.ConfigVersions).Version);
        }

        [Fact]
        public async Task InitiateOnlineVersion_ListFailingTheCheck_IsNeitherSavedNorUsed()
        {
            var url = m_server.Put("config_version.json", VersionList("2.0", "http://127.0.0.1/music.json"));
            await NewService().InitiateOnlineVersion(url, "1.0");
            var saved = File.ReadAllText(CacheFile);

            // Three lists that must be rejected: malformed JSON, the non-numeric version "two",
            // and an entry that only supports app "9.9" while the app is "1.0".
            foreach (var list in new[] { "{ not a list", VersionList("two", "u"), VersionList("3.0", "u", "9.9") })
            {
                m_server.Put("config_version.json", list);
                await NewService().InitiateOnlineVersion(url, "1.0");
                Assert.Equal("2.0", Assert.Single(Versions.ConfigVersions).Version);
                // A rejected list must not overwrite the cache file either, so a later start
                // without the server still gets version 2.0.
                Assert.Equal(saved, File.ReadAllText(CacheFile));
            }
        }

        [Fact]
        public void ConfigVersionService_OrdersVersionsNumerically_AndGivesTheFirstEntryOfATypeWhenNothingIsInstalled()
        {
            var id = Guid.NewGuid();
            Versions.ResolveConfigVersion(JsonConvert.SerializeObject(new[]
            {
                new { ID = Guid.NewGuid(), Version = "1.0", Url = "transition", Type = "Transition", Suport_Apps = new[] { "1.0" } },
                new { ID = id, Version = "1.10", Url = "first", Type = "Sound", Suport_Apps = new[] { "1.0" } },
                new { ID = Guid.NewGuid(), Version = "1.0", Url = "second", Type = "Sound", Suport_Apps = new[] { "1.0" } }
            }));

            // Versions compare numerically, so "1.10" is newer than "1.9"; a string comparison
            // would order them the other way.
            Assert.True(Versions.CheckNewVersion(id, "1.9", "1.0"));
            Assert.False(Versions.CheckNewVersion(id, "1.10", "1.0"));
            // App "2.0" is not in Suport_Apps, so no update is offered.
            Assert.False(Versions.CheckNewVersion(id, "1.9", "2.0"));
            // With no installed id, the first Sound entry in list order is expected, and the
            // lowercase "sound" still matches.
            Assert.Equal("first", Versions.CheckUpdateEntity(Guid.Empty, string.Empty, "1.0", "sound").Url);
            // A null type falls back to matching by the given id.
            Assert.Equal("first", Versions.CheckUpdateEntity(id, "1.9", "1.0", null).Url);
            // No entry supports app "2.0", so nothing is returned.
            Assert.Null(Versions.CheckUpdateEntity(Guid.Empty, string.Empty, "2.0", "Sound"));
        }

        [Fact]
        public async Task LoadMaterials_DownloadsTheCheckedCatalogueAndItsIconsOnce()
        {
            // The bundled catalogue is empty, so the only song can come from the server.
            new Catalogue().WriteTo(ConfigDir, "music.json");
            var online = new Catalogue { Version = "2.0" };
            // With no thumbnail written locally, the icon must come from the icons zip.
            var id = online.Add("Online Song", thumbnail: false);
            online.Preview_Icons = m_server.Put("icons.zip", FileServer.Zip(id + ".png", "png"));
            // The version entry's "2.0" matches online.Version, so the downloaded catalogue passes
            // the check.
            var versionUrl = m_server.Put("config_version.json", VersionList("2.0", m_server.Put("music.json", online.ToJson())));

            for (var run = 0; run < 2; run++)
            {
                // The second run uses a fresh service but the same LocalConfigsPath, so it should
                // find the saved catalogue and icons.
                var service = NewService();
                await service.InitiateOnlineVersion(versionUrl, "1.0");
                var song = Assert.Single(service.LoadMaterials(ResourceTypes.Sound).Item2);
                Assert.Equal("Online Song", song.DisplayName);
            }

            Assert.Equal(online.ToJson(), File.ReadAllText(Path.Combine(PathUtils.LocalConfigsPath, "music.json")));
            Assert.True(File.Exists(Path.Combine(PathUtils.LocalConfigsPath, "images", id + ".png")));
            // One request each across both runs shows the second run used the saved copies.
            Assert.Equal(1, m_server.RequestsFor("music.json"));
            Assert.Equal(1, m_server.RequestsFor("icons.zip"));
        }

        [Fact]
        public async Task LoadMaterials_KeepsTheSavedCatalogueWhenTheOnlineOneFailsTheCheck_AndTheBundledOneWithNoServer()
        {
            var bundled = new Catalogue();
            // The bundled song sits in its own category path, "Bundled.Songs".
            bundled.Add("Bundled Song", path: "Bundled.Songs");
            bundled.WriteTo(ConfigDir, "music.json");
            var saved = new Catalogue();
            saved.Add("Saved Song");
            saved.WriteTo(PathUtils.LocalConfigsPath, "music.json");
            // The server's catalogue says 1.5 while the version list promises 2.0, so it must be
            // rejected.
            var wrongVersion = new Catalogue { Version = "1.5" };
            var versionUrl = m_server.Put("config_version.json", VersionList("2.0", m_server.Put("music.json", wrongVersion.ToJson())));

            var service = NewService();
            await service.InitiateOnlineVersion(versionUrl, "1.0");
            // The saved song is listed before the bundled one.
            Assert.Equal(new[] { "Saved Song", "Bundled Song" }, service.LoadMaterials(ResourceTypes.Sound).Item2.Select(m => m.DisplayName));
            Assert.Equal(saved.ToJson(), File.ReadAllText(Path.Combine(PathUtils.LocalConfigsPath, "music.json")));

            m_server.Dispose();
            File.Delete(Path.Combine(PathUtils.LocalConfigsPath, "music.json"));
            service = NewService();
            await service.InitiateOnlineVersion(versionUrl, "1.0");
            // With no server and no saved copy, only the bundled catalogue is left.
            Assert.Equal("Bundled Song", Assert.Single(service.LoadMaterials(ResourceTypes.Sound).Item2).DisplayName);
        }

        /// <summary>
        /// A visual effect: its archive holds "&lt;name&gt;.xml", which the re-resolve reads.
        /// </summary>
        private Models.MaterialModel LoadEffectWithArchive(out byte[] archive)
        {
            // The archive holds only Glow.xml, so a successful download must unzip it and
            // re-resolve the effect from it.
            archive = FileServer.Zip("Glow.xml", Effect("glow"));
            var catalogue = new Catalogue();
            catalogue.Add("Glow");
            catalogue.Elements[0]["File_Url"] = m_server.Put("glow.zip", archive);
            using (var md5 = MD5.Create())
                catalogue.Elements[0]["File_MD5"] = BitConverter.ToString(md5.ComputeHash(archive)).Replace("-", "").ToLowerInvariant();
            catalogue.WriteTo(ConfigDir, "visual_effect.json");
            // No version list is loaded, so the material comes from the bundled catalogue alone
            // and is not yet downloaded.
            return Assert.Single(NewService().LoadMaterials(ResourceTypes.VisualEffect).Item2);
        }

        [Fact]
        public async Task DownLoadAsync_DownloadsChecksUnzipsAndReResolvesTheMaterial()
        {
            var glow = LoadEffectWithArchive(out var archive);
            Assert.False(glow.IsDownload);
            var progress = new List<int>();

            // The callback gets bytes received so far and the total; only the received count is
            // recorded.
            Assert.True(await NewService().DownLoadAsync(new HttpWebService(Logger), glow, (received, total) => progress.Add(received)));

            // The last report must equal the whole archive's size.
            Assert.Equal(archive.Length, progress.Last());
            Assert.True(File.Exists(Path.Combine(PathUtils.LocalConfigsPath, glow.ID, "Glow.xml")));
            // The archive itself must not stay in the configs folder after unpacking.
            Assert.False(File.Exists(Path.Combine(PathUtils.LocalConfigsPath, "glow.zip")));
            Assert.Equal("glow", glow.EffectName);
        }

        [Fact]
        public async Task DownLoadAsync_FailsOnAWrongHashACancelledTokenOrAnIdOutsideTheConfigsFolder()
        {
            var glow = LoadEffectWithArchive(out _);
            var service = NewService();
            var web = new HttpWebService(Logger);
            var hash = glow.FileHashCode;

            // A hash that differs from the archive's must make the download fail.
            glow.FileHashCode = new string('0', 32);
            Assert.False(await service.DownLoadAsync(web, glow, null));
            glow.FileHashCode = hash;
            // A token that is already cancelled must fail the download before anything is written.
            Assert.False(await service.DownLoadAsync(web, glow, null, new CancellationToken(true)));
            // An id containing ".." would place the unpacked folder outside LocalConfigsPath, so
            // it must be refused.
            glow.ID = Path.Combine("..", "outside");
            Assert.False(await service.DownLoadAsync(web, glow, null));

            Assert.False(Directory.Exists(Path.Combine(PathUtils.LocalConfigsPath, "..", "outside")));
            // None of the failures may re-resolve the effect, so EffectName keeps its empty value.
            Assert.Equal("", glow.EffectName);
        }

        [Fact]
        public void ResolveMaterialResource_RechecksTheFilesWithThatTypesRepository()
        {
            var catalogue = new Catalogue();
            var id = catalogue.Add("Zoom");
            catalogue.WriteTo(ConfigDir, "motion.json");
            var service = NewService();
            var zoom = Assert.Single(service.LoadMaterials(ResourceTypes.Motion).Item2);
            // With no XML on disk yet, the motion cannot resolve.
            Assert.False(service.ResolveMaterialResource(zoom, ResourceTypes.Motion));

            MaterialFile(id, "Zoom.xml", Effect("zoom"));

            // Once Zoom.xml exists in LocalConfigsPath/<id>, re-resolving fills the model in
            // place.
            Assert.True(service.ResolveMaterialResource(zoom, ResourceTypes.Motion));
            Assert.Equal("zoom", zoom.EffectName);
        }
    }
}
