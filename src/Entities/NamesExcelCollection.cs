using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Excel;

namespace BrateLin.Entities
{
    /// <summary>
    /// Имена книги листа и поиск по тому, на что они ссылаются
    /// </summary>
    public class NamesExcelCollection
    {
        private static readonly Regex BookReference = new Regex(@"\[([^\[\]]+)\][^!]*!");
        private readonly Workbook _workbook;

        public NamesExcelCollection(dynamic worksheet)
        {
            _workbook = worksheet.Parent;
        }

        /// <summary>
        /// Имена, ссылка которых совпадает с шаблоном. Ссылка в другую книгу ('[Книга.xlsx]Лист'!A1)
        /// проверяется и в виде "Книга.xlsx!"
        /// </summary>
        public IEnumerable<KeyValuePair<Name, string>> Search(string pattern)
        {
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);
            foreach (Name name in _workbook.Names)
            {
                string refersTo = name.RefersTo?.ToString() ?? string.Empty;
                var candidates = new[] { refersTo }.Concat(BookReference.Matches(refersTo).Cast<Match>().Select(m => m.Groups[1].Value + "!"));
                if (candidates.Any(regex.IsMatch))
                    yield return new KeyValuePair<Name, string>(name, refersTo);
            }
        }
    }
}
