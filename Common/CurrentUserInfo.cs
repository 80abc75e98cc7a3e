using System.Collections.Generic;

namespace Intuit.FenriVex.QBOWinClient.Common
{
    /// <summary>
    /// The signed-in user of the open company, as the page reports it.
    /// </summary>
    public static class CurrentUserInfo
    {
        public static string AuthId { get; set; }
        public static string Id { get; set; }
        public static string AgentId { get; set; }
        public static string RoleType { get; set; }
        public static bool IsAdmin { get; set; }
        public static bool IsMasterAdmin { get; set; }

        /// <summary>
        /// Permission name to level, e.g. accountingPermission to full.
        /// </summary>
        public static Dictionary<string, string> Permissions { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Sets the permission; a name already present takes the new value.
        /// </summary>
        public static void AddPermission(string name, string value)
        {
            Permissions[name] = value;
        }
    }
}
