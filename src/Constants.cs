/*
 * Shared constants: a configuration file path, two-entry range factors, four over-thresholds, a
 * dose threshold and short command strings, some ending in a comma to take a value.
 */
namespace SimpleDosimeter
{
    public class Constants
    {
        public const string ConfigurationFile = @"\config.xml";
        public static readonly double[] RangeFactor = { 7.281, 32.61 };
        /// <summary>
        /// Unlike the other command strings, this one carries its own CR LF line ending.
        /// </summary>
        public const string ClearCommand = "C\r\n";
        public const string RangeCommand = "R";
        public static readonly double[] OverThreshold = { 1.3, 1.7, 2.0, 2.2 };
        public const double DoseThreshold = 0.18;
        public const string BatteryLevelCommand = "L";
        public const string AfterWaitTimeCommand = "A,";
        public const string BeforeWaitTimeCommand = "B,";
        public const string DoseFactorCommand = "F,";
        public const string SamplingTimeCommand = "S,";
    }
}
