/*
 * Wraps a SummaryCustomTemplateModel with an IsChecked flag that raises PropertyChanged. Fields
 * are copied from the given model at construction.
 */
using System.ComponentModel;

namespace AlbeMex.Models.ResponseModels
{
    public class SummaryCustomTemplateUiModel: SummaryCustomTemplateModel, INotifyPropertyChanged
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // The equality check means repeated assignments of the same value raise no event.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        /// <summary>
        /// Copies Id, Name, IsActive and IsFavorite. It assigns the same Sections list instance, so
        /// adding or removing sections through either object shows in both.
        /// </summary>
        public SummaryCustomTemplateUiModel(SummaryCustomTemplateModel model)
        {
            Id = model.Id;
            Name = model.Name;
            IsActive = model.IsActive;
            IsFavorite = model.IsFavorite;
            Sections = model.Sections;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
