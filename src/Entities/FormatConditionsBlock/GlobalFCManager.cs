using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Axes;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.CartographicPainting;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Fill;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;

namespace BrateLin.Entities.FormatConditionsBlock
{
    /// <summary>
    /// A thread-safe Singleton class that provides a global point of access to all instances of FCFormManager.
    /// It allows any component within the application to access and interact with all FCFormManager instances.
    /// </summary>
    public sealed class GlobalFCManager
    {
        // A lock object to ensure thread-safe singleton instantiation.
        private static readonly object lockObject = new object();
        /// <summary>
        /// Every form rule is an expression rule whose Formula1 reads "=-999". A nonzero constant
        /// makes the rule apply to every cell of its range, and the value lets CheckOurFC tell
        /// these rules from other rules.
        /// </summary>
        private static readonly XlFormatConditionType _FCType = XlFormatConditionType.xlExpression;
        private static readonly int _formulaValue = -999;
        private static GlobalFCManager instance = null;

        private List<FCFormManager> _FCFormManagers = new List<FCFormManager>();


        /// <summary>
        /// A private constructor for the Singleton. 
        /// It subscribes to the workbook closing, worksheet deleting and Excel closing events.
        /// </summary>
        private GlobalFCManager()
        {
            // Runs once, from Instance, so each Excel event reaches these handlers a single time.
            ExcelInterceptor.Instance.WorkbookClosingEvent += ExcelInterceptor_WorkbookBeforeClose;
            ExcelInterceptor.Instance.WorksheetDeletingEvent +=ExcelInterceptor_WorksheetBeforeDelete;
            ExcelInterceptor.Instance.ExcelClosingEvent += ExcelInterceptor_BeforeClose;
        }


        private void ExcelInterceptor_WorksheetBeforeDelete(object sender, EventArgs e)
        {
            if (sender != null)
            {
                Microsoft.Office.Interop.Excel.Worksheet sheet = sender as Microsoft.Office.Interop.Excel.Worksheet;
                // Form ranges are matched by the sheet's workbook name, so form rules in every
                // sheet of that workbook are cancelled.
                CheckFCMAndDelete(GetWorkbookFromWorksheet(sheet)?.Name);
                // Macro cleanup gets the sheet with a null workbook and so matches per sheet.
                CheckAllMacrosBeforeClosing(sheet, null);
            }
        }

        private void ExcelInterceptor_BeforeClose(object sender, EventArgs e)
        {
            if (sender != null)
            {
                DeleteAllManagers();
            }
        }

        private void ExcelInterceptor_WorkbookBeforeClose(object sender, EventArgs e)
        {
            if (sender != null)
            {
                Microsoft.Office.Interop.Excel.Workbook workbook = sender as Microsoft.Office.Interop.Excel.Workbook;
                CheckFCMAndDelete(workbook?.Name);
                // A null sheet makes macro cleanup match by workbook.
                CheckAllMacrosBeforeClosing(null, workbook);
            }
        }


        /// <summary>
        /// Exposes the singleton instance of this class to external callers.
        /// </summary>
        public static GlobalFCManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        // Checked again under the lock so two threads that pass the first check
                        // create only one instance.
                        if (instance == null)
                        {
                            instance = new GlobalFCManager();
                        }
                    }
                }
                return instance;
            }
        }


        /// <summary>
        /// Adds a new FCFormManager to the internal collection.
        /// </summary>
        /// <param name="newManager">The new FCFormManager instance to add.</param>
        public void AddFCFormManager(FCFormManager newManager)
        {
            // Subscribed before being stored, so a manager is never in the list without its
            // handlers.
            SubscribeToFCEvents(newManager);
            _FCFormManagers.Add(newManager);
        }

        /// <summary>
        /// Subscribes to the events of a specific FCFormManager instance.
        /// </summary>
        /// <param name="manager">The FCFormManager instance.</param>
        private void SubscribeToFCEvents(FCFormManager manager)
        {
            manager.SelectedChanged += UpdateFCManager;
            manager.DeleteFCEvent += DeleteFC;
            manager.PaintRootEvent += UpdateRoots;
            manager.RemovePaintRootEvent += RemovePaintRoot;
            manager.DeleteFCManager += DeleteFCManagerEvent;
            manager.ActivateWindow += ActivateFCsAndRoot;
        }

        /// <summary>
        /// Unsubscribes from the events of a specific FCFormManager instance.
        /// </summary>
        /// <param name="manager">The FCFormManager instance.</param>
        private void UnsubscribeFromFCEvents(FCFormManager manager)
        {
            manager.SelectedChanged -= UpdateFCManager;
            manager.DeleteFCEvent -= DeleteFC;
            manager.PaintRootEvent -= UpdateRoots;
            manager.RemovePaintRootEvent -= RemovePaintRoot;
            manager.DeleteFCManager -= DeleteFCManagerEvent;
            manager.ActivateWindow -= ActivateFCsAndRoot;
        }

        #region Events Function

        /// <summary>
        /// Handles the activation of conditional formatting when a FCFormManager receives focus.
        /// Reapplies visual decorations in this context.
        /// </summary>
        private void ActivateFCsAndRoot(object sender, EventArgs e)
        {
            if (sender is FCFormManager manager)
            {
                // Body then root: the rule lifted last ends up first, so the root fill wins where
                // the two overlap.
                LiftFC(manager.BodyData, _formulaValue);
                LiftFC(manager.RootData, _formulaValue);
            }
        }

        /// <summary>
        /// Handles events to update the state of the conditional formatting manager.
        /// Updates highlighting and visual representation accordingly.
        /// </summary>
        private void UpdateFCManager(object sender, EventArgs e)
        {
            if (sender is FCFormManager manager)
            {
                // SetFC adds a new rule for the current range and color. LiftFC then puts the
                // matching rule first, so its fill shows over other rules on those cells.
                SetFC(manager.BodyData, _formulaValue);
                LiftFC(manager.BodyData, _formulaValue);
            }
        }

        /// <summary>
        /// Handles events to update root data highlighting and visual representation.
        /// </summary>
        private void UpdateRoots(object sender, EventArgs e)
        {
            if (sender is FCFormManager manager)
            {
                SetFC(manager.RootData, _formulaValue);
                LiftFC(manager.RootData, _formulaValue);
            }
        }

        /// <summary>
        /// Handles events to remove the root highlighting from conditional formatting.
        /// </summary>
        private void RemovePaintRoot(object sender, EventArgs e)
        {
            if (sender is FCFormManager manager)
            {
                CancelFC(manager.RootData, _formulaValue);
            }
        }

        /// <summary>
        /// Handles events to delete conditional formatting decorations from the current selection.
        /// </summary>
        private void DeleteFC(object sender, EventArgs e)
        {
            // Skipped when the body has no range yet, as on the first UpdateData.
            if (sender is FCFormManager manager && manager.BodyData.SelectedRange != null)
            {
                CancelFC(manager.BodyData, _formulaValue);
            }
        }

        #endregion

        #region Service Functions

        /// <summary>
        /// Checks if the provided conditional formatting rule belongs to our configuration for a specific range and formula value.
        /// </summary>
        /// <param name="formatCondition">The conditional formatting rule.</param>
        /// <param name="fCData">The conditional formatting data.</param>
        /// <param name="FormulaValue">The formula value to check against.</param>
        /// <returns>True if the condition matches; otherwise, false.</returns>
        private bool CheckOurFC(FormatCondition formatCondition, FCData fCData, int FormulaValue)
        {
            // The address match is a substring test: a rule applied to $A$1:$B$2,$D$4 matches a
            // SelectedRange of $D$4. Color, type, formula text and StopIfTrue must also agree;
            // with -999 the formula must read exactly "=-999".
            return
                formatCondition.AppliesTo.Address.Contains(fCData.SelectedRange.Address) &&
                formatCondition.Interior.Color == ColorTranslator.ToOle(fCData.SelectedColor) &&
                formatCondition.Type == (int)_FCType &&
                formatCondition.Formula1 == "=" + FormulaValue &&
                formatCondition.StopIfTrue == true;
        }

        /// <summary>
        /// Raises our conditional formatting rule to the first priority if the rule is specific to our configuration.
        /// </summary>
        /// <param name="fCData">The conditional formatting data.</param>
        /// <param name="FormulaValue">The formula value to check against.</param>
        public void LiftFC(FCData fCData, int FormulaValue)
        {
            if (fCData != null && fCData.SelectedRange != null)
            {
                FormatConditions fcs = fCData.SelectedRange.FormatConditions;
                // FormatConditions is 1-based. The loop stops after the first match because
                // SetFirstPriority reorders the collection and the indices shift.
                for (int i = 1; i <= fcs.Count; i++)
                {
                    dynamic cond = fcs[i];
                    // Type is tested before CheckOurFC reads the address, color and formula of the
                    // rule.
                    if (cond.Type == 2 && CheckOurFC(cond, fCData, FormulaValue))
                    {
                        cond.SetFirstPriority();
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Adds the necessary conditional formatting rule to the specified range in fCData.
        /// </summary>
        /// <param name="fCData">The conditional formatting data.</param>
        /// <param name="FormulaValue">The formula value to check against.</param>
        public void SetFC(FCData fCData, int FormulaValue)
        {
            if (fCData.SelectedRange != null)
            {
                Color selectedColor = fCData.SelectedColor;
                // Because 'formatConditions.Modify' modifies each condition and changes its visual format,
                // we have no choice but to repeatedly resort to Add/Remove stacking.
                FormatCondition formatCondition = fCData.SelectedRange.FormatConditions.Add(XlFormatConditionType.xlExpression, XlFormatConditionOperator.xlEqual, FormulaValue);
                // Later lookups use the rule's AppliesTo rather than the range passed in, so
                // BodyData or RootData now hold the range Excel applied the rule to.
                fCData.SelectedRange = formatCondition.AppliesTo;
                Color color = fCData.SelectedColor;
                // Color.Empty and other fully transparent colors add the rule without a fill.
                if (fCData.SelectedColor.A > 0)
                {
                    formatCondition.Interior.Color = ColorTranslator.ToOle(fCData.SelectedColor);
                }
            }
        }

        /// <summary>
        /// Debug hook for FCData; currently does nothing.
        /// </summary>
        /// <param name="data">The FCData to describe.</param>
        /// <param name="nameMethod">Optional name of the calling method.</param>
        /// <param name="formulaValue">The formula value to check against.</param>
        public void DebugInfoAboutFCData(FCData data, string nameMethod = null, int formulaValue = 0)
        {
        }
        /// <summary>
        /// Debug hook for a range; currently does nothing.
        /// </summary>
        /// <param name="range">The range to describe.</param>
        public void DebugInfoAboutRange(Range range)
        {
        }
        public void DebugInfoAboutCondition(dynamic condition)
        {
        }

        #endregion

        #region Access Functions

        /// <summary>
        /// Removes all formatting conditions applied by this App. 
        /// </summary>
        /// <param name="fCData">The conditional formatting data containing the selected range.</param>
        /// <param name="FormulaValue">The formula value to check against.</param>
        public void CancelFC(FCData fCData, int FormulaValue)
        {
            FCCollector.CancelFC(fCData, FormulaValue);
        }

        public void EmergencyRemovalOfAllPainting(Range entireRange, int formulaValue, Color color = default)
        {
            FCCollector.EmergencyRemovalOfAllPainting(entireRange, formulaValue, color);
        }
        #endregion

        #region FCFormManager Functions

        /// <summary>
        /// Removes the specified FC manager from the managers collection.
        /// </summary>
        /// <param name="sender">The instance of `FCFormManager` to remove.</param>
        private void DeleteFCManagerEvent(object sender, EventArgs e)
        {
            if (sender is FCFormManager manager)
            {
                DeleteFCManager(manager);
            }
        }

        /// <summary>
        /// Deletes a ConditionalDecorations manager and unsubscribes it from the events.
        /// </summary>
        /// <param name="fCFormManager">The FCFormManager to delete.</param>
        private void DeleteFCManager(FCFormManager fCFormManager)
        {
            // Body and root are cancelled in separate try blocks so a dead range in one does not
            // stop the other. The listed exceptions are dropped, and the manager is still
            // unsubscribed and removed.
            if (fCFormManager == null) return;
            try
            {
                CancelFC(fCFormManager.BodyData, _formulaValue);
            }
            catch (Exception ex) when (ex is COMException || ex is InvalidCastException || ex is NullReferenceException || ex is InvalidOperationException)
            {
            }
            try
            {
                CancelFC(fCFormManager.RootData, _formulaValue);
            }
            catch (Exception ex) when (ex is COMException || ex is InvalidCastException || ex is NullReferenceException || ex is InvalidOperationException)
            {
            }
            UnsubscribeFromFCEvents(fCFormManager);
            _FCFormManagers.Remove(fCFormManager);
        }


        /// <summary>
        /// Removes all ConditionalDecorations managers and unsubscribes them from the events.
        /// </summary>
        public void DeleteAllManagers()
        {
            // Iterates a copy because DeleteFCManager removes from _FCFormManagers, and
            // enumerating the live list while it changes throws InvalidOperationException.
            foreach (var manager in new List<FCFormManager>(_FCFormManagers))
            {
                try
                {
                    DeleteFCManager(manager);
                }
                catch (Exception ex) when (ex is COMException || ex is InvalidCastException || ex is NullReferenceException || ex is InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// Checks whether the conditional formatting data references ranges within the specified workbook.
        /// If so, the method removes the highlighting associated with that workbook's data.
        /// </summary>
        /// <param name="workbookName">The name of the workbook to check.</param>
        private void CheckFCMAndDelete(string workbookName)
        {
            // Only the rules are cancelled; RootData and BodyData keep their ranges. A
            // COMException, such as one from a range in a workbook that is already closed, skips
            // the rest of that manager and moves on to the next.
            foreach (var manager in _FCFormManagers)
            {
                try
                {
                    // Check RootRanges if any
                    if (manager.RootData.SelectedRange != null)
                    {
                        Worksheet worksheet = manager.RootData.SelectedRange.Worksheet;
                        string nameSheet = worksheet.Name;
                        Microsoft.Office.Interop.Excel.Workbook workbook = (Microsoft.Office.Interop.Excel.Workbook)worksheet.Parent;
                        if (workbook.Name == workbookName)
                        {
                            CancelFC(manager.RootData, _formulaValue);
                        }
                    }
                    // Check BodyRange
                    if (manager.BodyData.SelectedRange != null)
                    {
                        Worksheet worksheet = manager.BodyData.SelectedRange.Worksheet;
                        string nameSheet = worksheet.Name;
                        Microsoft.Office.Interop.Excel.Workbook workbook = (Microsoft.Office.Interop.Excel.Workbook)worksheet.Parent;
                        if (workbook.Name == workbookName)
                        {
                            if (manager != null)
                            {
                                CancelFC(manager.BodyData, _formulaValue);
                            }
                        }
                    }
                }
                catch (COMException)
                {
                }
            }
        }
        #endregion

        /// <summary>
        /// Checks and deletes all macros before closing the workbook.
        /// </summary>
        public void CheckAllMacrosBeforeClosing(Worksheet worksheet, Workbook workbook)
        {
            // Callers pass either a sheet with a null workbook or a workbook with a null sheet.
            ChiefAxesFCMacros.Instance.CheckAndDeleteAxesMacro(worksheet, workbook);
            FillMacroManager.Instance.DeleteFillingsFromSpecificLocal(worksheet, workbook);
            CartographicFCPainting.Instance.RemoveHighlightingFromSpecificArea(worksheet, workbook);
        }

        /// <summary>
        /// Gets the Excel workbook based on the provided worksheet.
        /// </summary>
        /// <param name="worksheet">The Excel worksheet.</param>
        /// <returns>The Excel workbook corresponding to the provided worksheet.</returns>
        public Workbook GetWorkbookFromWorksheet(Worksheet worksheet)
        {
            // Null check - if worksheet is null, return null
            if (worksheet == null) return null;
            // Also returns null when Parent is not a Workbook.
            if (worksheet.Parent == null) return null; 
            return worksheet.Parent as Workbook;
        }

        /// <summary>
        /// Compares the given Excel range with the provided workbook.
        /// </summary>
        /// <param name="range">The Excel range to compare.</param>
        /// <param name="workbook">The Excel workbook to compare against.</param>
        /// <returns>True if the range belongs to the workbook; otherwise, false.</returns>
        public bool CompareRangeAndBook(Range range, Workbook workbook)
        {
            try
            {
                Worksheet worksheet = range.Worksheet;
                Workbook rangeWorkbook = worksheet.Parent as Workbook;
                return rangeWorkbook == workbook;
            }
            // Handling cases when the Range is inaccessible, for example, after excel.wb.Close (false) of the corresponding wb.
            catch (COMException)
            {
                return false;
            }
        }
        /// <summary>
        /// Compare the given Excel range with the provided worksheet.
        /// </summary>
        /// <param name="range">The Excel range to compare.</param>
        /// <param name="worksheet">The Excel worksheetto compare against.</param>
        /// <returns>True if the range belongs to the worksheet; otherwise, false.</returns>
        public bool CompareRangeAndSheet(Range range, Worksheet worksheet)
        {
            try
            {
                return range.Worksheet == worksheet;
            }
            // Handling cases when the Range is inaccessible, for example, after excel.wb.Close (false) of the corresponding wb.
            catch (COMException)
            {
                return false;
            }
        }



    }
}
