using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ExcelDna.Integration;

namespace BrateLin.Forms
{
    /// <summary>
    /// Базовая форма надстройки: владелец - окно Excel, без значка на панели задач,
    /// каждая новая форма открывается со смещением от предыдущей
    /// </summary>
    public class BaseForm : Form
    {
        private const int WS_EX_TOOLWINDOW = 0x80;
        private const int GWL_HWNDPARENT = -8;

        private bool _hideInTaskList;
        private IntPtr _primalOwner;

        /// <summary>
        /// Форма закрывается: сообщения ей больше не показываются
        /// </summary>
        public bool IsFormClosing { get; set; }

        [DllImport("user32.dll", EntryPoint = "EnableWindow")]
        private static extern bool NativeEnableWindow(IntPtr hWnd, bool bEnable);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Включает или блокирует ввод в окно (окно Excel на время модальной операции)
        /// </summary>
        public static bool EnableWindow(IntPtr hWnd, bool enable)
        {
            try
            {
                return NativeEnableWindow(hWnd, enable);
            }
            catch (Exception)
            {
                return false; // нет user32 (не Windows)
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                if (_hideInTaskList)
                    cp.ExStyle |= WS_EX_TOOLWINDOW;
                return cp;
            }
        }

        /// <summary>
        /// Положение формы: (0, 0) - по центру экрана, иначе от точки (x, y) со смещением
        /// </summary>
        public void ScreenLocation(int x, int y, int offsetX, int offsetY)
        {
            if (x == 0 && y == 0)
            {
                StartPosition = FormStartPosition.CenterScreen;
                return;
            }
            StartPosition = FormStartPosition.Manual;
            Location = new Point(x + offsetX, y + offsetY);
        }

        public void HideInTaskBar()
        {
            ShowInTaskbar = false;
        }

        public void HideInTaskList()
        {
            _hideInTaskList = true;
        }

        /// <summary>
        /// Запоминает окно Excel, из которого открыта форма, и делает его владельцем
        /// </summary>
        public void SetDefaultExcelWindow()
        {
            _primalOwner = ActiveExcelWindowHandle();
            SetOwner(_primalOwner);
        }

        public void ActivateExcelWindow()
        {
            try
            {
                ((Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application)?.ActiveWindow?.Activate();
            }
            catch (COMException)
            {
            }
        }

        public void UpdateOwnerToActiveWindow()
        {
            SetOwner(ActiveExcelWindowHandle());
        }

        public void RestorePrimalOwner()
        {
            SetOwner(_primalOwner);
        }

        /// <summary>
        /// Окно-диалог по размеру содержимого: элементы идут сверху вниз в возвращаемой панели, одним столбцом
        /// </summary>
        protected FlowLayoutPanel DialogLayout()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Padding = new Padding(16) };
            Controls.Add(panel);
            return panel;
        }

        /// <summary>
        /// Показывает форму немодально поверх окна Excel
        /// </summary>
        public void RunModelessForm()
        {
            UpdateOwnerToActiveWindow();
            Show();
            Activate();
        }

        private static IntPtr ActiveExcelWindowHandle()
        {
            var window = ((Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application)?.ActiveWindow;
            return window == null ? IntPtr.Zero : (IntPtr)window.Hwnd;
        }

        private void SetOwner(IntPtr owner)
        {
            if (owner == IntPtr.Zero)
                return;
            try
            {
                SetWindowLong(Handle, GWL_HWNDPARENT, owner.ToInt32());
            }
            catch (Exception)
            {
                // нет user32 (не Windows): форма остаётся без владельца
            }
        }
    }
}
