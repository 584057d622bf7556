/*
 * Tests the data library without the host. It reads update rules whose JSON keys are version
 * strings, and it uses the repository client against a LoopbackServer to download and keep JSON,
 * fetch and extract zips and post licence requests. It also covers extracting zips by prefix,
 * version helpers and the console message envelope. ListLogger keeps every logged text in Lines so
 * that tests can look for a message.
 */
using Data.Abstractions;
using Data.DTOs;
using Data.Enums;
using Data.Extentions;
using Data.ExternalServiceClients;
using Data.Helpers;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Licensing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class DataTests
    {
        /// <summary>
        /// The overloads that take an exception keep only one string: the exception's message, or
        /// the given message when there is one.
        /// </summary>
        private sealed class ListLogger : ILoggerService
        {
            public List<string> Lines { get; } = new List<string>();
            public void Info(string message) => Lines.Add(message);
            public void Warn(string message) => Lines.Add(message);
            public void Error(string message) => Lines.Add(message);
            public void Error(Exception exception) => Lines.Add(exception.Message);
            public void Error(string message, Exception exception) => Lines.Add(message);
        }

        [Fact]
        public void RulesJsonIsReadWithVersionKeys()
        {
            var rules = JsonConvert.DeserializeObject<UpdateRulesInfo>(@"{
                ""Updater"": { ""1.2.0.0"": { ""MinMainPluginVersion"": ""1.0.0.0"", ""MaxMainPluginVersion"": null, ""IsPreview"": true } },
                ""Instance"": { ""2.0.1.0"": { ""SdkVersion"": ""V8"" } },
                ""MainPlugin"": [ ""3.0.0.0"" ],
                ""LicenseServiceUrl"": ""http://127.0.0.1/license"" }");

            var updater = rules.Updater[new Version(1, 2, 0, 0)];
            Assert.Equal(new Version(1, 0, 0, 0), updater.MinMainPluginVersion);
            Assert.Null(updater.MaxMainPluginVersion);
            Assert.True(updater.IsPreview);
            Assert.Equal("V8", rules.Instance[new Version(2, 0, 1, 0)].SdkVersion);
            Assert.Equal(new Version(3, 0, 0, 0), Assert.Single(rules.MainPlugin));
        }

        [Fact]
        public async Task GetJsonKeepsTheDownloadAndUsesItOnceTheServerIsGone()
        {
            var folder = TestFiles.NewFolder();
            var localCopy = Path.Combine(folder, "rules.json");
            // Declared outside the first using so that the same URL can be requested again after
            // the server has been disposed.
            string url;
            using (var server = new LoopbackServer(Path.Combine(folder, "served")))
            using (var client = new RepositoryExternalServiceClient(new ListLogger()))
            {
                File.WriteAllText(Path.Combine(server.Folder, "rules.json"), @"{ ""LicenseServiceUrl"": ""kept"" }");
                url = server.Url + "/rules.json";
                // The first call downloads rules.json from the live server and keeps a copy at
                // localCopy.
                Assert.Equal("kept", (await client.GetJson<UpdateRulesInfo>(url, localCopy)).LicenseServiceUrl);
            }

            using (var client = new RepositoryExternalServiceClient(new ListLogger()))
            {
                // The server is gone now, so the same URL fails, and the answer is expected to
                // come from the copy kept by the first call.
                Assert.Equal("kept", (await client.GetJson<UpdateRulesInfo>(url, localCopy)).LicenseServiceUrl);
                // There is neither a server nor a kept file at this path, so the call is expected
                // to return null rather than throw.
                Assert.Null(await client.GetJson<UpdateRulesInfo>(url, Path.Combine(folder, "none.json")));
            }
        }

        [Fact]
        public async Task TryGetZipFileDownloadsAndExtracts()
        {
            var folder = TestFiles.NewFolder();
            using var server = new LoopbackServer(Path.Combine(folder, "served"));
            using var client = new RepositoryExternalServiceClient(new ListLogger());
            TestFiles.Zip(Path.Combine(server.Folder, "Updater_1_0_0_0.zip"), "Updater.exe", "new");
            // A file with the same name holding "old" shows that extraction overwrites an existing
            // file.
            File.WriteAllText(Path.Combine(folder, "Updater.exe"), "old");

            Assert.True(await client.TryGetZipFile(server.Url, "Updater_1_0_0_0.zip", folder, folder));
            Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "Updater.exe")));
            // The server has no such file, so its 404 is expected to turn into false.
            Assert.False(await client.TryGetZipFile(server.Url, "Missing.zip", folder, folder));
        }

        [Fact]
        public async Task TryCheckLicenseReturnsTheStatusWithTheBodyAndARefusedConnectionAsAStatus()
        {
            // The loopback server answers every POST with 202 and this body, and it records what
            // was posted in Posts.
            using var server = new LoopbackServer(TestFiles.NewFolder()) { PostStatus = HttpStatusCode.Accepted, PostBody = @"{ ""Data"": { ""Type"": ""Number"" } }" };
            var logger = new ListLogger();
            using var client = new RepositoryExternalServiceClient(logger);

            var (status, response) = await client.TryCheckLicense(server.Url + "/license", new LicenseRequest().AddPluginInfo("SamplePlugin", 7, "v8", "1.0.0.0", null, null));
            Assert.Equal(HttpStatusCode.Accepted, status);
            Assert.Equal(LicenseType.Number, response.Data.Type);
            // The serialized request must carry the licence id 7 that was given to AddPluginInfo.
            Assert.Contains(@"""PluginLicenseId"":7", Assert.Single(server.Posts));

            // Nothing listens on a port from FreePort, so the connection is refused; the client is
            // expected to report that as ServiceUnavailable and log "Cannot check license".
            var (refused, _) = await client.TryCheckLicense($"http://127.0.0.1:{LoopbackServer.FreePort()}/license", new LicenseRequest());
            Assert.Equal(HttpStatusCode.ServiceUnavailable, refused);
            Assert.Contains(logger.Lines, x => x.StartsWith("Cannot check license"));
        }

        [Fact]
        public void ZipFileHalperExtractsOnlyTheZipsWithThePrefixes()
        {
            var folder = TestFiles.NewFolder();
            var destination = Path.Combine(folder, "out");
            TestFiles.Zip(Path.Combine(folder, "Updater_2_0_0_0.zip"), "Updater.exe", "updater");
            TestFiles.Zip(Path.Combine(folder, "Instance_2_0_0_0.zip"), "PluginInstance.dll", "instance");

            // Only zips whose names start with "Updater" are listed, so Instance_2_0_0_0.zip must
            // stay unextracted and destination must hold Updater.exe alone.
            ZipFileHalper.ExtractToDirectory(folder, new List<string> { "Updater" }, destination, true);

            Assert.Equal(new[] { Path.Combine(destination, "Updater.exe") }, Directory.GetFiles(destination));
        }

        [Fact]
        public void EnsureFullVersionFormatCompletesAShortVersion()
        {
            // "1.2" must come back padded to four parts, which parse as 1.2.0.0.
            Assert.Equal(new Version(1, 2, 0, 0), Version.Parse(VersionHelper.EnsureFullVersionFormat("1.2")));
        }

        [Fact]
        public void ConsoleMessageIsReadBackAndItsLineHoldsTheMethodAndOut()
        {
            var line = JsonConvert.SerializeObject(new ConsoleAppMessageInfo(ConsoleAppMessageType.Out, ConsoleAppMethod.CheckAndUpdate,
                new ConsoleAppDataCheckUpdateResponse { Success = true, IsNeedUpdateInstance = true }));

            // The enums are serialized as their names, not their numbers.
            Assert.Contains(@"""CheckAndUpdate""", line);
            Assert.Contains(@"""Out""", line);
            // Data is read back into the response type; IsNeedUpdateUpdater was never set, so it
            // stays false.
            var data = JsonConvert.DeserializeObject<ConsoleAppMessageInfo>(line).Data.Deserialize<ConsoleAppDataCheckUpdateResponse>();
            Assert.True(data.Success && data.IsNeedUpdateInstance && !data.IsNeedUpdateUpdater);
            // TransformVersion joins the four parts with underscores, the form used in package
            // names such as Updater_1_0_0_0.zip.
            Assert.Equal("1_2_3_4", new Version(1, 2, 3, 4).TransformVersion());
        }
    }
}
