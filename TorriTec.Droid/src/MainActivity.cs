using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.CommunityToolkit.Initializer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TorriTec.Droid
{
    /// <summary>
    /// The app's start. A return link (torritec://pay?retfromapp=1&...) from the pay page arrives as
    /// the intent's data and is handed to App.
    /// </summary>
    [Activity(Label = "TorriTec", Icon = "@mipmap/icon", MainLauncher = true)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "torritec")]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            new XCTInitCaller().CallInit();
            LoadApplication(new App(Intent?.Data?.ToString() ?? ""));

            StartService(new Intent(this, typeof(MyService)));
        }
    }
}
