// Stand-in for WPF's PresentationCore under Mono (tests and examples only): the visual and image types that non-WPF jobs of the Revit add-in name,
// and the colour that every drawing primitive holds.
using System;
using System.IO;

namespace System.Windows
{
    public class Visual : DependencyObject { }

    public class UIElement : Visual { }
}

namespace System.Windows.Media
{
    /// <summary>An image handed to the ribbon; the stand-in keeps no pixels.</summary>
    public abstract class ImageSource : DependencyObject { }

    /// <summary>A drawing primitive's colour; nothing here reads its channels.</summary>
    public struct Color { }

    public static class Colors
    {
        public static Color Black => new Color();
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption { Default, OnDemand, OnLoad, None }

    [Flags]
    public enum BitmapCreateOptions { None = 0, PreservePixelFormat = 1, DelayCreation = 2, IgnoreColorProfile = 4, IgnoreImageCache = 8 }

    public abstract class BitmapSource : ImageSource { }

    /// <summary>The stand-in does not decode the image: it keeps where it comes from.</summary>
    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Stream StreamSource { get; set; }
        public Uri UriSource { get; set; }
        public BitmapCacheOption CacheOption { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
