using Avalonia.ReactiveUI;
using AlbeMex.ViewModels.Pages.Record;

namespace AlbeMex.Views.Pages.Record;

public partial class PageRecordMirrorView : ReactiveUserControl<PageRecordViewModel>;
