/*
 * Code-behind for the feature-flag dialog: it creates TheViewModel as the data context and gives
 * it a CloseAction that closes this window, so the view model's OK and Cancel commands can end the
 * dialog.
 */
using SkyscraperClientHost.Model;
using SkyscraperClientHost.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SkyscraperClientHost.View
{
    /// <summary>
    /// Interaction logic for TheView.xaml
    /// </summary>
    public partial class TheView : Window
    {
        TheViewModel m_viewModel;
        public TheView()
        {
            InitializeComponent();

            m_viewModel = new TheViewModel();
            this.DataContext = m_viewModel;

            if (m_viewModel.CloseAction == null)
            {
                m_viewModel.CloseAction = new Action(() => this.Close());
            }
        }

        public TheModel Model { get { return m_viewModel.Model; } }
    }
}
