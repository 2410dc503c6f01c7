using System;
using System.Collections.Generic;
using NPOI.SS.UserModel;
namespace EstateCardImport {
    /// <summary>
    /// Класс для импорта объектов отчета "Сведения об изменении стоимости..."
    /// </summary>
    public class ChangeCostImporter : Importer {
        /// <summary>
        /// Создает импортер из документа "Сведения об изменении стоимости...". Колонки с данными
        /// документа: 11, 30, 33 (столбцы в "Activation Report on Leaving.xls")
        /// </summary>
        /// <param name="fileName">Имя файла документа</param>
        /// <param name="writer">Объект для записи строк в Xml-документ</param>
        /// <param name="selector">Интерфейс для выбора типа определяемого объекта</param>
        public ChangeCostImporter(string fileName, ICardWriter writer, ITypeSelector selector) :
            base(fileName, writer, selector) {
            _importCardType = ImportCardType.ChangeCost;
        }
        /// <summary>
        /// Проверяет формат файла "Сведения об изменении стоимости...". Строит исключения в соответствии
        /// с типом ошибки.
        /// </summary>
        protected override void CheckFormat() {
            base.CheckFormat();
            // Header checks are identical to the other report types, so a file from another report
            // can pass this check.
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

        /// <summary>
        /// Cost-change rows do not read the movement column; only the reason is added to the base
        /// fields.
        /// </summary>
        protected override ObjectInfo ParseRow(IRow row, CodeInfo? curType = null) {
            ObjectInfo info = base.ParseRow(row, curType);
            info.Reason = GetStringValue(row.GetCell(33));
            return info;
        }
    }
}
