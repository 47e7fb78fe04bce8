using System.Collections.Generic;
using System.Threading.Tasks;
using Brimevex.Mobile.Data;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;
using static Brimevex.Mobile.Data.DataQuery<System.Collections.Generic.List
<Bririvo.WebApi.Shared.Data.Model.Price>>;

namespace Bririvo.Pages
{
    /// <summary>
    /// Стоимость услуг
    /// </summary>
    public class PricesByDiagnostic : PricesBase
    {
        #region Private fields

        /// <summary>
        /// Set once in the constructor and used as the only filter for the price query, so one page
        /// instance always shows prices for a single diagnostic.
        /// </summary>
        private int _diagnosticId;

        #endregion Private fields

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="diagnosticId">ID диагностики</param>
        public PricesByDiagnostic(int diagnosticId) : base()
        {
            _diagnosticId = diagnosticId;
        }

        /// <summary>
        /// Получить данные для отображения
        /// </summary>
        /// <param name="refresh">Обновить данные даже при наличии кэша</param>
        /// <param name="onCacheRefreshed">Действие по завершении при наличии кэша</param>
        protected override Task<DataContainer<List<Price>>> GetDataAsync(bool refresh, CacheRefreshedDelegate onCacheRefreshed)
        {
            // The two nulls leave out the download start and end callbacks, so this page shows no
            // download progress while prices are fetched; only onCacheRefreshed is forwarded.
            return Repository.Prices.GetListByDiagnostic(_diagnosticId, refresh, null, null, onCacheRefreshed);
        }
    }

    /// <summary>
    /// Стоимость услуг
    /// </summary>
    public class PricesByEmployee : PricesBase
    {
        #region Private fields

        /// <summary>
        /// Identifies the specialist whose prices are listed; it never changes after construction.
        /// </summary>
        private int _employeeId;

        #endregion Private fields

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="employeeId">ID специалиста</param>
        public PricesByEmployee(int employeeId) : base()
        {
            _employeeId = employeeId;
        }

        /// <summary>
        /// Получить данные для отображения
        /// </summary>
        /// <param name="refresh">Обновить данные даже при наличии кэша</param>
        /// <param name="onCacheRefreshed">Действие по завершении при наличии кэша</param>
        protected override Task<DataContainer<List<Price>>> GetDataAsync(bool refresh, CacheRefreshedDelegate onCacheRefreshed)
        {
            // Same call shape as the other price pages: no download callbacks, and the refresh
            // flag and cache callback are passed through unchanged.
            return Repository.Prices.GetListByEmployee(_employeeId, refresh, null, null, onCacheRefreshed);
        }
    }

    /// <summary>
    /// Стоимость услуг
    /// </summary>
    public class PricesByOperation : PricesBase
    {
        #region Private fields

        /// <summary>
        /// Operation whose prices this page requests; fixed for the life of the page.
        /// </summary>
        private int _operationId;

        #endregion Private fields

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="operationId">ID операции</param>
        public PricesByOperation(int operationId) : base()
        {
            _operationId = operationId;
        }

        /// <summary>
        /// Получить данные для отображения
        /// </summary>
        /// <param name="refresh">Обновить данные даже при наличии кэша</param>
        /// <param name="onCacheRefreshed">Действие по завершении при наличии кэша</param>
        protected override Task<DataContainer<List<Price>>> GetDataAsync(bool refresh, CacheRefreshedDelegate onCacheRefreshed)
        {
            // Download start and end callbacks are null here too, so only the cache refresh is
            // reported back to the base page.
            return Repository.Prices.GetListByOperation(_operationId, refresh, null, null, onCacheRefreshed);
        }
    }

    /// <summary>
    /// Стоимость услуг
    /// </summary>
    public class PricesByTherapy : PricesBase
    {
        #region Private fields

        /// <summary>
        /// Therapy whose prices are listed; TherapyDetails creates this page only when the
        /// therapy's PriceCount is above zero.
        /// </summary>
        private int _therapyId;

        #endregion Private fields

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="therapyId">ID метода лечения</param>
        public PricesByTherapy(int therapyId) : base()
        {
            _therapyId = therapyId;
        }

        /// <summary>
        /// Получить данные для отображения
        /// </summary>
        /// <param name="refresh">Обновить данные даже при наличии кэша</param>
        /// <param name="onCacheRefreshed">Действие по завершении при наличии кэша</param>
        protected override Task<DataContainer<List<Price>>> GetDataAsync(bool refresh, CacheRefreshedDelegate onCacheRefreshed)
        {
            // Prices for one therapy; the nulls skip the download start and end notifications.
            return Repository.Prices.GetListByTherapy(_therapyId, refresh, null, null, onCacheRefreshed);
        }
    }
}
