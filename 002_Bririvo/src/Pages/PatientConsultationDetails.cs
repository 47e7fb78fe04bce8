/*
 * Shows one consultation. The doctor's uid goes to PatientDetailsBase, and the specialization
 * becomes the page title. The content stacks the consultation name, the date in the current
 * culture's long pattern, a delimiter, and a hospitalization note that is hidden when it is null.
 * Below them, a ParamList holds one name/value row per parameter.
 */
using Brimevex.Global;
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class PatientConsultationDetails : PatientDetailsBase
	{
		//---------------------------------------------------------------------------------------------------
		// Private fields

		private readonly ParamList _params;

		//---------------------------------------------------------------------------------------------------
		// Constructors: public

		public PatientConsultationDetails(PatientConsultation item) : base(item.DoctorUid)
		{
			Title = item.Specialization;
			
			// --------------------------------------------
			// Setup item params

			_params = new ParamList();

			// Each PatientParam becomes one row in the same order; an empty Params collection
			// leaves the list with no rows.
			foreach (PatientParam param in item.Params)
			{
				_params.Items.Add(new ParamList.Item
				{
					Title = param.Name,
					Text = param.Value
				});
			}

			// --------------------------------------------
			// Assemble content

			Content = new StackLayout
			{
				Spacing = Styles.Spacing / 2,
				Children =
				{
					new Label
					{
						// Name is lower-cased first, so Capitalize always receives the whole name
						// in lower case.
						Text = item.Name.ToLower().Capitalize(),
						Style = Styles.GetStyle(Styles.Name.LabelTitleLarge),
						HorizontalTextAlignment = TextAlignment.Center,
					},
					new Label
					{
						Text = item.Date.ToString("D"),
						HorizontalTextAlignment = TextAlignment.Center,
					},
					new Delimiter
					{
						Padding = new Thickness(0, Styles.Padding)
					},
					new Label
					{
						Text = item.Hospitalization,
						IsVisible = item.Hospitalization != null,
						TextColor = Styles.Colors.PrimaryAccent
					},
					_params
				}
			};
		}
	}
}
