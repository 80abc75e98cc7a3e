/*
 * Holds one environment's settings and maps its EnvironmentType to the app token and three service
 * hosts. Prod and Golden share the production token and hosts. QA with Silver_Develop, and E2E
 * with Silver_Master and Silver_Release, each share a host. Perf has its own hosts. Any other
 * environment makes each host getter throw ArgumentOutOfRangeException; QA2 is one example.
 */
using System;

namespace Intuit.FenriVex.BizLogic.Authentication
{
    public class QBOWebEnv
	{
        /// <summary>
        /// Every getter below reads this on each access, so changing it changes all derived values
        /// at once.
        /// </summary>
        public QBOWebEnvironmentType EnvironmentType { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string DeviceId { get; set; }
        public string AppTokenDev { get; set; }
        public string AppTokenProd { get; set; }

        /// <summary>
        /// The QboV3Host app setting: when set, QBOV3Host gives it in place of the host named
        /// below (it points the client at a local stand-in of the service).
        /// </summary>
        public static string QBOV3HostSetting = System.Configuration.ConfigurationManager.AppSettings["QboV3Host"];

        /// <summary>
        /// Golden and Prod return AppTokenProd; every other environment returns AppTokenDev,
        /// whether or not it has a host.
        /// </summary>
        public string AppToken 
        { 
        	get
			{
				if (EnvironmentType == QBOWebEnvironmentType.Golden || EnvironmentType == QBOWebEnvironmentType.Prod)
				{
					return AppTokenProd;
				}
				else
				{
					return AppTokenDev;
				}
			} 
        }

        public string AuthXHost
        {
        	get 
			{
				string authXHostUrl;
				switch (EnvironmentType)
				{
					case QBOWebEnvironmentType.Prod:
					case QBOWebEnvironmentType.Golden:
						authXHostUrl = "https://sbauthx.api.vendor.example/";
						break;
					case QBOWebEnvironmentType.QA:
					case QBOWebEnvironmentType.Silver_Develop:
						authXHostUrl = "https://sbauthx-qal.api.vendor.example/";
						break;
					case QBOWebEnvironmentType.E2E:
					case QBOWebEnvironmentType.Silver_Master:
					case QBOWebEnvironmentType.Silver_Release:
						authXHostUrl = "https://sbauthx-e2e.api.vendor.example/";
						break;
					case QBOWebEnvironmentType.Perf:
						authXHostUrl = "https://sbauthx-prf.api.vendor.example/";
						break;
					default:
						// Reached for any environment not listed, QA2 included.
						throw new ArgumentOutOfRangeException();
				}
				return authXHostUrl;
			} 
        }

        public string IUSHost
        {
            get
            {
                string iusHostUrl;
                switch (EnvironmentType)
                {
                    case QBOWebEnvironmentType.Prod:
                    case QBOWebEnvironmentType.Golden:
                        iusHostUrl = "https://accounts.platform.vendor.example/";
                        break;
                    case QBOWebEnvironmentType.QA:
                    case QBOWebEnvironmentType.Silver_Develop:
                        iusHostUrl = "https://accounts-qal.platform.vendor.example/";
                        break;
                    case QBOWebEnvironmentType.E2E:
                    case QBOWebEnvironmentType.Silver_Master:
                    case QBOWebEnvironmentType.Silver_Release:
                        iusHostUrl = "https://accounts-e2e.platform.vendor.example/";
                        break;
                    case QBOWebEnvironmentType.Perf:
                        iusHostUrl = "https://accounts-prf.platform.vendor.example/";
                        break;
                    default:
                        // Reached for any environment not listed, QA2 included.
                        throw new ArgumentOutOfRangeException();
                }
                return iusHostUrl;
            }
        }

        public string QBOV3Host
        {
            get
            {
                string qboV3HostUrl;
                switch (EnvironmentType)
                {
                    case QBOWebEnvironmentType.Prod:
                    case QBOWebEnvironmentType.Golden:
                        qboV3HostUrl = "https://qbonline.api.vendor.example/";
                        break;
                    case QBOWebEnvironmentType.QA:
                    case QBOWebEnvironmentType.Silver_Develop:
                        qboV3HostUrl = "https://qbonline-qal.api.vendor.example/";
                        break;
                    case QBOWebEnvironmentType.E2E:
                    case QBOWebEnvironmentType.Silver_Master:
                    case QBOWebEnvironmentType.Silver_Release:
                        qboV3HostUrl = "https://qbonline-e2e.api.vendor.example/";
                        break;
                    case QBOWebEnvironmentType.Perf:
                        qboV3HostUrl = "https://qbonline-prf.api.vendor.example/";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // The switch runs first, so an unlisted environment throws even when the setting
                // is present. Only a null setting falls back to the mapped host; an empty setting
                // is returned as it is.
                return QBOV3HostSetting ?? qboV3HostUrl;
            }
        }
	}
}
