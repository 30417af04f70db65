// Stand-in for Stormlion.ImageCropper: instead of the interactive crop screen, crops the largest
// centred area of the requested aspect ratio (the whole picture without one) and writes it as a
// new JPEG under the phone folder's cache/, then calls Success with its path; a file that is not
// a picture calls Failure.
using System;
using System.IO;
using SkiaSharp;
using Xamarin.Forms;

namespace Stormlion.ImageCropper
{
    public class ImageCropper
    {
        /// <summary>Width part of the crop's aspect ratio; 0 = free.</summary>
        public int AspectRatioX { get; set; }

        /// <summary>Height part of the crop's aspect ratio; 0 = free.</summary>
        public int AspectRatioY { get; set; }

        /// <summary>Called with the cropped file's full path.</summary>
        public Action<string> Success { get; set; }

        public Action Failure { get; set; }

        public void Show(Page page, string imageFile)
        {
            string cropped = null;
            try
            {
                using (var bitmap = SKBitmap.Decode(imageFile))
                {
                    if (bitmap != null)
                    {
                        int width = bitmap.Width, height = bitmap.Height;
                        if (AspectRatioX > 0 && AspectRatioY > 0)
                        {
                            width = Math.Min(bitmap.Width, bitmap.Height * AspectRatioX / AspectRatioY);
                            height = width * AspectRatioY / AspectRatioX;
                        }
                        var area = SKRectI.Create((bitmap.Width - width) / 2, (bitmap.Height - height) / 2, width, height);

                        using (var result = new SKBitmap(width, height))
                        {
                            using (var canvas = new SKCanvas(result))
                            {
                                canvas.DrawBitmap(bitmap, area, SKRect.Create(0, 0, width, height));
                            }
                            Directory.CreateDirectory(Plugin.Media.PhoneStorage.Cache);
                            cropped = Path.Combine(Plugin.Media.PhoneStorage.Cache, "cropped_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".jpg");
                            using (var data = result.Encode(SKEncodedImageFormat.Jpeg, 90))
                            using (var stream = File.Create(cropped))
                            {
                                data.SaveTo(stream);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                cropped = null;
            }

            if (cropped != null)
                Success?.Invoke(cropped);
            else
                Failure?.Invoke();
        }
    }
}
