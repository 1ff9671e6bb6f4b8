namespace Brimeto.Launcher
{
    /// <summary>
    /// Defines the category/type of the application
    /// </summary>
    internal enum AppType
    {
        /// <summary>
        /// Unknown application type (for testing or development)
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Standard Windows application
        /// </summary>
        Windows = 0,

        /// <summary>
        /// CAD integration plugin
        /// </summary>
        CAD = 1,

        /// <summary>
        /// Revit integration plugin
        /// </summary>
        Revit = 2,

        /// <summary>
        /// Excel template file (ProdyX/Excel templates)
        /// </summary>
        ExcelTemplate = 3
    }
}
