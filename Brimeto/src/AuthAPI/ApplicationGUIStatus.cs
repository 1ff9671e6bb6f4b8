/*
 * Status values for an application as shown in the GUI; the numbering skips 2.
 */
namespace Brimeto.AuthAPI
{
    public enum ApplicationGUIStatus
    {
        Checking,
        FreeApp,
        /// <summary>
        /// An explicit 3 leaves 2 unused, so Trial through AppNeedsUpdate become 4 to 7.
        /// </summary>
        Unlicensed = 3,
        Trial,
        Licensed,
        GetInTouch,
        AppNeedsUpdate
    }
}
