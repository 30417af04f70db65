/*
 * A modal page that fades a label's text from black to red every second without end, and whose
 * buttons either pop a modal page or push another one. A flag set before each push makes the
 * page's next disappearance also pop a modal page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CStarPageContent : ContentPage
    {
        /// <summary>
        /// Set to true by each push handler and read in OnDisappearing; nothing sets it back to
        /// false.
        /// </summary>
        bool Popthis = false;

        public CStarPageContent()
        {
            InitializeComponent();

            // Over 1000 ms at 16 ms frames the red channel runs from 0 to 1, so halfway through v
            // is 0.5 and the text is half red; the repeat callback returns true, so the cycle
            // restarts forever.
            new Animation(v => LabelCommingsoon.TextColor = Color.FromRgb(v, 0, 0), 0, 1, Easing.SinInOut).Commit(LabelCommingsoon, "AnimationLabelAlert", 16, 1000, null, null, () => true);

        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // The page only disappears to close (every button that covers it sets Popthis), so its
            // endless animation ends here.
            LabelCommingsoon.AbortAnimation("AnimationLabelAlert");

            if (Popthis)
            {
                await Navigation.PopModalAsync(false);
            }

        }

        protected async void OnHomeButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PopModalAsync(false);
        }

        protected async void OnSearchButtonClicked(object sender, EventArgs args)
        {
            Popthis = true;
            // Disabling the page while the push is awaited keeps a second tap from pushing a
            // second page.
            IsEnabled = false;

            await Navigation.PushModalAsync(new SearchPageContent(), false);

            IsEnabled = true;
        }

        protected async void OnAddButtonClicked(object sender, EventArgs args)
        {
            Popthis = true;
            IsEnabled = false;
			
            await Navigation.PushModalAsync(new AddPageContent(), false);

            IsEnabled = true;
        }


        protected async void OnElanatButtonClicked(object sender, EventArgs args)
        {
            Popthis = true;
            IsEnabled = false;

            await Navigation.PushModalAsync(new ElanatPageContent(), false);

            IsEnabled = true;
        }

        protected async void OnCStarButtonClicked(object sender, EventArgs args)
        {
            Popthis = true;
            IsEnabled = false;

            await Navigation.PushModalAsync(new CStarPageContent(), false);

            IsEnabled = true;
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync(false);
            // Returning true marks the back press as handled, so only this pop runs; it is not
            // awaited.
            return true;

        }

    }
}
