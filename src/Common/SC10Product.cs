/*
 * Holds the SC10 limits and option labels; the main view model checks loaded profiles against
 * these limits: open and close times 1 to 999999, repeat counts 1 to 99.
 */
namespace Thorlabs.WPF.SC10.Common
{
    public class SC10Product
    {
        /// <summary>
        /// Baud rates as display strings; the plugin controller always connects at 115200.
        /// </summary>
        public static string[] BaudRateStrings = new string[] { "9600", "115200" };
        public static string[] ModeStrings = new string[] { "Manual", "Auto", "Single", "Repeat", "External Gate" };

        public static int MinRepeatCount
        {
            get
            {
                return 1;
            }
        }

        public static int MaxRepeatCount
        {
            get
            {
                return 99;
            }
        }

        public static int MinOpenCloseTime
        {
            get
            {
                return 1;
            }
        }

        public static int MaxOpenCloseTime
        {
            get
            {
                return 999999;
            }
        }
    }
}
