/*
 * Gathers operating system, system directory, 64-bit flag, runtime version and primary screen size
 * into a SystemData record. Any failure leaves the remaining fields null, and the record is still
 * returned.
 */
using System;
using System.Windows.Forms;

namespace Intuit.FenriVex.QBOWinClient.CrashReporter
{
    /// <summary>
    /// To Get all Needed System Information.
    /// </summary>
    public class SystemInformation : Information
    {
        /// <summary>
        /// Generate the System Data.
        /// </summary>
        /// <returns>Generated System Information</returns>
        public override Data Generate()
        {
            SystemData sysData = new SystemData();
            try
            {                
                sysData.OperatingSystem = Environment.OSVersion.ToString();
                sysData.SystemDirectory = Environment.SystemDirectory;
                // Stored as the text "True" or "False".
                sysData.Is64BitSystem = Environment.Is64BitOperatingSystem.ToString();
                sysData.DotNetVersion = Environment.Version.ToString();
                                
                var internalRes = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
                // Only the primary screen is measured, in pixels; 1920 by 1080 gives "1920 X
                // 1080".
                sysData.ScreenResolution = internalRes.Width.ToString() + " X " + internalRes.Height.ToString();                               
            }
            catch (Exception)
            {
            }

            return sysData;
        }
    }
}
