/*
 * Abstract page base that loads its data through a subclass-supplied query and shows a warning
 * strip over whatever content is set. The first Appearing calls LoadDataAsync(false); it stores
 * the result in Data and then calls DataLoadedAsync, or shows a warning when the result is null. A
 * cache-refresh callback may later replace Data and call DataChangedAsync. When isCheckLastLoaded
 * is true, a timer runs only while the page is visible and warns once the data's Date is more than
 * a day old.
 */
using System;
using System.Threading.Tasks;
using Brimevex.Global;
using Brimevex.Mobile.Data;
using Brimevex.Mobile.Forms;
using Bririvo.Controls;
using Bririvo.Data;
using Bririvo.Pages.Base;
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
    /// Базовый класс страницы с загрузкой данных
    /// </summary>
    public abstract partial class ContentPageBase<T> : ContentPage
    {
        #region Public properties

        /// <summary>
        /// Assigned both from the awaited GetDataAsync result and from the cache-refresh callback,
        /// so the subclass hooks read whichever container was stored last.
        /// </summary>
        public DataContainer<T> Data { get; private set; }

        /// <summary>
        /// Hides the base Content property so that each assigned view is wrapped in a fresh
        /// AbsoluteLayout with _messagePanel layered above it.
        /// </summary>
        public new View Content
        {
            get { return base.Content; }
            set
            {
                // Proportional bounds (0,0,1,1) with the All flag make the assigned view fill the
                // whole layout.
                AbsoluteLayout.SetLayoutBounds(value, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(value, AbsoluteLayoutFlags.All);

                // Only the width is proportional: x and y are 0, the width is 1 (the full page),
                // and the height is a fixed 18 units.
                AbsoluteLayout.SetLayoutBounds(_messagePanel, new Rectangle(0, 0, 1, 18));
                AbsoluteLayout.SetLayoutFlags(_messagePanel, AbsoluteLayoutFlags.WidthProportional);

                var layout = new AbsoluteLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

                layout.Children.Add(value);
                // Added after the content so the panel is drawn on top of it.
                layout.Children.Add(_messagePanel);

                base.Content = layout;
            }
        }

        public MessagePanel MessagePanel
        {
            get { return _messagePanel; }
        }

        #endregion Public properties

        #region Private fields

        /// <summary>
        /// Stays null when isCheckLastLoaded is false; the ?. calls in the Appearing and
        /// Disappearing handlers then do nothing.
        /// </summary>
        private readonly Timer _timer;

        /// <summary>
        /// Lets only the first Appearing start a load; later appearances keep the existing Data.
        /// </summary>
        private bool _isInitDataLoaded = false;

        private MessagePanel _messagePanel;

        #endregion Private fields

        #region ContentPageBase

        /// <summary>
        /// Конструктор
        /// </summary>
        public ContentPageBase(bool isCheckLastLoaded) : base()
        {
            // Проверка даты последней загрузки
            if (isCheckLastLoaded)
            {
                // Re-checks the age of the data every five seconds; the callback always returns
                // true.
                _timer = new Timer(TimeSpan.FromSeconds(5), () =>
                {
                    CheckLastLoaded();
                    return true;
                });
            }

            // Created in the base constructor, so it already exists when a derived constructor
            // assigns Content (as ArticleBase does with its loading indicator).
            _messagePanel = new MessagePanel();

            Appearing += async (sender, e) =>
            {
                if (!_isInitDataLoaded)
                {
                    await LoadDataAsync(false);

                    _isInitDataLoaded = true;
                }

                // Started after the first load completes and on every later appearance, so the age
                // check runs only while the page is shown.
                _timer?.Start();
            };

            Disappearing += (sender, e) =>
            {
                _timer?.Stop();
            };
        }

        #endregion ContentPageBase

        #region Protected methods

        /// <summary>
        /// Получить данные для отображения
        /// </summary>
        /// <param name="refresh">Обновить данные даже при наличии кэша</param>
        protected async Task LoadDataAsync(bool refresh)
        {
            // Clears any earlier warning before a new load starts.
            MessagePanel.Hide();

            // The callback hides the panel on the main thread, replaces Data with the refreshed
            // container and redraws through DataChangedAsync only when isChanged is true.
            Data = await GetDataAsync(refresh, async (data, isChanged) =>
            {
                Device.BeginInvokeOnMainThread(MessagePanel.Hide);

                Data = data;
                
                // Подгружаем из кэша
                if (isChanged)
                {
                    await DataChangedAsync();
                }
            });

            // On a null result, DataLoadedAsync is skipped and a warning is shown instead.
            if (Data != null)
            {
                await DataLoadedAsync();
            }
            else
            {
                MessagePanel.ShowWarning("Не удалось загрузить данные!");
            }
        }

        protected abstract Task<DataContainer<T>> GetDataAsync(bool refresh, DataQuery<T>.CacheRefreshedDelegate onCacheRefreshed);

        protected abstract Task DataLoadedAsync();

        protected abstract Task DataChangedAsync();

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Does nothing while Data or its Date is null. Example: data loaded 30 hours ago is older
        /// than now minus one day, so the warning appears and is repeated on each tick.
        /// </summary>
        private void CheckLastLoaded()
        {
            if (Data != null && Data.Date != null)
            {
                if(DateTime.Now.AddDays(-1) > Data.Date)
                {
                    MessagePanel.ShowWarning($"Загружено {DateHelpers.GetPrettyDateDifference(Data.Date.Value, false)}. Данные могли устареть.");
                }
            }
        }

        #endregion Private methods
    }
}
