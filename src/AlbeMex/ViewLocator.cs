/*
 * Builds a view for any ViewModelBase by replacing every "ViewModel" in its full type name, so
 * AlbeMex.ViewModels.MainWindowViewModel becomes AlbeMex.Views.MainWindowView. A name with no
 * matching type yields a "Not Found" text block.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using AlbeMex.ViewModels;
using System;

namespace AlbeMex;

public class ViewLocator : IDataTemplate
{
    public Control Build(object data)
    {
        var name = data.GetType().FullName!.Replace("ViewModel", "View");
        var type = Type.GetType(name);

        if (type != null) return (Control)Activator.CreateInstance(type)!;

        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object data)
    {
        return data is ViewModelBase;
    }
}
