/*
 * Command "snaptotheright": on Execute it publishes a BrowserProcessMessage with the same name
 * through MessageProvider and always reports success, without waiting for or checking any
 * receiver.
 */
using System.Windows;
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class SnapToRightQBCommandHandler : AbstractQBCommandHandler
    {
        public SnapToRightQBCommandHandler()
        {
            this.CommandId = "snaptotheright";
        }

        public override bool Execute()
        {
            BrowserProcessMessage message = new BrowserProcessMessage();
            message.MessageName = "snaptotheright";
            MessageProvider.Notify<BrowserProcessMessage>(message);
            return true;
        }
    }
}
