/*
 * Registers this page's value converters under string keys and builds the template for
 * display-mode list items, each a button holding a text block. The item text is bound to the item
 * and converted by the converter registered here. The converters must already be in resources this
 * control can reach before any item is built, or the text binding gets no converter.
 */
using System;
using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using AlbeMex.ViewModels.Pages.Record;
using Newtonsoft.Json;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using AlbeMex.Converters.Pages;
using AlbeMex.Converters.Pages.Record;
using AlbeMex.Services;
using AlbeMex.Views.Pages.Record;
using ReactiveUI;

namespace AlbeMex.Views.Pages.Record;

public partial class PageRecordView : ReactiveUserControl<PageRecordViewModel>
{
    /// <summary>
    /// Assigning by key overwrites any existing entry with that key.
    /// </summary>
    private static void AddConverterResources(IResourceDictionary resources)
    {
        resources["TranslationForegroundConverter"] = new TranslationForegroundConverter();
        resources["SpeakerIndexToTextConverter"] = new SpeakerIndexToTextConverter();
        resources["SentenceFontWeightConverter"] = new SentenceFontWeightConverter();
        resources["TranslationBackgroundConverter"] = new TranslationBackgroundConverter();
        resources["ParameterToBooleanConverter"] = new ParameterToBooleanConverter();
        resources["DisplayModeToStringConverter"] = new DisplayModeToStringConverter();
        resources["EnumToValuesConverter"] = new EnumToValuesConverter();
        resources["DurationToHhmmssConverter"] = new DurationToHhmmssConverter();
        resources["LanguageToTagConverter"] = new LanguageToTagConverter();
        resources["LanguageTagBackgroundConverter"] = new LanguageTagBackgroundConverter();
        resources["StartTimeToHhmmssConverter"] = new StartTimeToHhmmssConverter();
    }

    private IDataTemplate CreateDisplayModeItemTemplate()
    {
        // Matches items of any type and ignores both the item and the name scope, so a new button
        // is built for each realized item.
        return new FuncDataTemplate<object>((_, _) => BuildDisplayModeItem());
    }

    private Button BuildDisplayModeItem()
    {
        var button = new Button
        {
            MinWidth = 180d
        };
        button.Classes.Add("pure");
        // The final false means clicks already marked handled do not reach the handler.
        button.AddHandler(Button.ClickEvent, OnDisplayModeSelected, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);

        var text = new TextBlock
        {
            Margin = new Thickness(20d, 10d, 20d, 10d)
        };
        text.Classes.Add("body2");
        // A dynamic resource reference, so the color follows later changes to that resource.
        text[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("GrayDarkTwo");
        // The binding path "." binds to the item itself, taken from the data context the template
        // hands to the button.
        text[!TextBlock.TextProperty] = new Binding(".")
        {
            Converter = this.FindResource("DisplayModeToStringConverter") as IValueConverter
        };

        button.Content = text;
        return button;
    }
}
