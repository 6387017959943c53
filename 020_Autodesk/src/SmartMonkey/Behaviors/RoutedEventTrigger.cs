/*
 * Lets an interactivity trigger fire on a WPF routed event instead of a plain CLR event. When
 * attached, it finds the target element and registers a handler there for the configured
 * RoutedEvent. The target is the associated object itself or, if the trigger sits on a Behavior,
 * that behavior's associated element. Each time the event is raised, the handler forwards its args
 * to the base trigger's OnEvent, so the trigger's actions run.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;



namespace Autodesk.SmartMonkey.Behaviors
{
    public class RoutedEventTrigger : EventTriggerBase<DependencyObject>
    {
        private RoutedEvent _routedEvent;
        public RoutedEvent RoutedEvent
        {
            get
            {
                return this._routedEvent;
            }
            set
            {
                this._routedEvent = value;
            }
        }

        protected override void OnAttached()
        {
            Behavior behavior = this.AssociatedObject as Behavior;
            FrameworkElement associatedElement = this.AssociatedObject as FrameworkElement;
            if (behavior != null)
                associatedElement = ((IAttachedObject)behavior).AssociatedObject as FrameworkElement;

            if (associatedElement == null)
            {
                throw new ArgumentException("Routed Event trigger can only be associated to framework elements");
            }

            // RoutedEvent must be set before the trigger is attached; if it is still null here, no
            // handler is registered and the trigger never fires.
            if (this.RoutedEvent != null)
                associatedElement.AddHandler(RoutedEvent, new RoutedEventHandler(OnRoutedEvent));
        }

        void OnRoutedEvent(object sender, RoutedEventArgs args)
        {
            this.OnEvent(args);
        }


        protected override string GetEventName()
        {
            return this.RoutedEvent.Name;
        }
    }
}
