/*
 * Runs a command when the attached view raises the named event. The command gets CommandParameter,
 * or the event's arguments when no parameter is set. The behavior takes the view's BindingContext
 * so that its bindings resolve like the view's.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace BarcodeScanner.Behaviors
{
    public class EventToCommandBehavior : Behavior<View>
    {
        /// <summary>
        /// EventName is read only in OnAttachedTo, so changing it after the behavior is attached
        /// does not move the handler to another event.
        /// </summary>
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        /// <summary>
        /// _view, _eventInfo and _handler keep what OnAttachedTo hooked up, so OnDetachingFrom
        /// removes that same delegate from that same view.
        /// </summary>
        private View _view;
        private Delegate _handler;
        private EventInfo _eventInfo;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;

            // GetRuntimeEvent finds public events that are declared on the view's runtime type or
            // inherited, so a name such as Completed on an Entry resolves; a name that matches
            // nothing throws at attach time rather than failing silently later.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            if (_eventInfo == null)
                throw new ArgumentException($"EventToCommandBehavior: can't find the event '{EventName}'");
            // OnEvent is private, hence GetDeclaredMethod; CreateDelegate binds it to this
            // instance under the event's own handler type, which works for any event whose sender
            // and arguments are reference types, since OnEvent takes both as object.
            _handler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // _eventInfo is null only when no event was found, and then there is no handler to
            // remove.
            _eventInfo?.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = _view.BindingContext;
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // IsSet rather than a null test, so a CommandParameter that is set or bound to null
            // still wins over the event arguments; with no parameter set, Entry.Completed would
            // pass its EventArgs.
            var parameter = IsSet(CommandParameterProperty) ? CommandParameter : eventArgs;
            // CanExecute is asked with the same parameter that Execute then gets; with no Command
            // bound the event is ignored.
            if (Command != null && Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
    }
}
