/*
 * Adapts the untyped ICommand interface to a typed one. Subclasses implement CanExecuteCore and
 * ExecuteCore for T, and the public methods cast the incoming object to T before calling them.
 */
using System;
using System.Windows.Input;

namespace LannoVan.Core.Utilities
{
    public abstract class CommandBase<T> : ICommand
    {
        public abstract event EventHandler CanExecuteChanged;

        protected abstract bool CanExecuteCore(T parameter);
        protected abstract void ExecuteCore(T parameter);

        /// <summary>
        /// The cast fails when the parameter is not a T, and it also fails on null when T is a
        /// non-nullable value type.
        /// </summary>
        public bool CanExecute(object parameter) => CanExecuteCore((T)parameter);

        public void Execute(object parameter) => ExecuteCore((T)parameter);
    }
}
