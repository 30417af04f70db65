// Stand-in for Rg.Plugins.Popup: Rg.Plugins.Popup.Services.PopupNavigation, the app's popup stack (top = last).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation : IPopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (stack) return stack.ToArray(); }
        }

        // animate: the stand-in phone draws no frames, so a push or pop completes at once.
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return OnMainThread(() =>
            {
                lock (stack) stack.Add(page);
                page.Parent = Application.Current;
                page.SendAppearing();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                PopupPage page;
                lock (stack)
                {
                    if (stack.Count == 0)
                        throw new InvalidOperationException("No popup on the popup stack.");
                    page = stack[stack.Count - 1];
                    stack.RemoveAt(stack.Count - 1);
                }
                page.SendDisappearing();
                page.Parent = null;
            });
        }

        // Popups, like every view, change on the main thread; a call from another thread is queued there.
        static Task OnMainThread(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            void Run()
            {
                try { action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            }
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(Run);
            else
                Run();
            return done.Task;
        }
    }
}
