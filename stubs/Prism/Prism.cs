// Stand-in for Prism 4 (Microsoft.Practices.Prism, not served): NotificationObject (RaisePropertyChanged by
// name and by expression), DelegateCommand and DelegateCommand<T>; only what the chat panel calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.ViewModel
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // A lambda that is not a member access throws InvalidCastException in this stub; Prism
            // checks the expression and throws ArgumentException.
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;
        private readonly Func<T, bool> m_canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            m_execute = execute ?? throw new ArgumentNullException(nameof(execute));
            m_canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter)
        {
            return m_canExecute == null || m_canExecute(parameter);
        }

        public void Execute(T parameter)
        {
            m_execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter)
        {
            // A parameter that is not a T becomes default(T) in this stub; Prism casts it and
            // throws.
            return CanExecute(parameter is T ? (T)parameter : default(T));
        }

        void ICommand.Execute(object parameter)
        {
            Execute(parameter is T ? (T)parameter : default(T));
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : base(o => execute(), canExecute == null ? (Func<object, bool>)null : o => canExecute())
        {
        }
    }
}
