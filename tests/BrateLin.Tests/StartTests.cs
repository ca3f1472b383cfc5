/*
 * Tests add-in start-up and ribbon wiring. AutoOpen must hand the shared Excel application to
 * CalculationManager and MacrosLib and bind each hotkey to an Excel command. The ribbon's custom
 * UI XML is parsed to check, by reflection, that every callback it names exists on Ribbon with the
 * signature Excel invokes. Supertip text and a button's message are checked by calling the
 * callbacks directly with a minimal control.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using BrateLin.Managers;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;
using Xunit;

namespace BrateLin.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Supplies only an Id, so ribbon callbacks can be called directly.
        /// </summary>
        internal sealed class Control : IRibbonControl
        {
            public string Id { get; set; }
        }

        private static XDocument CustomUI(Ribbon ribbon) => XDocument.Parse(ribbon.GetCustomUI("Microsoft.Excel.Workbook"));

        private static Ribbon NewRibbon()
        {
            // Reading Server first starts the API server and publishes its URL in the environment
            // before the Ribbon is built.
            _ = VendorApi.Server;
            _ = ExcelBook.App;
            return new Ribbon();
        }

        [Fact]
        public void AutoOpenSetsTheApplicationAndBindsEveryHotkey()
        {
            // Both are cleared so the Same asserts prove AutoOpen assigned them.
            CalculationManager.ExApp = null;
            MacrosLib.ExApp = null;

            new AddIn().AutoOpen();

            Assert.Same(ExcelBook.App, CalculationManager.ExApp);
            Assert.Same(ExcelBook.App, MacrosLib.ExApp);
            Assert.Equal(SettingsManager.WeightAnalyzeHotkey, ExcelBook.App.KeyBindings.Single(k => k.Value == "CallShortCutWeightAnalyze").Key);
            // Ten distinct macro names must be bound. The loop then requires each to be a public
            // ExcelCommands method carrying ExcelCommandAttribute, and a null from GetMethod fails
            // the test with an exception.
            Assert.Equal(10, ExcelBook.App.KeyBindings.Values.Distinct().Count());
            foreach (string macro in ExcelBook.App.KeyBindings.Values)
                Assert.NotNull(typeof(ExcelCommands).GetMethod(macro).GetCustomAttribute<ExcelCommandAttribute>());
            using (var closer = new ModalCloser()) // ошибка функции листа: окно ошибки, в ячейке #ЗНАЧ!
            {
                Assert.Equal(ExcelError.ExcelErrorValue, ExcelIntegration.UnhandledExceptionHandler(new InvalidOperationException("сбой")));
                Assert.Contains(closer.Seen, s => s.Contains("сбой"));
            }
        }

        [Fact]
        public void EveryRibbonCallbackExistsWithTheSignatureExcelCalls()
        {
            var ribbon = NewRibbon();
            var expected = new (string attribute, Type returns, Type[] parameters)[]
            {
                ("onLoad", typeof(void), new[] { typeof(IRibbonUI) }),
                ("getImage", typeof(object), new[] { typeof(IRibbonControl) }),
                ("getSupertip", typeof(string), new[] { typeof(IRibbonControl) }),
                ("getPressed", typeof(bool), new[] { typeof(IRibbonControl) }),
            };
            foreach (var element in CustomUI(ribbon).Descendants())
            {
                // For each callback attribute present, the named Ribbon method must take exactly
                // the listed parameters and return the listed type; a missing method yields null
                // and fails the equality.
                foreach (var (attribute, returns, parameters) in expected.Where(e => element.Attribute(e.attribute) != null))
                    Assert.Equal(returns, typeof(Ribbon).GetMethod((string)element.Attribute(attribute), parameters)?.ReturnType);
                if (element.Attribute("onAction") is XAttribute onAction)
                {
                    // Toggle buttons pass their pressed state to onAction, so they need the extra
                    // bool parameter.
                    var parameters = element.Name.LocalName == "toggleButton" ? new[] { typeof(IRibbonControl), typeof(bool) } : new[] { typeof(IRibbonControl) };
                    Assert.NotNull(typeof(Ribbon).GetMethod((string)onAction, parameters));
                }
                // The icon resource is named after the element id, for example pasteButton_64.png,
                // except RemainingDays, which uses the validLicense icon.
                string icon = (string)element.Attribute("id") == "RemainingDays" ? "validLicense" : (string)element.Attribute("id");
                if (element.Attribute("getImage") != null)
                    Assert.NotNull(typeof(Ribbon).Assembly.GetManifestResourceStream($"BrateLin.Resources.Icons.{icon}_64.png"));
            }
        }

        [Fact]
        public void EverySupertipHasItsPlaceholdersReplaced()
        {
            var ribbon = NewRibbon();
            var ids = CustomUI(ribbon).Descendants().Where(e => e.Attribute("getSupertip") != null).Select(e => (string)e.Attribute("id")).ToList();

            // RemainingDays must be among the ids, and every tip must be non-empty with no
            // {PLACEHOLDER token left.
            Assert.Contains("RemainingDays", ids);
            foreach (string id in ids)
            {
                string tip = ribbon.Ribbon_GetSuperTip(new Control { Id = id });
                Assert.False(string.IsNullOrEmpty(tip), id);
                Assert.DoesNotContain("{PLACEHOLDER", tip);
            }
            Assert.Contains("Ctrl+Shift+S", ribbon.Ribbon_GetSuperTip(new Control { Id = "pasteButton" }));
        }

        [Fact]
        public void CompareBlocksButtonShowsItsMessage()
        {
            var ribbon = NewRibbon();
            using (var closer = new ModalCloser())
            {
                // The message the button shows must appear among the texts ModalCloser collects in
                // Seen.
                ribbon.CompareBlocksButtonPressed(new Control { Id = "compareBlocksButton" });
                Assert.Contains(closer.Seen, s => s.Contains("Предупреждение"));
            }
        }
    }
}
