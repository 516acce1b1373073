/*
 * Builds, in code, the items panel and item template for a horizontal row of speaker tags. Each
 * tag is a rounded border whose background and text come from bindings on the item's SpeakerId and
 * SpeakerIndex.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using AlbeMex.Controls;
using AlbeMex.Converters.Pages.ReviewMeeting;
using AlbeMex.ViewModels.Pages.ReviewMeeting;

namespace AlbeMex.Views.Pages.ReviewMeeting;

public partial class PageReviewMeetingView : UserControl
{
    private static ITemplate<Panel?> CreateParticipantsItemsPanel() => new FuncTemplate<Panel?>(CreateSpeakerItemsPanel);

    /// <summary>
    /// The item argument is never read; the tag's bindings resolve against the DataContext of each
    /// generated item.
    /// </summary>
    private IDataTemplate CreateParticipantItemTemplate() => new FuncDataTemplate<object>((_, _) => CreateSpeakerTag());

    private static Panel CreateSpeakerItemsPanel()
    {
        return new StackPanel
        {
            Orientation = Orientation.Horizontal
        };
    }

    private Control CreateSpeakerTag()
    {
        var border = new Border
        {
            Height = 21,
            MaxWidth = 110,
            Margin = new Thickness(0, 0, 4, 0),
            Padding = new Thickness(8, 2, 8, 2),
            CornerRadius = new CornerRadius(6)
        };

        // The converter gets SpeakerId and then SpeakerIndex, in the order they are added below,
        // so that order must match what SpeakerColorConverter reads.
        var background = new MultiBinding
        {
            Converter = this.FindResource("SpeakerColorConverter") as IMultiValueConverter
        };
        background.Bindings.Add(new Binding("SpeakerId"));
        background.Bindings.Add(new Binding("SpeakerIndex"));
        border.Bind(Border.BackgroundProperty, background);

        // The border's 110 maximum width minus 8 + 8 padding leaves at most 94 units for text, and
        // longer names end in an ellipsis.
        var text = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = this.FindResource("GrayDarkTwo") as IBrush,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        text.Classes.Add("body4");
        text.Bind(TextBlock.TextProperty, new Binding("SpeakerId")
        {
            Converter = this.FindResource("SpeakerIdConverter") as IValueConverter
        });

        border.Child = text;
        return border;
    }
}
