/*
 * Static page that shows an HtmlView with an embedded live-stream video player above a short
 * description of the channel; it loads no data.
 */
using Bririvo.Controls;
using Xamarin.Forms;

namespace Bririvo.Pages
{
    /// <summary>
    /// ТВ
    /// </summary>
    public class Tv : ContentPage
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public Tv(): base()
        {
            Title = "Онлайн-трансляция телеканала Городской больницы";

            // The title and subtitle are null. The first source gives the HLS MIME type, and the
            // second omits the type so players that reject the typed source can still try the
            // stream.
            Content = new HtmlView(null, null, "<p><video autoplay controls style=\"width:100%;background:#000\"><source type=\"application/x-mpegurl\" src=\"http://hospital.example:8090/stream.m3u8\"><source src=\"http://hospital.example:8090/stream.m3u8\"></video></p><p style=\"text-align:center\">Информационный телеканал Городской больницы транслируется как в&nbsp;аналоговом, так&nbsp;и&nbsp;в&nbsp;цифровом формате телевидения высокой четкости  во&nbsp;всех палатах и&nbsp;корпусах больницы, а&nbsp;также в&nbsp;режиме онлайн на&nbsp;сайте hospital.example и&nbsp;в&nbsp;мобильном приложении &laquo;Больница №1&raquo;.</p>", null, false);
        }
    }
}
