/*
 * An Expander whose first header can be renamed in place. On Loaded, the template's
 * tbEditingCategoryName TextBox is wired so that focus loss or Enter commits the name and Escape
 * cancels it. EnableEdit, also reachable through the textChangeMethod delegate, shows that box
 * seeded with the tblockFirstHeader text. A commit checks the name against the current user's
 * category-editing state. Invalid input is replaced by a default name and rolled back, and the
 * OnFirstHeaderTextChanged callback then decides whether the new name becomes the remembered
 * original. A double-click on the template's header is re-raised as the bubbling HeaderDoubleClick
 * routed event.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.Utility;
using Autodesk.SmartMonkey.DB;

namespace Autodesk.UserControls
{
    public class MonkeyListExpander : Expander
    {
        #region Fields
        public readonly static DependencyProperty FirstHeaderProperty = DependencyProperty.Register(@"FirstHeader", typeof(string), typeof(MonkeyListExpander), new UIPropertyMetadata("FirstHeader"));
        public readonly static DependencyProperty SecondHeaderProperty = DependencyProperty.Register(@"SecondHeader", typeof(string), typeof(MonkeyListExpander), new UIPropertyMetadata("SecondHeader"));
        /// <summary>
        /// Registered without metadata, so its default is false.
        /// </summary>
        public readonly static DependencyProperty IsEditingFirstHeaderProperty = DependencyProperty.Register(@"IsEditingFirstHeader", typeof(bool), typeof(MonkeyListExpander));
        public readonly static DependencyProperty IsHighlightedProperty = DependencyProperty.Register(@"IsHighlighted", typeof(bool), typeof(MonkeyListExpander), new FrameworkPropertyMetadata(false));
        public static readonly RoutedEvent HeaderDoubleClickEvent = EventManager.RegisterRoutedEvent("HeaderDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MonkeyListExpander));
        /// <summary>
        /// The name shown before an edit. Escape restores it, and it is passed as the old name to
        /// OnFirstHeaderTextChanged.
        /// </summary>
        private string m_originalText = @"";
        /// <summary>
        /// True while targetBox_TextChanged is running, so any nested call made in the meantime
        /// returns at once instead of validating twice.
        /// </summary>
        private bool m_bWaitingCategoryNameChange;

        public delegate void EnableTextChangeDel(MonkeyListExpander mkExpander);
        /// <summary>
        /// Set to EnableEdit by the constructor, so invoking it on an expander starts editing that
        /// expander's header.
        /// </summary>
        public EnableTextChangeDel textChangeMethod;
        public delegate bool OnFirstHeaderTextChangedDel(string origianlName, string categoryName);
        /// <summary>
        /// Receives the original name and the new name and returns whether the new name was saved.
        /// Only a true result updates m_originalText.
        /// </summary>
        public OnFirstHeaderTextChangedDel OnFirstHeaderTextChanged;
        #endregion

        #region CTOR

        public MonkeyListExpander()
        {
            textChangeMethod = EnableEdit;
            // The editing TextBox exists only once the template is applied, so its handlers are
            // hooked on Loaded rather than here.
            this.Loaded += new RoutedEventHandler(MonkeyListExpander_Loaded);
        }

        #endregion
        #region public methods
        public override void OnApplyTemplate()
        {
            // Double-clicks are forwarded only when the template part named "Header" is a
            // UserControl; any other element type is ignored.
            DependencyObject borderHeader = GetTemplateChild(@"Header");

            if (borderHeader != null)
            {
                UserControl ucHeader = borderHeader as UserControl;
                if (ucHeader != null)
                {
                    ucHeader.MouseDoubleClick += new MouseButtonEventHandler(RaiseHeaderDoubleClickEvent);
                }
            }

            base.OnApplyTemplate();
        }

        public string OriginalText
        {
            get
            {
                return m_originalText;
            }

            set
            {
                m_originalText = value;
            }
        }

        public void EnableEdit(MonkeyListExpander mkExpander)
        {
            // FindName looks up the parts inside this expander's applied template. If either part
            // is missing, nothing is made visible.
            object tbCategoryName = mkExpander.Template.FindName("tblockFirstHeader", mkExpander);
            TextBlock tbCategoryNameTextBlock = tbCategoryName as TextBlock;
            object tbEditingCategoryName = mkExpander.Template.FindName("tbEditingCategoryName", mkExpander);
            TextBox tbEditingCategoryNameTextBox = tbEditingCategoryName as TextBox;
            if (tbCategoryNameTextBlock != null && tbEditingCategoryNameTextBox != null)
            {
                tbEditingCategoryNameTextBox.Visibility = System.Windows.Visibility.Visible;
                // The current display text is remembered before editing, so Escape or a rejected
                // save can go back to it.
                m_originalText = tbCategoryNameTextBlock.Text;
                tbEditingCategoryNameTextBox.Text = m_originalText;
                tbEditingCategoryNameTextBox.Focus();
                tbEditingCategoryNameTextBox.SelectAll();
            }
        }
        #endregion

        #region public properties
        [Localizability(LocalizationCategory.Text)]
        [Category("Common Properties")]
        [DefaultValue("First Header")]
        public string FirstHeader
        {
            get
            {
                return (string)GetValue(FirstHeaderProperty);
            }

            set
            {
                SetValue(FirstHeaderProperty, value);
            }
        }

        [Localizability(LocalizationCategory.Text)]
        [Category("Common Properties")]
        [DefaultValue("Second Header")]
        public string SecondHeader
        {
            get
            {
                return (string)GetValue(SecondHeaderProperty);
            }

            set
            {
                SetValue(SecondHeaderProperty, value);
            }
        }

        [Localizability(LocalizationCategory.None)]
        [Category("Common Properties")]
        [DefaultValue(false)]
        public bool IsEditingFirstHeader
        {
            get
            {
                return (bool)GetValue(IsEditingFirstHeaderProperty);
            }

            set
            {
                SetValue(IsEditingFirstHeaderProperty, value);
            }
        }

        [Category("Common Properties")]
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }
        #endregion
        #region private methods
        /// <summary>
        /// Losing focus is treated as a commit.
        /// </summary>
        void targetBox_LostFocus(object sender, RoutedEventArgs e)
        {
            targetBox_TextChanged(sender);
        }

        void targetBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox targetBox = sender as TextBox;

            if (targetBox == null) return;
            // Enter does not commit directly: moving focus away raises LostFocus, and that handler
            // performs the commit.
            if (e.Key == System.Windows.Input.Key.Return)
                targetBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.targetBox_TextChangeCancelled(targetBox);
            }
        }

        /// <summary>
        /// Cancelling only hides the box and restores the text. The OnFirstHeaderTextChanged
        /// callback is not called.
        /// </summary>
        private void targetBox_TextChangeCancelled(TextBox targetBox)
        {
            targetBox.Visibility = System.Windows.Visibility.Hidden;
            targetBox.Text = m_originalText;
        }

        void targetBox_TextChanged(object sender)
        {
            if (m_bWaitingCategoryNameChange)
            {
                return;
            }
            // The first lambda sets the guard flag and the second clears it, and the using block
            // scopes them around the body.
            using (new BeforeAndAfterBlock(() => m_bWaitingCategoryNameChange = true, () => m_bWaitingCategoryNameChange = false))
            {

                bool inputValid = true;
                TextBox targetBox = sender as TextBox;

                if (targetBox != null)
                {
                    // The commit goes ahead only when the box is bound to a CategoryDecorator that
                    // is the current user's first category being edited. Otherwise the method
                    // returns with the box unchanged.
                    if (targetBox.DataContext == null) return;
                    if (!(targetBox.DataContext is CategoryDecorator)) return;
                    if (!CategoryEditingManager.IsEditingCategory(UserService.GetCurrentUserId())) return;
                    if ((targetBox.DataContext as CategoryDecorator).CategoryId !=
                        CategoryEditingManager.GetFirstEditingCategory(UserService.GetCurrentUserId()).CategoryId)
                    {
                        return;
                    }
                    // The three checks run independently, so a single input can produce more than
                    // one error message.
                    if (string.IsNullOrWhiteSpace(targetBox.Text))
                    {
                        SmartMonkeyMessageBox.ShowErrorMessage(Autodesk.SmartMonkey.Resources.Resources.CategoryNameEmptyMessage, this);
                        inputValid = false;
                    }

                    if (CommonUtilities.IsContainInvalidCharacters(targetBox.Text))
                    {
                        SmartMonkeyMessageBox.ShowErrorMessage(Autodesk.SmartMonkey.Resources.Resources.CategoryContainsInvalidCharacters + (@" ") + targetBox.Text, this);
                        inputValid = false;
                    }

                    if (CategoryEditingManager.IsCategoryExist(UserService.GetCurrentUserId(), targetBox.Text))
                    {
                        SmartMonkeyMessageBox.ShowErrorMessage(Autodesk.SmartMonkey.Resources.Resources.CategoryNameExistedMessage, this);
                        inputValid = false;
                    }

                    // The box is hidden whether or not the input passed.
                    targetBox.Visibility = System.Windows.Visibility.Hidden;

                    if (!inputValid)
                    {
                        // Invalid input is swapped for the default category name and the change is
                        // rolled back. The callback below still runs, with that default name.
                        targetBox.Text = CategoryEditingManager.GetEditingDefaultCategoryName(UserService.GetCurrentUserId());
                        CategoryEditingManager.RollbackChange(UserService.GetCurrentUserId());
                    }

                    if (OnFirstHeaderTextChanged != null)
                    {
                        string categoryName = targetBox.Text;
                        // Example: original "Work", typed "Home". A true result makes "Home" the
                        // new original, while false keeps "Work".
                        bool bHeaderTextSaved = OnFirstHeaderTextChanged(this.OriginalText, categoryName);
                        if (bHeaderTextSaved)
                        {
                            m_originalText = categoryName;
                        }
                    }
                }
            }
        }

        #region Template Event
        private void MonkeyListExpander_Loaded(object sender, RoutedEventArgs e)
        {
            MonkeyListExpander mkExpander = sender as MonkeyListExpander;

            if (mkExpander == null) return;

            // Makes the template's named parts available to FindName before the editing box is
            // looked up.
            mkExpander.Template.LoadContent();
            object tbCategoryName = mkExpander.Template.FindName("tbEditingCategoryName", mkExpander);
            TextBox tbCategoryNameTextBox = tbCategoryName as TextBox;
            if (tbCategoryNameTextBox != null)
            {
                // Seeds the original text from the box and gives it focus with all text selected,
                // so typing replaces the whole name.
                m_originalText = tbCategoryNameTextBox.Text;
                tbCategoryNameTextBox.Focus();
                tbCategoryNameTextBox.SelectAll();
                // added for focus loss
                tbCategoryNameTextBox.LostFocus += new RoutedEventHandler(targetBox_LostFocus);
                tbCategoryNameTextBox.PreviewKeyDown += new KeyEventHandler(targetBox_PreviewKeyDown);
            }

        }
        #endregion // Template Event

        #region Events
        /// <summary>
        /// Despite its name, this event adds and removes handlers for HeaderDoubleClickEvent.
        /// </summary>
        public event RoutedEventHandler HeaderLeftMouseUp
        {
            add { AddHandler(HeaderDoubleClickEvent, value); }
            remove { RemoveHandler(HeaderDoubleClickEvent, value); }
        }
        private void RaiseHeaderDoubleClickEvent(object sender, MouseButtonEventArgs arg)
        {
            // The event source is the expander itself, so handlers see the expander rather than
            // the inner header control.
            RaiseEvent(new RoutedEventArgs(HeaderDoubleClickEvent, this));
        }
        #endregion

        #endregion // private methods
    }
}
