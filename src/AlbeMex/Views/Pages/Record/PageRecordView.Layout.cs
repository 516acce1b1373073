/*
 * Builds the record page's control tree in code: styles, converter resources, a normal-mode grid,
 * and full-screen, minimize and mirror overlays. Each of the four is visible only when
 * CurrentDisplayMode matches its mode. Named controls are registered in one NameScope, which is
 * attached and completed at the very end.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Transformation;
using Avalonia.Platform;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using Avalonia.Threading;
using AlbeMex.Assets;
using AlbeMex.Converters.Pages;
using AlbeMex.Converters.Pages.Record;
using AlbeMex.ViewModels.Pages.Record;
using AlbeMex.Views.Controls;
using AppResources = AlbeMex.Assets.Resources;

namespace AlbeMex.Views.Pages.Record;

public partial class PageRecordView : ReactiveUserControl<PageRecordViewModel>
{
	private void InitializeComponent()
	{
		var nameScope = new NameScope();

		Styles.Add(new Style(x => x.OfType<Image>().Class("arrow-icon"))
		{
			Setters =
			{
				new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(0deg)")),
				new Setter(Animatable.TransitionsProperty, new Transitions
				{
					new TransformOperationsTransition
					{
						Property = Visual.RenderTransformProperty,
						Duration = TimeSpan.FromMilliseconds(200)
					}
				})
			}
		});
		Styles.Add(new Style(x => x.OfType<Button>().Class("flyout-open").Descendant().OfType<Image>().Class("arrow-icon"))
		{
			Setters =
			{
				new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(180deg)"))
			}
		});

		Resources.Add("TranslationForegroundConverter", new TranslationForegroundConverter());
		Resources.Add("SpeakerIndexToTextConverter", new SpeakerIndexToTextConverter());
		Resources.Add("SentenceFontWeightConverter", new SentenceFontWeightConverter());
		Resources.Add("TranslationBackgroundConverter", new TranslationBackgroundConverter());
		var parameterToBooleanConverter = new ParameterToBooleanConverter();
		Resources.Add("ParameterToBooleanConverter", parameterToBooleanConverter);
		var displayModeToStringConverter = new DisplayModeToStringConverter();
		Resources.Add("DisplayModeToStringConverter", displayModeToStringConverter);
		Resources.Add("EnumToValuesConverter", new EnumToValuesConverter());
		var durationToHhmmssConverter = new DurationToHhmmssConverter();
		Resources.Add("DurationToHhmmssConverter", durationToHhmmssConverter);
		Resources.Add("LanguageToTagConverter", new LanguageToTagConverter());
		Resources.Add("LanguageTagBackgroundConverter", new LanguageTagBackgroundConverter());
		Resources.Add("StartTimeToHhmmssConverter", new StartTimeToHhmmssConverter());

		var rootGrid = new Grid();
		Content = rootGrid;

		// Normal display mode
		var normalModeGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitions("239*,962*,239*"),
			RowDefinitions = new RowDefinitions("76,Auto,*,60,Auto,24")
		};
		rootGrid.Children.Add(normalModeGrid);
		normalModeGrid.Bind(Visual.IsVisibleProperty, DisplayModeVisibility(parameterToBooleanConverter, DisplayMode.Normal));

		var headerGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitions("110*,12,840*"),
			RowDefinitions = new RowDefinitions("38,12,48,24,34")
		};
		normalModeGrid.Children.Add(headerGrid);
		Grid.SetRow(headerGrid, 1);
		Grid.SetColumn(headerGrid, 1);

		// Meeting title
		var titleGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("747*,22*,24*") };
		headerGrid.Children.Add(titleGrid);
		Grid.SetRow(titleGrid, 0);
		Grid.SetColumn(titleGrid, 2);

		var readonlyMeetingTitle = new TextBlock { Name = "ReadonlyMeetingTitle" };
		titleGrid.Children.Add(readonlyMeetingTitle);
		nameScope.Register("ReadonlyMeetingTitle", readonlyMeetingTitle);
		Grid.SetColumn(readonlyMeetingTitle, 0);
		readonlyMeetingTitle.Classes.Add("h5");
		readonlyMeetingTitle.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayDarkTwo"));
		readonlyMeetingTitle.SetValue(TextBlock.FontWeightProperty, FindStaticResource("NormalWeight"));
		readonlyMeetingTitle.Bind(Visual.IsVisibleProperty, new Binding("IsReadonlyMeetingTitleVisible") { Mode = BindingMode.TwoWay });
		readonlyMeetingTitle.Bind(TextBlock.TextProperty, new Binding("MeetingTitle"));

		var editableMeetingTitle = new TextBox { Name = "EditableMeetingTitle" };
		titleGrid.Children.Add(editableMeetingTitle);
		nameScope.Register("EditableMeetingTitle", editableMeetingTitle);
		Grid.SetColumn(editableMeetingTitle, 0);
		editableMeetingTitle.Classes.Add("common");
		editableMeetingTitle.FontSize = 24;
		editableMeetingTitle.Bind(TextBox.ForegroundProperty, new DynamicResourceExtension("GrayDarkTwo"));
		editableMeetingTitle.SetValue(TextBox.FontWeightProperty, FindStaticResource("NormalWeight"));
		editableMeetingTitle.Bind(Visual.IsVisibleProperty, new Binding("IsEditableMeetingTitleVisible") { Mode = BindingMode.TwoWay });
		editableMeetingTitle.LineHeight = 30;
		editableMeetingTitle.Bind(TextBox.TextProperty, new Binding("MeetingTitle"));

		var editMeetingTitleButton = new Button();
		titleGrid.Children.Add(editMeetingTitleButton);
		Grid.SetColumn(editMeetingTitleButton, 2);
		editMeetingTitleButton.Classes.Add("pure");
		editMeetingTitleButton.Click += OnEditMeetingTitleClicked;
		editMeetingTitleButton.Content = new Image
		{
			VerticalAlignment = VerticalAlignment.Center,
			Source = LoadAsset("avares://AlbeMex/Assets/Images/icon_edit.png")
		};

		// Recording controls
		var controlsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
		headerGrid.Children.Add(controlsGrid);
		Grid.SetRow(controlsGrid, 2);
		Grid.SetColumn(controlsGrid, 2);

		var recordingBar = new Border
		{
			Padding = new Thickness(16, 0, 16, 0),
			BoxShadow = BoxShadows.Parse("0 2 8 0 DarkGray"),
			CornerRadius = new CornerRadius(30)
		};
		controlsGrid.Children.Add(recordingBar);
		Grid.SetColumn(recordingBar, 0);
		recordingBar.Bind(Border.BackgroundProperty, new DynamicResourceExtension("White"));

		var recordingBarGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,40,Auto,Auto") };
		recordingBar.Child = recordingBarGrid;

		var durationPanel = new StackPanel
		{
			VerticalAlignment = VerticalAlignment.Center,
			Orientation = Orientation.Horizontal
		};
		recordingBarGrid.Children.Add(durationPanel);
		Grid.SetColumn(durationPanel, 0);

		durationPanel.Children.Add(new AnimatedDot { Size = 12 });

		var recordedDuration = new TextBlock
		{
			Margin = new Thickness(12, 0, 8, 0),
			MinWidth = 75
		};
		durationPanel.Children.Add(recordedDuration);
		recordedDuration.Classes.Add("body2");
		recordedDuration.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayDarkTwo"));
		recordedDuration.Bind(TextBlock.TextProperty, new Binding("TimeElapsedSeconds") { Converter = durationToHhmmssConverter });

		var durationSeparator = new TextBlock { Text = "/" };
		durationPanel.Children.Add(durationSeparator);
		durationSeparator.Classes.Add("body2");
		durationSeparator.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayDarkTwo"));

		var remainingLabel = new TextBlock
		{
			Margin = new Thickness(8, 0, 0, 0),
			Opacity = 0.6,
			Text = AppResources.PageRecordRemaining
		};
		durationPanel.Children.Add(remainingLabel);
		remainingLabel.Classes.Add("body2");
		remainingLabel.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayDarkOne"));

		var remainingDuration = new TextBlock
		{
			MinWidth = 75,
			Opacity = 0.6
		};
		durationPanel.Children.Add(remainingDuration);
		remainingDuration.Classes.Add("body2");
		remainingDuration.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayDarkOne"));
		remainingDuration.Bind(TextBlock.TextProperty, new Binding("TimeRemainingSeconds") { Converter = durationToHhmmssConverter });

		var displayModePanel = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			Spacing = 8,
			VerticalAlignment = VerticalAlignment.Center
		};
		recordingBarGrid.Children.Add(displayModePanel);
		Grid.SetColumn(displayModePanel, 2);

		var displayModeButton = new Button
		{
			Name = "DisplayModeButton",
			Margin = new Thickness(0, 0, 8, 0)
		};
		displayModePanel.Children.Add(displayModeButton);
		nameScope.Register("DisplayModeButton", displayModeButton);
		displayModeButton.Classes.Add("pure");

		var displayModeFlyout = new Flyout { Placement = PlacementMode.BottomEdgeAlignedLeft };
		displayModeFlyout.FlyoutPresenterClasses.Add("base");
		displayModeFlyout.Opened += OnDisplayModeFlyoutOpened;
		displayModeFlyout.Closed += OnDisplayModeFlyoutClosed;

		var displayModeFlyoutBorder = new Border
		{
			Padding = new Thickness(0, 10, 0, 10),
			CornerRadius = new CornerRadius(12),
			BoxShadow = BoxShadows.Parse("0 2 8 0 DarkGray")
		};
		displayModeFlyout.Content = displayModeFlyoutBorder;
		displayModeFlyoutBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("White"));

		var displayModeList = new ListBox { Background = Brushes.Transparent };
		displayModeFlyoutBorder.Child = displayModeList;
		displayModeList.Bind(ItemsControl.ItemsSourceProperty, new Binding("AvailableDisplayModes"));
		displayModeList.ItemTemplate = CreateDisplayModeItemTemplate();

		displayModeButton.Flyout = displayModeFlyout;

		var displayModeButtonBorder = new Border
		{
			Height = 40,
			Padding = new Thickness(16, 0, 16, 0),
			BorderThickness = new Thickness(1),
			BoxShadow = BoxShadows.Parse("0 2 8 0 DarkGray"),
			CornerRadius = new CornerRadius(20)
		};
		displayModeButton.Content = displayModeButtonBorder;
		displayModeButtonBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("White"));
		displayModeButtonBorder.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("PrimaryEight"));

		var displayModeButtonGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto") };
		displayModeButtonBorder.Child = displayModeButtonGrid;

		var displayModeText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
		displayModeButtonGrid.Children.Add(displayModeText);
		Grid.SetColumn(displayModeText, 0);
		displayModeText.Classes.Add("body2");
		displayModeText.SetValue(TextBlock.FontWeightProperty, FindStaticResource("BoldWeight"));
		displayModeText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayDarkTwo"));
		displayModeText.Bind(TextBlock.TextProperty, new Binding("CurrentDisplayMode") { Converter = displayModeToStringConverter });

		var displayModeArrow = new Image
		{
			Width = 20,
			Height = 20,
			Margin = new Thickness(8, 0, 0, 0),
			Source = LoadAsset("avares://AlbeMex/Assets/Images/icon_arrow_bottom.png")
		};
		displayModeButtonGrid.Children.Add(displayModeArrow);
		Grid.SetColumn(displayModeArrow, 1);
		displayModeArrow.Classes.Add("arrow-icon");

		var completeRecordingButton = new Button
		{
			HorizontalAlignment = HorizontalAlignment.Right,
			Content = AppResources.CommonCompleteRecording,
			CornerRadius = new CornerRadius(30)
		};
		recordingBarGrid.Children.Add(completeRecordingButton);
		Grid.SetColumn(completeRecordingButton, 3);
		completeRecordingButton.Classes.Add("commonBlack");
		completeRecordingButton.Bind(Button.CommandProperty, new Binding("CompleteRecordingCommand"));

		// Noise reduction toggles
		var noiseReductionGrid = new Grid
		{
			HorizontalAlignment = HorizontalAlignment.Right,
			ColumnDefinitions = new ColumnDefinitions("Auto,16,Auto")
		};
		controlsGrid.Children.Add(noiseReductionGrid);
		Grid.SetColumn(noiseReductionGrid, 1);
		noiseReductionGrid.Bind(Visual.IsVisibleProperty, new Binding("IsIxvetoMode"));

		var microphoneNoiseReductionGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,8,Auto") };
		noiseReductionGrid.Children.Add(microphoneNoiseReductionGrid);
		Grid.SetColumn(microphoneNoiseReductionGrid, 0);
		AddToggleLabel(microphoneNoiseReductionGrid, AppResources.PageRecordMicrophoneNoiseReduction);
		var microphoneNoiseReductionSwitch = AddToggleSwitch(microphoneNoiseReductionGrid);
		microphoneNoiseReductionSwitch.Bind(ToggleSwitch.IsCheckedProperty, new Binding("IsInputNoiseReduction"));

		var speakerNoiseReductionGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,8,Auto") };
		noiseReductionGrid.Children.Add(speakerNoiseReductionGrid);
		Grid.SetColumn(speakerNoiseReductionGrid, 2);
		AddToggleLabel(speakerNoiseReductionGrid, AppResources.PageRecordSpeakerNoiseReduction);
		var speakerNoiseReductionSwitch = AddToggleSwitch(speakerNoiseReductionGrid);
		speakerNoiseReductionSwitch.Bind(ToggleSwitch.IsCheckedProperty, new Binding("IsLoopbackNoiseReduction"));

		// Live translation toggle beside the recording controls
		var controlsTranslationGrid = new Grid
		{
			HorizontalAlignment = HorizontalAlignment.Right,
			ColumnDefinitions = new ColumnDefinitions("Auto,8,Auto")
		};
		controlsGrid.Children.Add(controlsTranslationGrid);
		Grid.SetColumn(controlsTranslationGrid, 1);
		controlsTranslationGrid.Bind(Visual.IsVisibleProperty, new Binding("IsLiveTranslationToggleVisible"));
		AddToggleLabel(controlsTranslationGrid, AppResources.PageRecordLiveTranslation);
		var controlsTranslationSwitch = AddToggleSwitch(controlsTranslationGrid);
		controlsTranslationSwitch.Bind(Button.CommandProperty, new Binding("ClickLiveTranslationCommand"));
		controlsTranslationSwitch.Bind(ToggleSwitch.IsCheckedProperty, new Binding("LiveTranslation.IsToggleEnabled"));

		// Subtitle tab header
		var subtitleTabGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("112,*") };
		headerGrid.Children.Add(subtitleTabGrid);
		Grid.SetRow(subtitleTabGrid, 4);
		Grid.SetColumn(subtitleTabGrid, 2);

		var subtitleTag = new TextBlock
		{
			Margin = new Thickness(16, 0, 16, 0),
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center,
			Text = AppResources.PageRecordSubtitleTag
		};
		subtitleTabGrid.Children.Add(subtitleTag);
		Grid.SetColumn(subtitleTag, 0);
		subtitleTag.Classes.Add("body2");
		subtitleTag.SetValue(TextBlock.FontWeightProperty, FindStaticResource("BoldWeight"));
		subtitleTag.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayDarkTwo"));

		var subtitleTranslationGrid = new Grid
		{
			HorizontalAlignment = HorizontalAlignment.Right,
			ColumnDefinitions = new ColumnDefinitions("Auto,8,Auto")
		};
		subtitleTabGrid.Children.Add(subtitleTranslationGrid);
		Grid.SetColumn(subtitleTranslationGrid, 1);
		subtitleTranslationGrid.Bind(Visual.IsVisibleProperty, new Binding("IsLiveTranslationToggleVisibleInIxvetoMode"));
		AddToggleLabel(subtitleTranslationGrid, AppResources.PageRecordLiveTranslation);
		var subtitleTranslationSwitch = AddToggleSwitch(subtitleTranslationGrid);
		subtitleTranslationSwitch.Bind(Button.CommandProperty, new Binding("ClickLiveTranslationCommand"));
		subtitleTranslationSwitch.Bind(ToggleSwitch.IsCheckedProperty, new Binding("LiveTranslation.IsToggleEnabled"));

		var subtitleTabDivider = new Rectangle
		{
			Height = 1,
			VerticalAlignment = VerticalAlignment.Bottom,
			HorizontalAlignment = HorizontalAlignment.Stretch
		};
		subtitleTabGrid.Children.Add(subtitleTabDivider);
		Grid.SetColumn(subtitleTabDivider, 0);
		Grid.SetColumnSpan(subtitleTabDivider, 2);
		subtitleTabDivider.SetValue(Shape.FillProperty, FindStaticResource("DisabledMain"));

		var subtitleTabIndicator = new Rectangle
		{
			Height = 2,
			VerticalAlignment = VerticalAlignment.Bottom
		};
		subtitleTabGrid.Children.Add(subtitleTabIndicator);
		Grid.SetColumn(subtitleTabIndicator, 0);
		subtitleTabIndicator.SetValue(Shape.FillProperty, FindStaticResource("GrayDarkTwo"));

		// Recognized sentences
		var subtitleScrollViewer = new ScrollViewer
		{
			Name = "SubtitleScrollViewer",
			Padding = new Thickness(0)
		};
		normalModeGrid.Children.Add(subtitleScrollViewer);
		nameScope.Register("SubtitleScrollViewer", subtitleScrollViewer);
		Grid.SetRow(subtitleScrollViewer, 2);
		Grid.SetColumn(subtitleScrollViewer, 1);

		var sentencesPanel = new StackPanel { Spacing = 16 };
		subtitleScrollViewer.Content = sentencesPanel;

		var monolingualSentenceItemsControl = new ItemsControl { Name = "MonolingualSentenceItemsControl" };
		sentencesPanel.Children.Add(monolingualSentenceItemsControl);
		nameScope.Register("MonolingualSentenceItemsControl", monolingualSentenceItemsControl);
		monolingualSentenceItemsControl.Bind(ItemsControl.ItemsSourceProperty, new Binding("Sentences"));
		monolingualSentenceItemsControl.Bind(Visual.IsVisibleProperty, new Binding("IsMonolingualMode"));
		monolingualSentenceItemsControl.ItemTemplate = CreateMonolingualSentenceTemplate();

		var bilingualSentenceItemsControl = new ItemsControl { Name = "BilingualSentenceItemsControl" };
		sentencesPanel.Children.Add(bilingualSentenceItemsControl);
		nameScope.Register("BilingualSentenceItemsControl", bilingualSentenceItemsControl);
		bilingualSentenceItemsControl.Bind(ItemsControl.ItemsSourceProperty, new Binding("Sentences"));
		bilingualSentenceItemsControl.Bind(Visual.IsVisibleProperty, new Binding("IsBilingualMode"));
		bilingualSentenceItemsControl.ItemTemplate = CreateBilingualSentenceTemplate();

		var recognizingGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("110*,12,840*") };
		sentencesPanel.Children.Add(recognizingGrid);

		var recognizingText = new AnimatedEllipsisText
		{
			Margin = new Thickness(0, 16, 0, 16),
			IntervalMs = 350,
			Text = AppResources.CommonRecognizing
		};
		recognizingGrid.Children.Add(recognizingText);
		Grid.SetColumn(recognizingText, 2);
		recognizingText.Bind(AnimatedEllipsisText.ForegroundProperty, new DynamicResourceExtension("GrayDarkTwo"));

		// Live transcript and translation
		var liveSubtitleGrid = new Grid();
		normalModeGrid.Children.Add(liveSubtitleGrid);
		Grid.SetRow(liveSubtitleGrid, 4);
		Grid.SetColumn(liveSubtitleGrid, 1);

		var monolingualLiveGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitions("110*,12,840*"),
			RowDefinitions = new RowDefinitions("Auto,6,Auto")
		};
		liveSubtitleGrid.Children.Add(monolingualLiveGrid);
		monolingualLiveGrid.Bind(Visual.IsVisibleProperty, new Binding("IsMonolingualMode"));

		var monolingualLiveTranscriptScrollViewer = new ScrollViewer
		{
			Name = "MonolingualLiveTranscriptScrollViewer",
			Height = 40
		};
		monolingualLiveGrid.Children.Add(monolingualLiveTranscriptScrollViewer);
		nameScope.Register("MonolingualLiveTranscriptScrollViewer", monolingualLiveTranscriptScrollViewer);
		Grid.SetRow(monolingualLiveTranscriptScrollViewer, 0);
		Grid.SetColumn(monolingualLiveTranscriptScrollViewer, 2);

		var monolingualLiveTranscriptTextBlock = new TextBlock
		{
			Name = "MonolingualLiveTranscriptTextBlock",
			TextWrapping = TextWrapping.Wrap
		};
		monolingualLiveTranscriptScrollViewer.Content = monolingualLiveTranscriptTextBlock;
		nameScope.Register("MonolingualLiveTranscriptTextBlock", monolingualLiveTranscriptTextBlock);
		monolingualLiveTranscriptTextBlock.Classes.Add("body3");
		monolingualLiveTranscriptTextBlock.SetValue(TextBlock.ForegroundProperty, FindStaticResource("GrayDarkEight"));
		monolingualLiveTranscriptTextBlock.Bind(TextBlock.TextProperty, new Binding("LiveTranscriptSentence"));

		var monolingualLiveTranslationScrollViewer = new ScrollViewer
		{
			Name = "MonolingualLiveTranslationScrollViewer",
			Height = 40
		};
		monolingualLiveGrid.Children.Add(monolingualLiveTranslationScrollViewer);
		nameScope.Register("MonolingualLiveTranslationScrollViewer", monolingualLiveTranslationScrollViewer);
		Grid.SetRow(monolingualLiveTranslationScrollViewer, 2);
		Grid.SetColumn(monolingualLiveTranslationScrollViewer, 2);
		monolingualLiveTranslationScrollViewer.Bind(Visual.IsVisibleProperty, new Binding("IsTranslationVisible"));

		var monolingualLiveTranslationTextBlock = new TextBlock
		{
			Name = "MonolingualLiveTranslationTextBlock",
			TextWrapping = TextWrapping.Wrap
		};
		monolingualLiveTranslationScrollViewer.Content = monolingualLiveTranslationTextBlock;
		nameScope.Register("MonolingualLiveTranslationTextBlock", monolingualLiveTranslationTextBlock);
		monolingualLiveTranslationTextBlock.Classes.Add("body3");
		monolingualLiveTranslationTextBlock.SetValue(TextBlock.ForegroundProperty, FindStaticResource("GrayDarkEight"));
		monolingualLiveTranslationTextBlock.Bind(TextBlock.TextProperty, new Binding("LiveTranslationSentence"));

		var bilingualLiveGrid = new Grid
		{
			ColumnDefinitions = new ColumnDefinitions("110*,12,840*"),
			RowDefinitions = new RowDefinitions("Auto,6,Auto")
		};
		liveSubtitleGrid.Children.Add(bilingualLiveGrid);
		bilingualLiveGrid.Bind(Visual.IsVisibleProperty, new Binding("IsBilingualMode"));

		var bilingualLiveTranscriptScrollViewer = new ScrollViewer
		{
			Name = "BilingualLiveTranscriptScrollViewer",
			Height = 40
		};
		bilingualLiveGrid.Children.Add(bilingualLiveTranscriptScrollViewer);
		nameScope.Register("BilingualLiveTranscriptScrollViewer", bilingualLiveTranscriptScrollViewer);
		Grid.SetRow(bilingualLiveTranscriptScrollViewer, 0);
		Grid.SetColumn(bilingualLiveTranscriptScrollViewer, 2);

		var bilingualLiveTranscriptTextBlock = new TextBlock
		{
			Name = "BilingualLiveTranscriptTextBlock",
			TextWrapping = TextWrapping.Wrap
		};
		bilingualLiveTranscriptScrollViewer.Content = bilingualLiveTranscriptTextBlock;
		nameScope.Register("BilingualLiveTranscriptTextBlock", bilingualLiveTranscriptTextBlock);
		bilingualLiveTranscriptTextBlock.Classes.Add("body2");
		bilingualLiveTranscriptTextBlock.SetValue(TextBlock.FontWeightProperty, FindStaticResource("BoldWeight"));
		bilingualLiveTranscriptTextBlock.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayDarkOne"));
		bilingualLiveTranscriptTextBlock.Bind(TextBlock.TextProperty, new Binding("LiveTranscriptSentence"));

		var bilingualLiveTranslationScrollViewer = new ScrollViewer
		{
			Name = "BilingualLiveTranslationScrollViewer",
			Height = 40
		};
		bilingualLiveGrid.Children.Add(bilingualLiveTranslationScrollViewer);
		nameScope.Register("BilingualLiveTranslationScrollViewer", bilingualLiveTranslationScrollViewer);
		Grid.SetRow(bilingualLiveTranslationScrollViewer, 2);
		Grid.SetColumn(bilingualLiveTranslationScrollViewer, 2);

		var bilingualLiveTranslationTextBlock = new TextBlock
		{
			Name = "BilingualLiveTranslationTextBlock",
			TextWrapping = TextWrapping.Wrap
		};
		bilingualLiveTranslationScrollViewer.Content = bilingualLiveTranslationTextBlock;
		nameScope.Register("BilingualLiveTranslationTextBlock", bilingualLiveTranslationTextBlock);
		bilingualLiveTranslationTextBlock.Classes.Add("body3");
		bilingualLiveTranslationTextBlock.SetValue(TextBlock.ForegroundProperty, FindStaticResource("GrayDarkTwo"));
		bilingualLiveTranslationTextBlock.Bind(TextBlock.TextProperty, new Binding("LiveTranslationSentence"));

		// Other display modes
		var fullScreenView = new PageRecordFullScreenView { ZIndex = 100 };
		rootGrid.Children.Add(fullScreenView);
		fullScreenView.Bind(Visual.IsVisibleProperty, DisplayModeVisibility(parameterToBooleanConverter, DisplayMode.FullScreen));

		var minimizeView = new PageRecordMinimizeView { ZIndex = 200 };
		rootGrid.Children.Add(minimizeView);
		minimizeView.Bind(Visual.IsVisibleProperty, DisplayModeVisibility(parameterToBooleanConverter, DisplayMode.Minimize));

		var mirrorView = new PageRecordMirrorView { ZIndex = 150 };
		rootGrid.Children.Add(mirrorView);
		mirrorView.Bind(Visual.IsVisibleProperty, DisplayModeVisibility(parameterToBooleanConverter, DisplayMode.Mirror));

		NameScope.SetNameScope(this, nameScope);
		nameScope.Complete();
	}

	/// <summary>
	/// The binding passes the mode as the converter parameter, so one shared converter instance can
	/// serve every display-mode layer.
	/// </summary>
	private static Binding DisplayModeVisibility(IValueConverter converter, DisplayMode mode) =>
		new("CurrentDisplayMode") { Converter = converter, ConverterParameter = mode };

	/// <summary>
	/// The label goes in column 0 and the switch in column 2, matching the "Auto,8,Auto" grids
	/// callers create, where column 1 is the gap.
	/// </summary>
	private static void AddToggleLabel(Grid grid, string text)
	{
		var label = new TextBlock
		{
			VerticalAlignment = VerticalAlignment.Center,
			Text = text
		};
		grid.Children.Add(label);
		Grid.SetColumn(label, 0);
		label.Classes.Add("body3");
		label.SetValue(TextBlock.ForegroundProperty, FindStaticResource("GrayDarkOne"));
	}

	private static ToggleSwitch AddToggleSwitch(Grid grid)
	{
		var toggleSwitch = new ToggleSwitch();
		grid.Children.Add(toggleSwitch);
		Grid.SetColumn(toggleSwitch, 2);
		toggleSwitch.Classes.Add("common");
		return toggleSwitch;
	}

	/// <summary>
	/// Yields null when no Application is running or the key is missing, and callers then set null.
	/// </summary>
	private static object? FindStaticResource(string key) =>
		Application.Current is { } application && application.TryFindResource(key, out var value) ? value : null;

	private static Bitmap LoadAsset(string uri) => new(AssetLoader.Open(new Uri(uri)));
}
