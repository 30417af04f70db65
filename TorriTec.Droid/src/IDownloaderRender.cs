/*
 * Downloads images into a folder under the shared Pictures directory, registers them with the
 * media gallery and, in mode 5, composes a group picture from them; it also offers image resizing
 * helpers. DownloadFile counts the non-blank URLs and records each target path in mainImagePaths
 * or extraImagePaths. It then starts a WebClient download per file, or counts a file that is kept
 * at once. Every finished or reused file goes through FinalCheck. FinalCheck acts once the count
 * reaches the total: it scans all paths into the gallery, builds the group picture and raises
 * OnFileDownloaded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Xamarin.Forms;
using Android.Content;
using System.Net;
using Android.OS;
using Environment = Android.OS.Environment;
using Path = System.IO.Path;
using System.ComponentModel;
using Android.Provider;
using Xamarin.Essentials;
using Android.App;
using Android.Graphics;
using Android.Renderscripts;

[assembly: Dependency(typeof(TorriTec.Droid.IDownloaderRender))]
namespace TorriTec.Droid
{
    /// <summary>
    /// Registered by the assembly attribute above as the Xamarin.Forms dependency for IDownloader.
    /// </summary>
    public class IDownloaderRender : IDownloader
    {
        /// <summary>
        /// Holds the local path of the first URL of each inner list, in list order. FinalCheck
        /// reports these paths, and GroupPicCreate lays out the first ten.
        /// </summary>
        private readonly List<String> mainImagePaths = new List<String>();
        /// <summary>
        /// Holds the local paths of the second and later URLs of each inner list. They are only
        /// scanned into the gallery, never reported or laid out.
        /// </summary>
        private readonly List<String> extraImagePaths = new List<String>();
        /// <summary>
        /// AllFileCount is the number of non-blank URLs in the batch. FileCompleteCount counts
        /// FinalCheck calls, and the batch is finished when it reaches AllFileCount.
        /// </summary>
        private int AllFileCount = 0;
        private int FileCompleteCount = 0;

        public event EventHandler<DownloadEventArgs> OnFileDownloaded;

        /// <summary>
        /// These are set while the first inner list is handled and are read in FinalCheck. They
        /// hold the background used by GroupPicCreate, the target path of the group picture, and
        /// the mode that decides whether a group picture is made.
        /// </summary>
        private string BackgroundPath = "";
        private string GroupImagePath = "";
        private int downloadMode = 0;

        [Obsolete]
        public void DownloadFile(List<List<string>> urlsList, string folder, string newfilename, int mode, string[] SettingsList)
        {
            string extPictures = Path.Combine(Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures).AbsolutePath, folder);
            Directory.CreateDirectory(extPictures);
            downloadMode = mode;
            string bgfilename = SettingsList[0];
            // The counters and the path lists start anew, so paths of earlier calls on this instance
            // are neither laid out nor reported again.
            FileCompleteCount = 0;
            AllFileCount = 0;
            mainImagePaths.Clear();
            extraImagePaths.Clear();
            // Blank entries are not counted. Their downloads throw on the invalid URI and are
            // caught before reaching FinalCheck, so they are never counted as completions either.
            foreach (var z in urlsList) // url배열
            {
                foreach (var x in z)
                {
                    if (!string.IsNullOrWhiteSpace(x))
                    {
                        AllFileCount++;
                    }
                }
            }
            int count = 0;
            foreach (var s in urlsList) // url배열
            {
                try
                {
                    // An empty inner list throws here. The outer catch skips it, and count still
                    // advances, so the next list is not treated as the first.
                    var attachmentUrl = s[0]; // mother image (includes bg image data)
                    
                    // By default the main image is saved as newfilename plus the URL's extension,
                    // replacing any earlier file. For example, newfilename cover and a URL ending
                    // in photo.PNG give cover.PNG.
                    string pathToNewFile = Path.Combine(extPictures, newfilename + Path.GetExtension(attachmentUrl));
                    bool overwriteExisting = true;

                    // Only the exact, case-sensitive value ShareTo keeps the URL's own file name.
                    // In that case an existing file is reused instead of downloaded again.
                    if (newfilename == "ShareTo")
                    {
                        pathToNewFile = Path.Combine(extPictures, Path.GetFileName(attachmentUrl));
                        overwriteExisting = false;
                    }       
                    // The path is recorded before its download starts or its FinalCheck runs. So
                    // when the count reaches the total, both path lists are complete.
                    mainImagePaths.Add(pathToNewFile);
                    if (overwriteExisting)
                    {
                        // Drops the gallery row of a file that is about to be replaced. FinalCheck
                        // scans the path again once all files are in.
                        RemoveFromGalleryImage(pathToNewFile);
                    }
                    

                    // Background handling runs only for the first inner list, and only in modes 1
                    // and 5. A name containing .jpg is looked up in the target folder. Any other
                    // non-empty value is stored as given, and GroupPicCreate later draws only
                    // names that contain .jpg.
                    if (count == 0 && (mode == 1 || mode == 5))
                    {

                        if (!string.IsNullOrEmpty(bgfilename))
                        {
                            if (bgfilename.ToLower().Contains(".jpg"))
                            {
                                var bgpath = Path.Combine(extPictures, bgfilename);
                                if (!File.Exists(bgpath))
                                {
                                    Uri myUri = new System.Uri(attachmentUrl);
                                    string filename = Path.GetFileName(myUri.LocalPath);
                                    // The background URL is the main image URL with its file name
                                    // swapped. For example, a URL ending in /a/p1.png with
                                    // bgfilename bg.jpg becomes one ending in /a/bg.jpg. Replace
                                    // swaps every occurrence of the name anywhere in the URL, not
                                    // only in the last segment.
                                    string bgurl = attachmentUrl.Replace(filename, bgfilename);

                                    var localuc = new WebClient();
                                    // This call is synchronous, so the background file exists
                                    // before any completion can reach GroupPicCreate. An existing
                                    // file is never fetched again. A background the server lacks
                                    // is left out, and the main image below is still fetched.
                                    try
                                    {
                                        localuc.DownloadFile(new Uri(bgurl), bgpath);
                                    }
                                    catch
                                    {
                                    }
                                    localuc.Dispose();
                                }

                                BackgroundPath = bgpath;
                            }
                            else
                            {
                                BackgroundPath = bgfilename;
                            }
                        }
                        else
                        {
                            BackgroundPath = "";
                        }


                    }

                    // In mode 5, each batch gets a new random group file name made of Group_, the
                    // output of GetRandomFileName, and .jpg.
                    if (count == 0 && mode == 5)
                    {
                        var GroupImageName = "Group_" + Path.GetRandomFileName() + ".jpg";
                        GroupImagePath = Path.Combine(extPictures, GroupImageName);
                    }

                    // Main images that are not ShareTo are always downloaded again. A ShareTo
                    // image that is already on disk skips the download and is counted at once
                    // through FinalCheck.
                    if (overwriteExisting || !File.Exists(pathToNewFile))
                    {
                        try
                        {
                            WebClient uc = new WebClient();
                            // Each client gets its own handler bound to this path. The handler
                            // counts the file through FinalCheck when the download completes.
                            uc.DownloadFileCompleted += DownloadFileCompleted(pathToNewFile);
                            uc.DownloadFileAsync(new System.Uri(attachmentUrl), pathToNewFile);
                            uc.Dispose();
                        }
                        catch
                        {

                        }
                    }
                    else
                    {
                        FinalCheck(pathToNewFile);
                    }

                    
                }
                catch
                {
                }

                count++;
            }


            // Extra images are handled only after every main image is recorded. They keep the
            // URL's file name and are downloaded only when no file of that name exists; an
            // existing file is counted at once. The gallery row is dropped in both cases and
            // restored by the final scan.
            foreach (var s in urlsList) // url배열
            {
                for (var listnum = 1; listnum < s.Count; listnum++)
                {
                    try
                    {
                        var attachmentUrl = s[listnum];

                        string pathToNewFile = Path.Combine(extPictures, Path.GetFileName(attachmentUrl));
                        extraImagePaths.Add(pathToNewFile);
                        RemoveFromGalleryImage(pathToNewFile);


                        if (!File.Exists(pathToNewFile))
                        {
                            try
                            {
                                WebClient uc = new WebClient();
                                uc.DownloadFileCompleted += DownloadFileCompleted(pathToNewFile);
                                uc.DownloadFileAsync(new System.Uri(attachmentUrl), pathToNewFile);
                                uc.Dispose();
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            FinalCheck(pathToNewFile);
                        }
                    }
                    catch
                    {
                    }
                }
            }


        }

        [Obsolete]
        public AsyncCompletedEventHandler DownloadFileCompleted(string pathToNewFile)
        {
            // The handler ignores e.Error and e.Cancelled. A failed or cancelled download is
            // therefore counted like a finished one, and the batch can still reach its total.
            return (object sender, AsyncCompletedEventArgs e) =>
            {
                FinalCheck(pathToNewFile);
                
            };
        }

        public void DownloadAPK(string url, string folder)
        {
        }

        [Obsolete]
        public void FinalCheck(string filename)
        {

            // Runs for every downloaded or reused file, and the final work happens once the count
            // reaches AllFileCount. For example, two lists of three URLs each give AllFileCount 6.
            // The sixth call scans all six paths and, in mode 5, builds the group picture from the
            // two main images.
            FileCompleteCount++;
            if (FileCompleteCount >= AllFileCount)
            {
                for (var c = 0; c < mainImagePaths.Count; c++)
                {
                    BroadCastingImage(mainImagePaths[c]);

                }
                for (var c = 0; c < extraImagePaths.Count; c++)
                {
                    BroadCastingImage(extraImagePaths[c]);

                }

                // The group picture is built and scanned before the event fires, so handlers can
                // find it on disk. Its path is not among the reported ones.
                if (downloadMode == 5 && !string.IsNullOrEmpty(GroupImagePath))
                {
                    GroupPicCreate(GroupImagePath, BackgroundPath);
                    BroadCastingImage(GroupImagePath);
                }

                // Only the main image paths are reported, in list order, and success is always
                // passed as true.
                OnFileDownloaded?.Invoke(this, new DownloadEventArgs(true, mainImagePaths.ToArray()));

                
            }

        }


        [Obsolete]
        public void BroadCastingImage(string pathToNewFile)
        {
            // Broadcasts a media scanner request so the gallery indexes the file. Missing files
            // are skipped, and any exception is swallowed.
            try
            {
                if (File.Exists(pathToNewFile))
                {
                    Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                    mediaScanIntent.SetData(Android.Net.Uri.FromFile(new Java.IO.File(pathToNewFile)));
                    Android.App.Application.Context.SendBroadcast(mediaScanIntent);
                }
            }
            catch
            {

            }
        }

        
        [Obsolete]
        public void RemoveFromGalleryImage(string pathToNewFile)
        {

            // Deletes the MediaStore image rows whose _data column equals the path, so the gallery
            // stops listing the file. This runs only when the file exists, and errors are
            // swallowed.
            try
            {
                if (File.Exists(pathToNewFile))
                {
                    
                    Android.Net.Uri uri = MediaStore.Images.Media.ExternalContentUri;
                    var selectionArgs = new string[] { pathToNewFile };
                    Android.App.Application.Context.ContentResolver.Delete(uri, "_data=?", selectionArgs);
                }
            }
            catch
            {
                
            }

        }


       

        /// <summary>
        /// Writes sourceFile as a maxWidth×maxHeight JPEG with the scaled image centered over an
        /// optional background. bgimage selects a blurred copy of the source (SELFA), a fan of
        /// rotated copies (ROTATEA), or an image file path. A missing source does nothing, and any
        /// failure inside is swallowed.
        /// </summary>
        public void ResizeSquare(string sourceFile, string targetFile, int maxWidth, int maxHeight, string bgimage)
        {
            if (File.Exists(sourceFile))
            {
                var options = new BitmapFactory.Options { InJustDecodeBounds = false };

                try
                {
                    using (Bitmap originalImage = BitmapFactory.DecodeFile(sourceFile, options))
                    {
                        if (originalImage != null)
                        {
                            int width = (int)originalImage.GetBitmapInfo().Width;
                            int height = (int)originalImage.GetBitmapInfo().Height;

                            // The longer side is scaled to its limit and the other side follows
                            // the ratio, so images smaller than the limits are enlarged. For
                            // example, 2000×1000 with limits 800×800 gives ratio 2.5 and a size of
                            // 800×400. A square source takes maxWidth×maxHeight even when the two
                            // limits differ.
                            if (height > width)
                            {
                                float heightratio = ((float)height) / maxHeight;
                                height = maxHeight;
                                width = (int)(width / heightratio);
                            }
                            else if (width > height)
                            {
                                float widthratio = ((float)width) / maxWidth;
                                width = maxWidth;
                                height = (int)(height / widthratio);
                            }
                            else
                            {
                                height = maxHeight;
                                width = maxWidth;
                            }

                            using (Bitmap originalImageScaled = Bitmap.CreateScaledBitmap(originalImage, width, height, true))
                            {
                                using (Bitmap newImage = Bitmap.CreateBitmap(maxWidth, maxHeight, Bitmap.Config.Argb8888))
                                {
                                    Canvas canvas = new Canvas(newImage);

                                    if (!string.IsNullOrEmpty(bgimage))
                                    {
                                        try
                                        {
                                            if (bgimage == "SELFA")
                                            {
                                                using (var originalImageWide = Bitmap.CreateScaledBitmap(originalImage, maxWidth, maxHeight, true))
                                                {
                                                    // The source is stretched over the whole canvas and
                                                    // blurred with radius 25, the largest radius
                                                    // ScriptIntrinsicBlur accepts. The blurred copy then
                                                    // fills the background behind the centered image.
                                                    var blurredImage = CreateBlurredImage(originalImageWide, 25);
                                                    canvas.DrawBitmap(blurredImage, 0, 0, null);
                                                    originalImageWide.Recycle();
                                                }
                                            }
                                            else if (bgimage == "ROTATEA")
                                            {
                                                var matrix = new Matrix();

                                                // Draws sixteen copies, with r running from 80 down
                                                // to 5. The matrix keeps accumulating. The first
                                                // copy is rotated -43 degrees about the canvas
                                                // origin and then shifted by (50, -50). Each later
                                                // copy adds another 7 degrees about the origin,
                                                // which also turns the earlier shifts, plus a new
                                                // shift of (50, -50), so the last copy is at 62
                                                // degrees.
                                                for (var r = 80; r > 0; r -= 5)
                                                {
                                                    if (r == 80)
                                                    {
                                                        matrix.PostTranslate(0, 0);
                                                        matrix.PostRotate(-50);
                                                    }
                                                    matrix.PostRotate(7);
                                                    matrix.PostTranslate(50, -50);
                                                    canvas.DrawBitmap(originalImageScaled, matrix, null);
                                                }
                                            }
                                            else
                                            {
                                                // Any other value is read as a file path and drawn
                                                // at (0,0) at its own size, without scaling to the
                                                // canvas. A decode failure lands in the catch, and
                                                // the image is then drawn without a background.
                                                using (Bitmap bgImage = BitmapFactory.DecodeFile(bgimage, options))
                                                {
                                                    canvas.DrawBitmap(bgImage, 0, 0, null);
                                                    bgImage.Recycle();
                                                }
                                                
                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }

                                    // Centers the image using integer halves. In the 800×400
                                    // example on an 800×800 canvas, the image goes to (0, 200).
                                    canvas.DrawBitmap(originalImageScaled, (float)(maxWidth / 2 - width / 2), (float)(maxHeight / 2 - height / 2), null);
                                    using (Stream stream = System.IO.File.Create(targetFile))
                                    {
                                        newImage.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                                    }
                                    newImage.Recycle();
                                }
                                originalImageScaled.Recycle();
                            }
                            originalImage.Recycle();
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns a blurred copy and leaves originalBitmap unchanged. The intrinsic blur reads an
        /// allocation of the source and writes into a second allocation of the same type, which is
        /// then copied into the new bitmap. The U8_4 element means four 8-bit channels per pixel,
        /// as in Argb8888 bitmaps.
        /// </summary>
        private Bitmap CreateBlurredImage(Bitmap originalBitmap, int radius)
        {
            Bitmap blurredBitmap = Bitmap.CreateBitmap(originalBitmap);
            RenderScript rs = RenderScript.Create(Android.App.Application.Context);
            Allocation allocIn = Allocation.CreateFromBitmap(rs, originalBitmap, Allocation.MipmapControl.MipmapFull, AllocationUsage.Script);
            Allocation allocOut = Allocation.CreateTyped(rs, allocIn.Type);
            ScriptIntrinsicBlur blurScript = ScriptIntrinsicBlur.Create(rs, Android.Renderscripts.Element.U8_4(rs));
            blurScript.SetInput(allocIn);
            blurScript.SetRadius(radius);
            blurScript.ForEach(allocOut);
            allocOut.CopyTo(blurredBitmap);
            return blurredBitmap;
        }


        /// <summary>
        /// Uses the same scaling as ResizeSquare, but the JPEG has exactly the scaled size, with no
        /// canvas or background. For example, 1000×2000 with limits 500×500 gives 250×500. There is
        /// no catch here, so decode and write errors reach the caller.
        /// </summary>
        public void ResizeImage(string sourceFile, string targetFile, int maxWidth, int maxHeight)
        {

            if (File.Exists(sourceFile))
            {
                var options = new BitmapFactory.Options { InJustDecodeBounds = false };

                using (Bitmap originalImage = BitmapFactory.DecodeFile(sourceFile, options))
                {
                    if (originalImage != null)
                    {
                        int width = (int)originalImage.GetBitmapInfo().Width;
                        int height = (int)originalImage.GetBitmapInfo().Height;

                        if (height > width)
                        {
                            float heightratio = ((float)height) / maxHeight;
                            height = maxHeight;
                            width = (int)(width / heightratio);
                        }
                        else if (width > height)
                        {
                            float widthratio = ((float)width) / maxWidth;
                            width = maxWidth;
                            height = (int)(height / widthratio);
                        }
                        else
                        {
                            height = maxHeight;
                            width = maxWidth;
                        }

                        using (Bitmap originalImageScaled = Bitmap.CreateScaledBitmap(originalImage, width, height, true))
                        {
                            using (Stream stream = System.IO.File.Create(targetFile))
                            {
                                originalImageScaled.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                            }
                            originalImageScaled.Recycle();
                        }
                        originalImage.Recycle();
                    }
                }
            }
        }


        /// <summary>
        /// Builds a 1000×1250 JPEG at targetFile from at most the first ten paths in
        /// mainImagePaths, so the path list must already be filled. Images are drawn on top of
        /// bgimage when its name contains .jpg. Each image is fitted into a cell of the layout
        /// chosen by the path count and framed in white.
        /// </summary>
        public void GroupPicCreate(string targetFile, string bgimage)
        {
            // Holds layouts for 1 to 13 images on the 1000×1250 canvas. Layout k has k+1 cells,
            // each given as {left, top, width, height}. For two images, the cells are the left and
            // right halves, 500×1250 each.
            var GridList = new int[][,]
            {
                
                new int[,] { { 0, 0, 1000, 1250 } },
                new int[,] { { 0, 0, 500, 1250 }, { 500, 0, 500, 1250 } },
                new int[,] { { 0, 0, 500, 625 }, { 0, 625, 500, 625 }, { 500, 0, 500, 1250 } },
                new int[,] { { 0, 0, 500, 625 }, { 500, 0, 500, 625 }, { 0, 625, 500, 625 }, { 500, 625, 500, 625 } },
                new int[,] { { 0, 0, 500, 625 }, { 500, 0, 500, 625 }, { 0, 625, 333, 625 }, { 333, 625, 333, 625 }, { 666, 625, 333, 625 } },
                new int[,] { { 0, 0, 333, 625 }, { 333, 0, 333, 625 }, { 666, 0, 333, 625 }, { 0, 625, 333, 625 }, { 333, 625, 333, 625 }, { 666, 625, 333, 625 } },
                new int[,] { { 0, 0, 333, 625 }, { 333, 0, 333, 416 }, { 666, 0, 333, 625 }, { 0, 625, 333, 625 }, { 333, 416, 333, 416 }, { 666, 625, 333, 625 }, { 333, 832, 333, 416 } },
                new int[,] { { 0, 0, 333, 416 }, { 333, 0, 333, 625 }, { 666, 0, 333, 416 }, { 0, 416, 333, 416 }, { 333, 625, 333, 625 }, { 666, 416, 333, 416 }, { 0, 832, 333, 416 }, { 666, 832, 333, 416 } },
                new int[,] { { 0, 0, 333, 416 }, { 333, 0, 333, 416 }, { 666, 0, 333, 416 }, { 0, 416, 333, 416 }, { 333, 416, 333, 416 }, { 666, 416, 333, 416 }, { 0, 832, 333, 416 }, { 333, 832, 333, 416 }, { 666, 832, 333, 416 } },
                new int[,] { { 0, 0, 333, 312 }, { 333, 0, 333, 625 }, { 666, 0, 333, 312 }, { 0, 312, 333, 312 }, { 333, 625, 333, 625 }, { 666, 312, 333, 312 }, { 0, 625, 333, 312 }, { 666, 625, 333, 312 }, { 0, 936, 333, 312 }, { 666, 936, 333, 312 } },
                new int[,] { { 0, 0, 333, 312 }, { 333, 0, 333, 416 }, { 666, 0, 333, 312 }, { 0, 312, 333, 312 }, { 333, 416, 333, 416 }, { 666, 312, 333, 312 }, { 0, 625, 333, 312 }, { 333, 832, 333, 416 }, { 666, 625, 333, 312 }, { 0, 936, 333, 312 }, { 666, 936, 333, 312 } },
                new int[,] { { 0, 0, 333, 312 }, { 333, 0, 333, 312 }, { 666, 0, 333, 312 }, { 0, 312, 333, 312 }, { 333, 312, 333, 312 }, { 666, 312, 333, 312 }, { 0, 625, 333, 312 }, { 333, 625, 333, 312 }, { 666, 625, 333, 312 }, { 0, 936, 333, 312 }, { 333, 936, 333, 312 }, { 666, 936, 333, 312 } },
                new int[,] { { 0, 0, 250, 312 }, { 250, 0, 250, 312 }, { 500, 0, 250, 312 }, { 750, 0, 250, 312 }, { 0, 312, 250, 312 }, { 250, 312, 500, 625 }, { 750, 312, 250, 312 }, { 0, 625, 250, 312 }, { 750, 625, 250, 312 }, { 0, 936, 250, 312 }, { 250, 936, 250, 312 }, { 500, 936, 250, 312 }, { 750, 936, 250, 312 } }
            };

            var options = new BitmapFactory.Options { InJustDecodeBounds = false };

            try
            {
                using (Bitmap newImage = Bitmap.CreateBitmap(1000, 1250, Bitmap.Config.Argb8888))
                {
                    Canvas canvas = new Canvas(newImage);

                    if (!string.IsNullOrEmpty(bgimage))
                    {
                        try
                        {
                            if (bgimage.ToLower().Contains(".jpg"))
                            {
                                // The background is drawn at its own size from (0,0) and is not
                                // scaled to the canvas.
                                using (Bitmap bgImage = BitmapFactory.DecodeFile(bgimage, options))
                                {
                                    canvas.DrawBitmap(bgImage, 0, 0, null);
                                    bgImage.Recycle();
                                }
                            }
                        }
                        catch
                        {

                        }
                    }


                    // The layout follows the number of paths, not the number of images drawn. A
                    // path without .jpg in its name, or one that fails to decode, leaves its cell
                    // empty.
                    int setCount = Math.Min(mainImagePaths.Count, 10);

                    for (var cc = 0; cc < setCount; cc++)
                    {
                        try
                        {
                            string imageFile = mainImagePaths[cc];
                            if (imageFile.ToLower().Contains(".jpg"))
                            {

                                using (Bitmap originalImage = BitmapFactory.DecodeFile(imageFile, options))
                                {
                                    if (originalImage != null)
                                    {
                                        int Gl = GridList[setCount - 1][cc, 0];
                                        int Gt = GridList[setCount - 1][cc, 1];
                                        int Gw = GridList[setCount - 1][cc, 2];
                                        int Gh = GridList[setCount - 1][cc, 3];


                                        double width = originalImage.GetBitmapInfo().Width;
                                        double height = originalImage.GetBitmapInfo().Height;

                                        double fitWidth = width;
                                        double fitHeight = height;
                                        // Shrinks the image to fit its cell and never enlarges it.
                                        // Example: 800×600 in a 500×625 cell is wider in ratio and
                                        // wider than 500, so it becomes 500×375 at (Gl, Gt+124).
                                        // The result always fits, because an image wider in ratio
                                        // but no wider than the cell is already shorter than it.
                                        if (width / height > (double)Gw / Gh && width > Gw)
                                        {
                                            fitWidth = Gw;
                                            fitHeight = Gw / width * height;
                                        }
                                        else if (height > Gh)
                                        {
                                            fitWidth = Gh / height * width;
                                            fitHeight = Gh;
                                        }



                                        int left = (int)(Gl + (Gw / 2 - (fitWidth / 2)));
                                        int top = (int)(Gt + (Gh / 2 - (fitHeight / 2)));
                                        int setwidth = (int)fitWidth;
                                        int setheight = (int)fitHeight;
                                        int inset = 5;

                                        // For two to four images, some images are pushed against a
                                        // cell edge instead of centered. With two, the left image
                                        // sits at the top of the canvas and the right one at the
                                        // bottom. With three, the top-left image is right-aligned
                                        // in its cell and the one below it is left-aligned. With
                                        // four, the top-left image is right-aligned and the
                                        // bottom-right one starts at x = 500.
                                        if (setCount == 2)
                                        {
                                            if (cc == 0)
                                            {
                                                top = Gt;
                                            }
                                            if (cc == 1)
                                            {
                                                top = Gh - setheight;
                                            }
                                        }
                                        else if (setCount == 3)
                                        {
                                            if (cc == 0)
                                            {
                                                left = Gw - setwidth;
                                            }
                                            if (cc == 1)
                                            {
                                                left = Gl;
                                            }
                                        }
                                        else if (setCount == 4)
                                        {
                                            if (cc == 0)
                                            {
                                                left = Gw - setwidth;
                                            }
                                            if (cc == 3)
                                            {
                                                left = Gl;
                                            }
                                        }

                                        // A white rectangle inset 1 px inside the fitted box is
                                        // drawn first. The image is then scaled to the box minus 5
                                        // px per side and drawn 5 px in, leaving a white frame.
                                        // For example, a 500×375 box gets a 498×373 white fill and
                                        // a 490×365 image. A box of 10 px or less gives a
                                        // non-positive size, so the scaling throws, the catch
                                        // skips the image, and only the frame remains.
                                        Paint framePaint = new Paint();
                                        framePaint.Color = Android.Graphics.Color.White;
                                        framePaint.SetStyle(Paint.Style.Fill);
                                        canvas.DrawRect(left + 1, top + 1, (setwidth + left - 1), (setheight + top - 1), framePaint);

                                        using (Bitmap originalImageScaled = Bitmap.CreateScaledBitmap(originalImage, setwidth - (inset * 2), setheight - (inset * 2), true))
                                        {
                                            canvas.DrawBitmap(originalImageScaled, left + inset, top + inset, null);
                                        }




                                    }
                                }
                            }
                        }
                        catch
                        {

                        }
                    }

                    // The file is written even when no image could be drawn. It then holds only
                    // the background, or the empty canvas.
                    using (Stream stream = System.IO.File.Create(targetFile))
                    {
                        newImage.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                    }
                    newImage.Recycle();
                }





            }
            catch
            {
            }



        }





        /// <summary>
        /// Opens a system chooser for picking any openable APK document through ACTION_GET_CONTENT.
        /// The chooser is started from the application context rather than an Activity, which
        /// requires the NewTask flag.
        /// </summary>
        [Obsolete]
        public void OpenApk(string filepath)
        {
            
            Intent intent = new Intent();
            intent.AddCategory(Intent.CategoryOpenable);
            intent.SetType("application/vnd.android.package-archive");
            intent.SetAction(Intent.ActionGetContent);

            Intent target = Intent.CreateChooser(intent, string.Empty);
            target.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);

            Xamarin.Essentials.Platform.AppContext.StartActivity(target);



        }



    }
}
