/*
 * Serves the Excel ribbon for the add-in through Excel-DNA callbacks. It supplies the ribbon XML,
 * DPI-sized button icons, tooltips filled with the current hotkeys, and the toggle state of the
 * axis button, and it forwards button clicks to ExcelCommands, MacrosLib or the settings forms.
 * Icons are cached by control id. The license icon and tooltip are rebuilt on every request, so
 * that an hourly timer can refresh the remaining days and invalidate that one control. Ribbon_Load
 * must run before any invalidation has an effect, because until then the stored IRibbonUI is null
 * and updates are skipped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ExcelDna.Integration.CustomUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bitmap = System.Drawing.Bitmap;
using System.Text;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Insertion;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Axes;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Format;
using BrateLin.Properties;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using BrateLin.Managers;
using Excel = Microsoft.Office.Interop.Excel;
using BrateLin.Forms;
using System.Runtime;
using System.Windows.Forms.Integration;

namespace BrateLin
{
    /// <summary>
    /// Excel reaches the callbacks below by name through COM, so the class and its callback methods
    /// must stay public and COM-visible.
    /// </summary>
    [ComVisible(true)]
    public class Ribbon : ExcelRibbon
    {
        /// <summary>
        /// The timer first fires 10 ms after construction and then every 3,600,000 ms, which is one
        /// hour. It runs on a thread-pool thread.
        /// </summary>
        private System.Threading.Timer _updateTimer;
        private IRibbonUI _ribbon; 
        /// <summary>
        /// Holds the converted IPictureDisp objects keyed by control id. Entries are never removed;
        /// the RemainingDays entry is overwritten each time that icon is rebuilt.
        /// </summary>
        private readonly Dictionary<string, object> _imageCache = new Dictionary<string, object>();
        private readonly Dictionary<int, object> _licenseImageCache = new Dictionary<int, object>();
        /// <summary>
        /// Read once per instance when the field is initialized, so a DPI change while Excel is
        /// running does not change the icon size.
        /// </summary>
        private readonly int _dpi = GetDpi();
        /// <summary>
        /// Holds the most recently constructed Ribbon, which other code reaches through Instance.
        /// </summary>
        private static Ribbon _instance;

        public Ribbon()
        {
            _instance = this;
            _updateTimer = new System.Threading.Timer(
                    callback: _ => {
                        // The old value is captured before the refresh so the ribbon is
                        // invalidated only when the day count actually changes.
                        int remainingDaysWasCalculated = LicenseManager.RemaningDays;
                        // Blocks the timer thread until the asynchronous license refresh finishes.
                        LicenseManager.SetRemaningDays().GetAwaiter().GetResult();;
                        if (remainingDaysWasCalculated != LicenseManager.RemaningDays)
                        {
                            // The null-conditional skips the update when the timer fires before
                            // Ribbon_Load has stored the ribbon.
                            _ribbon?.InvalidateControl("RemainingDays");    
                        }
                    
                    },
                    state: null,
                    dueTime: 10,
                    period: 3600000
                    );
        }
        
        public static Ribbon Instance => _instance; 

        // ribbon definitions
        public override string GetCustomUI(string ribbonId)
        {
            // The ribbonId argument is not used; the same embedded XML is returned for every
            // request.
            var ribbonResourceName = "BrateLin.Resources.Ribbon.xml";
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ribbonResourceName))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Вызывается DNA 2.x при отрисовке кнопки.
        /// Должен вернуть __ComObject ( IPictureDisp ) – напрямую.
        /// </summary>
        public object GetCustomImage(IRibbonControl control)
        {
            // Returning null leaves the control without a custom image.
            if (control == null || string.IsNullOrEmpty(control.Id))
                return null;

            // 1. Проверяем кэш
            if (_imageCache.TryGetValue(control.Id, out var cachedImage))
            {
                // A cached RemainingDays image is not returned, so that after an invalidation the
                // icon can switch between the valid and warning variants.
                if(control.Id != "RemainingDays") return cachedImage;
            }

            // 2. Определяем нужное имя ресурса
            string resourceName = string.Empty;

            // Создаём новую иконку лицензии
            if (control.Id == "RemainingDays")
            {
                // With 10 or more days left the valid icon is used; at 9 days or fewer, including
                // zero and negative values, the warning icon is used.
                string iconName = LicenseManager.RemaningDays >= 10 ? "validLicense" : "warningLicense";
                resourceName = GetBestImageResourceName(iconName);
            }
            // Для обычных кнопок используем адаптивный размер
            else
            {
                resourceName = GetBestImageResourceName(control.Id);
            }

            // The resource name can come from the 64 px fallback without having been checked, so
            // the stream can be null here.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    return null;

                // 3. Создаём bitmap напрямую из потока (он остаётся открытым до конца using)
                using (var bmp = new Bitmap(stream))
                {
                    // 4. Конвертируем bitmap в IPictureDisp
                    var pictureDisp = ConvertToPictureDisp(bmp);

                    // 5. Сохраняем в кэш одноразово
                        _imageCache[control.Id] = pictureDisp;

                    // The Bitmap is disposed after conversion, which assumes the IPictureDisp no
                    // longer depends on it.
                    return pictureDisp;
                }
            }
        }

        /// <summary>
        /// Выбирает лучший размер иконки (32x32, 40x40, 48x48, 64x64) на основе DPI.
        /// </summary>
        private string GetBestImageResourceName(string buttonId)
        {
            // Определяем целевой размер иконки на основе DPI
            int targetSize = _dpi >= 192 ? 64 :  // 200% DPI -> 64x64
                            _dpi >= 144 ? 48 :  // 150% DPI -> 48x48
                            _dpi >= 120 ? 40 :  // 125% DPI -> 40x40
                            32; 
                            // 100% DPI -> 32x32
            
            const string resourcePath = "BrateLin.Resources.Icons";
            
            // Формируем имя ресурса с учетом размера
            string resourceName = $"{resourcePath}.{buttonId}_{targetSize}.png";
            
            // Проверяем наличие ресурса
            if (ResourceExists(resourceName))
                return resourceName;
            
            // По умолчанию возвращаем 64x64
            return $"{resourcePath}.{buttonId}_64.png";
        }
        
        /// <summary>
        /// Проверяет существование ресурса по имени.
        /// </summary>
        private static bool ResourceExists(string resourceName)
        {
            // The manifest names are fetched again on every call and compared by exact,
            // case-sensitive match. For example, at 144 DPI
            // "BrateLin.Resources.Icons.formatButton_48.png" is looked up.
            var assembly = Assembly.GetExecutingAssembly();
            var resourceNames = assembly.GetManifestResourceNames();
            return resourceNames.Contains(resourceName);
        }
        
        /// <summary>
        /// Получает текущий DPI экрана.
        /// </summary>
        private static int GetDpi()
        {
            // A window handle of zero gives a graphics context for the whole screen. Only the
            // horizontal DPI is read.
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return (int)graphics.DpiX;
            }
        }

        /// <summary>
        /// Вызывается DNA 2.x при загрузке Ribbon.
        /// Мы сохраняем в поле <code>_ribbon</code>,
        /// чтобы потом вызывать InvalidateControl(...) по таймеру.
        /// </summary>
        public void Ribbon_Load(IRibbonUI ribbon)
        {
            // Excel calls this once when it loads the ribbon. Until then, every InvalidateControl
            // call in this class is skipped.
            _ribbon = ribbon;
        }

        /// <summary>
        /// Конвертирует System.Drawing.Image в COM-объект IPictureDisp,
        /// который Excel может напрямую присвоить в Button.Image.
        /// </summary>
        private object ConvertToPictureDisp(Image image)
        {
            // Delegates to AxHostConverter because the AxHost conversion method is protected.
            return AxHostConverter.ImageToPictureDisp(image);
        }
        
        public Image GetImage(string ImageName)
        {
            // Looks the object up by name in the project resources. A missing name yields null,
            // and a resource that is not an Image makes the cast throw.
            return (Image)Resources.ResourceManager.GetObject(ImageName);
        }
        
        
        
        
        // Назначение SuperTip
        private static string ConvertHotkeyToDisplayValue(string hotkey)
        {
            // Turns SendKeys-style notation into readable text. For example, "^+{F5}" gives
            // "Ctrl+" from '^', "Shift+" from '+', nothing from the braces and "F5" from the
            // letters, so the result is "Ctrl+Shift+F5".
            var sb = new StringBuilder();
            for (int i = 0; i < hotkey.Length; i++)
            {
                char c = hotkey[i];
                string key = c switch
                {
                    '^' => "Ctrl+",
                    '+' => "Shift+",
                    '%' => "Alt+",
                    '{' => "",
                    '}' => "",
                    _ => char.ToUpper(c, System.Globalization.CultureInfo.InvariantCulture).ToString()
                };
                sb.Append(key);
            }
            return sb.ToString();
        }
        
        public string Ribbon_GetSuperTip(IRibbonControl control)
        {
            // Excel calls this for each control that declares a supertip callback, and again after
            // that control is invalidated.
            string controlId = control.Id;
            
            if (controlId == null || string.IsNullOrEmpty(controlId))
                return string.Empty;

            // Загружаем JSON с подсказками
            var jsonResourceName = "BrateLin.Resources.Ribbon.json";
            // The JSON resource is read and parsed on every call, so text changes in the settings
            // show up the next time a tooltip is requested.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(jsonResourceName))
            using (var reader = new StreamReader(stream))
            {
                var json = reader.ReadToEnd();
                // The resource must be a top-level JSON array whose objects carry ControlId and
                // SuperTip properties. The first object whose ControlId matches exactly is used.
                var data = JArray.Parse(json);
                
                // Ищем SuperTip для данной кнопки
                var superTip = data
                    .Where(x => x["ControlId"] is { } id && id.Value<string>()?.Equals(controlId) == true)
                    .FirstOrDefault()?["SuperTip"]?.Value<string>();

                // A control without a matching entry, or with an empty SuperTip, gets an empty
                // tooltip.
                if (superTip == null || string.IsNullOrEmpty(superTip))
                    return string.Empty;

                // Подставляем актуальные горячие клавиши из настроек
                superTip = controlId switch                     
                {
                    "createDependButton"				        => superTip.Replace("{PLACEHOLDER_DEPEND_FORMULA_HOTKEY}", 					ConvertHotkeyToDisplayValue(SettingsManager.DependFormulaHotkey)),
                    "createInfluenceButton"				        => superTip.Replace("{PLACEHOLDER_INFLUENCE_FORMULA_HOTKEY}", 				ConvertHotkeyToDisplayValue(SettingsManager.InfluenceFormulaHotkey)),
                    "closeWindowsButton"				        => superTip.Replace("{PLACEHOLDER_CLOSE_ALL_DESCRIBE_FORMULA_WINDOWS_HOTKEY}", 					ConvertHotkeyToDisplayValue(SettingsManager.CloseAllDescribeFormulaWindowsHotkey)),
                    "formatButton"				                => superTip.Replace("{PLACEHOLDER_USER_FORMAT_HOTKEY}",                     ConvertHotkeyToDisplayValue(SettingsManager.FormatMacroHotkey))
                                                                               .Replace("{PLACEHOLDER_USER_FORMAT_TYPE}",                   ExcelFormatMapping.FormatNames[SettingsManager.ExcelFormatSet]),
                    "pasteButton"				                => superTip.Replace("{PLACEHOLDER_PASTE_HOTKEY}",                           ConvertHotkeyToDisplayValue(SettingsManager.PasteMacroHotkey))
                                                                               .Replace("{PLACEHOLDER_PASTE_TYPE}",                         InsertionTypeHelper.FormatNames[SettingsManager.InsertionFormatSet]),
                    "fillButton"				                => superTip.Replace("{PLACEHOLDER_FILL_HOTKEY}", 							ConvertHotkeyToDisplayValue(SettingsManager.FillMacroHotkey)),
                    "axisButton"				                => superTip.Replace("{PLACEHOLDER_SHOW_AXIS_HOTKEY}", 						ConvertHotkeyToDisplayValue(SettingsManager.AxisMacroHotkey)),
                    "highlightingCellsButton"                  => superTip.Replace("{PLACEHOLDER_HIGHLIGHTING_CELLS_HOTKEY}", ConvertHotkeyToDisplayValue(SettingsManager.HighlightingCellsHotkey)),
                    "removeExternalLinksMacroButton"           => superTip.Replace("{PLACEHOLDER_REMOVE_EXTERNAL_LINKS_HOTKEY}", ConvertHotkeyToDisplayValue(SettingsManager.RemoveExternalLinksMacroHotkey)),
                    "weightAnalyzeButton"				        => superTip.Replace("{PLACEHOLDER_WEIGHT_ANALYZE_HOTKEY}", 						ConvertHotkeyToDisplayValue(SettingsManager.WeightAnalyzeHotkey)),
                    "RemainingDays"                             => superTip.Replace("{PLACEHOLDER_REMAINING_DAYS}", LicenseManager.RemaningDays <= 0 ? "0" : LicenseManager.RemaningDays.ToString()),
                    _                                           => superTip
                };
                // Placeholders are replaced with the hotkeys and format names as they stand in
                // SettingsManager at call time. A negative remaining-days value is shown as "0".
                return superTip;
            }
        }
        /// <summary>
        /// Only axisButton has a tracked state, which is read from ChiefAxesFCMacros. Every other
        /// id reports false.
        /// </summary>
        public bool Ribbon_GetToggleState(IRibbonControl control)
        {
            string id = control.Id;
            if (id == null || string.IsNullOrEmpty(id))
                return false;
            if(id == "axisButton")
                return ChiefAxesFCMacros.Instance.AxesFlag ;

            return false;
        }
        
        /// <summary>
        /// Обновляет состояние кнопки/меню.
        /// После _ribbon.InvalidateControl(controlId) Excel заново запрашивает изображение и подсказку элемента.
        /// </summary>
        public void UpdateRibbonButton(string controlID)
        {
            // Does nothing before Ribbon_Load has run.
            _ribbon?.InvalidateControl(controlID);
        }
        
        /// <summary>
        /// Two collect-and-finalize passes run before the base shutdown, so objects released by
        /// finalizers in the first pass are collected in the second.
        /// </summary>
        public override void OnBeginShutdown(ref Array custom)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            base.OnBeginShutdown(ref custom);
        }
        
        // Background macro method. Need to be public. Link in Macrobutton in ribbon
        public void CreateInfluenceButtonPressed(IRibbonControl control)
        {
            ExcelCommands.CallShortCutCreateInfluence();
        }
        
        public void CreateDependButtonPressed(IRibbonControl control)
        {
           ExcelCommands.CallShortCutCreateDepend();
        }
        
        public void CloseWindowsButtonPressed(IRibbonControl control)
        {
            ExcelCommands.CallShortCutCloseWindows();
        }
        
        public void FormatMacroButtonPressed(IRibbonControl control)
        {
            ExcelCommands.CallShortCutFormatMacro();
        }
        
        public void PasteMacroButtonPressed(IRibbonControl control)
        {
            ExcelCommands.CallShortCutPasteMacro();
        }
        
        public void FillMacroButtonPressed(IRibbonControl control)
        {
            ExcelCommands.CallShortCutFillMacro();
        }

        public void DeleteFillingsButtonPressed(IRibbonControl control)
        {
            ExcelCommands.CallShortCutFillMacroOff();
        }
        
        /// <summary>
        /// The toggle callback signature includes pressed, but the value is not read; the state
        /// shown afterwards comes from Ribbon_GetToggleState.
        /// </summary>
        public void AxisMacroButtonPressed(IRibbonControl control, bool pressed)
        {
            ExcelCommands.CallShortCutAxisMacro();
        }
        
        public void RemoveExternalLinksMacroButtonPressed(IRibbonControl control)
        {
            ExcelCommands.CallShortCutRemoveExternalLinksMacro();
        }
        
        public void HighlightingCellsButtonPressed(IRibbonControl control)
        {
            ExcelCommands.CallShortCutHighlightingCells();
        }

        public void ClearLastHighlightingCellsButtonPressed(IRibbonControl control)
        {
            // Unlike the other buttons, the two clear-highlighting buttons call MacrosLib directly
            // instead of an ExcelCommands shortcut.
            MacrosLib.RemoveLastHighlighting();
        }
        
        public void ClearAllHighlightingCellsButtonPressed(IRibbonControl control)
        {
            MacrosLib.RemoveAllHighlighting();
        }
        
        public void CompareBlocksButtonPressed(IRibbonControl control)
        {
            // The control is passed on as is, so the called method receives the clicked button.
            ExcelCommands.InBuildMessage(control);
        }
        
        public void WeightAnalyzeButtonPressed(IRibbonControl control)
        {
            ExcelCommands.CallShortCutWeightAnalyze();
        }

        public void MainSettingsButtonPressed(IRibbonControl control)
        {
            // Each click creates and shows a new modeless form instance.
            new MainSettingsForm().Show();
        }

        public void MacrosSettingsButtonPressed(IRibbonControl control)
        {
            new MacrosSettingsForm().Show();
        }
    }
    
    /// <summary>
    /// GetIPictureDispFromPicture is a protected static method of AxHost, so it can only be reached
    /// from a subclass like this one.
    /// </summary>
    public class AxHostConverter : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// The constructor is private, so the class is never instantiated; the empty string is the
        /// class id that AxHost requires.
        /// </summary>
        private AxHostConverter() : base("") { }

        /// <summary>
        /// The returned COM object is what the ribbon accepts as a button image.
        /// </summary>
        public static object ImageToPictureDisp(System.Drawing.Image image)
        {
            // 6) Преобразование Image → IPictureDisp
            return System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
        }
    }
    
}
