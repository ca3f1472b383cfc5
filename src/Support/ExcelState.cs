/*
 * Temporarily switches off chosen Excel application settings (screen updating, alerts, events,
 * automatic calculation) and shows a wait cursor, then puts the previous values back. The
 * constructor records each selected setting before overriding it. Dispose restores only those
 * settings, in reverse order, so the object belongs in a using block around bulk work. Settings
 * not selected in the flags are neither read nor changed.
 */
using Microsoft.Office.Interop.Excel;
using System;


namespace BrateLin.Support
{
    
    public sealed class ExcelState : IDisposable
    {
        private readonly Application _app;
        private readonly ExcelStateFlags _flags;
        /// <summary>
        /// Each original is non-null only when its flag was set, and Dispose checks both.
        /// </summary>
        private readonly bool? _originalScreenUpdating;
        private readonly bool? _originalDisplayAlerts;
        private readonly bool? _originalEnableEvents;
        private readonly XlCalculation? _originalCalculation;
        private readonly XlMousePointer? _originalCursor;

        /// <summary>
        /// Example: flags ScreenUpdating | WaitCursor read and override only those two settings,
        /// while calculation, alerts and events stay as they are.
        /// </summary>
        public ExcelState(Application app, ExcelStateFlags flags)
        {
            _app = app;
            _flags = flags;

            if (flags.HasFlag(ExcelStateFlags.ScreenUpdating))
            {
                _originalScreenUpdating = app.ScreenUpdating;
                app.ScreenUpdating = false;
            }

            if (flags.HasFlag(ExcelStateFlags.DisplayAlerts))
            {
                _originalDisplayAlerts = app.DisplayAlerts;
                app.DisplayAlerts = false;
            }

            if (flags.HasFlag(ExcelStateFlags.EnableEvents))
            {
                _originalEnableEvents = app.EnableEvents;
                app.EnableEvents = false;
            }

            if (flags.HasFlag(ExcelStateFlags.ManualCalculation))
            {
                _originalCalculation = app.Calculation;
                app.Calculation = XlCalculation.xlCalculationManual;
            }

            if (flags.HasFlag(ExcelStateFlags.WaitCursor))
            {
                _originalCursor = app.Cursor;
                app.Cursor = XlMousePointer.xlWait;
            }
        }

        /// <summary>
        /// Restores the stored values, not Excel's current state, so setting changes other code
        /// made inside the block are overwritten.
        /// </summary>
        public void Dispose()
        {
            // Восстановление в обратном порядке
            if (_flags.HasFlag(ExcelStateFlags.WaitCursor) && _originalCursor.HasValue)
            {
                _app.Cursor = _originalCursor.Value;
            }

            if (_flags.HasFlag(ExcelStateFlags.ManualCalculation) && _originalCalculation.HasValue)
            {
                _app.Calculation = _originalCalculation.Value;
            }

            if (_flags.HasFlag(ExcelStateFlags.EnableEvents) && _originalEnableEvents.HasValue)
            {
                _app.EnableEvents = _originalEnableEvents.Value;
            }

            if (_flags.HasFlag(ExcelStateFlags.DisplayAlerts) && _originalDisplayAlerts.HasValue)
            {
                _app.DisplayAlerts = _originalDisplayAlerts.Value;
            }

            if (_flags.HasFlag(ExcelStateFlags.ScreenUpdating) && _originalScreenUpdating.HasValue)
            {
                _app.ScreenUpdating = _originalScreenUpdating.Value;
            }
        }
    }
}
