/*
 * Decides whether one template row shows its delete button. It returns true only for a
 * non-favorite template whose position among the list's non-favorite templates is at or past a
 * given index. values[0] gives the template directly, or an integer Id to look up in the list from
 * values[1]. values[2] gives the index as anything whose text parses as an int. Any missing,
 * mistyped or unparsable input yields false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;
using AlbeMex.Models.ResponseModels;

namespace AlbeMex.Converters.Pages.Lobby {
    /// <summary>
    /// MultiBinding 转换器：即将轮换的非收藏模板 UI 列表中应为删除按钮显示
    /// values[0]: Template（优先）或 Id（数字）
    /// values[1]: Templates（ObservableCollection / IEnumerable）
    /// values[2]: 索引（int 或可 ToString 的数）
    /// </summary>
    public class TemplateOverQuotaConverter : IMultiValueConverter {
        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture) {
            if (values == null || values.Count < 3) {
                return false;
            }

            if (values[1] is not IList<SummaryCustomTemplateUiModel> list) {
                return false;
            }

            if (values[2] == null) {
                return false;
            }

            if (!int.TryParse(values[2].ToString(), out int index)) {
                return false;
            }

            SummaryCustomTemplateUiModel template = null;
            if (values[0] is SummaryCustomTemplateUiModel t) {
                template = t;
            } else if (values[0] is int id) {
                template = list.FirstOrDefault(x => x.Id == id);
            }

            if (template == null) {
                return false;
            }

            if (template.IsFavorite) {
                return false;
            }

            // IndexOf relies on the template's equality, so a template given directly must be
            // found in this list to count.
            int nonFavIndex = list.Where(x => !x.IsFavorite).ToList().IndexOf(template);
            if (nonFavIndex < 0) {
                return false;
            }

            // Example: non-favorites A, B, C with index 1 give false for A and true for B and C.
            return nonFavIndex >= index;
        }
    }
}
