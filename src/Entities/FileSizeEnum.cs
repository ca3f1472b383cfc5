namespace BrateLin.Entities
{
    /// <summary>
    /// Части файла книги, вес которых считает анализ
    /// </summary>
    public enum FileSizeEnum
    {
        /// <summary>
        /// Members count from zero in declaration order, so reordering changes their values.
        /// </summary>
        PictureSize,
        ChartsSize,
        StylesSize,
        ThemesSize,
        WorkbookMetadataSize,
        CalcChainSize,
        SharedStringsSize,
        CellMetadataSize,
        VBASize
    }
}
