/*
 * Closes the flyout shortly after any Button inside its content is clicked. When it opens, the
 * Button controls in the content's visual subtree get a click handler and are recorded in a list.
 * When it closes, those handlers are removed and the list is emptied, so each opening starts from
 * a fresh set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace AlbeMex.Controls {
    /// <summary>
    /// 继承 Flyout，内部 Button 点击后稍停顿再关闭悬浮窗。
    /// </summary>
    public class MyFlyout : Flyout {
        private readonly List<Button> _hookedButtons = new();

        protected override void OnOpened() {
            base.OnOpened();
            // Content 是当前 Flyout 里面的 UI 实例（StackPanel/Grid...）
            if (Content is not Control contentRoot) {
                // Content that is not a Control, including null, leaves every button unhooked.
                return;
            }

            // 遍历子树，找出所有 Button 并挂点击事件
            foreach (var btn in contentRoot
                                   .GetVisualDescendants()
                                   .OfType<Button>()) {
                // This stops a button from getting the same handler twice during one opening.
                if (_hookedButtons.Contains(btn)) {
                    continue;
                }

                btn.Click += OnInnerClick;
                _hookedButtons.Add(btn);
            }
        }

        protected override void OnClosed() {
            // 关闭时把之前挂过的按钮事件摘掉，防止重复挂载或内存泄漏
            foreach (var btn in _hookedButtons) {
                btn.Click -= OnInnerClick;
            }

            _hookedButtons.Clear();
            base.OnClosed();
        }

        private async void OnInnerClick(object? sender, RoutedEventArgs e) {
            await Task.Delay(40);
            // Hiding runs 40 ms after the click, not inside the click handler itself.
            Hide();
        }
    }
}
