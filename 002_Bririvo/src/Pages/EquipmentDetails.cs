/*
 * Shows one piece of equipment. The lambda passed to the base constructor fetches its details, and
 * the overrides read the loaded record from Data.Data to fill the title, description, image and
 * menu.
 */
using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;

namespace Bririvo.Pages
{
	public class EquipmentDetails : ItemDetailsBase<Equipment>
	{
		/// <summary>
		/// Uses the Simple layout where the employee page uses Cover, and passes null for the
		/// download callbacks.
		/// </summary>
		public EquipmentDetails(int equipmentId)
			: base(LayoutStyle.Simple, (width, height, exactSize, refresh, onCacheRefreshed) =>
				  Repository.Equipments.GetDetails(equipmentId, width, height, exactSize, refresh, null, null, onCacheRefreshed), true)
		{
		}

		protected override string GetTitle() => Data.Data.Name;

		protected override string GetDescription() => Data.Data.Description;

		protected override string GetImageUrl() => Data.Data.ImageUrl;

		protected override MenuList GetMenu(Xamarin.Forms.Page page)
		{
			var menu = new MenuList(page);

			var equipment = Data.Data;

			// The gallery, diagnostics, therapies and operations links appear only when their
			// counts are above zero.
			if (equipment.ImageCount > 0)
				menu.Items.Add(new MenuList.MenuItem
				{
					Text = "Фотогалерея",
					GetPage = () => new ImageGallery((width, height, exactSize, refresh) => Repository.Equipments.GetImages(equipment.Id, width, height, exactSize, refresh, null, null, null))
				});

			if (equipment.DiagnosticCount > 0)
				menu.Items.Add(new MenuList.MenuItem
				{
					Text = "Используется в методах диагностики",
					GetPage = () => new DiagnosticsByEquipment(equipment.Id)
				});

			if (equipment.TherapyCount > 0)
				menu.Items.Add(new MenuList.MenuItem
				{
					Text = "Используется в методах лечения",
					GetPage = () => new TherapiesByEquipment(equipment.Id)
				});

			if (equipment.OperationCount > 0)
				menu.Items.Add(new MenuList.MenuItem
				{
					Text = "Используется в операциях",
					GetPage = () => new OperationsByEquipment(equipment.Id)
				});

			// This link is always added, so the menu has between one and five items. The fallback
			// text is used when DepartmentName is null.
			menu.Items.Add(new MenuList.MenuItem
			{
				Text = equipment.DepartmentName ?? "Об отделении",
				GetPage = () => new DepartmentDetails(equipment.DepartmentId)
			});

			return menu;
		}
	}
}
