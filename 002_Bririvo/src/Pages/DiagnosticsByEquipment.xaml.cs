/*
 * Lists the diagnostic methods that use one piece of equipment. The equipment id from the
 * constructor is stored and sent with every load.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimevex.Mobile.Data;
using Bririvo.Controls;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

namespace Bririvo.Pages
{
	public class DiagnosticsByEquipment : DiagnosticsBase
	{
        public DiagnosticsByEquipment(int equipmentId)
            : base(true)
		{
            _equipmentId = equipmentId;
            Title = "Используется в методах диагностики";
		}

        #region Implementation

        private int _equipmentId;

        protected override async Task<DataContainer<List<Diagnostic>>> GetDataAsync(bool refresh, DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            // Images are requested at 100 by 100 with exactSize set to true. The refresh flag and
            // cache callback are forwarded as received, and the page's download hooks serve as the
            // start and end callbacks.
            return await Bririvo.Data.Repository.Diagnostics.GetListByEquipment(
                equipmentId: _equipmentId,
                width: 100,
                height: 100,
                exactSize: true,
                refreshData: refresh,
                onDownloadStarted: () => DownloadStarted(),
                onDownloadEnded: () => DownloadEnded(),
                onCacheRefreshed: onCacheRefreshed);
        }

        #endregion
    }
}
