/*
 * Contract for a command: two Execute forms that return success, plus RegisterQBCommand.
 */
namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public interface IQBCommandHandler
    {
        bool Execute();
        bool Execute(object obj);
        void RegisterQBCommand();
    }
}
