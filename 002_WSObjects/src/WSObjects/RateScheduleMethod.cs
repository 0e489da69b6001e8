namespace WSObjects
{
    /// <summary>
    /// PHPTypeSafeEnum "RateScheduleMethod"
    /// Determines how the stored rate (percent, absolute) should affect the outcome of the calculation.
    /// This class does not explicitly translate to a Web Service
    /// </summary>
    public enum RateScheduleMethod
    {
        /// <summary>Percentage (PHPTypeSafeEnum value: RS_METHOD_PERCENT)</summary>
        Percent,
        /// <summary>Absolute (PHPTypeSafeEnum value: RS_METHOD_ABSOLUTE)</summary>
        Absolute
    }
}
