/*
 * Builds a view that shows an employee's first and repeat exam prices. It takes the price rows
 * passed in, or fetches them from the repository when none are given. The constructor starts
 * InitAsync without awaiting it, so the price properties and Content are set only once that call
 * finishes. InitAsync keeps the rows for EmployeeId and computes the minimum and maximum of both
 * prices. It then picks one of two layouts by Template; both layouts display only the minimum
 * prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bririvo.Data;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Controls
{
	public class EmployeePrices : ContentView
	{
		#region Public Enums

		public enum EmployeePricesTemplate
		{
			List,
			Details
		}

		#endregion Public Enums

		#region Public Constructors

		public EmployeePrices(int employeeId, EmployeePricesTemplate template)
			: this(employeeId, null, template)
		{
		}

		public EmployeePrices(int employeeId, List<EmployeeExamPrice> examPrices, EmployeePricesTemplate template)
		{
			EmployeeId = employeeId;
			ExamPrices = examPrices;
			Template = template;
			InitAsync();
		}

		#endregion Public Constructors

		#region Public Properties

		public int EmployeeId { get; private set; }
		public List<EmployeeExamPrice> ExamPrices { get; private set; }
		public EmployeePricesTemplate Template { get; private set; }

		public decimal FirstExamMinPrice { get; private set; }

		public decimal FirstExamMaxPrice { get; private set; }

		public decimal SecondExamMinPrice { get; private set; }

		public decimal SecondExamMaxPrice { get; private set; }
		#endregion Public Properties

		#region Public Methods

		public async Task InitAsync()
		{
			var layout = new StackLayout();

			// A fetched list replaces the null ExamPrices, so the rows are kept on the view after
			// this call.
			if (ExamPrices == null)
				ExamPrices = (await Repository.Prices.GetListEmployeeExam(false)).Data;

			// Min and Max on decimals throw InvalidOperationException over an empty sequence, so
			// at least one row must match EmployeeId.
			var prices = ExamPrices.Where(o => o.EmployeeId == EmployeeId);

			// For example, rows with first-exam prices 1500 and 2000 give a minimum of 1500 and a
			// maximum of 2000. The maxima are only exposed as properties; no label shows them.
			FirstExamMinPrice = prices.Min(o => o.FirstExamPrice);
			FirstExamMaxPrice = prices.Max(o => o.FirstExamPrice);

			SecondExamMinPrice = prices.Min(o => o.SecondExamPrice);
			SecondExamMaxPrice = prices.Max(o => o.SecondExamPrice);

			// At least one price must be positive; each label below shows only a positive price.
			// Otherwise the content is never assigned, so the view stays empty and hiding the
			// unattached layout has no visible effect.
			if (FirstExamMinPrice <= 0 && SecondExamMinPrice <= 0) {
				layout.IsVisible = false;
				return;
			}

			// The List variant has a 3-wide accent bar and micro-styled labels. The Details
			// variant has a 7-wide bar, vertical padding and white text. Any other Template value
			// leaves the layout empty.
			if (Template == EmployeePricesTemplate.List) {
				var outer = new StackLayout {
					Orientation = StackOrientation.Horizontal,
					Spacing = Styles.Spacing / 2,
					Children = {
						new BoxView {
							BackgroundColor = Styles.Colors.PrimaryAccent,
							WidthRequest = 3,
							HorizontalOptions = LayoutOptions.Start,
							VerticalOptions = LayoutOptions.CenterAndExpand
						},
						new StackLayout {
							Spacing = 5,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.CenterAndExpand,
							Children = {
								new Label {
									// The format groups digits in threes with spaces and drops the
									// fraction. Trim removes literal spaces left of the first
									// digit, so 1500 becomes "1 500".
									Text = $"Первичный приём - {FirstExamMinPrice.ToString("### ### ###").Trim()}р.",
									Style = Styles.GetStyle(Styles.Name.LabelMicro),
									IsVisible = FirstExamMinPrice > 0
								},
								new Label {
									Text = $"Повторный приём - {SecondExamMinPrice.ToString("### ### ###").Trim()}р.",
									Style = Styles.GetStyle(Styles.Name.LabelMicro),
									IsVisible = SecondExamMinPrice > 0
								}
							}
						}
					}
				};
				layout.Children.Add(outer);
			} else if (Template == EmployeePricesTemplate.Details) {
				var outer = new StackLayout {
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(0, Styles.Padding / 2),
					Spacing = Styles.Spacing,
					Children = {
						new BoxView {
							BackgroundColor = Styles.Colors.PrimaryAccent,
							WidthRequest = 7,
							HorizontalOptions = LayoutOptions.Start,
							VerticalOptions = LayoutOptions.CenterAndExpand
						},
						new StackLayout {
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.CenterAndExpand,
							Children = {
								new Label {
									Text = $"Первичный приём - {FirstExamMinPrice.ToString("### ### ###").Trim()}р.",
									TextColor = Color.White,
									IsVisible = FirstExamMinPrice > 0
								},
								new Label {
									Text = $"Повторный приём - {SecondExamMinPrice.ToString("### ### ###").Trim()}р.",
									TextColor = Color.White,
									IsVisible = SecondExamMinPrice > 0
								}
							}
						}
					}
				};
				layout.Children.Add(outer);
			}

			Content = layout;
		}

		#endregion Public Methods
	}
}
