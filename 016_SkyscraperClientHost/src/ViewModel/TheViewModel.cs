/*
 * Backs the feature-flag dialog. Editable properties, prefilled with sample values, raise
 * PropertyChanged for binding, and the OK and Cancel commands close the window through
 * CloseAction. Only OK copies the edited values into TheModel, mapping this file's
 * DefaultValueType onto the model's own enum, so the model stays empty after a cancel.
 */
using SkyscraperClientHost.Model;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace SkyscraperClientHost.ViewModel
{
    public enum DefaultValueType
    {
        Enabled,
        Disabled
    }
    public class TheViewModel : INotifyPropertyChanged
    {
        ICommand m_ok;
        ICommand m_cancel;
        private string m_userId;
        private string m_featureName;
        private string m_namespaceName;
        private DefaultValueType m_defaultValue;

        private TheModel m_model;



        /// <summary>
        /// Initial values are assigned through the properties, so each one passes through the same
        /// setter as a user edit.
        /// </summary>
        public TheViewModel()
        {
            m_model = new TheModel();

            var featureName = "urn:adsk.skyscraper:fs.feature:group.all1";
            var userId = "";
            var namespaceName = "urn:adsk.skyscraper.stg1";

            FeatureName = featureName;
            UserId = userId;
            NamespaceName = namespaceName;
            DefaultValue = DefaultValueType.Disabled;
        }

        /// <summary>
        /// The names passed here must match the property names exactly, or bound controls will not
        /// refresh.
        /// </summary>
        void SetPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string UserId
        {
            get { return m_userId; }
            set
            {
                m_userId = value;
                SetPropertyChanged("UserId");
            }
        }
        public string FeatureName
        {
            get { return m_featureName; }
            set
            {
                m_featureName = value;
                SetPropertyChanged("FeatureName");
            }
        }
        public string NamespaceName
        {
            get { return m_namespaceName; }
            set
            {
                m_namespaceName = value;
                SetPropertyChanged("NamespaceName");
            }
        }
        public DefaultValueType DefaultValue
        {
            get { return m_defaultValue; }
            set
            {
                m_defaultValue = value;
                SetPropertyChanged("DefaultValue");
            }
        }
        

        public ICommand OK
        {
            get
            {
                // Created on first access and cached, so bindings always get the same command
                // instance.
                return m_ok ?? (m_ok = new CommandHandler(() => ClickOKAction()));
            }
        }

        public ICommand Cancel
        {
            get
            {
                return m_cancel ?? (m_cancel = new CommandHandler(() => ClickCancelAction()));
            }
        }

        private void ClickOKAction()
        {
            // The two enums are separate types, so the value is mapped by hand; anything other
            // than Disabled becomes Enabled.
            m_model.DefaultValue = this.DefaultValue == DefaultValueType.Disabled ? DefaultValueTypeModel.Disabled : DefaultValueTypeModel.Enabled;
            m_model.FeatureName = this.FeatureName;
            m_model.NamespaceName = this.NamespaceName;
            m_model.UserId = this.UserId;

            // CloseAction must already be set, as TheView does in its constructor, before OK or
            // Cancel is invoked.
            CloseAction();
        }

        private void ClickCancelAction()
        {
            // Closes without touching the model and leaves its FeatureName null, which the
            // feature-flag command treats as a cancel.
            CloseAction();
        }

        public Action CloseAction { get; set; }
        
        public TheModel Model { get { return m_model; } }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Wraps an Action as an ICommand that can always execute.
    /// </summary>
    public class CommandHandler : ICommand
    {
        private Action m_action;

        public CommandHandler(Action action)
        {
            m_action = action;
        }

        /// <summary>
        /// CanExecute never changes, so subscriptions are accepted and ignored and the event is
        /// never raised.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public void Execute(object parameter)
        {
            m_action();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }
    }
}
