/*
 * Checks the influence tree that ExcelCommands.BuildInfluenceTree builds from the active cell's
 * formula. Its nodes stand for functions, arguments and references, each with its computed result,
 * its position in the returned formula text and its location, and names are shown in Russian when
 * the setting asks for it. Further tests cover VLOOKUP resolving to the looked-up cell, Location
 * equality across books, the message for a cell with no formula, and painting a selected part with
 * FCFormManager.
 */
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using BrateLin.Entities;
using BrateLin.Entities.FormatConditionsBlock;
using BrateLin.Forms;
using BrateLin.Managers;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace BrateLin.Tests
{
    public class InfluenceTests
    {
        private static Range OpenFormulaBook()
        {
            ExcelBook.Open(wb =>
            {
                var s = wb.AddWorksheet("Лист1");
                s.Cell("A1").Value = 1; s.Cell("A2").Value = 2; s.Cell("A3").Value = 3;
                // SUM(A1:A3) is 6, which is more than 5, so IF returns A1*10, which is 10.
                s.Cell("B1").FormulaA1 = "IF(SUM(A1:A3)>5,A1*10,\"small\")";
            });
            return ExcelBook.App.Range["B1"];
        }

        [Fact]
        public async Task TreeOfTheActiveCellHasPartsValuesAndLocations()
        {
            var cell = OpenFormulaBook();
            cell.Select();
            // False keeps English function names; the shared setting is set back to true at the
            // end.
            SettingsManager.LocalFormulaLanguageSet = false;

            var (root, text) = await ExcelCommands.BuildInfluenceTree(ExcelBook.App, ExcelBook.App.ActiveCell);

            Assert.Equal("=IF(SUM(A1:A3)>5,A1*10,\"small\")", text);
            Assert.Equal("B1", root.Location.CellsLink);
            Assert.Equal("10", root.Result);
            var function = root.Children.Single();
            Assert.Equal("IF", function.ShortName);
            // IF's arguments evaluate to the Russian word for TRUE, to 10, and to the string
            // constant with its quotes kept.
            Assert.Equal(new object[] { "ИСТИНА", "10", "\"small\"" }, function.Children.Select(c => c.Result));
            var sum = function.Children[0].Children[0];
            Assert.Equal("SUM", sum.ShortName);
            Assert.Equal("6", sum.Result);
            Assert.Equal("A1:A3", sum.Children.Single().Location.CellsLink);
            var a1 = function.Children[1].Children[0];
            Assert.Equal("A1", a1.Location.CellsLink);
            Assert.Equal("1", a1.Result);
            // StartIndex and Length index into the returned text; A1 opens the second argument, so
            // the two share a start.
            Assert.Equal("A1*10", text.Substring(a1.StartIndex, function.Children[1].Length));

            // Building the tree must leave the cell's formula and automatic calculation as they
            // were.
            Assert.Equal("=IF(SUM(A1:A3)>5,A1*10,\"small\")", cell.Formula);
            Assert.Equal(XlCalculation.xlCalculationAutomatic, ExcelBook.App.Calculation);
            SettingsManager.LocalFormulaLanguageSet = true;
        }

        [Fact]
        public async Task RussianSettingTranslatesFunctionNames()
        {
            OpenFormulaBook().Select();
            SettingsManager.LocalFormulaLanguageSet = true;

            var (root, text) = await ExcelCommands.BuildInfluenceTree(ExcelBook.App, ExcelBook.App.ActiveCell);

            Assert.Equal("=ЕСЛИ(СУММ(A1:A3)>5,A1*10,\"small\")", text);
            Assert.Equal("ЕСЛИ", root.Children[0].ShortName);
            Assert.Equal("ИСТИНА", root.Children[0].Children[0].Result);

            // короткое имя перед длинным, его содержащим, и строковая константа переводятся как целые слова
            ExcelBook.App.Range["C1"].Formula = "=SUM(A1:A3)+SUMPRODUCT(A1:A3)&\"SUM\"";
            ExcelBook.App.Range["C1"].Select();
            (root, text) = await ExcelCommands.BuildInfluenceTree(ExcelBook.App, ExcelBook.App.ActiveCell);
            Assert.Equal("=СУММ(A1:A3)+СУММПРОИЗВ(A1:A3)&\"SUM\"", text);
            // Searches the first level and its children for the СУММПРОИЗВ node, whose span must
            // cover the whole translated name.
            var product = root.Children[0].Children.SelectMany(c => c.Children.Prepend(c)).Single(n => n.ShortName == "СУММПРОИЗВ");
            Assert.Equal("СУММПРОИЗВ(A1:A3)", text.Substring(product.StartIndex, product.Length));
        }

        [Fact]
        public async Task LookedUpCellIsTheRowWithTheKey()
        {
            OpenFormulaBook();
            var sheet = ExcelBook.App.ActiveWorkbook.Worksheets["Лист1"];
            sheet.Range["E1:E3"].Value = new object[,] { { 500 }, { 1000 }, { 1500 } };
            sheet.Range["F1:F3"].Value = new object[,] { { "a" }, { "b" }, { "c" } };
            sheet.Range["G1"].Value = 1000;
            // An exact match on 1000 finds row 2 of E1:F3, and column 2 turns that into $F$2
            // rather than the whole table.
            sheet.Range["H1"].Formula = "=VLOOKUP(G1,E1:F3,2,FALSE)";
            sheet.Range["H1"].Select();
            SettingsManager.LocalFormulaLanguageSet = false;

            var (root, _) = await ExcelCommands.BuildInfluenceTree(ExcelBook.App, ExcelBook.App.ActiveCell);

            Assert.Equal("$F$2", root.Children.Single().Location.CellsLink);
            SettingsManager.LocalFormulaLanguageSet = true;
        }

        [Fact]
        public void SameCellOfAnotherWorkbookIsAnotherLocation()
        {
            OpenFormulaBook();
            // The same address B1 in two different books gives unequal locations, while a clone
            // equals its source.
            var first = Location.From(ExcelBook.App.Range["B1"], ExcelBook.App.ActiveWorkbook);
            OpenFormulaBook();
            var second = Location.From(ExcelBook.App.Range["B1"], ExcelBook.App.ActiveWorkbook);

            Assert.NotEqual(first, second);
            Assert.Equal(first, first.Clone());
        }

        [Fact]
        public void CellWithoutFormulaGivesAMessageAndNoWindow()
        {
            OpenFormulaBook();
            ExcelBook.App.Range["D4"].Select();

            // D4 is empty, so the only form that opens is a message box.
            ExcelCommands.CallShortCutCreateInfluence();

            var forms = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList();
            var message = Assert.IsType<MessageBoxForm>(Assert.Single(forms));
            Assert.Equal("Ячейка не содержит формулы", message.LabelText);
            message.Close();

            Settings._oldRTBText = "=A1*10"; // формула прошлой ячейки не попадает в ячейку с константой
            ExcelBook.App.Range["D4"].Value = true;
            ExcelCommands.CallShortCutCreateInfluence();
            // The constant TRUE stays in D4, and the same message appears again.
            Assert.Equal(true, (object)ExcelBook.App.Range["D4"].Value);
            var second = Assert.IsType<MessageBoxForm>(Assert.Single(System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>()));
            Assert.Equal("Ячейка не содержит формулы", second.LabelText);
            second.Close();
        }

        [Fact]
        public void SelectedPartIsPaintedWithTheInfluenceColourUntilCleared()
        {
            var cell = OpenFormulaBook();
            var part = ExcelBook.App.Range["A1:A3"];
            var manager = new FCFormManager();

            // Adds a condition in the influence colour to the part and selects it; DeleteManager
            // removes what this manager painted.
            manager.PaintAndSelect(part, part, SettingsManager.InfluenceCellColorSet);

            FormatCondition rule = part.FormatConditions[1];
            Assert.Equal(ColorTranslator.ToOle(SettingsManager.InfluenceCellColorSet), (int)rule.Interior.Color);
            Assert.Equal("$A$1:$A$3", (string)ExcelBook.App.Selection.Address);

            manager.DeleteManager();
            Assert.Equal(0, part.FormatConditions.Count);
        }
    }
}
