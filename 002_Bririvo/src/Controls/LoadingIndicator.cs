/*
 * A centred spinning indicator that fills the available vertical space. When a message is given,
 * the spinner sits above a centred micro-style caption inside a padded stack.
 */
using Xamarin.Forms;

namespace Bririvo.Controls
{
	public class LoadingIndicator : ContentView
	{
		#region Public Constructors

		public LoadingIndicator()
			: this(null)
		{
		}

		public LoadingIndicator(string message)
		{
			_activity = new ActivityIndicator {
				IsRunning = true,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};

			VerticalOptions = LayoutOptions.FillAndExpand;

			// A null message uses the bare spinner as Content and skips the caption layout.
			if (message == null) {
				Content = _activity;
				return;
			}

			var layout = new StackLayout {
				Padding = Styles.Padding,
				Spacing = Styles.Spacing,
				VerticalOptions = LayoutOptions.Center
			};

			layout.Children.Add(_activity);
			layout.Children.Add(new Label {
				Text = message,
				Style = Styles.GetStyle(Styles.Name.LabelMicro),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center
			});

			Content = layout;
		}

		#endregion Public Constructors

		#region Public Properties

		/// <summary>
		/// Forwards to the inner indicator, so the colour applies in both layouts.
		/// </summary>
		public Color Color
		{
			get { return _activity.Color; }
			set { _activity.Color = value; }
		}

		#endregion Public Properties

		#region Private Fields

		/// <summary>
		/// Created in the constructor, which both overloads reach, so Color never sees it unset.
		/// </summary>
		private ActivityIndicator _activity;

		#endregion Private Fields
	}
}
