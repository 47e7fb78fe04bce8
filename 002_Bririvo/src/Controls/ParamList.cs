/*
 * Builds a vertical list of titled values that grows from its Items collection. The
 * CollectionChanged handler turns each item added to Items into a small stack and appends it to
 * Children. The stack holds a title label styled by TitleStyle and a text label that takes the
 * item's font attributes, colour, text and formatted text. Only Add notifications produce rows.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Brimevex.Mobile.Forms.Controls;
using Xamarin.Forms;

namespace Bririvo.Controls
{
    public class ParamList : StackLayout
    {
        public ParamList()
        {
            // The gap between rows is one and a half times the shared spacing unit.
            Spacing = Styles.Spacing * 1.5f;

            TitleStyle = TitleStyles.Prominent;
            Items = new ObservableCollection<Item>();

            Items.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                    foreach (Item item in e.NewItems)
                    {
                        var itemTitleLabel = new Label
                        {
                            Text = item.Title,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        // TitleStyle is read when an item is added, so changing it later restyles
                        // only items added afterwards.
                        switch (TitleStyle)
                        {
                            case TitleStyles.Micro:  itemTitleLabel.Style = Styles.GetStyle(Styles.Name.LabelMicroGray); break;
                            case TitleStyles.Prominent: itemTitleLabel.Style = Styles.GetStyle(Styles.Name.LabelSubtitle); break;
                        }

                        Children.Add(new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            Children =
                            {
                                itemTitleLabel,
                                new Label
                                {
                                    FontAttributes = item.TextFontAttributes,
                                    TextColor = item.TextColor,
                                    Text = item.Text,
                                    FormattedText = item.FormattedText
                                }
                            }
                        });
                    }
            };
        }

        /// <summary>
        /// The private setter keeps the one collection whose CollectionChanged handler the
        /// constructor hooked, because a replaced collection would not be rendered.
        /// </summary>
        public ObservableCollection<Item> Items { get; private set; }

        public TitleStyles TitleStyle { get; set; }

        public class Item
        {
            /// <summary>
            /// New items start visible with black text.
            /// </summary>
            public Item()
            {
                IsVisible = true;
                TextColor = Color.Black;
            }

            public string Title { get; set; }

            public string Text { get; set; }
            public FontAttributes TextFontAttributes { get; set; }
            public Color TextColor { get; set; }
            public FormattedString FormattedText { get; set; }

            public bool IsVisible { get; set; }
        }

        /// <summary>
        /// Picks the label style for item titles: Micro uses the small gray style and Prominent the
        /// subtitle style.
        /// </summary>
        public enum TitleStyles
        {
            Micro,
            Prominent
        }
    }
}
