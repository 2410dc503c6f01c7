/*
 * Command-line entry point. It parses four arguments: the import kind, the report file, the
 * register XML and the history XML. CreateImporter builds the matching importer with a
 * CodeSelectorForm, and Import runs it. If the import succeeds, the messages gathered in
 * CardWriter.LogTarget are copied into a LogDS and shown in the log window. A bad argument count
 * or kind prints usage, an exception shows an error box, and a false result from Import ends the
 * program silently.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NLog;

namespace EstateCardImport
{
    public static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // This must run before any control is created; the CodeSelectorForm below is
            // constructed before Application.Run.
            Application.EnableVisualStyles();
            ImportCardType importCardType;
            Importer importer = null;
            // Enum.TryParse also accepts numeric text. An undefined number such as "7" parses,
            // CreateImporter then returns null, and the usage line is printed.
            if (args.Length == 4 && Enum.TryParse(args[0], out importCardType))
            {
                importer = CreateImporter(importCardType, args[1], args[2], args[3], new CodeSelectorForm());
            }
            if (importer == null)
            {
                Console.WriteLine("Использование: EstateCardImport.exe <Purchase|Leave|ChangeCost> <отчет.xls|.xlsx> <реестр.xml> <история.xml>");
                return;
            }
            // The importer is disposed before the log window opens, and also when Import throws.
            using (importer)
            {
                try
                {
                    // A false result, for example after the selector is cancelled, exits without
                    // showing the log.
                    if (!importer.Import()) return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            LogForm logForm = new LogForm();
            FillLog(logForm.logDS);
            Application.Run(logForm);
        }

        /// <summary>
        /// Создает импортер отчета указанного вида вместе с его записывателем; null для вида, который не загружается
        /// </summary>
        public static Importer CreateImporter(ImportCardType importCardType, string fileName, string xmlFileName,
            string xmlHistoryFileName, ITypeSelector selector)
        {
            switch (importCardType)
            {
                case ImportCardType.Purchase:
                    return new PurchaseImporter(fileName, new PurchaseWriter(xmlFileName, xmlHistoryFileName), selector);
                case ImportCardType.Leave:
                    return new LeaveImporter(fileName, new LeaveWriter(xmlFileName, xmlHistoryFileName), selector);
                case ImportCardType.ChangeCost:
                    return new ChangeCostImporter(fileName, new ChangeCostWriter(xmlFileName, xmlHistoryFileName), selector);
            }
            return null;
        }

        /// <summary>
        /// Переносит сообщения последнего импорта в таблицу окна логирования
        /// </summary>
        public static void FillLog(LogDS logDS)
        {
            // Events are copied while holding the collection's SyncRoot, so the list is not
            // enumerated while another holder of that lock adds to it.
            lock (CardWriter.LogTarget.Logs.SyncRoot)
            {
                foreach (LogEventInfo logEvent in CardWriter.LogTarget.Logs)
                {
                    string message = logEvent.FormattedMessage;
                    object rowNum = DBNull.Value;
                    Match row = CardWriter.RowRegex.Match(message);
                    // RowRegex locates the row mention in the message, and RowNumRegex takes the
                    // number from that match. Messages without a mention keep DBNull, which leaves
                    // the Строка column empty.
                    if (row.Success) rowNum = int.Parse(CardWriter.RowNumRegex.Match(row.Value).Value);
                    // The values are in LogDS column order: RowNum, LevelCaption, Level, Date,
                    // Message.
                    logDS.Logs.Rows.Add(rowNum, logEvent.Level.Name, logEvent.Level.Ordinal, logEvent.TimeStamp, message);
                }
            }
        }
    }
}
