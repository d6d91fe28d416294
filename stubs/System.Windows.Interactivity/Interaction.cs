// Stand-in for System.Windows.Interactivity's Interaction and BehaviorCollection (not served
// by any registry): the attached Behaviors collection that XAML fills and GetBehaviors reads.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    /// <summary>The behaviours of one element: each one added is attached to it.</summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(this.owner);
        }
    }

    public static class Interaction
    {
        // Registered under another name than its accessor's: XAML then fills the collection that
        // GetBehaviors creates instead of reading the property's (null) value.
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>The behaviours of an element, created empty on first use.</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
