/*
 * Builds in code the visual for one monolingual transcript sentence. A speaker badge sits in a
 * narrow left column, and the sentence text with an optional translation box sits in a wide right
 * column. CreateMonolingualSentenceTemplate wraps BuildMonolingualSentenceItem in a data template,
 * so each time the template builds, it gets a fresh control tree whose bindings resolve against
 * that item's data context. Converters are looked up by key with FindResource, so those keys must
 * be reachable from this view when the template builds.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using AlbeMex.ViewModels.Pages.Record;

namespace AlbeMex.Views.Pages.Record;

public partial class PageRecordView : ReactiveUserControl<PageRecordViewModel>
{
    /// <summary>
    /// Typing the template on object lets it accept any item. Both lambda arguments are ignored
    /// because the tree reads its data only through bindings.
    /// </summary>
    private IDataTemplate CreateMonolingualSentenceTemplate() => new FuncDataTemplate<object>((_, _) => BuildMonolingualSentenceItem());

    private Control BuildMonolingualSentenceItem()
    {
        // The star widths share whatever the fixed 12-pixel gap leaves. For example, at 962 pixels
        // wide, 950 remain and split 110 to 840.
        var root = new Grid { ColumnDefinitions = new ColumnDefinitions("110*,12,840*") };

        // The star column takes the spare width, pushing the Auto column that holds the badge
        // against the gap.
        var speakerColumn = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        Grid.SetColumn(speakerColumn, 0);
        root.Children.Add(speakerColumn);

        var speakerHolder = new Border
        {
            Padding = new Thickness(0, 16, 0, 16),
            VerticalAlignment = VerticalAlignment.Top
        };
        Grid.SetColumn(speakerHolder, 1);
        speakerColumn.Children.Add(speakerHolder);

        var speakerBadge = new Border
        {
            Padding = new Thickness(8, 2, 8, 2),
            CornerRadius = new CornerRadius(6, 6, 6, 6)
        };
        // The badge colour depends on both SpeakerId and SpeakerIndex, which the multi-value
        // converter combines.
        speakerBadge.Bind(Border.BackgroundProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)this.FindResource("SpeakerColorConverter")!,
            Bindings = { new Binding("SpeakerId"), new Binding("SpeakerIndex") }
        });
        speakerHolder.Child = speakerBadge;

        var speakerText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center
        };
        speakerText.Classes.Add("body4");
        // A dynamic resource re-applies the brush if the resource under that key changes later.
        speakerText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayDarkFour"));
        speakerText.Bind(TextBlock.TextProperty, new Binding("SpeakerIndex")
        {
            Converter = (IValueConverter)this.FindResource("SpeakerIndexToTextConverter")!
        });
        speakerBadge.Child = speakerText;

        var contentPanel = new StackPanel();
        Grid.SetColumn(contentPanel, 2);
        root.Children.Add(contentPanel);

        var sentenceHolder = new Border { Padding = new Thickness(0, 16, 0, 16) };
        contentPanel.Children.Add(sentenceHolder);

        var sentenceText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        sentenceText.Classes.Add("body2");
        // The weight follows IsLatestSentence so the newest sentence stands out. The translation
        // text reuses the same converter.
        sentenceText.Bind(TextBlock.FontWeightProperty, new Binding("IsLatestSentence")
        {
            Converter = (IValueConverter)this.FindResource("SentenceFontWeightConverter")!
        });
        sentenceText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayDarkOne"));
        sentenceText.Bind(TextBlock.TextProperty, new Binding("TextSpeech"));
        sentenceHolder.Child = sentenceText;

        var translationHolder = new Border
        {
            Padding = new Thickness(16, 16, 16, 16),
            CornerRadius = new CornerRadius(12, 12, 12, 12)
        };
        translationHolder.Bind(Border.BackgroundProperty, new Binding("IsLatestSentence")
        {
            Converter = (IValueConverter)this.FindResource("TranslationBackgroundConverter")!
        });
        // This looks up the enclosing ItemsControl's DataContext rather than the item's, so one
        // list-level flag shows or hides every row's translation. The row must be hosted inside an
        // ItemsControl.
        translationHolder.Bind(Visual.IsVisibleProperty, new Binding("DataContext.IsTranslationVisible")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
        });
        contentPanel.Children.Add(translationHolder);

        var translationPanel = new StackPanel { Orientation = Orientation.Vertical };
        translationHolder.Child = translationPanel;

        var translationText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        translationText.Classes.Add("body3");
        // With no path, the whole item is passed to the converter.
        translationText.Bind(TextBlock.ForegroundProperty, new Binding
        {
            Converter = (IValueConverter)this.FindResource("TranslationForegroundConverter")!
        });
        translationText.Bind(TextBlock.FontWeightProperty, new Binding("IsLatestSentence")
        {
            Converter = (IValueConverter)this.FindResource("SentenceFontWeightConverter")!
        });
        translationText.Bind(TextBlock.TextProperty, new Binding("TextTranslation"));
        translationPanel.Children.Add(translationText);

        // The outer grid is the template's root control.
        return root;
    }
}
