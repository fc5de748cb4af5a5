using System.Drawing;
using System.Windows.Media;
using DaldeVo;

namespace MelsaZa
{
    public static class ImageExtensions
    {
        public static ImageSource ImageToImageSource(this Image image)
        {
            return UIHelpers.ImageToImageSource(image);
        }
    }
}
