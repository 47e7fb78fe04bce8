/*
 * Shows one endoscopic study on a single screen. The header gives the name, long date and, when
 * known, the equipment. Below a delimiter, a ParamList holds one title/value row per study
 * parameter. The doctor's Uid goes to PatientDetailsBase.
 */
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
    public class PatientEndoscopyStudyDetails
        : PatientDetailsBase
    {
        /// <summary>
        /// Built once in the constructor from item.Params and placed last in the page content.
        /// </summary>
        ParamList _params;

        public PatientEndoscopyStudyDetails(PatientEndoscopyStudy item)
            : base(item.DoctorUid)
        {
            Title = item.Name;
            _params = new ParamList();

            // Parameters are added in the order item.Params yields them, using each name as the
            // title and its value as the text.
            foreach (var param in item.Params)
            {
                _params.Items.Add(new ParamList.Item { Title = param.Name, Text = param.Value });
            }  

            Content = new StackLayout
            {
                Spacing = Styles.Spacing / 2,
                Children =
                {
                    new Label { Text = item.Name }.SetStyle(Styles.Name.LabelTitleLarge).SetTextAlignment(TextAlignment.Center),
                    new Label { Text = item.Date.ToString("D") }.SetTextAlignment(TextAlignment.Center),
                    new Label { Text = $"Оборудование: {item.DeviceName}" }.SetTextAlignment(TextAlignment.Center).SetVisibility(item.DeviceName != null),
                    new Delimiter { Padding = new Thickness(0, Styles.Padding) },
                    _params
                }
            };
        }
    }
}
