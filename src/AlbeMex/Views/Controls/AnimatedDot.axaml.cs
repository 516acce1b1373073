/*
 * Declares a user control with two styled properties: Size, defaulting to 16, and Color, typed as
 * object. Color defaults to the theme's ErrorMain value. Nothing in this class reads either
 * property.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace AlbeMex.Views.Controls;

public partial class AnimatedDot : UserControl
{
    public AnimatedDot()
    {
        this.InitializeComponent();
    }
    public static readonly StyledProperty<int> SizeProperty =
        AvaloniaProperty.Register<AnimatedDot, int>(nameof(Size), 16);

    public int Size
    {
        get => GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    /// <summary>
    /// The default is read from App.AppSettings once, when this static field is first initialized,
    /// so a later theme change does not update it.
    /// </summary>
    public static readonly StyledProperty<object> ColorProperty =
        AvaloniaProperty.Register<AnimatedDot, object>(nameof(Color), App.AppSettings.ThemeColor.ErrorMain);

    public object Color
    {
        get => GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }
}
