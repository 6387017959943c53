/*
 * A TextBlock that shows a tip briefly. Each time Text changes to a non-empty value it starts the
 * SlideInAndOutAnimation storyboard resource, and OnAnimationCompleted clears the text afterwards.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.ComponentModel;

namespace Autodesk.UserControls
{
    public partial class TipInfoBar : TextBlock
    {
        public TipInfoBar()
        {
            // Intialize component
            InitializeComponent();

            // Use reflection to add value changed method to Text
            DependencyPropertyDescriptor textBoxFormattingDescriptor = DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(TextBlock));
            // The value-changed callback is registered for this instance only, and it runs on
            // every Text change, including the clear made after the animation.
            textBoxFormattingDescriptor.AddValueChanged(this, delegate
            {
                // The clear made when the animation ends also raises this callback, and the empty
                // check stops it from restarting the animation.
                if (!string.IsNullOrEmpty(this.Text))
                {
                    // FindResource throws if no resource has this key. The "as" only guards
                    // against a resource of another type.
                    Storyboard storyboard = this.FindResource("SlideInAndOutAnimation") as Storyboard;
                    if (storyboard != null)
                    {
                        storyboard.Begin(this);
                    }
                }                
            });
        }

        /// <summary>
        /// OnAnimationCompleted, set text to empty
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAnimationCompleted(object sender, EventArgs e)
        {
            // Clearing resets the bar, so the next non-empty tip counts as a change and animates
            // again.
            this.Text = string.Empty;
        }
    }
}
