using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace BravaRex.WindowDialogs
{
    public static class ImageHelper
    {
        /// <summary>
        /// Загрузка картинки из ресурсов сборки по адресу вида "avares://BravaRex/Assets/info.png"
        /// </summary>
        public static Bitmap LoadFromResource(string resourcePath)
        {
            using var stream = AssetLoader.Open(new Uri(resourcePath));
            return new Bitmap(stream);
        }
    }
}
