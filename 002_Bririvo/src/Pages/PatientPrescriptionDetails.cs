/*
 * Builds the detail page for one prescription: a header row with the long date and a cito tag,
 * then a ParamList with one entry per title listing its services, then a button for choosing a
 * specialist. A service's price is shown only when the service has no specialization. Services
 * with a specialization add their id to a list, and the button opens a staff list for the first id
 * in that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class PatientPrescriptionDetails : PatientDetailsBase
	{
		private ParamList _params;

		public PatientPrescriptionDetails(WebApi.Shared.Data.Model.PatientPrescription item)
			: base(item.DoctorUid)
		{
			Title = item.TypeName;

			_params = new ParamList();

			// Ids are gathered in title and service order, and duplicates are kept.
			var specializationIds = new List<Guid>();
			foreach (var titleItem in item.Titles)
			{
				var formattedText = new FormattedString();

				foreach (var serviceItem in titleItem.Services)
				{
					formattedText.Spans.Add(new Span { Text = serviceItem.Name });

					if (serviceItem.Price.HasValue)
					{
						// A price is printed only for services without a specialization; services
						// with one get a bare name line.
						if (!serviceItem.SpecializationId.HasValue)
						{
							formattedText.Spans.Add(new Span { Text = " - " });
							// The "### ### ##0" pattern groups digits in threes and omits leading
							// placeholders, so 1500 gives "1 500" once trimmed and 0 gives "0", then
							// the rouble suffix.
							formattedText.Spans.Add(new Span { Text = $"{serviceItem.Price.Value.ToString("### ### ##0").Trim()}р.", FontAttributes = FontAttributes.Bold });
						}
					}
					// Every service, including the last one, ends with a line break.
					formattedText.Spans.Add(new Span { Text = "\n" });

					if (serviceItem.SpecializationId.HasValue)
						specializationIds.Add(serviceItem.SpecializationId.Value);
				}

				_params.Items.Add(new ParamList.Item { Title = titleItem.Name, FormattedText = formattedText });
			}

            // The button is visible only when at least one id was collected, which keeps the
            // First() call in the click handler from running on an empty list.
            var doctorsButton = new Button
            {
                Text = "Выбрать специалиста",
                Style = Styles.GetStyle(Styles.Name.ButtonPrimary),
                IsVisible = specializationIds.Any(),
            };
            // Only the first collected specialization id is used, even when several services have
            // one.
            doctorsButton.Clicked += async (sender, e) => await Navigation.PushAsync(new EmployeesBySpecialization(specializationIds.First()));

			Content = new StackLayout
			{
				Spacing = Styles.Padding / 2,
				Children =
				{
					{ new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = Styles.Spacing, Children =
						{
							new Label { Text = item.Date.ToString("D"), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center },
							new Tag { Text = "cito!", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, IsVisible = item.IsCito }
						}
					} },

					new Delimiter { Padding = new Thickness(0, Styles.Padding) },
					_params,

					doctorsButton
				}
			};
		}
	}
}
