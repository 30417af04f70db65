/*
 * Builds the side menu page entirely in code: a header with the user's picture, name and balance,
 * a list of entries that open other pages, and a settings row, all placed into the XAML element
 * MenuBodyContent. The constructor subscribes to messages from the image picker and profile pages
 * and starts a first profile load. RefreshProfile posts a profile request and stores the reply in
 * MainPageInto.GetProfile. It then builds the menu through LoadMainViewContentAsync, sends the
 * user to the login page, or shows a connection error view. The ProfileBusy flag stops a second
 * refresh from starting while one is under way.
 */
namespace TorriTec
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using TorriTec.Models;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPageContent : ContentPage
    {
        private readonly LgC Lg = new LgC();

        /// <summary>
        /// Guards RefreshProfile against overlapping requests: it is set true before the request is
        /// dispatched and set false again once the reply has been handled, including on the error
        /// path.
        /// </summary>
        public bool ProfileBusy = false;

        public MenuPageContent()
        {
            // Creates the XAML elements popupBG and MenuBodyContent, which the message handlers
            // and both view builders use, so this call must come first.
            this.InitializeComponent();

            this.BindingContext = this;

            BackgroundColor = Color.FromHex("#dbdbdb");

            // The image picker sends this when it closes, hiding the overlay that the profile
            // picture tap made visible before opening the picker.
            MessagingCenter.Subscribe<Views.ImagePickerPage>(this, "hidepopupBG", sender =>
            {
                this.popupBG.IsVisible = false;
            });

            // The image picker and the profile page both send RefreshProfile after the user's data
            // changes, so the header is rebuilt with the new picture or name.
            MessagingCenter.Subscribe<Views.ImagePickerPage>(this, "RefreshProfile", sender =>
            {
                this.RefreshProfile();
            });

            MessagingCenter.Subscribe<Views.ProfilePage>(this, "RefreshProfile", sender =>
            {
                this.RefreshProfile();
            });

            // Starts the first load off the constructor's thread; RefreshProfile moves its own
            // work onto the main thread, so the UI is never touched from this background task.
            Task.Run(async () =>
            {
                await RefreshProfile();
            });
        }

        /// <summary>
        /// Fetches the profile and rebuilds the page content from it. A call made while ProfileBusy
        /// is true does nothing. The result is a completed task holding true whether or not a
        /// refresh started, because the request and view update run later inside the dispatched
        /// lambda, so awaiting this does not wait for them.
        /// </summary>
        private Task<bool> RefreshProfile()
        {
            if (!ProfileBusy)
            {
                ProfileBusy = true;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Posts a NullRequest with a null body to the "profile" endpoint and keeps the
                    // ProfileResponse in the shared MainPageInto.GetProfile, where
                    // LoadMainViewContentAsync reads it.
                    MainPageInto.GetProfile = await App.rcs.ClientPostAsync<NullRequest, ProfileResponse>("profile", null);

                    // A null reply is handled as a failed connection and shows the error view
                    // below. A reply that arrives with Status false is handled as a rejected
                    // session.
                    if (MainPageInto.GetProfile != null)
                    {
                        if (MainPageInto.GetProfile.Status == true)
                        {
                            LoadMainViewContentAsync();
                        }
                        else
                        {
                            // Clears the stored credentials and the logged-in flag, then awaits
                            // the save so they are persisted before the login page replaces the
                            // whole app page.
                            Application.Current.Properties["InitKey"] = "";
                            Application.Current.Properties["Token"] = "";
                            Application.Current.Properties["GUID"] = "";
                            Application.Current.Properties["LoggedIn"] = false;
                            await Application.Current.SavePropertiesAsync();

                            Application.Current.MainPage = new LoginPage();
                        }
                    }
                    else
                    {
                        // Builds the connection error view: an alert image, a red message asking
                        // the user to close the app and check the connection, and a close button.
                        var BodyContent = new StackLayout()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = new Thickness(1, 0, 0, 0),
                            Padding = 20,
                            BackgroundColor = Color.White,
                            Spacing = 0
                        };

                        var AlertImg = new Image()
                        {
                            Source = Lg.EmbededImage("Alert1.png"),
                            WidthRequest = 64,
                            HeightRequest = 64
                        };

                        var InternetErrorLabel = new Label()
                        {
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Padding = 20,
                            Text = "متاسفانه ارتباط اینترنتی شما با سرور برقرار نیست، لطفاً اپلیکیشن را ببندید و بعد از بررسی ارتباط اینترنتی گوشی خود، دوباره اپلیکیشن را باز کنید.",
                            TextColor = Color.FromHex("#ff0000"),
                            FontAttributes = FontAttributes.Bold,
                            HorizontalTextAlignment = TextAlignment.Center
                        };

                        var CloseButton = new Button()
                        {
                            Text = "بستن اپلیکیشن",
                            BackgroundColor = Color.Red,
                        };

                        // Tries three ways of ending the app in turn; any exception from them is
                        // swallowed, so the click handler never throws.
                        CloseButton.Clicked += (sender, e) =>
                        {
                            try
                            {
                                Application.Current.Quit();
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                                System.Environment.Exit(0);
                            }
                            catch { }
                        };

                        BodyContent.Children.Add(AlertImg);
                        BodyContent.Children.Add(InternetErrorLabel);
                        BodyContent.Children.Add(CloseButton);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.MenuBodyContent.Content = BodyContent;
                        });
                    }
                    // Cleared whatever came back, so a later refresh is not ignored.
                    ProfileBusy = false;
                });
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Builds the full menu view from MainPageInto.GetProfile. It returns without changing the
        /// page when the profile or its UInfo list is null. Only the first UInfo entry is used for
        /// the picture and name.
        /// </summary>
        private void LoadMainViewContentAsync()
        {
            if (MainPageInto.GetProfile == null) return;
            if (MainPageInto.GetProfile.UInfo == null) return;

            var BodyContent = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(1, 0, 0, 0),
                BackgroundColor = Color.White,
                Spacing = 0
            };

            // FirstOrDefault gives null for an empty list, and the code below reads fields of this
            // value directly.
            var UserInfo = MainPageInto.GetProfile.UInfo.FirstOrDefault();

            //خوش آمد
            var header = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                FlowDirection = FlowDirection.RightToLeft,
                HeightRequest = 94,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromHex("#fafafa")
            };

            // Holds the welcome and balance labels stacked vertically. In the right-to-left header
            // it sits between the picture, which comes first and so sits rightmost, and the
            // dismiss button.
            var headerUser = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            //تصویر شخص
            Frame ProfilePicFrame = new Frame()
            {
                Margin = 5,
                BorderColor = Color.Gray,
                HasShadow = false,
                CornerRadius = 34,
                HeightRequest = 68,
                WidthRequest = 68,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = new Frame()
                {
                    BorderColor = Color.FromHex("#cccccc"),
                    HasShadow = false,
                    CornerRadius = 30,
                    HeightRequest = 60,
                    WidthRequest = 60,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Content = new FFImageLoading.Forms.CachedImage()
                    {
                        Source = UserInfo.Picture != "" ? (ImageSource)UserInfo.Picture : Lg.EmbededImage("uprofile.png"),
                        LoadingPlaceholder = Lg.EmbededImage("uprofile.png"),
                        Aspect = Aspect.AspectFill,
                        HeightRequest = 68,
                        WidthRequest = 68
                    }
                }
            };

            // Tapping the picture shows the popupBG overlay and opens the image picker modally;
            // the overlay stays visible until the picker sends "hidepopupBG".
            var ImagePickerGR = new TapGestureRecognizer();
            ImagePickerGR.Tapped += async (sender, e) =>
            {
                popupBG.IsVisible = true;
                await Navigation.PushModalAsync(new Views.ImagePickerPage(), true);
            };
            ProfilePicFrame.GestureRecognizers.Add(ImagePickerGR);

            var Welcome = new Label()
            {
                TextColor = Color.FromHex("#262626"),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Text = "سلام " + UserInfo.Name + " " + UserInfo.SurName + " عزیز"
            };

            // Shows the account balance taken from the profile reply, not from the UInfo entry.
            var Mojodi = new Label()
            {
                TextColor = Color.FromHex("#34a853"),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Text = $"موجودی حساب شما : {Lg.ToPol(MainPageInto.GetProfile.Mojodi)} تومان"
            };

            var MojodiGR = new TapGestureRecognizer();
            // Tapping the balance reloads the profile and rebuilds the whole view. The returned
            // task is not awaited, and a tap made while a refresh is running is ignored because of
            // ProfileBusy.
            MojodiGR.Tapped += (sender, e) =>
            {
                RefreshProfile();
            };
            Mojodi.GestureRecognizers.Add(MojodiGR);

            var DismissButton = new ImageButton()
            {
                BackgroundColor = Color.FromHex("#fafafa"),
                WidthRequest = 46,
                HeightRequest = 46,
                Padding = new Thickness(11),
                Source = Lg.EmbededImage("back72.png"),
                Margin = new Thickness(-1, 0, 0, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Returns the user to the first page of the CarouselPage that holds this one.
            DismissButton.Clicked += OnDismissButtonClicked;

            //نشانگر پروفایل
            var ProfileActivityIndicator = new ActivityIndicator()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.LightGray,
                IsVisible = true,
                IsRunning = true
            };

            header.Children.Add(ProfilePicFrame);
            headerUser.Children.Add(Welcome);
            headerUser.Children.Add(Mojodi);
            header.Children.Add(headerUser);
            header.Children.Add(DismissButton);

            BodyContent.Children.Add(header);

            BodyContent.Children.Add(new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#dbdbdb"),
            });

            BodyContent.Children.Add(ProfileActivityIndicator);

            // GridItemsLayout with a span of 1 gives a single vertical column. SelectionMode
            // Single is what raises SelectionChanged when the user taps an entry.
            var collection = new CollectionView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                SelectionMode = SelectionMode.Single,
                ItemsLayout = new GridItemsLayout(1, ItemsLayoutOrientation.Vertical),
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each row is 48 high, with a fixed 52 wide icon column and a star column
                    // taking the rest. Right-to-left flow puts the icon on the right.
                    var grid = new Grid()
                    {
                        FlowDirection = FlowDirection.RightToLeft,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition() { Width = 52 },
                            new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                        },
                        RowDefinitions =
                        {
                            new RowDefinition() { Height = 48 },
                        }
                    };

                    var image = new Image()
                    {
                        WidthRequest = 24,
                        HeightRequest = 24,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };

                    // Each item's Picture is a file name string, turned into an image source by
                    // ImageResourceConverter.
                    image.SetBinding(Image.SourceProperty, "Picture", converter: new Converter.ImageResourceConverter());

                    var description = new Label()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.FromHex("#262626"),
                        VerticalTextAlignment = TextAlignment.Center
                    };

                    description.SetBinding(Label.TextProperty, "Description");

                    grid.Children.Add(image, 0, 0);
                    grid.Children.Add(description, 1, 0);

                    return grid;
                })
            };

            // Twelve entries, each holding the page type that OnMenuSelectionChanged opens. The
            // basket entry is the one exception: it opens the flyout instead of creating a page.
            collection.ItemsSource = new[]
            {
                new MenuList{ Description = "سبد خرید فعلی من", Picture = "basket96g.png", TargetType = typeof(Views.BasketPage) },
                new MenuList{ Description = "شارژ اعتبار حساب", Picture = "moneycharge96g.png", TargetType = typeof(Views.ChargePage) },
                new MenuList{ Description = "فاکتورهای خرید من", Picture = "archive96g.png", TargetType = typeof(Views.FactorsPage) },
                new MenuList{ Description = "گزارش دریافتی و پرداختی ها", Picture = "importexport96g.png", TargetType = typeof(Views.BankPayPage) },
                new MenuList{ Description = "ویرایش پروفایل", Picture = "profile96g.png", TargetType = typeof(Views.ProfilePage) },
                new MenuList{ Description = "تغییر رمز حساب", Picture = "changepassword96g.png", TargetType = typeof(Views.ChangePasswordPage) },
                new MenuList{ Description = "تماس با پشتیبانی", Picture = "contactus96g.png", TargetType = typeof(Views.ContactUsPage) },
                new MenuList{ Description = "درباره برنامه", Picture = "about96g.png", TargetType = typeof(Views.AboutPage) },
                new MenuList{ Description = "آموزش و راهنمائی", Picture = "help96g.png", TargetType = typeof(Views.HelpPage) },
                new MenuList{ Description = "بروزرسانی برنامه", Picture = "update96g.png", TargetType = typeof(Views.UpgradePage) },
                new MenuList{ Description = "دعوت از دوستان", Picture = "prize96g.png", TargetType = typeof(Views.PrizePage) },
                new MenuList{ Description = "خروج از حساب", Picture = "logout96g.png", TargetType = typeof(Views.LogOutPage) },
            };

            collection.SelectionChanged += OnMenuSelectionChanged;

            BodyContent.Children.Add(collection);

            ProfileActivityIndicator.IsVisible = false;

            //تنظیمات
            var settingsGrid = new Grid()
            {
                FlowDirection = FlowDirection.RightToLeft,
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = 52 },
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                },
                RowDefinitions =
                {
                    new RowDefinition() { Height = 48 },
                },
                Children =
                {
                    new Image()
                    {
                        // Added with no position, so it goes to column 0, row 0. The label below
                        // uses the three-value initializer form to go to column 1, row 0.
                        Source = Lg.EmbededImage("settings96g.png"),
                        WidthRequest = 24,
                        HeightRequest = 24,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    },
                    {
                        new Label()
                        {
                            Text = "تنظیمات",
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            TextColor = Color.FromHex("#262626"),
                            VerticalTextAlignment = TextAlignment.Center
                        }, 1, 0
                    }
                }
            };

            var SettingsTapGestureRecognizer = new TapGestureRecognizer();
            // The recognizer is attached to settingsGrid, so sender is that grid. It is tinted for
            // 100 ms as tap feedback, then reset to white before SettingsPage is opened modally
            // without animation.
            SettingsTapGestureRecognizer.Tapped += async (sender, e) =>
            {
                var gridlayer = (Grid)sender;
                gridlayer.BackgroundColor = Color.FromHex("#fafafa");
                await Task.Delay(100);
                gridlayer.BackgroundColor = Color.FromHex("#ffffff");
                await Navigation.PushModalAsync(new SettingsPage(), false);
            };
            settingsGrid.GestureRecognizers.Add(SettingsTapGestureRecognizer);

            BodyContent.Children.Add(new BoxView()
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#dbdbdb"),
            });

            BodyContent.Children.Add(settingsGrid);

            Device.BeginInvokeOnMainThread(() =>
            {
                this.MenuBodyContent.Content = BodyContent;
            });

            // Clears the busy flag here as well, so it is also false after a direct build.
            ProfileBusy = false;
        }

        /// <summary>
        /// Opens the page for the tapped entry. For the basket entry, it opens the flyout when the
        /// main page is a FlyoutPage. Other entries are created through Activator.CreateInstance,
        /// which needs a public parameterless constructor, and pushed modally after a 100 ms pause.
        /// </summary>
        protected async void OnMenuSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var TargetType = (e.CurrentSelection.FirstOrDefault() as MenuList)?.TargetType;

            if (TargetType != null)
            {
                if (TargetType == typeof(Views.BasketPage))
                {
                    await Task.Delay(100);

                    if (Application.Current.MainPage is FlyoutPage mdp)
                    {
                        mdp.IsPresented = true;
                    }
                }
                else
                {
                    var page = (Page)Activator.CreateInstance(TargetType);

                    await Task.Delay(100);

                    await Navigation.PushModalAsync(page, false);
                }
            }

            ((CollectionView)sender).SelectedItem = null;
        }

        protected void OnDismissButtonClicked(object sender, EventArgs args)
        {
            (this.Parent as CarouselPage).CurrentPage = (this.Parent as CarouselPage).Children[0];
        }
    }
}
