/*
 * Signs in to the licensing service with an e-mail address and a token typed at the console, then
 * prints each app's licence state. It starts a trial for the first app that offers one, then syncs
 * every app's configs, and syncs one free app's configs a second time on the beta channel.
 * UserStatus.Status holds the session and the app list that every later step reads, and a
 * successful AttemptLogin is what fills Apps. The exit code is 1 when no token was sent or sign-in
 * failed, and 0 otherwise.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Brimeto.AuthAPI;
using Brimeto.AuthAPI.View;

namespace Brimeto.AuthAPI.Example
{
    /// <summary>
    /// Signs in to the licensing service, lists the apps with their licence state, tries a trial
    /// and syncs each app's configs. example.sh starts it against the service's stand-in.
    /// Arguments: the e-mail address, then the service's host[:port].
    /// </summary>
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            string email = args[0];
            // Setting the host before any request means the registry is never read for it, because
            // the getter falls back only when the host is blank.
            WebClient.LicensingHost = args[1];
            UserStatus status = UserStatus.Status;

            // A failed request gives an empty object, so the missing key casts to null and ??
            // false treats it as no token sent.
            if (!((bool?)(await status.RequestToken(email))["generated_token"] ?? false))
            {
                Console.WriteLine("The service sent no sign-in token.");
                return 1;
            }
            Console.Write($"A sign-in token was mailed to {email}. Token: ");
            // ReadLine gives null at the end of input, and that null is then sent as the token.
            var login = await status.AttemptLogin(email, Console.ReadLine()?.Trim());
            // Null means the service could not be reached; a refused token gives an object with no
            // session.
            if (login?["session"] == null)
            {
                Console.WriteLine("Sign-in failed.");
                return 1;
            }

            foreach (CMLApplication app in status.Apps)
                Console.WriteLine($"{app.Name}: {app.GUIStatus}, {app.LicenseStateLicensedToolTip}");

            CMLApplication trialApp = status.Apps.FirstOrDefault(a => a.IsTrialAvailable);
            if (trialApp != null)
            {
                TrialFlowModel model = TrialFlowModel.Model;
                model.Application = trialApp;
                Console.WriteLine($"{model.TrialAvailable} {model.StartAppTest}...");
                var refreshed = new TaskCompletionSource<bool>();
                // The handler is attached before Execute so a Status change raised during Execute
                // is still caught, and TrySetResult ignores any later changes.
                model.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(TrialFlowModel.Status)) refreshed.TrySetResult(true); };
                model.StartTrialCommand.Execute(null);
                await refreshed.Task;
                Console.WriteLine(model.Status == TrialFlowState.Active ? model.TrialActive : $"Trial refused; {trialApp.Name} is {trialApp.GUIStatus}.");
            }

            foreach (CMLApplication app in status.Apps)
                await Sync(app);
            // First throws when no app is free, so the list must hold at least one free app.
            CMLApplication betaApp = status.Apps.First(a => a.IsFree);
            betaApp.OnBetaChannel = true;
            await Sync(betaApp);
            betaApp.OnBetaChannel = false;
            return 0;
        }

        private static async Task Sync(CMLApplication app)
        {
            var configs = await app.SyncConfigs();
            // An empty result prints none; otherwise it prints, for example, standard 3, metric 1.
            string installed = configs.Count == 0 ? "none" : string.Join(", ", configs.Select(c => $"{c.Key} {c.Value}"));
            Console.WriteLine($"{app.Name} configs on the {(app.OnBetaChannel ? "beta" : "stable")} channel: {installed} ({app.AppConfigFolder})");
        }
    }
}
