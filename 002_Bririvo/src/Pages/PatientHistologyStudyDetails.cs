/*
 * Builds a read-only detail page for one histology study. The constructor copies the study's
 * parameters into a ParamList and lays out centred lines above it: object name, date, sampling
 * date, end date or an in-progress note, and fragment count. No doctor id is given to the base
 * page.
 */
using System;

using Brimevex.Global;
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class PatientHistologyStudyDetails: PatientDetailsBase
	{
		private ParamList _params;

		public PatientHistologyStudyDetails(PatientHistologyStudy item) : base(null)
		{
			Title = item.ObjectName;
			_params = new ParamList();

			// One list entry per parameter, with Name as the title and Value as the text.
			foreach (var param in item.Params)
				_params.Items.Add(new ParamList.Item() { Title = param.Name, Text = param.Value });

			// The end-date line always appears. When EndDate has no value, the in-progress
			// sentence takes the place of the short date.
			Content = new StackLayout()
			{
				Spacing = Styles.Spacing / 2,
				Children =
				{
					new Label()
					{
						Style = Styles.GetStyle(Styles.Name.LabelTitleLarge),
						Text = item.ObjectName,
						HorizontalTextAlignment = TextAlignment.Center
					},
					new Label()
					{
						Text = item.Date.ToString("D"),
						HorizontalTextAlignment = TextAlignment.Center
					},
					new Label()
					{
						Text = String.Format("Забор материала — {0}", item.TakeDate.ToString("d")),
						HorizontalTextAlignment = TextAlignment.Center
					},
					new Label()
					{
						Text = String.Format("Окончание исследования — {0}", item.EndDate.HasValue ? item.EndDate.Value.ToString("d") : "исследование запущено в работу и выполняется в настоящее время."),
						HorizontalTextAlignment = TextAlignment.Center
					},
					new Label()
					{
						Text = String.Format("Фрагментов — {0}", item.Fragments),
						HorizontalTextAlignment = TextAlignment.Center
					},
					new Delimiter() { Padding = new Thickness(0, Styles.Padding) },
					_params
				}
			};
		}
	}
}
