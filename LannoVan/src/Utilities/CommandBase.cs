/*
 * Adapts the untyped ICommand interface to a typed parameter. CanExecute and Execute cast their
 * object argument to T and forward it to the abstract hooks, so an argument of another type makes
 * the cast throw.
 */
using System;
using System.Windows.Input;

namespace LannoVan.Utilities
{
    public abstract class CommandBase<T> : ICommand
    {
        protected abstract bool CanExecuteCore(T parameter);

        protected abstract void ExecuteCore(T parameter);

        public bool CanExecute(object parameter) => CanExecuteCore((T)parameter);

        public void Execute(object parameter) => ExecuteCore((T)parameter);

        public abstract event EventHandler CanExecuteChanged;
    }
}
