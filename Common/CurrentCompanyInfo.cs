namespace Intuit.FenriVex.QBOWinClient.Common
{
    /// <summary>
    /// The SKU of the company open in the browser, as the page reports it.
    /// </summary>
    public static class CurrentCompanyInfo
    {
        public static bool IsSimpleStartSku { get; set; }
        public static bool IsPlusSku { get; set; }
        public static bool IsPayrollSku { get; set; }
        public static bool IsGlobalCompany { get; set; }
        public static bool IsAccountantSku { get; set; }
        public static bool IsBasicSku { get; set; }
        public static bool IsEligibleForDesktopImport { get; set; }
        public static bool IsClassicMigrator { get; set; }
        public static bool IsQBOLiteSku { get; set; }
        public static string SkuName { get; set; }
        public static string SkuMnemonic { get; set; }
        public static int SkuId { get; set; }

        /// <summary>
        /// Set when the browser state must be reset for the next company loaded.
        /// </summary>
        public static bool IsResetNeeded { get; set; }
    }
}
