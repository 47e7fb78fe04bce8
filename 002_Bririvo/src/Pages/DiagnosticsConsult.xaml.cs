/*
 * Lists diagnostic methods from the repository's consult list, with a consultation button in the
 * footer.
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
	public class DiagnosticsConsult : DiagnosticsBase
	{
        public DiagnosticsConsult()
            : base(true)
		{
            Title = "Запись на диагностику";
            // As on the doctor booking screen, the button refreshes each time the page appears.
            var consultationButton = new ConsultationButton(false);
            Footer.Content = consultationButton;
            Appearing += async (sender, e) => await consultationButton.UpdateAsync();
		}

        #region Implementation

        protected override async Task<DataContainer<List<Diagnostic>>> GetDataAsync(bool refresh, DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            // The image size and callbacks are the same as in the other diagnostic lists; only the
            // repository method differs.
            return await Bririvo.Data.Repository.Diagnostics.GetListConsult(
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
