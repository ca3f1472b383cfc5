using System;
using System.IO;
using ClosedXML.Excel;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;

namespace BrateLin.Tests
{
    /// <summary>
    /// Книга, которую тест пишет в .xlsx и открывает в Excel (стенд-ин), как хост открывает её для надстройки
    /// </summary>
    public static class ExcelBook
    {
        public static Application Open(Action<XLWorkbook> fill, string fileName = "Book.xlsx")
        {
            string dir = Path.Combine(Path.GetTempPath(), "bratelin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, fileName);
            using (var wb = new XLWorkbook())
            {
                fill(wb);
                wb.SaveAs(path);
            }
            var app = new Application();
            app.Workbooks.Open(path);
            ExcelDnaUtil.Application = app;
            return app;
        }
    }
}
