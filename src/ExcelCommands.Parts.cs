/*
 * Holds three parts of ExcelCommands: a command that clears fill marks, a progress window run on
 * its own STA thread, and the influence-tree flow. In that flow, BuildInfluenceTree parses a cell
 * formula into a FormulaNode tree and has CalculationManager fill in values. ShowInfluenceForm
 * then either refreshes the window already open for that cell or opens a new one. progressForm and
 * progressThread are class-level state used across calls.
 */
using System.Threading;
using System.Threading.Tasks;
using BrateLin.Entities;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Fill;
using BrateLin.Forms;
using BrateLin.Managers;
using BrateLin.Support;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;

namespace BrateLin
{
    public static partial class ExcelCommands
    {
        /// <summary>
        /// Снимает пометки заливки (формулы остаются)
        /// </summary>
        [ExcelCommand]
        public static void CallShortCutFillMacroOff()
        {
            FillMacroManager.Instance.DeleteAllFillings();
        }

        /// <summary>
        /// Показывает форму ожидания в отдельном потоке со своим циклом сообщений
        /// </summary>
        private static void ShowProgressFormInternal(CancellationTokenSource cts)
        {
            // Only one progress window exists at a time: while a live form exists the call does
            // nothing, and the token source passed in is ignored.
            if (progressForm != null && !progressForm.IsDisposed)
                return;

            var form = new ProgressForm(cts);
            progressForm = form;
            ProgressReporter.Form = form;
            // Application.Run gives the form its own message loop on this thread, so it keeps
            // repainting while the Excel thread is busy. IsBackground keeps the thread from
            // holding the process open, and Windows Forms needs the STA apartment.
            progressThread = new Thread(() => System.Windows.Forms.Application.Run(form)) { IsBackground = true };
            progressThread.SetApartmentState(ApartmentState.STA);
            progressThread.Start();
        }

        /// <summary>
        /// Дерево частей формулы ячейки: корень - сама ячейка, значения и расположения частей из Excel,
        /// имена функций по-русски, если так настроено. Возвращает дерево и текст формулы для окна
        /// </summary>
        internal static async Task<(FormulaNode root, string formulaText)> BuildInfluenceTree(Application app, Range cell)
        {
            // The root spans the whole formula text: StartIndex 0 and Length formula.Length, e.g.
            // 8 for "=SUM(A1)".
            string formula = cell.Formula;
            Workbook workbook = cell.Worksheet.Parent;
            Location rootLocation = Location.From(cell, workbook);
            var root = new FormulaNode
            {
                ShortName = cell.Address,
                FullName = formula,
                RootFormulaText = formula,
                Location = rootLocation,
                Type = "CellLink",
                Depth = 0,
                StartIndex = 0,
                Length = formula.Length
            };

            // The parser gets the cell's workbook and sheet names. A null result leaves the root
            // with no children, but the tree is still calculated and returned.
            var parsed = new Parser(workbook.Name, cell.Worksheet.Name).Parse(formula);
            if (parsed != null)
            {
                parsed.Parent = root;
                root.Children.Add(parsed);
            }

            // The passed app replaces the shared CalculationManager.ExApp before calculation,
            // which affects every other user of that field.
            CalculationManager.ExApp = app;
            try
            {
                await CalculationManager.CalculateTreeArgs(root);
            }
            finally
            {
                // Runs in finally so the calculation mode is put back even when CalculateTreeArgs
                // throws.
                CalculationManager.RestoreCalculationMode();
            }

            // Translation happens after calculation, so values come from the original formula;
            // only the node names and the display text change. 1033 is the English (US) locale id,
            // passed as the source language.
            if (SettingsManager.LocalFormulaLanguageSet)
            {
                FormulasTranslator.TranslateTree(root);
                formula = FormulasTranslator.TranslateMainFormulaToRussian(formula, 1033);
            }
            return (root, formula);
        }

        /// <summary>
        /// Окно "Влияющие" с деревом ячейки: уже открытое для неё обновляется, иначе открывается новое
        /// </summary>
        private static void ShowInfluenceForm(Application app, FormulaNode root, string formulaText)
        {
            // The active workbook's name serves as both workbook and owner key. A window is reused
            // only if it was registered under the workbook active now and has the same root
            // location.
            string workbookName = app.ActiveWorkbook.Name;
            var existingForm = FormManager.GetOpenedInfluenceForm(workbookName, root.Location, workbookName);
            if (existingForm != null)
            {
                existingForm.SetNewRootTree(root);
                existingForm.SetRichTextBoxText(formulaText);
                existingForm.Activate();
                return;
            }

            var form = new InfluenceFormulaForm(app, root.Location, root);
            form.SetRichTextBoxText(formulaText);
            form.Show();
        }
    }
}
