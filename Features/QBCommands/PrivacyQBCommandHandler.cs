/*
 * Opens the privacy page in the external browser through UtilityMethods; no message provider is
 * used, and the command always reports success.
 */
using Intuit.FenriVex.QBOWinClient.Common.Utility;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class PrivacyQBCommandHandler : AbstractQBCommandHandler
    {
        public PrivacyQBCommandHandler()
        {
            CommandId = "privacy";
        }
        public override bool Execute()
        {
            UtilityMethods.OpenUrlInExternalBrowser("https://security.vendor.example/privacy/");
            return true;
        }
    }
}
