/*
 * Holds the search box text and publishes a StartSearchEvent carrying the key and a UTC timestamp
 * whenever the text changes. SearchContactsPanel.OnSearch uses that timestamp to discard results
 * from searches that are no longer the latest. The panel also offers clearing and refocusing of
 * the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Autodesk.SmartMonkey.Events;

namespace Autodesk.UserControls
{
    /// <summary>
    /// Interaction logic for SearchPanel.xaml
    /// </summary>
    public partial class SearchPanel : UserControl
    {
        #region Public Properties
        private string _text = string.Empty;
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Assigning the same text publishes nothing, so no duplicate search is started.
                if (value != _text)
                {
                    _text = value;
                    // Each change gets a fresh UTC timestamp, and the results panel keeps only the
                    // search whose timestamp matches the latest one.
                    EventBase<StartSearchEvent, StartSearchEventArgs>.Instance.Publish(new StartSearchEventArgs() { Key = _text, TimeStamp = DateTime.UtcNow });
                }
            }
        }
        #endregion

        public SearchPanel()
        {
            InitializeComponent();
            // Bindings in the markup resolve against this control, for example its Text property.
            this.DataContext = this;
        }

        #region Public Methods
        public void ClearSearchBox()
        {
            this.SearchBox.Clear();
            this.SetFocusForInput();
        }
        #endregion

        #region Internal Methods
        internal void SetFocusForInput()
        {
            this.SearchBox.Focus();
        }
        #endregion
    }
}
