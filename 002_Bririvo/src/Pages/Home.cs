/*
 * Builds the app's main screen: a slide-out menu and a content area that shows the page of the
 * chosen menu entry. The menu is a list of groups, each group being a list of items under a header
 * text. The same list of groups drives the list view and the lookup by item type. A tap or a call
 * by type goes to SelectMenuItemAsync, which runs the item's optional action and then, if the item
 * gives a page, closes the menu, moves the selected flag to that item and sets the content area to
 * a new navigation page. Each row binds to its item, so changing the item's IsSelected recolours
 * the row.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Image = Xamarin.Forms.Image;

namespace Bririvo.Pages
{
	public class Home : MasterDetailPage
	{
		#region Members: Private

		/// <summary>
		/// The list view uses this same list object as its ItemsSource, and GetMenuItem searches
		/// it.
		/// </summary>
		List<MenuItemGroup> _menuItems;
		ListView _menuListView;
		/// <summary>
		/// Выбранный пункт меню.
		/// </summary>
		MenuItem _selectedItem;

		#endregion

		#region Constructors

		public Home(List<MenuItemGroup> menuItems, View logoView)
		{
			_menuItems = menuItems;

			// ListView для меню.
			_menuListView = new ListView
			{
				Header = logoView,
				BackgroundColor = Styles.Colors.MenuBackground,
				SeparatorVisibility = SeparatorVisibility.None,
				SeparatorColor = Color.Transparent,
				HasUnevenRows = true,
				IsGroupingEnabled = true,
				ItemTemplate = new DataTemplate(typeof(MenuItemCell)),
				GroupHeaderTemplate = new DataTemplate(() =>
				{
					// The group header's binding context is the MenuItemGroup, so the "Text"
					// binding shows the group's Text.
					var label = new Label
					{
						VerticalOptions = LayoutOptions.End,
						Style = Styles.GetStyle(Styles.Name.LabelMicro),
						TextColor = Styles.Colors.MenuGroupHeaderText,
					};
					label.SetBinding(Label.TextProperty, "Text");
					return new ViewCell
					{
						View = new ContentView
						{
							BackgroundColor = Styles.Colors.MenuGroupHeaderBackground,
							Padding = new Thickness(App.Device.GetRemSize(Styles.Sizes.MenuGroupHeaderPaddingX), App.Device.GetRemSize(Styles.Sizes.MenuGroupHeaderPaddingY)),
							Content = label
						}
					};
				}),
				ItemsSource = _menuItems
			};
			// Rows are created only from MenuItemCell over MenuItem objects, so the tapped item is
			// cast straight to MenuItem.
			_menuListView.ItemTapped += async (sender, e) => await SelectMenuItemAsync((MenuItem)e.Item);

			// Главная страница (страница меню).
			Master = new ContentPage
			{
				Title = "Меню",
				Icon = "Icon_Slideout",
				Padding = new Thickness(0, Device.RuntimePlatform == Device.iOS ? 50 : 0, 0, 0),
				BackgroundColor = Styles.Colors.MenuBackground,
				Content = _menuListView
			};

			// Детальная страница (страница контента).
			Detail = new ContentPage();

			// Fires both when the menu opens and when it closes, and hides the on-screen keyboard
			// each time.
			IsPresentedChanged += delegate { App.Device.HideKeyboard(); };
		}

		public Home(List<MenuItemGroup> menuItems, View logoView, MenuItemType selectItemType)
			: this(menuItems, logoView)
		{
			// If no item has the requested type, nothing is selected and the empty content page
			// from the other constructor stays in place.
			var item = GetMenuItem(selectItemType);
			if (item != null)
			{
				SelectMenuItemAsync(item);
			}
		}

		#endregion

		#region Members: Public

		public MenuItem GetMenuItem(MenuItemType itemType)
		{
			// Flattens the groups in order and returns the first item with the given type, or null
			// if there is none. If two groups both hold an About item, the one in the earlier
			// group is returned.
			return _menuItems.SelectMany(o => o.Select(o1 => o1)).Where(o => o.ItemType == itemType).FirstOrDefault();
		}

		public async Task SelectMenuItemAsync(MenuItem item)
		{
			// An item without GetPage passes a null page, so only its InvokeAsync runs and the
			// content area stays unchanged.
			await SelectMenuItemAsync(item, item.GetPage?.Invoke());
		}

		public async Task SelectMenuItemAsync(MenuItemType itemType)
		{
			var item = GetMenuItem(itemType);
			if (item != null)
			{
				await SelectMenuItemAsync(item);
			}
		}

		/// <summary>
		/// The list's selection is set first and the item's action is awaited before any page is
		/// shown, so the action finishes before the content area changes.
		/// </summary>
		public async Task SelectMenuItemAsync(Home.MenuItem item, Page page)
		{
			_menuListView.SelectedItem = item;

			if (item.InvokeAsync != null)
			{
				await item.InvokeAsync();
			}

			if (page != null)
			{
				// Закрываем меню.
				IsPresented = false;

				// The old item's flag is cleared before the new one is set, so only one row is
				// highlighted. Picking the same item again still leaves it set to true.
				if (_selectedItem != null)
				{
					_selectedItem.IsSelected = false;
				}

				_selectedItem = item;

				if (_selectedItem != null)
				{
					_selectedItem.IsSelected = true;
					// A new NavigationPage is created on each selection, so the previous content's
					// navigation stack is dropped.
					Detail = new NavigationPage(page);
				}
			}
		}

		/// <summary>
		/// Shows a page without changing the selected item, so the highlighted row stays as it was.
		/// </summary>
		public void SetPage(Page page)
		{
			// Закрываем меню.
			IsPresented = false;
			Detail = new NavigationPage(page);
		}

		#endregion

		#region Methods: Private

		private async void OnMenuItemTapped(object sender, ItemTappedEventArgs e)
		{
			await SelectMenuItemAsync((MenuItem)e.Item);
		}

		#endregion

		#region Items

		/// <summary>
		/// Row model for the menu. Icon, Text and IsSelected raise PropertyChanged with their own
		/// name so bound cells update. IsIconVisible and FontSize are computed on read and raise no
		/// event of their own.
		/// </summary>
		public class MenuItem : System.ComponentModel.INotifyPropertyChanged
		{
			ImageSource _icon;
			public ImageSource Icon
			{
				get => _icon;
				set
				{
					_icon = value;
					PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Icon)));
				}
			}

			string _text;
			public string Text
			{
				get => _text;
				set
				{
					_text = value;
					PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Text)));
				}
			}

			/// <summary>
			/// Set only in the constructor. This is the key GetMenuItem matches on.
			/// </summary>
			public MenuItemType ItemType { get; private set; }
			/// <summary>
			/// Optional action that SelectMenuItemAsync awaits before it looks at the page.
			/// </summary>
			public Func<Task> InvokeAsync { get; set; }
			/// <summary>
			/// Optional factory that is called on each selection, so a new page instance is made
			/// every time.
			/// </summary>
			public Func<Page> GetPage { get; set; }

			bool _isSelected;
			public bool IsSelected
			{
				get => _isSelected;
				set
				{
					_isSelected = value;
					PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IsSelected)));
				}
			}

			public bool IsIconVisible => Icon != null;
			public double FontSize => Device.GetNamedSize(NamedSize.Default, typeof(Label));

			public MenuItem(MenuItemType type)
			{
				ItemType = type;
			}

			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		}

		/// <summary>
		/// Each group is itself the list of its items, which is what a grouped ListView enumerates.
		/// Text is shown by the group header template.
		/// </summary>
		public class MenuItemGroup : List<MenuItem>
		{
			public string Text { get; set; }

			/// <summary>
			/// Группа для пункта меню.
			/// </summary>
			public MenuItemGroup(string text)
			{
				Text = text;
			}
		}

		public class MenuItemCell : ViewCell
		{
			/// <summary>
			/// Bound one-way to the item's IsSelected. The callback receives the new value and
			/// swaps the background and text colours between the selected and normal styles.
			/// </summary>
			public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create("IsSelected", typeof(bool), typeof(MenuItemCell), default(bool),
				BindingMode.OneWay, propertyChanging: (obj, oldValue, newValue) =>
				{
					var control = (MenuItemCell)obj;
					if ((bool)newValue)
					{
						control._wrapperView.BackgroundColor = Styles.Colors.MenuSelectedItemBackground;
						control._textLabel.TextColor = Styles.Colors.MenuSelectedItemText;
					}
					else
					{
						control._wrapperView.BackgroundColor = Styles.Colors.MenuItemBackground;
						control._textLabel.TextColor = Styles.Colors.MenuItemText;
					}
				});
			public bool IsSelected
			{
				get { return (bool)GetValue(IsSelectedProperty); }
				set { SetValue(IsSelectedProperty, value); }
			}

			Image _iconImage { get; set; }
			Label _textLabel { get; set; }
			StackLayout _wrapperView { get; set; }

			public MenuItemCell()
			{
				// The binding path resolves against the MenuItem that the list view sets as the
				// cell's binding context.
				this.SetBinding(IsSelectedProperty, "IsSelected");

				_iconImage = new Image
				{
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center,
				};
				_iconImage.SetBinding(Image.SourceProperty, "Icon");
				// The icon is hidden when the item has no Icon, so the label then starts at the
				// left padding.
				_iconImage.SetBinding(VisualElement.IsVisibleProperty, "IsIconVisible");

				_textLabel = new Label
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					TextColor = Styles.Colors.MenuItemText,
				};
				_textLabel.SetBinding(Label.TextProperty, "Text");
				_textLabel.SetBinding(Label.FontSizeProperty, "FontSize");

				_wrapperView = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(30, 15),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Spacing = 10,
					BackgroundColor = Styles.Colors.MenuItemBackground,
				};
				_wrapperView.Children.Add(_iconImage);
				_wrapperView.Children.Add(_textLabel);

				View = _wrapperView;
			}
		}
		#endregion

		#region Types

		/// <summary>
		/// Тип пункта меню.
		/// </summary>
		public enum MenuItemType
		{
			/// <summary>
			/// Документы получения медицинской помощи.
			/// </summary>
			Patient,
			/// <summary>
			/// Подразделения поликлиники.
			/// </summary>
			DepartmentSectionsPoly,
			/// <summary>
			/// Консультативно-диагностические услуги.
			/// </summary>
			DiagnosticsConsult,
			/// <summary>
			/// О больнице.
			/// </summary>
			About,
			/// <summary>
			/// Контакты подразделений.
			/// </summary>
			Contacts,
			/// <summary>
			/// Структура и консультации.
			/// </summary>
			Departments,
			/// <summary>
			/// Наши сотрудники.
			/// </summary>
			Employees,
			/// <summary>
			/// Оборудование.
			/// </summary>
			Equipments,
			/// <summary>
			/// Администрация.
			/// </summary>
			EmployeesAdministration,
			/// <summary>
			/// Виртуальный тур.
			/// </summary>
			VirtualTour,
			/// <summary>
			/// Больничное телевидение.
			/// </summary>
			Tv,
			/// <summary>
			/// Наши заболевания.
			/// </summary>
			Diseases,
			/// <summary>
			/// Наши операции.
			/// </summary>
			Operations,
			/// <summary>
			/// Наши лечебные процедуры.
			/// </summary>
			Therapies,
			/// <summary>
			/// Наши диагностические процедуры.
			/// </summary>
			Diagnostics,
			/// <summary>
			/// О теме приложения.
			/// </summary>
			AboutThemeApp,
		}
		#endregion
	}
}
