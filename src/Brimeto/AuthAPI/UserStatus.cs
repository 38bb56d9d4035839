using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Brimeto.AuthAPI.View;
using Brimeto.Utils;
using Newtonsoft.Json.Linq;
using NLog;

namespace Brimeto.AuthAPI
{
    /// <summary>
    /// The signed-in user and their apps: the one client of the licensing service. No call throws
    /// when the service refuses or cannot be reached.
    /// </summary>
    public class UserStatus
    {
        private static readonly Logger Logger = CMLLoggerManager.ClassLogger();

        public static UserStatus Status { get; } = new UserStatus();

        public ObservableCollection<CMLApplication> Apps { get; } = new ObservableCollection<CMLApplication>();

        /// <summary>
        /// True while Update or UseTrialForApp runs.
        /// </summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// For example "/apps" with api gives https://host/api/apps.
        /// </summary>
        public string FormURL(string path, bool api) => $"https://{WebClient.LicensingHost}{(api ? "/api" : "")}{path}";

        /// <summary>
        /// Asks the service to mail a sign-in token. A failure gives an empty object.
        /// </summary>
        public async Task<JObject> RequestToken(string email)
            => await Post("/login/token", new JObject { ["email"] = email }) ?? new JObject();

        /// <summary>
        /// Signs in with a mailed token. On success the session is kept and the apps are updated.
        /// Null when the service cannot be reached.
        /// </summary>
        public async Task<JObject> AttemptLogin(string email, string token)
        {
            JObject res = await Post("/login", new JObject { ["email"] = email, ["token"] = token });
            if (res != null && !res["session"].IsNullOrEmpty())
            {
                WebClient.Session = (string)res["session"];
                await Update();
            }
            return res;
        }

        /// <summary>
        /// Reads the app list into Apps, then registers the ZwCAD plug-ins of each listed app whose
        /// bundle folder exists.
        /// </summary>
        public async Task Update()
        {
            IsBusy = true;
            try
            {
                JArray apps;
                using (var wc = new WebClient())
                    apps = (JArray)JObject.Parse(await wc.DownloadStringTaskAsync(FormURL("/apps", true)))["apps"];
                foreach (JObject app in apps)
                    AppFromUUID((string)app["uuid"], true).UpdateFromJson(app);
                foreach (JObject app in apps.Where(a => !a["zwcad_plugins"].IsNullOrEmpty()))
                {
                    string bundleDir = AppFromUUID((string)app["uuid"], false).InstallInformation.BundleDir;
                    if (Directory.Exists(bundleDir))
                        ZwCADUpdater.RegisterZwCADCommands(app, bundleDir);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Updating the apps failed");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Asks the service to start a trial of the app; a refusal is logged.
        /// </summary>
        public async Task UseTrialForApp(CMLApplication app)
        {
            IsBusy = true;
            try
            {
                await Post($"/apps/{app.Uuid}/trial", new JObject());
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The app with that uuid; with create, a missing one is added to Apps.
        /// </summary>
        public CMLApplication AppFromUUID(string uuid, bool create)
        {
            CMLApplication app = Apps.FirstOrDefault(a => a.Uuid == uuid);
            if (app == null && create)
            {
                app = new CMLApplication(uuid);
                Apps.Add(app);
            }
            return app;
        }

        /// <summary>
        /// The dialog host that encloses the element, or null.
        /// </summary>
        public CMLDialogHost GetDialogHost(object o)
        {
            var element = o as DependencyObject;
            while (element != null && !(element is CMLDialogHost))
                element = VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            return element as CMLDialogHost;
        }

        /// <summary>
        /// Posts the body as JSON; null when the service refuses or cannot be reached.
        /// </summary>
        private async Task<JObject> Post(string path, JObject body)
        {
            try
            {
                using (var wc = new WebClient())
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    return JObject.Parse(await wc.UploadStringTaskAsync(FormURL(path, true), body.ToString()));
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "POST {Path} failed", path);
                return null;
            }
        }
    }
}
