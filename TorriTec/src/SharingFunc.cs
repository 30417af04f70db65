using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TorriTec.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorriTec
{
    /// <summary>
    /// Share texts of products, and saving their media to the phone and handing them to other apps.
    /// </summary>
    public class SharingFunc
    {
        private readonly LgC Lg = new LgC();

        /// <summary>
        /// The product text from the share template of the settings (else the default one) with
        /// its placeholders filled. Mode 0 is a post and ends with the hashtags of the settings;
        /// mode 1 is the plain copy of the product's details, without them.
        /// </summary>
        public string CreateShareText(SearchShopItem item, int mode)
        {
            string template = Lg.GetSettingsString("EditorMatnAkharShareNew");
            if (string.IsNullOrEmpty(template))
            {
                template = StaticsText.ShareTemplate;
            }
            string otherAttr = (item.OtherAttr ?? "").Replace("\r", "").Trim();
            string text = template
                .Replace("{محصول}", App.ResourceUrl + App.LinkToProduct + item.Code)
                .Replace("{عنوان}", item.Title ?? "")
                .Replace("{کد}", item.Code ?? "")
                .Replace("{رنگ}", item.Color ?? "")
                .Replace("{مارک}", item.Mark ?? "")
                .Replace("{مشخصات کوتاه}", otherAttr.Split('\n')[0].Trim())
                .Replace("{مشخصات}", otherAttr)
                .Replace("{قیمت}", Lg.ToPol(item.Price))
                .Replace("{گروه}", HashtagWord(item.CatName));
            if (mode == 0)
            {
                text = AddHashtags(text);
            }
            return text;
        }

        /// <summary>
        /// One line per product (title, code, price) in the order given, then a hashtag of each
        /// group and the hashtags of the settings.
        /// </summary>
        public string CreateGroupShareText(IOrderedEnumerable<SearchShopItem> items)
        {
            var sb = new StringBuilder();
            var groups = new List<string>();
            foreach (SearchShopItem item in items)
            {
                sb.Append("🔸 ").Append(item.Title).Append(" - کد : ").Append(item.Code).Append(" - قیمت : ").Append(Lg.ToPol(item.Price)).Append(" تومان\n");
                string group = HashtagWord(item.CatName);
                if (group != "" && !groups.Contains(group))
                {
                    groups.Add(group);
                }
            }
            if (groups.Count > 0)
            {
                sb.Append("\n#").Append(string.Join(" #", groups));
            }
            return AddHashtags(sb.ToString().TrimEnd());
        }

        /// <summary>
        /// Saves the media into Pictures/folder (each product's main picture named newName plus its
        /// extension, or by its own name when newName is "ShareTo"), then hands the main pictures
        /// and text on. Mode 0: any app (only saved when text is ""); 1: Instagram post, each .jpg
        /// main picture redrawn 1000×1000 over the background of the settings; 2: Instagram
        /// (story); 3: Telegram; 5: Instagram post of the group picture. Instagram gets no caption,
        /// so for modes 1 and 5 it is put on the clipboard.
        /// </summary>
        public async Task SendToSocialNetwork(List<List<string>> urls, string folder, string newName, string text, int mode)
        {
            if (urls == null || !urls.Any(x => x != null && x.Any(u => !string.IsNullOrWhiteSpace(u))))
            {
                return;
            }
            string background = Lg.GetSettingsString("SelectedBgInsta");
            // A new instance for each call: the downloader keeps the paths of all its calls.
            IDownloader downloader = DependencyService.Get<IDownloader>(DependencyFetchTarget.NewInstance);
            var downloaded = new TaskCompletionSource<string[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            downloader.OnFileDownloaded += (sender, e) =>
            {
                downloaded.TrySetResult(e.FileSaved && e.Files != null ? e.Files : new string[0]);
            };
            await Task.Run(() => downloader.DownloadFile(urls, folder, newName, mode, new string[] { background }));
            string[] files = (await downloaded.Task).Where(File.Exists).Distinct().ToArray();
            if (files.Length == 0)
            {
                return;
            }
            string dir = Path.GetDirectoryName(files[0]);
            if (mode == 1)
            {
                string bgimage = background.ToLower().Contains(".jpg") ? Path.Combine(dir, background) : background;
                foreach (string file in files.Where(IsJpeg))
                {
                    await Task.Run(() => downloader.ResizeSquare(file, file, 1000, 1000, bgimage));
                }
            }
            else if (mode == 5)
            {
                string groupPicture = new DirectoryInfo(dir).GetFiles("Group_*.jpg").OrderByDescending(x => x.LastWriteTimeUtc).FirstOrDefault()?.FullName;
                if (groupPicture != null)
                {
                    files = new string[] { groupPicture };
                }
            }
            ShareFileRequest[] requests = files.Select(x => new ShareFileRequest { Title = "اشتراک گذاری", File = new ShareFile(x) }).ToArray();
            IShare share = DependencyService.Get<IShare>();
            switch (mode)
            {
                case 0:
                    if (string.IsNullOrEmpty(text))
                    {
                        DependencyService.Get<IToast>().Show("مدیا در حافظه ذخیره گردید");
                    }
                    else
                    {
                        share.ShareToAll(requests, text);
                    }
                    break;
                case 1:
                case 5:
                    if (!string.IsNullOrEmpty(text))
                    {
                        await Clipboard.SetTextAsync(text);
                        DependencyService.Get<IToast>().Show("متن پست به حافظه کپی گردید");
                    }
                    share.Instagram(requests, text);
                    break;
                case 2:
                    share.InstagramMultiple(requests, text);
                    break;
                case 3:
                    share.TelegramMultiple(requests, text);
                    break;
            }
        }

        /// <summary>
        /// Shares the invitation text with the link of the product as text.
        /// </summary>
        public Task ShareToFriends(string code)
        {
            return Share.RequestAsync(new ShareTextRequest
            {
                Title = "ارسال لینک به دوستان",
                Text = StaticsText.DostanTemplate + App.ResourceUrl + App.LinkToProduct + code
            });
        }

        public Task OpenInBrowser(string url)
        {
            return Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }

        private static bool IsJpeg(string path)
        {
            string ext = Path.GetExtension(path).ToLower();
            return ext == ".jpg" || ext == ".jpeg";
        }

        /// <summary>
        /// The word as one hashtag: spaces become '_'.
        /// </summary>
        private static string HashtagWord(string word)
        {
            return string.Join("_", (word ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private string AddHashtags(string text)
        {
            string hashtags = Lg.GetSettingsString("EditorHashtags");
            return string.IsNullOrWhiteSpace(hashtags) ? text : text + "\n\n" + hashtags.Trim();
        }
    }
}
