/*
 * Defines the operation pages. A photo gallery turns a loaded list of images into one HTML
 * document shown in an HtmlView. The operation details page supplies the title, description and
 * image, and builds a menu of related pages. Several list pages share OperationsBase and differ
 * only in which repository query fetches the operations: all of them, or those for a department,
 * section, disease, employee, equipment or theme app. Loading is driven by the base classes, which
 * call GetDataAsync and then DataLoadedAsync or DataChangedAsync.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Bririvo.WebApi.Shared.Data.Model;
using System.Collections.Generic;
using Bririvo.Pages.Base;
using Bririvo.Controls;
using System.Linq;
using Brimevex.Mobile.Data;
using Image = Bririvo.WebApi.Shared.Data.Model.Image;

namespace Bririvo.Pages
{
	/// <summary>
	/// Фотогалерея.
	/// </summary>
	public class ImageGallery : ContentPageBase<List<Image>>
	{
		/// <summary>
		/// The gallery is given a loader instead of an id, so any owner's images can be shown by
		/// passing a suitable lambda.
		/// </summary>
		public delegate Task<DataContainer<List<Image>>> GetImagesDelegate(int width, int height, bool exactSize, bool refresh);

		GetImagesDelegate _getImages;

		public ImageGallery(GetImagesDelegate getImages) : base(false)
		{
			_getImages = getImages;

			Title = "Фотогалерея";
		}

		protected override async Task<DataContainer<List<Image>>> GetDataAsync(bool refresh, Brimevex.Mobile.Data.DataQuery<List<Image>>.CacheRefreshedDelegate onCacheRefreshed)
		{
			// Asks for images twice the larger page dimension, capped at 2000, with the same value
			// for width and height. A 360x640 page requests 1280; a 1200-wide page would request
			// 2400, so 2000 is used.
			var size = System.Math.Min(System.Math.Max((int)Width, (int)Height) * 2, 2000);
			return await _getImages(size, size, false, refresh);
		}

		/// <summary>
		/// The first load and later data changes both call ShowData, so they render the same way.
		/// </summary>
		protected override async Task DataLoadedAsync()
		{
			ShowData();
		}

		protected override async Task DataChangedAsync()
		{
			ShowData();
		}

		private void ShowData()
		{
			// Each image becomes a centred paragraph with a full-width img and an optional
			// caption, and an hr is added between images but not after the last. Three images give
			// two hr elements.
			var html = string.Empty;
			foreach (var image in Data.Data)
			{
				html += "<p style=\"text-align:center\">";
				// The URL is made absolute and then HTML-encoded so characters such as quotes or
				// ampersands cannot break out of the src attribute.
				html += $"<img src=\"{System.Net.WebUtility.HtmlEncode(Bririvo.Data.Converters.ImageUrlConverter.GetAbsoluteUrl(image.Url))}\" style=\"width:100%\" />";
				if (image.Comment != null)
				{
					// The caption is encoded too, and it is left out entirely when Comment is
					// null.
					html += $"<br /><small>{System.Net.WebUtility.HtmlEncode(image.Comment)}</small>";
				}
				html += "</p>";
				if (image != Data.Data.Last())
				{
					html += "<hr />";
				}
			}

			// Replaces the whole page content with a new view each time, so a refresh rebuilds the
			// gallery.
			Content = new HtmlView(null, null, html, null, false);
		}
	}

	public class OperationDetails : ItemDetailsBase<Operation>
	{
		/// <summary>
		/// The loader lambda captures operationId and passes the base's size, refresh and
		/// cache-refreshed arguments on to the repository.
		/// </summary>
		public OperationDetails(int operationId) : base(LayoutStyle.Simple, (width, height, exactSize, refresh, onCacheRefreshed) => Bririvo.Data.Repository.Operations.GetDetails(operationId, width, height, exactSize, refresh, onCacheRefreshed: onCacheRefreshed), true) { }

		protected override string GetTitle()
		{
			return Data.Data.Name;
		}

		protected override string GetDescription()
		{
			return Data.Data.Description;
		}

		protected override string GetImageUrl()
		{
			return Data.Data.ImageUrl;
		}

		/// <summary>
		/// Optional entries are added only when the operation's matching count is above zero, in a
		/// fixed order. "Об отделении" is always added last. Each GetPage lambda creates its page
		/// only when the entry is chosen.
		/// </summary>
		protected override MenuList GetMenu(Page page)
		{
			var menu = new MenuList(page);
			// Captured by the lambdas below, so the pages they open use the id values loaded at
			// the time the menu was built.
			var operation = Data.Data;
			if (operation.ImageCount > 0)
			{
				menu.Items.Add(new MenuList.MenuItem
				{
					Text = "Фотогалерея",
					GetPage = () => new ImageGallery((width, height, exactSize, refresh) => Bririvo.Data.Repository.Operations.GetImages(operation.Id, width, height, exactSize, refresh)),
				});
			}

			if (operation.EquipmentCount > 0)
			{
				menu.Items.Add(new MenuList.MenuItem
				{
					Text = "Используемое оборудование и технологии",
					GetPage = () => new EquipmentsByOperation(operation.Id),
				});
			}

			if (operation.DiseaseCount > 0)
			{
				menu.Items.Add(new MenuList.MenuItem
				{
					Text = "Выполняется при заболеваниях",
					GetPage = () => new DiseasesByOperation(operation.Id),
				});
			}

			if (operation.PriceCount > 0)
			{
				menu.Items.Add(new MenuList.MenuItem
				{
					Text = "Стоимость услуг",
					GetPage = () => new PricesByOperation(operation.Id),
				});
			}

			menu.Items.Add(new MenuList.MenuItem
			{
				Text = "Об отделении",
				GetPage = () => new DepartmentDetails(operation.DepartmentId),
			});

			return menu;
		}
	}

	/// <summary>
	/// Список операций.
	/// </summary>
	public class Operations : OperationsBase
	{
		public Operations() : base(true, true)
		{
			Title = "Операции";
		}

		protected override async Task<DataContainer<List<Operation>>> GetDataAsync(bool refresh, Brimevex.Mobile.Data.DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed)
		{
			// Uses the same fixed 100, 100, true arguments as the other list pages. The base
			// class's DownloadStarted and DownloadEnded are passed as callbacks for the repository
			// to call.
			return await Bririvo.Data.Repository.Operations.GetList(100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
		}
	}

	/// <summary>
	/// Список операций.
	/// </summary>
	public class OperationsByDepartment : OperationsBase
	{
		int _departmentId;

		public OperationsByDepartment(int departmentId) : base(true, true)
		{
			_departmentId = departmentId;

			Title = "Операции в отделении";
		}

		protected override async Task<DataContainer<List<Operation>>> GetDataAsync(bool refresh, Brimevex.Mobile.Data.DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed)
		{
			// Filters by the department id given to the constructor. The call shape is otherwise
			// the same as the full list.
			return await Bririvo.Data.Repository.Operations.GetListByDepartment(_departmentId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
		}
	}

	/// <summary>
	/// Список операций.
	/// </summary>
	public class OperationsByDepartmentSection : OperationsBase
	{
		int _sectionId;

		public OperationsByDepartmentSection(int sectionId) : base(true, true)
		{
			_sectionId = sectionId;

			Title = "Операции";
		}

		protected override async Task<DataContainer<List<Operation>>> GetDataAsync(bool refresh, Brimevex.Mobile.Data.DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed)
		{
			// Filters by the section id given to the constructor.
			return await Bririvo.Data.Repository.Operations.GetListByDepartmentSection(_sectionId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
		}
	}

	/// <summary>
	/// Список операций.
	/// </summary>
	public class OperationsByDisease : OperationsBase
	{
		int _diseaseId;

		public OperationsByDisease(int diseaseId) : base(true, true)
		{
			_diseaseId = diseaseId;

			Title = "Операции";
		}

		protected override async Task<DataContainer<List<Operation>>> GetDataAsync(bool refresh, Brimevex.Mobile.Data.DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed)
		{
			// Filters by the disease id given to the constructor.
			return await Bririvo.Data.Repository.Operations.GetListByDisease(_diseaseId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
		}
	}

	/// <summary>
	/// Список операций.
	/// </summary>
	public class OperationsByEmployee : OperationsBase
	{
		int _employeeId;

		public OperationsByEmployee(int employeeId) : base(true, true)
		{
			_employeeId = employeeId;

			Title = "Операции";
		}

		protected override async Task<DataContainer<List<Operation>>> GetDataAsync(bool refresh, Brimevex.Mobile.Data.DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed)
		{
			// Filters by the employee id given to the constructor.
			return await Bririvo.Data.Repository.Operations.GetListByEmployee(_employeeId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
		}
	}

	/// <summary>
	/// Список операций.
	/// </summary>
	public class OperationsByEquipment : OperationsBase
	{
		int _equipmentId;

		public OperationsByEquipment(int equipmentId) : base(true, true)
		{
			_equipmentId = equipmentId;

			Title = "Используется в операциях";
		}

		protected override async Task<DataContainer<List<Operation>>> GetDataAsync(bool refresh, Brimevex.Mobile.Data.DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed)
		{
			// Filters by the equipment id given to the constructor.
			return await Bririvo.Data.Repository.Operations.GetListByEquipment(_equipmentId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
		}
	}

	/// <summary>
	/// Список операций.
	/// </summary>
	public class OperationsByThemeApp : OperationsBase
	{
		/// <summary>
		/// Theme apps are keyed by a Guid, unlike the int ids used by the other list pages.
		/// </summary>
		System.Guid _appId;

		/// <summary>
		/// The only list page that lets the caller choose the second base argument; every other
		/// list page passes true.
		/// </summary>
		public OperationsByThemeApp(System.Guid appId, bool showImages) : base(true, showImages)
		{
			_appId = appId;

			Title = "Мы выполняем операции";
		}

		protected override async Task<DataContainer<List<Operation>>> GetDataAsync(bool refresh, Brimevex.Mobile.Data.DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed)
		{
			return await Bririvo.Data.Repository.Operations.GetListByThemeApp(_appId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
		}
	}
}
