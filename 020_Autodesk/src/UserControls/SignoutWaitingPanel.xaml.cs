/*
 * Code-behind for a user control whose only logic is loading its XAML-defined content in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Autodesk.UserControls
{
    /// <summary>
    /// Interaction logic for SignoutWaitingPanel.xaml
    /// </summary>
    public partial class SignoutWaitingPanel : UserControl
    {
        public SignoutWaitingPanel()
        {
            InitializeComponent();
        }
    }
}
