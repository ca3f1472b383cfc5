/*
 * Tests FileAnalysisCalculator.CalculateAllValues against workbooks built with ClosedXML and
 * opened in Excel. They check sheet names and visibility, formatted rows past the data, defined
 * and hidden names, the file-size split and style counts. They also check deletion of names that
 * point to other workbooks, and the null result for a book never saved.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using BrateLin.Entities;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace BrateLin.Tests
{
    public class WeightAnalysisTests
    {
        [Fact]
        public void ReportHasTheSheetsTheirStateRowsPastTheDataAndTheHiddenName()
        {
            var book = ExcelBook.Open(wb =>
            {
                var data = wb.AddWorksheet("Данные");
                for (int r = 1; r <= 10; r++) data.Cell(r, 1).Value = r;
                // Data ends at row 10 while the fill runs to row 100, so rows 11 to 100 give the
                // 90 rows counted past the data.
                data.Range("A11:C100").Style.Fill.BackgroundColor = XLColor.Yellow;
                wb.AddWorksheet("Скрытый").Hide();
                // Two names, one of them hidden, give the expected counts of 2 and 1.
                wb.DefinedNames.Add("Скрытое", "Данные!$A$1:$A$10").Visible = false;
                wb.DefinedNames.Add("Видимое", "Данные!$A$1");
            });

            var report = FileAnalysisCalculator.CalculateAllValues(book.FullName);

            Assert.Equal(new[] { "Данные", "Скрытый" }, report.sheetsStats.Select(s => s.Name).OrderBy(n => n));
            var data = report.sheetsStats.Single(s => s.Name == "Данные");
            Assert.Equal(SheetStateValues.Visible, data.SheetStateVisible);
            Assert.Equal(SheetStateValues.Hidden, report.sheetsStats.Single(s => s.Name == "Скрытый").SheetStateVisible);
            Assert.Equal("90", data.RowCountUntilTheEndReadable);
            Assert.Equal(2, report.definedNamedRange);
            Assert.Equal(1, report.hiddenNamedRanges);
            // FinalSize plus OtherSize must equal the file's byte length.
            Assert.Equal(new FileInfo(book.FullName).Length, report.fileSizeStats.FinalSize + report.fileSizeStats.OtherSize, 0);
            Assert.True(report.fileSizeStats.sizeDict[FileSizeEnum.StylesSize].Size > 0);

            // удаление имён со ссылками на другие книги не трогает ссылки на таблицы этой книги
            book.Names.Add("Внешнее", "='[Other.xlsx]Лист1'!$A$1");
            book.Names.Add("Столбец", "=Таблица1[Сумма]");
            // The flag is on only for this run and cleared right after, since SettingsManager is
            // shared by every test.
            Managers.SettingsManager.DeleteAllRangesWithExternalRefernces = true;
            FileAnalysisCalculator.CalculateAllValues(book.FullName);
            Managers.SettingsManager.DeleteAllRangesWithExternalRefernces = false;
            // Only the name pointing to another workbook goes; the structured reference to
            // Таблица1 stays.
            Assert.Equal(new[] { "Видимое", "Скрытое", "Столбец" }, book.Names.Cast<Microsoft.Office.Interop.Excel.Name>().Select(n => n.Name).OrderBy(n => n));
        }

        [Fact]
        public void StylesWithoutTheOptionalStyleIdAndCountAreCounted()
        {
            string path = ExcelBook.Save(wb => wb.AddWorksheet("Лист1").Cell("A1").Value = 1);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Update)) // так пишут книги другие программы
            {
                var entry = zip.GetEntry("xl/styles.xml");
                string xml;
                using (var reader = new StreamReader(entry.Open())) xml = reader.ReadToEnd();
                entry.Delete();
                // Drops an xfId or count attribute from xf elements and count from cellStyles,
                // with or without the x: prefix; for example <xf numFmtId="0" xfId="0"/> becomes
                // <xf numFmtId="0"/>.
                xml = Regex.Replace(xml, @"(<(?:x:)?(?:xf [^>]*?|cellStyles)) (?:xfId|count)=""\d+""", "$1");
                using (var writer = new StreamWriter(zip.CreateEntry("xl/styles.xml").Open())) writer.Write(xml);
            }
            ExcelBook.App.Workbooks.Open(path);

            var report = FileAnalysisCalculator.CalculateAllValues(path);

            Assert.Equal(1, report.stylesNodeCount);
            Assert.Equal(1, report.usedStyles);
        }

        [Fact]
        public void WorkbookNeverSavedGivesTheErrorMessageAndNoReport()
        {
            ExcelBook.App.Workbooks.Add();
            using (var closer = new ModalCloser())
            {
                // A book never saved has no folder in FullName, so the calculator returns null and
                // only shows its warning window.
                Assert.Null(FileAnalysisCalculator.CalculateAllValues(ExcelBook.App.ActiveWorkbook.FullName));
                Assert.Contains(closer.Seen, s => s.Contains("Внимание!"));
            }
        }
    }
}
