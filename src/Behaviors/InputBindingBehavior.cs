/******************************************************************************
*	@file	InputBindingBehavior.cs
*	@brief	To set the focus on the element once on which mouse is clicked.
*			For example, To ensure that when DataGrid(having background white) is clicked then it's focus gets changed.
*******************************************************************************/
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using SymeRex.Messages;

namespace SymeRex.Behaviors
{
    /// <summary>
    /// This behavior it to set the focus on the element once on which mouse is clicked. For example, To ensure that when DataGrid(having background white) is clicked then it's focus gets changed.
    /// </summary>
    public class InputBindingBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            // Guards against a missing element when attaching.
            if (AssociatedObject == null)
            {
                return;
            }

            // MouseDown bubbles, so a click that a child marks handled never reaches this element
            // and does not move focus.
            AssociatedObject.MouseDown += AssociatedObject_MouseDown;
        }

        private void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e)
        {            
            // Focus has no effect unless the element is focusable, visible and enabled.
            AssociatedObject.Focus();
        }        

        protected override void OnDetaching()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            // Unhooks the handler on detach so the element no longer steals focus once the
            // behavior is removed.
            AssociatedObject.MouseDown -= AssociatedObject_MouseDown;
        }
        
    }
}
