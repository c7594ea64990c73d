/*
 * Makes a TextBox select all its text when it gains keyboard focus or is double-clicked. A left
 * click on a box without focus is marked handled and replaced by a plain Focus call. Otherwise the
 * TextBox's own mouse-down handling would place the caret and undo the select-all that
 * GotKeyboardFocus just made.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace SelraNia.Behaviors
{
    public class TextBoxTextSelectionBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            // Each handler hooked here is removed in OnDetaching; otherwise the TextBox would keep
            // this behavior alive through the delegates.
            this.AssociatedObject.MouseDoubleClick += this.AssociatedObject_MouseDoubleClick;
            this.AssociatedObject.GotKeyboardFocus += this.AssociatedObject_GotKeyboardFocus;
            this.AssociatedObject.PreviewMouseLeftButtonDown += this.AssociatedObject_PreviewMouseLeftButtonDown;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.PreviewMouseLeftButtonDown -= this.AssociatedObject_PreviewMouseLeftButtonDown;
            this.AssociatedObject.GotKeyboardFocus -= this.AssociatedObject_GotKeyboardFocus;
            this.AssociatedObject.MouseDoubleClick -= this.AssociatedObject_MouseDoubleClick;
        }

        private void AssociatedObject_MouseDoubleClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox != null)
                textbox.SelectAll();
        }

        private void AssociatedObject_GotKeyboardFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox != null)
                textbox.SelectAll();
        }

        private void AssociatedObject_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox != null)
            {
                // Once focus is inside the box, clicks pass through untouched, so the user can
                // place the caret or drag a selection as usual.
                if (!textbox.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                    textbox.Focus();
                }
            }
        }

    }
}
