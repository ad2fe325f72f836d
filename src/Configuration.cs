/*
 * Holds settings as public fields with defaults, including a device name, wait times and two dose
 * factors.
 */
namespace SimpleDosimeter
{
    public class Configuration
    {
        public string deviceName = "";
        public int selectedDoseRate = 3;
        public int selectedTime = 4;
        public int beforeWaitTime = 100;
        public int afterWaitTime = 100;
        public double[] doseFactor = { 1.0, 1.0 };
    }
}
