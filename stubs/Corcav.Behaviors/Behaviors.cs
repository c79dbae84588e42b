// Stand-in for the Corcav.Behaviors package (not served here): attached behaviors, and
// EventToCommand that runs a command, bound against the element's binding context, when the
// element raises the named event.
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Corcav.Behaviors
{
    public static class Interaction
    {
        public static readonly BindableProperty BehaviorsProperty =
            BindableProperty.CreateAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction), null,
                propertyChanged: (b, o, n) => ((BehaviorCollection)n)?.Attach((VisualElement)b));

        public static BehaviorCollection GetBehaviors(BindableObject element) =>
            (BehaviorCollection)element.GetValue(BehaviorsProperty);

        public static void SetBehaviors(BindableObject element, BehaviorCollection value) =>
            element.SetValue(BehaviorsProperty, value);
    }

    public class BehaviorCollection : ObservableCollection<EventToCommand>
    {
        private VisualElement associatedObject;

        internal void Attach(VisualElement element)
        {
            associatedObject = element;
            foreach (var item in this)
                item.Attach(element);
        }

        protected override void InsertItem(int index, EventToCommand item)
        {
            base.InsertItem(index, item);
            if (associatedObject != null)
                item.Attach(associatedObject);
        }
    }

    public class EventToCommand : BindableObject
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommand), null);

        public string EventName { get; set; }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        internal void Attach(VisualElement element)
        {
            BindingContext = element.BindingContext;
            element.BindingContextChanged += (s, e) => BindingContext = element.BindingContext;
            var eventInfo = element.GetType().GetRuntimeEvent(EventName);
            var handler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            eventInfo.AddEventHandler(element, handler.CreateDelegate(eventInfo.EventHandlerType, this));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            if (Command != null && Command.CanExecute(e))
                Command.Execute(e);
        }
    }
}
