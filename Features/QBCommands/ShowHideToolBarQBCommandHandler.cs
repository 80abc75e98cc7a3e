/*
 * Registers the showhidetoolbar command id; Execute takes no action and always reports success.
 */
namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class ShowHideToolBarQBCommandHandler : AbstractQBCommandHandler
    {
        public ShowHideToolBarQBCommandHandler()
        {
            CommandId = "showhidetoolbar";
        }
        public override bool Execute()
        {
            return true;
        }
    }


}
