/*
 * Keeps a ListBox scrolled to its last item whenever its items source reports a change. Attaching
 * subscribes to CollectionChanged on the source collection if it implements
 * INotifyCollectionChanged, and detaching removes that handler. With grouping on, the scroll waits
 * until the ItemContainerGenerator has produced containers: either it is queued at Render priority
 * right away, or a one-shot StatusChanged handler queues it later. Without grouping the scroll
 * runs at once inside the change notification.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Controls.Primitives;

namespace Autodesk.SmartMonkey.Utilities
{
    public class AutoScrollToLastItemBehavior : Behavior<ListBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            // The source collection is read only here, so a collection assigned to the ListBox
            // after attaching is not observed.
            INotifyCollectionChanged observableCollection = AssociatedObject.Items.SourceCollection as INotifyCollectionChanged;
            if (observableCollection != null)
            {
                observableCollection.CollectionChanged += collection_CollectionChanged;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            INotifyCollectionChanged observableCollection = AssociatedObject.Items.SourceCollection as INotifyCollectionChanged;

            if (observableCollection != null)
            {
                observableCollection.CollectionChanged -= collection_CollectionChanged;
            }
        }

        void collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (AssociatedObject.IsGrouping)
            {
                // Grouped items need generated containers before ScrollIntoView can find the group
                // item, so the scroll is either queued or deferred.
                if (AssociatedObject.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(ScrollToLastItem));
                }
                else
                {
                    AssociatedObject.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
                }
            }
            else
            {
                ScrollToLastItem();
            }
        }

        private void ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e)
        {
            if (AssociatedObject.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                // The handler removes itself before scrolling, so it fires at most once per
                // subscription.
                AssociatedObject.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(ScrollToLastItem));
            }
        }

        private void ScrollToLastItem()
        {
            // Count is used as an exclusive bound: with 3 items the last one is at index 2. An
            // empty list scrolls nowhere.
            int index = AssociatedObject.Items.Count;
            if (index > 0)
            {
                object lastItem = AssociatedObject.Items[index - 1];

                AssociatedObject.ScrollIntoView(lastItem);
            }
        }
    }
}
