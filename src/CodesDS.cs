/*
 * Holds the data behind the code-mapping form. The Codes table has one row per account code, with
 * a load flag, property type, valuable flag, subtype and movement. Three ID/Name lookup tables
 * (EstateTypes, Moves, SubTypes) supply the choices. The constructor builds every table.
 * CodesDataTable overrides row creation so that each row it produces is a CodesRow, which gives
 * typed read access to the columns.
 */
using System;
using System.Data;

namespace EstateCardImport
{
	/// <summary>
	/// Данные формы соответствий: коды счетов и справочники для выпадающих списков
	/// </summary>
	public class CodesDS : DataSet
	{
		/// <summary>
		/// Set only in the constructor, so it always refers to the Codes table registered in
		/// Tables.
		/// </summary>
		public CodesDataTable Codes { get; private set; }

		public CodesDS()
		{
			DataSetName = "CodesDS";
			Codes = new CodesDataTable();
			Tables.Add(Codes);
			// The IDs are int here to match the int TypeID column of Codes. The Moves and SubTypes
			// lookups below use string IDs, matching the string MoveID and SubTypeID columns.
			AddLookup("EstateTypes", typeof(int),
				0, "Здание",
				1, "Помещение",
				2, "Сооружение",
				3, "Транспортное средство",
				4, "Инженерная коммуникация",
				5, "Прочее движимое имущество",
				6, "Объект незавершенного строительства",
				7, "Объект интеллектуальной собственности",
				8, "Автомобильная дорога");
			// ID "0" is also the default of the MoveID column, so a new Codes row starts at "Нет
			// движения".
			AddLookup("Moves", typeof(string),
				"0", "Нет движения",
				"1", "Принятие к учету и оформление ОС, проданных с торгов, в собственность",
				"2", "Снятие с учета и оформление ОС, проданных с торгов, в собственность",
				"3", "Передача на баланс другого ОГВ объектов завещанных наследнику",
				"4", "Списание безвозмездно полученного имущества");
			AddLookup("SubTypes", typeof(string),
				"1", "Машины и оборудование",
				"2", "Производственный и хозяйственный инвентарь",
				"3", "Библиотечный фонд",
				"4", "Прочие основные средства");
		}

		/// <summary>
		/// Добавляет справочник с колонками ID и Name; idNames - пары значений ID и Name
		/// </summary>
		private void AddLookup(string tableName, Type idType, params object[] idNames)
		{
			// Tables.Add with a name already present throws DuplicateNameException, so each lookup
			// name may be added only once.
			DataTable table = Tables.Add(tableName);
			table.Columns.Add("ID", idType);
			table.Columns.Add("Name", typeof(string));
			// idNames is read as alternating ID, Name pairs, so its length must be even; 9 pairs
			// give 18 values and i runs 0, 2, …, 16. An odd trailing ID makes idNames[i + 1] throw
			// IndexOutOfRangeException.
			for (int i = 0; i < idNames.Length; i += 2)
			{
				table.Rows.Add(idNames[i], idNames[i + 1]);
			}
		}

		public class CodesDataTable : DataTable
		{
			public CodesDataTable() : base("Codes")
			{
				// Defaults for a new row are: load it, TypeID 0, not valuable, movement "0". Code,
				// Name and SubTypeID have no default and start as DBNull.
				AddColumn("DoLoad", typeof(bool), "Загружать", true);
				AddColumn("Code", typeof(string), "Счет", null);
				AddColumn("Name", typeof(string), "Наименование", null);
				AddColumn("TypeID", typeof(int), "Вид имущества", 0);
				AddColumn("IsValuable", typeof(bool), "Ценное", false);
				AddColumn("SubTypeID", typeof(string), "Тип", null);
				AddColumn("MoveID", typeof(string), "Движение имущества", "0");
			}

			private void AddColumn(string name, Type type, string caption, object defaultValue)
			{
				DataColumn column = Columns.Add(name, type);
				column.Caption = caption;
				// A null argument means "no default", which leaves the column's DefaultValue at
				// DBNull.
				if (defaultValue != null) column.DefaultValue = defaultValue;
			}

			/// <summary>
			/// Together with NewRowFromBuilder, this makes NewRow and Rows.Add on this table create
			/// CodesRow objects, so callers can cast rows to CodesRow.
			/// </summary>
			protected override Type GetRowType()
			{
				return typeof(CodesRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new CodesRow(builder);
			}
		}

		public class CodesRow : DataRow
		{
			internal CodesRow(DataRowBuilder builder) : base(builder)
			{
			}

			/// <summary>
			/// These are direct casts, so a DBNull value throws InvalidCastException. Code has no
			/// default and must be set before it is read; DoLoad, TypeID and IsValuable always
			/// start with defaults.
			/// </summary>
			public string Code { get { return (string)this["Code"]; } }
			public bool DoLoad { get { return (bool)this["DoLoad"]; } }
			public int TypeID { get { return (int)this["TypeID"]; } }
			public bool IsValuable { get { return (bool)this["IsValuable"]; } }
			/// <summary>
			/// The as-cast turns DBNull into null instead of throwing.
			/// </summary>
			public string MoveID { get { return this["MoveID"] as string; } }
			/// <summary>
			/// Пустой подтип читается как null
			/// </summary>
			public string SubTypeID
			{
				get
				{
					// Both DBNull and "" become null, so callers only need to test for null.
					string value = this["SubTypeID"] as string;
					return String.IsNullOrEmpty(value) ? null : value;
				}
			}
		}
	}
}
