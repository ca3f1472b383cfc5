/*
 * Defines a per-cell record and the color table used to paint cells by kind. CellInfo holds a
 * cell's address, its A1 and R1C1 formulas and two copy flags. CartographicStorage builds one
 * FCData for each CellType value, with the color that GetColor reads from SettingsManager. It also
 * keeps the marker value and the visible range for its callers.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using BrateLin.Managers;

namespace BrateLin.Entities.FormatConditionsBlock.MacrosSection.CartographicPainting
{
    public struct CellInfo
    {
        public string cellAddress;
        public string Formula;
        public string FormulaR1C1;
        public bool copiedAcross;
        public bool copiedDown;

        /// <summary>
        /// An explicit parameterless struct constructor needs C# 10 or later; this one sets every
        /// field to its default.
        /// </summary>
        public CellInfo()
        {
            cellAddress = null;
            Formula = null;
            FormulaR1C1 = null;
            copiedAcross = false;
            copiedDown = false;
        }
    }
    public class CartographicStorage
    {
        public Dictionary<CellType, FCData> Storage;
        public enum CellType
        {
            EmptyCell,
            Number,
            TextLabel,
            InputCellWithDataValidation,
            FormulaCopiedAcrossAndDown,
            FormulaCopiedDown,
            FormulaCopiedAcross,
            FormulaWithoutReferences,
            FormulaReferencingAnotherWorksheet,
            FormulaReferencingAnotherWorkbook,
            UniqueFormula
        }
        public readonly int FormulaValue;
        public Range VisibleRange;

        public CartographicStorage(int FormulaVal)
        {
            // Colors are read from settings only once, here, so later changes to the settings do
            // not reach an existing storage until a new one is built.
            Storage = Enum.GetValues(typeof(CellType)).Cast<CellType>()
                .ToDictionary(type => type, type => new FCData
                {
                    SelectedColor = GetColor(type)
                });

            FormulaValue = FormulaVal;
        }

        private static System.Drawing.Color GetColor(CellType cellType)
        {
            // Each named CellType maps to its own color setting; a value outside the enum, such as
            // a cast integer, throws InvalidOperationException.
            return cellType switch
            {
                CellType.UniqueFormula => SettingsManager.UniqueFormulaColorSet,
                CellType.FormulaReferencingAnotherWorkbook => SettingsManager.FormulaRefAnotherWorkbookColorSet,
                CellType.FormulaReferencingAnotherWorksheet => SettingsManager.FormulaRefAnotherWorksheetColorSet,
                CellType.FormulaWithoutReferences => SettingsManager.FormulaWithoutRefColorSet,
                CellType.FormulaCopiedAcross => SettingsManager.FormulaCopiedAcrossColorSet,
                CellType.FormulaCopiedDown => SettingsManager.FormulaCopiedDownColorSet,
                CellType.FormulaCopiedAcrossAndDown => SettingsManager.FormulaCopiedAcrossDownColorSet,
                CellType.InputCellWithDataValidation => SettingsManager.CellDataValidationColorSet,
                CellType.TextLabel => SettingsManager.TextLabelColorSet,
                CellType.Number => SettingsManager.NumberCellColorSet,
                CellType.EmptyCell => SettingsManager.EmptyCellColorSet,
                _ => throw new InvalidOperationException()
            };
        }
    }
}
