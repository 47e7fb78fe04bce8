using System;
using Brimevex.Mobile;
using Brimevex.Mobile.Data;
using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.Data.Converters;
using Bririvo.WebApi.Shared.Data;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;
using static Brimevex.Mobile.Data.DataQuery<Bririvo.WebApi.Shared.Data.Model.Article>;

/// <summary>
/// Базовые представления страниц
/// </summary>
namespace Bririvo.Pages.Base
{
    /// <summary>
    /// Базовый класс статьи
    /// </summary>
    public abstract class ArticleBase : ContentPageBase<Article>
    {
        #region Private fields

        /// <summary>
        /// Passed to Repository.Articles.GetText; the three strings below only change how the
        /// article is shown.
        /// </summary>
        private int _articleId;

        private string _headerTitle;
        private string _pageTitle;
        private string _pageSubtitle;

        #endregion Private fields

        #region ArticleBasePage

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="articleId">ID статьи</param>
        /// <param name="headerTitle">Заголовок страницы</param>
        /// <param name="pageTitle">Заголовок текста</param>
        /// <param name="pageSubtitle">Подзаголовок текста</param>
        /// <param name="isRefreshButton">Показывать ли кнопку обновления</param>
        /// <param name="isCheckLastLoaded">Нужна ли проверка даты последней загрузки</param>
        public ArticleBase(int articleId, string headerTitle, string pageTitle, string pageSubtitle, bool isRefreshButton, bool isCheckLastLoaded) : base(isCheckLastLoaded)
        {
            _articleId = articleId;
            _headerTitle = headerTitle;
            _pageTitle = pageTitle;
            _pageSubtitle = pageSubtitle;

            // The page title comes from the constructor argument, not from the loaded article.
            Title = _headerTitle;
            // The loading indicator is shown until ShowData replaces it.
            Content = new LoadingIndicator();

            // Кнопка обновить
            if (isRefreshButton)
            {
                var refreshItem = new ToolbarItem();
                refreshItem.Text = "Обновить";
                refreshItem.Icon = "Icon_Refresh.png";
                refreshItem.Command = new Command(async () =>
                {
                    // true forces a reload even when cached data exists.
                    await LoadDataAsync(true);
                });

                ToolbarItems.Add(refreshItem);
            }
        }

        #endregion ArticleBasePage

        /// <summary>
        /// Получить данные для отображения
        /// </summary>
        /// <param name="refresh">Обновить данные даже при наличии кэша</param>
        /// <param name="onCacheRefreshed">Действие по завершении при наличии кэша</param>
        protected override System.Threading.Tasks.Task<DataContainer<Article>> GetDataAsync(bool refresh, CacheRefreshedDelegate onCacheRefreshed)
        {
            // Twice the shorter screen side, capped at 2000. Example: 720x1280 gives min(1440,
            // 2000) = 1440; 1200x1920 gives min(2400, 2000) = 2000.
            int maxImageSize = Math.Min(Math.Min(App.Device.ScreenWidth, App.Device.ScreenHeight) * 2, 2000);

            return Repository.Articles.GetText(_articleId, maxImageSize, maxImageSize, false, refresh, null, null, onCacheRefreshed);
        }

        /// <summary>
        /// Действие по завершении загрузки данных
        /// </summary>
        protected override async System.Threading.Tasks.Task DataLoadedAsync()
        {
            ShowData();
        }

        /// <summary>
        /// Действия при изменении данных (после обновления данными из кэша)
        /// </summary>
        protected override async System.Threading.Tasks.Task DataChangedAsync()
        {
            ShowData();
        }

        private void ShowData()
        {
            // Marshalled to the main thread because DataChangedAsync can run from the cache
            // callback off the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // A non-null _pageTitle takes precedence over the article title. The image URL is
                // made absolute only when it is non-empty, otherwise null is passed.
                Content = new HtmlView(_pageTitle ?? Data.Data.Title, _pageSubtitle, Data.Data.Text, !string.IsNullOrEmpty(Data.Data.ImageUrl) ? ImageUrlConverter.GetAbsoluteUrl(Data.Data.ImageUrl) : null, true);
            });
        }
    }
}
