/*
 * Shows one employee's details page. The lambda passed to the base constructor fetches the
 * employee, and the overrides read that loaded record from Data.Data to fill the text, image,
 * header, menu and buttons. The menu adds gallery, operations and prices links only when their
 * counts are above zero, plus one or more department links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using Brimevex.Mobile.Data;

using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;

namespace Bririvo.Pages
{
	public class EmployeeDetails : ItemDetailsBase<Employee>
	{
		private int _employeeId;

		/// <summary>
		/// Unlike the list pages, this passes null for the download start and end callbacks. The
		/// employee id is also kept for the prices header.
		/// </summary>
		public EmployeeDetails(int employeeId)
			: base(LayoutStyle.Cover, (width, height, exactSize, refresh, onCacheRefreshed) =>
				  Repository.Employees.GetDetails(employeeId, width, height, exactSize, refresh, null, null, onCacheRefreshed), true)
		{
			_employeeId = employeeId;
		}

		protected override async Task<View> GetHeaderAsync() => new EmployeePrices(_employeeId, EmployeePrices.EmployeePricesTemplate.Details);

		protected override string GetPageTitle() => Data.Data.FullName;

		/// <summary>
		/// Puts the last name on its own line and the first and middle names on the second.
		/// </summary>
		protected override string GetTitle() => $"{Data.Data.LastName}\n{Data.Data.FirstName} {Data.Data.MiddleName}";

		protected override string GetSubtitle() => Data.Data.FullPositionWithTitle;

		protected override string GetDescription() => Data.Data.Description;

		protected override string GetDescriptionButtonText() => "Биография";

		protected override string GetImageUrl() => Data.Data.ImageUrl;

		protected override MenuList GetMenu(Page page)
		{
			var menu = new MenuList(page);

			var employee = Data.Data;

			if (employee.ImageCount > 0)
				menu.Items.Add(new MenuList.MenuItem
				{
					Text = "Фотогалерея",
					GetPage = () => new ImageGallery((width, height, exactSize, refresh) => Repository.Employees.GetImages(employee.Id, width, height, exactSize, refresh, null, null, null))
				});

			if (employee.OperationCount > 0)
				menu.Items.Add(new MenuList.MenuItem
				{
					Text = "Выполняет операции",
					GetPage = () => new OperationsByEmployee(employee.Id)
				});

			if (employee.PriceCount > 0)
				menu.Items.Add(new MenuList.MenuItem
				{
					Text = "Стоимость услуг",
					GetPage = () => new PricesByEmployee(employee.Id)
				});

			// Keeps the departments other than the primary one. For example, Departments ids 3 and
			// 7 with DepartmentId 3 leave only 7, giving a primary link plus one extra link. Ids 3
			// alone leave nothing, giving the single generic link.
			var departments = employee.Departments.Where(o => o.Id != employee.DepartmentId);

			if (!departments.Any())
				menu.Items.Add(new MenuList.MenuItem
				{
					Text = "Об отделении",
					GetPage = () => new DepartmentDetails(employee.DepartmentId)
				});
			else
			{
				menu.Items.Add(new MenuList.MenuItem
				{
					Text = employee.DepartmentName,
					Subtitle = "Об отделении:",
					GetPage = () => new DepartmentDetails(employee.DepartmentId)
				});

				// Each lambda captures its own loop variable, so each item opens its own
				// department.
				foreach (var department in departments)
					menu.Items.Add(new MenuList.MenuItem
					{
						Text = department.Name,
						Subtitle = "Об отделении:",
						GetPage = () => new DepartmentDetails(department.Id)
					});
			}

			return menu;
		}

		/// <summary>
		/// Returns null, not an empty list, when IsConsult is false.
		/// </summary>
		protected override List<Button> GetActionButtons()
		{
			if (!Data.Data.IsConsult)
				return null;

			var btn = new Button { Text = "Записаться на приём" };
			btn.Clicked += async (sender, e) =>
			{
				// The save is awaited before the cart page is pushed, so the cart opens only after
				// the item is stored.
				await App.Db.SaveToCartAsync(new Bririvo.Data.Db.CartItem
				{
					Type = "Employee",
					Id = Data.Data.Id,
					Title = Data.Data.FullName,
					Subtitle = Data.Data.FullPositionWithTitle,
					ImageUrl = Data.Data.ImageUrl
				});

				await Navigation.PushAsync(new ConsultationCart());
			};
			return new List<Button> { btn };
		}
	}
}
