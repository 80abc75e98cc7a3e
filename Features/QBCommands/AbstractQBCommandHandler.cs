using System;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    /// <summary>
    /// Base for every native command handler. Subclasses set CommandId in their constructor and
    /// override Execute(); the base Execute() throws, so a handler without an override fails when
    /// run.
    /// </summary>
    public class AbstractQBCommandHandler : IQBCommandHandler
    {
        private string _CommandId;
        private IMessageProvider messageProvider;
        public string CommandId
        {
            get { return _CommandId; }
            set
            {
                _CommandId = value;
            }
        }
        public virtual bool Execute()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Default ignores the argument and runs Execute(); only handlers that need the command
        /// parameter override this.
        /// </summary>
        public virtual bool Execute(object obj)
        {
            return Execute();
        }

        /// <summary>
        /// Adds this handler to the shared command dictionary under CommandId. Registering the same
        /// id twice throws, so check IsQBCommandRegistered first.
        /// </summary>
        public void RegisterQBCommand()
        {
            QBCommandManager.Instance.Register(CommandId, this);
        }
        /// <summary>
        /// If window command is already registered, dont register again
        /// </summary>
        public bool IsQBCommandRegistered(string commandId)
        {
            if (QBCommandCentral.Instance.DictQBNativeCommands.ContainsKey(commandId))
                return true;
            return false;
        }
        /// <summary>
        /// Message Provider to use for commands that requires messaging between internal components of the program.
        /// </summary>
        public IMessageProvider MessageProvider
        {
            get { return messageProvider; }
            set { messageProvider = value; }
        }



    }
}
