using System;
namespace EstateCardImport {
    /// <summary>
    /// Информация из строки файла, содержащей описание объекта
    /// </summary>
    public struct ObjectInfo {
        /// <summary>
        /// Номер строки в файле
        /// </summary>
        public int RowNum;
        /// <summary>
        /// Инвентарный номер
        /// </summary>
        private string _InvNo;
        /// <summary>
        /// Setting this trims the value to 50 characters; null and empty strings are kept as they
        /// are.
        /// </summary>
        public string InvNo { get { return _InvNo; } set { _InvNo = TrimLength(value, 50); } }
        /// <summary>
        /// Наименование
        /// </summary>
        private string _Name;
        /// <summary>
        /// Names longer than 500 characters are cut silently and not rejected.
        /// </summary>
        public string Name { get { return _Name; } set { _Name = TrimLength(value, 500); } }
        /// <summary>
        /// Дата ввода в эксплуатацию
        /// </summary>
        public DateTime? Date;
        /// <summary>
        /// Балансовая стоимость
        /// </summary>
        public decimal? BalanceCost;
        /// <summary>
        /// Амортизация
        /// </summary>
        public decimal? AmortCost;
        /// <summary>
        /// Остаточная стоимость
        /// </summary>
        public decimal? RemainCost;
        /// <summary>
        /// Тип объекта.
        /// </summary>
        public ObjectType Type;
        /// <summary>
        /// Необходимо только для объектов с типом "Car" или "Stuff".
        /// </summary>
        public int Count;
        /// <summary>
        /// Код подраздела КОФГ, которому принадлежит данный объект. Подходит не для всех типов объектов.
        /// </summary>
        public string Code;
        /// <summary>
        /// Номер ходатайства
        /// </summary>
        private string _PetitionNo;
        /// <summary>
        /// Petition numbers are limited to 64 characters when assigned.
        /// </summary>
        public string PetitionNo { get { return _PetitionNo; } set { _PetitionNo = TrimLength(value, 64); } }
        /// <summary>
        /// Дата ходатайства
        /// </summary>
        public DateTime? PetitionDate;
        /// <summary>
        /// Основание
        /// </summary>
        public string Reason;
        /// <summary>
        /// Значение движения имущества. Если null, движение имущества отсутствует.
        /// </summary>
        public string Move;
        /// <summary>
        /// Тип работ, проведенных по объекту. Необходимо при импорте реконструкции или достройки.
        /// </summary>
        public string SubTypeID;
        /// <summary>
        /// Является ли ИН ценным. Применимо только для объектов импорта Startup.
        /// </summary>
        public bool IsValuable;
        /// <summary>
        /// Ограничивает строку str указанной длиной.
        /// </summary>
        /// <param name="str">Строка</param>
        /// <param name="maxLength">Максимальная длина</param>
        /// <returns>Ограниченная строка</returns>
        private string TrimLength(string str, int maxLength) {
            // Null passes through unchanged, so a missing value stays null and does not become an
            // empty string.
            if (String.IsNullOrEmpty(str))
                return str;
            // Math.Min keeps Substring within range for strings shorter than the limit. For
            // example, a 70-character value with a limit of 64 keeps its first 64 characters.
            return str.Substring(0, Math.Min(maxLength, str.Length));
        }
    }
}
