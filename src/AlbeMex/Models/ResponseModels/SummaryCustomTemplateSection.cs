/*
 * Describes one template section that notifies bound views on change and controls which keys
 * Newtonsoft writes. Title and Content are written only after their setters have stored a new
 * value, while Name and Enabled are always written. Reading JSON goes through the same setters, so
 * a key that arrived with a non-null value is written back out again.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AlbeMex.Models.ResponseModels
{
    public class SummaryCustomTemplateSection : INotifyPropertyChanged
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        private string? _title;
        private bool _hasTitle;
        [JsonProperty("title")]
        public string? Title
        {
            // A null title reads as an empty string, but the stored field stays null.
            get => _title ?? string.Empty;
            set
            {
                // Assigning the value already stored, including null onto a fresh section, leaves
                // _hasTitle false, so the key stays out of the output.
                if (_title != value)
                {
                    _title = value;
                    _hasTitle = true;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }
        public bool ShouldSerializeTitle() => _hasTitle;

        private string? _content;
        private bool _hasContent;
        [JsonProperty("content")]
        public string Content
        {
            get => _content ?? string.Empty;
            set
            {
                if (_content != value)
                {
                    _content = value;
                    _hasContent = true;
                    OnPropertyChanged(nameof(Content));
                }
            }
        }
        public bool ShouldSerializeContent() => _hasContent;

        private bool _enabled;
        [JsonProperty("enabled")]
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    OnPropertyChanged(nameof(Enabled));
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
