/*
 * Base page that shows one loaded item of type T in detail. On load or change the data hooks call
 * ShowDataAsync, which gathers text, image, buttons and an optional header and footer from
 * overridable methods. It builds a description page and a menu button, then hands everything to
 * one of two fixed layouts chosen by LayoutStyle; Custom gets no layout here. The data comes from
 * the delegate passed to the constructor, called with an image size derived from the screen and
 * the style. A toolbar button reloads with refresh set to true.
 */
using Brimevex.Mobile.Data;
using Brimevex.Mobile.Forms.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bririvo.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bririvo.Pages.Base
{
    public abstract partial class ItemDetailsBase<T> : ContentPageBase<T>
    {
        /// <summary>
        /// Loader supplied by subclasses; GetDataAsync calls it with the same value for width and
        /// height, exactSize set to false, and the refresh flag and cache callback passed through
        /// unchanged.
        /// </summary>
        public delegate Task<DataContainer<T>> GetDataDelegate(int width, int height, bool exactSize, bool refresh, DataQuery<T>.CacheRefreshedDelegate onCacheRefreshed);
        /// <summary>
        /// Simple and Cover pick both the layout built in ShowDataAsync and the image size
        /// requested; Custom requests the 2000 maximum and builds no layout in this class.
        /// </summary>
        public enum LayoutStyle { Simple, Cover, Custom };
        private LayoutStyle _style;
        private GetDataDelegate _getData;
        public ItemDetailsBase(LayoutStyle style, GetDataDelegate getData, bool isCheckLastLoaded)
            : base(isCheckLastLoaded)
        {
            _style = style;
            _getData = getData;
            // A loading indicator fills the page until ShowSimpleLayout or ShowCoverLayout
            // replaces Content.
            Content = new LoadingIndicator();

            // Adds a refresh toolbar button whose command awaits the base LoadDataAsync with true.
            var menuItem = new ToolbarItem()
            {
                Text = "Обновить",
                Icon = "Icon_Refresh.png",
                Command = new Command(async () => await LoadDataAsync(true))
            };
            ToolbarItems.Add(menuItem);
        }

        protected override async Task<DataContainer<T>> GetDataAsync(bool refresh, DataQuery<T>.CacheRefreshedDelegate onCacheRefreshed)
        {
            // Image size is capped at 2000 in every style: Simple doubles the shorter screen side,
            // Cover doubles the longer one, and Custom keeps 2000. On a 720 by 1280 screen Simple
            // asks for 1440 and Cover for min(2560, 2000) = 2000.
            var size = 2000;
            if (_style == LayoutStyle.Simple)
            {
                size = Math.Min(Math.Min(App.Device.ScreenWidth, App.Device.ScreenHeight) * 2, 2000);
            }
            else if (_style == LayoutStyle.Cover)
            {
                size = Math.Min(Math.Max(App.Device.ScreenWidth, App.Device.ScreenHeight) * 2, 2000);
            }
            return await _getData(size, size, false, refresh, onCacheRefreshed);
        }

        /// <summary>
        /// Both a first load and a later data change rebuild the whole page through ShowDataAsync.
        /// </summary>
        protected override async Task DataLoadedAsync()
        {
            await ShowDataAsync();
        }

        protected override async Task DataChangedAsync()
        {
            await ShowDataAsync();
        }

        /// <summary>
        /// Subclasses provide the item's title, description and image URL; a null description hides
        /// the description button, and a null or empty URL leaves the page without an image.
        /// </summary>
        protected abstract string GetTitle();

        protected abstract string GetDescription();

        protected abstract string GetImageUrl();

        /// <summary>
        /// Optional views: a null header or footer is replaced in ShowDataAsync by a hidden
        /// ContentView, so the layouts can add them without null checks.
        /// </summary>
        protected virtual async Task<View> GetHeaderAsync()
        {
            return null;
        }

        protected virtual async Task<View> GetFooterAsync()
        {
            return null;
        }

        /// <summary>
        /// The navigation bar title defaults to the item title.
        /// </summary>
        protected virtual string GetPageTitle()
        {
            return GetTitle();
        }

        protected virtual string GetSubtitle()
        {
            return null;
        }

        /// <summary>
        /// Text for the button that opens the description page; it also becomes that page's title.
        /// </summary>
        protected virtual string GetDescriptionButtonText()
        {
            return "Описание";
        }

        /// <summary>
        /// The page passed in is the menu's own page, so entries can be built against it;
        /// ShowDataAsync uses the resulting item count to decide what kind of menu button to show.
        /// </summary>
        protected virtual MenuList GetMenu(Page page)
        {
            return new MenuList(page);
        }

        /// <summary>
        /// Action buttons are restyled as primary buttons by both layouts; a null list means none.
        /// </summary>
        protected virtual List<Button> GetActionButtons()
        {
            return null;
        }

        /// <summary>
        /// Add buttons keep their own style in the simple layout and are restyled white in the
        /// cover layout.
        /// </summary>
        protected virtual List<Button> GetAddButtons()
        {
            return null;
        }

        /// <summary>
        /// Collects all content from the overridable getters, builds the shared description and
        /// menu buttons, and passes them to the layout for the current style. Each call creates new
        /// views, so a data change replaces the whole page.
        /// </summary>
        protected async Task ShowDataAsync()
        {
            Title = GetPageTitle();

            // A null header or footer becomes an invisible placeholder; ShowCoverLayout later
            // reads footer.IsVisible to decide whether to show the expand arrow.
            var header = await GetHeaderAsync() ?? new ContentView() { IsVisible = false };
            var footer = await GetFooterAsync() ?? new ContentView() { IsVisible = false };
            var title = GetTitle();
            var subtitle = GetSubtitle();
            var description = GetDescription();
            var descriptionButtonText = GetDescriptionButtonText();
            var imageUrl = GetImageUrl();
            // The image URL is made absolute only when non-empty; null then means no image in both
            // the HTML view and the cover.
            var imageAbsUrl = !string.IsNullOrEmpty(imageUrl) ? Bririvo.Data.Converters.ImageUrlConverter.GetAbsoluteUrl(imageUrl) : null;
            var actionButtons = GetActionButtons();
            var addButtons = GetAddButtons();
            // Shown only when a description exists; tapping pushes a separate page that renders
            // the same title, subtitle, description and image in an HtmlView.
            var descriptionButton = new Button()
            {
                Text = descriptionButtonText,
                IsVisible = description != null
            };
            descriptionButton.Clicked += async delegate
            {
                await Navigation.PushAsync(new ContentPage()
                {
                    Title = descriptionButtonText,
                    Content = new HtmlView(title, subtitle, description, imageAbsUrl, true)
                });
            };
            var menuPage = new ContentPage() { Title = title };
            // The menu page is created first so GetMenu can build entries that refer to it. The
            // base GetMenu returns an empty menu, which gives no menu button.
            var menu = GetMenu(menuPage);
            menuPage.Content = new StackLayout()
            {
                Padding = Styles.Padding,
                Spacing = Styles.Spacing,
                Children = { new Label() { Text = title, Style = Styles.GetStyle(Styles.Name.LabelTitle) }, menu }
            };

            // With two or more menu entries the button opens the menu page; with exactly one it
            // takes that entry's text and opens the entry's page directly; with none menuButton
            // stays null and the layouts skip it.
            ButtonWithIcon menuButton = null;
            if (menu.Items.Count > 1)
            {
                menuButton = new ButtonWithIcon(ButtonWithIcon.IconPosition.Left)
                {
                    Text = "Подробнее",
                    Source = "Icon_Menu.png"
                };
                menuButton.Clicked += async delegate
                {
                    await Navigation.PushAsync(menuPage);
                };
            }
            else if (menu.Items.Count > 0)
            {
                var menuItem = menu.Items.First();
                menuButton = new ButtonWithIcon(ButtonWithIcon.IconPosition.Left)
                {
                    Text = menuItem.Text,
                };
                menuButton.Clicked += async delegate
                {
                    await Navigation.PushAsync(menuItem.GetPage());
                };
            }

            // Custom matches neither branch, so Content is left as it was.
            if (_style == LayoutStyle.Simple)
            {
                ShowSimpleLayout(title, subtitle, description, imageAbsUrl, descriptionButton, menuButton, actionButtons, addButtons, header, footer);
            }
            else if (_style == LayoutStyle.Cover)
            {
                ShowCoverLayout(title, subtitle, imageAbsUrl, descriptionButton, menuButton, actionButtons, addButtons, header, footer);
            }
        }

        /// <summary>
        /// Stacks an HtmlView with the item's text and image, then the header, then a column of
        /// buttons: action buttons first, then add buttons, then the menu button.
        /// </summary>
        private void ShowSimpleLayout(string title, string subtitle, string description, string imageAbsUrl, Button descriptionButton, ButtonWithIcon menuButton, List<Button> actionButtons, List<Button> addButtons, View header, View footer)
        {
            var htmlView = new HtmlView(title, subtitle, description, imageAbsUrl, true);
            var buttonsLayout = new StackLayout()
            {
                Padding = new Thickness(Styles.Padding, 0, Styles.Padding, Styles.Padding / 2),
                Spacing = 5
            };
            if (actionButtons != null)
            {
                foreach (var button in actionButtons)
                {
                    button.Style = Styles.GetStyle(Styles.Name.ButtonPrimary);
                    buttonsLayout.Children.Add(button);
                }
            }
            if (addButtons != null)
            {
                foreach (var button in addButtons)
                {
                    buttonsLayout.Children.Add(button);
                }
            }
            if (menuButton != null)
            {
                buttonsLayout.Children.Add(menuButton);
            }
            // The button column is hidden when no button was added, so its padding leaves no gap.
            buttonsLayout.IsVisible = buttonsLayout.Children.Any();

            // Content is set through BeginInvokeOnMainThread so the view swap runs on the UI
            // thread whichever thread the earlier awaits resumed on.
            Device.BeginInvokeOnMainThread(() =>
            {
                Content = new StackLayout()
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children = { htmlView, header, buttonsLayout }
                };
            });
        }

        /// <summary>
        /// Draws a full-screen cover: the image fills the page behind white text and buttons, and
        /// the footer sits below it in a scroll view.
        /// </summary>
        private void ShowCoverLayout(string title, string subtitle, string imageAbsUrl, Button descriptionButton, ButtonWithIcon menuButton, List<Button> actionButtons, List<Button> addButtons, View header, View footer)
        {
            // White styles are applied because these buttons sit over the image dimmed against a
            // black background.
            descriptionButton.Style = Styles.GetStyle(Styles.Name.ButtonWhite);
            if (menuButton != null)
            {
                menuButton.Style = Styles.GetStyle(Styles.Name.ButtonWithIconWhite);
            }

            // The image starts at scale 1.2 inside a black, clipped container, so the enlarged
            // edges stay hidden.
            FFImageLoading.Forms.CachedImage image;
            var imageView = new ContentView()
            {
                Content = image = new FFImageLoading.Forms.CachedImage()
                {
                    Source = imageAbsUrl == null ? null : ImageSource.FromUri(new Uri(imageAbsUrl)),
                    Aspect = Aspect.AspectFill,
                    Scale = 1.2,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                },
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true
            };
            // Over 15 seconds the image eases from 1.2 down to full size, and over 10 seconds its
            // opacity falls to 0.5 so the black background darkens it; both tick every 16 ms and
            // are keyed to this page by name.
            new Animation(v => image.Scale = v, image.Scale, 1, Easing.CubicOut).Commit(this, "Zoom", 16, 15000);
            new Animation(v => image.Opacity = v, image.Opacity, 0.5, Easing.CubicOut).Commit(this, "Opacity", 16, 10000);

            // One star-width column is added per action button, so n buttons share the row
            // equally; the row is hidden when the list is null or empty.
            var buttonsRow = new Grid()
            {
                ColumnSpacing = Styles.Spacing / 2,
                VerticalOptions = LayoutOptions.End,
                IsVisible = actionButtons != null && actionButtons.Any(),
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } }
            };
            if (actionButtons != null)
            {
                foreach (var button in actionButtons)
                {
                    button.Style = Styles.GetStyle(Styles.Name.ButtonPrimary);
                    buttonsRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    buttonsRow.Children.Add(button, buttonsRow.ColumnDefinitions.Count - 1, 0);
                }
            }

            // Second row in fixed order: the description button if visible, each add button, then
            // the menu button, each in its own equal column.
            var buttonsGrid = new Grid()
            {
                ColumnSpacing = Styles.Spacing / 2,
                VerticalOptions = LayoutOptions.End,
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } }
            };
            if (descriptionButton.IsVisible)
            {
                buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                buttonsGrid.Children.Add(descriptionButton, buttonsGrid.ColumnDefinitions.Count - 1, 0);
            }
            if (addButtons != null)
            {
                foreach (var button in addButtons)
                {
                    button.Style = Styles.GetStyle(Styles.Name.ButtonWhite);
                    buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    buttonsGrid.Children.Add(button, buttonsGrid.ColumnDefinitions.Count - 1, 0);
                }
            }
            if (menuButton != null)
            {
                buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                buttonsGrid.Children.Add(menuButton, buttonsGrid.ColumnDefinitions.Count - 1, 0);
            }

            // With three or more buttons in this row and a menu button among them, the menu
            // button's label is replaced by a shorter text; for example, description plus one add
            // button plus menu gives three children.
            if (buttonsGrid.Children.Count > 2 && menuButton != null)
            {
                menuButton.Text = "Ещё";
            }

            // The expand arrow appears only when the subclass supplied a footer, and it slides
            // from 300 units above its place down into position over one second.
            var expandImage = new FFImageLoading.Forms.CachedImage()
            {
                Source = ImageSource.FromFile("Icon_Expand_White.png"),
                TranslationY = -300,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                IsVisible = footer.IsVisible
            };
            if (expandImage.IsVisible)
            {
                new Animation(v => expandImage.TranslationY = v, expandImage.TranslationY, 0, Easing.CubicInOut).Commit(this, "ExpandImage", 16, 1000);
            }
            var contentView = new ContentView()
            {
                Padding = new Thickness(Styles.Padding, Styles.Padding * 2, Styles.Padding, Styles.Padding),
                Content = new StackLayout()
                {
                    Spacing = Styles.Spacing,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new StackLayout()
                        {
                            Spacing = Styles.Spacing,
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            Children =
                            {
                                new Label()
                                {
                                    // Titles of 100 characters or more use size 24 instead of 28.
                                    FontSize = title.Length >= 100 ? 24 : 28,
                                    FontAttributes = FontAttributes.Bold,
                                    TextColor = Color.White,
                                    Text = title,
                                    Effects =
                                    {
                                        new Effects.LabelShadowEffect()
                                        {
                                            Color = Color.Black
                                        }
                                    }
                                },
                                new Label()
                                {
                                    TextColor = Color.White,
                                    Text = subtitle,
                                    IsVisible = subtitle != null,
                                    Effects =
                                    {
                                        new Effects.LabelShadowEffect()
                                        {
                                            Color = Color.Black
                                        }
                                    }
                                }
                            }
                        },
                        new StackLayout()
                        {
                            Spacing = Styles.Spacing / 2,
                            Children = { header, buttonsRow, buttonsGrid }
                        },
                        expandImage
                    }
                }
            };
            // Both children use proportional bounds covering the whole AbsoluteLayout, so the text
            // and buttons sit on top of the image.
            AbsoluteLayout.SetLayoutBounds(imageView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(imageView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(contentView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(contentView, AbsoluteLayoutFlags.All);
            // HeightRequest is set to the page's Height, so the cover takes one screen height and
            // the footer starts below it in the scroll view.
            var absLayout = new AbsoluteLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = Height,
                Children = { imageView, contentView }
            };

            // Each size change re-applies the page's current Height to the layout.
            absLayout.SizeChanged += (sender, e) =>
            {
                ((AbsoluteLayout)sender).HeightRequest = Height;
            };

            // The ScrollView makes the footer below the cover reachable; like the simple layout,
            // it is set on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Content =
                        new ScrollView()
                        {
                            Content = new StackLayout()
                            {
                                Children =
                        {
                            absLayout,
                            footer
                        }
                            }
                        };
            });
        }
    }
}
