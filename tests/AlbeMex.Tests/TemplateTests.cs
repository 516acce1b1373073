/*
 * Headless UI tests of custom summary templates. Each test signs in against the test backend and
 * drives the template settings tab or the template editor popup through real windows and simulated
 * mouse and keyboard input. It then checks both the view model state and what the backend has
 * stored. SignInToLobbyAsync resets the backend and clears every overlay first, so no test sees
 * another's templates. CreateTemplateAsync seeds templates straight through the API, and Saved
 * reads them back. The window helpers re-run layout before they read the visual tree, and
 * conditions are polled with WaitUntil because loading and saving finish asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlbeMex.Assets;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Services;
using AlbeMex.Services.ApiService;
using AlbeMex.ViewModels.Overlays;
using AlbeMex.ViewModels.Pages;
using AlbeMex.ViewModels.Pages.Lobby;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using Xunit;
using static AlbeMex.Tests.TestApp;

namespace AlbeMex.Tests;

/// <summary>
/// Being in the "App" collection, these tests are not run in parallel with StartUpTests, which
/// shares the collection and also takes the Backend through its constructor.
/// </summary>
[Collection("App")]
public class TemplateTests(Backend backend)
{
    /// <summary>
    /// Resolved anew on every access, so each test sees the app's current overlay model.
    /// </summary>
    private static OverlayModel Overlay => Get<OverlayModel>();

    /// <summary>
    /// Null while no editor popup is open. That is why conditions written before it opens use
    /// Editor?., and why the summary test can assert Editor is null after Apply.
    /// </summary>
    private static PopupTemplateEditorViewModel Editor => Overlay.PopupTemplateEditorViewManager.ViewModel;

    private static IValvaTorpiService Api => Get<IValvaTorpiService>();

    // Settings → templates shows "used / total" and the custom templates; a click opens one in the editor and the
    // ticked templates are deleted (Delete with none ticked does nothing). Add: the next test.
    [AvaloniaFact]
    public async Task SettingsListShowsTheCountOpensAndDeletesTheTickedTemplates()
    {
        // The two templates are seeded before the tab opens, so the first listing already counts
        // them.
        var lobby = await SignInToLobbyAsync();
        await CreateTemplateAsync("Weekly sync");
        await CreateTemplateAsync("Sales call");

        lobby.SwitchSettingTemplate();
        var tab = lobby.TabContents.SettingTemplate;
        var window = Host(tab);
        // With two custom templates and a quota of five, the count line is SettingTemplateCount
        // formatted with 2 and 5. The list loads asynchronously, hence the polling.
        await WaitUntil(() => Texts(window).IsSupersetOf([string.Format(Resources.SettingTemplateCount, 2, 5), "Weekly sync", "Sales call"]));

        await ClickAsync(window, control => control is TextBlock { Text: "Weekly sync" });
        await WaitUntil(() => Editor?.SelectedTemplate?.Title == "Weekly sync");
        // Opened from the settings list, the editor has no Apply footer; the summary popup test
        // checks the opposite case.
        Assert.False(Editor.IsFooterVisible);
        Overlay.PopupTemplateEditorViewManager.ClickCloseCommand();

        // No checkbox is ticked yet, so Delete must leave both templates on the backend.
        tab.ClickDeleteTemplateCommand.Execute(null);
        Assert.Equal(2, (await Api.GetSummaryCustomTemplatesAsync()).Count());

        // The checkbox is found by its DataContext, the list item model of "Weekly sync", not by
        // its position.
        await ClickAsync(window, control => control is CheckBox { DataContext: SummaryCustomTemplateUiModel { Name: "Weekly sync" } });
        await ClickAsync(window, control => control is Button button && button.Command == tab.ClickDeleteTemplateCommand);
        // After a delete the count drops to 1 of 5 and the ticks are cleared.
        await WaitUntil(() => Texts(window).Contains(string.Format(Resources.SettingTemplateCount, 1, 5)) && !tab.IsAnyOptionChecked);
        Assert.Equal(["Sales call"], tab.Templates.Select(template => template.Name));
        window.Close();
    }

    // The settings list's Add and the editor, editing in the editor's view: create a blank template, rename it, write
    // the meeting concept, add a block and name it; each is saved when its box loses focus, and the Settings list shows
    // the new name.
    [AvaloniaFact]
    public async Task EditorCreatesABlankTemplateAndSavesItsTitleAndSectionsOnLeavingTheField()
    {
        var lobby = await SignInToLobbyAsync();
        lobby.SwitchSettingTemplate();
        lobby.TabContents.SettingTemplate.ClickAddTemplateCommand.Execute(null);
        var window = Host(Editor);
        await WaitUntil(() => Editor.BasicTemplates.Count == 3 && Editor.SelectedTemplate != null);
        // Add opens the editor on a basic template, so the selected type is Default until a custom
        // template is created.
        Assert.Equal(TemplateType.Default, Editor.SelectedTemplateType);

        await ClickAsync(window, control => control is Button button && button.Command == Editor.AddTemplateCommand);
        // The new blank template is selected under the resource default title. Its id is kept for
        // reading the backend later.
        await WaitUntil(() => Editor.IsCustomTemplate && Editor.SelectedTemplate?.Title == Resources.TemplatesNewCustomTemplateTitle);
        var id = Editor.SelectedTemplateId;

        // The blank template arrives with one custom block, so the editable boxes are the title,
        // the concept content, and that block's title and content.
        await WaitUntil(() => TextBoxes(window).Count == 4); // title, concept content, block title and content
        await TypeAsync(window, TextBoxes(window)[0], "Sales call");
        // TypeAsync moves focus away, and leaving the box is what triggers the save checked here.
        await WaitUntil(() => Saved(id)?.Name == "Sales call");
        await TypeAsync(window, TextBoxes(window)[1], "Calls with customers");
        // Sections[0] is the meeting concept section, whose content the second box edits.
        await WaitUntil(() => Saved(id)?.Sections[0].Content == "Calls with customers");

        await ClickAsync(window, control => control is Button button && button.Command == Editor.AddNewCustomBlockCommand);
        // After the new block there are two custom_sections entries, and each block adds two
        // boxes, so 4 becomes 6.
        await WaitUntil(() => Saved(id)?.Sections.Count(section => section.Name == "custom_sections") == 2 && TextBoxes(window).Count == 6);
        // [^2] is the new block's title box; the last box is its content.
        await TypeAsync(window, TextBoxes(window)[^2], "Pricing");
        await WaitUntil(() => Saved(id)?.Sections.LastOrDefault(section => section.Name == "custom_sections")?.Title == "Pricing");

        Overlay.PopupTemplateEditorViewManager.ClickCloseCommand();
        // Closing the editor is expected to refresh the settings tab's list with the renamed
        // template.
        await WaitUntil(() => lobby.TabContents.SettingTemplate.Templates.Any(template => template.Name == "Sales call"));
        window.Close();
    }

    // The editor's template library: basic templates by category; pick one, favourite and unfavourite it, copy another,
    // switch the copy's section off, pick the copy in "My templates" and delete it.
    [AvaloniaFact]
    public async Task EditorFavouritesCopiesAndDeletesTemplates()
    {
        await SignInToLobbyAsync();
        // Show(null) opens the editor without a given template, yet it still selects one.
        Overlay.PopupTemplateEditorViewManager.Show(null);
        var window = Host(Editor);
        await WaitUntil(() => Texts(window).IsSupersetOf([Resources.TemplatesCategoryBasic, "Meeting minutes", "Daily stand-up",
            Resources.TemplatesCategoryProduct, "Product review", Resources.TemplatesCategoryInterview, "Interview notes"]));

        await ClickAsync(window, control => control is TextBlock { Text: "Product review" });
        await WaitUntil(() => Editor.SelectedTemplate?.Title == "Product review");
        await ClickAsync(window, control => control is Button button && button.Command == Editor.AddFavoritesCommand);
        // Favouriting a basic template makes it the only entry in Templates, flagged as a
        // favourite.
        await WaitUntil(() => Editor.SelectedTemplateIsFavorite && Editor.Templates.Single().IsFavorite);
        await ClickAsync(window, control => control is Button button && button.Command == Editor.DeleteFavoritesCommand);
        // Removing the favourite empties Templates again and returns the selection to a basic
        // template.
        await WaitUntil(() => Editor.Templates.Count == 0 && Editor.SelectedTemplateType == TemplateType.Default);

        await ClickAsync(window, control => control is TextBlock { Text: "Meeting minutes" });
        await WaitUntil(() => Editor.SelectedTemplate?.Title == "Meeting minutes");
        await ClickAsync(window, control => control is Button button && button.Command == Editor.CopyTemplateCommand);
        // A copy's title is the source title followed by the duplication word in parentheses.
        var copyName = $"Meeting minutes ({Resources.CommonDuplication})";
        await WaitUntil(() => Editor.IsCustomTemplate && Editor.SelectedTemplate?.Title == copyName);
        var copy = Editor.SelectedTemplateId;
        await ClickAsync(window, control => control is ToggleSwitch { DataContext: SummaryCustomTemplateSection { Name: "overview" } });
        // Turning the overview section off is saved at once as Enabled false on the copy.
        await WaitUntil(() => Saved(copy)?.Sections.First(section => section.Name == "overview").Enabled == false);

        // Another template is selected first, so the click on the copy in the list really switches
        // the selection back.
        await ClickAsync(window, control => control is TextBlock { Text: "Daily stand-up" });
        await WaitUntil(() => Editor.SelectedTemplate?.Title == "Daily stand-up");
        await ClickAsync(window, control => control is TextBlock { Text: var text } && text == copyName);
        await WaitUntil(() => Editor.SelectedTemplateId == copy && Editor.IsCustomTemplate);
        await ClickAsync(window, control => control is Button button && button.Command == Editor.DeleteTemplateCommand);
        // Saved returning null means the backend no longer holds the copy.
        await WaitUntil(() => Editor.Templates.Count == 0 && Saved(copy) == null);
        window.Close();
    }

    // The editor opened from the review page's summary popup: the editor opens with its Apply footer, and the applied
    // template becomes the popup's template, also after the editor was closed once without applying.
    [AvaloniaFact]
    public async Task EditorOpenedFromTheSummaryPopupAppliesTheTemplate()
    {
        await SignInToLobbyAsync();
        var id = await CreateTemplateAsync("Sales call");
        // The popup view model is built directly. The editor manager is passed last, so its
        // ShowTemplateEditorCommand opens the same editor that Editor reads.
        var summary = new PopupSummarySettingViewModel(Overlay.PopupSummarySettingViewManager, "Weekly", new AvaloniaList<SpeakerModel>(), 0,
            null!, Api, Overlay.ErrorViewManager, Get<AlbeMex.Utils.IProcessHelper>(), Get<ILocalStorageService>(),
            Get<INavigationManager>(), Get<AppConfigModel>().SummaryLanguageOptions, Overlay.PopupTemplateEditorViewManager);

        // The popup's template list must finish loading before the editor is opened from it.
        await WaitUntil(() => summary.IsSummaryTemplatesLoaded);
        summary.ShowTemplateEditorCommand();
        Overlay.PopupTemplateEditorViewManager.ClickCloseCommand();
        // The editor is opened, closed without applying, then opened again; Apply must still work
        // on the second opening.
        summary.ShowTemplateEditorCommand();
        Assert.True(Editor.IsFooterVisible);
        await WaitUntil(() => Editor.SelectedTemplate?.Title == "Sales call");
        Editor.ApplyTemplateCommand.Execute(null);

        // Apply closes the editor, leaving no editor view model.
        Assert.Null(Editor);
        Assert.Equal("Sales call", summary.SelectedTemplate.DisplayName);
        Assert.Equal(id, summary.SelectedTemplate.SummaryCustomTemplateId);
    }

    // Quota check: with every template slot used, creating or copying shows the upgrade warning and creates nothing.
    [AvaloniaFact]
    public async Task CreatingOrCopyingBeyondTheQuotaShowsTheUpgradeWarning()
    {
        await SignInToLobbyAsync();
        // Five templates fill the quota of five that the editor reports.
        for (var i = 0; i < 5; i++) await CreateTemplateAsync($"Template {i}");
        Overlay.PopupTemplateEditorViewManager.Show(null);
        await WaitUntil(() => Editor.TotalQuota == 5 && Editor.SelectedTemplate != null);

        // With no free slot, Add shows the common warning instead of creating a template.
        Editor.AddTemplateCommand.Execute(null);
        await WaitUntil(() => Overlay.PopupCommonWarningViewManager.ViewModel != null);
        // The warning is hosted in a window only so that its texts can be read.
        var warning = Host(Overlay.PopupCommonWarningViewManager.ViewModel!);
        Assert.Subset(Texts(warning), new HashSet<string> { Resources.PopupSummaryTemplateLimitTitle, Resources.CommonUpgradeNow });
        warning.Close();
        Overlay.PopupCommonWarningViewManager.Dismiss();

        Editor.CopyTemplateCommand.Execute(null);
        await WaitUntil(() => Overlay.PopupCommonWarningViewManager.ViewModel != null);
        Overlay.PopupCommonWarningViewManager.Dismiss();
        // Neither attempt reached the backend: it still holds exactly five templates.
        Assert.Equal(5, (await Api.GetSummaryCustomTemplatesAsync()).Count());
        Overlay.PopupTemplateEditorViewManager.ClickCloseCommand();
    }

    // An empty title is not saved: on leaving the box the saved title comes back.
    [AvaloniaFact]
    public async Task AnEmptyTitleRevertsToTheSavedTitle()
    {
        await SignInToLobbyAsync();
        var id = await CreateTemplateAsync("Weekly sync");
        Overlay.PopupTemplateEditorViewManager.Show(id);
        await WaitUntil(() => Editor.SelectedTemplate?.Title == "Weekly sync");

        Editor.SelectedTemplate!.Title = "";
        // The blur handler is awaited directly, so the revert can be asserted without polling.
        await Editor.OnTitleBoxBlur();

        Assert.Equal("Weekly sync", Editor.SelectedTemplate.Title);
        Assert.Equal("Weekly sync", Saved(id)!.Name);
        Overlay.PopupTemplateEditorViewManager.ClickCloseCommand();
    }

    // Dragging a section by its handle onto another moves it there and saves the order; the meeting concept stays first.
    [AvaloniaFact]
    public async Task DraggingASectionSavesTheNewOrder()
    {
        await SignInToLobbyAsync();
        // The template holds the meeting concept and the blocks First, Second and Third.
        var id = await CreateTemplateAsync("Weekly sync", "First", "Second", "Third");
        Overlay.PopupTemplateEditorViewManager.Show(id);
        var window = Host(Editor);
        List<TextBlock> Handles()
        {
            window.UpdateLayout();
            // Only visible "≡" handles are counted, and the meeting concept shows none, so three
            // handles stand for the three blocks.
            return window.GetVisualDescendants().OfType<TextBlock>().Where(block => block.Text == "≡" && block.IsEffectivelyVisible).ToList();
        }

        await WaitUntil(() => Handles().Count == 3);

        var handles = Handles();
        // A point 5,5 inside a handle, translated into window coordinates, is where the drag
        // grabs; the third block is dropped onto the first.
        var from = handles[2].TranslatePoint(new Point(5, 5), window)!.Value;
        var to = handles[0].TranslatePoint(new Point(5, 5), window)!.Value;
        window.MouseDown(from, MouseButton.Left);
        window.MouseMove(to);
        window.MouseUp(to, MouseButton.Left);

        string[] order = ["meeting_concept", "Third", "First", "Second"];
        // Custom blocks are told apart by title and other sections by name, so the expected order
        // reads meeting_concept, Third, First, Second.
        await WaitUntil(() => Saved(id)?.Sections.Take(4).Select(section => section.Name == "custom_sections" ? section.Title : section.Name).SequenceEqual(order) == true);
        // Skip(1) drops the concept section, which keeps the first place.
        Assert.Equal(order[1..], Editor.VisibleSections.Skip(1).Select(section => section.Title));
        window.Close();
    }

    private async Task<PageLobbyViewModel> SignInToLobbyAsync()
    {
        backend.Post("/test/reset");
        Overlay.ClearAll();
        await SignInAsync();
        // The cast assumes SignInAsync ends with the lobby as the current page.
        return (PageLobbyViewModel)Get<INavigationManager>().CurrentPage.ViewModel!;
    }

    private static async Task<int> CreateTemplateAsync(string name, params string[] blocks)
    {
        // Every created template starts with the meeting concept section. Each given block becomes
        // a custom_sections entry with empty content.
        var sections = new List<SummaryCustomTemplateSection> { new() { Name = "meeting_concept", Title = Resources.TemplatesConceptLabel, Enabled = true } };
        sections.AddRange(blocks.Select(block => new SummaryCustomTemplateSection { Name = "custom_sections", Title = block, Content = "" }));
        var created = await Api.CreateSummaryCustomTemplateAsync(new CreateSummaryCustomTemplateRequestModel { CustomTemplateName = name, Sections = sections });
        // Throws if the backend returns no id.
        return created.Id!.Value;
    }

    // What the backend holds (fetched off the UI thread, so that the tests' conditions can ask for it).
    private static SummaryCustomTemplateModel? Saved(int id) => Task.Run(() => Api.GetSummaryCustomTemplatesAsync(
        new SummaryCustomTemplatesRequestModel { IsIncludedFavorite = true })).Result.FirstOrDefault(template => template.Id == id);

    // A view model as MainWindow hosts it: as content, its view found by the App's ViewLocator.
    private static Window Host(object viewModel)
    {
        // A full-size window, so the editor's controls get real bounds and can be hit by mouse
        // input.
        var window = new Window { Width = 1440, Height = 900, Content = viewModel };
        window.Show();
        // Laying out at once lets callers read the visual tree straight away.
        window.UpdateLayout();
        return window;
    }

    // A mouse click on the middle of the first visible control that matches, once there is one.
    private static async Task ClickAsync(Window window, Func<Control, bool> match)
    {
        Control? Find()
        {
            window.UpdateLayout();
            // Layout is re-run on every search, so controls added since the last pass are found.
            return window.GetVisualDescendants().OfType<Control>().FirstOrDefault(control => control.IsEffectivelyVisible && match(control));
        }

        await WaitUntil(() => Find() != null);
        // Searched again after the wait, because the tree can have changed between polls.
        var control = Find()!;
        // For a control 200 by 40 the click lands at 100,20 in its own coordinates, translated
        // into the window.
        var middle = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(middle, MouseButton.Left);
        window.MouseUp(middle, MouseButton.Left);
    }

    private static HashSet<string> Texts(Window window)
    {
        window.UpdateLayout();
        // A null Text counts as an empty string, and repeated texts collapse into one entry.
        return window.GetVisualDescendants().OfType<TextBlock>().Select(block => block.Text ?? "").ToHashSet();
    }

    private static List<TextBox> TextBoxes(Window window)
    {
        window.UpdateLayout();
        // Read-only boxes are left out, so the indices used by the tests count editable boxes
        // only.
        return window.GetVisualDescendants().OfType<TextBox>().Where(box => !box.IsReadOnly).ToList();
    }

    // Types into the box as a user does (focus, replace the text), then leaves it (the focus moves to the close button).
    private static async Task TypeAsync(Window window, TextBox box, string text)
    {
        box.Focus();
        // Selecting everything first makes the typed text replace the old value instead of being
        // added to it.
        box.SelectAll();
        window.KeyTextInput(text);
        Assert.Equal(text, box.Text);
        // Moving focus to the first button makes the box lose focus, which fires its save-on-leave
        // handling.
        window.GetVisualDescendants().OfType<Button>().First().Focus();
        // The short delay gives that handling time to start. Callers still poll the backend for
        // the result.
        await Task.Delay(100);
    }
}
