using System;
using NPOI.SS.UserModel;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using System.Text.RegularExpressions;

namespace EstateCardImport
{
	/// <summary>
	/// Класс, управляющий процессом загрузки
	/// </summary>
    public class Importer : IDisposable
    {
		/// <summary>
		/// Имя файла, из которого загружаются данные
		/// </summary>
		private string _fileName;
		protected ImportCardType _importCardType;

		/// <summary>
		/// Номер строки, с которой начинается таблица основных средств
		/// </summary>
		private const int _tableStartRow = 13;
		/// <summary>
		/// Код формы КУД 700070
		/// </summary>
		private const string _formCode = "00078634";

		/// <summary>
		/// Загружаемая книга *.xls
		/// </summary>
		protected IWorkbook _book = null;
		/// <summary>
		/// Текущая таблица в загружаемой книге *.xls
		/// </summary>
		protected ISheet _sheet = null;

        // Поток, связанный с файлом, загружаемом книгой
        private FileStream _stream = null;
        // Флаг - указывает удален ли объект
        private bool _disposed = false;

        // класс, ответственный за вывод загруженных данных в файл или базу
        private ICardWriter _writer = null;
        // интерфейс окна для вывода результатов, а также запроса дополнительных сведений
        private ITypeSelector _selector = null;
        // соответствие счетов и типов основных средств
        private Dictionary<string, CodeInfo> _codes = null;

        /// <summary>
        /// 1049 is the ru-RU culture. Dates and decimals use its comma separator.
        /// </summary>
        private readonly CultureInfo _ci = CultureInfo.GetCultureInfo(1049);  // russian culture

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="fileName">Имя загружаемого файла</param>
        /// <param name="writer">Интрефейс для записи загруженных данных</param>
        /// <param name="selector">Интерфейс окна для вывода ошибок, а также запроса сопоставления счетов кодам типов имуществ</param>
        public Importer(string fileName, ICardWriter writer, ITypeSelector selector)
        {
			if (writer == null) throw new ArgumentNullException("writer");
			if (selector == null) throw new ArgumentNullException("selector");
            if (String.IsNullOrEmpty(fileName)) throw new ArgumentNullException("fileName");

            _fileName = fileName;
            _writer = writer;
            _selector = selector;
        }

        /// <summary>
        /// Тест формата инвентарной карточки основных средств
        /// </summary>
        protected virtual void CheckFormat ()
        {
			// Keys are {row, column} pairs of header cells, and the values are the expected
			// upper-case captions. The arrays are only iterated and never looked up, so reference
			// keys are fine.
			Dictionary<int[], string> rowCollNames = new Dictionary<int[], string>
			{
				{ new int[] {10, 0}, "№ П.П." },
				{ new int[] {11, 1}, "ИНВ. НОМЕР" },
				{ new int[] {11, 3}, "НАИМЕНОВАНИЕ" },
				{ new int[] {11, 9}, "КОЛ-ВО" },
				{ new int[] {11, 11}, "ДАТА ВВОДА" },
				{ new int[] {11, 15}, "СРОК ИСП." },
				{ new int[] {11, 16}, "ФАКТИЧЕСКИЙ СРОК ЭКСПЛУАТАЦИИ" },
				{ new int[] {11, 18}, "МЕС. НОРМА %" },
				{ new int[] {11, 20}, "БАЛАНСОВАЯ" },
                { new int[] {11, 24}, "АМОРТ." },
                { new int[] {11, 29}, "ОСТАТОЧНАЯ" }
			};

			foreach (KeyValuePair<int[], string> rowColl in rowCollNames)
			{
                // The header cells must be string cells. A numeric header makes StringCellValue
                // throw, and PreImport rewraps that as a generic format error.
                string value = _sheet.GetRow(rowColl.Key[0]).GetCell(rowColl.Key[1]).StringCellValue;
				if (value.Trim().ToUpper() != rowColl.Value)
				{
					throw new FileFormatException($"Название колонки {value} не совпадает с {rowColl.Value}");
				}
			}
        }

		/// <summary>
		/// Загружает двоичные данные файла, открывает нужную книгу и текущую таблицу
		/// </summary>
		private void LoadFile()
		{
			if (!File.Exists(_fileName)) throw new FileNotFoundException($"Файл {_fileName} не существует.");
			string extension = Path.GetExtension(_fileName).ToLower();
			if (extension == ".xls" || extension == ".xlsx")
			{
				// FileShare.ReadWrite lets the file be read while the spreadsheet program still
				// has it open. A stream left by an earlier load is closed first.
				if (_stream != null) _stream.Dispose();
				_stream = new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				_book = WorkbookFactory.Create(_stream);
			}
			else
				throw new FileLoadException("Файл " + _fileName + " имеет некорректное расширение.");
			// Missing cells come back as blanks rather than null, so GetCell(...) chains do not
			// throw on empty cells. Missing rows still do.
			_book.MissingCellPolicy = MissingCellPolicy.CREATE_NULL_AS_BLANK;
			_sheet = _book.GetSheetAt(0);
		}

		/// <summary>
		/// Возвращает дату отчета из заголовка таблицы у формы КУД 700070
		/// </summary>
		/// <returns>Дата отчета</returns>
		private DateTime GetCardDate()
		{
			// Expects text like "на 01.01.2020" in cell F3 (row 2, column 5). The "на " prefix is
			// removed and the rest is parsed in ru-RU.
			string s = _sheet.GetRow(2).GetCell(5).StringCellValue.Trim().Replace("на ", "");
			return DateTime.Parse(s, _ci, DateTimeStyles.None);
		}

		/// <summary>
		/// Проверяет, может ли строка быть преобразована к целому числу типа int.
		/// Используется для того, чтобы опредлить, что строка является данными об основном средстве, а не кодом его категории
		/// </summary>
		/// <param name="str">Строка для преобразования</param>
		private static bool IsInt(string str)
		{
			int temp;
			return int.TryParse(str, out temp);
		}

		/// <summary>
		/// Преобразует строку, содержащую дробное число вида 12.34 или 12,34, в выбранном рабочем формате 12,34
		/// </summary>
		/// <param name="arg">Данные для преобразования</param>
		/// <returns>Строка дробного числа, преобразованная к виду, принятому в приложении (с запятой)</returns>
		private decimal GetDecimal (string arg)
		{
			// Dots become commas so that both 12.34 and 12,34 parse in ru-RU. A value with a dot
			// used as a thousands separator would then hold two commas.
			return decimal.Parse(arg.Replace('.', ','), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, _ci);
		}

		/// <summary>
		/// Устанавливает список кодов счетов и их соответствий основным средствам
		/// </summary>
		/// <param name="codes">Список кодов счетов и их соответствий основным средствам</param>
		public void SetCodes (IEnumerable<KeyValuePair<string, CodeInfo>> codes)
		{
			if (codes != null)
			{
				// A new map, because before Import has run _codes is still null. Import replaces it
				// with the selector's result.
				_codes = new Dictionary<string, CodeInfo>();
				foreach (KeyValuePair<string, CodeInfo> info in codes)
				{
					_codes.Add(info.Key, info.Value);
				}
			} 
		}

        public void PreImport()
        {
			LoadFile();
            try
            {
                CheckFormat();
            }
            catch (FileFormatException)
            {
				// Format mismatches keep their specific message. Any other failure, such as a
				// missing row or a non-string cell, becomes a generic wrong-format error.
				throw;
			}
            catch (Exception)
            {
				throw new Exception("Файл имеет неверный формат");
            }
        }

        /// <summary>
        /// Выполняет загрузку данных из обрабатываемого файла, выполняя все необходимые проверки.
        /// </summary>
        public void ImportRows (ImportOptions options)
        {
			_writer.Init(options);
			int rowIndex = _tableStartRow - 1;
			CodeInfo curType = default(CodeInfo);
			string objectCode = "";
			string objectName;
			// The loop has no bound other than the "Итого" row. A sheet without that row ends in a
			// failed GetRow, which returns null and throws.
			while (true)
			{
				rowIndex++;
				IRow row = _sheet.GetRow(rowIndex);
				objectName = GetStringValue(row.GetCell(0));
				// An exact match on "Итого" ends the table. Subtotals containing "ИТОГО ПО" are
				// skipped.
				if (objectName == "Итого")
				{
					break;
				}
				if (objectName.ToUpper().Contains("ИТОГО ПО"))
				{
					continue;
				}
				// A row whose first cell is not an integer is a group header, and it sets the
				// account code for the asset rows that follow. A numeric cell such as 5 becomes
				// "5", which parses as an int.
				if (!IsInt(objectName))
				{
					objectCode = GetObjectCode(objectName);
					if (!_codes.ContainsKey(objectCode)) throw new InvalidDataException("Не задан тип имущества для счета: \"" + objectCode + "\"");
					curType = _codes[objectCode];
				}
				else
				{
					// If an asset row comes before any group header, curType is the default value.
					// DoLoad is then false and the row is skipped.
					if (!curType.DoLoad)
					{
						continue;
					}

					// разбираем строку с данными
					try
					{
						ObjectInfo info = ParseRow(row, curType);
						// Group-level settings override whatever ParseRow set for these fields.
						info.Code = objectCode;
						info.Type = curType.ObjType;
						info.IsValuable = curType.IsValuable;
						info.SubTypeID = curType.SubTypeID;
						_writer.WriteRowInfo(info);
					}
					catch (Exception ex)
					{
						// Reports the 1-based spreadsheet row number. The message also includes
						// the inner exception's full text.
						throw new Exception("При импорте файла на строке " + (rowIndex + 1).ToString() + " произошла ошибка: " + ex.ToString(), ex);
					}
				}
			}

			_writer.Save();
		}

		/// <summary>
		/// Выполняет загрузку данных из обрабатываемого файла на форме КУД700070, выполняя все необходимые проверки и
		/// осуществляет запрос соответствий кодов счетов и кодов видов имущества с помощью интерфейса ITypeSelector и
		/// его реализации
		/// </summary>
		/// <returns>true в случае успешного импорта данных, false - отмена импорта</returns>
		public bool Import()
		{
			PreImport();
			ImportOptions options = new ImportOptions { ImportCardType = _importCardType, BalanceDate = GetCardDate() };
			_codes = _selector.GetCodeInfo(GetCodes(), options);
			// A null result from the selector means the user cancelled, and nothing is written.
			if (_codes == null) return false;
			ImportRows(options);
			return true;
		}

		/// <summary>
		/// Возвращает список кодов счетов из обрабатываемого экселевского файла и их описаний
		/// </summary>
		/// <returns>Список кодов счетов и их описаний</returns>
		public ICollection<string> GetCodes()
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			int rowIndex = _tableStartRow - 1;
			while (true)
			{
				rowIndex++;
				IRow row = _sheet.GetRow(rowIndex);
				var firstCell = row.GetCell(0);
				string objectName = GetStringValue(firstCell);
				if (objectName == "Итого")
				{
					break;
				}
				if (objectName.ToUpper().Contains("ИТОГО ПО"))
				{
					continue;
				}
				if (!IsInt(objectName))
				{
					// Add throws if the same group header text appears twice in the sheet.
					dict.Add(objectName, null);
				}
			}
			return dict.Keys;
		}

		/// <summary>
		/// Возвращает код счета из страки, содержащей название группы имуществ
		/// </summary>
		/// <param name="str">Строка, содержащая название группы имуществ</param>
		/// <returns>Код счета</returns>
		public static string GetObjectCode (string str)
		{
			// The code is the first whitespace-separated token. For "101.34 Машины (прочее)" the
			// code is "101.34". A single word with no space fails to match.
			Match m = Regex.Match(str.Trim(), @"^(.+?)\s+.+$");
			if (!m.Success) throw new InvalidDataException("Не удалось определить тип объекта по названию группы: \"" + str +"\"");
			return m.Groups[1].Value;
		}

		/// <summary>
		///  Возвращает описание счета из строки, содержащей название группы имуществ
		/// </summary>
		/// <param name="str">Строка, содержащая название группы имуществ</param>
		/// <returns>Описание счета</returns>
		public static string GetObjectDescription (string str)
		{
			// Takes the text inside the last closing parenthesis at the end of the line. For "101
			// Машины (прочее)" the result is "прочее", and without parentheses it is an empty
			// string.
			Match m = Regex.Match(str.Trim(), @"^.+?\((.+)\)$");
			if (m.Success)
			{
				return m.Groups[1].Value;
			}
			return "";
		}

		/// <summary>
		/// Разбирает строку и конвертирует в информацию об имуществе 
		/// </summary>
		/// <param name="row">Загружаемая строка</param>
		protected virtual ObjectInfo ParseRow(IRow row, CodeInfo? curType = null)
		{
			ObjectInfo info = new ObjectInfo();
			info.RowNum = row.RowNum + 1;
			info.InvNo = GetStringValue(row.GetCell(1));
			info.Name = GetStringValue(row.GetCell(3));
			string count = GetStringValue(row.GetCell(9));
			// A fractional count is cut toward zero, so 2,7 becomes 2. An empty count defaults to
			// 1.
			if (!String.IsNullOrEmpty(count)) info.Count = (int)GetDecimal(count); else info.Count = 1;
			info.Date = GetDateValue(row.GetCell(11));
			string balanceCost = GetStringValue(row.GetCell(20));
			if (!String.IsNullOrEmpty(balanceCost)) info.BalanceCost = GetDecimal(balanceCost);
			string amortCost = GetStringValue(row.GetCell(24));
			if (!String.IsNullOrEmpty(amortCost)) info.AmortCost = GetDecimal(amortCost);
			string remainCost = GetStringValue(row.GetCell(29));
			if (!String.IsNullOrEmpty(remainCost)) {
				try {
					info.RemainCost = GetDecimal(remainCost);
				}
				catch (Exception)
				{
					// The new exception carries only the raw cell text and drops the parse error.
					throw new Exception(remainCost);
				}
			}

            if (curType.HasValue)
            {
                switch (_importCardType)
                {
                    case ImportCardType.Leave:
						// The move type is used only for Leave imports. None gives an empty
						// string, and any other value gives its numeric code.
						info.Move = curType.Value.MoveType == MoveType.None ? "" : ((int)curType.Value.MoveType).ToString();
                        break;
                }
            }

			return info;
		}

		/// <summary>
		/// Получает строковое значение ячейки. Если ячейка содержит только пробелы, функция вернет null
		/// </summary>
		/// <param name="cell">Ячейка</param>
		/// <returns>Строка</returns>
		protected static string GetStringValue(ICell cell)
		{
			if (cell == null) return null;
			string value;
			switch (cell.CellType)
			{
				case CellType.Numeric:
					// The current culture formats numbers, which in ru-RU gives "12,34".
					// GetDecimal accepts both separators.
					value = cell.NumericCellValue.ToString();
					break;
				case CellType.Boolean:
					value = cell.BooleanCellValue ? "1" : "0";
					break;
				case CellType.Blank:
				case CellType.Unknown:
				case CellType.Error:
					value = "";
					break;
				case CellType.Formula:
					// Formula cells are read by their cached result: text as text, anything else as
					// numeric.
					value = cell.CachedFormulaResultType == CellType.String ? cell.StringCellValue.Trim() : cell.NumericCellValue.ToString();
					break;
				default:
					value = cell.StringCellValue.Trim();
					break;
			}
			return value;
		}

		/// <summary>
		/// Получает значение даты в ячейке
		/// </summary>
		/// <param name="cell">Ячейка</param>
		/// <returns>DateTime?</returns>
		protected static DateTime? GetDateValue(ICell cell)
		{
			string value = GetStringValue(cell);
			if (String.IsNullOrEmpty(value)) return null;
			// Numeric cells are read as dates through NPOI's serial conversion, not through
			// FromExcelDate.
			if (cell.CellType == CellType.Numeric) return cell.DateCellValue;

			DateTime dt;
			if (DateTime.TryParse(value, CultureInfo.GetCultureInfo(1049), DateTimeStyles.None, out dt)) return dt; // russian culture
			int dtNum;
			if (int.TryParse(value, out dtNum)) return FromExcelDate(dtNum);
			return null;
		}

		private static DateTime FromExcelDate(int date)
		{
			// Serial numbers above 59 are shifted by one day because Excel counts a nonexistent 29
			// Feb 1900. For example, 61 gives 1 Mar 1900.
			if (date > 59) date--; //Excel/Lotus 2/29/1900 bug   
			return new DateTime(1899, 12, 31).AddDays(date);
		}

		#region IDisposable Members
		/// <summary>
		/// Деструктор класса
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!this._disposed)
			{
				if (disposing)
				{
					// Освобождаем управляемые ресурсы
					if (_stream != null)
					{
						_stream.Dispose();
						_stream = null;
					}
				}
				_disposed = true;
			}
		}

		/// <summary>
		/// Освобождает все ресурсы, используемые текущим объектом <see cref="Importer"/>.
		/// </summary>
		public void Dispose()
		{
			// Вызов более специализированной перегрузки Dispose.
			// Параметр disposing - true для отличия от вызова финализатора.
			Dispose(true);
			// Подавление финализации для предотвращения повторного вызова деструктора.
            GC.SuppressFinalize(this);
		}
		#endregion

		#region MoveType Members
		protected string GetMoveString(string move, int rowNum)
		{
			// Matching is by word stem in the order taken, removed, transfer, write-off, returning
			// codes "1" to "4". The first stem found wins, and text matching none of them throws
			// with the row number.
			if (move.IndexOf("приняти", StringComparison.CurrentCultureIgnoreCase) > -1)
			{
				return "1";
			}
			else if (move.IndexOf("сняти", StringComparison.CurrentCultureIgnoreCase) > -1)
			{
				return "2";
			}
			else if (move.IndexOf("передач", StringComparison.CurrentCultureIgnoreCase) > -1)
			{
				return "3";
			}
			else if (move.IndexOf("списани", StringComparison.CurrentCultureIgnoreCase) > -1)
			{
				return "4";
			}
			else
			{
				throw new Exception(String.Format("Некорректное значение поля \"Движение имущества\": {0}, строка {1}", move, rowNum));
			}
		}
		#endregion
	}
}
