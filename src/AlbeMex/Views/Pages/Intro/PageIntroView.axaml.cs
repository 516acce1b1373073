/*
 * Intro page whose Next and Previous handlers move the slides control one step forward or back.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace AlbeMex.Views.Pages.Intro;

public partial class PageIntroView : UserControl
{
    public PageIntroView()
    {
        // Must run before either handler fires, so that slides is assigned.
        this.InitializeComponent();
    }

    public void Next(object source, RoutedEventArgs args)
    {
        slides.Next();
    }

    public void Previous(object source, RoutedEventArgs args)
    {
        slides.Previous();
    }

}
