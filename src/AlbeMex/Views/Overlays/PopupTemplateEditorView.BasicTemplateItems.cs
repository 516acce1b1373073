/*
 * Builds in code the controls for one group of basic popup templates: a header bound to the
 * group's Title, then a list bound to its Templates that renders each template as a full-width
 * button. Item buttons pass their Id to a command on the DataContext of the enclosing UserControl.
 * A converter colours each label by comparing the item with the view model's selected template id
 * and type.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using AlbeMex.Models;

namespace AlbeMex.Views.Overlays;

public partial class PopupTemplateEditorView : UserControl
{
    public PopupTemplateEditorView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Returns a new RelativeSource on each access. It finds the nearest UserControl ancestor, so
    /// item bindings reach the view's DataContext rather than the item's own.
    /// </summary>
    private static RelativeSource ViewAncestor =>
        new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) };

    private Control BuildTemplateGroup()
    {
        var panel = new StackPanel { Orientation = Orientation.Vertical };

        var header = new TextBlock { Margin = new Thickness(0, 16, 0, 4) };
        header.Classes.Add("body4");
        header[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("GrayDarkEight");
        // The weight is set only when the resource exists and is a FontWeight; otherwise the
        // default weight stays.
        if (this.TryFindResource("NormalWeight", out var normalWeight) && normalWeight is FontWeight weight)
            header.FontWeight = weight;
        header[!TextBlock.TextProperty] = new Binding("Title");
        panel.Children.Add(header);

        var list = new ListBox
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildBasicTemplateItem()),
        };
        // Disabling vertical scrolling keeps the list from scrolling by itself.
        ScrollViewer.SetVerticalScrollBarVisibility(list, ScrollBarVisibility.Disabled);
        list[!ItemsControl.ItemsSourceProperty] = new Binding("Templates");
        panel.Children.Add(list);

        return panel;
    }

    private Control BuildBasicTemplateItem()
    {
        var button = new Button
        {
            Height = 40,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Center,
        };
        button.Classes.Add("pure");
        button[!Button.CommandParameterProperty] = new Binding("Id");
        // FallbackValue applies while the ancestor's DataContext or its command cannot be
        // resolved.
        button[!Button.CommandProperty] = new Binding("DataContext.OnClickBasicTemplateItem")
        {
            RelativeSource = ViewAncestor,
            FallbackValue = "",
        };

        var label = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        label.Classes.Add("body2");
        if (this.TryFindResource("BoldWeight", out var boldWeight) && boldWeight is FontWeight weight)
            label.FontWeight = weight;
        label[!TextBlock.TextProperty] = new Binding("Name");
        // The converter receives four values in this order: selected id, selected type, the item's
        // Id and TemplateType.Default.
        label[!TextBlock.ForegroundProperty] = new MultiBinding
        {
            Converter = this.FindResource("TemplateSelectedToColorConverter") as IMultiValueConverter,
            Bindings =
            {
                new Binding("DataContext.SelectedTemplateId") { RelativeSource = ViewAncestor, FallbackValue = "" },
                new Binding("DataContext.SelectedTemplateType") { RelativeSource = ViewAncestor, FallbackValue = "" },
                new Binding("Id"),
                new Binding { Source = TemplateType.Default },
            },
        };
        button.Content = label;

        return button;
    }
}
