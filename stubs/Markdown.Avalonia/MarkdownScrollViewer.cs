// Stand-in for Markdown.Avalonia (its Avalonia 11 builds are not served on NuGet): the MarkdownScrollViewer the
// review page's summary tab uses, rendering Markdown parsed by Markdig into plain Avalonia controls: CTextBlock
// paragraphs and headings (classes Heading1..Heading6) with bold, italic, code and link runs, StackPanel.List
// rows with a CTextBlock.ListMarker, Border.Blockquote quotes, Border.CodeBlock code and separators.
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using ColorTextBlock.Avalonia;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;

namespace Markdown.Avalonia
{
    public class MarkdownScrollViewer : ScrollViewer
    {
        public static readonly StyledProperty<string?> MarkdownProperty =
            AvaloniaProperty.Register<MarkdownScrollViewer, string?>(nameof(Markdown));

        // Only the "Standard" look exists here: the default styles below, which the view's own Styles override.
        public static readonly StyledProperty<string?> MarkdownStyleNameProperty =
            AvaloniaProperty.Register<MarkdownScrollViewer, string?>(nameof(MarkdownStyleName), "Standard");

        public static readonly StyledProperty<bool> SelectionEnabledProperty =
            AvaloniaProperty.Register<MarkdownScrollViewer, bool>(nameof(SelectionEnabled));

        private static readonly FontFamily Monospace = new("monospace");

        public MarkdownScrollViewer()
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            for (var level = 1; level <= 6; level++)
                Styles.Add(new Style(x => x.OfType<CTextBlock>().Class("Heading" + level))
                {
                    Setters =
                    {
                        new Setter(TextBlock.FontSizeProperty, 30.0 - 3 * level),
                        new Setter(TextBlock.FontWeightProperty, FontWeight.Bold)
                    }
                });
            Styles.Add(new Style(x => x.OfType<Border>().Class("Blockquote"))
            {
                Setters =
                {
                    new Setter(Border.BorderThicknessProperty, new Thickness(4, 0, 0, 0)),
                    new Setter(Border.BorderBrushProperty, Brushes.LightGray),
                    new Setter(Border.PaddingProperty, new Thickness(12, 0, 0, 0))
                }
            });
        }

        public string? Markdown
        {
            get => GetValue(MarkdownProperty);
            set => SetValue(MarkdownProperty, value);
        }

        public string? MarkdownStyleName
        {
            get => GetValue(MarkdownStyleNameProperty);
            set => SetValue(MarkdownStyleNameProperty, value);
        }

        public bool SelectionEnabled
        {
            get => GetValue(SelectionEnabledProperty);
            set => SetValue(SelectionEnabledProperty, value);
        }

        protected override Type StyleKeyOverride => typeof(ScrollViewer);

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == MarkdownProperty || change.Property == SelectionEnabledProperty)
            {
                var document = new StackPanel();
                // Markdig's default pipeline parses only CommonMark, so pipe tables arrive as
                // plain paragraphs here, unlike Markdown.Avalonia, which renders them as tables.
                foreach (var block in Markdig.Markdown.Parse(Markdown ?? ""))
                    AddBlock(document.Children, block);
                Content = document;
            }
        }

        private void AddBlock(Controls target, Block block)
        {
            switch (block)
            {
                case HeadingBlock heading:
                    target.Add(NewText(heading.Inline, "Heading" + heading.Level));
                    break;
                case ParagraphBlock paragraph:
                    target.Add(NewText(paragraph.Inline));
                    break;
                case ListBlock list:
                    var items = new StackPanel { Classes = { "List" } };
                    var number = int.TryParse(list.OrderedStart, out var start) ? start : 1;
                    foreach (var item in list)
                    {
                        var marker = NewText(null, "ListMarker");
                        marker.Text = list.IsOrdered ? $"{number++}{list.OrderedDelimiter}" : "•";
                        var row = new DockPanel { Children = { marker } };
                        DockPanel.SetDock(marker, Dock.Left);
                        row.Children.Add(NewPanel((ContainerBlock)item));
                        items.Children.Add(row);
                    }
                    target.Add(items);
                    break;
                case QuoteBlock quote:
                    target.Add(new Border { Classes = { "Blockquote" }, Child = NewPanel(quote) });
                    break;
                case CodeBlock code:
                    var text = NewText(null);
                    text.Text = code.Lines.ToString();
                    text.FontFamily = Monospace;
                    target.Add(new Border
                    {
                        Classes = { "CodeBlock" },
                        Background = Brushes.WhiteSmoke,
                        Padding = new Thickness(8),
                        Child = text
                    });
                    break;
                case ThematicBreakBlock:
                    target.Add(new Separator());
                    break;
                case ContainerBlock container:
                    foreach (var child in container) AddBlock(target, child);
                    break;
                case LeafBlock leaf:
                    var raw = NewText(null);
                    raw.Text = leaf.Lines.ToString();
                    target.Add(raw);
                    break;
            }
        }

        private StackPanel NewPanel(ContainerBlock container)
        {
            var panel = new StackPanel();
            foreach (var child in container) AddBlock(panel.Children, child);
            return panel;
        }

        private CTextBlock NewText(ContainerInline? inlines, string? className = null)
        {
            var text = new CTextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Top,
                IsHitTestVisible = SelectionEnabled
            };
            if (className != null) text.Classes.Add(className);
            if (inlines != null)
            {
                text.Inlines = [];
                AddInlines(text.Inlines, inlines);
            }
            return text;
        }

        private static void AddInlines(InlineCollection target, ContainerInline container)
        {
            foreach (var inline in container)
            {
                switch (inline)
                {
                    case LiteralInline literal:
                        target.Add(new Run(literal.Content.ToString()));
                        break;
                    case EmphasisInline emphasis:
                        Span span = emphasis.DelimiterCount >= 2 ? new Bold() : new Italic();
                        AddInlines(span.Inlines, emphasis);
                        target.Add(span);
                        break;
                    case CodeInline code:
                        target.Add(new Run(code.Content) { FontFamily = Monospace });
                        break;
                    case LineBreakInline lineBreak:
                        target.Add(lineBreak.IsHard ? new LineBreak() : new Run(" "));
                        break;
                    // Links and images both become underlined text with no click handling, whereas
                    // Markdown.Avalonia shows images and makes links clickable.
                    case LinkInline link:
                        var underline = new Underline();
                        AddInlines(underline.Inlines, link);
                        target.Add(underline);
                        break;
                    case ContainerInline other:
                        AddInlines(target, other);
                        break;
                    case AutolinkInline autolink:
                        target.Add(new Underline { Inlines = { new Run(autolink.Url) } });
                        break;
                    case HtmlEntityInline entity:
                        target.Add(new Run(entity.Transcoded.ToString()));
                        break;
                    case HtmlInline html:
                        target.Add(new Run(html.Tag));
                        break;
                }
            }
        }
    }
}

namespace Markdown.Avalonia.Full
{
    public class MarkdownScrollViewer : global::Markdown.Avalonia.MarkdownScrollViewer;
}

namespace ColorTextBlock.Avalonia
{
    using global::Avalonia.Controls;
    using global::Avalonia.LogicalTree;
    using global::Avalonia.Styling;

    /// <summary>The text block the rendered Markdown is made of, styled by views as ctxt|CTextBlock; it wears the
    /// theme's SelectableTextBlock look.</summary>
    public class CTextBlock : SelectableTextBlock
    {
        protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e)
        {
            Theme ??= this.FindResource(typeof(SelectableTextBlock)) as ControlTheme;
            base.OnAttachedToLogicalTree(e);
        }
    }
}
