/*
 * Registers the value converters and code-built templates for the template editor view in its own
 * resources before the markup loads. It also builds the "my templates" list items in code. Each
 * item is a button whose text, colour and tag are bound both to the item and to the view model of
 * the enclosing ListBox. A click is routed to the view's own view model.
 */
using AlbeMex.ViewModels.Overlays;
using AlbeMex.Converters.Overlays.PopupTemplateEditorView;
using AlbeMex.Converters.Pages.Lobby;
using AlbeMex.Models;
using AlbeMex.Models.ResponseModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.VisualTree;

namespace AlbeMex.Views.Overlays;

/// <summary>
/// 模板编辑器视图。
/// 
/// 段落支持拖拽排序（通过 TranslateTransform 移动各项）。
/// </summary>
public partial class PopupTemplateEditorView : UserControl
{
    public PopupTemplateEditorView()
    {
        // Runs before InitializeComponent so the converters and templates are already in Resources
        // when the markup is loaded and its lookups resolve.
        AddTemplateListResources();
        InitializeComponent();
    }

    #region 拖拽管理类

    /// <summary>
    /// 单个项的拖拽信息
    /// </summary>
    private class ItemDragInfo
    {
        public Control Container { get; set; } = null!;
        public int Index { get; set; }
        public Rect Bounds { get; set; }
        public SummaryCustomTemplateSection Section { get; set; } = null!;
        public TranslateTransform Transform { get; set; } = null!;
    }

    #endregion

    #region 模板列表资源与模板

    /// <summary>
    /// 注册转换器资源以及"我的模板"列表所用的模板。
    /// </summary>
    private void AddTemplateListResources()
    {
        Resources["TemplateSelectedToColorConverter"] = new TemplateSelectedToColorConverter();
        Resources["TemplateOverQuotaConverter"] = new TemplateOverQuotaConverter();
        Resources["SectionTitleMultiConverter"] = new SectionTitleMultiConverter();
        Resources["SectionContentMultiConverter"] = new SectionContentMultiConverter();
        Resources["SectionWatermarkConverter"] = new SectionWatermarkConverter();
        Resources["SectionDragVisibilityConverter"] = new SectionDragVisibilityConverter();
        Resources["SectionActionVisibilityConverter"] = new SectionActionVisibilityConverter();
        Resources["TemplateActionVisibilityConverter"] = new TemplateActionVisibilityConverter();
        Resources["TransparentPanelTemplate"] = CreateTransparentPanelTemplate();
        Resources["MyTemplateItemTemplate"] = CreateMyTemplateItemTemplate();
    }

    /// <summary>
    /// 背景为透明白色的面板模板。
    /// </summary>
    private static FuncTemplate<Panel?> CreateTransparentPanelTemplate()
    {
        return new FuncTemplate<Panel?>(() =>
        {
            var panel = new Panel();
            // The ARGB value has zero alpha, so the panel is see-through but has a non-null
            // background. Template priority lets a local value on the panel override it.
            panel.SetValue(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);
            return panel;
        });
    }

    /// <summary>
    /// 绑定到所在 ListBox 的视图模型（PopupTemplateEditorViewModel）上的属性。
    /// </summary>
    private static Binding ListBoxViewModelBinding(string path)
    {
        // Climbs to the nearest ListBox ancestor and reads the path from its DataContext. The
        // empty-string fallback applies while that path cannot be resolved, for example before the
        // item is attached under a ListBox.
        return new Binding("DataContext." + path)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ListBox) },
            FallbackValue = "",
        };
    }

    /// <summary>
    /// "我的模板"列表项：点击后打开该模板，超出配额与选中状态通过转换器体现。
    /// </summary>
    private FuncDataTemplate<object> CreateMyTemplateItemTemplate()
    {
        // Both template arguments are ignored. Each call builds a fresh button whose DataContext
        // is the list item.
        return new FuncDataTemplate<object>((_, _) =>
        {
            var button = new Button
            {
                Height = 40,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
            };
            button.Classes.Add("pure");
            // Uses this view's DataContext, not the item's. If the item is not a
            // SummaryCustomTemplateUiModel, id 0 is sent.
            button.Click += (_, _) => (DataContext as PopupTemplateEditorViewModel)?.OnClickMyTemplateItem((button.DataContext as SummaryCustomTemplateUiModel)?.Id ?? 0);
            // The converter receives the item itself, the full template list and the total quota.
            // Its result is stored in Tag.
            button.Bind(Button.TagProperty, new MultiBinding
            {
                Converter = this.FindResource("TemplateOverQuotaConverter") as IMultiValueConverter,
                Bindings =
                {
                    new Binding(),
                    ListBoxViewModelBinding(nameof(PopupTemplateEditorViewModel.Templates)),
                    ListBoxViewModelBinding(nameof(PopupTemplateEditorViewModel.TotalQuota)),
                },
            });

            var text = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.NoWrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            text.Classes.Add("body2");
            // Bound through a resource observable, so the weight follows later changes to the
            // BoldWeight resource.
            text.Bind(TextBlock.FontWeightProperty, text.GetResourceObservable("BoldWeight"));
            text.Bind(TextBlock.TextProperty, new Binding("Name"));
            // The colour is decided from the selected template type, the selected id, this item's
            // id and the constant Custom type.
            text.Bind(TextBlock.ForegroundProperty, new MultiBinding
            {
                Converter = this.FindResource("TemplateSelectedToColorConverter") as IMultiValueConverter,
                Bindings =
                {
                    ListBoxViewModelBinding("SelectedTemplateType"),
                    ListBoxViewModelBinding(nameof(PopupTemplateEditorViewModel.SelectedTemplateId)),
                    new Binding("Id"),
                    new Binding { Source = TemplateType.Custom },
                },
            });

            button.Content = text;
            return button;
        });
    }

    #endregion
}
