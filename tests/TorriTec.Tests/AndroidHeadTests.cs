using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Xunit;

namespace TorriTec.Tests
{
    /// <summary>
    /// The Android head as MainActivity joins it: toasts, local notifications, the background check
    /// service, and the exported renderers on the phone's native views.
    /// </summary>
    public class AndroidHeadTests
    {
        [Fact]
        public void ToastShowsTheSharedCodesMessage()
        {
            using var shop = new Shop();
            shop.Launch();
            shop.Tap("#ButtonMobile");
            shop.Type("#EntryMobile", "12345");
            shop.Tap("#ButtonLogin");
            Assert.Contains("[toast] لطفاً شماره موبایل را با دقت وارد نمائید", shop.Printed);
        }

        [Fact]
        public void ServiceNotifiesANewVersionAndEachPinnedNoteOnceInOrderAndATapOpensMainActivity()
        {
            using var shop = new Shop(Shop.NewerVersion);
            // The app's own start check offers the new version in a popup; the user closes it and signs in.
            shop.Launch();
            shop.Tap("#ButtonCancel");
            shop.Type("#EntryUsername", "sara");
            shop.Type("#EntryPassword", "sara12345");
            shop.Tap("#ButtonLogin");
            Assert.DoesNotContain("[notification]", shop.Printed);
            // The service's first check comes a minute after the start.
            shop.Run("wait 61");
            var shown = Regex.Matches(shop.Printed, @"\[notification\] (.*)").Select(m => m.Groups[1].Value.Trim()).ToList();
            Assert.Equal(3, shown.Count);
            Assert.StartsWith("بروز رسانی نرم افزار: آخرین نسخه 1.11 از برنامه", shown[0]);
            Assert.Equal("محصولات جدید: ۵ مدل جدید مانتو و شومیز اضافه شد", shown[1]);
            Assert.Equal("شارژ مجدد: کدهای 1011 و 1022 دوباره موجود شدند", shown[2]);

            shop.Run("notification 2");
            Assert.Matches(@"\[activity\] .*TorriTec\.Droid\.MainActivity title=محصولات جدید message=۵ مدل جدید مانتو و شومیز اضافه شد", shop.Printed);

            // The next check, two hours on, finds nothing new to announce.
            shop.Run("wait 7200");
            Assert.Equal(3, Regex.Matches(shop.Printed, @"\[notification\]").Count);
            // With what was shown forgotten, the next minute still brings no check; the next two hours do.
            File.Delete(Path.Combine(shop.Dir, "preferences.json"));
            shop.Run("wait 61");
            Assert.Equal(3, Regex.Matches(shop.Printed, @"\[notification\]").Count);
            shop.Run("wait 7200");
            Assert.Equal(6, Regex.Matches(shop.Printed, @"\[notification\]").Count);
        }

        [Fact]
        public void ShownPagesGetTheHeadsRenderersAndLongPressImageTellsTapAndLongPress()
        {
            using var shop = new Shop();
            shop.Launch();
            // The entry loses its underline and padding; the XLabel is justified.
            var entry = Control(shop, "XEntry#EntryUsername");
            Assert.Null(Get(entry, "Background"));
            Assert.Equal(new[] { 0, 0, 0, 0 }, (int[])Get(entry, "padding"));
            Assert.Equal("InterWord", Get(Control(shop, "XLabel#LabelLogin"), "JustificationMode").ToString());

            shop.Type("#EntryUsername", "sara");
            shop.Type("#EntryPassword", "sara12345");
            shop.Tap("#ButtonLogin");
            // The search bar's query plate loses its underline.
            var plate = ((IList)Get(Control(shop, "XSearchBar#SearchBarBox"), "children"))[0];
            Assert.Equal("#00000000", Get(Get(Get(plate, "Background"), "Color"), "Value").ToString());
            // A long press selects the item (its count shows), a tap on the selected image unselects it.
            var screen = shop.Run("hold " + shop.Line("LongPressImage"));
            Assert.Matches(@"Button ""1""", screen);
            screen = shop.Run("tap " + shop.Line("LongPressImage"));
            Assert.DoesNotMatch(@"Button ""1""", screen);
            // Without a selection a tap opens the product.
            Assert.Contains("ShopDetailPage", shop.Run("tap " + shop.Line("LongPressImage")));
        }

        [Fact]
        public void BasketXFramesGetTheirOwnCornersAndAnXPickerTapOpensItsPopup()
        {
            using var shop = new Shop();
            shop.SignIn();
            shop.Tap("LongPressImage");
            shop.Tap(@"Label ""\d+ عدد""");
            shop.Tap("افزودن به سبد خرید");
            shop.Run("back");
            shop.Run("flyout");
            // The header's and footer's XFrames round only their own corners (18 dp at density 2.75 = 50 px).
            var phone = Get(shop, "phone");
            var radii = ((IList)Get(Get(phone, "last"), "Shown")).Cast<object>().Where(e => e.GetType().Name == "XFrame")
                .Select(e => (float[])Get(Get(ControlOf(phone, e), "Background"), "radii")).ToList();
            Assert.Equal(new[] { new float[] { 0, 0, 50, 50, 0, 0, 0, 0 }, new float[] { 0, 0, 0, 0, 50, 50, 0, 0 } }, radii);
            // The picker's native click focuses it; the page's Focused handler opens its own popup.
            shop.Tap("#ButtonOkFactor");
            var screen = shop.Tap("#PickerProvince");
            Assert.Contains("== XPickerPopup", screen);
            Assert.DoesNotContain("[picker]", screen);
        }

        [Fact]
        public void TheVideoSlidesFullScreenButtonShowsItOverTheProductPageAndBackLeavesIt()
        {
            using var shop = new Shop();
            shop.SignIn();
            shop.Tap("LongPressImage");
            shop.Run("swipe " + shop.Line("pics/1008.jpg") + " left");
            shop.Run("swipe " + shop.Line("pics/1008") + " left");
            var screen = shop.Run("fullscreen " + shop.Line("FullScreenEnabledWebView.*1008v"));
            Assert.Matches(@"== ContentPage  \[modal\]\n +1 NativeViewWrapper video \S+/1008v\.mp4\n", screen);
            screen = shop.Run("back");
            Assert.Contains("== ShopDetailPage", screen);
            Assert.Matches(@"FullScreenEnabledWebView video \S+/1008v\.mp4", screen);
        }

        // The native view of the renderer the phone made for the element of the first line of its last
        // screen that matches.
        static object Control(Shop shop, string pattern)
        {
            var phone = Get(shop, "phone");
            var entries = (IList)Get(Get(phone, "last"), "Entries");
            return ControlOf(phone, Get(entries[shop.Line(pattern) - 1], "Element"));
        }

        // The native view of the renderer the phone made for a shown element.
        static object ControlOf(object phone, object element)
        {
            var android = AssemblyLoadContext.GetLoadContext(phone.GetType().Assembly).Assemblies.First(a => a.GetName().Name == "Android");
            var renderer = android.GetType("Xamarin.Forms.Platform.Android.Platform").GetMethod("GetRenderer").Invoke(null, new[] { element });
            Assert.NotNull(renderer);
            return Get(renderer, "Control");
        }

        // A property or field of the object or its base types, public or not.
        static object Get(object target, string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                if (type.GetProperty(name, all) is PropertyInfo property)
                    return property.GetValue(target);
                if (type.GetField(name, all) is FieldInfo field)
                    return field.GetValue(target);
            }
            throw new MissingMemberException(target.GetType().Name, name);
        }
    }
}
