/*
 * Builds the template editor overlay's whole visual tree in code: a dimmed backdrop holding a
 * centred, rounded dialog with header, body and footer rows. BuildLayout first registers the
 * converters and styles that later bindings and selectors look up. It then composes the tree
 * through the Create* helpers, each of which returns a control already placed with Grid attached
 * properties. Text, lists, commands and visibility flags bind by path to the DataContext. When the
 * editor border's Tag is "True", the registered styles fade the title and body, make them ignore
 * input, and reveal a clickable quota overlay.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using AlbeMex.Interactions;
using ReactiveUI;
using AppResources = AlbeMex.Assets.Resources;
using ClassicDesktopStyleApplicationLifetime = Avalonia.Controls.ApplicationLifetimes.ClassicDesktopStyleApplicationLifetime;
#pragma warning disable CA1303 // Do not pass literals as localized parameters

namespace AlbeMex.Views.Overlays;

public partial class PopupTemplateEditorView : UserControl
{
    /// <summary>
    /// CreateIcon appends a bare file name to this root, so the trailing slash is required.
    /// </summary>
    private const string ImageRoot = "avares://AlbeMex/Assets/Images/";

    /// <summary>
    /// The resource adds must come before the Create* calls, because CreateTemplateEditor and
    /// CreateActionVisibilityBinding read converters from Resources by key while they build
    /// bindings. A second call on the same instance would add the same keys again, which dictionary
    /// Add rejects.
    /// </summary>
    private void BuildLayout()
    {
        Resources.Add("TemplateSelectedToColorConverter", new TemplateSelectedToColorConverter());
        Resources.Add("TemplateOverQuotaConverter", new TemplateOverQuotaConverter());
        Resources.Add("SectionTitleMultiConverter", new SectionTitleMultiConverter());
        Resources.Add("SectionContentMultiConverter", new SectionContentMultiConverter());
        Resources.Add("SectionWatermarkConverter", new SectionWatermarkConverter());
        Resources.Add("SectionDragVisibilityConverter", new SectionDragVisibilityConverter());
        Resources.Add("SectionActionVisibilityConverter", new SectionActionVisibilityConverter());
        Resources.Add("TemplateActionVisibilityConverter", new TemplateActionVisibilityConverter());

        // Uses a dynamic resource, so the editing background follows resource changes after the
        // style is applied.
        Styles.Add(new Style(x => x.OfType<Border>().Class("focus-container").Class("editing"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundMain")) }
        });
        // The ":readonly" pseudo-class matches text boxes whose IsReadOnly is true, such as the
        // title box when IsEditable is false. It strips border, background and padding so the text
        // reads as plain text.
        Styles.Add(new Style(x => x.OfType<TextBox>().Class(":readonly"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0))
            }
        });
        // Matches buttons anywhere inside a list item that carries a Tag equal to "True" and fades
        // them to 20% opacity.
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Descendant().OfType<Button>().PropertyEquals(Control.TagProperty, "True"))
        {
            Setters = { new Setter(OpacityProperty, 0.2) }
        });
        // Pairs with the Tag that TemplateOverQuotaConverter sets on the editor border. A "True"
        // Tag makes the title both faded and unclickable, so it cannot be edited.
        Styles.Add(new Style(x => x.OfType<Border>().PropertyEquals(Control.TagProperty, "True").Descendant().OfType<Border>().Class("template-title"))
        {
            Setters =
            {
                new Setter(OpacityProperty, 0.2),
                new Setter(IsHitTestVisibleProperty, false)
            }
        });
        // Same rule as the title style, applied to the section body.
        Styles.Add(new Style(x => x.OfType<Border>().PropertyEquals(Control.TagProperty, "True").Descendant().OfType<Border>().Class("template-body"))
        {
            Setters =
            {
                new Setter(OpacityProperty, 0.2),
                new Setter(IsHitTestVisibleProperty, false)
            }
        });
        // Hidden by default with a transparent background, so the overlay adds nothing to the
        // editor until the rule below switches it on.
        Styles.Add(new Style(x => x.OfType<Button>().Class("quota-overlay"))
        {
            Setters =
            {
                new Setter(IsVisibleProperty, false),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.TemplateProperty, CreateQuotaOverlayTemplate())
            }
        });
        // Shows the overlay only under a Border whose Tag is "True". In this tree that border is
        // the editor, so the overlay covers the faded body and sends clicks to ShowUpgradeCommand.
        Styles.Add(new Style(x => x.OfType<Border>().PropertyEquals(Control.TagProperty, "True").Descendant().OfType<Button>().Class("quota-overlay"))
        {
            Setters = { new Setter(IsVisibleProperty, true) }
        });

        var root = new Panel();
        BindResource(root, Panel.BackgroundProperty, "BlackOpacity20");
        // With Direct|Bubble, taps on the backdrop itself and taps bubbling up from the dialog
        // both reach OnBackgroundTapped. A tap that a child has already marked handled does not.
        root.AddHandler(TappedEvent, OnBackgroundTapped, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        Content = root;

        // The star weights centre the dialog and scale it with the window. The 900 column is
        // 900/1440 = 62.5% of the width, and the 850 row is 850/1026 ≈ 82.8% of the height.
        var layoutGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("270*,900*,270*"),
            RowDefinitions = new RowDefinitions("88*,850*,88*")
        };
        root.Children.Add(layoutGrid);

        // ClipToBounds keeps children from painting past the 12 px rounded corners.
        var dialog = new Border { CornerRadius = new CornerRadius(12), ClipToBounds = true };
        Grid.SetColumn(dialog, 1);
        Grid.SetRow(dialog, 1);
        BindResource(dialog, Border.BackgroundProperty, "White");
        layoutGrid.Children.Add(dialog);

        // The header row is a fixed 60 px and the body takes whatever remains. The footer row
        // sizes to its content: 68 px when shown, zero when IsApplyVisible hides it.
        var dialogGrid = new Grid { RowDefinitions = new RowDefinitions("60,*,Auto") };
        dialog.Child = dialogGrid;

        // Each helper sets its own Grid.Row, so placement does not depend on the order of these
        // adds.
        dialogGrid.Children.Add(CreateHeader());
        dialogGrid.Children.Add(CreateBody());
        dialogGrid.Children.Add(CreateFooter());
    }

    private Panel CreateHeader()
    {
        var header = new Panel();
        Grid.SetRow(header, 0);

        // The title stretches in column 0, the status icons share column 1, and the close button
        // sits in column 2.
        var headerGrid = new Grid
        {
            Margin = new Thickness(16, 0, 16, 0),
            VerticalAlignment = VerticalAlignment.Center,
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto")
        };
        header.Children.Add(headerGrid);

        var title = new TextBlock { Classes = { "h6" }, Text = AppResources.PopupTemplateEditorTitle };
        Grid.SetColumn(title, 0);
        BindResource(title, TextBlock.ForegroundProperty, "GrayDarkTwo");
        SetStaticResource(title, TextBlock.FontWeightProperty, "NormalWeight");
        headerGrid.Children.Add(title);

        // Both status icons sit in the same cell, and their bound flags decide which one is
        // visible.
        headerGrid.Children.Add(CreateStatusIcon("IsUpdateDone", "icon_update_done.png"));
        headerGrid.Children.Add(CreateStatusIcon("IsUpdateInProgress", "icon_update_In_progress.png"));

        var closeButton = new Button { Classes = { "pure" }, Content = CreateIcon("icon_close_black.png", 24) };
        Grid.SetColumn(closeButton, 2);
        // The path goes through ParentViewModel, so closing runs a command on the object reached
        // from the DataContext rather than on the DataContext itself.
        closeButton.Bind(Button.CommandProperty, new Binding("ParentViewModel.ClickCloseCommand"));
        headerGrid.Children.Add(closeButton);

        // The separator shares the Panel with headerGrid and is bottom-aligned, so it draws a 1 px
        // line along the header's lower edge.
        var separator = new Rectangle { Height = 1, VerticalAlignment = VerticalAlignment.Bottom };
        BindResource(separator, Shape.FillProperty, "DisabledMain");
        header.Children.Add(separator);

        return header;
    }

    private Border CreateStatusIcon(string visibilityPath, string iconFileName)
    {
        // The 12 px right margin separates the icon from the close button in the next column.
        var status = new Border { Margin = new Thickness(0, 0, 12, 0), Child = CreateIcon(iconFileName, 24) };
        Grid.SetColumn(status, 1);
        status.Bind(IsVisibleProperty, new Binding(visibilityPath));
        return status;
    }

    private Grid CreateBody()
    {
        // The Auto column takes the 200 px sidebar, and the star column gives the editor the rest.
        var body = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        Grid.SetRow(body, 1);
        body.Children.Add(CreateTemplateList());
        body.Children.Add(CreateTemplateEditor());
        return body;
    }

    private Border CreateTemplateList()
    {
        // A width of 200 minus 24 + 24 of horizontal padding leaves 152 px for the sidebar's
        // content.
        var sidebar = new Border { Width = 200, Padding = new Thickness(24, 20, 24, 20) };
        Grid.SetColumn(sidebar, 0);
        BindResource(sidebar, Border.BackgroundProperty, "GrayLightThree");

        var sidebarGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        sidebar.Child = sidebarGrid;

        var addLabel = new TextBlock
        {
            Classes = { "body2" },
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 2, 0, 0),
            Text = AppResources.PopupTemplateEditorAdd
        };
        BindResource(addLabel, TextBlock.ForegroundProperty, "GrayDarkTwo");
        SetStaticResource(addLabel, TextBlock.FontWeightProperty, "NormalWeight");

        var addButton = new Button
        {
            Classes = { "pure" },
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 40,
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                Children = { CreateIcon("icon_add_gray.png", 24), addLabel }
            }
        };
        Grid.SetRow(addButton, 0);
        addButton.Bind(Button.CommandProperty, new Binding("AddTemplateCommand"));
        sidebarGrid.Children.Add(addButton);

        var myTemplatesLabel = new TextBlock
        {
            Classes = { "body4" },
            Margin = new Thickness(0, 0, 0, 4),
            Text = AppResources.PopupTemplateEditorMyTemplate
        };
        BindResource(myTemplatesLabel, TextBlock.ForegroundProperty, "GrayDarkEight");
        SetStaticResource(myTemplatesLabel, TextBlock.FontWeightProperty, "NormalWeight");

        var templateList = new ListBox { Background = Brushes.Transparent, ItemTemplate = CreateTemplateItemTemplate() };
        // Disabling the list's own vertical scrolling leaves scrolling to the outer ScrollViewer,
        // which moves the user and default template lists together.
        ScrollViewer.SetVerticalScrollBarVisibility(templateList, ScrollBarVisibility.Disabled);
        templateList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Templates"));

        // A plain ItemsControl gives default templates no selection behaviour, unlike the ListBox
        // of user templates.
        var defaultTemplateList = new ItemsControl { ItemTemplate = CreateDefaultTemplateItemTemplate() };
        defaultTemplateList.Bind(ItemsControl.ItemsSourceProperty, new Binding("DefaultTemplates"));

        // A hidden scroll bar still lets the content scroll but shows no bar. The 24 px top margin
        // spaces the lists below the add button.
        var templateScroller = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
            Margin = new Thickness(0, 24, 0, 0),
            Content = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Children = { myTemplatesLabel, templateList, defaultTemplateList }
            }
        };
        Grid.SetRow(templateScroller, 1);
        sidebarGrid.Children.Add(templateScroller);

        return sidebar;
    }

    private Border CreateTemplateEditor()
    {
        var editor = new Border { Margin = new Thickness(20) };
        Grid.SetColumn(editor, 1);
        // Any change in the selected template, the template list, the limit or the subscription
        // state re-runs the converter. Its result drives the Tag-based selectors registered in
        // BuildLayout.
        editor.Bind(Control.TagProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)Resources["TemplateOverQuotaConverter"]!,
            Bindings =
            {
                new Binding("SelectedTemplate"),
                new Binding("Templates"),
                new Binding("TemplateLimit"),
                new Binding("IsSubscribed")
            }
        });

        var editorGrid = new Grid { RowDefinitions = new RowDefinitions("36,*") };
        editor.Child = editorGrid;

        var titleGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        Grid.SetRow(titleGrid, 0);
        editorGrid.Children.Add(titleGrid);

        // The title is held to a single line of at most 60 characters.
        var titleBox = new TextBox
        {
            Classes = { "transparent" },
            FontSize = 20,
            MaxLength = 60,
            TextWrapping = TextWrapping.NoWrap
        };
        BindResource(titleBox, TemplatedControl.ForegroundProperty, "GrayDarkTwo");
        SetStaticResource(titleBox, TemplatedControl.FontWeightProperty, "NormalWeight");
        titleBox.AddHandler(LostFocusEvent, TitleBox_OnLostFocus, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // Focusable follows IsEditable, and the "!" path binds IsReadOnly to its negation. A
        // non-editable template therefore cannot take focus and picks up the read-only style.
        titleBox.Bind(FocusableProperty, new Binding("IsEditable"));
        titleBox.Bind(TextBox.IsReadOnlyProperty, new Binding("!IsEditable"));
        // FallbackValue is shown when the path cannot resolve, for example while EditingTemplate
        // is null.
        titleBox.Bind(TextBox.TextProperty, new Binding("EditingTemplate.Title") { FallbackValue = "站立會議" });

        // The template-title class is what the over-quota style selects to fade and disable the
        // title.
        var titleBorder = new Border { Classes = { "template-title" }, Child = titleBox };
        Grid.SetColumn(titleBorder, 0);
        titleGrid.Children.Add(titleBorder);

        // Copy has no visibility binding, so it shows in every state. The other three buttons pass
        // their action name to TemplateActionVisibilityConverter.
        var copyButton = CreateActionButton("CopyTemplateCommand", "icon_copy_pure.png");

        var deleteButton = CreateActionButton("DeleteTemplateCommand", "icon_delete.png");
        deleteButton.Bind(IsVisibleProperty, CreateActionVisibilityBinding("Delete"));

        var addFavoriteButton = CreateActionButton("AddFavoriteCommand", "icon_heart_empty.png");
        addFavoriteButton.Bind(IsVisibleProperty, CreateActionVisibilityBinding("AddFavorite"));

        var removeFavoriteButton = CreateActionButton("RemoveFavoriteCommand", "icon_heart_filled.png");
        removeFavoriteButton.Bind(IsVisibleProperty, CreateActionVisibilityBinding("RemoveFavorite"));

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { copyButton, deleteButton, addFavoriteButton, removeFavoriteButton }
        };
        Grid.SetColumn(actions, 1);
        titleGrid.Children.Add(actions);

        var sectionList = new ItemsControl { ItemTemplate = CreateSectionItemTemplate() };
        sectionList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Sections"));

        var addSectionLabel = new TextBlock
        {
            Classes = { "body3" },
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 2, 0, 0),
            Text = AppResources.PopupTemplateEditorAddBlock
        };
        BindResource(addSectionLabel, TextBlock.ForegroundProperty, "PrimaryMain");
        SetStaticResource(addSectionLabel, TextBlock.FontWeightProperty, "BoldWeight");

        var addSectionButton = new Button
        {
            Classes = { "pure" },
            Margin = new Thickness(16, 2, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 24,
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                Children = { CreateIcon("icon_add_blue.png", 20), addSectionLabel }
            }
        };
        addSectionButton.Bind(Button.CommandProperty, new Binding("AddSectionCommand"));
        // The add-section button is hidden whenever CanAddSection is false.
        addSectionButton.Bind(IsVisibleProperty, new Binding("CanAddSection"));

        // The template-body class ties this border to the over-quota style for the body.
        var templateBody = new Border
        {
            Classes = { "template-body" },
            Child = new StackPanel { Children = { sectionList, addSectionButton } }
        };

        // Added after the template body in the same Panel, the overlay draws on top and stretches
        // over the whole body. It only catches clicks while the Tag style makes it visible.
        var quotaOverlay = new Button
        {
            Classes = { "quota-overlay" },
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        quotaOverlay.Bind(Button.CommandProperty, new Binding("ShowUpgradeCommand"));

        // The overlay sits inside the scrolled content, so it covers the full height of the body
        // and scrolls with it, not just the visible viewport.
        var sectionScroller = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
            Margin = new Thickness(0, 24, 0, 0),
            Content = new Panel { Children = { templateBody, quotaOverlay } }
        };
        Grid.SetRow(sectionScroller, 1);
        editorGrid.Children.Add(sectionScroller);

        return editor;
    }

    private Panel CreateFooter()
    {
        var footer = new Panel { Height = 68 };
        Grid.SetRow(footer, 2);
        BindResource(footer, Panel.BackgroundProperty, "White");
        // Hiding the footer collapses the Auto row to zero, and the body row gains those 68 px.
        footer.Bind(IsVisibleProperty, new Binding("IsApplyVisible"));

        var applyButton = new Button
        {
            Classes = { "common" },
            MinWidth = 200,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 20, 0),
            Content = AppResources.PopupTemplateEditorApply
        };
        applyButton.Bind(Button.CommandProperty, new Binding("ApplyTemplateCommand"));
        footer.Children.Add(applyButton);

        return footer;
    }

    /// <summary>
    /// 10 px of padding around a 24 px icon gives each action a 44 × 44 px hit area.
    /// </summary>
    private static Button CreateActionButton(string commandPath, string iconFileName)
    {
        var button = new Button
        {
            Padding = new Thickness(10),
            Cursor = new Cursor(StandardCursorType.Hand),
            Content = CreateIcon(iconFileName, 24)
        };
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// Each call returns a fresh MultiBinding, so no two buttons share one binding instance. The
    /// converter receives IsEditable and IsFavorite in that order, with the action name as its
    /// parameter.
    /// </summary>
    private MultiBinding CreateActionVisibilityBinding(string action)
    {
        return new MultiBinding
        {
            Converter = (IMultiValueConverter)Resources["TemplateActionVisibilityConverter"]!,
            ConverterParameter = action,
            Bindings =
            {
                new Binding("IsEditable"),
                new Binding("IsFavorite")
            }
        };
    }

    /// <summary>
    /// Every call opens the asset again and decodes a separate Bitmap. The using declaration
    /// disposes the stream once the Bitmap constructor has read it.
    /// </summary>
    private static Image CreateIcon(string fileName, double size)
    {
        using var stream = AssetLoader.Open(new Uri(ImageRoot + fileName));
        return new Image { Width = size, Height = size, Source = new Bitmap(stream) };
    }

    /// <summary>
    /// GetResourceObservable looks the key up from the control's place in the tree. The bound value
    /// therefore updates when the control is attached or the resource changes.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        control.Bind(property, control.GetResourceObservable(key));
    }

    /// <summary>
    /// This is a one-time lookup: the value is copied at call time and never updated afterwards.
    /// The search starts from this view, not from the target. A key found nowhere leaves the
    /// property at its current value.
    /// </summary>
    private void SetStaticResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        if (!this.TryFindResource(key, out var value))
        {
            // Before the view is attached, walking up from it cannot reach the application's
            // resources, so the application is queried directly.
            value = Application.Current?.FindResource(key);
        }

        if (value is not null)
        {
            target.SetValue(property, value);
        }
    }
}
