using System;
using System.Linq;
using Bririvo.Data.Converters;
using Bririvo.WebApi.Shared.Data.Model;
using Xamarin.Forms;

/// <summary>
/// Базовые представления страниц
/// </summary>
namespace Bririvo.Pages.Base
{
    /// <summary>
    /// Базовый класс страницы со списком секций отделений
    /// </summary>
    public abstract class DepartmentSectionsBase : ListBase<DepartmentSection>
    {
        #region ListBase

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="isCheckLastLoaded">Нужна ли проверка даты последней загрузки</param>
        public DepartmentSectionsBase(bool isCheckLastLoaded) : base(isCheckLastLoaded)
        {
            // Отображение строки поиска
            SearchBar.IsVisible = true;
            // The search matches only against Name, as IsFilteredItem shows.
            SearchBar.Placeholder = "Наименование";
        }

        #endregion ListBase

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
        protected override void SelectItem(DepartmentSection item)
        {
            Navigation.PushAsync(new Pages.DepartmentSectionDetails(item.Id));
        }

        /// <summary>
        /// Фильтровать ли данный элемент
        /// </summary>
        /// <param name="item">Элемент списка</param>
        protected override bool IsFilteredItem(DepartmentSection item)
        {
            // An empty search shows every item. Both sides are lower-cased, so the match ignores
            // case, and a null item.Name would throw here.
            return string.IsNullOrEmpty(SearchBar.Text) || item.Name.ToLower().Contains(SearchBar.Text.ToLower());
        }

        #endregion Overrides

        #region ListCell

        /// <summary>
        /// Представление строки списка
        /// </summary>
        private class ListCell : ViewCell
        {
            #region Private properties

            /// <summary>
            /// Bound to Name, so the cell depends on the binding context exposing a Name property.
            /// </summary>
            private Label _nameLabel { get; set; }

            #endregion Private properties

            /// <summary>
            /// Конструктор
            /// </summary>
            public ListCell()
            {
                // Наименование
                _nameLabel = new Label();
                _nameLabel.SetBinding(Label.TextProperty, "Name");

                var cv = new ContentView { Padding = Styles.Padding };
                cv.Content = _nameLabel;
                View = cv;
            }
        }

        #endregion ListCell
    }
}
