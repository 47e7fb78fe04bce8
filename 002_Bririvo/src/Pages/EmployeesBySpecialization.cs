/*
 * Lists the employees for one specialization, identified by a Guid and fetched through
 * GetListBySpecializationUid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Brimevex.Global;
using Brimevex.Mobile.Data;

using Xamarin.Forms;

using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;

namespace Bririvo.Pages
{
	public class EmployeesBySpecialization : EmployeesBase
	{
		private Guid _specializationId;
		private ConsultationButton _consultationButton;

		/// <summary>
		/// Unlike the section page, this constructor always passes true for all three base
		/// arguments and sets no footer content.
		/// </summary>
		public EmployeesBySpecialization(Guid specializationId)
			: base(true, true, true)
		{
			_specializationId = specializationId;
			Title = "Запись к специалисту";
		}

		protected override async Task<DataContainer<List<Employee>>> GetDataAsync(bool refresh, DataQuery<List<Employee>>.CacheRefreshedDelegate onCacheRefreshed) =>
			await Repository.Employees.GetListBySpecializationUid(_specializationId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
	}
}
