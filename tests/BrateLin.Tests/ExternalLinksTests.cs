/*
 * Checks that links to other workbooks are found in defined names and in cell formulas, and that
 * the removal confirmation lists each linked book once. The book is built with or without a link
 * to Other.xlsx, both in B1 and in the name Внешнее.
 */
using System.Linq;
using BrateLin.Entities;
using BrateLin.Forms;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace BrateLin.Tests
{
    public class ExternalLinksTests
    {
        private static Worksheet OpenBook(bool withLinks)
        {
            ExcelBook.Open(wb =>
            {
                var s = wb.AddWorksheet("Лист1");
                s.Cell("A1").Value = 1;
                s.Cell("B1").FormulaA1 = withLinks ? "[Other.xlsx]Лист1!A1*2" : "A1*2";
            });
            // The name is added through Excel after the book is open, pointing either to another
            // book or to this book's own sheet.
            ExcelBook.App.ActiveWorkbook.Names.Add("Внешнее", withLinks ? "='[Other.xlsx]Лист1'!$A$1" : "=Лист1!$A$1");
            return (Worksheet)ExcelBook.App.ActiveSheet;
        }

        [Fact]
        public void LinkedBookIsFoundInNamesAndFormulas()
        {
            var sheet = OpenBook(withLinks: true);

            // Search keeps the names whose reference matches the pattern; only Внешнее qualifies
            // here.
            var names = new NamesExcelCollection(sheet).Search(@"\.xl[a-z][a-z?]?!").Select(n => n.Key.Name).ToList();
            Assert.Equal(new[] { "Внешнее" }, names);
            Assert.Equal(new[] { "Other.xlsx" }, MacrosLib.FindExternalLinks(sheet));

            using (var form = new RemoveLinksConfirmationForm())
            {
                // The same book is added twice, but Links holds it only once.
                form.ListLinks.Add(new FormulaNode(FormulaNode.NodeTypeEnum.String, "Other.xlsx"));
                form.ListLinks.Add(new FormulaNode(FormulaNode.NodeTypeEnum.String, "Other.xlsx"));
                Assert.Equal(new[] { "Other.xlsx" }, form.Links);
            }
        }

        [Fact]
        public void WorkbookWithoutLinksListsNothing()
        {
            var sheet = OpenBook(withLinks: false);

            // With no other book referenced, neither names nor formulas give a match.
            Assert.Empty(new NamesExcelCollection(sheet).Search(@"\.xl[a-z][a-z?]?!"));
            Assert.Empty(MacrosLib.FindExternalLinks(sheet));
        }
    }
}
