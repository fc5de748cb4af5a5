// Stand-in for WPF's PresentationFramework under Mono (tests and examples only): message boxes, and the page types that the Revit add-in's pane derives from.
using System;

namespace System.Windows
{
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }
    public enum MessageBoxImage { None = 0, Error = 16, Hand = 16, Stop = 16, Question = 32, Exclamation = 48, Warning = 48, Asterisk = 64, Information = 64 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    /// <summary>Writes the message to standard error; nobody answers it, so the result is None.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK, MessageBoxImage.None);
        public static MessageBoxResult Show(string messageBoxText, string caption) => Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None);
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.Error.WriteLine("[MessageBox] " + (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + messageBoxText);
            return MessageBoxResult.None;
        }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        public event RoutedEventHandler Loaded;
    }

    /// <summary>Compiled XAML is not read: a page keeps the fields its code sets.</summary>
    public class Application
    {
        public static void LoadComponent(object component, Uri resourceLocator) { }
    }

    /// <summary>Nobody answers a dialog here: it closes at once without a result.</summary>
    public class Window : System.Windows.Controls.ContentControl
    {
        public bool? ShowDialog() => false;
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement { }

    public class ContentControl : Control { }

    public class UserControl : ContentControl { }

    public class Button : ContentControl { }

    public class RichTextBox : Control { }

    public class Image : FrameworkElement { }

    public class TextBlock : FrameworkElement { }

    public class Page : FrameworkElement { }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class TabControl : Control { }
}

// For the BricsCAD plug-in's tests: the types that loading MelsaZa.SupplierList names.
namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}
