/*
 * A label that stays hidden while it has no text: it starts invisible, and the Text setter shows
 * it only for non-null, non-empty values.
 */
using System;
using Xamarin.Forms;

namespace Bririvo.Controls
{
	public class ErrorLabel : Label
	{

		#region Public Constructors

		public ErrorLabel()
		{
			IsVisible = false;
		}

		#endregion Public Constructors

		#region Public Properties

		/// <summary>
		/// Because this uses new, the visibility toggle runs only when Text is set through an
		/// ErrorLabel reference.
		/// </summary>
		public new string Text
		{
			get { return base.Text; }

			set
			{
				IsVisible = !String.IsNullOrEmpty(value);
				base.Text = value;
			}
		}



		#endregion Public Properties
	}
}
