/*
 * Builds, in code, the visual for one transcript entry: a speaker-coloured time badge on the left
 * and the spoken sentence with its translation on the right. The template creates a fresh control
 * tree per item, and every binding resolves against that item's data context, so the item must
 * expose SpeakerId, SpeakerIndex, StartTime, TextSpeech, TextTranslation, TargetLanguage and
 * IsLatestSentence. Each converter is looked up on this control with FindResource while the tree
 * is built, so those resources must be reachable from the view whenever the template runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using AlbeMex.ViewModels.Pages.Record;
using ReactiveUI;

namespace AlbeMex.Views.Pages.Record;

public partial class PageRecordView : ReactiveUserControl<PageRecordViewModel>
{
    /// <summary>
    /// Both lambda arguments are ignored, so every item gets the same layout and only the bindings
    /// differ, whatever the item's type.
    /// </summary>
    private IDataTemplate CreateBilingualSentenceTemplate() => new FuncDataTemplate<object>((_, _) => BuildBilingualSentenceItem());

    private Control BuildBilingualSentenceItem()
    {
        // Star widths split the space after the 12-pixel gap in the ratio 110:840, so at 962
        // pixels wide the time column gets 110 and the content column 840.
        var root = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("110*,12,840*")
        };

        // The star column absorbs the spare width, which pushes the Auto column holding the badge
        // against the gap, right-aligning the time.
        var timeColumn = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        Grid.SetColumn(timeColumn, 0);
        root.Children.Add(timeColumn);

        // The same vertical padding of 16 as the content holder keeps the badge's top level with
        // the first line of the sentence.
        var timeHolder = new Border
        {
            Padding = new Thickness(0, 16),
            VerticalAlignment = VerticalAlignment.Top
        };
        Grid.SetColumn(timeHolder, 1);
        timeColumn.Children.Add(timeHolder);

        var timeBadge = new Border
        {
            Padding = new Thickness(8, 2),
            CornerRadius = new CornerRadius(6)
        };
        // The badge colour depends on both the speaker's identifier and index, combined by a
        // single multi-value converter.
        var speakerColor = new MultiBinding
        {
            Converter = this.FindResource("SpeakerColorConverter") as IMultiValueConverter
        };
        speakerColor.Bindings.Add(new Binding("SpeakerId"));
        speakerColor.Bindings.Add(new Binding("SpeakerIndex"));
        timeBadge.Bind(Border.BackgroundProperty, speakerColor);
        timeHolder.Child = timeBadge;

        var timeText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        timeText.Classes.Add("body4");
        // A dynamic resource reference follows later changes to the brush resource, unlike the
        // one-time lookup used for the language text below.
        timeText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayDarkFour"));
        timeText.Bind(TextBlock.TextProperty, new Binding("StartTime")
        {
            Converter = this.FindResource("StartTimeToHhmmssConverter") as IValueConverter
        });
        timeText.TextAlignment = TextAlignment.Center;
        timeBadge.Child = timeText;

        var contentHolder = new Border
        {
            Padding = new Thickness(0, 16)
        };
        Grid.SetColumn(contentHolder, 2);
        root.Children.Add(contentHolder);

        var contentStack = new StackPanel
        {
            Spacing = 12
        };
        contentHolder.Child = contentStack;

        var sentenceText = new TextBlock();
        sentenceText.Classes.Add("body2");
        // The same converter drives the weight of the translation text, so the latest sentence is
        // emphasised identically in both lines.
        sentenceText.Bind(TextBlock.FontWeightProperty, new Binding("IsLatestSentence")
        {
            Converter = this.FindResource("SentenceFontWeightConverter") as IValueConverter
        });
        sentenceText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayDarkOne"));
        sentenceText.Bind(TextBlock.TextProperty, new Binding("TextSpeech"));
        sentenceText.TextWrapping = TextWrapping.Wrap;
        contentStack.Children.Add(sentenceText);

        var translationBox = new Border
        {
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(12, 16)
        };
        // IsLatestSentence also drives the translation box and language tag backgrounds, so the
        // newest entry is highlighted as a whole.
        translationBox.Bind(Border.BackgroundProperty, new Binding("IsLatestSentence")
        {
            Converter = this.FindResource("TranslationBackgroundConverter") as IValueConverter
        });
        contentStack.Children.Add(translationBox);

        var translationGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,12,*")
        };
        translationBox.Child = translationGrid;

        var languageTag = new Border
        {
            VerticalAlignment = VerticalAlignment.Top,
            Padding = new Thickness(8, 2),
            CornerRadius = new CornerRadius(6)
        };
        Grid.SetColumn(languageTag, 0);
        languageTag.Bind(Border.BackgroundProperty, new Binding("IsLatestSentence")
        {
            Converter = this.FindResource("LanguageTagBackgroundConverter") as IValueConverter
        });
        translationGrid.Children.Add(languageTag);

        var languageText = new TextBlock();
        languageText.Classes.Add("body4");
        // SetValue stores the brush found at build time; a later change to the resource will not
        // reach this text.
        languageText.SetValue(TextBlock.ForegroundProperty, this.FindResource("White"));
        languageText.Bind(TextBlock.TextProperty, new Binding("TargetLanguage")
        {
            Converter = this.FindResource("LanguageToTagConverter") as IValueConverter
        });
        languageTag.Child = languageText;

        var translationText = new TextBlock();
        Grid.SetColumn(translationText, 2);
        translationText.Classes.Add("body3");
        // Without a path the binding hands the whole item to the converter, so the colour can
        // depend on any of the item's properties.
        translationText.Bind(TextBlock.ForegroundProperty, new Binding
        {
            Converter = this.FindResource("TranslationForegroundConverter") as IValueConverter
        });
        translationText.Bind(TextBlock.FontWeightProperty, new Binding("IsLatestSentence")
        {
            Converter = this.FindResource("SentenceFontWeightConverter") as IValueConverter
        });
        translationText.Bind(TextBlock.TextProperty, new Binding("TextTranslation"));
        translationText.TextWrapping = TextWrapping.Wrap;
        translationGrid.Children.Add(translationText);

        return root;
    }
}
