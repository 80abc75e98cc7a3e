using System.Collections.Generic;

namespace Intuit.FenriVex.QBOWinClient.Common
{
    /// <summary>
    /// The UI strings of the current locale by key, filled by LocalizationManager.
    /// </summary>
    public static class LocaleResources
    {
        public static Dictionary<string, string> Strings { get; } = new Dictionary<string, string>();
    }
}
