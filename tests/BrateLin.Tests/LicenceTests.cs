/*
 * Checks the licence and vendor-service flows against VendorApi.Server: a key refused with the
 * server's own message, a gated ribbon command that opens the licence window instead of running, a
 * payment that counts as paid only after the server marks it, error reports, and update checks.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrateLin.Forms;
using BrateLin.Services;
using BrateLin.Support;
using System.Linq;
using Xunit;

namespace BrateLin.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Reading App runs ExcelBook's static setup, which wires the application and resets
        /// settings, before any test runs.
        /// </summary>
        public LicenceTests() => _ = ExcelBook.App;

        [Fact]
        public async Task KeyActivationIsRefusedWithTheServersMessage()
        {
            var server = VendorApi.Server;

            APIResult result = await LicenseManager.IsKeyValid("ABCD - EFGH - IJKL - MNOP");

            Assert.True(result.IsError);
            Assert.False(result.IsSuccess);
            Assert.Equal("Ключ не найден или уже использован.", result.errorMsg);
            // The refused key is not stored, and the licence is reported invalid both online and
            // locally.
            Assert.Empty(LicenseManager.GetUsedKeys());
            Assert.False(await LicenseManager.IsLicenseValid());
            Assert.False(LicenseManager.IsLicenseValidLocal());
        }

        [Fact]
        public void GatedCommandOpensTheLicenceWindowAndDoesNotRunItsMacro()
        {
            var server = VendorApi.Server;
            var book = ExcelBook.Open(wb => wb.AddWorksheet("Лист1").Cell("A1").Value = 1234.5);
            ExcelBook.App.Range["A1"].Select();
            Managers.SettingsManager.ExcelFormatSet = Entities.FormatConditionsBlock.MacrosSection.Format.ExcelCellFormatHelper.ExcelFormat.Percentage;
            Entities.FormatConditionsBlock.MacrosSection.Format.ExcelCellFormatConverter.Instance.ReInit();

            // The closer shuts the licence form only once it shows the inactive status, and
            // records the texts it held.
            using (var closer = new ModalCloser(form => form is LicenseForm && ModalCloser.Texts(form).Contains("Статус лицензии: Неактивна")))
            {
                new Ribbon().FormatMacroButtonPressed(new StartTests.Control { Id = "formatButton" });
                Assert.Contains(closer.Seen, s => s.StartsWith("LicenseForm") && s.Contains("Статус лицензии: Неактивна"));
            }
            // With Percentage chosen, running the format macro would have changed A1; General
            // shows it did not run.
            Assert.Equal("General", ExcelBook.App.Range["A1"].NumberFormat);
            Managers.SettingsManager.ExcelFormatSet = Entities.FormatConditionsBlock.MacrosSection.Format.ExcelCellFormatHelper.ExcelFormat.General;
        }

        [Fact]
        public async Task PaymentStaysUnpaidUntilMarkedPaidThenTheKeyReachesTheCallback()
        {
            var server = VendorApi.Server;
            string paidKey = null;
            // The callback receives the key once the payment is paid.
            using (var form = new PaymentForm(new PaymentService(), key => { paidKey = key; return Task.FromResult(false); },
                100, "BrateLin license", null, TimeSpan.FromSeconds(1)))
            {
                await form.StartPaymentAsync();
                Assert.True(form.InvId > 0);
                Assert.Contains("/pay/" + form.InvId, form.PaymentUrl);
                Assert.Contains("ожидает оплаты", form.StatusText);

                // Before MarkPaid the check returns false and the callback is not called.
                Assert.False(await form.CheckPaymentAsync());
                Assert.Null(paidKey);

                server.MarkPaid(form.InvId);
                Assert.True(await form.CheckPaymentAsync());
                Assert.False(string.IsNullOrEmpty(paidKey));
            }
        }

        [Fact]
        public async Task ErrorReportReturnsAKey()
        {
            var server = VendorApi.Server;
            using (var form = new MessageBoxForm(new InvalidOperationException("сбой"), "Глобальный перехват ошибки", "Ошибка", "user@mail", "нажал кнопку"))
            {
                Assert.True(await form.SendReportAsync());
                // The report is kept under ErrorKey, with the exception message in its body and
                // the user's comment first.
                Assert.True(server.Errors.TryGetValue(form.ErrorKey, out var report));
                Assert.Contains("сбой", report.Body);
                Assert.Contains("нажал кнопку", report.Comments[0]);
            }
        }

        [Fact]
        public async Task UpdateIsOfferedOnlyToAnOlderVersion()
        {
            var server = VendorApi.Server;
            // Uses only the part of the version string before '+'.
            var client = Version.Parse(Managers.SettingsManager.Version.Split('+')[0]);

            // A server one build higher offers an update, while an equal version does not.
            server.Version = new Version(client.Major, client.Minor, client.Build + 1);
            Assert.True(await ApiClient.Update_CheckUpdate());

            server.Version = client;
            Assert.False(await ApiClient.Update_CheckUpdate());
        }
    }
}
