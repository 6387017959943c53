using System;
using System.Windows.Input;

namespace Autodesk.SmartMonkey.Commands
{
    /// <summary>
    /// This smart command can auto evaluate itself.
    /// </summary>
    public class AutoCanExecuteCommandWrapper : ICommand
    {
        /// <summary>
        /// Only handlers added through CanExecuteChanged land here, so RaiseCanExecuteChanged
        /// reaches the same subscribers that CommandManager.RequerySuggested already calls.
        /// </summary>
        private EventHandler _internalCanExecuteChanged;

        /// <summary>
        /// internal wrapped command instance.
        /// </summary>
        public ICommand WrappedCommand { get; private set; }

        /// <summary>
        /// Initialize an auto re-calculate command warpper.
        /// </summary>
        /// <param name="wrappedCommand"></param>
        public AutoCanExecuteCommandWrapper(ICommand wrappedCommand)
        {
            // The wrapper forwards every call, so a null command is refused here rather than
            // failing later in Execute or CanExecute.
            if (wrappedCommand == null)
            {
                throw new ArgumentNullException("WrappedCommand is null");
            }

            WrappedCommand = wrappedCommand;
        }

        /// <summary>
        /// Overridden ICommand.Execute(Object) to execute the wrapped command.
        /// </summary>
        /// <param name="parameter">Data used by the command.</param>
        public void Execute(object parameter)
        {
            WrappedCommand.Execute(parameter);
        }

        /// <summary>
        /// Overridden ICommand.CanExecute(Object) to determines whether
        /// the wrapped command can run in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command.</param>
        public bool CanExecute(object parameter)
        {
            return WrappedCommand.CanExecute(parameter);
        }

        /// <summary>
        /// Occurs whenever the intenral RequerySuggested event get raised.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Every subscriber is added to both the global requery event and the private list,
                // so it also hears each WPF requery pass.
                CommandManager.RequerySuggested += value;
                _internalCanExecuteChanged += value;
            }

            remove
            {
                // Remove from both lists the same way they were added, so a detached handler gets
                // no further calls from either source.
                CommandManager.RequerySuggested -= value;
                _internalCanExecuteChanged -= value;
            }
        }

        /// <summary>
        /// Implements the logic to raise the DelegateCommand.CanExecuteChanged event.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        /// <summary>
        /// Protected virtual method to raise the CanExecuteChanged event.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            // Copy to a local first, so a handler removed on another thread between the check and
            // the call cannot cause a null call.
            var handle = _internalCanExecuteChanged;
            if (handle != null)
            {
                handle.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
