/*
 * Builds the detail page for one lab analysis. Results are split into groups, each shown as a
 * heading and a two-column grid: the name and optional norm on the left, the value on the right.
 * Out-of-range values are coloured as errors and get an arrow image. The page header, a warning
 * frame and all the groups are stacked into Content at the end.
 */
using System.Linq;

using Brimevex.Global;
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;
using Image = Xamarin.Forms.Image;

namespace Bririvo.Pages
{
	public class PatientLabAnalyseDetails: PatientDetailsBase
	{
		public PatientLabAnalyseDetails(PatientLabAnalyse item) : base(null)
		{
			Title = item.Name;

			var itemsContainer = new StackLayout() { Spacing = Styles.Spacing * 1.5 };

			// A null GroupName maps to the empty string, so null and "" results share one group
			// with an empty heading. Distinct keeps groups in the order they first appear.
			foreach (var group in item.Results.Select(o => o.GroupName ?? string.Empty).Distinct())
			{
				itemsContainer.Children.Add(new Label() { Text = group, FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) });

				var items = item.Results.Where(o => (o.GroupName ?? string.Empty) == group).ToList();

				// If no result in the group has either bound, the norm line is skipped for the
				// whole group.
				var isHaveAnyNorms = items.Where(o => o.NormMin != null || o.NormMax != null).Any();

				var maxValueLength = items.Max(o => o.Value.Length);

				var grid = new Grid()
				{
					RowSpacing = Styles.Spacing * 1.5,
					ColumnSpacing = Styles.Spacing * 1.5,
					VerticalOptions = LayoutOptions.Start,
					ColumnDefinitions =
					{
						new ColumnDefinition() { Width = new GridLength(maxValueLength > 20 ? 50 : 75, GridUnitType.Star) },
						maxValueLength > 20 ? new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Star) } : new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) }
					}
				};

				itemsContainer.Children.Add(grid);

				for (int i = 0; i < items.Count; i++)
				{
					var result = items[i];

					// Each result gets its own Auto-height row at index i, and both of its cells
					// go to that row.
					grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

					string norms = null;

					if (isHaveAnyNorms)
					{
						// Dots become commas before decimal.TryParse in the current culture, so
						// whether "3.5" parses depends on that culture's separators. A missing
						// bound is replaced by the text "null", which never parses. The parse
						// results only matter when a single bound is present.
						bool minIsDecimal = decimal.TryParse(result.NormMin != null ? result.NormMin.Replace(".", ",") : "null", out var minValue);
						bool maxIsDecimal = decimal.TryParse(result.NormMax != null ? result.NormMax.Replace(".", ",") : "null", out var maxValue);

						// Both bounds give a range such as "3.5-5.1"; a lone numeric bound takes
						// "от" or "до"; a lone non-numeric bound is shown as it is.
						if (result.NormMin != null && result.NormMax != null)
							norms = result.NormMin + "-" + result.NormMax;
						else if (result.NormMin != null && minIsDecimal)
							norms = "от " + result.NormMin;
						else if (result.NormMax != null && maxIsDecimal)
							norms = "до " + result.NormMax;
						else 
							norms = result.NormMin ?? result.NormMax;
					}

					// Column 0 holds the name and the grey norm line. The norm line is hidden when
					// norms stays null.
					grid.Children.Add(new StackLayout()
					{
						Spacing = 2,
						Children =
						{
							new Label() { Text = result.Name },
							new Label() { Style = Styles.GetStyle(Styles.Name.LabelMicroGray), Text = "Норма: " + norms, IsVisible = norms != null }
						}
					}, 0, i);

					var container = new StackLayout() { Spacing = 2, VerticalOptions = LayoutOptions.FillAndExpand };

					// Only an index strictly outside −1..1 counts as pathologic. For example, 1.5
					// gives an up arrow and -2 gives a down arrow, while exactly 1 or -1 gives
					// neither.
					bool isPatologic = result.PathologyIndex > decimal.One || result.PathologyIndex < decimal.MinusOne;

					// A pathologic value or one with a unit gets the richer layout: a horizontal
					// row with an arrow and the value, and the unit below it. The arrow image
					// stays in the row but is hidden for non-pathologic values.
					if (isPatologic || result.Unit != null)
					{
						var valueContainer = new StackLayout() { Spacing = 5, Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.FillAndExpand };

						valueContainer.Children.Add(new Image()
						{
							Source = ImageSource.FromFile(result.PathologyIndex > decimal.One ? "Patient_LabArrowUp.png" : result.PathologyIndex < decimal.MinusOne ? "Patient_LabArrowDown.png" : null),
							Aspect = Aspect.AspectFit,
							HorizontalOptions = LayoutOptions.Start,
							VerticalOptions = LayoutOptions.Center,
							IsVisible = isPatologic
						});

						valueContainer.Children.Add(new Label()
						{
							Text = result.Value,
							TextColor = isPatologic ? Styles.Colors.TextError : Color.Black,
							FontAttributes = FontAttributes.Bold,
							VerticalOptions = LayoutOptions.Center
						});
						container.Children.Add(valueContainer);

						// The unit label is added even when Unit is null, in which case it shows
						// empty text.
						container.Children.Add(new Label() { Style = Styles.GetStyle(Styles.Name.LabelMicro), Text = result.Unit });
					}
					else
						container.Children.Add(new Label() { Text = result.Value, TextColor = Color.Black, FontAttributes = FontAttributes.Bold });

					// Column 1 of the same row holds the value cell built above.
					grid.Children.Add(container, 1, i);
				}
			}

			// The groups built above come last, after the title, the date, the delimiter and the
			// warning frame.
			Content = new StackLayout()
			{
				Spacing = Styles.Spacing / 2,
				Children =
				{
					new Label() { Text = item.Name, Style = Styles.GetStyle(Styles.Name.LabelTitleLarge), HorizontalTextAlignment = TextAlignment.Center },
					new Label() { Text = item.Date.ToString("D"), HorizontalTextAlignment = TextAlignment.Center },
					new Delimiter() { Padding = new Thickness(0, Styles.Padding) },
					new Frame()
					{
						Padding = Styles.Padding,
						BackgroundColor = Styles.Colors.PrimaryAccent,
						HasShadow = false,
						Content = (new Label() { Text = "Внимание! Результаты лабораторных исследований должны интерпретироваться лечащим врачом с учётом других клинических данных. Самостоятельная интерпретация и последующее принятое решение могут нанести вред Вашему здоровью.", TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center }) },
					itemsContainer
				}
			};
		}
	}
}
