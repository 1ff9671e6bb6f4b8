namespace Brimeto.AuthAPI
{
    /// <summary>Filter options for app list.</summary>
    public enum ApplicationFilter
    {
        /// <summary>All apps</summary>
        All,
        /// <summary>BIM apps</summary>
        BIM,
        /// <summary>CAD apps</summary>
        CAD
    }
}
