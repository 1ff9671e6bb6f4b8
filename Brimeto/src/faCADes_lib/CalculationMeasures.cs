namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Used to describe how many measures should be calculated.
    /// </summary>
    public enum CalculationMeasures
    {
        /// <summary>
        /// Each value equals the count of measures, so it can be used directly as a number.
        /// </summary>
        One = 1,
        Two = 2,
        Three = 3
    }

}
