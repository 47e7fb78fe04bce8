/*
 * Shows a list of T in a page that stacks a message panel, a hidden search bar, a header, a
 * pull-to-refresh ListView and a footer. Each Appearing sets the item template and runs
 * LoadDataAsync, which fetches through GetDataAsync and then fills the list through BindDataAsync.
 * Pull-to-refresh reloads, while search text changes only rebind the current Data through
 * IsFilteredItem. When enabled, a timer checks the age of the loaded data while the page is shown.
 */
namespace Bririvo.Pages.Base
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Brimevex.Global;
    using Brimevex.Mobile.Data;
    using Brimevex.Mobile.Forms;
    using Bririvo.Controls;
    using Xamarin.Forms;

    public abstract class ListBase<T> : ContentPage
    {
        /// <summary>
        /// Set by ForceRefresh and consumed by the next LoadDataAsync, so that load runs as a
        /// refresh even when the page only reappears.
        /// </summary>
        private bool _isForceRefresh;
        private readonly Timer _timer;

        public ListBase(bool isCheckLastLoaded)
        {
            if (isCheckLastLoaded)
            {
                // Ten-second timer that runs CheckLastLoaded; it stays null when isCheckLastLoaded
                // is false, which is why the Appearing and Disappearing handlers test it.
                _timer = new Timer(TimeSpan.FromSeconds(10), () =>
                {
                    this.CheckLastLoaded();
                    return true;
                });
            }

            this.MessagePanel = new MessagePanel();

            this.SearchBar = new SearchBar
            {
                Placeholder = "Поиск",
                BackgroundColor = Color.Transparent,
                IsVisible = false
            };

            if (Device.RuntimePlatform == Device.Android)
            {
                this.SearchBar.HeightRequest = 50;
            }

            this.SearchBar.TextChanged += async (sender, e) =>
            {
                // Rebinds with isUpdate true so the current Data is filtered again against the new
                // text without fetching anything.
                await this.BindDataAsync(true);
            };

            this.Header = new ContentView();
            this.Footer = new ContentView();

            this.ListView = new ListView
            {
                IsPullToRefreshEnabled = true,
                HasUnevenRows = true,
                SeparatorColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            this.ListView.Refreshing += async (sender, e) =>
            {
                await this.LoadDataAsync(true);
            };
            this.ListView.ItemSelected += (sender, e) =>
            {
                // Clearing SelectedItem below raises ItemSelected again with null, and this check
                // ignores that second event; the reset lets the same row be tapped again.
                if (e.SelectedItem == null)
                {
                    return;
                }

                this.SelectItem((T)e.SelectedItem);
                this.ListView.SelectedItem = null;
            };

            this.Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    this.MessagePanel,
                    this.SearchBar,
                    this.Header,
                    this.ListView,
                    this.Footer,
                },
            };

            this.Appearing += async (sender, e) =>
            {
                // GetItemTemplate, GetDataAsync and SelectItem throw in this class, so a subclass
                // must override them before the page can appear.
                this.ListView.ItemTemplate = this.GetItemTemplate();
                await this.LoadDataAsync(false);

                if (_timer != null)
                {
                    _timer.Start();
                }
            };
            this.Disappearing += (sender, e) =>
            {
                if (_timer != null)
                {
                    _timer.Stop();
                }
            };
        }

        public MessagePanel MessagePanel { get; private set; }
        public SearchBar SearchBar { get; private set; }
        public ContentView Header { get; private set; }
        public ContentView Footer { get; private set; }
        public ListView ListView { get; private set; }
        public DataLoadedDelegate DataLoaded { get; set; }
        public DataContainer<List<T>> Data { get; set; }

        public void ForceRefresh()
        {
            _isForceRefresh = true;
        }

        public void DownloadStarted()
        {
            Device.BeginInvokeOnMainThread(() => this.ListView.IsRefreshing = true);
        }

        public void DownloadEnded()
        {
            Device.BeginInvokeOnMainThread(() => this.ListView.IsRefreshing = false);
        }

        protected virtual DataTemplate GetItemTemplate()
        {
            throw new NotImplementedException();
        }

        protected virtual void SelectItem(T item)
        {
            throw new NotImplementedException();
        }

        protected virtual async Task<DataContainer<List<T>>> GetDataAsync(bool refresh, DataQuery<List<T>>.CacheRefreshedDelegate onCacheRefreshed)
        {
            throw new NotImplementedException();
        }

        protected virtual IEnumerable GetItemsSource(List<T> items)
        {
            if (items == null)
            {
                return new List<T>();
            }

            return items;
        }

        protected virtual bool IsFilteredItem(T item)
        {
            return true;
        }

        protected virtual string GetEmptyMessageText()
        {
            return "Список пуст. Потяните, чтобы обновить.";
        }

        protected async Task LoadDataAsync(bool refresh)
        {
            // The load counts as a refresh when the indicator is already on, ForceRefresh was
            // called, or the caller asked for one; a first appearance with none of these passes
            // false to GetDataAsync.
            this.ListView.IsRefreshing = this.ListView.IsRefreshing || _isForceRefresh || refresh;
            this.MessagePanel.Hide();

            if (this.ListView.IsRefreshing)
            {
                // Clearing here makes a forced refresh apply to one load only.
                _isForceRefresh = false;
            }

            // The callback handles data delivered later: it replaces Data and, on the main thread,
            // hides the message panel and rebinds, rebuilding the list only when isChanged is
            // true.
            this.Data = await this.GetDataAsync(this.ListView.IsRefreshing, async (data, isChanged) =>
            {
                this.Data = data;

                Device.BeginInvokeOnMainThread(() =>
                {
                    this.MessagePanel.Hide();
                    this.BindDataAsync(isChanged);
                });
            });

            // DataLoaded is invoked even when Data is null, so handlers must accept null.
            this.DataLoaded?.Invoke(this.Data);

            await this.BindDataAsync(true);

            if (this.Data == null)
            {
                this.MessagePanel.ShowWarning("Не удалось загрузить данные!");
            }
        }

        protected async Task BindDataAsync(bool isUpdate)
        {
            if (isUpdate)
            {
                this.ListView.IsRefreshing = false;
                // The source is null when there is no data or it is empty; otherwise the items
                // passing IsFilteredItem go through GetItemsSource, which receives an empty list
                // when the filter rejects everything.
                this.ListView.ItemsSource = this.Data == null || !this.Data.Data.Any()
                    ? null
                    : this.GetItemsSource(this.Data.Data.Where(o => this.IsFilteredItem(o)).ToList());
            }

            // The empty message depends on the unfiltered data, so a search with no matches shows
            // no message; null or empty text from GetEmptyMessageText turns it off.
            if (this.Data != null && !this.Data.Data.Any() && !string.IsNullOrEmpty(this.GetEmptyMessageText()))
            {
                this.MessagePanel.ShowInfo(this.GetEmptyMessageText());
            }
        }

        private void CheckLastLoaded()
        {
            if (this.Data != null && this.Data.Data.Any() && this.Data.Date.HasValue)
            {
                // Warns only for non-empty data with a date over an hour old: data dated 09:00
                // checked at 10:30 gives 09:30 > 09:00, so the warning appears.
                if (DateTime.Now.AddHours(-1) > this.Data.Date.Value)
                {
                    this.MessagePanel.ShowWarning($"Загружено {DateHelpers.GetPrettyDateDifference(this.Data.Date.Value, false)}. Данные могли устареть.");
                }
            }
        }

        public delegate void DataLoadedDelegate(DataContainer<List<T>> items);
    }
}
