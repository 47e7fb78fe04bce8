/*
 * Lists the employees of one department section. The caller chooses the base flags and whether a
 * consultation button sits in the footer. When the button is present, it is updated every time the
 * page appears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Brimevex.Mobile.Data;

using Xamarin.Forms;

using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;

namespace Bririvo.Pages
{
	public class EmployeesByDepartmentSection : EmployeesBase
	{
		private int _sectionId;
		/// <summary>
		/// Stays null unless the constructor was asked for the consultation button.
		/// </summary>
		private ConsultationButton _consultationButton;

		public EmployeesByDepartmentSection(int sectionId, bool isShowSchedules, bool isShowConsultationButton, bool isSearchVisible)
			: base(isShowSchedules, isSearchVisible, true)
		{
			_sectionId = sectionId;
			Title = "Врачи и специалисты подразделения";

			if (isShowConsultationButton)
			{
				Footer.Content = _consultationButton = new ConsultationButton(false);
				// Subscribed only together with creating the button, so the handler never runs
				// against a null field.
				Appearing += async (sender, e) => await _consultationButton.UpdateAsync();
			}
		}

		protected override async Task<DataContainer<List<Employee>>> GetDataAsync(bool refresh, DataQuery<List<Employee>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Employees.GetListByDepartmentSection(_sectionId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
