// Stand-in for System.Windows.Interactivity's Behavior and Behavior<T> (not served by any
// registry): only the members 019's behaviours use (AssociatedObject, OnAttached, OnDetaching).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    /// <summary>A piece of behaviour attached to one element.</summary>
    public abstract class Behavior : DependencyObject
    {
        private readonly Type associatedType;

        internal Behavior(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        protected DependencyObject AssociatedObjectBase { get; private set; }

        /// <summary>Attaches this behaviour to an element of the type it is written for.</summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == this.AssociatedObjectBase) return;
            if (this.AssociatedObjectBase != null)
                throw new InvalidOperationException("The behavior is already attached to another element.");
            if (dependencyObject != null && !this.associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException("The behavior can't be attached to a " + dependencyObject.GetType().Name + ".");
            this.AssociatedObjectBase = dependencyObject;
            if (dependencyObject != null) this.OnAttached();
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }

    /// <summary>A behaviour for elements of type <typeparamref name="T"/>.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }

        protected T AssociatedObject { get { return (T)this.AssociatedObjectBase; } }
    }
}
