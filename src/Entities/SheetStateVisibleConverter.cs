/*
 * Maps Open XML sheet visibility states to Russian display labels for visible, hidden and very
 * hidden sheets. Looking up a state outside these three with the indexer throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Vml;

namespace BrateLin.Entities
{
    public static class SheetStateVisibleConverter
    {
        public static readonly Dictionary<SheetStateValues, string> FormatNames = new Dictionary<SheetStateValues, string>
        {
           { SheetStateValues.Visible, "Видимый" },
           { SheetStateValues.Hidden, "Скрытый" },
           { SheetStateValues.VeryHidden, "Очень скрытый" }
        };
    }
}
