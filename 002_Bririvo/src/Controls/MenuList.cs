/*
 * A tappable list of menu entries, each of which opens a page pushed onto this view's Navigation.
 * Items is the ListView's source. A tap moves the IsSelected flag to the tapped item. Each cell
 * binds to that flag and recolours itself. When the host page appears again, the flag and the
 * ListView selection are cleared. As a result, returning from a pushed page shows no highlight.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace Bririvo.Controls
{
	public class MenuList : ContentView
	{
		#region Public Constructors

		public MenuList(Page page)
		{
			_page = page;
			_page.Appearing += async (sender, e) => {
				// _selectedItem keeps its reference after clearing, so the next tap simply sets
				// IsSelected false on it again.
				if (_selectedItem != null) {
					_selectedItem.IsSelected = false;
					_listView.SelectedItem = null;
				}
			};

			Items = new List<MenuItem>();

			_listView = new ListView {
				VerticalOptions = LayoutOptions.FillAndExpand,
				ItemTemplate = new DataTemplate(typeof(MenuItemCell)),
				HasUnevenRows = true,
				ItemsSource = Items,
				SeparatorColor = Styles.Colors.LightGray
			};

			_listView.ItemTapped += async (sender, e) => {
				var item = (MenuItem)e.Item;
				if (_selectedItem != null)
					_selectedItem.IsSelected = false;

				_selectedItem = item;

				if (_selectedItem != null) {
					_selectedItem.IsSelected = true;
					// GetPage is called on every tap. It must be set, or invoking the null
					// delegate throws NullReferenceException.
					await Navigation.PushAsync(item.GetPage());
				}
			};

			Content = _listView;
		}

		#endregion Public Constructors

		#region Public Properties

		public object SelectedItem
		{
			get { return _listView.SelectedItem; }
			set { _listView.SelectedItem = value; }
		}

		public List<MenuItem> Items { get; private set; }

		#endregion Public Properties

		#region MenuItem

		/// <summary>
		/// The bindable data for one row. Each notifying setter raises PropertyChanged, even when
		/// the value does not change.
		/// </summary>
		public class MenuItem : INotifyPropertyChanged
		{
			#region Private Fields

			private string _text;
			private string _subtitle;
			private bool _isSelected;

			#endregion Private Fields

			#region Public Events

			public event PropertyChangedEventHandler PropertyChanged;

			#endregion Public Events

			#region Public Properties

			public string Text
			{
				get { return _text; }
				set
				{
					_text = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
				}
			}

			public string Subtitle
			{
				get { return _subtitle; }
				set
				{
					_subtitle = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Subtitle)));
				}
			}

			/// <summary>
			/// Not notified; it is only read when the row is tapped.
			/// </summary>
			public Func<Page> GetPage { get; set; }

			public bool IsSelected
			{
				get { return _isSelected; }
				set
				{
					_isSelected = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
				}
			}

			#endregion Public Properties
		}

		#endregion MenuItem

		#region MenuItemCell

		public class MenuItemCell : ViewCell
		{
			#region Public Constructors

			public MenuItemCell()
			{
				// Binds the cell's IsSelected to the row item's IsSelected, so setting the flag on
				// a MenuItem recolours its cell.
				SetBinding(IsSelectedProperty, new Binding(nameof(IsSelected)));

				_subtitleLabel = new Label {
					Style = Styles.GetStyle(Styles.Name.LabelMicroGray),
					VerticalOptions = LayoutOptions.Center
				};

				_subtitleLabel.SetBinding(Label.TextProperty, new Binding($"{nameof(MenuItem.Subtitle)}"));
				// The subtitle label is hidden only for a null Subtitle. An empty string still
				// counts as visible.
				_subtitleLabel.SetBinding(IsVisibleProperty, new Binding($"{nameof(MenuItem.Subtitle)}", converter: new SubtitleIsVisibleConverter()));

				_textLabel = new Label {
					VerticalOptions = LayoutOptions.Center,
				};

				_textLabel.SetBinding(Label.TextProperty, new Binding($"{nameof(MenuItem.Text)}"));

				_wrapperView = new StackLayout {
					Padding = new Thickness(0, 10),
					Spacing = Styles.Spacing,
					Orientation = StackOrientation.Horizontal,
					Children = {
						new BoxView {
							BackgroundColor = Styles.Colors.PrimaryAccent,
							WidthRequest = 5
						}, new StackLayout {
							Padding = new Thickness(Styles.Padding, Styles.Padding / 2),
							VerticalOptions = LayoutOptions.Center,
							Children = {
								_subtitleLabel,
								_textLabel
							}
						}
					}
				};

				View = _wrapperView;
			}

			#endregion Public Constructors

			#region Public Properties

			public bool IsSelected
			{
				get { return (bool)GetValue(IsSelectedProperty); }
				set { SetValue(IsSelectedProperty, value); }
			}

			/// <summary>
			/// The propertyChanging callback applies the colours before the new value is stored.
			/// Selected gives white text, not selected gives black. The accent or white background
			/// is set only on Android.
			/// </summary>
			public static readonly BindableProperty IsSelectedProperty =
				BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(MenuItemCell), default(bool), BindingMode.OneWay,
				propertyChanging: (obj, oldValue, newValue) => {
					var cell = (MenuItemCell)obj;
					if ((bool)newValue) {
						if (Device.RuntimePlatform == Device.Android)
							cell._wrapperView.BackgroundColor = Styles.Colors.PrimaryAccent;
						cell._textLabel.TextColor = Color.White;
					} else {
						if (Device.RuntimePlatform == Device.Android)
							cell._wrapperView.BackgroundColor = Color.White;
						cell._textLabel.TextColor = Color.Black;
					}
				});

			#endregion Public Properties

			#region Private Properties

			private Label _subtitleLabel { get; set; }
			private Label _textLabel { get; set; }
			private StackLayout _wrapperView { get; set; }

			#endregion Private Properties

			#region Private Classes

			/// <summary>
			/// One-way only: Convert yields true for any non-null value, and ConvertBack always
			/// throws.
			/// </summary>
			private class SubtitleIsVisibleConverter : IValueConverter
			{
				public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => value != null;
				public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
			}

			#endregion Private Classes
		}

		#endregion MenuItemCell

		#region Private Fields

		private Page _page;
		private ListView _listView;
		private MenuItem _selectedItem;

		#endregion Private Fields
	}
}
