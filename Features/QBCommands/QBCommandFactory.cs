/*
 * Creates one instance of each native handler by reflection and registers it: each enum name is
 * turned into a type name in this namespace, instantiated, added to QBCommandCentral through
 * RegisterQBCommand, then given the shared message provider.
 */
using System;
using Intuit.FenriVex.QBOWinClient.Features.QBNotification;
namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public sealed class QBCommandFactory
    {
        /// <summary>
        /// Each member name must equal a handler class name in this namespace that has a public
        /// parameterless constructor; the order sets registration order, so with duplicate command
        /// ids the earlier member wins.
        /// </summary>
        private enum QBCommands
        {
            /* QBWindow commands */
            AboutFenriVexQBCommandHandler,
            AppFaqQBCommandHandler,
            CascadeQBCommandHandler,
            CustomizeToolBarQBCommandHandler,
            EnterFullScreenModeQBCommandHandler,
            FavoriteThisPageQBCommandHandler,
            ManageFavoritesQBCommandHandler,
            MinimizeQBCommandHandler,
            MaximizeQBCommandHandler,
            SnapToLeftQBCommandHandler,
            SnapToRightQBCommandHandler,
            QuitFenrivexQBCommandHandler,
            SendFeedbackQBCommandHandler,
            ShowHideToolBarQBCommandHandler,
            SignOutQBCommandHandler,
            UsingMultipleWindowsQBCommandHandler,
            ZoomResetQBCommandHandler,
            ZoomInQBCommandHandler,
            ZoomOutQBCommandHandler,
            HelpQBCommandHandler,
            /* QBOCommands*/
            CreateCustomerQBCommandHandler,
            CreateVendorQBCommandHandler,
            CreateEmployeeQBCommandHandler,
            RefreshQBCommandHandler,
            SaveAndNewQBCommandHandler,
            SaveAndCloseQBCommandHandler,
            SaveAndSendQBCommandHandler,
            PrintQBCommandHandler,
            /*Help Menu Commands*/
            PrivacyQBCommandHandler,
            HelpKeyBoardShortcutsCommandHandler,
            MenuRequestToBrowserCommandHandler,
            UserPreferenceHandler,
            ClearCacheQBCommandHandler
        }
        private QBCommandFactory()
        { }

        public static void RegisterNativeQBCommands(IMessageProvider messageProvider)
        {

            string baseNameSpaceOfNativeQBCommands = "Intuit.FenriVex.QBOWinClient.Features.QBCommands.";
            AbstractQBCommandHandler qbCommandHandler;
            Type type;
            foreach (QBCommands aQBCommand in Enum.GetValues(typeof(QBCommands)))
            {
                // Type.GetType with a name that is not assembly-qualified looks only in the
                // calling assembly and mscorlib; an unmatched name yields null, CreateInstance
                // then throws, and the remaining registrations do not happen.
                type = Type.GetType(baseNameSpaceOfNativeQBCommands + aQBCommand);
                qbCommandHandler = (AbstractQBCommandHandler)Activator.CreateInstance(type);

                // Skipping already-registered ids avoids the duplicate-key exception from
                // Dictionary.Add, and a skipped instance is discarded without a provider. Setting
                // the provider after registering still works because the dictionary holds this
                // same object.
                if (!qbCommandHandler.IsQBCommandRegistered(qbCommandHandler.CommandId))
                {
                    qbCommandHandler.RegisterQBCommand();
                    qbCommandHandler.MessageProvider = messageProvider;
                }
            }

        }




    }
}
