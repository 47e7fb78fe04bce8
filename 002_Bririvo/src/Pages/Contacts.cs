/*
 * Builds a contact page whose content is entirely hard-coded in the constructor: a map with one
 * place pin, a two-column grid of captioned dial buttons, a department phone list and a site
 * button, all stacked inside one scrollable column with the map on top. Two link buttons lead
 * elsewhere: one pushes a freshly built page of public transport routes, the other tries external
 * navigation apps in a fixed order and shows an alert if none opens. Nothing is fetched or cached.
 * The only behaviour after construction is the SizeChanged handler, which resizes the map whenever
 * the page's dimensions change.
 */
using System;
using System.Collections.Generic;
using Bririvo.Controls;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Bririvo.Pages
{
	public class Contacts : ContentPage
	{
		public Contacts() {
			Title = "Контакты и схема проезда";

			// One position both centres the map and places the pin, so changing it moves both
			// together.
			var pos = new Position(55.718811, 37.482547);
			// A 200 m radius gives a street-level view around the pin; FillAndExpand lets the map
			// stretch until SizeChanged assigns an explicit HeightRequest.
			var map = new Xamarin.Forms.Maps.Map(MapSpan.FromCenterAndRadius(pos, Distance.FromMeters(200))){
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			map.Pins.Add(new Xamarin.Forms.Maps.Pin(){
				Position = pos,
				Label = "Медицинский центр «Образец»",
				Address = "ул. Примерная, 1",
				Type = Xamarin.Forms.Maps.PinType.Place
			});

			var callCenterButton = new Button{
				Text = "(000) 000-00-01",
				Style = Styles.GetStyle(Styles.Name.ButtonPrimary)
			};
			// Opening a tel: URI hands the number to the platform dialer instead of placing the
			// call from inside the app.
			callCenterButton.Clicked += (sender, e) => Device.OpenUri(new Uri("tel:+70000000001"));

			var emergencyButton = new Button{
				Text = "(000) 000-00-02",
				Style = Styles.GetStyle(Styles.Name.ButtonPrimary)
			};
			// The emergency button dials its own number independently of the text it shows, so
			// the two must be kept in step by hand.
			emergencyButton.Clicked += (sender, e) => Device.OpenUri(new Uri("tel:+70000000002"));

			// Two equal star columns and two auto-height rows: row 0 holds the captions and row 1
			// the buttons. Each { view, left, top } initializer calls Children.Add(view, column,
			// row), so { callCenterButton, 0, 1 } lands in column 0, row 1.
			var callCenterGrid = new Grid{
				ColumnSpacing = Styles.Spacing / 2,
				RowSpacing = Styles.Spacing / 2,
				ColumnDefinitions = {
					new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
					new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}
				},
				RowDefinitions = {
					new RowDefinition{Height = GridLength.Auto},
					new RowDefinition{Height = GridLength.Auto}
				},
				Children = {
					{
						new Label {
							// The leading newline in the second span puts the hours on their own
							// line beneath the bold heading.
							FormattedText = new FormattedString {
								Spans = {
                                    new Span { Text = "Колл-центр", FontAttributes = FontAttributes.Bold},
                                    new Span { Text = "\n8:00-20:00"}
								}
							},
							Style = Styles.GetStyle(Styles.Name.LabelMicro),
							HorizontalTextAlignment = TextAlignment.Center
						}, 0,0
					},
					{ callCenterButton, 0, 1 },
					{
						new Label {
							FormattedText = new FormattedString {
								Spans = {
                                    new Span { Text = "Скорая помощь", FontAttributes = FontAttributes.Bold},
									new Span { Text = "\nкруглосуточно"}
								}
							},
							Style = Styles.GetStyle(Styles.Name.LabelMicro),
							HorizontalTextAlignment = TextAlignment.Center
						},
						1, 0
					},
					{ emergencyButton, 1, 1 }
				}
			};

			var publicTransportButton = new Button{
				Text = "Обществ. транспорт",
				Style = Styles.GetStyle(Styles.Name.ButtonLink),
			};
			// The transit page is built anew on every tap and pushed onto this page's navigation
			// stack, so going back returns to the contacts page.
			publicTransportButton.Clicked += async (sender, e) => {
				await Navigation.PushAsync(new ContentPage{
					Title = "Как добраться общественным транспортом",
					Content = new StackLayout {
						Padding = Styles.Padding,
						Spacing = Styles.Spacing,
						Children = {
							new Label{
								Text = "Маршруты общественного транспорта до остановки «Медицинский центр»",
								Style = Styles.GetStyle(Styles.Name.LabelTitle)
							},
							new Label{
								FormattedText = new FormattedString {
									Spans = {
										new Span { Text = "м. Славянский бульвар", FontAttributes = FontAttributes.Bold },
										new Span { Text = " — автобусы 641, 641к, маршрутки 474м, 629м"}
									}
								}
							},
							new Label{
								FormattedText = new FormattedString {
									Spans = {
										new Span { Text = "м. Минская", FontAttributes = FontAttributes.Bold },
										new Span { Text = " — автобус 187"}
									}
								}
							},
							new Label{
								FormattedText = new FormattedString {
									Spans = {
										new Span { Text = "м. Филевский Парк", FontAttributes = FontAttributes.Bold },
										new Span { Text = " — автобус 107"}
									}
								}
							},
							new Label{
								FormattedText = new FormattedString {
									Spans = {
										new Span { Text = "м. Ломоносовский проспект", FontAttributes = FontAttributes.Bold },
										new Span { Text = " — автобус 187"}
									}
								}
							},
							new Label{
								FormattedText = new FormattedString {
									Spans = {
										new Span { Text = "м. Университет", FontAttributes = FontAttributes.Bold },
										new Span { Text = " — автобусы или маршрутки 187, 260"}
									}
								}
							},
							new Label{
								FormattedText = new FormattedString {
									Spans = {
										new Span { Text = "пл. Матвеевская Киевского направления РЖД", FontAttributes = FontAttributes.Bold },
										new Span { Text = " — автобус 187"}
									}
								}
							}
						}
					}
				});
			};

			var routeButton = new Button{
				Text = "Маршрут",
				Style = Styles.GetStyle(Styles.Name.ButtonLink)
			};

			routeButton.Clicked += async (sender, e) => {
				// Each LaunchApp result is treated as a success flag, and the first true result
				// ends the handler. The order of these checks sets the preference: the navigator
				// app first, then the maps app, then the system maps scheme. The alert appears
				// only when all three return false.
				if(await App.Device.LaunchApp("yandexnavi://build_route_on_map?lat_to=55.718507&lon_to=37.482558")) return;
				if(await App.Device.LaunchApp("yandexmaps://maps.yandex.ru/?rtext=~55.718507,37.482558&rtt=auto")) return; 
				if(await App.Device.LaunchApp("maps://maps.google.com/maps?daddr=55.718507,37.482558")) return;
				await DisplayAlert("Не получилось проложить маршрут", "Не получается найти на Вашем устройстве программу для навигации. Приложение умеет строить маршрут через Яндекс.Навигатор, Яндекс.Карты и через встроенные в систему Карты.", "Понятно");
			};

			var siteButton = new Button{
				Text = "Сайт bririvo.example",
				Style = Styles.GetStyle(Styles.Name.ButtonPrimary)
			};
			siteButton.Clicked += (sender, e) => Device.OpenUri(new Uri("https://bririvo.example"));

			// The map and everything below it share one scroll view, so the page can scroll even
			// when the map takes most of the screen.
			var scroll = new ScrollViewFixed();
			scroll.Content = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					map,
					new StackLayout {
						Padding = Styles.Padding,
						Spacing = Styles.Spacing,
						Children = {
							new Label {
								FormattedText = new FormattedString {
									Spans = {
										new Span { Text = "000000, г. Москва,\nул. Примерная, д. 1", Style = Styles.GetStyle(Styles.Name.LabelSubtitle) },
										new Span { Text = "\n\nм. Славянский бульвар,\nм. Минская", Style = Styles.GetStyle(Styles.Name.LabelMicro) }
									}
								},
								Style = Styles.GetStyle(Styles.Name.LabelSubtitle),
								HorizontalTextAlignment = TextAlignment.Center
							},
							new StackLayout {
								Spacing = Styles.Spacing,
								Orientation = StackOrientation.Horizontal,
								Children = {
									publicTransportButton,
									routeButton
								}
							},
							new Delimiter(),
							callCenterGrid,
							new Delimiter(),
							new DepartmentPhonesGrid(new List<DepartmentPhone> { new DepartmentPhone {
									// The same phone grid control that shows fetched department
									// phones elsewhere is given a fixed list here; the two
									// reception entries share one comment and differ only in
									// number.
									Number = "8 (000) 000-00-03",
									Comment = "Приемное отделение (круглосуточно)"
								}, new DepartmentPhone {
									Number = "8 (000) 000-00-04",
									Comment = "Приемное отделение (круглосуточно)"
								}, new DepartmentPhone {
									Number = "8 (000) 000-00-05",
									Comment = "Отдел платных медицинских услуг"
								}, new DepartmentPhone {
									Number = "8 (000) 000-00-06",
									Comment = "Отдел кадров"
								}
							}),
							new Delimiter(),
							siteButton
						}
					}
				}
			};
			Content = scroll;
			// Height and this.Height are the same property, so portrait pages get half their
			// height for the map and landscape pages get 70 %. For example, 800×480 portrait gives
			// 400, and 480×800 landscape gives 336. Without this handler the map keeps no explicit
			// height.
			SizeChanged += (object sender, EventArgs e) => {
				map.HeightRequest = this.Height * (Height > Width ? 0.5 : 0.7);
			};
		}
	}
}
