/*
 * A button that widens itself by SlideWidth when clicked, then waits for a signal before narrowing
 * back. A click sets a busy flag and starts a half-second Width animation outward. Setting
 * IsSlideInReady to true afterwards starts a DispatcherTimer of Duration seconds. Its tick runs
 * the inward animation, whose completion clears the busy flag so the next click is accepted.
 * SlideStep and four bubbling routed events report each stage in order: OnSlideOut, AfterSlideOut,
 * OnSlideIn, AfterSlideIn.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Autodesk.UserControls
{
    /// <summary>
    /// Interaction logic for SlideButton.xaml
    /// </summary>
    public partial class SlideButton : Button
    {
        #region Consts

        /// <summary>
        /// Seconds each Width animation lasts, shared by slide-out and slide-in.
        /// </summary>
        private const double m_slideTime = 0.5;
        /// <summary>
        /// Default for Duration, in seconds: the wait between the slide-in signal and the slide-in
        /// animation.
        /// </summary>
        private const double m_defaultDurationTime = 1;

        #endregion  // Consts

        #region Public members

        public static readonly DependencyProperty IsSlideInReadyProperty =
            DependencyProperty.Register("IsSlideInReady", typeof(bool), typeof(SlideButton), 
            new PropertyMetadata(false, (o, e) =>
                {
                // Start timer when ready to slide in
                    SlideButton button = o as SlideButton;
                    // WPF calls this only when the effective value changes, so a value left true
                    // from an earlier cycle must go back to false before setting it true can start
                    // the timer again.
                    if (button == null) return;
                    // While sliding is disabled, the signal is dropped and no timer starts.
                    if (!button.IsSlideEnabled) return;

                    // Only a change to true starts the timer; a change to false does not stop a
                    // timer that is already running.
                    bool newValue = (bool)e.NewValue;
                    if (newValue)
                    {
                        button.StartDurationTimer();
                    }
                }));

        /// <summary>
        /// Read each time StartDurationTimer runs, so a change takes effect on the next cycle.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(double), typeof(SlideButton),
            new PropertyMetadata(m_defaultDurationTime));

        /// <summary>
        /// Amount added to Width on slide-out and removed on slide-in; defaults to 20.
        /// </summary>
        public static readonly DependencyProperty SlideWidthProperty =
            DependencyProperty.Register("SlideWidth", typeof(double), typeof(SlideButton), 
            new PropertyMetadata((double)20));

        /// <summary>
        /// The property indicate the current slide step  (Undefined/BeginSlideOut / SlidedOut/ BegingSlideIn / SlidedIn)
        /// </summary>
        public static readonly DependencyProperty SlideStepProperty =
            DependencyProperty.Register("SlideStep", typeof(SlideStep), typeof(SlideButton),
            new PropertyMetadata(SlideStep.Undefined));

        /// <summary>
        /// Gates both clicks and the slide-in signal; a cycle already under way is not stopped when
        /// this turns false.
        /// </summary>
        public static readonly DependencyProperty IsSlideEnabledProperty =
            DependencyProperty.Register("IsSlideEnabled", typeof(bool), typeof(SlideButton), new PropertyMetadata(true));

        public static readonly RoutedEvent OnSlideOutEvent =
            EventManager.RegisterRoutedEvent("OnSlideOut", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SlideButton));

        public static readonly RoutedEvent OnSlideInEvent =
            EventManager.RegisterRoutedEvent("OnSlideIn", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SlideButton));

        public static readonly RoutedEvent AfterSlideOutEvent =
            EventManager.RegisterRoutedEvent("AfterSlideOut", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SlideButton));

        public static readonly RoutedEvent AfterSlideInEvent =
            EventManager.RegisterRoutedEvent("AfterSlideIn", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SlideButton));

        #endregion  // Public members

        #region Constructor & finalizer

        public SlideButton()
        {
            InitializeComponent();

            // Clicking is the only way a slide cycle begins.
            this.Click += new RoutedEventHandler(SlideButton_Click);

            // The interval is read from Duration again each time the timer starts.
            m_durationTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(Duration)
            };
            // The constructor wires the tick handler once; StartDurationTimer and
            // StopDurationTimer only restart and halt the timer.
            m_durationTimer.Tick += new EventHandler(m_durationTimer_Tick);
        }

        ~SlideButton()
        {
            StopDurationTimer();
            m_durationTimer = null;
        }

        #endregion  // Constructor & finalizer

        #region Event handlers

        void SlideButton_Click(object sender, RoutedEventArgs e)
        {
            // m_isProcessingAnimation stays true from the click until slide-in completes, so
            // clicks during a cycle are ignored rather than stacking animations.
            if (m_isProcessingAnimation || !IsSlideEnabled) return;

            m_isProcessingAnimation = true;

            StartSlideOut();
        }

        private void m_durationTimer_Tick(object sender, EventArgs e)
        {
            // DispatcherTimer repeats until stopped, so it is stopped first to make the tick run
            // once per cycle.
            StopDurationTimer();

            // The BegingSlideIn step is set here rather than in StartSlideIn.
            SlideStep = SlideStep.BegingSlideIn;
            StartSlideIn();
        }

        #endregion  // Event handlers

        #region Slide-out
        
        private void StartSlideOut()
        {
            SlideStep = SlideStep.BeginSlideOut;
            RaiseRoutedEvent(OnSlideOutEvent);

            // Do animation
            DoubleAnimation slideOutAnimation = new DoubleAnimation
            {
                Duration = new Duration(TimeSpan.FromSeconds(m_slideTime)),
                FillBehavior = FillBehavior.HoldEnd
            };
            slideOutAnimation.Completed += new EventHandler(m_slideOutAnimation_Completed);

            // Set slide animation target
            Storyboard storyBoard = new Storyboard();
            storyBoard.Children.Add(slideOutAnimation);
            // The target is the XAML element named SMkSlideButton, resolved in this control's
            // namescope because Begin is given this.
            Storyboard.SetTargetName(slideOutAnimation, this.SMkSlideButton.Name);
            Storyboard.SetTargetProperty(slideOutAnimation, new PropertyPath(WidthProperty));
            // Example: with Width 100 and SlideWidth 20 the animation runs from 100 to 120.
            slideOutAnimation.From = Width;
            slideOutAnimation.To = Width + SlideWidth;
            

            // Begin slide-out animation
            storyBoard.Begin(this);
        }

        private void m_slideOutAnimation_Completed(object sender, EventArgs e)
        {
            SlideStep = SlideStep.SlidedOut;
            RaiseRoutedEvent(AfterSlideOutEvent);
        }

        private void StartDurationTimer()
        {
            // Interval is refreshed from Duration here; with Duration 1 the tick fires one second
            // after the signal.
            m_durationTimer.Interval = TimeSpan.FromSeconds(Duration);
            m_durationTimer.Start();
        }

        #endregion  // Slide-out

        #region Slide-in

        private void StopDurationTimer()
        {
            m_durationTimer.Stop();
        }
        
        private void StartSlideIn()
        {
            RaiseRoutedEvent(OnSlideInEvent);

            // Do the animation
            DoubleAnimation slideInAnimation = new DoubleAnimation
            {
                Duration = new Duration(TimeSpan.FromSeconds(m_slideTime)),
                FillBehavior = FillBehavior.HoldEnd
            };
            slideInAnimation.Completed += new EventHandler(m_slideInAnimation_Completed);

            // Set slide animation target
            Storyboard storyBoard = new Storyboard();
            storyBoard.Children.Add(slideInAnimation);
            Storyboard.SetTargetName(slideInAnimation, this.SMkSlideButton.Name);
            Storyboard.SetTargetProperty(slideInAnimation, new PropertyPath(WidthProperty));
            // HoldEnd keeps the slide-out end value in effect, so Width reads the animated value:
            // continuing the example, this runs from 120 back to 100.
            slideInAnimation.From = Width;
            slideInAnimation.To = Width - SlideWidth;
            
            // Begin slide-in animation
            storyBoard.Begin(this);
        }

        private void m_slideInAnimation_Completed(object sender, EventArgs e)
        {
            // AfterSlideIn is raised while SlideStep is still BegingSlideIn and while clicks are
            // still blocked.
            RaiseRoutedEvent(AfterSlideInEvent);

            SlideStep = SlideStep.SlidedIn;

            // Restore button
            m_isProcessingAnimation = false;
        }
        #endregion  // Slide-in

        #region Privates

        /// <summary>
        /// Raises the given event from this button so it bubbles up through parent elements.
        /// </summary>
        private void RaiseRoutedEvent(RoutedEvent routedEvent)
        {
            RoutedEventArgs args = new RoutedEventArgs(routedEvent);
            this.RaiseEvent(args);
        }

        #endregion  // Privates

        #region Public properties

        public bool IsSlideInReady
        {
            get { return (bool)GetValue(IsSlideInReadyProperty); }
            set { SetValue(IsSlideInReadyProperty, value); }
        }

        public double Duration
        {
            get { return (double)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public double SlideWidth
        {
            get { return (double)GetValue(SlideWidthProperty); }
            set { SetValue(SlideWidthProperty, value); }
        }

        public SlideStep SlideStep
        {
            get { return (SlideStep)GetValue(SlideStepProperty); }
            // Private setter: only the slide sequence advances the step.
            private set { SetValue(SlideStepProperty, value); }
        }

        public bool IsSlideEnabled
        {
            get { return (bool)GetValue(IsSlideEnabledProperty); }
            set { SetValue(IsSlideEnabledProperty, value); }
        }

        #region Events

        public event RoutedEventHandler OnSlideOut
        {
            add { AddHandler(OnSlideOutEvent, value); }
            remove { RemoveHandler(OnSlideOutEvent, value); }
        }

        public event RoutedEventHandler OnSlideIn
        {
            add { AddHandler(OnSlideInEvent, value); }
            remove { RemoveHandler(OnSlideInEvent, value); }
        }

        public event RoutedEventHandler AfterSlideOut
        {
            add { AddHandler(AfterSlideOutEvent, value); }
            remove { RemoveHandler(AfterSlideOutEvent, value); }
        }

        public event RoutedEventHandler AfterSlideIn
        {
            add { AddHandler(AfterSlideInEvent, value); }
            remove { RemoveHandler(AfterSlideInEvent, value); }
        }

        #endregion  // Events

        #endregion  // Public properties

        #region Members

        /// <summary>
        /// True from an accepted click until the slide-in animation completes.
        /// </summary>
        private bool m_isProcessingAnimation = false;
        
        private DispatcherTimer m_durationTimer;

        #endregion  // Members
    }

    /// <summary>
    /// Steps in the order one cycle passes through them; Undefined holds until the first click.
    /// </summary>
    public enum SlideStep
    {
        Undefined,
        BeginSlideOut,
        SlidedOut,
        BegingSlideIn,
        SlidedIn
    }
}
