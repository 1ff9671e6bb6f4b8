namespace Brimeto.Ribbon.Resources {
    using System.Globalization;
    using System.Resources;

    public class LocalisedTexts {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager {
            get {
                if (resourceMan is null)
                    resourceMan = new ResourceManager("Brimeto.Ribbon.Resources.LocalisedTexts", typeof(LocalisedTexts).Assembly);
                return resourceMan;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static string AboutPanelTitle => ResourceManager.GetString("AboutPanelTitle", Culture);

        public static string ModifyPanelTitle => ResourceManager.GetString("ModifyPanelTitle", Culture);

        public static string AboutCDCDocsLink => ResourceManager.GetString("AboutCDCDocsLink", Culture);
    }
}
