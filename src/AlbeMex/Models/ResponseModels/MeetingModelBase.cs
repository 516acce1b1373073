/*
 * Holds the fields that MeetingModel, SummaryModel, TranscriptModel and TranslationModel share. It
 * raises PropertyChanged when Status is assigned, so bound views see status updates. SummaryModel
 * reuses OnPropertyChanged for its own IsFocused property.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace AlbeMex.Models.ResponseModels
{
    public class MeetingModelBase : INotifyPropertyChanged
    {
        private Status _status;

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("download_link")]
        public Uri? DownloadLink { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("status")]
        public Status Status
        {
            get => _status;
            // Raises the event on every assignment, even when the value is unchanged. This
            // includes assignments made while JSON is read into the object.
            set
            {
                _status = value;
                this.OnPropertyChanged(nameof(this.Status));
            }
        }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
