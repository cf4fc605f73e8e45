/*
 * Adds an attached Command property that WPF controls can bind so a double-click runs a command.
 * Setting the property hooks a preview double-click handler on the control. That handler reads the
 * command when the click happens, runs it only if it can execute, and marks the event handled so
 * handlers further along the route skip it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SymeRex.Behaviors
{
    public class ControlDoubleClick : DependencyObject
    {
        /// <summary>
        /// The change callback registered here keeps the double-click handler in step with the
        /// bound command.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(ControlDoubleClick), new PropertyMetadata(new PropertyChangedCallback(OnChangedCommand)));

        public static ICommand GetCommand(Control target)
        {
            return (ICommand)target.GetValue(CommandProperty);
        }

        public static void SetCommand(Control target, ICommand value)
        {
            target.SetValue(CommandProperty, value);
        }


        private static void OnChangedCommand(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Control control = d as Control;
            // The handler fetches the command at click time, so it always runs the currently bound
            // command. It is attached once, and removed when the command is cleared.
            control.PreviewMouseDoubleClick -= Element_PreviewMouseDoubleClick;
            if (e.NewValue != null)
                control.PreviewMouseDoubleClick += Element_PreviewMouseDoubleClick;
        }

        private static void Element_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Control control = sender as Control;
            ICommand command = GetCommand(control);
            // Both CanExecute and Execute get null, so the command receives no parameter; when it
            // cannot run, the event stays unhandled.
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
                e.Handled = true;
            }
        }
    }
}
