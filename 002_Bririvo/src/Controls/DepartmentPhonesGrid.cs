/*
 * Lays out department phones in a two-column grid with one row per phone. The flexible left column
 * holds the comment, and the 130-unit right column holds the number. Tapping the number opens the
 * dialer through a tel: URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimevex.Mobile.Forms.Controls;
using Xamarin.Forms;
using Bririvo.WebApi.Shared.Data.Model;
using Brimevex.Global;

namespace Bririvo.Controls
{
	public class DepartmentPhonesGrid : Grid
	{
		public DepartmentPhonesGrid(List<DepartmentPhone> phones)
		{
			// An empty list returns before any rows or columns are defined, leaving an empty grid.
			if (!phones.Any()) return;
			RowSpacing = Styles.Spacing;
			ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(130, GridUnitType.Absolute) });
			for (var i = 0; i < phones.Count; i++)
			{
				var phone = phones[i];
				// The label drops the "+7 " prefix from the readable form, while the tel: URI
				// still uses the raw number.
				var phoneLabel = new ClickableLabel()
				{
					Text = phone.Number.ToReadablePhone().Replace("+7 ", null),
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Start,
					LineBreakMode = LineBreakMode.NoWrap
				};
				phoneLabel.Clicked += (sender, e) =>
				{
					Device.OpenUri(new Uri($"tel:{phone.Number}"));
				};
				RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
				// A missing comment falls back to a generic department phone caption.
				Children.Add(new Label()
				{
					Text = phone.Comment ?? "Телефон отделения",
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Start
				}, 0, i);
				Children.Add(phoneLabel, 1, i);
			}
		}
	}
}
