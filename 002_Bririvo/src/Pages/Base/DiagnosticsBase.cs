using System;
using System.Collections.Generic;
using System.Linq;
using Brimevex.Global;
using Bririvo.Data.Converters;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

/// <summary>
/// Базовые представления страниц
/// </summary>
namespace Bririvo.Pages.Base
{
    /// <summary>
    /// Базовый класс страницы с грппировкой списка по названию
    /// </summary>
    public abstract class DiagnosticsBase : ListGroupedByTitleBase<Diagnostic>
    {
        #region ListGroupedByTitleBase

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="isCheckLastLoaded">Нужна ли проверка даты последней загрузки</param>
        public DiagnosticsBase(bool isCheckLastLoaded) : base(GroupStyle.Small, isCheckLastLoaded)
        {
            // Отображение строки поиска
            SearchBar.IsVisible = true;
            SearchBar.Placeholder = "Наименование";
        }

        #endregion ListGroupedByTitleBase

        #region Overrides

        /// <summary>
        /// Получить шаблон элемента списка
        /// </summary>
        protected override DataTemplate GetItemTemplate()
        {
            return new DataTemplate(typeof(ListCell));
        }

        /// <summary>
        /// Обработчик нажатия на элемент списка
        /// </summary>
        /// <param name="item">Элемент списка</param>
        protected override void SelectItem(Diagnostic item)
        {
            Navigation.PushAsync(new Pages.DiagnosticDetails(item.Id));
        }

        /// <summary>
        /// Фильтровать ли данный элемент
        /// </summary>
        /// <param name="item">Элемент списка</param>
        protected override bool IsFilteredItem(Diagnostic item)
        {
            // The filter has the same case-insensitive Name match as the sections list, and an
            // empty search shows every item.
            return string.IsNullOrEmpty(SearchBar.Text) || item.Name.ToLower().Contains(SearchBar.Text.ToLower());
        }

        /// <summary>
        /// Получить заголовок группы
        /// </summary>
        /// <param name="item">Элемент списка</param>
        protected override string GetGroupTitle(Diagnostic item)
        {
            // Groups diagnostics by department name rather than by the diagnostic's own name.
            return item.DepartmentName;
        }

        #endregion Overrides

        #region ListCell

        /// <summary>
        /// Представление строки списка
        /// </summary>
        private class ListCell : ViewCell
        {
            /// <summary>
            /// Конструктор
            /// </summary>
            public ListCell()
            {
                // Изображение
                var image = new FFImageLoading.Forms.CachedImage
                {
                    WidthRequest = 50,
                    HeightRequest = 50,
                    VerticalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = "NoImage.png",
                    Transformations = new List<FFImageLoading.Work.ITransformation> {
                        new FFImageLoading.Transformations.CornersTransformation(10, FFImageLoading.Transformations.CornerTransformType.AllRounded)
                    }
                };
                // The converter turns the item's ImageUrl into the image source. NoImage.png is
                // shown only while the image is loading.
                image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageUrl", converter: new ImageUrlConverter());

                // Наименование
                var nameLabel = new Label { VerticalOptions = LayoutOptions.Center };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var sl = new StackLayout { Padding = Styles.Padding, Spacing = Styles.Spacing, Orientation = StackOrientation.Horizontal };
                sl.Children.Add(image);
                sl.Children.Add(nameLabel);

                View = sl;
            }
        }

        #endregion ListCell
    }
}
