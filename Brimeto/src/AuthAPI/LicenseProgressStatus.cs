namespace Brimeto.AuthAPI
{
    /// <summary>
    /// Describes the status in which license will be extended. Not used yet; may be for future purposes.
    /// </summary>
    public enum LicenseProgressStatus
    {
        /// <summary>during the waiting period for activation fpr the last season. Not used yet</summary>
        GetInTouch,
        /// <summary>With this we should be able to easy claim individual versions of the license - Here we actice and asign user. Not used yet</summary>
        UseNumber,
        /// <summary>Only possible only in Slice method. Not used yet</summary>
        Slice
    }
}
