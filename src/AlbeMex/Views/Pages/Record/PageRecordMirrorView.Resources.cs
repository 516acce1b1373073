/*
 * Registers value converters under string keys in this view's Resources and builds the
 * display-mode item template, brushes and a bare control template. The item template looks up
 * "DisplayModeToStringConverter" by key each time an item is built, so AddMirrorResources must run
 * before any display-mode item is created. Otherwise the lookup finds nothing and the text binding
 * runs without a converter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Labs.Gif;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using AlbeMex.Extensions;
using AlbeMex.Models.Common;
using AlbeMex.ViewModels.Pages.Record;
using Avalonia.Platform;
using Avalonia.ReactiveUI;
using Avalonia.Rendering;
using AlbeMex.Models.AI;
using AlbeMex.Models.EventArgs;
using AlbeMex.Models.Messages;
using AlbeMex.Models.Pages.Record;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Common;
using ReactiveUI;
using Avalonia.Platform.Storage;
using AlbeMex.Models.Common.Hotkey;
using AlbeMex.Services;
using Markdown.Avalonia;
using AlbeMex.Services.AssistantService;
using AsyncImageLoader;
using AlbeMex.Converters.Pages;
using AlbeMex.Converters.Pages.Record;
using Microsoft.Extensions.DependencyInjection;

namespace AlbeMex.Views.Pages.Record;

public partial class PageRecordMirrorView : ReactiveUserControl<PageRecordViewModel>
{
    private void AddMirrorResources()
    {
        Resources["DurationToHhmmssConverter"] = new DurationToHhmmssConverter();
        Resources["DisplayModeToStringConverter"] = new DisplayModeToStringConverter();
        Resources["EnumToValuesConverter"] = new EnumToValuesConverter();
        Resources["LanguageToTagConverter"] = new LanguageToTagConverter();
        Resources["RowIndexToRotationAngleConverter"] = new RowIndexToRotationAngleConverter();
    }

    /// <summary>
    /// Each item becomes a button styled "pure" whose Click goes to OnDisplayModeSelected. The
    /// item's own value supplies its label.
    /// </summary>
    private FuncDataTemplate<object> CreateDisplayModeItemTemplate()
    {
        return new FuncDataTemplate<object>((_, _) =>
        {
            var button = new Button
            {
                MinWidth = 180d
            };
            button.Classes.Add("pure");
            button.Click += OnDisplayModeSelected;

            var textBlock = new TextBlock
            {
                Margin = new Thickness(20d, 10d, 20d, 10d)
            };
            textBlock.Classes.Add("body2");
            // Binding to the resource observable makes the foreground follow "GrayDarkTwo" if that
            // resource later changes, such as on a theme switch.
            textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable("GrayDarkTwo"));
            // With no Path, the binding takes the item itself as its source, and the converter
            // turns that value into the label text.
            textBlock.Bind(TextBlock.TextProperty, new Binding
            {
                Converter = (IValueConverter)this.FindResource("DisplayModeToStringConverter")
            });

            button.Content = textBlock;
            return button;
        });
    }

    private static SolidColorBrush CreateWhiteBrush()
    {
        return new SolidColorBrush { Color = Color.FromUInt32(0xFFFFFFFF) };
    }

    private static SolidColorBrush CreateTranslucentWhiteBrush()
    {
        // In ARGB form, alpha 0x33 is 51 of 255, so this white is about 20% opaque.
        return new SolidColorBrush { Color = Color.FromUInt32(0x33FFFFFF) };
    }

    /// <summary>
    /// The template is a single Border with no child, so controls using it show only their
    /// Background and CornerRadius and no content.
    /// </summary>
    private static FuncControlTemplate CreatePlainTemplate()
    {
        return new FuncControlTemplate((_, _) =>
        {
            var border = new Border();
            border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
            border.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
            return border;
        });
    }
}
