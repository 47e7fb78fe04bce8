/*
 * Builds a read-only detail page for one functional study. The constructor copies each of the
 * study's name/value parameters into a ParamList, then stacks centred labels for the type name,
 * the long date and the device, followed by a delimiter and that list. The study's DoctorUid goes
 * to the base page.
 */
using System;

using Bririvo.Controls;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class PatientFuncStudyDetails: PatientDetailsBase
	{
		/// <summary>
		/// Filled once in the constructor and placed last in the page content.
		/// </summary>
		private ParamList _params;

		public PatientFuncStudyDetails(PatientFuncStudy item) : base(item.DoctorUid)
		{
			Title = item.Name;
			_params = new ParamList();

			// Each parameter becomes one list entry: its Name is the title and its Value is the
			// text.
			foreach (var param in item.Params)
				_params.Items.Add(new ParamList.Item() { Title = param.Name, Text = param.Value });

			// The device line is hidden rather than removed when DeviceName is null, so the layout
			// keeps the same children either way.
			Content = new StackLayout()
			{
				Spacing = Styles.Spacing / 2,
				Children =
				{
					new Label()
					{
						Style = Styles.GetStyle(Styles.Name.LabelTitleLarge),
						Text = item.TypeName,
						HorizontalTextAlignment = TextAlignment.Center
					},
					new Label()
					{
						Text = item.Date.ToString("D"),
						HorizontalTextAlignment = TextAlignment.Center
					},
					new Label()
					{
						Text = String.Format("Оборудование: {0}", item.DeviceName),
						HorizontalTextAlignment = TextAlignment.Center,
						IsVisible = item.DeviceName != null
					},
					new Delimiter() { Padding = new Thickness(0, Styles.Padding) },
					_params
				}
			};
		}
	}
}
