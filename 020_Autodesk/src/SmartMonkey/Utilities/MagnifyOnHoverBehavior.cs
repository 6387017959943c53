/*
 * Scales a framework element up to 120% when the mouse enters it and back to 100% when it leaves.
 * Two storyboards are built once, when the behavior is attached. Both animate the ScaleX and
 * ScaleY of a ScaleTransform that this behavior installs as the element's render transform. The
 * mouse handlers only start the matching storyboard. The file also declares two non-generic list
 * types, one for behaviors and one for triggers.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Autodesk.SmartMonkey.Utilities
{
    public class MagnifyOnHoverBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// _enter grows both axes from 1 to 1.2 and _exit shrinks them from 1.2 to 1.0; both stay
        /// null until CreateAnimations runs.
        /// </summary>
        private Storyboard _enter;
        private Storyboard _exit;

        protected override void OnAttached()
        {
            base.OnAttached();
            // The storyboards are built before the mouse events are subscribed, because the
            // handlers call Begin on them.
            CreateAnimations();

            this.AssociatedObject.MouseEnter += OnMouseEnter;
            this.AssociatedObject.MouseLeave += OnMouseLeave;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Only the event subscriptions are removed; the ScaleTransform and the storyboards
            // stay on the element.
            this.AssociatedObject.MouseEnter -= OnMouseEnter;
            this.AssociatedObject.MouseLeave -= OnMouseLeave;
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                // Because From is fixed at 1, entering again while the exit animation is still
                // running restarts the growth from normal size rather than from the current scale.
                _enter.Begin();
            }
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element != null)
            {
                _exit.Begin();
            }
        }

        private void CreateAnimations()
        {
            // The origin (0.5, 0.5) is the element's centre, so it grows evenly on all sides
            // instead of from the top-left corner; any render transform already set on the element
            // is replaced.
            AssociatedObject.RenderTransformOrigin = new Point(0.5, 0.5);
            AssociatedObject.RenderTransform = new ScaleTransform();

            #region enter animations setup

            // Runs for 0.2 s from 1 to 1.2, a 20% enlargement; HoldEnd keeps 1.2 applied after the
            // animation ends, so the element stays enlarged while the mouse is over it.
            var growX = new DoubleAnimation
                            {
                                Duration = new Duration(TimeSpan.FromSeconds(0.2)),
                                From = 1,
                                To = 1.2,
                                FillBehavior = FillBehavior.HoldEnd
                            };
            var growY = new DoubleAnimation
                            {
                                Duration = new Duration(TimeSpan.FromSeconds(0.2)),
                                From = 1,
                                To = 1.2,
                                FillBehavior = FillBehavior.HoldEnd
                            };

            _enter = new Storyboard();
            _enter.Children.Add(growX);
            _enter.Children.Add(growY);

            Storyboard.SetTarget(growX, AssociatedObject);
            Storyboard.SetTarget(growY, AssociatedObject);
            // The path goes through RenderTransform, so it resolves only because a ScaleTransform
            // was assigned above.
            Storyboard.SetTargetProperty(growX, new PropertyPath("RenderTransform.ScaleX"));
            Storyboard.SetTargetProperty(growY, new PropertyPath("RenderTransform.ScaleY"));

            #endregion

            #region exit animations setup

            // Returns from 1.2 to 1.0 over 0.2 s; HoldEnd keeps 1.0 applied until the enter
            // storyboard starts again.
            var shrinkX = new DoubleAnimation
                              {
                                  Duration = new Duration(TimeSpan.FromSeconds(0.2)),
                                  From = 1.2,
                                  To = 1.0,
                                  FillBehavior = FillBehavior.HoldEnd
                              };
            var shrinkY = new DoubleAnimation
                              {
                                  Duration = new Duration(TimeSpan.FromSeconds(0.2)),
                                  From = 1.2,
                                  To = 1.0,
                                  FillBehavior = FillBehavior.HoldEnd
                              };

            _exit = new Storyboard();
            _exit.Children.Add(shrinkX);
            _exit.Children.Add(shrinkY);

            Storyboard.SetTarget(shrinkX, AssociatedObject);
            Storyboard.SetTarget(shrinkY, AssociatedObject);
            Storyboard.SetTargetProperty(shrinkX, new PropertyPath("RenderTransform.ScaleX"));
            Storyboard.SetTargetProperty(shrinkY, new PropertyPath("RenderTransform.ScaleY"));
            #endregion
        }
    }

    /// <summary>
    /// Non-generic subclasses of List that add no members of their own.
    /// </summary>
    public class Behaviors : System.Collections.Generic.List<Behavior> { }

    public class Triggers : System.Collections.Generic.List<System.Windows.Interactivity.TriggerBase> { }
}
