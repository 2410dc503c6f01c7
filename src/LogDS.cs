using System;
using System.Data;

namespace EstateCardImport {
    /// <summary>
    /// Сообщения импорта для окна логирования
    /// </summary>
    public class LogDS : DataSet {
        public DataTable Logs { get; private set; }

        public LogDS() {
            DataSetName = "LogDS";
            Logs = Tables.Add("Logs");
            // RowNum пуст, если сообщение не относится к строке файла; Level - порядковый номер уровня NLog.
            Logs.Columns.Add("RowNum", typeof(int)).Caption = "Строка";
            Logs.Columns.Add("LevelCaption", typeof(string)).Caption = "Уровень";
            Logs.Columns.Add("Level", typeof(int)).Caption = "Код уровня";
            Logs.Columns.Add("Date", typeof(DateTime)).Caption = "Дата";
            Logs.Columns.Add("Message", typeof(string)).Caption = "Сообщение";
        }
    }
}
