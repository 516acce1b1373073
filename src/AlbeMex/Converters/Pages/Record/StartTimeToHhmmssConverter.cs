namespace AlbeMex.Converters.Pages.Record;

/// <summary>
/// A sentence's StartTime (seconds) → "HH:mm:ss", the same form as a duration.
/// </summary>
public class StartTimeToHhmmssConverter : DurationToHhmmssConverter
{
}
