/*
 * Builds the meeting review page's whole visual tree in code as a five-row grid: toolbar, header
 * (title, date and duration, participants), tab bar, tab body and an audio player bar. Nearly
 * every control gets its data and commands through bindings by path against the DataContext, so
 * the builders hold no page state of their own. The tab converters are put into Resources before
 * any builder runs, because the builders look them up as they create their bindings. Named
 * controls go into one NameScope that the builders fill, and which is attached and completed only
 * after the tree is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using AlbeMex.Assets;
using AlbeMex.Converters.Pages.ReviewMeeting;
using AlbeMex.Services;
using AlbeMex.ViewModels.Pages.ReviewMeeting;
using AlbeMex.Views.Controls;
using SkiaSharp;
using System;

namespace AlbeMex.Views.Pages.ReviewMeeting;

public partial class PageReviewMeetingView : UserControl
{
    /// <summary>
    /// Absolute avares base URI for the page's icons. LoadBitmap passes the joined string to the
    /// Uri constructor, which needs an absolute URI.
    /// </summary>
    private const string ImagesPath = "avares://AlbeMex/Assets/Images/";

    /// <summary>
    /// The order matters here. The converters must be in Resources before CreateTabBinding and
    /// BuildPlayer look them up, or those lookups return null. The NameScope is set on this control
    /// and completed only after every builder has registered its names.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Resources.Add("IsCurrentTabEqualConverter", new IsCurrentTabEqualConverter());
        Resources.Add("IsCurrentTabNotEqualConverter", new IsCurrentTabNotEqualConverter());
        Resources.Add("TabFontWeightConverter", new TabFontWeightConverter());
        Resources.Add("TabFontGroundConverter", new TabFontGroundConverter());

        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*,Auto")
        };
        root.Children.Add(BuildToolbar());
        root.Children.Add(BuildHeader(nameScope));
        root.Children.Add(BuildTabBar(nameScope));
        root.Children.Add(BuildTabContent());
        root.Children.Add(BuildPlayer());
        Content = root;

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Lays out the back button and three action buttons in the odd Auto columns. The star columns
    /// share the leftover width in the ratio 140:760:8:8:140. For example, 1056 px left over gives
    /// gaps of 140, 760, 8, 8 and 140 px, which pushes the back button left and the three actions
    /// right.
    /// </summary>
    private Grid BuildToolbar()
    {
        var toolbar = new Grid
        {
            Margin = new Thickness(0, 28, 0, 0),
            ColumnDefinitions = new ColumnDefinitions("140*,Auto,760*,Auto,8*,Auto,8*,Auto,140*")
        };
        Grid.SetRow(toolbar, 0);

        var backButton = new Button { Padding = new Thickness(0, 6, 0, 6) };
        Grid.SetColumn(backButton, 1);
        backButton.Classes.Add("pure");
        // Resolved against the DataContext. If it has no GoBackCommand, the button has no command.
        backButton.Bind(Button.CommandProperty, new Binding("GoBackCommand"));

        var backContent = new StackPanel { Orientation = Orientation.Horizontal };
        backContent.Children.Add(new Image
        {
            Width = 24,
            Height = 24,
            Source = LoadBitmap(ImagesPath + "icon_chevron_back.png")
        });

        var backText = new TextBlock
        {
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Text = Assets.Resources.CommonBack
        };
        backText.Classes.Add("body2");
        // A dynamic binding, so this label follows later changes to GrayDarkTwo. The action button
        // labels in CreateToolbarButton keep the value read once at build time.
        BindDynamicResource(backText, TextBlock.ForegroundProperty, "GrayDarkTwo");
        backContent.Children.Add(backText);

        backButton.Content = backContent;
        toolbar.Children.Add(backButton);

        toolbar.Children.Add(CreateToolbarButton(3, "DownloadAudioFileCommand", "icon_download.png", Assets.Resources.PageReviewMeetingDownloadRecording));
        toolbar.Children.Add(CreateToolbarButton(5, "DownloadDocumentCommand", "icon_download_document.png", Assets.Resources.PageReviewMeetingDownloadDocument));
        toolbar.Children.Add(CreateToolbarButton(7, "ClickShareCommand", "icon_enter.png", Assets.Resources.CommonShare));

        return toolbar;
    }

    /// <summary>
    /// All three action buttons share this shape: a fixed 6 px gap column between the 24 px icon
    /// and the label. Only the column, command path, icon file and text differ.
    /// </summary>
    private Button CreateToolbarButton(int column, string commandPath, string icon, string text)
    {
        var button = new Button();
        Grid.SetColumn(button, column);
        button.Classes.Add("hoverGray");
        button.Bind(Button.CommandProperty, new Binding(commandPath));

        var content = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,6,Auto") };

        var image = new Image
        {
            Width = 24,
            Height = 24,
            Source = LoadBitmap(ImagesPath + icon)
        };
        Grid.SetColumn(image, 0);
        content.Children.Add(image);

        var label = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Text = text
        };
        Grid.SetColumn(label, 2);
        label.Classes.Add("body2");
        label.SetValue(TextBlock.ForegroundProperty, FindStaticResource("GrayDarkTwo"));
        content.Children.Add(label);

        button.Content = content;
        return button;
    }

    /// <summary>
    /// The header's middle column holds the content. The ratios 361:840:239 give it 840 px of a
    /// 1440 px width, and BuildTabBar uses the same ratios so the tabs line up under the title.
    /// </summary>
    private Grid BuildHeader(NameScope nameScope)
    {
        var header = new Grid
        {
            Margin = new Thickness(0, 12, 0, 21),
            ColumnDefinitions = new ColumnDefinitions("361*,840*,239*")
        };
        Grid.SetRow(header, 1);

        var panel = new StackPanel();
        Grid.SetColumn(panel, 1);

        panel.Children.Add(BuildTitleRow(nameScope));
        panel.Children.Add(BuildInfoRow());
        panel.Children.Add(BuildParticipantsRow());

        header.Children.Add(panel);
        return header;
    }

    /// <summary>
    /// The read-only TextBlock and the editable TextBox share column 0. Which one shows depends
    /// only on the two visibility flags from the view model, and both display the same
    /// MeetingTitle.
    /// </summary>
    private Grid BuildTitleRow(NameScope nameScope)
    {
        var titleRow = new Grid { ColumnDefinitions = new ColumnDefinitions("747*,22*,24*") };

        var readonlyTitle = new TextBlock { Name = "ReadonlyMeetingTitle" };
        // Registered by name so the control can be found through the page's NameScope after it is
        // completed.
        nameScope.Register("ReadonlyMeetingTitle", readonlyTitle);
        Grid.SetColumn(readonlyTitle, 0);
        readonlyTitle.Classes.Add("h5");
        BindDynamicResource(readonlyTitle, TextBlock.ForegroundProperty, "GrayDarkTwo");
        readonlyTitle.SetValue(TextBlock.FontWeightProperty, FindStaticResource("NormalWeight"));
        // The TwoWay mode lets a visibility change made on the control be written back to the view
        // model flag.
        readonlyTitle.Bind(Visual.IsVisibleProperty, new Binding("IsReadonlyMeetingTitleVisible") { Mode = BindingMode.TwoWay });
        readonlyTitle.Bind(TextBlock.TextProperty, new Binding("MeetingTitle"));
        titleRow.Children.Add(readonlyTitle);

        var editableTitle = new TextBox { Name = "EditableMeetingTitle" };
        nameScope.Register("EditableMeetingTitle", editableTitle);
        Grid.SetColumn(editableTitle, 0);
        editableTitle.Classes.Add("common");
        editableTitle.FontSize = 24;
        editableTitle.SetValue(TextBox.ForegroundProperty, FindStaticResource("GrayDarkTwo"));
        editableTitle.SetValue(TextBox.FontWeightProperty, FindStaticResource("NormalWeight"));
        editableTitle.Bind(Visual.IsVisibleProperty, new Binding("IsEditableMeetingTitleVisible") { Mode = BindingMode.TwoWay });
        editableTitle.LineHeight = 30;
        // TextBox text binds two-way by default in Avalonia, so edits go straight into
        // MeetingTitle and the read-only TextBlock shows them.
        editableTitle.Bind(TextBox.TextProperty, new Binding("MeetingTitle"));
        titleRow.Children.Add(editableTitle);

        // Column 1 (22*) is left empty as a spacer between the title and this edit button.
        var editButton = new Button();
        Grid.SetColumn(editButton, 2);
        editButton.Classes.Add("pure");
        // The click handler, not a bound command, drives title editing.
        editButton.Click += OnEditMeetingTitleClicked;
        editButton.Content = new Image
        {
            VerticalAlignment = VerticalAlignment.Center,
            Source = LoadBitmap(ImagesPath + "icon_edit.png")
        };
        titleRow.Children.Add(editButton);

        return titleRow;
    }

    /// <summary>
    /// Date and duration sit in six Auto columns with no star column, so spacing comes entirely
    /// from margins: 8 px after the calendar icon, 20 px after the date label and 40 px before the
    /// clock.
    /// </summary>
    private Grid BuildInfoRow()
    {
        var infoRow = new Grid
        {
            Margin = new Thickness(0, 10, 0, 8),
            VerticalAlignment = VerticalAlignment.Center,
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,Auto,Auto,Auto")
        };

        var calendarIcon = new Image
        {
            Width = 20,
            Height = 20,
            Source = LoadBitmap(ImagesPath + "icon_calendar.png")
        };
        Grid.SetColumn(calendarIcon, 0);
        infoRow.Children.Add(calendarIcon);

        var createDateLabel = CreateInfoText(1, new Thickness(8, 0, 20, 0), "GrayDarkOne");
        createDateLabel.Opacity = 0.6;
        createDateLabel.Text = Assets.Resources.PageReviewMeetingCreateDate;
        infoRow.Children.Add(createDateLabel);

        var createDate = CreateInfoText(2, default, "GrayDarkFour");
        // DateToYmdConverter is not one of the four converters added in InitializeComponent.
        // FindStaticResource has to find it through the application, and if it finds nothing, the
        // binding runs without a converter.
        createDate.Bind(TextBlock.TextProperty, new Binding("CreateDate")
        {
            Converter = FindStaticResource("DateToYmdConverter") as IValueConverter
        });
        infoRow.Children.Add(createDate);

        var clockIcon = new Image
        {
            Margin = new Thickness(40, 0, 8, 0),
            Width = 20,
            Height = 20,
            Source = LoadBitmap(ImagesPath + "icon_clock.png")
        };
        Grid.SetColumn(clockIcon, 3);
        infoRow.Children.Add(clockIcon);

        var durationLabel = CreateInfoText(4, default, "GrayDarkOne");
        durationLabel.Opacity = 0.6;
        durationLabel.Text = Assets.Resources.PageReviewMeetingDuration;
        infoRow.Children.Add(durationLabel);

        // The 20 px margin on both sides trails the duration value, since its Auto column would
        // otherwise end at the text.
        var duration = CreateInfoText(5, new Thickness(20, 0, 20, 0), "GrayDarkFour");
        duration.Bind(TextBlock.TextProperty, new Binding("Duration")
        {
            Converter = FindStaticResource("DurationToHhmmssConverter") as IValueConverter
        });
        infoRow.Children.Add(duration);

        return infoRow;
    }

    /// <summary>
    /// Shared style for the date and duration texts. Passing default as the margin gives a zero
    /// margin.
    /// </summary>
    private TextBlock CreateInfoText(int column, Thickness margin, string foregroundKey)
    {
        var text = new TextBlock
        {
            Margin = margin,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(text, column);
        text.Classes.Add("body3");
        text.SetValue(TextBlock.FontWeightProperty, FindStaticResource("BoldWeight"));
        BindDynamicResource(text, TextBlock.ForegroundProperty, foregroundKey);
        return text;
    }

    /// <summary>
    /// Participants come from a nested path. If any link in TabContents.Speech.Participants is
    /// null, the list shows no items.
    /// </summary>
    private Grid BuildParticipantsRow()
    {
        var participantsRow = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*") };

        var smileIcon = new Image
        {
            Width = 20,
            Height = 20,
            Source = LoadBitmap(ImagesPath + "icon_smile.png")
        };
        Grid.SetColumn(smileIcon, 0);
        participantsRow.Children.Add(smileIcon);

        var participantsLabel = new TextBlock
        {
            Margin = new Thickness(8, 0, 20, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(participantsLabel, 1);
        participantsLabel.Classes.Add("body3");
        participantsLabel.SetValue(TextBlock.FontWeightProperty, FindStaticResource("BoldWeight"));
        participantsLabel.SetValue(TextBlock.ForegroundProperty, FindStaticResource("GrayDarkOne"));
        participantsLabel.Opacity = 0.6;
        participantsLabel.Text = Assets.Resources.CommonParticipants;
        participantsRow.Children.Add(participantsLabel);

        var participantsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*") };
        Grid.SetColumn(participantsGrid, 2);
        // The handler runs on every layout pass of this grid. The list's MaxWidth is bound to
        // ParticipantsMaxWidth, so its width is capped by the view model.
        participantsGrid.LayoutUpdated += OnParticipantsGridLayoutUpdated;

        var participants = new ItemsControl();
        Grid.SetColumn(participants, 0);
        participants.Bind(ItemsControl.ItemsSourceProperty, new Binding("TabContents.Speech.Participants"));
        participants.Bind(Layoutable.MaxWidthProperty, new Binding("ParticipantsMaxWidth"));
        participants.ItemsPanel = CreateParticipantsItemsPanel();
        participants.ItemTemplate = CreateParticipantItemTemplate();
        participantsGrid.Children.Add(participants);

        var moreParticipants = new TransitioningContentControl { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(moreParticipants, 1);
        // Shows a control taken from the view model itself, next to the participants list.
        moreParticipants.Bind(ContentControl.ContentProperty, new Binding("ButtonEditParticipantsControl"));
        participantsGrid.Children.Add(moreParticipants);

        participantsRow.Children.Add(participantsGrid);
        return participantsRow;
    }

    /// <summary>
    /// Three tab buttons take Auto columns 0 to 2. The star column 3 takes the rest, and the noise
    /// reduction switch is right-aligned in it.
    /// </summary>
    private Grid BuildTabBar(NameScope nameScope)
    {
        var tabBar = new Grid { ColumnDefinitions = new ColumnDefinitions("361*,840*,239*") };
        Grid.SetRow(tabBar, 2);

        var tabs = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,*") };
        Grid.SetColumn(tabs, 1);

        tabs.Children.Add(CreateTabButton(0, "ClickTabSpeechCommand", ReviewMeetingContentTab.Speech, Assets.Resources.PageReviewMeetingTabSpeech));
        tabs.Children.Add(CreateTabButton(1, "ClickTabSummaryCommand", ReviewMeetingContentTab.Summary, Assets.Resources.PageReviewMeetingTabSummary));
        tabs.Children.Add(CreateTabButton(2, "ClickTabTranslationCommand", ReviewMeetingContentTab.Translation, Assets.Resources.PageReviewMeetingTabTranslation));

        var noiseReduction = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(noiseReduction, 3);
        // The whole noise reduction group is shown only while IsIxvetoMode is true.
        noiseReduction.Bind(Visual.IsVisibleProperty, new Binding("IsIxvetoMode"));
        noiseReduction.Orientation = Orientation.Horizontal;

        var noiseReductionLabel = new TextBlock
        {
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Text = Assets.Resources.PageReviewMeetingNoiseReduction
        };
        noiseReductionLabel.Classes.Add("body3");
        noiseReductionLabel.SetValue(TextBlock.ForegroundProperty, FindStaticResource("GrayDarkOne"));
        noiseReduction.Children.Add(noiseReductionLabel);

        // The name "ToogleSwitch" is used as the key for both the Name property and the NameScope
        // registration, so both must stay the same.
        var toggleSwitch = new ToggleSwitch { Name = "ToogleSwitch" };
        nameScope.Register("ToogleSwitch", toggleSwitch);
        toggleSwitch.Classes.Add("common");
        toggleSwitch.Bind(ToggleSwitch.IsCheckedProperty, new Binding("IsNoiseReduction"));
        noiseReduction.Children.Add(toggleSwitch);

        tabs.Children.Add(noiseReduction);
        tabBar.Children.Add(tabs);

        // A 1 px line across the same middle column as the tabs, aligned to the bottom of the tab
        // bar.
        var divider = new Rectangle
        {
            Height = 1,
            VerticalAlignment = VerticalAlignment.Bottom
        };
        Grid.SetColumn(divider, 1);
        divider.SetValue(Shape.FillProperty, FindStaticResource("DisabledMain"));
        tabBar.Children.Add(divider);

        return tabBar;
    }

    /// <summary>
    /// Each button's indicator visibility, label weight and label brush all come from CurrentTab,
    /// with this button's tab passed as the converter parameter. Changing CurrentTab therefore
    /// restyles all three buttons together, with no per-button state.
    /// </summary>
    private Button CreateTabButton(int column, string commandPath, ReviewMeetingContentTab tab, string text)
    {
        var button = new Button();
        Grid.SetColumn(button, column);
        button.Classes.Add("pure");
        button.Bind(Button.CommandProperty, new Binding(commandPath));

        var content = new Grid
        {
            Height = 44,
            MinWidth = 160
        };

        // A 2 px bar pinned to the bottom of the 44 px tab area. It shows or hides through
        // IsCurrentTabEqualConverter.
        var indicator = new Rectangle
        {
            Height = 2,
            VerticalAlignment = VerticalAlignment.Bottom
        };
        indicator.SetValue(Shape.FillProperty, FindStaticResource("GrayDarkTwo"));
        indicator.Bind(Visual.IsVisibleProperty, CreateTabBinding("IsCurrentTabEqualConverter", tab));
        content.Children.Add(indicator);

        var label = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        label.Classes.Add("body2");
        label.Bind(TextBlock.FontWeightProperty, CreateTabBinding("TabFontWeightConverter", tab));
        label.Bind(TextBlock.ForegroundProperty, CreateTabBinding("TabFontGroundConverter", tab));
        label.Text = text;
        content.Children.Add(label);

        button.Content = content;
        return button;
    }

    /// <summary>
    /// A new Binding is built for each use, because each one carries its own tab as
    /// ConverterParameter. The converter instance itself is the one shared from Resources.
    /// </summary>
    private Binding CreateTabBinding(string converterKey, ReviewMeetingContentTab tab)
    {
        return new Binding("CurrentTab")
        {
            Converter = FindStaticResource(converterKey) as IValueConverter,
            ConverterParameter = tab
        };
    }

    private Grid BuildTabContent()
    {
        var tabContent = new Grid();
        Grid.SetRow(tabContent, 3);

        var presenter = new TransitioningContentControl();
        // The body is whatever control the view model puts in CurrentBody. The
        // TransitioningContentControl swaps it with its transition when that value changes.
        presenter.Bind(ContentControl.ContentProperty, new Binding("CurrentBody"));
        tabContent.Children.Add(presenter);

        return tabContent;
    }

    /// <summary>
    /// The player bar's visibility is the result of IsCurrentTabNotEqualConverter for CurrentTab
    /// against Summary. The bar sits in the 42* middle column, so a 620 px row gives it 420 px.
    /// </summary>
    private Grid BuildPlayer()
    {
        var playerRow = new Grid
        {
            Margin = new Thickness(0, 40, 0, 40),
            ColumnDefinitions = new ColumnDefinitions("10*,42*,10*")
        };
        Grid.SetRow(playerRow, 4);
        playerRow.Bind(Visual.IsVisibleProperty, CreateTabBinding("IsCurrentTabNotEqualConverter", ReviewMeetingContentTab.Summary));

        var border = new Border { Height = 60 };
        Grid.SetColumn(border, 1);
        BindDynamicResource(border, Border.BackgroundProperty, "GrayDarkOne");
        // A radius of 32 is more than half the 60 px height, so both ends come out fully round.
        border.CornerRadius = new CornerRadius(32);

        var player = new Grid
        {
            VerticalAlignment = VerticalAlignment.Center,
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,32")
        };
        // The selector reaches into each Button template's ContentPresenter, the part that paints
        // a button's background. While the pointer is over a button in the player, that part uses
        // GrayDarkFive; at rest, the play button keeps its transparent Background.
        player.Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("GrayDarkFive"))
            }
        });

        var playButton = new Button
        {
            Width = 40,
            Height = 40,
            Margin = new Thickness(28, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Transparent
        };
        Grid.SetColumn(playButton, 0);
        playButton.Bind(Button.CommandProperty, new Binding("TogglePlayerStatusCommand"));
        // A radius of 20 on a 40 × 40 button makes the hover background a circle.
        playButton.CornerRadius = new CornerRadius(20);

        // Both icons share the single cell. The "!IsPlaying" binding negates the flag, so exactly
        // one icon shows whenever IsPlaying holds a bool.
        var playIcons = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            RowDefinitions = new RowDefinitions("*")
        };

        var playIcon = new Image { Width = 24, Height = 24 };
        playIcon.Bind(Visual.IsVisibleProperty, new Binding("!IsPlaying"));
        playIcon.Source = LoadBitmap(ImagesPath + "icon_play.png");
        playIcons.Children.Add(playIcon);

        var pauseIcon = new Image { Width = 24, Height = 24 };
        pauseIcon.Bind(Visual.IsVisibleProperty, new Binding("IsPlaying"));
        pauseIcon.Source = LoadBitmap(ImagesPath + "icon_pause.png");
        playIcons.Children.Add(pauseIcon);

        playButton.Content = playIcons;
        player.Children.Add(playButton);

        var time = new StackPanel
        {
            Margin = new Thickness(16, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Orientation = Orientation.Horizontal
        };
        Grid.SetColumn(time, 1);

        var position = CreateTimeText();
        // A minimum of 70 px keeps the separator and total from shifting sideways as the formatted
        // position changes width.
        position.MinWidth = 70;
        position.Bind(TextBlock.TextProperty, new Binding("CurrentTime")
        {
            Converter = FindStaticResource("DurationToHhmmssConverter") as IValueConverter
        });
        time.Children.Add(position);

        var separator = CreateTimeText();
        separator.Text = "/  ";
        time.Children.Add(separator);

        var total = CreateTimeText();
        total.Bind(TextBlock.TextProperty, new Binding("Duration")
        {
            Converter = FindStaticResource("DurationToHhmmssConverter") as IValueConverter
        });
        time.Children.Add(total);

        player.Children.Add(time);

        // The slider runs from 0 to 100, so Progress 50 puts the thumb in the middle. The TwoWay
        // binding writes drags back into Progress. Arrow keys move it by 1 and page keys by 10.
        var progress = new Slider
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            CornerRadius = new CornerRadius(8),
            LargeChange = 10,
            Maximum = 100,
            Minimum = 0,
            SmallChange = 1
        };
        Grid.SetColumn(progress, 2);
        progress.Bind(Slider.ValueProperty, new Binding("Progress") { Mode = BindingMode.TwoWay });
        player.Children.Add(progress);

        border.Child = player;
        playerRow.Children.Add(border);

        return playerRow;
    }

    /// <summary>
    /// Static, because it reads no instance resources: the brush comes through the dynamic resource
    /// observable instead.
    /// </summary>
    private static TextBlock CreateTimeText()
    {
        var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        text.Classes.Add("body3");
        text.FontWeight = FontWeight.Medium;
        BindDynamicResource(text, TextBlock.ForegroundProperty, "GrayDarkSix");
        return text;
    }

    /// <summary>
    /// GetResourceObservable yields the value for the key and yields again when the resource
    /// changes or the element joins a tree where the key resolves. The bound value can therefore
    /// change after build time, unlike a FindStaticResource read.
    /// </summary>
    private static void BindDynamicResource(StyledElement element, AvaloniaProperty property, string key)
    {
        element.Bind(property, element.GetResourceObservable(key));
    }

    /// <summary>
    /// Reads a resource once. It looks up from this control first and then falls back to the
    /// application, since during InitializeComponent the control may not yet have parents to
    /// search. It returns null when neither has the key, and callers using "as IValueConverter"
    /// then get no converter.
    /// </summary>
    private object? FindStaticResource(string key)
    {
        if (this.TryFindResource(key, out var value))
        {
            return value;
        }

        if (Application.Current is { } application && application.TryFindResource(key, out value))
        {
            return value;
        }

        return null;
    }

    private static Bitmap LoadBitmap(string uri)
    {
        // Opens the avares asset through AssetLoader and decodes a new Bitmap on every call. Each
        // icon gets its own instance, with no caching.
        return new Bitmap(AssetLoader.Open(new Uri(uri)));
    }
}
