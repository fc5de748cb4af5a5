using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ProdLib_Common;
using SIO = System.IO;

namespace DaldeVo;

/// <summary>
/// Summary description for UIHelpers
/// </summary>
public static class UIHelpers
{
	/// <summary>
	/// Folder name appended to every candidate directory when resolving pictures.
	/// </summary>
	private static string _picturesFolderName = "pictures";

    private static string _genericPicturesDirectory = "";
    /// <summary>
    /// NOTE: This finds the first existing, which maybe should be changed to any of the directories resolved for pictures, not just the first existing.
    /// </summary>
    public static string GenericPicturesDirectory 
    {
        get 
        {
            // The result is cached once found; an empty string means nothing was found yet, so
            // every get repeats the search until a folder exists.
            if (string.IsNullOrEmpty(_genericPicturesDirectory))
            {
                // Six tries: the executing assembly's directory and up to five parents.
                _genericPicturesDirectory = GetFirstExistingPicturesDirectory(6);
            }
            return _genericPicturesDirectory; 
        }
    }

    /// <summary>
    /// If we have a directory structure that is more like this "... Platform\pictures\file1.png", the path should return correctly, but what if we have "... Platform\A\pictures\file2.png"? Then, it might be that we must go up
    /// to ... Platform\A, so that "A\pictures\file2.png" gets resolved. This code deals with this case, but it passes a maxLevelUpAttempts parameter that defines how many levels it is expected to have to go up at most: it is set so
    /// that it will search from the most common situation, to the least common one.
    /// </summary>
    /// <returns></returns>
    public static string GetFirstExistingPicturesDirectory(int maxLevelUpAttempts)
    {
        // Levels are tried from nearest to farthest, so a pictures folder closer to the assembly
        // wins over one higher up.
        for (int levelsUp = 0; levelsUp < maxLevelUpAttempts; levelsUp++)
        {
            string path = GetGenericPicturesDirectory(levelsUp);
            if (path != null)
            {
                return path;
            }
        }
        // Empty rather than null, so the GenericPicturesDirectory cache check treats it as not yet
        // found.
        return "";
    }

    /// <summary>
    /// Directory where pregathered bitmaps and icons stay: the "pictures" folder in the directory of the executing assembly,
    /// or in the directory levelsUp levels above it. Returns null if that folder does not exist.
    /// </summary>
    public static string GetGenericPicturesDirectory(int levelsUp = 0)
    {
        //For picture files, at the end. First we go to the height of .exe. the directory where the program started:
        string path = SIO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        //Then we go up levelsUp times:
        for (int levelsUpIndex = 0; levelsUpIndex < levelsUp; levelsUpIndex++) 
        {

            // GetParent returns null at a root, which stops the climb early.
            path = Directory.GetParent(path)?.FullName;
            
            //In case we are already at root level and there is not anywhere to go up to..
            if (path == null) 
            { 
                break; 
            }//!path == null

        }//for levelsUpIndex

        //Finally, we add the "pictures" folder name to the end:
        string picturesPath = SIO.Path.Combine(path??string.Empty, _picturesFolderName);

        if (!SIO.Directory.Exists(picturesPath))
        {
            return null;
        }
        else
        {
            return picturesPath;
        }

    } //End of function


    public static ImageSource ImageSourceFromFile(string filepath)
    {
        // A missing file is retried by name alone in the pictures folder one level above the
        // assembly directory; if that is also missing, Image.FromFile throws.
        if (!File.Exists(filepath))
        {
            string filename = Path.GetFileName(filepath);
            filepath = SIO.Path.Combine(SIO.Path.Combine(Directory.GetParent(SIO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName, _picturesFolderName), filename);
        }

        // The System.Drawing image is not disposed after conversion.
        return ImageToImageSource(Image.FromFile(filepath));
    }

    /// <summary>
    /// Given a file path which should be a valid bitmap file, returns the bitmap. It really is just a wrapper of (new Bitmap()).
    /// <param name="filepath"></param>
    /// </summary>
    public static Bitmap BitmapFromFile(string filepath)
    {
        try
        {
            // Any load failure, including a missing file or an invalid format, yields null instead
            // of an exception.
            Bitmap bitmap = new Bitmap(filepath);
            return bitmap;
        }
        catch
        {
            return null;
        }
        
    }

    /// <summary>
    /// Given a file path which should be a valid icon file, returns the icon. It really is just a wrapper of (new Icon()).
    /// <param name="filepath"></param>
    /// </summary>
    public static Icon IconFromFile(string filepath)
    {
        try
        {
            // Any load failure yields null, like BitmapFromFile.
            Icon icon = new Icon(filepath);
            return icon;
        }
        catch
        {
            return null;
        }
    }

    public static ImageSource ImagePathToImageSource(string imagefile)
    {
        BitmapImage image = new BitmapImage();

        try
        {
            image.BeginInit();
            // The path is treated as a relative URI.
            image.UriSource = new Uri(imagefile, UriKind.Relative);
            // OnLoad reads the whole image during EndInit, so the source is not held open
            // afterwards.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
        }
        catch(Exception ex)
        {
            // On failure the user is told and the message logged, but the uninitialised image is
            // still returned.
            MessageBox.Show("File '" + imagefile + "' is invalid");
            CommonHelpers.WriteLogLine(ex.Message, true, "", false);
        }

        return image;
    }

    public static ImageSource ImageToImageSource(this Image image)
    {
        if (image == null)
        {
            return null;
        }

        BitmapImage tmp;

        using (MemoryStream memory = new MemoryStream())
        {
            // Re-encoding as PNG keeps transparency.
            image.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
            tmp = new BitmapImage();
            tmp.BeginInit();
            // A fresh stream over a copied array is given to the BitmapImage, because the outer
            // stream is disposed when the using block ends.
            tmp.StreamSource = new MemoryStream(memory.ToArray());
            tmp.EndInit();
        }

        return tmp;
    }

    /// <summary>
    /// Converts an icon to ImageSource format.
    /// </summary>
    /// <param name="icon"></param>
    /// <returns></returns>
    public static ImageSource ToImageSource(Icon icon)
    {
        // The HBITMAP from GetHbitmap is released once the image source has been created.
        using (Bitmap bitmap = icon.ToBitmap())
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }
    }//ToImageSource

    [DllImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool DeleteObject(IntPtr hObject);

}
