// Stand-in for Plugin.Media.CrossMedia (Xam.Plugin.Media) on the stand-in phone: the gallery is
// the phone folder's pictures (the newest one is "picked"), the camera writes a real JPEG into
// DCIM.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    internal class MediaImplementation : IMedia
    {
        private static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".webp", ".gif", ".bmp" };

        /// <summary>
        /// The newest picture (by last write) under Pictures/ (all sub-folders) or DCIM/ (all
        /// sub-folders); null when there is none.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync()
        {
            var newest = new[] { PhoneStorage.Pictures, PhoneStorage.Dcim }
                .Where(Directory.Exists)
                .SelectMany(dir => Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
                .Where(file => PictureExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                .OrderByDescending(File.GetLastWriteTimeUtc)
                .FirstOrDefault();

            return Task.FromResult(newest == null ? null : new MediaFile(newest));
        }

        /// <summary>
        /// The stand-in camera's picture: a 1280x960 JPEG of a colour gradient, saved as
        /// DCIM/Directory/Name (an existing file is replaced).
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            string folder = Path.Combine(PhoneStorage.Dcim, options?.Directory ?? "");
            string name = string.IsNullOrEmpty(options?.Name) ? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg" : options.Name;
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);

            using (var bitmap = new SKBitmap(1280, 960))
            {
                using (var canvas = new SKCanvas(bitmap))
                using (var paint = new SKPaint())
                {
                    paint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(1280, 960),
                        new[] { new SKColor(0x87, 0x00, 0x7c), new SKColor(0x00, 0x9b, 0xff) }, SKShaderTileMode.Clamp);
                    canvas.DrawRect(0, 0, 1280, 960, paint);
                }
                using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90))
                using (var stream = File.Create(path))
                {
                    data.SaveTo(stream);
                }
            }

            return Task.FromResult(new MediaFile(path));
        }
    }
}
