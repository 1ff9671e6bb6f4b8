namespace Brimeto.AuthAPI {
    using System;
    using System.Globalization;
    using System.Resources;

    internal class Texts {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan is null)
                    resourceMan = new ResourceManager("Brimeto.AuthAPI.Texts", typeof(Texts).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string OnBetaChannel => ResourceManager.GetString("OnBetaChannel", Culture);

        internal static string OnStableChannel => ResourceManager.GetString("OnStableChannel", Culture);

        internal static string LicenseStateLicensedToolTip => ResourceManager.GetString("LicenseStateLicensedToolTip", Culture);

        internal static string LicenseStateLicensedToolTipOpenEnd => ResourceManager.GetString("LicenseStateLicensedToolTipOpenEnd", Culture);

        internal static string LicenseStateLicensedToolTipConcreteDate => ResourceManager.GetString("LicenseStateLicensedToolTipConcreteDate", Culture);

        internal static string LicenseStateLicensedToolTipUnknownTime => ResourceManager.GetString("LicenseStateLicensedToolTipUnknownTime", Culture);

        internal static string LicenseStateTrialToolTip => ResourceManager.GetString("LicenseStateTrialToolTip", Culture);

        internal static string LicenseStateTrialToolTipExpired => ResourceManager.GetString("LicenseStateTrialToolTipExpired", Culture);

        internal static string LicenseStateTrialToolTipToday => ResourceManager.GetString("LicenseStateTrialToolTipToday", Culture);

        internal static string LicenseStateTrialToolTipTomorrow => ResourceManager.GetString("LicenseStateTrialToolTipTomorrow", Culture);
    }
}
