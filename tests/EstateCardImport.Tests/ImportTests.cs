/*
 * End-to-end tests that run the real importers and the real selector form. Each test builds a
 * small XLS report with NPOI and imports it into register and history XML files in a temporary
 * directory. The code table is filled and confirmed from the form's Shown event. The tests then
 * check the resulting XML and the log rows copied by Program.FillLog. Each test instance creates
 * its own directory in the constructor and deletes it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using EstateCardImport;
using NLog;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

// Журнал импорта (CardWriter.LogTarget) общий для всех записывателей
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EstateCardImport.Tests {
    public class ImportTests : IDisposable {
        /// <summary>
        /// Section header rows. The leading number is the account code: the Stuff cards get Code
        /// "101.36", and SetCodes is keyed by "101.12".
        /// </summary>
        private const string Building = "101.12 Нежилые помещения (Здания)";
        private const string Stuff = "101.36 Прочие основные средства (Инвентарь)";
        /// <summary>
        /// The existing Stuff card already has OID newid3, so the purchase test checks that new
        /// card OIDs continue after it.
        /// </summary>
        private const string Register = @"<meta>
  <Buildings><Building><OID>b1</OID><InventaryNo>0001</InventaryNo><Name>Здание</Name><Move/><Reason/><ChangeReason/></Building></Buildings>
  <Stuffs><Stuff><OID>newid3</OID><InventoryNo>0002</InventoryNo><Name>Стол</Name><Move/><Reason/><ChangeReason/></Stuff></Stuffs>
</meta>";

        /// <summary>
        /// Every test instance gets a new GUID directory, so the files never collide between tests.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private string RegisterFile { get { return Path.Combine(_dir, "register.xml"); } }
        private string HistoryFile { get { return Path.Combine(_dir, "history.xml"); } }

        public ImportTests() {
            Directory.CreateDirectory(_dir);
            File.WriteAllText(RegisterFile, Register);
            File.WriteAllText(HistoryFile, "<history/>");
        }

        public void Dispose() {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Отчет в разметке, которую проверяет CheckFormat; строка - пары (колонка, значение), начиная со строки 14.
        /// </summary>
        private string Report(string[][] rows, string amortCaption = "Аморт.") {
            // Rows 0–12 form the header. Row 2 column 5 holds the balance date (the ChangeCost
            // test expects CostDate 01.01.2020), and row 11 holds the column captions. Data starts
            // at sheet index 13, which is spreadsheet row 14.
            IWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("Лист1");
            for (int r = 0; r < 13; r++) sheet.CreateRow(r);
            sheet.GetRow(2).CreateCell(5).SetCellValue("на 01.01.2020");
            sheet.GetRow(10).CreateCell(0).SetCellValue("№ п.п.");
            string[] captions = { "", "Инв. номер", "", "Наименование", "", "", "", "", "", "Кол-во", "", "Дата ввода", "", "", "", "Срок исп.",
                "Фактический срок эксплуатации", "", "Мес. норма %", "", "Балансовая", "", "", "", amortCaption, "", "", "", "", "Остаточная",
                "Движение имущества", "№ ходатайства", "Дата ходатайства", "Основание" };
            // Пустые заголовки не создаются: в строке нет ячеек между колонками, как в настоящих отчетах
            for (int c = 0; c < captions.Length; c++) if (captions[c] != "") sheet.GetRow(11).CreateCell(c).SetCellValue(captions[c]);
            int rowIndex = 13;
            // A closing row with "Итого" in column 0 is appended to every report after the given
            // rows.
            foreach (string[] cells in rows.Concat(new[] { new[] { "0", "Итого" } })) {
                IRow row = sheet.CreateRow(rowIndex++);
                // Cells are given as (column, text) pairs, and every value is written as text,
                // including numbers like "1000,5" with a comma decimal. For example, { "0", "1",
                // "1", "0001" } puts "1" in column 0 and "0001" in column 1.
                for (int i = 0; i < cells.Length; i += 2) row.CreateCell(int.Parse(cells[i])).SetCellValue(cells[i + 1]);
            }
            // The .xls extension matches the HSSF (binary Excel) workbook written here.
            string file = Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".xls");
            using (FileStream stream = File.Create(file)) book.Write(stream);
            return file;
        }

        /// <summary>
        /// Настоящая форма соответствий: когда она показана, fill заполняет коды и нажимается ОК (или отмена).
        /// </summary>
        private static CodeSelectorForm Selector(Action<DataTable> fill, bool accept = true) {
            CodeSelectorForm form = new CodeSelectorForm();
            // Shown fires once the importer displays the form. The codes are filled only then, and
            // the dialog is closed through its own accept or cancel button so it returns the
            // matching result.
            form.Shown += (sender, e) => {
                fill(form.codesDS.Codes);
                ((Button)(accept ? form.AcceptButton : form.CancelButton)).PerformClick();
            };
            return form;
        }

        private static void BuildingAndStuff(DataTable codes) {
            // Codes rows follow the report's sections: row 0 (the 101.12 building code) keeps the
            // default TypeID 0, and row 1 (the 101.36 code) becomes Stuff.
            codes.Rows[1]["TypeID"] = (int)ObjectType.Stuff;
        }

        private bool Import(ImportCardType kind, string report, CodeSelectorForm selector) {
            // The importer is disposed after each import, so the next import starts a fresh one on
            // the same files.
            using (Importer importer = Program.CreateImporter(kind, report, RegisterFile, HistoryFile, selector)) {
                return importer.Import();
            }
        }

        private XmlDocument Load(string file) {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        private LogDS Log() {
            LogDS logDS = new LogDS();
            // This reads the shared import log, which is why test parallelization is disabled for
            // the assembly.
            Program.FillLog(logDS);
            return logDS;
        }

        [Fact]
        public void LeaveMarksFoundCardAndWarnsOnDifferentName() {
            // The report's rows are 14 Building header, 15 first card, 16 Stuff header, 17 second
            // card. The Stuff card's name differs from "Стол" in the register, so the only warning
            // is expected on row 17.
            string report = Report(new[] {
                new[] { "0", Building },
                new[] { "0", "1", "1", "0001", "3", "Здание", "30", "Списание", "33", "Акт № 5" },
                new[] { "0", Stuff },
                new[] { "0", "2", "1", "0002", "3", "Стол письменный", "30", "Снятие с учета", "33", "Акт № 6" },
            });

            Assert.True(Import(ImportCardType.Leave, report, Selector(BuildingAndStuff)));

            XmlDocument register = Load(RegisterFile);
            // "Списание" gives Move 4 and "Снятие с учета" gives 2, matching the Moves lookup IDs.
            // The reason goes to ChangeReason.
            Assert.Equal("4", register.SelectSingleNode("/meta/Buildings/Building/Move").InnerText);
            Assert.Equal("Акт № 5", register.SelectSingleNode("/meta/Buildings/Building/ChangeReason").InnerText);
            Assert.Equal("2", register.SelectSingleNode("/meta/Stuffs/Stuff/Move").InnerText);
            // Each updated card adds one modify entry to the history, in report order.
            XmlNodeList history = Load(HistoryFile).SelectNodes("/history/*[type='modify']");
            Assert.Equal(new[] { "Building", "Stuff" }, history.Cast<XmlNode>().Select(n => n.Name));
            Assert.Contains("<Move>4</Move>", history[0]["after"].InnerText);

            DataRow warning = Log().Logs.Rows.Cast<DataRow>().Single();
            Assert.Equal(LogLevel.Warn.Ordinal, warning["Level"]);
            Assert.Equal(17, warning["RowNum"]);
            Assert.Contains("Стол письменный", (string)warning["Message"]);
        }

        [Fact]
        public void PurchaseAddsCardsPastTheHighestNewIdThatDisposalThenFinds() {
            // Columns used: 9 count, 20 balance cost, 30 movement, 31 petition number, 32 petition
            // date, 33 reason. Card 0005 has count 2 and cost 300.
            string receipt = Report(new[] {
                new[] { "0", Stuff },
                new[] { "0", "1", "1", "0005", "3", "Шкаф", "9", "2", "20", "300", "30", "Принятие к учету", "31", "15", "32", "10.12.2019", "33", "Решение № 3" },
                new[] { "0", "2", "1", "0006", "3", "Кресло", "20", "100", "30", "Принятие к учету", "31", "15", "32", "10.12.2019", "33", "Решение № 3" },
            });
            string disposal = Report(new[] {
                new[] { "0", Stuff },
                new[] { "0", "1", "1", "0006", "3", "Кресло", "30", "Списание", "33", "Акт № 8" },
            });

            Assert.True(Import(ImportCardType.Purchase, receipt, Selector(codes => {
                codes.Rows[0]["TypeID"] = (int)ObjectType.Stuff;
                codes.Rows[0]["IsValuable"] = true;
                codes.Rows[0]["SubTypeID"] = "2";
            })));

            XmlNode[] cards = Load(RegisterFile).SelectNodes("/meta/Stuffs/Stuff[OID!='newid3']").Cast<XmlNode>().ToArray();
            // Card OIDs continue after the existing newid3, while the cost records are expected to
            // get newid1 and newid2.
            Assert.Equal(new[] { "newid4", "newid5" }, cards.Select(c => c["OID"].InnerText));
            Assert.Equal(new[] { "newid1", "newid2" }, cards.Select(c => c.SelectSingleNode("EstateCostOnDates/EstateCostOnDate/OID").InnerText));
            foreach (XmlNode card in cards) {
                Assert.Equal(card["OID"].InnerText, card.SelectSingleNode("EstateCostOnDates/EstateCostOnDate/ObjectID").InnerText);
                Assert.Equal(new[] { "1", "15", "10.12.2019", "101.36", "2", "true" },
                    new[] { "Move", "PetitionNo", "PetitionDate", "Code", "SubTypeID", "IsValuable" }.Select(f => card[f].InnerText));
            }
            Assert.Equal("0005", cards[0]["InventoryNo"].InnerText);
            Assert.Equal("2", cards[0]["Count"].InnerText);
            // The balance cost "300" is written with a point and two decimals.
            Assert.Equal("300.00", cards[0].SelectSingleNode("EstateCostOnDates/EstateCostOnDate/BalanceCostValue").InnerText);
            Assert.Equal(2, Load(HistoryFile).SelectNodes("/history/Stuff[type='append']").Count);

            // The disposal report lists inventory number 0006, so Leave has to find the card that
            // the purchase just wrote as newid5.
            Assert.True(Import(ImportCardType.Leave, disposal, Selector(codes => codes.Rows[0]["TypeID"] = (int)ObjectType.Stuff)));

            XmlNode disposed = Load(RegisterFile).SelectSingleNode("/meta/Stuffs/Stuff[OID='newid5']");
            Assert.Equal("4", disposed["Move"].InnerText);
            Assert.Equal("Акт № 8", disposed["Reason"].InnerText);
            Assert.Empty(Log().Logs.Rows);
        }

        [Fact]
        public void ChangeCostCreatesCostOnDateAndUpdatesItOnTheSameDate() {
            // Columns 20, 24 and 29 hold the balance, depreciation and residual values. "1000,5"
            // is expected back as "1000.50".
            string first = Report(new[] {
                new[] { "0", Building },
                new[] { "0", "1", "1", "0001", "3", "Здание", "20", "1000,5", "24", "200", "29", "800,5", "33", "Переоценка" },
            });
            string second = Report(new[] {
                new[] { "0", Building },
                new[] { "0", "1", "1", "0001", "3", "Здание", "20", "2000", "24", "500", "29", "1500", "33", "Переоценка" },
            });

            Assert.True(Import(ImportCardType.ChangeCost, first, Selector(codes => { })));
            XmlNode cost = Load(RegisterFile).SelectSingleNode("/meta/Buildings/Building/EstateCostOnDates/EstateCostOnDate");
            Assert.Equal("01.01.2020", cost["CostDate"].InnerText);
            Assert.Equal("b1", cost["ObjectID"].InnerText);
            Assert.Equal("1000.50", cost["BalanceCostValue"].InnerText);

            // The same report date as the first import, so the existing cost record is updated
            // rather than a second one added: one record with 2000.00 and 1500.00.
            Assert.True(Import(ImportCardType.ChangeCost, second, Selector(codes => { })));
            XmlNodeList costs = Load(RegisterFile).SelectNodes("/meta/Buildings/Building/EstateCostOnDates/EstateCostOnDate");
            Assert.Equal(1, costs.Count);
            Assert.Equal("2000.00", costs[0]["BalanceCostValue"].InnerText);
            Assert.Equal("1500.00", costs[0]["DepreciatedCostValue"].InnerText);
        }

        [Fact]
        public void ReportWithDifferentHeaderIsRefusedNamingTheColumn() {
            // "Износ" replaces the expected "Аморт." caption at column 24.
            string report = Report(new[] { new[] { "0", Building } }, "Износ");

            FileFormatException error = Assert.Throws<FileFormatException>(
                () => Import(ImportCardType.Leave, report, Selector(codes => { })));
            // The message names both the caption found and the expected one, the latter in upper
            // case.
            Assert.Contains("Износ", error.Message);
            Assert.Contains("АМОРТ.", error.Message);
        }

        [Fact]
        public void RowWithoutInventoryNumberIsLoggedAndSkipped() {
            // The row at sheet row 15 has no column 1 value, so it is logged as an error. The next
            // row, 16, still imports, leaving exactly one Building history entry.
            string report = Report(new[] {
                new[] { "0", Building },
                new[] { "0", "1", "3", "Без номера", "30", "Списание", "33", "Акт № 7" },
                new[] { "0", "2", "1", "0001", "3", "Здание", "30", "Списание", "33", "Акт № 7" },
            });

            Assert.True(Import(ImportCardType.Leave, report, Selector(codes => { })));

            DataRow error = Log().Logs.Rows.Cast<DataRow>().Single();
            Assert.Equal(LogLevel.Error.Ordinal, error["Level"]);
            Assert.Equal(15, error["RowNum"]);
            Assert.Equal(1, Load(HistoryFile).SelectNodes("/history/Building").Count);
        }

        [Fact]
        public void CodesSetBeforehandImportRowsWithoutTheSelector() {
            string report = Report(new[] {
                new[] { "0", Building },
                new[] { "0", "1", "1", "0001", "3", "Здание", "30", "Списание", "33", "Акт № 5" },
            });

            // The selector form is created but never shown, because the codes come from SetCodes.
            using (Importer importer = Program.CreateImporter(ImportCardType.Leave, report, RegisterFile, HistoryFile, new CodeSelectorForm())) {
                // The codes are given directly, and PreImport and ImportRows are then called in
                // order, bypassing Import and the selector.
                importer.SetCodes(new Dictionary<string, CodeInfo> { { "101.12", new CodeInfo { ObjType = ObjectType.Building, DoLoad = true } } });
                importer.PreImport();
                importer.ImportRows(new ImportOptions { ImportCardType = ImportCardType.Leave, BalanceDate = new DateTime(2020, 1, 1) });
            }

            Assert.Equal("4", Load(RegisterFile).SelectSingleNode("/meta/Buildings/Building/Move").InnerText);
        }

        [Fact]
        public void SavedCsvKeepsEachMessageInOneField() {
            string file = Path.Combine(_dir, "log.csv");
            LogForm form = new LogForm();
            // The message contains a quote, a semicolon and a line break, all of which must stay
            // inside one CSV field.
            form.logDS.Logs.Rows.Add(17, "Warn", LogLevel.Warn.Ordinal, DateTime.Now, "Имя \"Стол\"; ошибка\r\nдалее");
            form.Shown += (sender, e) => {
                // SaveToTxt is private, so it is called through reflection once the form is on
                // screen, and the form is then closed so ShowDialog returns.
                typeof(LogForm).GetMethod("SaveToTxt", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { file });
                form.Close();
            };
            form.ShowDialog();

            string text = File.ReadAllText(file, Encoding.GetEncoding(1251));
            Assert.StartsWith("17;Warn;", text);
            // Fields are separated by ";", quotes inside a field are doubled, the CRLF is kept
            // inside the quoted field, and each record ends with ";" and a newline. The file is
            // read back as Windows-1251.
            Assert.EndsWith(";\"Имя \"\"Стол\"\"; ошибка\r\nдалее\";" + Environment.NewLine, text);
        }

        [Fact]
        public void CancellingTheSelectorWritesNothing() {
            string report = Report(new[] {
                new[] { "0", Building },
                new[] { "0", "1", "1", "0001", "3", "Здание", "30", "Списание", "33", "Акт № 5" },
            });

            // Cancelling makes Import return false.
            Assert.False(Import(ImportCardType.Leave, report, Selector(codes => { }, false)));

            // Both files must still match their starting text exactly.
            Assert.Equal(Register, File.ReadAllText(RegisterFile));
            Assert.Equal("<history/>", File.ReadAllText(HistoryFile));
        }
    }
}
