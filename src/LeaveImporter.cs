using System;
using System.Collections.Generic;
using NPOI.SS.UserModel;
namespace EstateCardImport {
    /// <summary>
    /// Класс для импорта объектов отчета "Сведения о выбытии основных средств..."
    /// </summary>
    public class LeaveImporter : Importer {
        /// <summary>
        /// Создает импортер из документа "Сведения о выбытии основных средств...". Колонки с данными
        /// документа: 11, 30, 33 (столбцы в "Activation Report on Leaving.xls")
        /// </summary>
        /// <param name="fileName">Имя файла документа</param>
        /// <param name="writer">Объект для записи строк в Xml-документ</param>
        /// <param name="selector">Интерфейс для выбора типа определяемого объекта</param>
        public LeaveImporter(string fileName, ICardWriter writer, ITypeSelector selector) :
            base(fileName, writer, selector) {
            _importCardType = ImportCardType.Leave;
        }
        /// <summary>
        /// Проверяет формат файла "Сведения о выбытии основных средств...". Строит исключения в соответствии
        /// с типом ошибки.
        /// </summary>
        protected override void CheckFormat() {
            base.CheckFormat();
            // The same four headers as for receipts are checked, even though petition columns 31
            // and 32 are not read for disposals.
            Dictionary<int[], string> colNames = new Dictionary<int[], string> {
                { new int[] { 11, 30 }, "ДВИЖЕНИЕ ИМУЩЕСТВА" },
                { new int[] { 11, 31 }, "№ ХОДАТАЙСТВА" },
                { new int[] { 11, 32 }, "ДАТА ХОДАТАЙСТВА" },
                { new int[] { 11, 33 }, "ОСНОВАНИЕ" },
            };
            foreach (KeyValuePair<int[], string> pair in colNames) {
                string cellVal = _sheet.GetRow(pair.Key[0]).GetCell(pair.Key[1]).StringCellValue;
                if (cellVal.Trim().ToUpper() != pair.Value) {
                    throw new FileFormatException("Название колонки " + cellVal + " не совпадает с " + pair.Value);
                }
            }
        }

        protected override ObjectInfo ParseRow(IRow row, CodeInfo? curType = null) {
            // Disposal rows keep the base fields and add only the movement and the reason.
            ObjectInfo info = base.ParseRow(row, curType);
            string move = GetStringValue(row.GetCell(30));
            // An empty movement cell fails the row, because the movement is required for a
            // disposal.
            if (String.IsNullOrEmpty(move))
                throw new FormatException("Поле \"Движение имущества\" обязательно для заполнения.");
            info.Move = GetMoveString(move, info.RowNum);
            info.Reason = GetStringValue(row.GetCell(33));
            return info;
        }
    }
}
