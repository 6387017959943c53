/*
 * Code-behind for a TextBox subclass whose content and appearance come entirely from its XAML. The
 * constructor only loads that markup.
 */
using System.Windows.Controls;
using Autodesk.SmartMonkey;
using Autodesk.SmartMonkey.Resources;

namespace Autodesk.UserControls
{
    public partial class ValidateInput : TextBox
    {
        public ValidateInput()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
