/*
 * Command "opennewwindows" flips the user's open-in-new-window preference and then publishes an
 * UpdateDBMessage naming that setting, always returning true.
 */
using Intuit.FenriVex.BizLogic.Authentication;
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class UserPreferenceHandler : AbstractQBCommandHandler
    {
        public UserPreferenceHandler()
        {
            this.CommandId = "opennewwindows";
        }

        public override bool Execute()
        {
            // The flip comes before the notice, so a receiver that reads the preference sees the
            // new value.
            UserInfo.OpenInNewWindowPreference = !UserInfo.OpenInNewWindowPreference;
            UpdateDBMessage message = new UpdateDBMessage("OpenInNewWindowPreference");
            MessageProvider.Notify<UpdateDBMessage>(message);
            return true;
        }
    }
}
