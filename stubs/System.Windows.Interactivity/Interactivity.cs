// A small replacement for the Blend SDK's System.Windows.Interactivity, with the members this
// program uses: behaviours attached to a control, and an event trigger that runs a view-model
// command.
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Attaches behaviours and triggers to an element through XAML attached collections.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(AttachedCollection<Behavior>), typeof(Interaction));
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(AttachedCollection<EventTrigger>), typeof(Interaction));

        public static AttachedCollection<Behavior> GetBehaviors(DependencyObject obj) => Get<Behavior>(obj, BehaviorsProperty);

        public static AttachedCollection<EventTrigger> GetTriggers(DependencyObject obj) => Get<EventTrigger>(obj, TriggersProperty);

        private static AttachedCollection<T> Get<T>(DependencyObject obj, DependencyProperty property) where T : IAttachedObject
        {
            var collection = (AttachedCollection<T>)obj.GetValue(property);
            if (collection == null)
                obj.SetValue(property, collection = new AttachedCollection<T>(obj));
            return collection;
        }
    }

    public interface IAttachedObject
    {
        void Attach(DependencyObject associatedObject);
    }

    /// <summary>
    /// Attaches each item to the element that owns the collection as it is added.
    /// </summary>
    public class AttachedCollection<T> : Collection<T> where T : IAttachedObject
    {
        private readonly DependencyObject _owner;

        public AttachedCollection(DependencyObject owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Only insertion attaches: removing an item does not detach it in this stub, unlike the
        /// Blend collections, which detach removed items.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.Attach(_owner);
        }
    }

    public abstract class Behavior : IAttachedObject
    {
        public abstract void Attach(DependencyObject associatedObject);
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public override void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = (T)associatedObject;
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Nothing here calls OnDetaching, since this stub has no Detach; the Blend Behavior calls
        /// it when the behaviour is detached.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>
    /// Runs its actions whenever the named event of the element is raised.
    /// </summary>
    [ContentProperty("Actions")]
    public class EventTrigger : IAttachedObject
    {
        /// <summary>
        /// EventName has no default here, so a trigger without one throws in Attach; the Blend
        /// EventTrigger defaults to the Loaded event.
        /// </summary>
        public string EventName { get; set; }

        public Collection<InvokeCommandAction> Actions { get; } = new Collection<InvokeCommandAction>();

        public void Attach(DependencyObject associatedObject)
        {
            foreach (InvokeCommandAction action in Actions)
                action.SetBinding(FrameworkElement.DataContextProperty, new Binding("DataContext") { Source = associatedObject });
            EventInfo info = associatedObject.GetType().GetEvent(EventName);
            MethodInfo invoke = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            info.AddEventHandler(associatedObject, Delegate.CreateDelegate(info.EventHandlerType, this, invoke));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (InvokeCommandAction action in Actions)
                action.Invoke();
        }
    }

    /// <summary>
    /// Executes its bound command; its DataContext follows the element's.
    /// </summary>
    public class InvokeCommandAction : FrameworkElement
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// This stub always passes null as the command parameter, whereas the Blend
        /// InvokeCommandAction passes its CommandParameter when one is set.
        /// </summary>
        public void Invoke()
        {
            if (Command != null && Command.CanExecute(null))
                Command.Execute(null);
        }
    }
}
