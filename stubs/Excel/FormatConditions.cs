// Stand-in for Excel's conditional formats (FormatConditions, FormatCondition, Interior): kept per sheet in memory,
// in priority order; a range sees the rules whose AppliesTo intersects it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class Interior
    {
        /// <summary>OLE colour (R + G·256 + B·65536), read back as a double as Excel does.</summary>
        public dynamic Color { get; set; }
    }

    public class FormatCondition
    {
        private readonly Worksheet _sheet;
        internal FormatCondition(Worksheet sheet, Range appliesTo, XlFormatConditionType type, object formula1)
        {
            _sheet = sheet;
            AppliesTo = appliesTo;
            Type = (int)type;
            Formula1 = "=" + Convert.ToString(formula1, System.Globalization.CultureInfo.InvariantCulture).TrimStart('=');
        }

        public int Type { get; }
        public string Formula1 { get; }
        /// <summary>Rules added through the object model stop the following ones, as in Excel.</summary>
        public bool StopIfTrue { get; set; } = true;
        public Range AppliesTo { get; }
        public Interior Interior { get; } = new Interior();

        public void SetFirstPriority()
        {
            _sheet.FormatRules.Remove(this);
            _sheet.FormatRules.Insert(0, this);
        }

        public void Delete() => _sheet.FormatRules.Remove(this);
    }

    public class FormatConditions : IEnumerable
    {
        private readonly Range _range;
        internal FormatConditions(Range range) { _range = range; }

        private List<FormatCondition> Items =>
            _range.Worksheet.FormatRules.Where(f => f.AppliesTo.AreaList.Any(a => _range.AreaList.Any(a.Intersects))).ToList();

        public int Count => Items.Count;

        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public dynamic this[object Index] => Items[Convert.ToInt32(Index) - 1];

        public dynamic Add(XlFormatConditionType Type, object Operator = null, object Formula1 = null, object Formula2 = null)
        {
            var rule = new FormatCondition(_range.Worksheet, _range, Type, Formula1);
            _range.Worksheet.FormatRules.Add(rule);
            return rule;
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }
}
