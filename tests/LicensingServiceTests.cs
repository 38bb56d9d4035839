/*
 * Drives UserStatus, TrialFlowModel and CMLApplication against a running licensing service whose
 * port and outbox folder come from environment variables. Each test signs in anew through SignIn,
 * which reads the mailed token from the outbox file named after the address, so the shared
 * UserStatus.Status holds a fresh session and app list. xUnit builds a new instance for each test,
 * so the constructor resets LicensingHost after tests that point it at an unreachable host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Brimeto.AuthAPI.View;
using Brimeto.Utils;
using Xunit;

namespace Brimeto.AuthAPI.Tests
{
    /// <summary>
    /// Sign-in, the app list, trials, config sync and plug-in registration against the licensing
    /// service stand-in, which test.sh starts and names through LICENSING_PORT and LICENSING_OUTBOX.
    /// </summary>
    public class LicensingServiceTests
    {
        /// <summary>
        /// The uuids of the two apps these tests inspect: a free one and a paid one that offers a
        /// trial.
        /// </summary>
        private const string FreeApp = "5b8e2f0a-6c1d-4e7a-9f3b-2a4c6d8e0f11";
        private const string TrialApp = "9d3a7c5e-1b2f-4a6d-8e0c-3f5b7d9a1c22";
        /// <summary>
        /// Built once from LICENSING_PORT; for example, 5000 gives localhost:5000.
        /// </summary>
        private static readonly string Host = "localhost:" + Environment.GetEnvironmentVariable("LICENSING_PORT");
        /// <summary>
        /// A host where the asserts expect every request to fail, which exercises the empty and
        /// null results.
        /// </summary>
        private const string Unreachable = "localhost:1";
        private static UserStatus Status => UserStatus.Status;

        public LicensingServiceTests()
        {
            WebClient.LicensingHost = Host;
        }

        private static async Task SignIn(string email = "tester@example.com")
        {
            Assert.True((bool)(await Status.RequestToken(email))["generated_token"]);
            // The token file is the address plus .txt, and trimming drops a trailing newline.
            string token = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("LICENSING_OUTBOX"), email + ".txt")).Trim();
            Assert.NotNull((await Status.AttemptLogin(email, token))["session"]);
        }

        [Fact]
        public async Task SignInKeepsTheSessionAndFillsTheApps()
        {
            Assert.True((bool)(await Status.RequestToken("signin@example.com"))["generated_token"]);
            // A wrong token still returns an object, with invalid_token true, rather than null.
            Assert.True((bool)(await Status.AttemptLogin("signin@example.com", "WRONG"))["invalid_token"]);
            await SignIn("signin@example.com");
            Assert.NotNull(Status.AppFromUUID(FreeApp, false));

            WebClient.LicensingHost = Unreachable;
            // When unreachable, RequestToken falls back to an empty object and AttemptLogin passes
            // on Post's null.
            Assert.Empty(await Status.RequestToken("signin@example.com"));
            Assert.Null(await Status.AttemptLogin("signin@example.com", "ABC"));
        }

        [Fact]
        public async Task UpdateFillsAppsOnceEachAndIsBusyMeanwhile()
        {
            await SignIn();
            CMLApplication free = Status.AppFromUUID(FreeApp, false);
            bool busyMeanwhile = false;
            // Runs on every property change of the app and records whether any change happened
            // while IsBusy was true.
            free.PropertyChanged += (s, e) => busyMeanwhile |= Status.IsBusy;
            await Status.Update();
            Assert.True(busyMeanwhile);
            Assert.False(Status.IsBusy);
            // A second Update finds the existing object through AppFromUUID, so the instance is
            // kept and the count stays at three.
            Assert.Same(free, Status.AppFromUUID(FreeApp, false));
            Assert.Equal(3, Status.Apps.Count);
            Assert.Equal("LayerTools", free.Name);
            Assert.Equal(ApplicationGUIStatus.FreeApp, free.GUIStatus);
            Assert.Equal(ApplicationGUIStatus.Unlicensed, Status.AppFromUUID(TrialApp, false).GUIStatus);
            // Without create, an unknown uuid gives null and leaves Apps unchanged.
            Assert.Null(Status.AppFromUUID("no-such-app", false));
        }

        [Fact]
        public async Task StartingATrialIsRefusedAndRefreshesTheModel()
        {
            await SignIn();
            var model = TrialFlowModel.Model;
            model.Application = Status.AppFromUUID(TrialApp, false);
            Assert.Equal(TrialFlowState.Available, model.Status);
            Assert.Equal(string.Format(Texts.TrialAvailableForApp, "SheetSet"), model.TrialAvailable);

            var refreshed = new TaskCompletionSource<bool>();
            model.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(TrialFlowModel.Status)) refreshed.TrySetResult(true); };
            model.StartTrialCommand.Execute(null);
            // Execute sets Processing at once, before the service answers.
            Assert.Equal(TrialFlowState.Processing, model.Status);
            // The 30-second delay bounds the wait; the refresh task winning means Status changed
            // in time.
            Assert.Same(refreshed.Task, await Task.WhenAny(refreshed.Task, Task.Delay(30000)));
            // The service refuses the trial, so the model returns to Available and the app is not
            // in trial.
            Assert.Equal(TrialFlowState.Available, model.Status);
            Assert.False(model.Application.IsTrial);
            Assert.Equal(TrialApp, model.Application.Uuid);
        }

        /// <summary>
        /// Empties the app's config folder, then makes one local config with the given version.
        /// </summary>
        private static CMLApplication WithLocalConfig(string uuid, string name, string version)
        {
            CMLApplication app = Status.AppFromUUID(uuid, false);
            if (Directory.Exists(app.AppConfigFolder))
                Directory.Delete(app.AppConfigFolder, true);
            Directory.CreateDirectory(app.SpecificAppConfigFolder(name));
            File.WriteAllText(app.SpecificAppConfigVersionFile(name), version);
            return app;
        }

        [Fact]
        public async Task SyncConfigsInstallsReplacesAndFollowsTheChannel()
        {
            await SignIn();
            // The starting local state is an extra config, retired at version 1, and standard at
            // version 2.
            CMLApplication app = WithLocalConfig(FreeApp, "retired", "1");
            File.WriteAllText(app.SpecificAppConfigVersionFile("standard"), "2");
            Directory.CreateDirectory(app.SpecificAppConfigFolder("standard"));

            // The sync replaces standard 2 with 3, adds metric 1 and removes retired, which the
            // service does not list. The result matches what ReadLocalConfigs then finds on disk.
            var installed = await app.SyncConfigs();
            Assert.Equal(new Dictionary<string, string> { ["standard"] = "3", ["metric"] = "1" }, installed);
            Assert.Equal(installed, app.ReadLocalConfigs());
            Assert.True(File.Exists(Path.Combine(app.SpecificAppConfigFolder("standard"), "layers.csv")));
            Assert.False(File.Exists(app.SpecificAppConfigVersionFile("retired")));

            // On the beta channel, standard comes as 4-beta. The finally block switches back to
            // stable even if the sync throws, so later tests see the stable channel.
            app.OnBetaChannel = true;
            try
            {
                installed = await app.SyncConfigs();
            }
            finally
            {
                app.OnBetaChannel = false;
            }
            Assert.Equal(new Dictionary<string, string> { ["standard"] = "4-beta", ["metric"] = "1" }, installed);
            // Checks that the beta sync left no folder named outside beside the config folder.
            Assert.False(Directory.Exists(Path.Combine(app.AppConfigFolder, "..", "outside")));
        }

        [Fact]
        public async Task SyncConfigsClearsWhenRefusedAndKeepsWhenUnreachable()
        {
            await SignIn();
            CMLApplication paid = WithLocalConfig(TrialApp, "templates", "7");
            // For the paid app this user may not use, the sync clears its local config and returns
            // nothing.
            Assert.Empty(await paid.SyncConfigs());

            CMLApplication free = WithLocalConfig(FreeApp, "standard", "3");
            WebClient.LicensingHost = Unreachable;
            // When the service is unreachable, the local configs are kept, so standard is still 3.
            Assert.Equal("3", (await free.SyncConfigs())["standard"]);

            WebClient.LicensingHost = Host;
            // With no session, requests carry no Authorization header, and the refusal clears the
            // local configs.
            WebClient.Session = null;
            Assert.Empty(await free.SyncConfigs());
        }

        [Fact]
        public async Task UpdateRegistersThePluginsOfInstalledBundles()
        {
            await SignIn();
            ZwCADUpdaterTests.MakeZwCADKeys("2024");
            string bundle = Status.AppFromUUID(FreeApp, false).InstallInformation.BundleDir;
            // An empty file is enough, because Update checks only that the bundle folder exists
            // before registering.
            string dll = Path.Combine(bundle, "Contents", "Windows", "zwcad2024", "LayerTools.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(dll));
            File.WriteAllText(dll, "");
            try
            {
                await Status.Update();
            }
            finally
            {
                // Deleting the bundle in finally keeps later Update calls from registering these
                // plug-ins again.
                Directory.Delete(bundle, true);
            }
            // After Update, the LayerTools Applications key under the ZwCAD 2024 path holds the
            // DLL path as LOADER.
            using (var key = RegistryHelper.GetRegistryKey("Software/ZWSOFT/ZWCAD/2024/en-us/Applications/LayerTools", false))
                Assert.Equal(dll, key.GetValue("LOADER"));
        }
    }
}
