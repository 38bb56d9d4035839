/*
 * Holds one application's catalogue and licensing state and exposes it to WPF bindings as
 * change-notifying properties; UpdateFromJson fills every field from one API object. Derived
 * values such as DaysLeft, Progress, GUIStatus, GUIStatusIcon and the tooltips are recomputed on
 * each read, so each setter of an input raises PropertyChanged for the derived names that read it.
 * The beta update channel is not held in a field but read and written through RegistryHelper under
 * the current Name. The CONFIGS region keeps per-application config folders under the user's
 * AppData in step with a server list of name/version pairs: stale local copies are deleted and new
 * or changed ones are downloaded as zip archives and extracted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Brimeto.AuthAPI.View;
using Brimeto.Utils;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;
using NLog;
using NLog.Layouts;

namespace Brimeto.AuthAPI
{
    public class CMLApplication : INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first access from the Lazy in _logger, so static members can log without
        /// ordering concerns.
        /// </summary>
        public static Logger Logger => _logger.Value;

        /// <summary>
        /// Starts true, so an application counts as matching until a filter sets it otherwise.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _matchesFilter = true;

        /// <summary>
        /// Whether this application currently matches a given search filter
        /// </summary>
        public bool MatchesFilter { get => _matchesFilter; internal set { if (_matchesFilter == value) return; _matchesFilter = value; OnPropertyChanged(); } }

        /// <summary>
        /// Full JSON object, right from the API
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Newtonsoft.Json.Linq.JObject _jsonApp;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _name;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _description;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _uuid;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _maincategory;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _state;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _version;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _versionBeta;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _fullName;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _appNeedsUpdate = false;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isFree;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isAvailable;
        /// <summary>
        /// Created once; the constructor wraps this exact instance in Urls, and UpdateFromJson
        /// clears and refills it in place. Replacing it through the MutableUrls setter would leave
        /// Urls showing the old dictionary.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Dictionary<string, string> _mutableUrls = new Dictionary<string, string>();
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ReadOnlyDictionary<string, string> _urls;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string _installerUrl = null;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isLicensed = false;
        /// <summary>
        /// Stays null when no subscription entry carries a parseable "last" date.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private DateTime? _subscriptionEnd = null;
        /// <summary>
        /// Set when a subscription entry has "last": false; it overrides any end date in DaysLeft
        /// and the tooltips.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _subscriptionIsOpenEnd = false;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _mayUse;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isTrialAvailable;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _isTrial;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private DateTime? _trialExpiry = null;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool _mayBuy;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private AppInstallInformation _installInformation = null;

        /// <summary>
        /// Uuid is set first because InstallInformation is built from it; the name is not known
        /// yet, so the uuid is passed for both arguments, and UpdateFromJson replaces the object
        /// once a real name differs.
        /// </summary>
        internal CMLApplication(string uuid)
        {
            Uuid = uuid;
            // Urls must never be null because LogoUrl calls ContainsKey on it without a check.
            Urls = new ReadOnlyDictionary<string, string>(MutableUrls);
            InstallInformation = new AppInstallInformation(Uuid, Uuid);
        }

        /// <summary>
        /// Raw object as last passed to UpdateFromJson, including fields that have no typed
        /// property.
        /// </summary>
        internal Newtonsoft.Json.Linq.JObject JsonApp { get => _jsonApp; set { if (Equals(_jsonApp, value)) return; _jsonApp = value; OnPropertyChanged(); } }

        public string Name
        {
            get => _name;
            // Besides itself, the setter notifies OnBetaChannel, UpdateChannelToolTip and LogoUrl,
            // because each of those reads Name.
            protected set
            {
                if (string.Equals(_name, value)) return;
                _name = value;
                OnPropertyChanged(nameof(OnBetaChannel));
                OnPropertyChanged(nameof(UpdateChannelToolTip));
                OnPropertyChanged(nameof(LogoUrl));
                OnPropertyChanged();
            }
        }
        public string Description { get => _description; protected set { if (string.Equals(_description, value)) return; _description = value; OnPropertyChanged(); } }
        public string Uuid
        {
            get => _uuid;
            // Notifies BaseConfigsURL and AppConfigFolder too, since both paths are built from
            // Uuid.
            protected set
            {
                if (string.Equals(_uuid, value)) return;
                _uuid = value;
                OnPropertyChanged(nameof(BaseConfigsURL));
                OnPropertyChanged(nameof(AppConfigFolder));
                OnPropertyChanged();
            }
        }
        public string MainCategory { get => _maincategory; protected set { if (string.Equals(_maincategory, value)) return; _maincategory = value; OnPropertyChanged(); } }
        public string State { get => _state; protected set { if (string.Equals(_state, value)) return; _state = value; OnPropertyChanged(); } }
        public string Version { get => _version; protected set { if (string.Equals(_version, value)) return; _version = value; OnPropertyChanged(); } }
        public string VersionBeta { get => _versionBeta; protected set { if (string.Equals(_versionBeta, value)) return; _versionBeta = value; OnPropertyChanged(); } }
        /// <summary>
        /// Has no backing field: every read goes through RegistryHelper keyed on Name, and only the
        /// exact stored value "beta" counts as the beta channel; any other value, or none, means
        /// stable.
        /// </summary>
        public bool OnBetaChannel
        {
            get
            {
                // Without a name there is no place to look the setting up, so the stable channel
                // is assumed.
                if (string.IsNullOrWhiteSpace(Name))
                    return false;
                return "beta" == new RegistryHelper(Name).GetProductSetting("UpdateChannel");
            }
            set
            {
                // Comparing with the stored value first avoids a write and two notifications when
                // nothing changes.
                if (OnBetaChannel == value)
                    return;
                // With a blank Name nothing is written, and the getter keeps returning false.
                if (!string.IsNullOrWhiteSpace(Name))
                {
                    // Leaving the beta channel stores null for the setting rather than a "stable"
                    // value.
                    new RegistryHelper(Name).SetProductSetting("UpdateChannel", value ? "beta" : null);
                }
                OnPropertyChanged(nameof(UpdateChannelToolTip));
                OnPropertyChanged(nameof(OnBetaChannel));
            }
        }

        public string UpdateChannelToolTip => OnBetaChannel ? Texts.OnBetaChannel : Texts.OnStableChannel;

        public string FullName { get => _fullName; protected set { if (string.Equals(_fullName, value)) return; _fullName = value; OnPropertyChanged(); } }
        /// <summary>
        /// GUIStatus checks this flag before anything else, so it is notified as well.
        /// </summary>
        public bool AppNeedsUpdate { get => _appNeedsUpdate; internal set { if (_appNeedsUpdate == value) return; _appNeedsUpdate = value; OnPropertyChanged(nameof(GUIStatus)); OnPropertyChanged(); } }
        /// <summary>
        /// IsFree is GUIStatus's second check, hence the extra notification.
        /// </summary>
        public bool IsFree { get => _isFree; protected set { if (_isFree == value) return; _isFree = value; OnPropertyChanged(nameof(GUIStatus)); OnPropertyChanged(); } }
        public bool IsAvailable { get => _isAvailable; protected set { if (_isAvailable == value) return; _isAvailable = value; OnPropertyChanged(); } }

        public Dictionary<string, string> MutableUrls { get => _mutableUrls; protected set { if (Equals(_mutableUrls, value)) return; _mutableUrls = value; OnPropertyChanged(); } }
        public ReadOnlyDictionary<string, string> Urls { get => _urls; protected set { if (Equals(_urls, value)) return; _urls = value; OnPropertyChanged(nameof(LogoUrl)); OnPropertyChanged(); } }

        public string LogoUrl
        {
            get
            {
                if (Urls.ContainsKey("icon") && !string.IsNullOrWhiteSpace(Urls["icon"]))
                {
                    if (Urls["icon"].StartsWith("/"))
                    {
                        return "https://" + WebClient.LicensingHost + Urls["icon"];
                    }
                    else
                    {
                        return Urls["icon"];
                    }
                }
                return $"https://{WebClient.LicensingHost}/static/icons/{Name}.png";
            }
        }

        public string InstallerUrl { get => _installerUrl; private set { if (string.Equals(_installerUrl, value)) return; _installerUrl = value; OnPropertyChanged(); } }

        public bool IsLicensed { get => _isLicensed; protected set { if (_isLicensed == value) return; _isLicensed = value; OnPropertyChanged(); } }
        public bool MayBuy { get => _mayBuy; protected set { if (_mayBuy == value) return; _mayBuy = value; OnPropertyChanged(); } }

        /// <summary>
        /// This setter, and those of SubscriptionEnd, MayUse, IsTrial and TrialExpiry, notify every
        /// derived property that reads DaysLeft, because none of them is stored.
        /// </summary>
        public bool SubscriptionIsOpenEnd
        {
            get => _subscriptionIsOpenEnd;
            protected set
            {
                if (_subscriptionIsOpenEnd == value) return;
                _subscriptionIsOpenEnd = value;
                OnPropertyChanged(nameof(DaysLeft));
                OnPropertyChanged(nameof(GUIStatus));
                OnPropertyChanged(nameof(LicenseStateTrialToolTip));
                OnPropertyChanged(nameof(Progress));
                OnPropertyChanged(nameof(GUIStatusIcon));
                OnPropertyChanged(nameof(LicenseStateLicensedToolTip));
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Also notifies MayUseEnd, which returns this value whenever no trial is active.
        /// </summary>
        public DateTime? SubscriptionEnd
        {
            get => _subscriptionEnd;
            protected set
            {
                if (_subscriptionEnd == value) return;
                _subscriptionEnd = value;
                OnPropertyChanged(nameof(MayUseEnd));
                OnPropertyChanged(nameof(DaysLeft));
                OnPropertyChanged(nameof(GUIStatus));
                OnPropertyChanged(nameof(LicenseStateTrialToolTip));
                OnPropertyChanged(nameof(Progress));
                OnPropertyChanged(nameof(GUIStatusIcon));
                OnPropertyChanged(nameof(LicenseStateLicensedToolTip));
                OnPropertyChanged();
            }
        }
        public bool MayUse
        {
            get => _mayUse;
            protected set
            {
                if (_mayUse == value) return;
                _mayUse = value;
                OnPropertyChanged(nameof(DaysLeft));
                OnPropertyChanged(nameof(GUIStatus));
                OnPropertyChanged(nameof(LicenseStateTrialToolTip));
                OnPropertyChanged(nameof(Progress));
                OnPropertyChanged(nameof(GUIStatusIcon));
                OnPropertyChanged(nameof(LicenseStateLicensedToolTip));
                OnPropertyChanged();
            }
        }

        public bool IsTrialAvailable { get => _isTrialAvailable; protected set { if (_isTrialAvailable == value) return; _isTrialAvailable = value; OnPropertyChanged(); } }
        public bool IsTrial
        {
            get => _isTrial;
            protected set
            {
                if (_isTrial == value) return;
                _isTrial = value;
                OnPropertyChanged(nameof(MayUseEnd));
                OnPropertyChanged(nameof(DaysLeft));
                OnPropertyChanged(nameof(GUIStatus));
                OnPropertyChanged(nameof(LicenseStateTrialToolTip));
                OnPropertyChanged(nameof(Progress));
                OnPropertyChanged(nameof(GUIStatusIcon));
                OnPropertyChanged(nameof(LicenseStateLicensedToolTip));
                OnPropertyChanged();
            }
        }
        public DateTime? TrialExpiry
        {
            get => _trialExpiry;
            protected set
            {
                if (_trialExpiry == value) return;
                _trialExpiry = value;
                OnPropertyChanged(nameof(MayUseEnd));
                OnPropertyChanged(nameof(DaysLeft));
                OnPropertyChanged(nameof(GUIStatus));
                OnPropertyChanged(nameof(LicenseStateTrialToolTip));
                OnPropertyChanged(nameof(Progress));
                OnPropertyChanged(nameof(GUIStatusIcon));
                OnPropertyChanged(nameof(LicenseStateLicensedToolTip));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The trial expiry is used while a trial is active, the subscription end otherwise; either
        /// may be null, which makes DaysLeft return -1.
        /// </summary>
        public DateTime? MayUseEnd => IsTrial ? TrialExpiry : SubscriptionEnd;

        public AppInstallInformation InstallInformation { get => _installInformation; protected set { if (Equals(_installInformation, value)) return; _installInformation = value; OnPropertyChanged(); } }

        /// <summary>
        /// Checks are ordered by priority: a pending update wins even for a free app, free apps
        /// skip licensing entirely, and Trial versus Licensed is only decided once more than three
        /// days remain. Example: a trial with 2 days left reports GetInTouch, not Trial; with
        /// DaysLeft -1 it reports Unlicensed.
        /// </summary>
        public ApplicationGUIStatus GUIStatus
        {
            get
            {
                if (this.AppNeedsUpdate)
                    return ApplicationGUIStatus.AppNeedsUpdate;

                if (this.IsFree)
                    return ApplicationGUIStatus.FreeApp;

                if (DaysLeft < 0)
                {
                    return ApplicationGUIStatus.Unlicensed;
                }
                else if (Progress == LicenseProgressStatus.GetInTouch)
                {
                    return ApplicationGUIStatus.GetInTouch;
                }

                if (this.IsTrial)
                    return ApplicationGUIStatus.Trial;

                return ApplicationGUIStatus.Licensed;
            }
        }

        /// <summary>
        /// Returned as DaysLeft for open-ended subscriptions; being far above 15, it always puts
        /// Progress into the Slice range.
        /// </summary>
        private static readonly int OpenEndDaysDefault = 999;

        /// <summary>
        /// Whole days from now to MayUseEnd, or 999 when open-ended, or -1 when use is not allowed
        /// or no end date is known.
        /// </summary>
        public int DaysLeft
        {
            get
            {
                if (this.SubscriptionIsOpenEnd)
                    return OpenEndDaysDefault;
                if (this.MayUse && MayUseEnd.HasValue)
                {
                    // TimeSpan.Days truncates toward zero: an end 36 hours away gives 1, and an
                    // end 12 hours past still gives 0, so the value only turns negative a full day
                    // after expiry.
                    return (MayUseEnd.Value - DateTime.Now).Days;
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Texts.LicenseStateLicensedToolTip is a format with one placeholder, filled with the
        /// open-end phrase, the end date as yyyy-MM-dd, or the unknown-time phrase, checked in the
        /// same order as DaysLeft.
        /// </summary>
        public string LicenseStateLicensedToolTip
        {
            get
            {
                var t = Texts.LicenseStateLicensedToolTip;
                if (this.SubscriptionIsOpenEnd)
                    return string.Format(t, Texts.LicenseStateLicensedToolTipOpenEnd);
                if (this.MayUse && MayUseEnd.HasValue)
                {
                    return string.Format(t, string.Format(Texts.LicenseStateLicensedToolTipConcreteDate, MayUseEnd.Value.ToString("yyyy-MM-dd")));
                }
                else
                {
                    return string.Format(t, Texts.LicenseStateLicensedToolTipUnknownTime);
                }
            }
        }

        /// <summary>
        /// Maps DaysLeft into four texts: below 0 expired, 0 today, 1 tomorrow, otherwise the count
        /// is formatted in; e.g. 5 gives the general text with 5.
        /// </summary>
        public string LicenseStateTrialToolTip
        {
            get
            {
                int daysLeft = this.DaysLeft;
                if (daysLeft < 0)
                {
                    return Texts.LicenseStateTrialToolTipExpired;
                }
                else if (daysLeft == 0)
                {
                    return Texts.LicenseStateTrialToolTipToday;
                }
                else if (daysLeft == 1)
                {
                    return Texts.LicenseStateTrialToolTipTomorrow;
                }
                else
                {
                    return string.Format(Texts.LicenseStateTrialToolTip, daysLeft);
                }
            }
        }

        /// <summary>
        /// Buckets DaysLeft: 3 or fewer (including -1) is GetInTouch, 4 to 15 is UseNumber, and
        /// above 15 is Slice. Example: 10 gives UseNumber, 999 gives Slice.
        /// </summary>
        public LicenseProgressStatus Progress
        {
            get
            {
                int daysLeft = this.DaysLeft;
                if (daysLeft <= 3)
                {
                    return LicenseProgressStatus.GetInTouch;
                }
                else if (daysLeft <= 15)
                {
                    return LicenseProgressStatus.UseNumber;
                }
                return LicenseProgressStatus.Slice;
            }
        }

        /// <summary>
        /// Chooses an icon from the Progress bucket: a bell near or past the end, a numbered circle
        /// for the middle range, and a filling circle slice for long remaining periods.
        /// </summary>
        public PackIconKind GUIStatusIcon
        {
            get
            {
                int daysLeft = this.DaysLeft;
                switch (Progress)
                {
                    case LicenseProgressStatus.GetInTouch:
                        {
                            return PackIconKind.Bell;
                        }
                    case LicenseProgressStatus.UseNumber:
                        {
                            // The UseNumber range reaches 15 days, but the numbered circle icons
                            // used here go no higher than 9, so 10 to 15 all show the 9 circle.
                            if (daysLeft > 9)
                            {
                                return PackIconKind.Number9Circle;
                            }
                            if (daysLeft < 0)
                            {
                                return PackIconKind.CodeError;
                            }

                            // Builds the enum name from the count, e.g. 6 gives "Number6Circle";
                            // if no such member exists, HelpCircle is shown instead.
                            try
                            {
                                return (PackIconKind)Enum.Parse(typeof(PackIconKind), $"Number{daysLeft}Circle");
                            }
                            catch
                            {
                                return PackIconKind.HelpCircle;
                            }
                        }
                    case LicenseProgressStatus.Slice:
                    default:
                        {
                            // Open-ended subscriptions get a full circle before any slice
                            // arithmetic, since their 999 days would only clamp to slice 1.
                            if (this.SubscriptionIsOpenEnd)
                                return PackIconKind.Circle;

                            // Span of days over which the slice index moves; it grows as days run
                            // out.
                            int maxDaysInSliceStatus = 180;

                            // Uses decimal arithmetic and rounds to the nearest integer. Examples:
                            // 90 days gives 8 + round(-4) = 4; 20 days gives 8 + round(-0.89) = 7;
                            // 180 days gives 0, clamped to 1 below.
                            int slice = 8 + (int)Math.Round((-8m * daysLeft) / maxDaysInSliceStatus);
                            if (slice < 1)
                            {
                                return PackIconKind.CircleSlice1;
                            }
                            if (slice > 7)
                            {
                                return PackIconKind.CircleSlice7;
                            }
                            try
                            {
                                return (PackIconKind)Enum.Parse(typeof(PackIconKind), $"CircleSlice{slice}");
                            }
                            catch
                            {
                                return PackIconKind.HelpCircle;
                            }
                        }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property names default to the calling member through CallerMemberName; derived
        /// properties are notified with explicit nameof names.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Resets the application by feeding UpdateFromJson an object with only name and uuid, so
        /// the URLs are cleared, the versions, trial expiry and subscription end become null, and
        /// the other licensing flags become false; IsTrial and IsTrialAvailable are not assigned by
        /// that path.
        /// </summary>
        public void Clean()
        {
            this.UpdateFromJson(Newtonsoft.Json.Linq.JObject.FromObject(
                new Dictionary<string, string>() { { "name", this.Name }, { "uuid", this.Uuid } }
                )
                );
        }

        /// <summary>
        /// Overwrites every typed property from one API object; jo must not be null. Setters only
        /// notify when a value changes, so repeating an identical update raises almost nothing
        /// beyond the final Urls and LogoUrl events.
        /// </summary>
        public void UpdateFromJson(Newtonsoft.Json.Linq.JObject jo)
        {
            JsonApp = jo;
            // Any earlier update flag is discarded; it only survives if set again after this call.
            AppNeedsUpdate = false;
            Name = (string)jo["name"];
            // The null-conditional keeps a missing "meta" object from throwing; Description then
            // becomes null.
            Description = (string)jo["meta"]?["description"];
            Uuid = (string)jo["uuid"];
            MainCategory = (string)jo["main_category"];
            State = (string)jo["state"];
            Version = (string)jo["version"];
            VersionBeta = (string)jo["version_beta"];
            // A blank beta version falls back to the stable version, so VersionBeta is never blank
            // when Version is set.
            if (string.IsNullOrWhiteSpace(VersionBeta))
                VersionBeta = Version;
            FullName = (string)jo["full_name"];
            // An app counts as free only when "pricing" is present and its "scheme" is exactly
            // "free"; anything else is paid.
            IsFree = !jo["pricing"].IsNullOrEmpty() && (string)jo["pricing"]["scheme"] == "free";
            IsAvailable = !jo["available"].IsNullOrEmpty() && (bool)jo["available"];
            InstallerUrl = (string)jo["installer_url"];

            // Cleared and refilled in place so the Urls wrapper keeps seeing the same dictionary;
            // later keys overwrite earlier ones.
            MutableUrls.Clear();
            if (!jo["urls"].IsNullOrEmpty())
            {
                foreach (var p in jo["urls"].ToObject<Dictionary<string, string>>())
                    MutableUrls[p.Key] = p.Value;
            }

            IsLicensed = !jo["licensed"].IsNullOrEmpty() && (bool)jo["licensed"];
            // Free apps can never be bought, whatever "may_buy" says.
            MayBuy = !IsFree && !jo["may_buy"].IsNullOrEmpty() && (bool)jo["may_buy"];

            // Cleared first so an expiry from an earlier update cannot survive; IsTrial and
            // IsTrialAvailable, in contrast, keep their previous values when "trial" is absent.
            TrialExpiry = null;
            if (!jo["trial"].IsNullOrEmpty())
            {
                IsTrial = !jo["trial"]["active"].IsNullOrEmpty() && (bool)jo["trial"]["active"];
                IsTrialAvailable = !jo["trial"]["available"].IsNullOrEmpty() && (bool)jo["trial"]["available"];
                if (!jo["trial"]["expiry"].IsNullOrEmpty())
                {
                    // An expiry that cannot be read as a date is ignored and TrialExpiry stays
                    // null, which makes DaysLeft -1 while the trial is active.
                    try
                    {
                        TrialExpiry = jo["trial"]["expiry"].GetDateTime();
                    }
                    catch
                    {
                    }
                }
            }
            MayUse = !jo["may_use"].IsNullOrEmpty() && (bool)jo["may_use"];

            // Both values are reset before the scan, so a response without subscriptions leaves no
            // stale end date.
            SubscriptionEnd = null;
            SubscriptionIsOpenEnd = false;
            // The list sits one level down, under "subscriptions" inside "subscriptions".
            if (!jo["subscriptions"].IsNullOrEmpty() && !jo["subscriptions"]["subscriptions"].IsNullOrEmpty())
            {
                try
                {
                    Newtonsoft.Json.Linq.JArray subs = (Newtonsoft.Json.Linq.JArray)jo["subscriptions"]["subscriptions"];
                    foreach (var pt in subs)
                    {
                        try
                        {
                            Newtonsoft.Json.Linq.JObject p = (Newtonsoft.Json.Linq.JObject)pt;
                            try
                            {
                                // Keeps the latest end date across all entries; of entries ending
                                // in two and in five months, the five-month date is kept.
                                DateTime subEnd = p["last"].GetDateTime();
                                if (!SubscriptionEnd.HasValue || SubscriptionEnd < subEnd)
                                    SubscriptionEnd = subEnd;
                            }
                            catch
                            {
                                /* open-ended subscriptions are formatted this way: "last": false */
                                try
                                {
                                    // Reached when "last" is not a date. A false value marks the
                                    // subscription open-ended and stops the scan, since no date
                                    // can exceed it; true leaves it dated and the scan continues.
                                    SubscriptionIsOpenEnd = !(bool)p["last"];
                                    if (SubscriptionIsOpenEnd)
                                        break;
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                            /*skip subscription (maybe not a valid object?)*/
                        }
                    }
                }
                catch
                {
                }
            }

            // The existing object is kept while uuid and name still match, and is rebuilt only
            // when either differs.
            if (null == this.InstallInformation || this.Uuid != this.InstallInformation.Uuid || this.Name != this.InstallInformation.Name)
                this.InstallInformation = new AppInstallInformation(this.Uuid, this.Name);

            // MutableUrls is changed in place and Urls wraps that same instance, so the Urls
            // setter never fires. Binding consumers are told here instead, of Urls and of LogoUrl,
            // which is read from it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Urls)));
            OnPropertyChanged(nameof(LogoUrl));
        }

        #region CONFIGS

        /// <summary>
        /// Base address for this application's configs, the path /configs/{Uuid} turned into a full
        /// URL by UserStatus.
        /// </summary>
        private string BaseConfigsURL => UserStatus.Status.FormURL($"/configs/{this.Uuid}", true);

        private string ListConfigsURL()
        {
            // The beta query is added on the beta channel for both the list and single downloads,
            // so a listed version and its download come from the same channel.
            string betaparam = this.OnBetaChannel ? "?beta=true" : "";
            return BaseConfigsURL + betaparam;
        }
        private string GetConfigURL(string configName)
        {
            string betaparam = this.OnBetaChannel ? "?beta=true" : "";
            return $"{BaseConfigsURL}/{configName}{betaparam}";
        }

        /// <summary>
        /// Returns the configs installed after syncing. If the server list is unavailable (null),
        /// local configs are left untouched and returned; an empty list instead deletes every local
        /// config. Local entries missing on the server or with a different version are deleted
        /// first; then missing or changed server entries are downloaded, so a changed config is
        /// removed and reinstalled.
        /// </summary>
        public async Task<Dictionary<string, string>> SyncConfigs()
        {
            Dictionary<string, string> configs = await GetAvailableConfigs();
            Dictionary<string, string> localConfigs = ReadLocalConfigs();
            // Null means the list could not be fetched, which is different from an empty list, so
            // nothing is deleted.
            if(configs == null)
                return localConfigs;
            foreach( var config in localConfigs )
            {
                if(!configs.ContainsKey(config.Key) || config.Value != configs[config.Key] )
                {
                    Logger.Debug("Removing local config {LocalConfig}", config.Key);
                    // Both the folder and the version file beside it are removed, so
                    // ReadLocalConfigs no longer lists the config.
                    var cfgFolder = SpecificAppConfigFolder(config.Key);
                    if (System.IO.Directory.Exists(cfgFolder))
                        System.IO.Directory.Delete(cfgFolder, true);
                    var verFile = SpecificAppConfigVersionFile(config.Key);
                    if (System.IO.File.Exists(verFile))
                        System.IO.File.Delete(verFile);
                    Logger.Debug("Removed local config {LocalConfig}", config.Key);
                }
            }
            foreach (var config in configs)
            {
                if (!localConfigs.ContainsKey(config.Key) || config.Value != localConfigs[config.Key])
                {
                    // Names that resolve outside the app's config folder, such as "..\other", are
                    // never downloaded or written.
                    if (!IsInsideAppConfigFolder(config.Key))
                    {
                        Logger.Warn("Skipping config with invalid name {ConfigName}", config.Key);
                        continue;
                    }
                    // A failed download is not caught here; the exception leaves SyncConfigs with
                    // earlier deletions and installs already done.
                    await DownloadAndInstallConfig(config.Key, config.Value);
                }
            }
            // Re-reads the disk so the result shows what actually got installed, not what the
            // server offered.
            return ReadLocalConfigs();
        }

        /// <summary>
        /// Downloads and installs/syncs one config
        /// </summary>
        /// <param name="name">Name of config</param>
        /// <param name="version">Version (just to write into version file)</param>
        private async Task DownloadAndInstallConfig(string name, string version)
        {
            // Downloads into a temp file, empties the destination (whether a folder or a file has
            // that name), extracts the archive, and writes the version file last. If extraction
            // fails, no version file is written and ReadLocalConfigs does not list the
            // half-extracted folder.
            using (var wc = new WebClient())
            {
                var url = GetConfigURL(name);
                string downloadPath = System.IO.Path.GetTempFileName();
                try
                {
                    Logger.Debug("Downloading Config {ConfigName} [{ConfigVersion}]", name, version);
                    await wc.DownloadFileTaskAsync(url, downloadPath);
                    Logger.Debug("Downloaded Config {ConfigName} [{ConfigVersion}]", name, version);
                    var destination = SpecificAppConfigFolder(name);
                    if (System.IO.Directory.Exists(destination))
                        System.IO.Directory.Delete(destination, true);
                    if (System.IO.File.Exists(destination))
                        System.IO.File.Delete(destination);
                    System.IO.Directory.CreateDirectory(destination);

                    Logger.Debug("Extracting Config {ConfigName} [{ConfigVersion}]", name, version);
                    ZipFile.ExtractToDirectory(downloadPath, destination);
                    Logger.Debug("Extracted Config {ConfigName} [{ConfigVersion}]", name, version);
                    System.IO.File.WriteAllText(SpecificAppConfigVersionFile(name), version);
                    Logger.Debug("Wrote Config Version{ConfigName} [{ConfigVersion}]", name, version);
                }
                finally
                {
                    // The archive is only needed until it is extracted.
                    System.IO.File.Delete(downloadPath);
                }
            }
        }

        /// <summary>
        /// Fetches the server's name to version map. 401, 403 and 404 count as having no configs
        /// and give an empty map; any other failure, including duplicate names in the response,
        /// which make Add throw, gives null so callers can tell that the list could not be fetched.
        /// </summary>
        private async Task<Dictionary<string, string>> GetAvailableConfigs()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            using (var wc = new WebClient())
            {
                try
                {
                    var content = await wc.DownloadStringTaskAsync(this.ListConfigsURL());
                    var j = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.Linq.JObject.Parse(content)["configs"];
                    foreach (var config in j)
                    {
                        ret.Add((string)config["name"], (string)config["version"]);
                    }
                }
                catch (WebException wex)
                {
                    Logger.Error(wex, "WebException fetching Configs");
                    // A WebException without an HTTP response yields a null status code and so
                    // falls to the default case.
                    switch ((wex.Response as HttpWebResponse)?.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.Forbidden:
                        case HttpStatusCode.NotFound:
                            ret = new Dictionary<string, string>();
                            break;
                        default:
                            ret = null;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Exception fetching Configs");
                    ret = null;
                }
            }
            Logger.Debug("Fetched available Configs {@AvailableConfigs}", ret);
            return ret;
        }

        /// <summary>
        /// Lists configs as name to version for each top-level folder in AppConfigFolder that has a
        /// sibling "name.version" file; folders without one are skipped. The version text is read
        /// as-is, with no trimming. A missing AppConfigFolder gives an empty map.
        /// </summary>
        public Dictionary<string, string> ReadLocalConfigs()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            Logger.Trace("Reading LocalConfigs");
            if (Directory.Exists(this.AppConfigFolder))
            {
                foreach (string configDir in Directory.GetDirectories(this.AppConfigFolder, "*", SearchOption.TopDirectoryOnly))
                {
                    string configName = Path.GetFileName(configDir);
                    string configFile = this.SpecificAppConfigVersionFile(configName);
                    if (File.Exists(configFile))
                    {
                        string version = File.ReadAllText(configFile);
                        ret.Add(configName, version);
                    }
                }
            }
            Logger.Debug("Read LocalConfigs {@LocalConfigs}", ret);
            return ret;
        }

        /// <summary>
        /// Shared root under the user's roaming AppData; each application uses a subfolder named
        /// after its Uuid.
        /// </summary>
        private static string LocalConfigFolder => System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Brimeto", "Configs");

        public string AppConfigFolder => System.IO.Path.Combine(LocalConfigFolder, this.Uuid);

        public string SpecificAppConfigFolder(string configName)
        {
            return System.IO.Path.Combine(AppConfigFolder, configName);
        }

        /// <summary>
        /// Resolves both the config folder and its version file to full paths and requires each to
        /// start with the base folder plus a separator. The trailing separator stops a sibling such
        /// as "...\abcd" from passing as inside "...\abc"; a name like "." resolves to the base
        /// itself and is rejected as well.
        /// </summary>
        private bool IsInsideAppConfigFolder(string configName)
        {
            if (string.IsNullOrWhiteSpace(configName))
                return false;
            string baseFolder = Path.GetFullPath(AppConfigFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string folder = Path.GetFullPath(SpecificAppConfigFolder(configName));
            string versionFile = Path.GetFullPath(SpecificAppConfigVersionFile(configName));
            return folder.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase)
                && versionFile.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        private static readonly string ConfigVersionExtension = ".version";
        /// <summary>
        /// The version file sits beside the config folder, not inside it, e.g. "base" gives
        /// ...\{Uuid}\base.version, so deleting the folder alone leaves the version file in place.
        /// </summary>
        public string SpecificAppConfigVersionFile(string configName)
        {
            return SpecificAppConfigFolder(configName) + ConfigVersionExtension;
        }
        #endregion CONFIGS

        /// <summary>
        /// Backs the Logger property; the logger is created on first use.
        /// </summary>
        private static Lazy<Logger> _logger = new Lazy<Logger>(CMLLoggerManager.ClassLogger);
    }
}
