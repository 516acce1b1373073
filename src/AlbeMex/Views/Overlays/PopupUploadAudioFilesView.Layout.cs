/*
 * Builds the upload-audio-files popup entirely in code. It draws a dimmed full-window panel with a
 * clickable backdrop and a centred column that holds two cards, and only one card shows at a time,
 * depending on IsFileSelected. The first card offers file selection and limit alerts, and switches
 * to a list of valid files with cancel and upload buttons when IsShowFileList is true. The second
 * card shows the valid and invalid files with upgrade, cancel and confirm buttons. Text,
 * visibility and commands come from bindings against the inherited DataContext. The named list is
 * published through a NameScope that is attached and completed after every control exists.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using AlbeMex.Controls;
using AlbeMex.Converters.Overlays;
using System;
using AppResources = AlbeMex.Assets.Resources;
namespace AlbeMex.Views.Overlays;
public partial class PopupUploadAudioFilesView : UserControl
{
    /// <summary>
    /// Creates and wires the whole visual tree in one pass. It adds converters to Resources with
    /// Add, which rejects a key that already exists, so it can run only once per instance.
    /// </summary>
    private void BuildLayout()
    {
        // Names registered here can be found by lookup only after the scope is attached to this
        // control and completed at the end of the method.
        var nameScope = new NameScope();

        // The converters must be in Resources before the bindings below look one up through
        // StaticResource, or that lookup finds nothing.
        Resources.Add("ContentOfCancelButtonConverter", new ContentOfCancelButtonConverter());
        Resources.Add("IsSingleFileConverter", new IsSingleFileConverter());
        Resources.Add("IsMultipleFilesConverter", new IsMultipleFilesConverter());

        var root = new Panel();
        Content = root;
        root.SetValue(Panel.BackgroundProperty, StaticResource("BlackOpacity20"));

        // The backdrop is added before layoutGrid, so it sits underneath. Clicks on the empty side
        // columns, which have no background to catch them, fall through to it and run
        // ClickBackgroundCommand.
        var backgroundButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
        };
        root.Children.Add(backgroundButton);
        backgroundButton.Classes.Add("pure");
        backgroundButton[!Button.CommandProperty] = new Binding("Manager.ClickBackgroundCommand");
        backgroundButton.Cursor = new Cursor(StandardCursorType.Arrow);

        // The star columns share the width in the ratio 380.5 : 679 : 380.5. At a width of 1440
        // the middle column gets 679 px, about 47 percent, and both cards are placed in it.
        var layoutGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("380.5*,679*,380.5*") };
        root.Children.Add(layoutGrid);

        // Before any file is chosen
        var selectView = new Grid();
        layoutGrid.Children.Add(selectView);
        Grid.SetColumn(selectView, 1);
        // The "!" prefix negates the bound value, so selectView and filesView below are never
        // visible together.
        selectView[!Visual.IsVisibleProperty] = new Binding("!IsFileSelected");
        // The two 1* rows around the Auto row centre the card vertically, and the border's
        // MaxHeight of 650 caps how tall the card can grow.
        selectView.RowDefinitions = new RowDefinitions("1*,Auto,1*");

        var selectBorder = new Border { MaxHeight = 650 };
        selectView.Children.Add(selectBorder);
        Grid.SetRow(selectBorder, 1);
        selectBorder.Classes.Add("common");

        // The first row fixes the header at 60 px, and the second row takes the rest for either
        // the select area or the file list.
        var selectContent = new Grid { RowDefinitions = new RowDefinitions("60,1*") };
        selectBorder.Child = selectContent;

        // The close button sits in an Auto column sized to its 24 px icon, and the 624* column
        // gives the title almost all of the remaining width.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("16*,624*,Auto,16*") };
        selectContent.Children.Add(header);
        Grid.SetRow(header, 0);

        var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        header.Children.Add(title);
        Grid.SetColumn(title, 1);
        title.Classes.Add("h6");
        title.SetValue(TextBlock.FontWeightProperty, StaticResource("NormalWeight"));
        title.SetValue(TextBlock.ForegroundProperty, StaticResource("GrayDarkTwo"));
        title.Text = AppResources.PopupUploadAudioFilesTitle;

        var closeButton = new Button();
        header.Children.Add(closeButton);
        Grid.SetColumn(closeButton, 2);
        closeButton.Classes.Add("pure");
        closeButton[!Button.CommandProperty] = new Binding("Manager.ClickCloseCommand");
        closeButton.Content = new Image
        {
            Width = 24,
            Height = 24,
            Source = LoadImage("avares://AlbeMex/Assets/Images/icon_close_black.png"),
        };

        var headerLine = new Rectangle { Height = 1, VerticalAlignment = VerticalAlignment.Bottom };
        header.Children.Add(headerLine);
        Grid.SetColumnSpan(headerLine, 5);
        headerLine.SetValue(Shape.FillProperty, StaticResource("DisabledMain"));

        var selectArea = new Grid { ColumnDefinitions = new ColumnDefinitions("28*,626*,28*") };
        selectContent.Children.Add(selectArea);
        Grid.SetRow(selectArea, 1);
        // selectArea and validListArea share row 1, and IsShowFileList decides which of the two is
        // shown.
        selectArea[!Visual.IsVisibleProperty] = new Binding("!IsShowFileList");

        var selectStack = new StackPanel();
        selectArea.Children.Add(selectStack);
        Grid.SetColumn(selectStack, 1);

        selectStack.Children.Add(new Image
        {
            Width = 60,
            Height = 60,
            Margin = new Thickness(0, 80, 0, 20),
            Source = LoadImage("avares://AlbeMex/Assets/Images/icon_upload.png"),
        });

        var description = new TextBlock();
        selectStack.Children.Add(description);
        description.Classes.Add("body1");
        description.SetValue(TextBlock.ForegroundProperty, StaticResource("GrayDarkEight"));
        // Visibility is set to a fixed false rather than bound, so the description and the "or"
        // text stay hidden whatever the view model reports.
        description.IsVisible = false;
        description.Text = AppResources.PopupUploadAudioFilesDescription;
        description.TextAlignment = TextAlignment.Center;

        var orText = new TextBlock { Margin = new Thickness(0, 12, 0, 12) };
        selectStack.Children.Add(orText);
        orText.Classes.Add("body1");
        orText.SetValue(TextBlock.ForegroundProperty, StaticResource("GrayDarkEight"));
        orText.IsVisible = false;
        orText.Text = AppResources.CommonOr;
        orText.TextAlignment = TextAlignment.Center;

        var selectButton = new Button { HorizontalAlignment = HorizontalAlignment.Center };
        selectStack.Children.Add(selectButton);
        selectButton.Classes.Add("common");
        // This command binds directly on the DataContext, while the close and backdrop commands go
        // through its Manager property.
        selectButton[!Button.CommandProperty] = new Binding("ClickSelectCommand");
        selectButton.Content = AppResources.PopupUploadAudioFilesSelect;

        // Columns hold the icon at its own width, an 8 px gap, and wrapping alert text in the
        // rest.
        var alertGrid = new Grid
        {
            Margin = new Thickness(0, 40, 0, 44),
            VerticalAlignment = VerticalAlignment.Bottom,
            ColumnDefinitions = new ColumnDefinitions("Auto,8,1*"),
        };
        selectStack.Children.Add(alertGrid);

        var infoIcon = new Image
        {
            Width = 24.46,
            Height = 24,
            Source = LoadImage("avares://AlbeMex/Assets/Images/icon_info.png"),
        };
        alertGrid.Children.Add(infoIcon);
        Grid.SetColumn(infoIcon, 0);

        var plainAlert = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        alertGrid.Children.Add(plainAlert);
        Grid.SetColumn(plainAlert, 2);
        plainAlert.Classes.Add("body3");
        plainAlert.SetValue(TextBlock.ForegroundProperty, StaticResource("DisabledMain"));
        // plainAlert and limitAlertPanel occupy the same cell and flip on IsShowLimitAlert. The
        // plain version shows only LimitAlert, and the other adds the upgrade link and the backup
        // text.
        plainAlert[!Visual.IsVisibleProperty] = new Binding("!IsShowLimitAlert");
        plainAlert[!TextBlock.TextProperty] = new Binding("LimitAlert");
        plainAlert.TextWrapping = TextWrapping.Wrap;

        var limitAlertPanel = new StackPanel();
        alertGrid.Children.Add(limitAlertPanel);
        Grid.SetColumn(limitAlertPanel, 2);
        limitAlertPanel[!Visual.IsVisibleProperty] = new Binding("IsShowLimitAlert");

        var limitAlert = new TextBlock();
        limitAlertPanel.Children.Add(limitAlert);
        limitAlert.Classes.Add("body3");
        limitAlert.SetValue(TextBlock.ForegroundProperty, StaticResource("DisabledMain"));
        limitAlert.TextWrapping = TextWrapping.Wrap;

        // The alert is built from inlines in this order: LimitAlert, a space, the link button, a
        // space, then BackupLimitAlert. This lets the whole sentence wrap as one paragraph.
        var limitRun = new Run();
        limitRun[!Run.TextProperty] = new Binding("LimitAlert");
        limitAlert.Inlines!.Add(limitRun);
        limitAlert.Inlines.Add(" ");

        var upgradeLink = new Button();
        upgradeLink.Classes.Add("hyperlink");
        // The link copies FontSize from the nearest TextBlock ancestor in the visual tree, the one
        // hosting its InlineUIContainer, so it matches the body3 text around it.
        upgradeLink[!TemplatedControl.FontSizeProperty] = new Binding("FontSize")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(TextBlock),
                Tree = TreeType.Visual,
            },
        };
        upgradeLink[!ContentControl.ContentProperty] = new Binding("GoToUpgradeText");
        upgradeLink[!Button.CommandProperty] = new Binding("ClickGoToUpgradeCommand");
        limitAlert.Inlines.Add(new InlineUIContainer { Child = upgradeLink });
        limitAlert.Inlines.Add(" ");

        var backupRun = new Run();
        backupRun[!Run.TextProperty] = new Binding("BackupLimitAlert");
        limitAlert.Inlines.Add(backupRun);

        // The list gets the 1* row, and the fixed 84 px row holds the button bar below it.
        var validListArea = new Grid { ColumnDefinitions = new ColumnDefinitions("16*,647*,16*") };
        selectContent.Children.Add(validListArea);
        Grid.SetRow(validListArea, 1);
        validListArea[!Visual.IsVisibleProperty] = new Binding("IsShowFileList");
        validListArea.RowDefinitions = new RowDefinitions("1*,84");

        var validScroll = new ScrollViewer();
        validListArea.Children.Add(validScroll);
        Grid.SetRow(validScroll, 0);
        Grid.SetColumn(validScroll, 1);

        var validUploadAudioFiles = new ItemsControl();
        validScroll.Content = validUploadAudioFiles;
        validUploadAudioFiles.Name = "ValidUploadAudioFiles";
        // The name is both set on the control and registered in the scope, so lookups by
        // "ValidUploadAudioFiles" resolve once the scope is completed.
        nameScope.Register("ValidUploadAudioFiles", validUploadAudioFiles);
        validUploadAudioFiles.Margin = new Thickness(0, 20, 0, 0);
        validUploadAudioFiles[!ItemsControl.ItemsSourceProperty] = new Binding("ValidUploadAudioFilesCollection");
        validUploadAudioFiles.ItemTemplate = AudioFileCardTemplate();

        var listButtons = new Grid();
        validListArea.Children.Add(listButtons);
        Grid.SetRow(listButtons, 1);
        Grid.SetColumn(listButtons, 1);
        // Cancel sizes to its content. The rest is split 8 : 524, so upload gets 524/532 of the
        // leftover width.
        listButtons.ColumnDefinitions = new ColumnDefinitions("Auto,8*,524*");

        var listCancelButton = new Button { HorizontalAlignment = HorizontalAlignment.Stretch };
        listButtons.Children.Add(listCancelButton);
        Grid.SetColumn(listCancelButton, 0);
        listCancelButton.Classes.Add("commonOutline");
        listCancelButton[!Button.CommandProperty] = new Binding("Manager.ClickCloseCommand");
        // The cancel label is not fixed text. It comes from the number of valid files passed
        // through ContentOfCancelButtonConverter, and it changes as the collection changes.
        listCancelButton[!ContentControl.ContentProperty] = new Binding("ValidUploadAudioFilesCollection.Count")
        {
            Converter = StaticResource("ContentOfCancelButtonConverter") as IValueConverter,
        };

        var listUploadButton = new Button { HorizontalAlignment = HorizontalAlignment.Stretch };
        listButtons.Children.Add(listUploadButton);
        Grid.SetColumn(listUploadButton, 2);
        listUploadButton.Classes.Add("common");
        listUploadButton[!Button.CommandProperty] = new Binding("ClickUploadCommand");
        listUploadButton.Content = AppResources.PopupUploadAudioFilesUpload;

        // After files are chosen
        var filesView = new Grid();
        layoutGrid.Children.Add(filesView);
        Grid.SetColumn(filesView, 1);
        // The second card mirrors the first card's centring rows and 650 cap, and it is visible
        // only after a file is chosen.
        filesView[!Visual.IsVisibleProperty] = new Binding("IsFileSelected");
        filesView.RowDefinitions = new RowDefinitions("1*,Auto,1*");

        var filesBorder = new Border { MaxHeight = 650 };
        filesView.Children.Add(filesBorder);
        Grid.SetRow(filesBorder, 1);
        filesBorder.Classes.Add("common");

        // The scrolling file sections take the 1* row, and the footer gets a fixed 84 px.
        var filesContent = new Grid { RowDefinitions = new RowDefinitions("1*,84") };
        filesBorder.Child = filesContent;

        var filesScroll = new ScrollViewer();
        filesContent.Children.Add(filesScroll);
        Grid.SetRow(filesScroll, 0);

        var filesStack = new StackPanel();
        filesScroll.Content = filesStack;

        var validSection = new StackPanel();
        filesStack.Children.Add(validSection);
        validSection[!Visual.IsVisibleProperty] = new Binding("IsShowValidFile");
        validSection.Children.Add(BuildSectionHeader(AppResources.PopupUploadAudioFilesValidTitle));
        // Each list gets its own template instance. The valid list here reuses the same card
        // template as the first card's list, bound to the same collection.
        validSection.Children.Add(BuildFileList("ValidUploadAudioFilesCollection", AudioFileCardTemplate()));

        var invalidSection = new StackPanel();
        filesStack.Children.Add(invalidSection);
        invalidSection[!Visual.IsVisibleProperty] = new Binding("IsShowInValidFile");
        invalidSection.Children.Add(BuildSectionHeader(AppResources.PopupUploadAudioFilesInValidTitle));
        // Invalid files use a simpler template that shows the name and the reason text.
        invalidSection.Children.Add(BuildFileList("InvalidUploadAudioFilesCollection", InvalidFileTemplate()));

        var footer = new Grid();
        filesContent.Children.Add(footer);
        Grid.SetRow(footer, 1);
        // The columns are a 16 px pad, the upgrade button, a 1* spacer that pushes cancel and
        // confirm to the right, an 8 px gap between them, and a 16 px pad.
        footer.ColumnDefinitions = new ColumnDefinitions("16,Auto,1*,Auto,8,Auto,16");

        var upgradeButton = new Button { MinWidth = 122 };
        footer.Children.Add(upgradeButton);
        Grid.SetColumn(upgradeButton, 1);
        upgradeButton.Classes.Add("commonBlack");
        upgradeButton.Height = 44;
        // The upgrade button appears under the same IsShowLimitAlert condition as the inline
        // upgrade link in the first card.
        upgradeButton[!Visual.IsVisibleProperty] = new Binding("IsShowLimitAlert");
        upgradeButton[!Button.CommandProperty] = new Binding("ClickGoToUpgradeCommand");

        var upgradeContent = new StackPanel { Orientation = Orientation.Horizontal };
        upgradeButton.Content = upgradeContent;
        upgradeContent.Children.Add(new Image
        {
            Width = 20,
            Height = 20,
            Source = LoadImage("avares://AlbeMex/Assets/Images/icon_crown.png"),
        });

        var upgradeText = new TextBlock { Margin = new Thickness(8, 0, 0, 0), FontSize = 16 };
        upgradeContent.Children.Add(upgradeText);
        upgradeText.SetValue(TextBlock.ForegroundProperty, StaticResource("White"));
        upgradeText.Text = AppResources.CommonGoToUpgrade;
        upgradeText.TextWrapping = TextWrapping.Wrap;

        var cancelButton = new Button { MinWidth = 100, Margin = new Thickness(0, 0, 8, 0) };
        footer.Children.Add(cancelButton);
        Grid.SetColumn(cancelButton, 3);
        cancelButton.Classes.Add("commonOutline");
        cancelButton[!Button.CommandProperty] = new Binding("ClickCancelCommand");
        cancelButton.Content = AppResources.CommonCancel;

        var confirmButton = new Button { MinWidth = 170 };
        footer.Children.Add(confirmButton);
        Grid.SetColumn(confirmButton, 5);
        confirmButton.Classes.Add("common");
        confirmButton[!Button.CommandProperty] = new Binding("ClickConfirmCommand");
        confirmButton.Content = AppResources.CommonConfirm;

        // Attaching the scope after every Register call, then completing it, lets name lookups
        // made later on this control find the registered list.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Returns a 60 px row with the given title in the wide middle column and a 1 px rule along its
    /// bottom. The first card's header uses the same styling.
    /// </summary>
    private Grid BuildSectionHeader(string text)
    {
        var header = new Grid { Height = 60, ColumnDefinitions = new ColumnDefinitions("16*,650*,16*") };

        var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        header.Children.Add(title);
        Grid.SetColumn(title, 1);
        title.Classes.Add("h6");
        title.SetValue(TextBlock.FontWeightProperty, StaticResource("NormalWeight"));
        title.SetValue(TextBlock.ForegroundProperty, StaticResource("GrayDarkTwo"));
        title.Text = text;

        var line = new Rectangle { Height = 1, VerticalAlignment = VerticalAlignment.Bottom };
        header.Children.Add(line);
        Grid.SetColumnSpan(line, 3);
        line.SetValue(Shape.FillProperty, StaticResource("DisabledMain"));

        return header;
    }

    /// <summary>
    /// Wraps a rounded, bordered ItemsControl in a three-column grid. itemsPath is a binding path
    /// resolved against the DataContext inherited from the popup, and each item is rendered with
    /// itemTemplate.
    /// </summary>
    private Grid BuildFileList(string itemsPath, IDataTemplate itemTemplate)
    {
        var listGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("16*,650*,16*") };

        var border = new Border { Margin = new Thickness(0, 20, 0, 20) };
        listGrid.Children.Add(border);
        Grid.SetColumn(border, 1);
        border.SetValue(Border.BackgroundProperty, StaticResource("BackgroundMain"));
        border.SetValue(Border.BorderBrushProperty, StaticResource("PrimaryEight"));
        border.BorderThickness = new Thickness(1, 1, 1, 1);
        border.CornerRadius = new CornerRadius(12, 12, 12, 12);

        var items = new ItemsControl { Padding = new Thickness(16, 14, 16, 14) };
        border.Child = items;
        items[!ItemsControl.ItemsSourceProperty] = new Binding(itemsPath);
        items.ItemTemplate = itemTemplate;

        return listGrid;
    }

    private IDataTemplate AudioFileCardTemplate()
    {
        // The template ignores both the item and the name scope arguments. Each generated control
        // takes its item as DataContext, so the bindings inside BuildUploadAudioFileItem's
        // controls resolve against that item.
        return new FuncDataTemplate<object>((_, _) => BuildUploadAudioFileItem());
    }

    private IDataTemplate InvalidFileTemplate()
    {
        // The wrapping text blocks let long file names and long reason texts break across lines
        // instead of widening the list.
        return new FuncDataTemplate<object>((_, _) =>
        {
            var item = new StackPanel { Margin = new Thickness(0, 6, 0, 6) };
            var fileName = new TextBlock { TextWrapping = TextWrapping.Wrap };
            fileName.Classes.Add("body2");
            fileName.SetValue(TextBlock.ForegroundProperty, StaticResource("GrayDarkTwo"));
            // FileName and InvalidStatusText are read from each item in
            // InvalidUploadAudioFilesCollection.
            fileName[!TextBlock.TextProperty] = new Binding("FileName");
            var reason = new TextBlock { TextWrapping = TextWrapping.Wrap };
            reason.Classes.Add("body3");
            reason.SetValue(TextBlock.ForegroundProperty, StaticResource("ErrorMain"));
            reason[!TextBlock.TextProperty] = new Binding("InvalidStatusText");
            item.Children.Add(fileName);
            item.Children.Add(reason);
            return item;
        });
    }

    /// <summary>
    /// Searches this control and its ancestors first, then the application's resources. It returns
    /// null when neither has the key, or when there is no current Application.
    /// </summary>
    private object? StaticResource(string key)
    {
        return this.FindResource(key) ?? Application.Current?.FindResource(key);
    }

    private static IImage LoadImage(string uri)
    {
        // AssetLoader.Open throws when the avares URI names no packaged asset, so a wrong path
        // stops BuildLayout. Bitmap decodes the opened stream into an image.
        return new Bitmap(AssetLoader.Open(new Uri(uri)));
    }
}
