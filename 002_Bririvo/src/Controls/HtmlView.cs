/*
 * Shows a loading indicator and then renders a title, subtitle, optional image and HTML body in a
 * WebView. When an image URL is given, FFImageLoading preloads it, and the page points at the
 * disk-cached copy. If the download fails, the page falls back to the remote URL. SetHtml builds
 * the styled document and can strip anchors down to their inner text. It then swaps Content to the
 * WebView on the main thread.
 */
using System;
using System.Text.RegularExpressions;
using FFImageLoading;
using Xamarin.Forms;

namespace Bririvo.Controls
{
	public class HtmlView : ContentView
	{
		#region Public Constructors

		public HtmlView(string title, string subtitle, string body, string imageUrl, bool removeLinks)
		{
			Content = new LoadingIndicator();
			VerticalOptions = LayoutOptions.FillAndExpand;

			WebView = new WebView {
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Without an image there is nothing to preload, so the page is built at once.
			if (imageUrl == null) {
				SetHtml(title, subtitle, body, imageUrl, removeLinks);
				return;
			}

			var imageTask = ImageService.Instance
				.LoadUrl(imageUrl)
				.Success(async () => {
					var fileKey = ImageService.Instance.Config.MD5Helper.MD5(imageUrl);
					var filePath = await ImageService.Instance.Config.DiskCache.GetFilePathAsync(fileKey);
					var uri = $"file://{filePath}";
					SetHtml(title, subtitle, body, uri, removeLinks);
				})
				.Error(exception => SetHtml(title, subtitle, body, imageUrl, removeLinks));

			// If preloading throws synchronously or the download fails, the page falls back to the
			// remote image URL.
			try {
				imageTask.Preload();
			} catch (Exception) {
				SetHtml(title, subtitle, body, imageUrl, removeLinks);
			}
		}

		#endregion Public Constructors

		#region Public Properties

		public WebView WebView { get; private set; }

		#endregion Public Properties

		#region Private Methods

		private void SetHtml(string title, string subtitle, string body, string imageUrl, bool removeLinks)
		{
			if (removeLinks) {
				try {
					// For example, <a href="x">Home</a> becomes Home. If Replace throws, for
					// instance on a null body, the body is left unchanged.
					body = Regex.Replace(body, @"<\s*a.*?href\s*=\s*(?:""|')(.*?)(?:""|')[^>]*>(.*?)<\s*?\/\s*?a\s*?>", "$2");
				} catch (Exception) { }
			}

			var style = $"body{{padding:0;margin:0;font-family:Aial,Helvetica,Sans-serif;font-size:1.1em;line-height:1.3em;background-color:{Styles.ToHexString(Styles.Colors.Background)};color:{Styles.ToHexString(Styles.Colors.Text)}}}";
			style += "h1,h2,h3{margin:0.5em 0}";
			style += "h1{font-size:1.4em;line-height:1.2em}";
			style += "h2{font-size:1.3em;line-height:1.2em}";
			style += "h3{font-size:1.2em;line-height:1.2em}";
			style += "p{text-align:full-justify}";
			style += "ul,ol{padding-left:20px}";
			style += $"a{{color:{Styles.ToHexString(Styles.Colors.TextLink)}}}";
			style += "hr{margin-top:20px;margin-bottom:20px;border:0;border-top:1px solid #eee;box-sizing:content-box;height:0}";

			// A missing title or subtitle stays null, and string interpolation renders null as
			// nothing.
			title = (title != null ? $"<h1 style=\"color:{Styles.ToHexString(Styles.Colors.TextTitle)};word-break:break-word\">{title}</h1>" : null);
			subtitle = (subtitle != null ? $"<p style=\"font-size:1.1em;color:{Styles.ToHexString(Styles.Colors.TextSubtitle)}\">{subtitle}</p>" : null);
			var image = (imageUrl != null ? $"<img src=\"{imageUrl}\" style=\"width:100%\" />" : null);

			// There are three arrangements: with no image, all text goes in one padded block. With
			// an image, the heading goes above it and the body below. With only an image, the
			// image comes first.
			if (image == null) {
				body = $"<div style=\"padding:20px\">{title}{subtitle}{body}</div>";
			} else if (title != null || subtitle != null) {
				body = $"<div style=\"padding:20px\">{title}{subtitle}</div>{image}<div style=\"padding:20px\">{body}</div>";
			} else {
				body = $"{image}<div style=\"padding:20px\">{body}</div>";
			}

			var html = $"<!DOCTYPE html><html><head><meta name=\"format-detection\" content=\"telephone=no\"><style>{style}</style></head><body>{body}</body></html>";

			// BaseUrl gives the document an origin for resolving relative URLs in the body.
			WebView.Source = new HtmlWebViewSource {
				Html = html,
				BaseUrl = "https://bririvo.example"
			};

			// SetHtml can run from the image-loading callbacks, so the Content swap is posted to
			// the main thread.
			Device.BeginInvokeOnMainThread(() => Content = WebView);
		}

		#endregion Private Methods
	}
}
