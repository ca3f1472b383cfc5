/*
 * Collects size figures for the parts of a spreadsheet package, one SizeObject per FileSizeEnum
 * category plus a separate OtherSize. FinalSize sums the category sizes on every read.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;

namespace BrateLin.Entities 
{
    // Class for FileSizeStats
    public class FileSizeStats
    {
        public float OtherSize = 0;
        /// <summary>
        /// Starts with nine entries, one per category, so callers can index any of these keys
        /// without adding it first.
        /// </summary>
        public Dictionary<FileSizeEnum,SizeObject> sizeDict = new Dictionary<FileSizeEnum,SizeObject>()
        {
            {FileSizeEnum.PictureSize, new SizeObject() },
            {FileSizeEnum.ChartsSize, new SizeObject() },
            {FileSizeEnum.StylesSize, new SizeObject() },
            {FileSizeEnum.ThemesSize, new SizeObject() },
            {FileSizeEnum.WorkbookMetadataSize, new SizeObject() },
            {FileSizeEnum.CalcChainSize, new SizeObject() },
            {FileSizeEnum.SharedStringsSize, new SizeObject() },
            {FileSizeEnum.CellMetadataSize, new SizeObject() },
            {FileSizeEnum.VBASize, new SizeObject() }
        };

        public FileSizeStats() { }

        public string OtherSizeReadable => FileAnalysisCalculator.SizeToReadableKbString(OtherSize);
        /// <summary>
        /// This total does not include OtherSize.
        /// </summary>
        public float FinalSize => GetSize();

        private float GetSize()
        {
            float totalSize = 0;
            foreach (var key in sizeDict.Keys)
            {
                // With categories of 100 and 250 and the rest at 0, the total is 350.
                totalSize += sizeDict[key].Size;
            }
            return totalSize;
        }
    }
}
