/*
 * Holds one licensed application's catalogue entry as a bindable view model and keeps its
 * downloaded configuration folders in step with the server. UpdateFromJson copies a server JSON
 * object into the stored fields. Each setter raises change events for itself and for every
 * computed property that reads it, so bindings to DaysLeft, GUIStatus, Progress, GUIStatusIcon and
 * the tooltips refresh. Those computed values all derive from DaysLeft, which combines the trial,
 * subscription and MayUse fields. SyncConfigs compares the server's config list with folders under
 * the user's application data, keyed by Uuid and by the beta channel read from the registry, then
 * deletes, downloads and extracts archives until they match.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.IO.Compression;

using Brimeto.Utils;
using Brimeto.AuthAPI.View;
using MaterialDesignThemes.Wpf;

namespace Brimeto.AuthAPI
{
    /// <summary>
    /// Instances are created through the internal constructor with only a uuid, and the other
    /// fields stay empty until UpdateFromJson runs.
    /// </summary>
    public class NORRALINApplication : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared by all instances, and created on first access through the Lazy field further
        /// down.
        /// </summary>
        public static NLog.Logger Logger { get => _logger.Value; }

        /// <summary>
        /// Keeps the last object passed to UpdateFromJson as given, so callers can read keys that
        /// are not mapped to properties.
        /// </summary>
        internal JObject JsonApp
        {
            get => _jsonApp;
            set
            {
                if (Equals(_jsonApp, value)) return;
                _jsonApp = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(JsonApp)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private JObject _jsonApp;
        /// <summary>
        /// Starts as true so a new entry is shown before any filter has run, and only code in the
        /// same assembly can change it.
        /// </summary>
        public bool MatchesFilter
        {
            get => _matchesFilter;
            internal set
            {
                if (_matchesFilter == value) return;
                _matchesFilter = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MatchesFilter)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _matchesFilter = true;
        /// <summary>
        /// The name keys the registry setting read by OnBetaChannel and forms the fallback icon
        /// path in LogoUrl, so the setter also notifies those derived properties.
        /// </summary>
        public string Name
        {
            get => _name;
            protected set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OnBetaChannel)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UpdateChannelToolTip)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LogoUrl)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _name;
        public string Description
        {
            get => _description;
            protected set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _description;
        /// <summary>
        /// The uuid names the per-application config folders and the configs URL, so changing it
        /// also notifies those path properties.
        /// </summary>
        public string Uuid
        {
            get => _uuid;
            protected set
            {
                if (string.Equals(_uuid, value, StringComparison.Ordinal)) return;
                _uuid = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BaseConfigsURL)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AppConfigFolder)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AppCustomConfigFolder)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Uuid)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _uuid;
        public string MainCategory
        {
            get => _mainCategory;
            protected set
            {
                if (string.Equals(_mainCategory, value, StringComparison.Ordinal)) return;
                _mainCategory = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MainCategory)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _mainCategory;
        public string State
        {
            get => _state;
            protected set
            {
                if (string.Equals(_state, value, StringComparison.Ordinal)) return;
                _state = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(State)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _state;
        public string Version
        {
            get => _version;
            protected set
            {
                if (string.Equals(_version, value, StringComparison.Ordinal)) return;
                _version = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Version)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _version;
        /// <summary>
        /// UpdateFromJson copies Version here when the server sends no beta version, so this is
        /// blank only when both are.
        /// </summary>
        public string VersionBeta
        {
            get => _versionBeta;
            protected set
            {
                if (string.Equals(_versionBeta, value, StringComparison.Ordinal)) return;
                _versionBeta = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VersionBeta)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _versionBeta;
        /// <summary>
        /// Reads the per-product registry value on every get, with no caching. It is true only when
        /// that value equals "beta" exactly, and false whenever Name is blank.
        /// </summary>
        public bool OnBetaChannel { get=> string.IsNullOrWhiteSpace(Name) ? false : "beta" == new RegistryHelper(Name).GetProductSetting("UpdateChannel");
            // Setting false writes null for the registry value rather than a stable channel name.
            // With a blank Name nothing is written, yet both change events still fire and the
            // getter keeps returning false.
            set
            {
                if (OnBetaChannel == value) return;
                if (string.IsNullOrWhiteSpace(Name)) {
                }else new RegistryHelper(Name).SetProductSetting("UpdateChannel", value ? "beta" : null);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UpdateChannelToolTip)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OnBetaChannel)));
            }
        }
        /// <summary>
        /// Recomputed from the registry on each read, so it always follows OnBetaChannel.
        /// </summary>
        public string UpdateChannelToolTip { get => OnBetaChannel ? Texts.OnBetaChannel : Texts.OnStableChannel; }

        public string FullName
        {
            get => _fullName;
            protected set
            {
                if (string.Equals(_fullName, value, StringComparison.Ordinal)) return;
                _fullName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FullName)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _fullName;
        /// <summary>
        /// Cleared at the start of every UpdateFromJson. It outranks every other case in GUIStatus,
        /// so setting it also notifies GUIStatus.
        /// </summary>
        public bool AppNeedsUpdate
        {
            get => _appNeedsUpdate;
            internal set
            {
                if (_appNeedsUpdate == value) return;
                _appNeedsUpdate = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GUIStatus)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AppNeedsUpdate)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _appNeedsUpdate = false;
        public bool IsFree
        {
            get => _isFree;
            protected set
            {
                if (_isFree == value) return;
                _isFree = value;
                // Ranks second in GUIStatus, so a change here also notifies GUIStatus.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GUIStatus)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsFree)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isFree;
        public bool IsAvailable
        {
            get => _isAvailable;
            protected set
            {
                if (_isAvailable == value) return;
                _isAvailable = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAvailable)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isAvailable;
        /// <summary>
        /// UpdateFromJson clears and refills this same instance. Urls wraps the instance that
        /// existed when the constructor ran, which is how Urls sees the new entries.
        /// </summary>
        public Dictionary<string, string> MutableUrls
        {
            get => _mutableUrls;
            protected set
            {
                if (Equals(_mutableUrls, value)) return;
                _mutableUrls = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MutableUrls)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<string, string> _mutableUrls = new Dictionary<string, string>();
        public ReadOnlyDictionary<string, string> Urls
        {
            get => _urls;
            protected set
            {
                if (Equals(_urls, value)) return;
                _urls = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LogoUrl)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Urls)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ReadOnlyDictionary<string, string> _urls;
        public string LogoUrl
        {
            get
            {
                if (Urls.ContainsKey("icon") && !string.IsNullOrWhiteSpace(Urls["icon"]))
                {
                    if (Urls["icon"].StartsWith("/"))
                    {
                        return $"https://{WebClient.LicensingHost}" + Urls["icon"];
                    }
                    else return Urls["icon"];
                }
                else return $"https://{WebClient.LicensingHost}/static/icons/{Name}.png";
            }
        }
        public string InstallerUrl
        {
            get => _installerUrl;
            private set
            {
                if (string.Equals(_installerUrl, value, StringComparison.Ordinal)) return;
                _installerUrl = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(InstallerUrl)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _installerUrl = null;
        public bool IsLicensed
        {
            get => _isLicensed;
            protected set
            {
                if (_isLicensed == value) return;
                _isLicensed = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLicensed)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isLicensed;
        public bool MayBuy
        {
            get => _mayBuy;
            protected set
            {
                if (_mayBuy == value) return;
                _mayBuy = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MayBuy)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _mayBuy;
        /// <summary>
        /// An open-ended subscription makes DaysLeft return the fixed 999, which changes every
        /// status derived from it, so all of those are notified.
        /// </summary>
        public bool SubscriptionIsOpenEnd
        {
            get => _subscriptionIsOpenEnd;
            protected set
            {
                if (_subscriptionIsOpenEnd == value) return;
                _subscriptionIsOpenEnd = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DaysLeft)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GUIStatus)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LicenseStateTrialToolTip)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Progress)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GUIStatusIcon)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LicenseStateLicensedToolTip)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubscriptionIsOpenEnd)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _subscriptionIsOpenEnd = false;
        /// <summary>
        /// Holds the latest "last" date across the subscriptions in the server data, and MayUseEnd
        /// uses it whenever IsTrial is false.
        /// </summary>
        public DateTime? SubscriptionEnd
        {
            get => _subscriptionEnd;
            protected set
            {
                if (Equals(_subscriptionEnd, value)) return;
                _subscriptionEnd = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MayUseEnd)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DaysLeft)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GUIStatus)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LicenseStateTrialToolTip)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Progress)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GUIStatusIcon)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LicenseStateLicensedToolTip)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubscriptionEnd)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime? _subscriptionEnd = null;
        /// <summary>
        /// DaysLeft treats a false MayUse as no access and returns -1, so this setter also
        /// refreshes every derived status.
        /// </summary>
        public bool MayUse
        {
            get => _mayUse;
            protected set
            {
                if (_mayUse == value) return;
                _mayUse = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DaysLeft)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GUIStatus)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LicenseStateTrialToolTip)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Progress)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GUIStatusIcon)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LicenseStateLicensedToolTip)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MayUse)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _mayUse = false;
        public bool IsTrialAvailable
        {
            get => _isTrialAvailable;
            protected set
            {
                if (_isTrialAvailable == value) return;
                _isTrialAvailable = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsTrialAvailable)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isTrialAvailable;
        /// <summary>
        /// Switches MayUseEnd between TrialExpiry and SubscriptionEnd, which is why MayUseEnd is
        /// notified here.
        /// </summary>
        public bool IsTrial
        {
            get => _isTrial;
            protected set
            {
                if (_isTrial == value) return;
                _isTrial = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MayUseEnd)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DaysLeft)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GUIStatus)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LicenseStateTrialToolTip)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Progress)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GUIStatusIcon)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LicenseStateLicensedToolTip)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsTrial)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isTrial = false;
        public DateTime? TrialExpiry
        {
            get => _trialExpiry;
            protected set
            {
                if (Equals(_trialExpiry, value)) return;
                _trialExpiry = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MayUseEnd)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DaysLeft)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GUIStatus)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LicenseStateTrialToolTip)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Progress)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GUIStatusIcon)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LicenseStateLicensedToolTip)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TrialExpiry)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime? _trialExpiry = null;
        /// <summary>
        /// This is the end date that every countdown uses. It is the trial expiry during a trial
        /// and the latest subscription end otherwise, and either may be null.
        /// </summary>
        public DateTime? MayUseEnd { get => IsTrial?TrialExpiry:SubscriptionEnd; }
        /// <summary>
        /// UpdateFromJson replaces this only when Uuid or Name no longer match the stored object.
        /// </summary>
        public AppInstallInformation InstallInformation
        {
            get => _installInformation;
            protected set
            {
                if (Equals(_installInformation, value)) return;
                _installInformation = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(InstallInformation)));
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AppInstallInformation _installInformation = null;

        /// <summary>
        /// Checks run in a fixed priority order and the first match wins. For example, a paid trial
        /// with 10 days left is not free, is not Unlicensed because DaysLeft is 10, and has
        /// Progress UseNumber rather than GetInTouch, so the result is Trial. A trial with 2 days
        /// left reports GetInTouch instead.
        /// </summary>
        public ApplicationGUIStatus GUIStatus
        {
            get
            {
                if (AppNeedsUpdate)
                    return ApplicationGUIStatus.AppNeedsUpdate;
                if (IsFree)
                    return ApplicationGUIStatus.FreeApp;
                if (DaysLeft < 0)
                {
                    return ApplicationGUIStatus.Unlicensed;
                }
                if (Progress == LicenseProgressStatus.GetInTouch)
                {
                    return ApplicationGUIStatus.GetInTouch;
                }
                if (IsTrial)
                    return ApplicationGUIStatus.Trial;
                return ApplicationGUIStatus.Licensed;
            }
        }

        /// <summary>
        /// Returns 999 for open-ended subscriptions and -1 when use is not allowed or no end date
        /// is known. Otherwise it returns whole days until MayUseEnd. TimeSpan.Days truncates
        /// toward zero, so 1 day 23 hours gives 1, and an end passed 12 hours ago gives 0 rather
        /// than a negative number.
        /// </summary>
        public int DaysLeft
        {
            get
            {
                if (SubscriptionIsOpenEnd) return OpenEndDaysDefault;
                if (!MayUse || !MayUseEnd.HasValue) return -1;
                return (MayUseEnd.Value - DateTime.Now).Days;
            }
        }

        /// <summary>
        /// The same template is filled with one of three texts: open end, a concrete yyyy-MM-dd
        /// date when use is allowed and a date is known, or unknown time. Open end is checked
        /// first, so it wins over a known date.
        /// </summary>
        public string LicenseStateLicensedToolTip
        {
            get
            {
                string template = Texts.LicenseStateLicensedToolTip;
                if (SubscriptionIsOpenEnd) return string.Format(template, Texts.LicenseStateLicensedToolTipOpenEnd);
                if (MayUse && MayUseEnd.HasValue) return string.Format(template,
                                                            string.Format(Texts.LicenseStateLicensedToolTipConcreteDate,
                                                                          MayUseEnd.Value.ToString("yyyy-MM-dd")));
                return string.Format(template, Texts.LicenseStateLicensedToolTipUnknownTime);
            }
        }
        /// <summary>
        /// Reads DaysLeft once so all branches see the same value. -1 maps to expired, 0 to today
        /// and 1 to tomorrow, and larger counts go into the template, including the open-end value
        /// 999.
        /// </summary>
        public string LicenseStateTrialToolTip
        {
            get
            {
                int daysLeft = DaysLeft;
                if (daysLeft < 0) return Texts.LicenseStateTrialToolTipExpired;
                if (daysLeft == 0) return Texts.LicenseStateTrialToolTipToday;
                if (daysLeft == 1) return Texts.LicenseStateTrialToolTipTomorrow;
                return string.Format(Texts.LicenseStateTrialToolTip, daysLeft);
            }
        }
        /// <summary>
        /// Splits DaysLeft into three bands: above 15 days is Slice, 4 to 15 is UseNumber, and 3 or
        /// fewer is GetInTouch, including the -1 of no access. The open-end value 999 lands in
        /// Slice.
        /// </summary>
        public LicenseProgressStatus Progress
        {
            get
            {
                int daysLeft = DaysLeft;
                if (daysLeft > 3)
                    return daysLeft > 15 ? LicenseProgressStatus.Slice : LicenseProgressStatus.UseNumber;
                return LicenseProgressStatus.GetInTouch;
            }
        }
        /// <summary>
        /// Picks the icon by Progress band. In the UseNumber band, 10 to 15 days show a generic
        /// number box, and smaller counts show a numbered circle whose enum member is looked up by
        /// name, so 7 parses Number7Circle. A name missing from the enum falls back to Help.
        /// </summary>
        public PackIconKind GUIStatusIcon
        {
            get
            {
                // DaysLeft is read here and again inside Progress, each time against the current
                // clock.
                int daysLeft = DaysLeft;
                var iconKindType = typeof(PackIconKind);
                switch (Progress)
                {
                    case LicenseProgressStatus.GetInTouch:
                        return PackIconKind.Exclamation;
                    case LicenseProgressStatus.UseNumber:
                        if (daysLeft > 9) return PackIconKind.NumberBox;
                        if (daysLeft < 0) return PackIconKind.TagOff;
                        try
                        {
                            return (PackIconKind)Enum.Parse(iconKindType, $"Number{daysLeft}Circle");
                        }
                        catch
                        {
                            return PackIconKind.Help;
                        }
                    default:
                        // Open-ended subscriptions return before the slice arithmetic, which would
                        // otherwise map 999 days to a full Circle.
                        if (SubscriptionIsOpenEnd) return PackIconKind.Infinity;
                        int sliceDays = 180;
                        // Maps 0 to 180 days onto eighths, rounded to the nearest. For example, 90
                        // days gives round(4) = 4, so CircleSlice4. 16 days gives round(0.71) = 1.
                        // About 169 days or more gives 8 or more, so a full Circle.
                        int frontEighth = (int)Math.Round(8.0 * daysLeft / sliceDays);
                        if (frontEighth > 7) return PackIconKind.Circle;
                        if (frontEighth < 1) return PackIconKind.CircleOutline;
                        try
                        {
                            // For results from 1 to 7, the member name is built as CircleSlice1
                            // through CircleSlice7, and a failed parse yields Help.
                            return (PackIconKind)Enum.Parse(iconKindType, $"CircleSlice{frontEighth}");
                        }
                        catch
                        {
                            return PackIconKind.Help;
                        }
                }
            }
        }
        /// <summary>
        /// Reapplies a payload that holds only name and uuid. UpdateFromJson therefore resets the
        /// mapped fields to null or false while keeping identity, and InstallInformation survives
        /// because name and uuid are unchanged. IsTrial and IsTrialAvailable are assigned only when
        /// a trial object is present, so this call leaves them as they were.
        /// </summary>
        public void Clean()
        {
            UpdateFromJson(JObject.FromObject(new Dictionary<string, string>
            {
                { "name",Name },
                { "uuid",Uuid},
            }));
        }
        /// <summary>
        /// Assigns every mapped property through its setter, so each change raises its own
        /// notifications and those of dependent computed properties. Optional keys are guarded with
        /// IsNullOrEmpty before being cast, and absent booleans become false. Trial fields and
        /// MayUse are set before the subscription loop, and the end-date fields are reset to null
        /// first so stale values from an earlier payload never carry over.
        /// </summary>
        public void UpdateFromJson(JObject jo)
        {
            JsonApp = jo;

            AppNeedsUpdate = false;

            Name = (string)jo["name"];
            Description = (string)jo["meta"]?["description"];
            Uuid = (string)jo["uuid"];
            MainCategory = (string)jo["main_category"];
            State = (string)jo["state"];
            Version = (string)jo["version"];
            VersionBeta = (string)jo["version_beta"];
            if (string.IsNullOrWhiteSpace(VersionBeta))
                VersionBeta = Version;
            FullName = (string)jo["full_name"];
            // An app counts as free only when pricing.scheme is exactly the string "free".
            IsFree = !jo["pricing"].IsNullOrEmpty() &&
                     (string) jo["pricing"]["scheme"] == "free";
            IsAvailable = !jo["available"].IsNullOrEmpty() &&
                         (bool) jo["available"];
            InstallerUrl = (string)jo["installer_url"];
            // Cleared and refilled in place so that Urls, which wraps this instance, reflects the
            // new entries. An absent urls key leaves it empty.
            MutableUrls.Clear();
            if (!jo["urls"].IsNullOrEmpty())
            {
                foreach (KeyValuePair<string, string> kv in jo["urls"].ToObject<Dictionary<string, string>>())
                    MutableUrls[kv.Key] = kv.Value;
            }
            
            IsLicensed = !jo["licensed"].IsNullOrEmpty() && (bool)jo["licensed"];
            // A free app can never be bought, whatever may_buy says.
            MayBuy = !IsFree && !jo["may_buy"].IsNullOrEmpty() && (bool) jo["may_buy"];
            // Reset before parsing so that a missing or unparseable expiry leaves null rather than
            // the previous date.
            TrialExpiry = null;
            if (!jo["trial"].IsNullOrEmpty())
            {
                IsTrial = !jo["trial"]["active"].IsNullOrEmpty() && (bool)jo["trial"]["active"];
                IsTrialAvailable = !jo["trial"]["available"].IsNullOrEmpty() && (bool)jo["trial"]["available"];
                if (!jo["trial"]["expiry"].IsNullOrEmpty())
                {
                    // A failure to parse the expiry is swallowed and TrialExpiry stays null.
                    // During a trial, DaysLeft then reports -1 unless a subscription is
                    // open-ended.
                    try
                    {
                        TrialExpiry = NewtonSoftExtensions.GetDateTime(jo["trial"]["expiry"]);
                    }
                    catch
                    {
                    }
                }
            }

            MayUse = !jo["may_use"].IsNullOrEmpty() && (bool) jo["may_use"];
            // Reset before the loop so the maximum is taken over this payload only.
            SubscriptionEnd = null;
            SubscriptionIsOpenEnd = false;
            if (!jo["subscriptions"].IsNullOrEmpty() && !jo["subscriptions"]["subscriptions"].IsNullOrEmpty())
            {
                // A subscriptions value that is not an array makes the cast throw. The exception
                // is swallowed, and the subscription fields keep their reset values.
                try
                {
                    var subscriptions = (JArray) jo["subscriptions"]["subscriptions"];
                    // Keeps the latest date across entries: with last values A and then a later B,
                    // SubscriptionEnd ends as B, and an earlier C after that leaves B. An entry
                    // whose last does not parse as a date is tried as a boolean, where false marks
                    // an open end.
                    foreach (var subscriptionObject in subscriptions)
                    {
                        try
                        {
                            var subscription = (JObject) subscriptionObject;

                            try
                            {
                                var last = NewtonSoftExtensions.GetDateTime(subscription["last"]);
                                if (!SubscriptionEnd.HasValue || SubscriptionEnd.Value < last)
                                    SubscriptionEnd = last;
                            }
                            catch {
                                try
                                {
                                    // A last value of true sets the flag false and the loop
                                    // continues. Entries whose last is neither a date nor a
                                    // boolean are ignored.
                                    SubscriptionIsOpenEnd = !(bool) subscription["last"];
                                    if (SubscriptionIsOpenEnd)
                                    {
                                        // At least one subscription open end, we can't do better
                                        break;
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {

                }
            }
            // The constructor stores a placeholder built from the uuid twice, so the first payload
            // carrying a real name replaces it. Later updates keep the same object while uuid and
            // name hold.
            if (InstallInformation == null || Uuid != InstallInformation.Uuid || Name != InstallInformation.Name)
                InstallInformation = new AppInstallInformation(Uuid, Name);
            // Urls keeps the same reference after the refill, so its setter would not fire. The
            // event is raised directly so that bindings reread the entries.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Urls)));
        }

        /// <summary>
        /// Uuid is set first because InstallInformation is built from it. Name stays null until
        /// UpdateFromJson, so OnBetaChannel reads false until then.
        /// </summary>
        internal NORRALINApplication(string uuid)
        {
            Uuid = uuid;
            Urls = new ReadOnlyDictionary<string, string>(MutableUrls);
            InstallInformation = new AppInstallInformation(Uuid, Uuid);
        }
        /// <summary>
        /// Sentinel day count for open-ended subscriptions. Being above 15, it places them in the
        /// Slice band, where GUIStatusIcon shows Infinity.
        /// </summary>
        static readonly int OpenEndDaysDefault = 999;

        static Lazy<NLog.Logger> _logger = new Lazy<NLog.Logger>(NORRALINLoggerManager.ClassLogger);

        /// <summary>
        /// The beta flag is read from the registry on each call, so switching channels takes effect
        /// on the next sync.
        /// </summary>
        private string ListConfigsURL()
        {
            var betaEnding = OnBetaChannel ? "?beta=true" : "";
            return BaseConfigsURL + betaEnding;
        }

        /// <summary>
        /// For example, config "base" on the beta channel gives {BaseConfigsURL}/base?beta=true.
        /// </summary>
        private string GetConfigURL(string configName)
        {
            var betaEnding = OnBetaChannel ? "?beta=true" : "";
            return $"{BaseConfigsURL}/{configName}" + betaEnding;
        }

        private string BaseConfigsURL
        {
            get => UserStatus.Status.FormURL($"/configs/{Uuid}", true);
        }

        /// <summary>
        /// Makes the local config folders match the server list by name and version, then returns
        /// what is installed afterwards. A null server result means the list could not be fetched,
        /// so local files are kept. An empty result from a 401, 403 or 404 instead removes every
        /// local config. A version change deletes the old copy in the first loop and downloads the
        /// new one in the second. Downloads run one after another, and an exception from one
        /// propagates with earlier removals already done.
        /// </summary>
        public async Task<Dictionary<string, string>> SyncConfigs()
        {
            Dictionary<string, string> configs = await GetAvailableConfigs();
            Dictionary<string, string> localConfigs = ReadLocalConfigs();
            if (configs == null) return localConfigs;

            // remove old configs
            foreach (var localConfig in localConfigs)
            {
                // A local entry survives only if the server lists the same name with an identical
                // version string, compared exactly and ordinally.
                if (
                    !(configs.ContainsKey(localConfig.Key) &&
                    localConfig.Value == configs[localConfig.Key])
                )
                {
                    Logger.Debug("Removing local config {LocalConfig}", localConfig.Key);
                    var dir = SpecificAppConfigFolder(localConfig.Key);
                    // Both the folder and its sibling .version file are removed, so
                    // ReadLocalConfigs no longer reports the config.
                    if (Directory.Exists(dir)) Directory.Delete(dir, true);
                    var verFile = SpecificAppConfigVersionFile(localConfig.Key);
                    if (File.Exists(verFile)) File.Delete(verFile);
                    Logger.Debug("Removed local config {LocalConfig}", localConfig.Key);
                }
            }

            // search new configs
            foreach (var config in configs)
            {
                if (
                    !(localConfigs.ContainsKey(config.Key) &&
                    config.Value == localConfigs[config.Key])
                )
                {
                    await DownloadAndInstallConfig(config.Key, config.Value);
                }
            }
            return ReadLocalConfigs();
        }

        /// <summary>
        /// Downloads the archive to a temporary file, replaces the config folder with its extracted
        /// contents and writes the version file last. When called from SyncConfigs, any older
        /// version file is already gone. An extraction that throws therefore leaves a folder
        /// without one, which ReadLocalConfigs skips and the next sync downloads again.
        /// </summary>
        private async Task DownloadAndInstallConfig(string name, string version)
        {
            using (var wc = new WebClient())
            {
                var configUrl = GetConfigURL(name);
                // GetTempFileName creates an empty file, which the download then overwrites.
                var tempDownloadPath = Path.GetTempFileName();
                try
                {
                    Logger.Debug("Downloading Config {ConfigName} [{ConfigVersion}]", name, version);
                    await wc.DownloadFileTaskAsync(configUrl, tempDownloadPath);
                    Logger.Debug("Downloaded Config {ConfigName} [{ConfigVersion}]", name, version);
                    var destinationFolder = SpecificAppConfigFolder(name);
                    // A file or folder already at the destination name is removed so extraction
                    // starts from an empty directory, because ExtractToDirectory throws if an
                    // entry would overwrite an existing file.
                    if (Directory.Exists(destinationFolder)) Directory.Delete(destinationFolder, true);
                    if (File.Exists(destinationFolder)) File.Delete(destinationFolder);
                    Directory.CreateDirectory(destinationFolder);
                    Logger.Debug("Extracting Config {ConfigName} [{ConfigVersion}]", name, version);
                    ZipFile.ExtractToDirectory(tempDownloadPath, destinationFolder);
                    Logger.Debug("Extracted Config {ConfigName} [{ConfigVersion}]", name, version);
                    File.WriteAllText(SpecificAppConfigVersionFile(name), version);
                    Logger.Debug("Wrote Config Version{ConfigName} [{ConfigVersion}]", name, version);
                }
                finally
                {
                    // The downloaded archive is removed whether or not the install succeeded.
                    File.Delete(tempDownloadPath);
                }
            }
        }

        /// <summary>
        /// Fetches the server list, expected as an object whose configs array holds name and
        /// version fields, and returns a map from name to version. Null signals that the list is
        /// unknown and the caller must keep local data, while an empty dictionary signals no
        /// access. A duplicate name makes Add throw, and like a parse error or a path check
        /// throwing on invalid characters, it falls into the general handler and returns null.
        /// </summary>
        private async Task<Dictionary<string, string>> GetAvailableConfigs()
        {
            Dictionary<string, string> configs = new Dictionary<string, string>();
            using (var wc = new WebClient())
            {
                try
                {
                    var webresult = await wc.DownloadStringTaskAsync(ListConfigsURL());
                    var configsArray = (JArray)JObject.Parse(webresult)["configs"];
                    foreach (var configObject in configsArray)
                    {
                        var config = (JObject)configObject;
                        var configName = (string)config["name"];
                        // Names that would resolve outside this app's config folder, such as
                        // "../other" or an absolute path, are skipped so that later deletes and
                        // extractions stay within that folder.
                        if (!IsInsideAppConfigFolder(configName))
                        {
                            Logger.Warn("Skipping Config with invalid name {ConfigName}", configName);
                            continue;
                        }
                        configs.Add(configName, (string)config["version"]);
                    }
                }
                catch (WebException wex)
                {
                    Logger.Error(wex, "WebException fetching Configs");
                    // The status is read only when the exception carries an HTTP response. A
                    // timeout or name-resolution failure has none and takes the default branch.
                    switch ((wex.Response as HttpWebResponse)?.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.Forbidden:
                        case HttpStatusCode.NotFound:
                            {
                                configs = new Dictionary<string, string>();
                                break;
                            }
                        default: // Unknown errors of fetching the Product indicates no access
                            {
                                configs = null;
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Exception fetching Configs");
                    configs = null;
                }
            }
            Logger.Debug("Fetched available Configs {@AvailableConfigs}", configs);
            return configs;
        }

        /// <summary>
        /// Lists each top-level subfolder of AppConfigFolder that has a matching name.version file
        /// beside it, mapping the folder name to that file's text read verbatim. SyncConfigs
        /// compares this text exactly with the server version. A missing base folder gives an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, string> ReadLocalConfigs()
        {
            Dictionary<string, string> configs = new Dictionary<string, string>();
            Logger.Trace("Reading LocalConfigs");
            if (Directory.Exists(AppConfigFolder))
            {
                foreach (var d in Directory.GetDirectories(AppConfigFolder, "*", SearchOption.TopDirectoryOnly))
                {
                    string name = Path.GetFileName(d);
                    string versionFile = SpecificAppConfigVersionFile(name);
                    if (File.Exists(versionFile))
                    {
                        string version = File.ReadAllText(versionFile);
                        configs.Add(name, version);
                    }
                }
            }
            Logger.Debug("Read LocalConfigs {@LocalConfigs}", configs);
            return configs;
        }

        /// <summary>
        /// Returns only the subfolder names under the custom config folder. These carry no version,
        /// and SyncConfigs never touches them.
        /// </summary>
        public List<string> ReadLocalCustomConfigs()
        {
            List<string> configs = new List<string>();
            Logger.Trace("Reading LocalCustomConfigs");
            if (Directory.Exists(AppCustomConfigFolder))
            {
                foreach (var d in Directory.GetDirectories(AppCustomConfigFolder, "*", SearchOption.TopDirectoryOnly))
                {
                    string name = Path.GetFileName(d);
                    configs.Add(name);
                }
            }
            Logger.Debug("Read LocalCustomConfigs {@LocalCustomConfigs}", configs);
            return configs;
        }

        static readonly string ConfigVersionExtension = ".version";

        /// <summary>
        /// Lives under the current user's roaming application data folder, and each application
        /// gets a subfolder there named by its Uuid.
        /// </summary>
        private static string LocalConfigFolder
        {
            get => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brimeto", "Configs");
        }

        private static string LocalCustomConfigFolder
        {
            get => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brimeto", "CustomConfigs");
        }

        public string AppConfigFolder
        {
            get => Path.Combine(LocalConfigFolder, Uuid);
        }

        public string SpecificAppConfigFolder(string configName)
        {
            return Path.Combine(AppConfigFolder, configName);
        }

        /// <summary>
        /// Resolves both paths fully and requires the target to start with the base folder plus one
        /// separator. For example, "a" resolves to base\a and passes, "..\x" climbs out and fails,
        /// and "." resolves to the base itself, which lacks the trailing separator, so it fails.
        /// The comparison ignores case, and empty or null names fail before any path work.
        /// </summary>
        private bool IsInsideAppConfigFolder(string configName)
        {
            if (string.IsNullOrEmpty(configName)) return false;
            var baseFolder = Path.GetFullPath(AppConfigFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var target = Path.GetFullPath(SpecificAppConfigFolder(configName));
            return target.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        public string AppCustomConfigFolder
        {
            get => Path.Combine(LocalCustomConfigFolder, Uuid);
        }

        public string SpecificAppCustomConfigFolder(string configName)
        {
            return Path.Combine(AppCustomConfigFolder, configName);
        }

        /// <summary>
        /// The version file sits next to the config folder, not inside it: config foo uses
        /// {AppConfigFolder}/foo.version, so deleting or replacing the folder leaves the version
        /// file alone.
        /// </summary>
        public string SpecificAppConfigVersionFile(string configName)
        {
            return SpecificAppConfigFolder(configName) + ConfigVersionExtension;
        }

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed on another thread between the
        /// null check and the call cannot cause a null reference.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler.Invoke(this, eventArgs);
        }

    }
}
