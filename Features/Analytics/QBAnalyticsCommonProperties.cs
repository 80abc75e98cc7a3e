/*
 * Gathers machine and session properties for analytics events into one shared static dictionary.
 * The static constructor creates a ComputerInfo reader. It then fills the dictionary once with
 * values that do not change while the process runs: OS name, bitness, OS version, platform and
 * DPI. GetDictionary refreshes the four memory figures and the company locale on each call, then
 * returns that same dictionary instance. Each getter reports its own failure through the analytics
 * exception handler and falls back to a value instead of throwing.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic.Devices;
using Intuit.FenriVex.QBOWinClient.Common.Utility;
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.FenriVex.QBOWinClient.Common.Logging;

namespace Intuit.FenriVex.QBOWinClient.Features.Analytics
{
    /// <summary>
    /// This class encapsulates all methods required to get application properties.
    /// </summary>
    public static class QBAnalyticsCommonProperties
    {
        private const string BITS_32 = "32 Bits";
        private const string BITS_64 = "64 Bits";

        /// <summary>
        /// If its construction throws, this stays null. GetDictionary then skips the memory
        /// entries, and each getter that reads it lands in its catch block.
        /// </summary>
        private static ComputerInfo computerInfo;
        /// <summary>
        /// GetDictionary returns this object itself rather than a copy, so each call overwrites the
        /// memory and locale entries that earlier callers hold. If ComputerInfo throws first, this
        /// is never created: GetDictionary's locale step then throws, the exception is handled, and
        /// null is returned.
        /// </summary>
        private static Dictionary<string, object> dictSystemProp;
        private static ILogService logService;

        static QBAnalyticsCommonProperties()
        {
            logService = new FileLogService(typeof(QBAnalyticsCommonProperties));

            // A failure after the dictionary exists leaves whatever entries were added before it.
            // The DPI lookup is the only step here without its own catch.
            try
            {
                computerInfo = new ComputerInfo();
                
                dictSystemProp = new Dictionary<string, object>();

                // static constant values not changed during runtime, purpose: to avoid frequent calls to expensive api execution like GetOSFullName()
                InitializeConstantValuesDictSystemProp();
                
            }
            catch (Exception ex)
            {
                ExceptionHandlerAnalytics.HandleAnalyticsException(ex, "QBAnalyticsCommonProperties");
            }
        }

        /// <summary>
        /// Uses Add, so it must run only once, on a fresh dictionary. GetDictionary does not touch
        /// these five keys, so their values persist.
        /// </summary>
        private static void InitializeConstantValuesDictSystemProp()
        {
            dictSystemProp.Add(QBDAnalyticsEvent.PROP_OS_FULL_NAME, GetOSFullName());
            dictSystemProp.Add(QBDAnalyticsEvent.PROP_BITS, GetOSBits());
            dictSystemProp.Add(QBDAnalyticsEvent.PROP_OS_VERSION, GetOSVersion());
            dictSystemProp.Add(QBDAnalyticsEvent.PROP_OS_PLATFORM, GetOSPlatform());
            dictSystemProp.Add(QBDAnalyticsEvent.PROP_DPI, GetSystemDpiInPercent());
        }

        /// <summary>
        /// Stores the string GetStringValueOfEnum gives for GetSystemDPI's result. Any exception
        /// here reaches the static constructor's catch.
        /// </summary>
        private static string GetSystemDpiInPercent()
        {
            return UtilityMethods.GetStringValueOfEnum(UtilityMethods.GetSystemDPI());
        }
        
        /// <summary>
        /// Tries ComputerInfo first. If that throws for any reason, including a null computerInfo,
        /// it falls back to the text of Environment.OSVersion. "NA" is returned only when both
        /// attempts fail.
        /// </summary>
        public static String GetOSFullName()
        {
            string oSFullName = "NA";

            try
            {
                oSFullName = computerInfo.OSFullName;
            }
            catch (Exception ex)
            {
                try
                {
                    // If not supported return OS version for XP
                    oSFullName = Environment.OSVersion.ToString();
                }
                catch (Exception getOSFullNameEx)
                {
                    ExceptionHandlerAnalytics.HandleAnalyticsException(getOSFullNameEx, "QBAnalyticsCommonProperties");
                }
            }

            return oSFullName;
        }

        /// <summary>
        /// Returns "NA" when the read throws. Unlike GetOSFullName, there is no second source.
        /// </summary>
        public static String GetOSPlatform()
        {
            string oSPlatform = "NA";

            try
            {
                oSPlatform = computerInfo.OSPlatform;
            }
            catch (Exception ex)
            {
                ExceptionHandlerAnalytics.HandleAnalyticsException(ex, "QBAnalyticsCommonProperties");
            }

            return oSPlatform;
        }

        public static String GetOSVersion()
        {
            string oSVersion = "NA";

            try
            {
                oSVersion = computerInfo.OSVersion;
            }
            catch (Exception ex)
            {
                ExceptionHandlerAnalytics.HandleAnalyticsException(ex, "QBAnalyticsCommonProperties");
            }

            return oSVersion;
        }

        /// <summary>
        /// Reads the live value at call time, so each GetDictionary call reports current memory.
        /// </summary>
        public static String GetTotalPhysicalMemory()
        {
            try
            {
                return ConvertBytesToGigaBytes(computerInfo.TotalPhysicalMemory);
            }
            catch (Exception ex)
            {
                ExceptionHandlerAnalytics.HandleAnalyticsException(ex, "QBAnalyticsCommonProperties");
                return "NA";
            }
        }

        public static String GetAvailablePhysicalMemory()
        {
            try
            {
                return ConvertBytesToGigaBytes(computerInfo.AvailablePhysicalMemory);
            }
            catch (Exception ex)
            {
                ExceptionHandlerAnalytics.HandleAnalyticsException(ex, "QBAnalyticsCommonProperties");
                return "NA";
            }
        }

        public static String GetTotalVirtualMemory()
        {
            try
            {
                return ConvertBytesToGigaBytes(computerInfo.TotalVirtualMemory);
            }
            catch (Exception ex)
            {
                ExceptionHandlerAnalytics.HandleAnalyticsException(ex, "QBAnalyticsCommonProperties");
                return "NA";
            }
        }

        public static String GetAvailableVirtualMemory()
        {
            try
            {
                return ConvertBytesToGigaBytes(computerInfo.AvailableVirtualMemory);
            }
            catch (Exception ex)
            {
                ExceptionHandlerAnalytics.HandleAnalyticsException(ex, "QBAnalyticsCommonProperties");
                return "NA";
            }
        }

        /// <summary>
        /// Divides by 1024^3 and formats to two decimals. For example, 8589934592 / 1073741824 = 8
        /// gives "8.00 GB", and 1610612736 bytes gives "1.50 GB". The decimal separator follows the
        /// current culture.
        /// </summary>
        private static String ConvertBytesToGigaBytes(ulong totalBytes)
        {
            return ((double)totalBytes / Math.Pow(1024, 3)).ToString("0.00") + " GB";
        }

        /// <summary>
        /// Reflects the operating system rather than the process, so a 32-bit process on 64-bit
        /// Windows reports "64 Bits".
        /// </summary>
        public static String GetOSBits()
        {
            try
            {
                return Environment.Is64BitOperatingSystem ? BITS_64 : BITS_32;
            }
            catch (Exception ex)
            {
                ExceptionHandlerAnalytics.HandleAnalyticsException(ex, "QBAnalyticsCommonProperties");
                return "NA";
            }            
        }

        /// <summary>
        /// Refreshes the memory entries only when computerInfo exists, then sets the locale. Each
        /// check-then-set pair either overwrites or adds, so repeated calls never hit a
        /// duplicate-key error. If anything throws, whatever the dictionary holds at that point is
        /// returned.
        /// </summary>
        public static Dictionary<string, object> GetDictionary()
        {
            try
            {
                if (computerInfo != null)
                {
                    if (dictSystemProp.ContainsKey(QBDAnalyticsEvent.PROP_TotalPhysicalMemory))
                    {
                        dictSystemProp[QBDAnalyticsEvent.PROP_TotalPhysicalMemory] = GetTotalPhysicalMemory();
                    }
                    else
                    {
                        dictSystemProp.Add(QBDAnalyticsEvent.PROP_TotalPhysicalMemory, GetTotalPhysicalMemory());
                    }

                    if (dictSystemProp.ContainsKey(QBDAnalyticsEvent.PROP_AvailablePhysicalMemory))
                    {
                        dictSystemProp[QBDAnalyticsEvent.PROP_AvailablePhysicalMemory] = GetAvailablePhysicalMemory();
                    }
                    else
                    {
                        dictSystemProp.Add(QBDAnalyticsEvent.PROP_AvailablePhysicalMemory, GetAvailablePhysicalMemory());
                    }

                    if (dictSystemProp.ContainsKey(QBDAnalyticsEvent.PROP_TotalVirtualMemory))
                    {
                        dictSystemProp[QBDAnalyticsEvent.PROP_TotalVirtualMemory] = GetTotalVirtualMemory();
                    }
                    else
                    {
                        dictSystemProp.Add(QBDAnalyticsEvent.PROP_TotalVirtualMemory, GetTotalVirtualMemory());
                    }

                    if (dictSystemProp.ContainsKey(QBDAnalyticsEvent.PROP_AvailableVirtualMemory))
                {
                        dictSystemProp[QBDAnalyticsEvent.PROP_AvailableVirtualMemory] = GetAvailableVirtualMemory();
                    }
                    else
                    {
                        dictSystemProp.Add(QBDAnalyticsEvent.PROP_AvailableVirtualMemory, GetAvailableVirtualMemory());
                    }
                    
                }

                // Company Locale
                string companyLocale = UserInfo.GetCurrentCompanyLocale();
                
                // A null or empty locale is recorded as "NA", so the locale key gets a non-empty
                // value.
                if(string.IsNullOrEmpty(companyLocale))
                {
                    companyLocale = "NA";
                }

                if (dictSystemProp.ContainsKey(QBDAnalyticsEvent.PROP_LOCALE))
                {
                    dictSystemProp[QBDAnalyticsEvent.PROP_LOCALE] = companyLocale;
                }
                else
                {
                    dictSystemProp.Add(QBDAnalyticsEvent.PROP_LOCALE, companyLocale);
                }
            }
            catch (Exception ex)
            {
                // NOTE: We are suppressing Exceptions as it is primordial to ensure 
                // that system Properties are obtained.
                // If we are unable to do so for any reason, we should continue process and not break the Exection flows.
                ExceptionHandlerAnalytics.HandleAnalyticsException(ex, "QBAnalyticsCommonProperties");
            }

            return dictSystemProp;
        }
    }
}
