/*
 * Static information page with no data loading or interaction, built entirely in the constructor.
 * A ScrollView wraps a stack of four subtitle and paragraph pairs, so longer text can scroll on
 * small screens. Subtitles use the LabelSubtitle style, and the paragraphs keep the default label
 * style.
 */
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class PatientAbout : ContentPage
	{
		//---------------------------------------------------------------------------------------------------
		// Constructors: public
		
		public PatientAbout()
		{
			// --------------------------------------------
			// Setup page

			Title = "О личном кабинете пациента";

			// --------------------------------------------
			// Setup content
			
			Content = new ScrollView
			{
				Padding = Styles.Padding,

				Content = new StackLayout
				{
					Spacing = Styles.Spacing,

					Children =
					{
						new Label
						{
							// Children order is display order: each LabelSubtitle heading is
							// directly followed by its plain paragraph label.
							Text = "Как подключить личный кабинет", 
							Style = Styles.GetStyle(Styles.Name.LabelSubtitle)
						},
						new Label
						{
							Text = "Подключить услугу личного кабинета вы можете через регистратуру клиники «Пример». Услуга предоставляется бесплатно!"
						},
						new Label
						{
							Text = "Какая информация содержится в личном кабинете", 
							Style = Styles.GetStyle(Styles.Name.LabelSubtitle)
						},
						new Label
						{
							Text = "Текущие назначения, заключения врачей поликлиники, специалистов по лучевой, функциональной, эндоскопической диагностике, результаты лабораторных анализов и гистологических исследований за последние 5 лет амбулаторных обращений в клинику «Пример»."
						},
						new Label
						{
							Text = "Личный кабинет на сайте", 
							Style = Styles.GetStyle(Styles.Name.LabelSubtitle)
						},
						new Label
						{
							Text = "Личный кабинет также доступен на сайте клиники «Пример» - clinic.example"
						},
						new Label
						{
							Text = "Конфиденциальность данных", 
							Style = Styles.GetStyle(Styles.Name.LabelSubtitle)
						},
						new Label
						{
							Text = "Передача данных осуществляется через надежное защищенное HTTPS соединение с шифрованием 256 бит. Кроме того, согласно внутренней политике защиты информации, мы не передаем ФИО или другие данные, по которым можно идентифицировать пациента, поэтому информация не имеет ценности для злоумышленников."
						}
					}
				}
			};
		}
	}
}
