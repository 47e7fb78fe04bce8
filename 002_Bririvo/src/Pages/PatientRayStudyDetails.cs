/*
 * Builds the detail page for one ray study. It shows the centred type name, the long date and an
 * equipment line that is hidden when DeviceName is null, then a delimiter and a ParamList with one
 * name/value row per study parameter, in the order of Params.
 */
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class PatientRayStudyDetails : PatientDetailsBase
	{
		private ParamList _params;

		public PatientRayStudyDetails(WebApi.Shared.Data.Model.PatientRayStudy item)
			: base(item.DoctorUid)
		{
			Title = item.Name;

			_params = new ParamList();
			foreach (var paramItem in item.Params)
			{
				_params.Items.Add(new ParamList.Item { Title = paramItem.Name, Text = paramItem.Value });
			}

			Content = new StackLayout
			{
				Spacing = Styles.Spacing / 2,
				Children =
				{
					new Label { Text = item.TypeName, Style = Styles.GetStyle(Styles.Name.LabelTitleLarge), HorizontalTextAlignment = TextAlignment.Center },
					new Label { Text = item.Date.ToString("D"), HorizontalTextAlignment = TextAlignment.Center },
					new Label { Text = $"Оборудование: {item.DeviceName}", HorizontalTextAlignment = TextAlignment.Center, IsVisible = item.DeviceName != null },
					new Delimiter { Padding = new Thickness(0, Styles.Padding) },

					_params
				}
			};
		}
	}
}
