/*
 * Shows a message as a short Android toast using the application context; it is registered as the
 * DependencyService implementation of IToast.
 */
using Android.Widget;
using TorriTec.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(IToastRender))]
namespace TorriTec.Droid
{
    public class IToastRender : IToast
    {
        public void Show(string message)
        {
            Toast msg = Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short);
            msg.Show();
        }
    }
}
