using System;
using System.Reflection;
using System.Windows.Input;

namespace Intuit.FenriVex.QBOWinClient.Common
{
    /// <summary>
    /// A command that runs a delegate; can execute when it has no predicate or the predicate
    /// says so. Where WPF is loaded, its CanExecute is asked again whenever WPF re-queries
    /// commands (CommandManager.RequerySuggested, reached by reflection so that this library
    /// does not depend on WPF).
    /// </summary>
    public class RelayCommand : ICommand
    {
        private static readonly EventInfo requerySuggested = FindRequerySuggested();

        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (requerySuggested != null)
                {
                    requerySuggested.AddEventHandler(null, value);
                }
            }
            remove
            {
                if (requerySuggested != null)
                {
                    requerySuggested.RemoveEventHandler(null, value);
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        private static EventInfo FindRequerySuggested()
        {
            try
            {
                Type commandManager = Type.GetType("System.Windows.Input.CommandManager, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", false);
                return commandManager != null ? commandManager.GetEvent("RequerySuggested") : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
