/*
 * Shows an employee card that is loaded by uid and stays hidden until the data arrives. It first
 * appears collapsed, with a 24-unit avatar and the name only. A tap or a downward swipe expands it
 * to a 60-unit avatar, position, department, details button and cart button, and rotates the arrow
 * 180 degrees; an upward swipe collapses it again. Each toggle replaces the gesture set, and
 * _isExpanded and _isToggling carry the state between toggles.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Bririvo.WebApi.Shared.Data.Model;
using static Bririvo.Data.Repository.Employees;
using Image = Xamarin.Forms.Image;

namespace Bririvo.Controls
{
	public class DoctorPanel : ContentView
	{
		private Guid _employeeUid;
		private Brimevex.Mobile.Data.DataContainer<Employee> _employee;

		private StackLayout _layout;
		private CachedImage _image;
		private Label _nameLabel;
		private Label _positionLabel;
		private Label _departmentLabel;
		private BoxView _delimiter;
		private Button _detailsButton;
		private ContentView _addToCartView;
		private Image _expandImage;

		public DoctorPanel(Guid employeeUid)
		{
			_employeeUid = employeeUid;
			Padding = new Thickness(Styles.Padding, Styles.Padding / 2);
			BackgroundColor = Styles.Colors.DoctorPanelBackground;
			_image = new CachedImage()
			{
				VerticalOptions = LayoutOptions.Start,
				WidthRequest = 60,
				HeightRequest = 60,
				Transformations = new List<ITransformation>()
				{
					new CircleTransformation()
				},
				FadeAnimationEnabled = false,
				LoadingPlaceholder = "NoImage.png"
			};
			_nameLabel = new Label
			{
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = Color.White
			};
			_positionLabel = new Label
			{
				LineBreakMode = LineBreakMode.WordWrap,
				TextColor = Color.White
			};
			_departmentLabel = new Label
			{
				Style = Styles.GetStyle(Styles.Name.LabelMicroGray),
				TextColor = Color.White
			};
			_delimiter = new BoxView
			{
				HeightRequest = 10
			};
			_detailsButton = new Button()
			{
				Style = Styles.GetStyle(Styles.Name.ButtonWhite),
				Text = "Об этом специалисте"
			};
			_detailsButton.Clicked += async (sender, e) =>
			{
				// _employee is read at tap time; the button is only reachable after LoadDataAsync
				// has shown the panel.
				await Navigation.PushAsync(new Pages.EmployeeDetails(_employee.Data.Id));
			};
			_addToCartView = new ContentView();			
			_expandImage = new Image()
			{
				Source = ImageSource.FromFile("Icon_Expand_White.png"),
				HeightRequest = 8,
				HorizontalOptions = LayoutOptions.Center
			};
			_layout = new StackLayout()
			{
				Spacing = Styles.Spacing / 2,
				Children =
				{					
					new StackLayout()
					{
						Orientation = StackOrientation.Horizontal,
						Spacing = Styles.Spacing,
						HorizontalOptions = LayoutOptions.Center,
						Children =
						{
							_image,
							new StackLayout()
							{
								VerticalOptions = LayoutOptions.Center,
								Children =
								{
									_nameLabel,
									_positionLabel,
									_departmentLabel
								}
							}
						}
					},
					_delimiter,
					_detailsButton,
					_addToCartView,
					_expandImage
				}
			};
			// The panel stays hidden until loading succeeds; if the repository returns null it is
			// never shown.
			IsVisible = false;
			Content = _layout;
			LoadDataAsync();
		}

		private async Task LoadDataAsync()
		{
			_employee = await GetBasicDataByUid(_employeeUid, 60, 60, false, false);
			if (_employee == null) return;
			_image.Source = Data.Repository.GetUri(_employee.Data.ImageUrl);
			_nameLabel.Text = _employee.Data.FullName;
			_positionLabel.Text = _employee.Data.Position;
			_departmentLabel.Text = _employee.Data.DepartmentName;
			// Only consulting employees get a cart button; otherwise _addToCartView stays empty.
			if (_employee.Data.IsConsult)
			{
				_addToCartView.Content = new AddToCartButton("Employee", _employee.Data.Id, _employee.Data.FullName, _employee.Data.Position, _employee.Data.ImageUrl);
			}
			// The panel is shown in the same collapsed state that ToggleAsync's collapse branch
			// sets, which matches _isExpanded starting false.
			IsVisible = true;
			_image.WidthRequest = 24;
			_image.HeightRequest = 24;
			_positionLabel.IsVisible = false;
			_departmentLabel.IsVisible = false;
			_delimiter.IsVisible = false;
			_detailsButton.IsVisible = false;
			_addToCartView.IsVisible = false;
			SetExpandGestures();
		}

		private void SetExpandGestures()
		{
			// Clearing the recognizers first keeps them from piling up across toggles.
			GestureRecognizers.Clear();
			var panGesture = new PanGestureRecognizer();
			panGesture.PanUpdated += async (sender, e) =>
			{
				// A drag that ends more than 10 units downward counts as an expand swipe.
				if (e.StatusType == GestureStatus.Completed && e.TotalY > 10)
				{
					await ToggleAsync();
				}
			};
			GestureRecognizers.Add(panGesture);
			var tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += async (sender, e) =>
			{
				await ToggleAsync();
			};
			GestureRecognizers.Add(tapGesture);
		}

		/// <summary>
		/// The collapsed-state set adds a tap, but this set has none, so while expanded only an
		/// upward swipe collapses the panel.
		/// </summary>
		private void SetCollapseGestures()
		{
			GestureRecognizers.Clear();
			var panGesture = new PanGestureRecognizer();
			panGesture.PanUpdated += async (sender, e) =>
			{
				// A drag that ends more than 10 units upward counts as a collapse swipe.
				if (e.StatusType == GestureStatus.Completed && e.TotalY < -10)
				{
					await ToggleAsync();
				}
			};
			GestureRecognizers.Add(panGesture);
		}

		/// <summary>
		/// Set while the arrow animation is awaited, so a gesture arriving mid-toggle is ignored
		/// rather than toggling twice.
		/// </summary>
		private bool _isToggling;
		private bool _isExpanded;
		private double _collapsedHeight;
		private double _expandedHeight;

		private async Task ToggleAsync()
		{
			if (_isToggling) return;
			_isToggling = true;
			if (_isExpanded)
			{
				_image.WidthRequest = 24;
				_image.HeightRequest = 24;
				_positionLabel.IsVisible = false;
				_departmentLabel.IsVisible = false;
				_delimiter.IsVisible = false;
				_detailsButton.IsVisible = false;
				_addToCartView.IsVisible = false;
				await _expandImage.RotateTo(0);
				SetExpandGestures();
			}
			else
			{
				_image.WidthRequest = 60;
				_image.HeightRequest = 60;
				_positionLabel.IsVisible = true;
				_departmentLabel.IsVisible = true;
				_delimiter.IsVisible = true;
				_detailsButton.IsVisible = true;
				// IsEnabled defaults to true, so the cart area shows unless it is disabled, even
				// when it has no content.
				_addToCartView.IsVisible = _addToCartView.IsEnabled;
				await _expandImage.RotateTo(180);
				SetCollapseGestures();
			}
			// The state flips only after the animation and the gesture swap have finished.
			_isExpanded = !_isExpanded;
			_isToggling = false;
		}
	}
}
