/*
 * Shows one department on top of ItemDetailsBase, which receives a loader delegate and later
 * exposes the loaded record as Data.Data to the override hooks. The delegate captures the
 * department id and forwards the base class's size, refresh and cache-callback arguments to the
 * repository. Title, subtitle, description and image come straight from the record. The phone
 * footer, the 3D tour button and each entry of the sub-page menu are added only when the record
 * has matching content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class DepartmentDetails : ItemDetailsBase<Department>
	{
		/// <summary>
		/// The base class supplies width, height, exactSize, refresh and the callback; only
		/// departmentId comes from this page, and onCacheRefreshed is passed by name.
		/// </summary>
		public DepartmentDetails(int departmentId)
			: base(LayoutStyle.Cover, (int width, int height, bool exactSize, bool refresh, Brimevex.Mobile.Data.DataQuery<Department>.CacheRefreshedDelegate onCacheRefreshed) => Bririvo.Data.Repository.Departments.GetDetails(departmentId, width, height, exactSize, refresh, onCacheRefreshed: onCacheRefreshed), true) { }

		protected override async Task<View> GetFooterAsync() {
			// With no phones this returns null instead of a section containing just the heading.
			if(!Data.Data.Phones.Any()) return null;
			return new StackLayout {
				Padding = Styles.Padding,
				Spacing = Styles.Spacing,
				Children = {
					new Label {
						Text = "Телефоны отделения",
						Style = Styles.GetStyle(Styles.Name.LabelSubtitle)
					},
					new DepartmentPhonesGrid(Data.Data.Phones)
				}
			};
		}

		protected override string GetTitle() => Data.Data.Name;
		protected override string GetSubtitle() => Data.Data.ShortDescription;
		protected override string GetDescription() => Data.Data.Description;
		protected override string GetDescriptionButtonText() => "Об отделении";
		protected override string GetImageUrl() => Data.Data.ImageUrl;

		protected override List<Button> GetAddButtons() {
			// A department without panoramas gets null rather than a list holding a tour button.
			if(!Data.Data.Panoramas.Any()) return null;
			var tourButton = new Button{
				Text = "3D тур"
			};
			tourButton.Clicked += async (object sender, EventArgs e) => {
				// Only the first panorama's Key is handed to the tour page, so any further
				// panoramas cannot be reached from this button.
				await Navigation.PushAsync(new VirtualTour("3D тур по отделению", Data.Data.Panoramas.First().Key));
			};
			return new List<Button> { tourButton };
		}

		/// <summary>
		/// Each menu item is added only when its count is above zero, and the order of these checks
		/// fixes the order of the menu. GetPage is a factory, so a sub-page is constructed only
		/// when it is invoked.
		/// </summary>
		protected override MenuList GetMenu(Page page) {
			var menuList = new MenuList(page);
			// The record is captured once in a local variable, so every GetPage lambda uses this
			// same object's Id even if Data.Data is replaced later.
			var department = Data.Data;
			if(department.ImageCount > 0)
				menuList.Items.Add(new MenuList.MenuItem {
					Text = "Фотогалерея",
					GetPage = () => new ImageGallery(async (width, height, exactSize, refresh) => await Bririvo.Data.Repository.Departments.GetImages(department.Id, width, height, exactSize, refresh))
				});
			if(department.SectionCount > 0)
				menuList.Items.Add(new MenuList.MenuItem{
					Text = "Подразделения",
					GetPage = () => new DepartmentSections(department.Id)
				});
			if(department.EmployeeCount > 0)
				menuList.Items.Add(new MenuList.MenuItem{
					Text = "Врачи и специалисты",
					GetPage = () => new EmployeesByDepartment(department.Id)
				});
			if(department.EquipmentCount > 0)
				menuList.Items.Add(new MenuList.MenuItem{
					Text = "Оборудование и технологии",
					GetPage = () => new EquipmentsByDepartment(department.Id)
				});
			if(department.DiseaseCount > 0)
				menuList.Items.Add(new MenuList.MenuItem{
					Text = "Специализация на заболеваниях",
					GetPage = () => new DiseasesByDepartment(department.Id)
				});
			if(department.DiagnosticCount > 0)
				menuList.Items.Add(new MenuList.MenuItem{
					Text = "Методы диагностики",
					GetPage = () => new DiagnosticsByDepartment(department.Id)
				});
			if(department.TherapyCount > 0)
				menuList.Items.Add(new MenuList.MenuItem{
					Text = "Методы лечения",
					GetPage = () => new TherapiesByDepartment(department.Id)
				});
			if(department.OperationCount > 0)
				menuList.Items.Add(new MenuList.MenuItem{
					Text = "Операции",
					GetPage = () => new OperationsByDepartment(department.Id)
				});
			if(department.PriceCount > 0)
				menuList.Items.Add(new MenuList.MenuItem{
					Text = "Стоимость услуг",
					GetPage = () => new PricesByDepartment(department.Id)
				});
			return menuList;
		}
	}
}
