/*
 * Builds the app's visual theme. Init(Settings) copies any readable color strings from theme
 * settings into the static Colors fields, then Init() rebuilds Application.Current.Resources from
 * those fields. Implicit styles are added without a key and apply to controls of their exact type;
 * named styles are keyed by a Name member's string and fetched with GetStyle. Each setter copies a
 * Color value when its style is built, so a later change to Colors shows only after Init runs
 * again. ToHexString turns a color back into a hex string, and Padding, Spacing and Sizes hold
 * fixed layout numbers.
 */
using Xamarin.Forms;
using Brimevex.Mobile.Forms.Controls;
using Bririvo.Controls;
using Bririvo.WebApi.Shared.Data.ThemeAppModel;

namespace Bririvo
{
    public static class Styles
    {
        /// <summary>
        /// Each SetColor leaves its field at the built-in default when the setting is null or
        /// unreadable, so a partial theme overrides only the colors it names. Init() must come last
        /// so that the styles are built from the updated colors.
        /// </summary>
        public static void Init(Settings settings)
        {
            SetColor(ref Colors.PrimaryAccent, settings.PrimaryAccentColor);
            SetColor(ref Colors.Background, settings.BackgroundColor);
            SetColor(ref Colors.NavbarBackground, settings.NavbarBackgroundColor);
            SetColor(ref Colors.NavbarText, settings.NavbarTextColor);
            SetColor(ref Colors.MenuBackground, settings.MenuBackgroundColor);
            SetColor(ref Colors.MenuHeaderBackground, settings.MenuHeaderBackgroundColor);
            SetColor(ref Colors.MenuGroupHeaderBackground, settings.MenuGroupHeaderBackgroundColor);
            SetColor(ref Colors.MenuGroupHeaderText, settings.MenuGroupHeaderTextColor);
            SetColor(ref Colors.MenuItemBackground, settings.MenuItemBackgroundColor);
            SetColor(ref Colors.MenuItemText, settings.MenuItemTextColor);
            SetColor(ref Colors.MenuSelectedItemBackground, settings.MenuSelectedItemBackgroundColor);
            SetColor(ref Colors.MenuSelectedItemText, settings.MenuSelectedItemTextColor);
            SetColor(ref Colors.PrimaryButtonBackground, settings.PrimaryButtonBackgroundColor);
            SetColor(ref Colors.PrimaryButtonText, settings.PrimaryButtonTextColor);
            SetColor(ref Colors.SecondaryButtonBackground, settings.SecondaryButtonBackgroundColor);
            SetColor(ref Colors.SecondaryButtonText, settings.SecondaryButtonTextColor);
            SetColor(ref Colors.DisabledButtonBackground, settings.DisabledButtonBackgroundColor);
            SetColor(ref Colors.DisabledButtonText, settings.DisabledButtonTextColor);
            SetColor(ref Colors.Text, settings.TextColor);
            SetColor(ref Colors.TextMuted, settings.TextMutedColor);
            SetColor(ref Colors.TextTitle, settings.TextTitleColor);
            SetColor(ref Colors.TextSubtitle, settings.TextSubtitleColor);
            SetColor(ref Colors.TextFormSubtitle, settings.TextFormSubtitleColor);
            SetColor(ref Colors.TextError, settings.TextErrorColor);
            SetColor(ref Colors.TextLink, settings.TextLinkColor);
            SetColor(ref Colors.TextListItemTitle, settings.TextListItemTitleColor);
            SetColor(ref Colors.EntryText, settings.EntryTextColor);
            SetColor(ref Colors.DoctorPanelBackground, settings.DoctorPanelBackgroundColor);
            SetColor(ref Colors.MessagePanelBackground, settings.MessagePanelBackgroundColor);
            Init();
        }
        /// <summary>
        /// Without an earlier Init(Settings) call, this builds the styles from the built-in
        /// defaults in Colors.
        /// </summary>
        public static void Init()
        {
            // Clear removes every resource, including any added elsewhere, and lets a second run
            // add the same keys again, since ResourceDictionary.Add throws on a key that is
            // already present.
            Application.Current.Resources.Clear();
            // Implicit style with no key: it matches ContentPage itself, and types derived from it
            // only if ApplyToDerivedTypes is set, which it is not here.
            Application.Current.Resources.Add(new Style(typeof(ContentPage)) {
                Setters = {
                    new Setter {
                        Property = VisualElement.BackgroundColorProperty,
                        Value = Colors.Background
                    }
                }
            });
            // Sets the bar background and bar text of each NavigationPage from the themed navbar
            // colors.
            Application.Current.Resources.Add(new Style(typeof(NavigationPage))
            {
                Setters = {
                    new Setter {
                        Property = NavigationPage.BarBackgroundColorProperty,
                        Value = Colors.NavbarBackground 
                    },
                    new Setter {
                        Property = NavigationPage.BarTextColorProperty,
                        Value = Colors.NavbarText
                    }
                }
            });
            // The default look of a plain Button uses the secondary colors; the primary look has
            // to be requested through the ButtonPrimary key.
            Application.Current.Resources.Add(new Style(typeof(Button))
            {
                Setters = {
                    new Setter {
                        Property = VisualElement.BackgroundColorProperty,
                        Value = Colors.SecondaryButtonBackground
                    },
                    new Setter {
                        Property = Button.TextColorProperty,
                        Value = Colors.SecondaryButtonText
                    },
                    new Setter {
                        Property = Button.HorizontalOptionsProperty,
                        Value = LayoutOptions.FillAndExpand
                    },
                }
            });
            // Explicit style stored under the string "ButtonPrimary" and returned by
            // GetStyle(Name.ButtonPrimary).
            Application.Current.Resources.Add(Name.ButtonPrimary.ToString(), new Style(typeof(Button))
            {
                Setters = {
                    new Setter {
                        Property = VisualElement.BackgroundColorProperty,
                        Value = Colors.PrimaryButtonBackground
                    },
                    new Setter {
                        Property = Button.TextColorProperty,
                        Value = Colors.PrimaryButtonText
                    },
                    new Setter {
                        Property = Button.HorizontalOptionsProperty,
                        Value = LayoutOptions.FillAndExpand
                    },
                },
                Triggers = {
                    new Trigger(typeof(Button)) {
                        // While IsEnabled is false, the trigger swaps in the disabled colors; when
                        // it turns true again, the trigger's setters are undone and the primary
                        // colors from the setters above return.
                        Property = VisualElement.IsEnabledProperty,
                        Value = false,
                        Setters = {
                            new Setter {
                                Property = VisualElement.BackgroundColorProperty,
                                Value = Colors.DisabledButtonBackground
                            },
                            new Setter {
                                Property = Button.TextColorProperty,
                                Value = Colors.DisabledButtonText
                            },
                        }
                    }
                }
            });
            // Fixed white and black, not taken from Colors, so theme settings have no effect on
            // this style.
            Application.Current.Resources.Add(Name.ButtonWhite.ToString(), new Style(typeof(Button))
            {
                Setters = {
                    new Setter {
                        Property = VisualElement.BackgroundColorProperty,
                        Value = Color.White
                    },
                    new Setter {
                        Property = Button.TextColorProperty,
                        Value = Color.Black
                    },
                    new Setter {
                        Property = Button.HorizontalOptionsProperty,
                        Value = LayoutOptions.FillAndExpand
                    },
                }
            });
            // A transparent background with TextLink text makes the button look like a link;
            // MinimumHeightRequest 30 only sets a lower bound on its height.
            Application.Current.Resources.Add(Name.ButtonLink.ToString(), new Style(typeof(Button))
            {
                Setters = {
                    new Setter {
                        Property = VisualElement.BackgroundColorProperty,
                        Value = Color.Transparent
                    },
                    new Setter {
                        Property = Button.TextColorProperty,
                        Value = Colors.TextLink
                    },
                    new Setter {
                        Property = VisualElement.MinimumHeightRequestProperty,
                        Value = 30
                    }
                }
            });
            // Smaller link variant with a fixed HeightRequest of 20. Android gets NamedSize.Small
            // where other platforms get Micro, as in every micro style below.
            Application.Current.Resources.Add(Name.ButtonMicroLink.ToString(), new Style(typeof(Button))
            {
                Setters = {
                    new Setter {
                        Property = VisualElement.BackgroundColorProperty,
                        Value = Color.Transparent
                    },
                    new Setter {
                        Property = Button.TextColorProperty,
                        Value = Colors.TextLink
                    },
                    new Setter {
                        Property = Label.FontSizeProperty,
                        Value = Device.GetNamedSize(Device.RuntimePlatform == Device.Android ? NamedSize.Small : NamedSize.Micro, typeof(Button))
                    },
                    new Setter {
                        Property = VisualElement.HeightRequestProperty,
                        Value = 20
                    }
                }
            });
            // ButtonWithIcon gets its own implicit style because the implicit Button style matches
            // only the exact Button type; it repeats the secondary colors and width.
            Application.Current.Resources.Add(new Style(typeof(ButtonWithIcon))
            {
                Setters = {
                    new Setter {
                        Property = VisualElement.BackgroundColorProperty,
                        Value = Colors.SecondaryButtonBackground
                    },
                    new Setter {
                        Property = ButtonWithIcon.TextColorProperty,
                        Value = Colors.SecondaryButtonText
                    },
                    new Setter {
                        Property = ButtonWithIcon.HorizontalOptionsProperty,
                        Value = LayoutOptions.FillAndExpand
                    },
                }
            });
            // White variant for ButtonWithIcon; like ButtonWhite, it ignores the theme.
            Application.Current.Resources.Add(Name.ButtonWithIconWhite.ToString(), new Style(typeof(ButtonWithIcon))
            {
                Setters = {
                    new Setter {
                        Property = VisualElement.BackgroundColorProperty,
                        Value = Color.White
                    },
                    new Setter {
                        Property = ButtonWithIcon.TextColorProperty,
                        Value = Color.Black 
                    },
                    new Setter {
                        Property = ButtonWithIcon.HorizontalOptionsProperty,
                        Value = LayoutOptions.FillAndExpand
                    },
                }
            });
            // Each ClickableLabel is drawn in the themed link color.
            Application.Current.Resources.Add(new Style(typeof(ClickableLabel))
            {
                Setters = {
                    new Setter {
                        Property = Button.TextColorProperty,
                        Value = Colors.TextLink
                    }
                }
            });
            // Base text color for plain Label controls; ErrorLabel has its own implicit style
            // further down.
            Application.Current.Resources.Add(new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        Property = Button.TextColorProperty,
                        Value = Colors.Text
                    }
                }
            });
            // Font size only: Small on Android and Micro elsewhere, measured for Label.
            Application.Current.Resources.Add(Name.LabelMicro.ToString(), new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        Property = Label.FontSizeProperty,
                        Value = Device.GetNamedSize(Device.RuntimePlatform == Device.Android ? NamedSize.Small : NamedSize.Micro, typeof(Label))
                    },
                }
            });
            // Same size as LabelMicro, plus the muted text color.
            Application.Current.Resources.Add(Name.LabelMicroGray.ToString(), new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        Property = Label.FontSizeProperty,
                        Value = Device.GetNamedSize(Device.RuntimePlatform == Device.Android ? NamedSize.Small : NamedSize.Micro, typeof(Label))
                    },
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = Colors.TextMuted
                    },
                }
            });
            // Span counterpart of LabelMicroGray for formatted text, using the same size and muted
            // color.
            Application.Current.Resources.Add(Name.SpanMicroGray.ToString(), new Style(typeof(Span))
            {
                Setters = {
                    new Setter {
                        Property = Span.FontSizeProperty,
                        Value = Device.GetNamedSize(Device.RuntimePlatform == Device.Android ? NamedSize.Small : NamedSize.Micro, typeof(Label))
                    },
                    new Setter {
                        Property = Span.TextColorProperty,
                        Value = Colors.TextMuted
                    },
                }
            });
            // Large named size only, with no color or weight.
            Application.Current.Resources.Add(Name.LabelLarge.ToString(), new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        Property = Label.FontSizeProperty,
                        Value = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                    },
                }
            });
            // Large, bold and in the themed title color.
            Application.Current.Resources.Add(Name.LabelTitle.ToString(), new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        Property = Label.FontSizeProperty,
                        Value = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                    },
                    new Setter {
                        Property = Label.FontAttributesProperty,
                        Value = FontAttributes.Bold
                    },
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = Colors.TextTitle
                    }
                }
            });
            // Three units above the Large named size: if Large is 22 on a platform, this style
            // uses 25.
            Application.Current.Resources.Add(Name.LabelTitleLarge.ToString(), new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        Property = Label.FontSizeProperty,
                        Value = Device.GetNamedSize(NamedSize.Large, typeof(Label)) + 3
                    },
                    new Setter {
                        Property = Label.FontAttributesProperty,
                        Value = FontAttributes.Bold
                    },
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = Colors.TextTitle
                    }
                }
            });
            // ErrorLabel text uses the Small named size and the themed error color.
            Application.Current.Resources.Add(new Style(typeof(ErrorLabel))
            {
                Setters = {
                    new Setter {
                        Property = Label.FontSizeProperty,
                        Value = Device.GetNamedSize(NamedSize.Small, typeof(ErrorLabel))
                    },
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = Colors.TextError
                    }
                }
            });
            // Medium, bold and in the themed subtitle color.
            Application.Current.Resources.Add(Name.LabelSubtitle.ToString(), new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        Property = Label.FontSizeProperty,
                        Value = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                    },
                    new Setter {
                        Property = Label.FontAttributesProperty,
                        Value = FontAttributes.Bold
                    },
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = Colors.TextSubtitle
                    }
                }
            });
            // Small, in the themed form subtitle color, with no bold.
            Application.Current.Resources.Add(Name.LabelFormSubtitle.ToString(), new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        Property = Label.FontSizeProperty,
                        Value = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                    },
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = Colors.TextFormSubtitle
                    }
                }
            });
            // Bold text in the list item title color, keeping the default size.
            Application.Current.Resources.Add(Name.LabelListItemTitle.ToString(), new Style(typeof(Label))
            {
                Setters = {
                    new Setter {
                        Property = Label.TextColorProperty,
                        Value = Colors.TextListItemTitle
                    },
                    new Setter {
                        Property = Label.FontAttributesProperty,
                        Value = FontAttributes.Bold
                    }
                }
            });
            // Every Entry gets the themed text color, a minimum height of 30 and the full
            // available width.
            Application.Current.Resources.Add(new Style(typeof(Entry))
            {
                Setters = {
                    new Setter {
                        Property = Entry.TextColorProperty,
                        Value = Colors.EntryText
                    },
                    new Setter {
                        Property = Entry.MinimumHeightRequestProperty,
                        Value = 30
                    },
                    new Setter {
                        Property = Entry.HorizontalOptionsProperty,
                        Value = LayoutOptions.FillAndExpand
                    }
                }
            });
            // One unit above the Large size measured for Label, with a minimum height of 40 to fit
            // the bigger text.
            Application.Current.Resources.Add(Name.EntryLarge.ToString(), new Style(typeof(Entry))
            {
                Setters = {
                    new Setter {
                        Property = Entry.FontSizeProperty,
                        Value = Device.GetNamedSize(NamedSize.Large, typeof(Label)) + 1
                    },
                    new Setter {
                        Property = Entry.MinimumHeightRequestProperty,
                        Value = 40
                    }
                }
            });
            // The CheckBox mark takes the themed accent color.
            Application.Current.Resources.Add(new Style(typeof(CheckBox))
            {
                Setters = {
                    new Setter {
                        Property = CheckBox.ColorProperty,
                        Value = Colors.PrimaryAccent
                    }
                }
            });
        }
        /// <summary>
        /// Keys of the explicit styles: Init() stores each one under the member's ToString() name,
        /// and every member here has a style added there, so renaming a member renames its key.
        /// </summary>
        public enum Name
        {
            ButtonPrimary,
            ButtonWhite,
            ButtonLink,
            ButtonMicroLink,
            ButtonWithIconWhite,
            LabelMicro,
            LabelMicroGray,
            LabelLarge,
            LabelTitle,
            LabelTitleLarge,
            LabelSubtitle,
            LabelFormSubtitle,
            LabelListItemTitle,
            SpanMicroGray,
            EntryLarge
        }
        /// <summary>
        /// Theme colors are mutable static fields, so SetColor can overwrite them by ref; their
        /// initial values are the defaults that stay when the settings leave a color out. The four
        /// readonly colors at the end are never themed.
        /// </summary>
        public class Colors
        {
            public static Color Background = Color.FromHex("#FFFFFF");
            public static Color PrimaryAccent = Color.FromHex("#D90000");
            public static Color NavbarBackground = Color.FromHex("#D90000");
            public static Color NavbarText = Color.FromHex("#FFFFFF");
            public static Color MenuBackground = Color.FromHex("#CCCCCC");
            public static Color MenuHeaderBackground = Color.Transparent;
            public static Color MenuGroupHeaderBackground = Color.FromHex("#F5F5F5");
            public static Color MenuGroupHeaderText = Color.FromHex("#808080");
            public static Color MenuItemBackground = Color.FromHex("#F5F5F5");
            public static Color MenuItemText = Color.FromHex("#000000");
            public static Color MenuSelectedItemBackground = Color.FromHex("#D90000");
            public static Color MenuSelectedItemText = Color.FromHex("#FFFFFF");
            public static Color PrimaryButtonBackground = Color.FromHex("#D90000");
            public static Color PrimaryButtonText = Color.FromHex("#FFFFFF");
            public static Color SecondaryButtonBackground = Color.FromHex("#CCCCCC");
            public static Color SecondaryButtonText = Color.FromHex("#000000");
            public static Color DisabledButtonBackground = Color.FromHex("#EEEEEE");
            public static Color DisabledButtonText = Color.FromHex("#999999");
            public static Color Text = Color.FromHex("#222222");
            public static Color TextMuted = Color.FromHex("#808080");
            public static Color TextTitle = Color.FromHex("#D90000");
            public static Color TextSubtitle = Color.FromHex("#444444");
            public static Color TextFormSubtitle = Color.FromHex("#333333");
            public static Color TextError = Color.FromHex("#D90000");
            public static Color TextLink = Color.FromHex("#1873EC");
            public static Color TextListItemTitle = Color.FromHex("#1873EC");
            public static Color EntryText = Color.FromHex("#000000");
            public static Color DoctorPanelBackground = Color.FromHex("#004591");
            public static Color MessagePanelBackground = Color.FromHex("#004591");
            public static readonly Color MutedRed = Color.FromHex("#a94442");
            public static readonly Color MutedGreen = Color.FromHex("#3c763d");
            public static readonly Color LightGray = Color.FromHex("#cccccc");
            public static readonly Color LightestGray = Color.FromHex("#f5f5f5");
        }
        /// <summary>
        /// Fixed layout numbers: both return 20 on every read.
        /// </summary>
        public static int Padding => 20;
        public static int Spacing => 20;
        /// <summary>
        /// Sizes in rem, converted to units by GetRemSize.
        /// </summary>
        public static class Sizes
        {
            public const double MenuGroupHeaderPaddingX = 2;
            public const double MenuGroupHeaderPaddingY = 0.5;
        }
        /// <summary>
        /// Casts the resource stored under the member's name to Style, so it works only after
        /// Init() has added the named styles.
        /// </summary>
        public static Style GetStyle(Name name)
        {
            return (Style)Application.Current.Resources[name.ToString()];
        }
        /// <summary>
        /// Scales the 0–1 R, G and B components to 0–255, truncating, and writes each as two hex
        /// digits; alpha is dropped. For example, R=1, G=0.5 and B=0 give 255, 127 and 0, which
        /// becomes "#FF7F00".
        /// </summary>
        public static string ToHexString(this Color color)
        {
            int r = (int)(color.R * 255);
            int g = (int)(color.G * 255);
            int b = (int)(color.B * 255);
            return string.Format("#{0:X2}{1:X2}{2:X2}", r, g, b);
        }
        /// <summary>
        /// Writes through ref straight into a Colors field. A null value, an unreadable string or
        /// an exception from FromHex leaves the field as it was.
        /// </summary>
        public static void SetColor(ref Color property, string value)
        {
            if (value == null)
                return;
            try
            {
                // FromHex gives Color.Default for a string it cannot read.
                var color = Color.FromHex(value);
                if (!color.IsDefault)
                    property = color;
            }
            catch
            {
            }
        }
    }
}
