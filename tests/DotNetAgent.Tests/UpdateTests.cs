/*
 * Tests the agent updater in two ways: through collector replies to the running agent, and through
 * direct calls to its controller and install step. The fixture serves Package() at the download
 * route and counts each download. StartWithDownloadHost installs old agent files, sets the
 * download host, starts the agent, and removes earlier starts' handlers from the update events.
 * Tests that send an offer always send Cancel in a finally block, which resets update.info and
 * removes backups for the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Http;
using AutoUpdate;
using DotNetAgent.Communication.Response;
using DotNetAgent.Updater;
using Xunit;

namespace AgentTests
{
    /// <summary>
    /// Job 11: an update offer in a collector reply makes the running agent download the package
    /// from agent.download.host (served here from the fixture's own host), install it into the
    /// agent home and post its status to the collector's downloadupdate.
    /// </summary>
    [Collection("agent")]
    public class UpdateTests
    {
        /// <summary>
        /// VERSION is replaced with the version each test offers.
        /// </summary>
        private const string Offer = "{\"result\":true,\"data\":{\"agent_update_available\":\"VERSION\"}}";
        private const string Cancel = "{\"result\":true,\"data\":{\"agent_update_cancelled\":true}}";

        private readonly AgentFixture fixture;
        private readonly string store, profiler, updateInfo;
        private int served;

        public UpdateTests(AgentFixture fixture)
        {
            this.fixture = fixture;
            // These paths match the entries the package writes under dotnet_core/Agent.
            store = Path.Combine(fixture.Home, "store", "x64", "netcoreapp2.0", "dotnetagent", "1.0.0", "lib", "netstandard2.0");
            profiler = Path.Combine(fixture.Home, "x64");
            updateInfo = Path.Combine(fixture.Home, "DotNetAgent", "update.info");
            fixture.Handle("/apminsight/agents/apminsight-dotnetcoreagent.zip", context =>
            {
                // Interlocked is used because the handler runs on server threads while the test
                // reads served.
                Interlocked.Increment(ref served);
                return context.Response.Body.WriteAsync(Package()).AsTask();
            });
        }

        /// <summary>
        /// The package as the updater unpacks it into the agent home: dotnet_core/Agent holding
        /// the agent and profiler files, additionalDeps (unless left out) and the licence text.
        /// </summary>
        private static byte[] Package(bool withAdditionalDeps = true)
        {
            MemoryStream zip = new MemoryStream();
            // leaveOpen keeps the stream usable after the archive is disposed. Disposing writes
            // the zip directory, so ToArray must come after it.
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (var entry in new[] {
                    ("store/x64/netcoreapp2.0/dotnetagent/1.0.0/lib/netstandard2.0/DotNetAgent.dll", "new agent"),
                    ("x64/ClrProfilerAgent.dll", "new profiler"),
                    ("additionalDeps/DotNetAgent/shared/Microsoft.NETCore.App/10.0.0/DotNetAgent.deps.json", "{}"),
                    ("License.txt", "new licence") }.Where(entry => withAdditionalDeps || !entry.Item1.StartsWith("additionalDeps")))
                {
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry("dotnet_core/Agent/" + entry.Item1).Open()))
                        writer.Write(entry.Item2);
                }
            }
            return zip.ToArray();
        }

        /// <summary>
        /// The installed agent files, the download host in apminsight.conf, and the agent started
        /// behind the licence check. A real process starts its agent once: the services of the
        /// earlier tests' starts are taken off the update events, so only the current one answers.
        /// </summary>
        private void StartWithDownloadHost(string host)
        {
            InstallOldAgent();
            string conf = Path.Combine(fixture.Home, "DotNetAgent", "apminsight.conf");
            // Any existing download host line is removed before the new one is appended, so only
            // one remains.
            File.WriteAllLines(conf, File.ReadAllLines(conf).Where(l => !l.StartsWith("agent.download.host="))
                .Concat(new[] { "agent.download.host=" + host }));

            fixture.StartBehindLicenceCheck();
            object manager = fixture.Agent.CommunicationService.CommProtocol.ResponseManager;
            foreach (string name in new[] { "UpdateAvailable", "UpdateCancelled" })
            {
                FieldInfo field = typeof(HttpResponseManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                // Keeps only the handlers whose target is the current AgentService.
                // Delegate.Combine with an empty array gives null.
                field.SetValue(manager, Delegate.Combine(((Delegate)field.GetValue(manager)).GetInvocationList()
                    .Where(handler => handler.Target == fixture.Agent.AgentService).ToArray()));
            }
        }

        private void InstallOldAgent()
        {
            Directory.CreateDirectory(store);
            File.WriteAllText(Path.Combine(store, "DotNetAgent.dll"), "old agent");
            Directory.CreateDirectory(profiler);
            File.WriteAllText(Path.Combine(profiler, "ClrProfilerAgent.dll"), "old profiler");
        }

        private string[] Info()
        {
            return File.ReadAllLines(updateInfo);
        }

        [Fact]
        public void UpdateOfferDownloadsInstallsAndReportsTheNewAgent()
        {
            // The fixture's own address serves the download route registered in the constructor.
            StartWithDownloadHost(fixture.Client.BaseAddress.GetLeftPart(UriPartial.Authority));
            int posts = fixture.RecordsOf("downloadupdate").Count;
            try
            {
                Assert.Contains("update.version=4.5", Info());
                fixture.Reply(Offer.Replace("VERSION", "4.5"));   // the installed version: nothing to do
                // Because 4.5 is refused, the single download counted below comes from the 4.6
                // offer.
                fixture.Reply(Offer.Replace("VERSION", "4.6"));

                JsonElement status = fixture.WaitForRecord("downloadupdate", posts, body => body.Contains("UPDATE_SCHEDULED"));
                Assert.Equal("test-instance", status.GetProperty("query").GetProperty("instance_id").GetString());
                Assert.Equal(1, served);
                Assert.Equal("new agent", File.ReadAllText(Path.Combine(store, "DotNetAgent.dll")));
                // Each replaced file is kept beside its replacement with a _bkp suffix.
                Assert.Equal("old agent", File.ReadAllText(Path.Combine(store, "DotNetAgent_bkp.dll")));
                Assert.Equal("new profiler", File.ReadAllText(Path.Combine(profiler, "ClrProfilerAgent.dll")));
                Assert.Equal("old profiler", File.ReadAllText(Path.Combine(profiler, "ClrProfilerAgent_bkp.dll")));
                Assert.Equal("new licence", File.ReadAllText(Path.Combine(fixture.Home, "License.txt")));
                Assert.True(Directory.Exists(Path.Combine(fixture.Home, "additionalDeps", "DotNetAgent")));
                Assert.Contains("update.version=4.6", Info());
                Assert.Contains("update.status=11", Info());
            }
            finally
            {
                fixture.Reply(Cancel);
            }
            // The cancel resets the version and status and removes the package and the backups.
            Assert.Contains("update.version=4.5", Info());
            Assert.Contains("update.status=0", Info());
            Assert.False(File.Exists(Path.Combine(fixture.Home, "apminsight_dotnetcore_agent.zip")));
            Assert.False(File.Exists(Path.Combine(store, "DotNetAgent_bkp.dll")));
            Assert.False(File.Exists(Path.Combine(profiler, "ClrProfilerAgent_bkp.dll")));
        }

        [Fact]
        public void UnreachableDownloadHostEndsInTheFailureStatusAndReplacesNothing()
        {
            // Nothing listens on port 1, so every download attempt fails.
            StartWithDownloadHost("http://127.0.0.1:1");
            int posts = fixture.RecordsOf("downloadupdate").Count;
            try
            {
                fixture.Reply(Offer.Replace("VERSION", "4.7"));

                // The updater retries once, a minute after the failed download.
                JsonElement status = fixture.WaitForRecord("downloadupdate", posts, body => body.Contains("ERROR_OCCURRED"), 120000);
                Assert.Equal(AgentFixture.LicenseKey, status.GetProperty("query").GetProperty("license.key").GetString());
                Assert.Equal("old agent", File.ReadAllText(Path.Combine(store, "DotNetAgent.dll")));
                Assert.Equal("old profiler", File.ReadAllText(Path.Combine(profiler, "ClrProfilerAgent.dll")));
                // The download never succeeded, so no backup was made.
                Assert.Empty(Directory.GetFiles(fixture.Home, "*_bkp.dll", SearchOption.AllDirectories));
                Assert.Contains("update.version=4.7", Info());
                Assert.Contains("update.status=2", Info());
            }
            finally
            {
                fixture.Reply(Cancel);
            }
        }

        /// <summary>
        /// Runs a posted callback at once, so a download that fails as it starts ends before
        /// DownloadNewVersion returns.
        /// </summary>
        private class InlineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                // Runs the callback synchronously on the posting thread instead of queuing it.
                callback(state);
            }
        }

        [Fact]
        public void DownloadThatEndsAtOnceStillRaisesItsOutcome()
        {
            AgentUpdaterView view = new AgentUpdaterView(new Dictionary<string, string> {
                { "uri", "http://127.0.0.1:1/agent.zip" }, { "filename", Path.Combine(fixture.Root, "no-folder", "agent.zip") } });
            UpdateApplicationController controller = UpdateApplicationController.CreateController(view);
            UpdateApplicationErrorEventArgs failure = null;
            controller.DownloadFailed += (sender, e) => failure = e;
            SynchronizationContext previous = SynchronizationContext.Current;
            // The previous context is restored in finally so later code on this thread is
            // unaffected.
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            try
            {
                controller.DownloadNewVersion();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            // failure is only non-null if the event was raised before DownloadNewVersion returned.
            Assert.NotNull(failure);
        }

        /// <summary>
        /// The install step with a package that lacks additionalDeps, over a profiler backup left
        /// by an earlier update: it fails, and the installed profiler and additionalDeps stay.
        /// </summary>
        [Fact]
        public void InstallThatCannotBackUpOrReplaceFailsAndKeepsTheInstalledFiles()
        {
            string zip = Path.Combine(fixture.Root, "no-deps.zip");
            string deps = Path.Combine(fixture.Home, "additionalDeps", "DotNetAgent");
            File.WriteAllBytes(zip, Package(false));
            InstallOldAgent();
            // An existing profiler backup stands where the install would write its new backup.
            File.WriteAllText(Path.Combine(profiler, "ClrProfilerAgent_bkp.dll"), "older profiler");
            Directory.CreateDirectory(deps);
            File.WriteAllText(Path.Combine(deps, "old.json"), "{}");
            try
            {
                // The missing additionalDeps and the blocked backup must not touch the installed
                // profiler or the old deps.
                Assert.Equal(Constants.ERROR_UPDATE_FAILED, AgentUpdaterView.SetNewAgent("4.8", zip));
                Assert.Equal("old profiler", File.ReadAllText(Path.Combine(profiler, "ClrProfilerAgent.dll")));
                Assert.True(File.Exists(Path.Combine(deps, "old.json")));
            }
            finally
            {
                // SetNewAgent unpacks into dotnet_core under the home. It is removed here together
                // with every backup, so later tests start clean.
                Directory.Delete(Path.Combine(fixture.Home, "dotnet_core"), true);
                foreach (string backup in Directory.GetFiles(fixture.Home, "*_bkp.dll", SearchOption.AllDirectories))
                    File.Delete(backup);
            }
        }
    }
}
