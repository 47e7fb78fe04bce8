using System;
using System.Threading.Tasks;
using Brimevex.Mobile;
using Brimevex.Mobile.Data;
using Brimevex.Mobile.Forms;
using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.Pages.Base;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;
using static Brimevex.Mobile.Data.DataQuery<System.Collections.Generic.List<Bririvo.WebApi.Shared.Data.Model.Therapy>>;

/// <summary>
/// Методы лечения
/// </summary>
namespace Bririvo.Pages
{
    /// <summary>
    /// Методы лечения
    /// </summary>
    public class Therapies : TherapiesBase
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public Therapies() : base(true)
        {
            // The true passed to the base constructor turns on the periodic check for data loaded
            // more than a day ago.
            Title = "Методы лечения";
        }

        /// <summary>
        /// Получить данные для отображения
        /// </summary>
        /// <param name="refresh">Обновить данные даже при наличии кэша</param>
        /// <param name="onCacheRefreshed">Действие по завершении при наличии кэша</param>
        protected override async Task<DataContainer<System.Collections.Generic.List<Therapy>>> GetDataAsync(bool refresh, CacheRefreshedDelegate onCacheRefreshed)
        {
            // The two 100s are passed as the width and height arguments and true as exactSize,
            // matching the parameter order of the details call. DownloadStarted and DownloadEnded
            // are wrapped in lambdas so the base page is told when a network fetch begins and
            // ends.
            return await Repository.Therapies.GetList(100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
        }
    }

    /// <summary>
    /// Методы лечения
    /// </summary>
    public class TherapiesByDepartment : TherapiesBase
    {
        #region Private fields

        /// <summary>
        /// Department whose therapies are listed; set once in the constructor.
        /// </summary>
        private int _departmentId;

        #endregion Private fields

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="departmentId">ID отделения</param>
        public TherapiesByDepartment(int departmentId) : base(true)
        {
            _departmentId = departmentId;

            // This title differs from the section, disease and app variants, which all use the
            // plain "Методы лечения".
            Title = "Методы лечения в отделении";
        }

        /// <summary>
        /// Получить данные для отображения
        /// </summary>
        /// <param name="refresh">Обновить данные даже при наличии кэша</param>
        /// <param name="onCacheRefreshed">Действие по завершении при наличии кэша</param>
        protected override async Task<DataContainer<System.Collections.Generic.List<Therapy>>> GetDataAsync(bool refresh, CacheRefreshedDelegate onCacheRefreshed)
        {
            // Same 100 by 100 exact-size arguments and download callbacks as the full list,
            // narrowed to one department.
            return await Repository.Therapies.GetListByDepartment(_departmentId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
        }
    }

    /// <summary>
    /// Методы лечения
    /// </summary>
    public class TherapiesByDepartmentSection : TherapiesBase
    {
        #region Private fields

        /// <summary>
        /// Department section whose therapies are listed; fixed after construction.
        /// </summary>
        private int _sectionId;

        #endregion Private fields

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="sectionId">ID секции отделения</param>
        public TherapiesByDepartmentSection(int sectionId) : base(true)
        {
            _sectionId = sectionId;

            Title = "Методы лечения";
        }

        /// <summary>
        /// Получить данные для отображения
        /// </summary>
        /// <param name="refresh">Обновить данные даже при наличии кэша</param>
        /// <param name="onCacheRefreshed">Действие по завершении при наличии кэша</param>
        protected override async Task<DataContainer<System.Collections.Generic.List<Therapy>>> GetDataAsync(bool refresh, CacheRefreshedDelegate onCacheRefreshed)
        {
            // Narrowed to one section; the same 100 by 100 exact-size arguments and download
            // callbacks as the other therapy lists.
            return await Repository.Therapies.GetListByDepartmentSection(_sectionId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
        }
    }

    /// <summary>
    /// Методы лечения
    /// </summary>
    public class TherapiesByDisease : TherapiesBase
    {
        #region Private fields

        /// <summary>
        /// Disease whose therapies are listed; fixed after construction.
        /// </summary>
        private int _diseaseId;

        #endregion Private fields

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="diseaseId">ID заболевания</param>
        public TherapiesByDisease(int diseaseId) : base(true)
        {
            _diseaseId = diseaseId;

            Title = "Методы лечения";
        }

        /// <summary>
        /// Получить данные для отображения
        /// </summary>
        /// <param name="refresh">Обновить данные даже при наличии кэша</param>
        /// <param name="onCacheRefreshed">Действие по завершении при наличии кэша</param>
        protected override async Task<DataContainer<System.Collections.Generic.List<Therapy>>> GetDataAsync(bool refresh, CacheRefreshedDelegate onCacheRefreshed)
        {
            // Narrowed to one disease; the other arguments match the other therapy lists.
            return await Repository.Therapies.GetListByDisease(_diseaseId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
        }
    }

    /// <summary>
    /// Методы лечения
    /// </summary>
    public class TherapiesByEquipment : TherapiesBase
    {
        #region Private fields

        /// <summary>
        /// Equipment whose therapies are listed; fixed after construction.
        /// </summary>
        private int _equipmentId;

        #endregion Private fields

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="equipmentId">ID оборудования</param>
        public TherapiesByEquipment(int equipmentId) : base(true)
        {
            _equipmentId = equipmentId;

            // The title says which therapies use this equipment, not which therapies belong to it.
            Title = "Используется в методах лечения";
        }

        /// <summary>
        /// Получить данные для отображения
        /// </summary>
        /// <param name="refresh">Обновить данные даже при наличии кэша</param>
        /// <param name="onCacheRefreshed">Действие по завершении при наличии кэша</param>
        protected override async Task<DataContainer<System.Collections.Generic.List<Therapy>>> GetDataAsync(bool refresh, CacheRefreshedDelegate onCacheRefreshed)
        {
            // Narrowed to one piece of equipment; the other arguments match the other therapy
            // lists.
            return await Repository.Therapies.GetListByEquipment(_equipmentId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
        }
    }

    /// <summary>
    /// Методы лечения
    /// </summary>
    public class TherapiesByThemeApp : TherapiesBase
    {
        #region Private fields

        /// <summary>
        /// A Guid, unlike the int IDs used by the other filters.
        /// </summary>
        private Guid _appId;

        #endregion Private fields

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="appId">ID приложения, показывать в котором</param>
        public TherapiesByThemeApp(Guid appId) : base(true)
        {
            _appId = appId;

            Title = "Методы лечения";
        }

        /// <summary>
        /// Получить данные для отображения
        /// </summary>
        /// <param name="refresh">Обновить данные даже при наличии кэша</param>
        /// <param name="onCacheRefreshed">Действие по завершении при наличии кэша</param>
        protected override async Task<DataContainer<System.Collections.Generic.List<Therapy>>> GetDataAsync(bool refresh, CacheRefreshedDelegate onCacheRefreshed)
        {
            // Narrowed to therapies shown in the given app; the other arguments match the other
            // therapy lists.
            return await Repository.Therapies.GetListByThemeApp(_appId, 100, 100, true, refresh, () => DownloadStarted(), () => DownloadEnded(), onCacheRefreshed);
        }
    }
}
