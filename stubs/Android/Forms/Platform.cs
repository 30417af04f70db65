// Stand-in for Xamarin.Forms.Platform.Android.Platform: the page shown by the activity with its modal
// pages (the INavigation behind Application.NavigationProxy, sending Appearing/Disappearing as the
// Android platform does), the hardware back key, and the renderers of elements:
// CreateRendererWithContext makes the renderer exported for the element's type (or its nearest base
// type that has one) and keeps it for GetRenderer; null when none is exported.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class Platform : INavigation
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        readonly List<Page> modals = new List<Page>();
        Page root;

        internal Platform()
        {
        }

        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var type = Registrar.Registered.GetHandlerType(element.GetType());
            if (type == null)
                return null;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
            renderer.SetElement(element);
            renderers.AddOrUpdate(element, renderer);
            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement bindable)
        {
            return bindable != null && renderers.TryGetValue(bindable, out var renderer) ? renderer : null;
        }

        Page Current => modals.Count > 0 ? modals[modals.Count - 1] : root;

        // A new MainPage replaces the shown page and its modal pages.
        internal void SetPage(Page page)
        {
            if (page == root)
                return;
            Current?.SendDisappearing();
            modals.Clear();
            root = page;
            Application.Current.NavigationProxy.Inner = this;
            root?.SendAppearing();
        }

        // The back key goes to the top page; unhandled, it closes a modal page. False lets the
        // activity finish.
        internal bool SendBackButtonPressed()
        {
            var top = Current;
            bool handled = top?.SendBackButtonPressed() ?? false;
            if (!handled && modals.Count > 0)
            {
                Application.Current.NavigationProxy.PopModalAsync(true);
                return true;
            }
            return handled;
        }

        IReadOnlyList<Page> INavigation.ModalStack => modals.ToList();

        IReadOnlyList<Page> INavigation.NavigationStack => new List<Page>();

        Task INavigation.PushModalAsync(Page modal) => ((INavigation)this).PushModalAsync(modal, true);

        Task INavigation.PushModalAsync(Page modal, bool animated)
        {
            Current?.SendDisappearing();
            modals.Add(modal);
            modal.SendAppearing();
            return Task.CompletedTask;
        }

        Task<Page> INavigation.PopModalAsync() => ((INavigation)this).PopModalAsync(true);

        Task<Page> INavigation.PopModalAsync(bool animated)
        {
            if (modals.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var modal = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            modal.SendDisappearing();
            Current?.SendAppearing();
            return Task.FromResult(modal);
        }

        const string Global = "is not supported globally on Android, please use a NavigationPage.";

        void INavigation.InsertPageBefore(Page page, Page before) => throw new InvalidOperationException("InsertPageBefore " + Global);
        Task<Page> INavigation.PopAsync() => throw new InvalidOperationException("PopAsync " + Global);
        Task<Page> INavigation.PopAsync(bool animated) => throw new InvalidOperationException("PopAsync " + Global);
        Task INavigation.PopToRootAsync() => throw new InvalidOperationException("PopToRootAsync " + Global);
        Task INavigation.PopToRootAsync(bool animated) => throw new InvalidOperationException("PopToRootAsync " + Global);
        Task INavigation.PushAsync(Page root) => throw new InvalidOperationException("PushAsync " + Global);
        Task INavigation.PushAsync(Page root, bool animated) => throw new InvalidOperationException("PushAsync " + Global);
        void INavigation.RemovePage(Page page) => throw new InvalidOperationException("RemovePage " + Global);
    }
}
