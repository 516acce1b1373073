/*
 * Routes button clicks to commands on the TabSummaryViewModel held in DataContext, then hides
 * VersionButton's flyout, if one is set, so it closes after each action.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using AlbeMex.ViewModels.Pages.ReviewMeeting;

namespace AlbeMex.Views.Pages.ReviewMeeting;

public partial class TabSummaryView : UserControl
{
    public TabSummaryView()
    {
        InitializeComponent();
    }
    
    void CloseButtonClick(object sender, RoutedEventArgs e)
    {
        VersionButton.Flyout?.Hide();
    }

    void AddSummaryButtonClick(object sender, RoutedEventArgs e)
    {
        ((TabSummaryViewModel)DataContext!).SetSummaryCommand.Execute(null);
        
        VersionButton.Flyout?.Hide();
    }

    /// <summary>
    /// The clicked button's own DataContext, the item bound to that button, becomes the command
    /// parameter.
    /// </summary>
    void VersionOptionButtonClick(object sender, RoutedEventArgs e)
    {
        ((TabSummaryViewModel)DataContext!).ClickVersionOptionCommand.Execute((sender as Button)!.DataContext);
        
        VersionButton.Flyout?.Hide();
    }
}
