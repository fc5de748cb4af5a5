/*
 * Adds a Refresh extension that makes a WPF element redraw right away.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace SolriTia.ClientUI
{
    public static class ExtensionMethods
    {
        private static Action EmptyDelegate = delegate () { };

        public static void Refresh(this UIElement uiElement)
        {
            // Invoke blocks until the empty delegate runs, so render work queued ahead of it is
            // processed first.
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
