/*
 * Builds, in code, the row controls for a list of upload results: a success row with a pass icon
 * and the file name, and a failure row with an error icon and the error message beneath it. Both
 * rows get their text from bindings on the data context they inherit, so each row must be placed
 * where that context has FilePath and, for failures, ErrorMessage. Brushes and the file-name
 * converter are looked up from resources reachable from this view, and the icons come from
 * packaged assets through LoadImage.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using System;
using static Avalonia.Animation.CrossFade;

namespace AlbeMex.Views.Overlays
{
    public partial class PopupUploadAudioFilesView : UserControl
    {
        private Control BuildUploadedFileItem()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 6, 0, 6),
                ColumnDefinitions = new ColumnDefinitions("32,12,*")
            };

            var icon = new Image
            {
                Width = 32,
                Height = 32,
                Source = LoadImage("avares://AlbeMex/Assets/Images/icon_pass.png")
            };
            Grid.SetColumn(icon, 0);
            grid.Children.Add(icon);

            var fileName = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(fileName, 2);
            fileName.Classes.Add("body2");
            // If the resource is missing or is not a brush, the cast yields null and the text
            // keeps its default foreground.
            fileName.Foreground = this.FindResource("GrayDarkTwo") as IBrush;
            fileName.Bind(TextBlock.TextProperty, new Binding("FilePath")
            {
                Converter = this.FindResource("FileNameWithExtensionConverter") as IValueConverter
            });
            fileName.TextWrapping = TextWrapping.Wrap;
            grid.Children.Add(fileName);

            return grid;
        }

        private Control BuildFailedFileItem()
        {
            var panel = new StackPanel();

            var fileGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("32,12,*")
            };

            var icon = new Image
            {
                Width = 32,
                Height = 32,
                Source = LoadImage("avares://AlbeMex/Assets/Images/icon_error.png")
            };
            Grid.SetColumn(icon, 0);
            fileGrid.Children.Add(icon);

            var fileName = new TextBlock();
            Grid.SetColumn(fileName, 2);
            fileName.Classes.Add("body2");
            fileName.VerticalAlignment = VerticalAlignment.Center;
            fileName.Foreground = this.FindResource("GrayDarkTwo") as IBrush;
            fileName.Bind(TextBlock.TextProperty, new Binding("FilePath")
            {
                Converter = this.FindResource("FileNameWithExtensionConverter") as IValueConverter
            });
            fileName.TextWrapping = TextWrapping.Wrap;
            fileGrid.Children.Add(fileName);

            panel.Children.Add(fileGrid);

            // This grid repeats the file row's columns and leaves column 0 empty, so the error
            // text lines up under the file name rather than under the icon.
            var errorGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("32,12,*")
            };

            var errorText = new TextBlock();
            Grid.SetColumn(errorText, 2);
            errorText.Classes.Add("body2");
            errorText.Foreground = this.FindResource("ErrorMain") as IBrush;
            errorText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
            errorText.TextWrapping = TextWrapping.Wrap;
            errorGrid.Children.Add(errorText);

            panel.Children.Add(errorGrid);

            return panel;
        }

        private static IImage LoadImage(string uri)
        {
            // Each call decodes a new bitmap from the asset stream, so every row gets its own
            // image instance.
            return new Bitmap(AssetLoader.Open(new Uri(uri)));
        }
    }
}
