// Stand-in for Prism's commands (Prism is not served): an ICommand that runs a delegate, asks an optional
// can-execute delegate, and tells its bound controls to ask again when RaiseCanExecuteChanged is called.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => this.CanExecuteCore(parameter);

        public void Execute(object parameter) => this.ExecuteCore(parameter);

        public void RaiseCanExecuteChanged() => this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        protected abstract bool CanExecuteCore(object parameter);

        protected abstract void ExecuteCore(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        protected override bool CanExecuteCore(object parameter) => true;

        protected override void ExecuteCore(object parameter) => this.executeMethod();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, _ => true)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            this.executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            this.canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        protected override bool CanExecuteCore(object parameter) => this.canExecuteMethod(Cast(parameter));

        protected override void ExecuteCore(object parameter) => this.executeMethod(Cast(parameter));

        // A null parameter becomes the type's default value, so value-type commands can be bound without one.
        private static T Cast(object parameter) => parameter == null ? default : (T)parameter;
    }
}
