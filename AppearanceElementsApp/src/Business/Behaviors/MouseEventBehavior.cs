/*
 * Forwards an element's MouseDown, MouseMove and MouseUp events to bound ICommands, so view models
 * can handle mouse input without code-behind. Each handler wraps the raw mouse arguments together
 * with the element that raised them and passes that wrapper to CanExecute and then to Execute. The
 * handlers are attached in OnAttached and removed in OnDetaching. When a command is unbound, its
 * event is ignored. The events are never marked handled, so they keep routing to other listeners.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Input;

namespace AppearanceElementsApp.Business.Behaviors
{
    public class MouseEventBehavior : Behavior<UIElement>
    {
        public static readonly DependencyProperty MouseDownCommandProperty =
            DependencyProperty.Register(nameof(MouseDownCommand), typeof(ICommand), typeof(MouseEventBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty MouseMoveCommandProperty =
            DependencyProperty.Register(nameof(MouseMoveCommand), typeof(ICommand), typeof(MouseEventBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty MouseUpCommandProperty =
            DependencyProperty.Register(nameof(MouseUpCommand), typeof(ICommand), typeof(MouseEventBehavior), new PropertyMetadata(null));

        public ICommand MouseDownCommand
        {
            get => (ICommand)GetValue(MouseDownCommandProperty);
            set => SetValue(MouseDownCommandProperty, value);
        }

        public ICommand MouseMoveCommand
        {
            get => (ICommand)GetValue(MouseMoveCommandProperty);
            set => SetValue(MouseMoveCommandProperty, value);
        }

        public ICommand MouseUpCommand
        {
            get => (ICommand)GetValue(MouseUpCommandProperty);
            set => SetValue(MouseUpCommandProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseDown += OnMouseDown;
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseUp += OnMouseUp;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseDown -= OnMouseDown;
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseUp -= OnMouseUp;
        }

        /// <summary>
        /// Pairs the raw mouse arguments with the attached element, so a command can read positions
        /// relative to that element or identify which element raised the event.
        /// </summary>
        public class MouseEventArgsWithParameter 
        {
            public MouseEventArgsWithParameter(MouseEventArgs mouseEventArgs, object commandParameter)
            {
                MouseEventArgs = mouseEventArgs;
                CommandParameter = commandParameter;
            }

            public MouseEventArgs MouseEventArgs { get; }

            public object CommandParameter { get; }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // "== true" turns a null command (null result) into false. CanExecute and Execute each
            // get a separate wrapper instance, so a command must not rely on getting the same
            // object in both calls.
            if (MouseDownCommand?.CanExecute(new MouseEventArgsWithParameter(e, AssociatedObject)) == true)
            {
                MouseDownCommand.Execute(new MouseEventArgsWithParameter(e, AssociatedObject));
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (MouseMoveCommand?.CanExecute(new MouseEventArgsWithParameter(e, AssociatedObject)) == true)
            {
                MouseMoveCommand.Execute(new MouseEventArgsWithParameter(e, AssociatedObject));
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (MouseUpCommand?.CanExecute(new MouseEventArgsWithParameter(e, AssociatedObject)) == true)
            {
                MouseUpCommand.Execute(new MouseEventArgsWithParameter(e, AssociatedObject));
            }
        }
    }
}
