/*
 * Builds in code the per-file item of the audio upload popup. Its root holds two layouts, one for
 * a single file and one for several, whose visibility is bound to the count of valid files through
 * converters looked up from resources. Both layouts reuse the same meeting-topic editor and
 * source-language selector, and the multi-file layout adds a cancel button. Bindings with no
 * source resolve against the item's own DataContext. Commands and the file count come from the
 * enclosing ItemsControl's DataContext. Brushes and weights are copied from resources when the
 * controls are built.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using AlbeMex.Assets;

namespace AlbeMex.Views.Overlays;

public partial class PopupUploadAudioFilesView : UserControl
{
    /// <summary>
    /// Each meeting-topic editor opens this asset and decodes a new bitmap, so every item carries
    /// two copies of the icon.
    /// </summary>
    private const string EditIconUri = "avares://AlbeMex/Assets/Images/icon_edit.png";

    /// <summary>
    /// Both layouts go into the same Panel, so they overlap in one space. Only their visibility
    /// bindings keep one of them out of view.
    /// </summary>
    private Panel BuildUploadAudioFileItem()
    {
        var root = new Panel();
        root.Children.Add(BuildSingleFileLayout());
        root.Children.Add(BuildMultipleFilesLayout());
        return root;
    }

    private Grid BuildSingleFileLayout()
    {
        // Star columns split the width in the ratio 421:57:169, and column 1 stays empty as a gap.
        // For example, at 647 px the topic column gets 421 px and the language column gets 169 px.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("421*,57*,169*")
        };
        Grid.SetColumn(grid, 1);

        var visibility = AncestorViewModelBinding("ValidUploadAudioFilesCollection.Count");
        visibility.Converter = FindConverter("IsSingleFileConverter");
        grid.Bind(Visual.IsVisibleProperty, visibility);

        var topic = BuildMeetingTopicEditor();
        Grid.SetColumn(topic, 0);
        grid.Children.Add(topic);

        var language = BuildSourceLanguageSelector();
        Grid.SetColumn(language, 2);
        grid.Children.Add(language);

        return grid;
    }

    private Border BuildMultipleFilesLayout()
    {
        var border = new Border
        {
            Margin = new Thickness(0, 0, 0, 16),
            Padding = new Thickness(16, 20, 16, 20),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12)
        };
        SetResource(border, Border.BackgroundProperty, "BackgroundMain");
        SetResource(border, Border.BorderBrushProperty, "PrimaryEight");

        var visibility = AncestorViewModelBinding("ValidUploadAudioFilesCollection.Count");
        visibility.Converter = FindConverter("IsMultipleFilesConverter");
        border.Bind(Visual.IsVisibleProperty, visibility);

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("299*,37*,169*,41,Auto")
        };
        border.Child = grid;

        var topic = BuildMeetingTopicEditor();
        Grid.SetColumn(topic, 0);
        grid.Children.Add(topic);

        var language = BuildSourceLanguageSelector();
        Grid.SetColumn(language, 2);
        grid.Children.Add(language);

        var cancelButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Bottom,
            Content = AlbeMex.Assets.Resources.CommonCancel
        };
        Grid.SetColumn(cancelButton, 4);
        cancelButton.Classes.Add("commonOutline");
        cancelButton.Bind(Button.CommandProperty, AncestorViewModelBinding("RemoveAudioFileCommand"));
        // An empty Binding passes the item's own DataContext as the parameter, which tells the
        // command which file to remove.
        cancelButton.Bind(Button.CommandParameterProperty, new Binding());
        grid.Children.Add(cancelButton);

        return border;
    }

    private StackPanel BuildMeetingTopicEditor()
    {
        var panel = new StackPanel();
        panel.Children.Add(BuildSectionTitle(AlbeMex.Assets.Resources.CommonMeetingTopic));

        var grid = new Grid
        {
            Margin = new Thickness(0, 12, 0, 0),
            ColumnDefinitions = new ColumnDefinitions("*,10,24")
        };
        panel.Children.Add(grid);

        // A Transparent background, unlike none, makes the whole border hit-testable. Clicks on
        // the padding then still raise PointerPressed.
        var readonlyBorder = new Border
        {
            Height = 48,
            Padding = new Thickness(16, 0, 16, 0),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Background = Avalonia.Media.Brushes.Transparent
        };
        Grid.SetColumn(readonlyBorder, 0);
        SetResource(readonlyBorder, Border.BorderBrushProperty, "PrimaryEight");
        // The "!" negates IsEditing, so this border and the TextBox in the same column show in
        // turn and never together.
        readonlyBorder.Bind(Visual.IsVisibleProperty, new Binding("!IsEditing"));
        readonlyBorder.PointerPressed += OnReadonlyMeetingTopicPointerPressed;

        var readonlyText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        readonlyText.Classes.Add("body2");
        SetResource(readonlyText, TextBlock.ForegroundProperty, "GrayDarkTwo");
        readonlyText.Bind(TextBlock.TextProperty, new Binding("MeetingTopic"));
        readonlyBorder.Child = readonlyText;
        grid.Children.Add(readonlyBorder);

        var editableText = new TextBox
        {
            Height = 48,
            FontSize = 16
        };
        Grid.SetColumn(editableText, 0);
        editableText.Classes.Add("common");
        SetResource(editableText, TextBox.ForegroundProperty, "GrayDarkTwo");
        editableText.Bind(Visual.IsVisibleProperty, new Binding("IsEditing"));
        editableText.KeyDown += OnEditableMeetingTopicKeyDown;
        editableText.LostFocus += OnEditableMeetingTopicLostFocus;
        // The TextBox and the read-only TextBlock share MeetingTopic, so edits made here show in
        // the read-only view once editing ends.
        editableText.Bind(TextBox.TextProperty, new Binding("MeetingTopic"));
        grid.Children.Add(editableText);

        var editButton = new Button();
        Grid.SetColumn(editButton, 2);
        editButton.Classes.Add("pure");
        editButton.Bind(Button.CommandProperty, AncestorViewModelBinding("EditMeetingTopicCommand"));
        editButton.Bind(Button.CommandParameterProperty, new Binding());
        editButton.Content = new Image
        {
            VerticalAlignment = VerticalAlignment.Center,
            Source = new Bitmap(AssetLoader.Open(new Uri(EditIconUri)))
        };
        grid.Children.Add(editButton);

        return panel;
    }

    private StackPanel BuildSourceLanguageSelector()
    {
        var panel = new StackPanel();
        panel.Children.Add(BuildSectionTitle(AlbeMex.Assets.Resources.CommonSourceLanguage));

        var comboBox = new ComboBox
        {
            Height = 48,
            Margin = new Thickness(0, 12, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            CornerRadius = new CornerRadius(12)
        };
        // Controls created in code are not registered in a name scope. The ElementName lookup of
        // "ValidUploadAudioFiles" therefore needs this view's scope passed in explicitly. The
        // scope is held only weakly.
        var viewNameScope = Avalonia.Controls.NameScope.GetNameScope(this);
        comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("DataContext.SourceLanguages")
        {
            ElementName = "ValidUploadAudioFiles",
            NameScope = new WeakReference<INameScope?>(viewNameScope)
        });
        // The index points into the SourceLanguages list bound just above.
        comboBox.Bind(ComboBox.SelectedIndexProperty, new Binding("SelectedIndexOfLanguage"));
        panel.Children.Add(comboBox);

        return panel;
    }

    private TextBlock BuildSectionTitle(string text)
    {
        var title = new TextBlock();
        title.Classes.Add("body2");
        SetResource(title, TextBlock.FontWeightProperty, "BoldWeight");
        SetResource(title, TextBlock.ForegroundProperty, "GrayDarkTwo");
        title.Text = text;
        return title;
    }

    /// <summary>
    /// Finds the nearest ItemsControl above the target and reads from its DataContext. For example,
    /// "RemoveAudioFileCommand" becomes the path "DataContext.RemoveAudioFileCommand" on that
    /// ancestor.
    /// </summary>
    private static Binding AncestorViewModelBinding(string path)
    {
        return new Binding("DataContext." + path)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        };
    }

    /// <summary>
    /// Yields null when the key is missing or the resource is not an IValueConverter. The binding
    /// is then left without a converter.
    /// </summary>
    private IValueConverter? FindConverter(string key)
    {
        return this.TryFindResource(key, out var value) ? value as IValueConverter : null;
    }

    /// <summary>
    /// Copies the resource value once as a local value, so later changes to that resource do not
    /// reach the target. When the key is missing, the property keeps its default.
    /// </summary>
    private void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        if (this.TryFindResource(key, out var value))
        {
            target.SetValue(property, value);
        }
    }
}
