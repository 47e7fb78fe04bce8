/*
 * Wraps whatever is assigned to Content in a padded view inside a ScrollView, preceded by a
 * DoctorPanel when a non-empty doctor id was given.
 */
namespace Bririvo.Pages.Base
{
    using System;
    using Bririvo.Controls;
    using Xamarin.Forms;

    public abstract class PatientDetailsBase : ContentPage
    {
        private Guid? _doctorUid;

        public PatientDetailsBase(Guid? doctorUid)
        {
            _doctorUid = doctorUid;
        }

        new public View Content
        {
            // Reading Content returns the wrapping ScrollView, not the view last assigned.
            get => base.Content;
            set
            {
                var stack = new StackLayout();

                if (_doctorUid.HasValue && _doctorUid.Value != Guid.Empty)
                {
                    stack.Children.Add(new DoctorPanel(_doctorUid.Value));
                }

                stack.Children.Add(new ContentView { Padding = Styles.Padding, Content = value });

                base.Content = new ScrollView { Content = stack };
            }
        }
    }
}
