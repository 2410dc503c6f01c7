using System;
using System.Collections.Generic;
using NPOI.SS.UserModel;
namespace EstateCardImport {
    /// <summary>
    /// Класс для импорта объектов отчета "Сведения о поступлении основных средств..."
    /// </summary>
    public class PurchaseImporter : Importer {
        /// <summary>
        /// Создает импортер из документа "Сведения о поступлении основных средств...". Колонки с данными
        /// документа: 11, 30-33 (столбцы в "Activation Report on Purchasing.xls")
        /// </summary>
        /// <param name="fileName">Имя файла документа</param>
        /// <param name="writer">Объект для записи строк в Xml-документ</param>
        /// <param name="selector">Интерфейс для выбора типа определяемого объекта</param>
        public PurchaseImporter(string fileName, ICardWriter writer, ITypeSelector selector) :
            base(fileName, writer, selector) {
            // The card type is set after the base constructor has run, so the base constructor
            // cannot see the purchase type.
            _importCardType = ImportCardType.Purchase;
        }
        /// <summary>
        /// Проверяет формат файла "Сведения о поступлении основных средств...". Строит исключения в соответствии
        /// с типом ошибки.
        /// </summary>
        protected override void CheckFormat() {
            base.CheckFormat();
            // Keys are {row, column} pairs, both zero-based. Header row 11 must name columns 30 to
            // 33, compared case-insensitively after trimming.
            Dictionary<int[], string> colNames = new Dictionary<int[], string> {
                { new int[] { 11, 30 }, "ДВИЖЕНИЕ ИМУЩЕСТВА" },
                { new int[] { 11, 31 }, "№ ХОДАТАЙСТВА" },
                { new int[] { 11, 32 }, "ДАТА ХОДАТАЙСТВА" },
                { new int[] { 11, 33 }, "ОСНОВАНИЕ" },
            };
            foreach (KeyValuePair<int[], string> pair in colNames) {
                // Cells are read by column number, and a missing cell comes back blank; a missing
                // header row or a cell that is not a string throws here and not as a format error.
                string cellVal = _sheet.GetRow(pair.Key[0]).GetCell(pair.Key[1]).StringCellValue;
                if (cellVal.Trim().ToUpper() != pair.Value) {
                    throw new FileFormatException("Название колонки " + cellVal + " не совпадает с " + pair.Value);
                }
            }
        }

        protected override ObjectInfo ParseRow(IRow row, CodeInfo? curType = null) {
            // The base parse runs first, and the purchase-only fields are then filled on the
            // returned copy of the struct.
            ObjectInfo info = base.ParseRow(row, curType);
            string move = GetStringValue(row.GetCell(30));
            // The movement field is required for receipts; an empty cell fails the row before the
            // petition fields are read.
            if (String.IsNullOrEmpty(move)) {
                throw new FormatException("Поле \"Движение имущества\" обязательно для заполнения.");
            }
            info.Move = GetMoveString(move, info.RowNum);
            info.PetitionNo = GetStringValue(row.GetCell(31));
            info.PetitionDate = GetDateValue(row.GetCell(32));
            info.Reason = GetStringValue(row.GetCell(33));
            return info;
        }
    }
}
