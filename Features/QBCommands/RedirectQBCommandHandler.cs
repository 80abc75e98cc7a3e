/*
 * Handles a command id that maps to a configured redirect: it builds the full URL from the
 * menu-item entry and asks for a child window showing it. QBCommandManager creates a fresh
 * instance on each call, so it is never registered.
 */
using System;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
using Intuit.FenriVex.QBOWinClient.Common.Messages;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class RedirectQBCommandHandler : AbstractQBCommandHandler
    {
        private IMessageProvider msgProvider;

        public IMessageProvider MsgProvider
        {
            get { return msgProvider; }
            set { msgProvider = value; }
        }

        public RedirectQBCommandHandler(string actionId)
        {
            CommandId = actionId;
            // Because these instances bypass the factory, the provider comes from the static
            // QBContainer, which must be set before any command runs.
            MsgProvider = QBContainer._container.Resolve<IMessageProvider>(); 
        }
        public override bool Execute()
        {
            if (QBCommandUtils.IsRedirectQBCommand(CommandId))
            {
                ShowSpecificQBOPageExecuted(CommandId);
                return true;
            }
            return false;
        }
        private void ShowSpecificQBOPageExecuted(object obj)
        {
            string actionId = obj.ToString();
            string theUrl = QBCommandUtils.GetRedirectUrl(actionId);
            NotifyChildWindowMessage(theUrl);

        }

        private void NotifyChildWindowMessage(string theUrl)
        {
            var messageObj = new ShowChildWindowMessage();
            messageObj.Message = theUrl;

            // The entry is known to exist here because Execute checked IsRedirectQBCommand first.
            if (QBCommandCentral.Instance.DictQBMenuItemCommands[CommandId].AutoRefreshRequired.Equals("1"))
                messageObj.isReportDetachedWindow = true;

            MsgProvider.Notify<ShowChildWindowMessage>(messageObj); 
        }
    }
}
