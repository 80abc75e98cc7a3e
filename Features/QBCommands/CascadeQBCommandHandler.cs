/*
 * Registers the cascade command id; its Execute does nothing and always reports success.
 */
namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class CascadeQBCommandHandler : AbstractQBCommandHandler
    {
        public CascadeQBCommandHandler()
        {
            CommandId = "cascade";
        }
        public override bool Execute()
        {
            return true;
        }
    }

}
