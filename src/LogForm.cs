/*
 * Shows the rows of table Logs in the public logDS data set in a read-only grid, tints each cell
 * by the row's log level, and saves the table to a file. On load every grid header takes the
 * caption of its data column, and the binding source is bound to logDS again. The Save menu picks
 * the writer by file extension: .csv and .txt become semicolon text, .xls and .xlsx an NPOI
 * workbook, and .xml the table's own XML. Any failure, including an unknown extension, is shown in
 * an error box.
 */
using NLog;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EstateCardImport {
    public partial class LogForm : Form {
        /// <summary>
        /// Windows-1251 code page, used only for the text export.
        /// </summary>
        private readonly System.Text.Encoding _writeEncoding = System.Text.Encoding.GetEncoding(1251);
        public LogForm() {
            InitializeComponent();
        }
        private void btnOk_Click(object sender, EventArgs e) {
            this.Close();
        }

        private void LogForm_Load(object sender, EventArgs e) {
            foreach (DataGridViewColumn col in dgvLogs.Columns) {
                // Each column's DataPropertyName must name a column of Logs, otherwise the lookup
                // returns null and this line throws.
                col.HeaderText = logDS.Logs.Columns[col.DataPropertyName].Caption;
            }
            logsBindingSource.DataSource = logDS;
        }

        private void dgvLogs_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
            if (e.RowIndex < 0) return;
            // Reads the hidden Level column, which must hold an int NLog ordinal; only Error and
            // Warn rows get a colour, while Info, Debug, Trace and Fatal keep the default.
            LogLevel level = LogLevel.FromOrdinal((int)dgvLogs["Level", e.RowIndex].Value);
            if (level == LogLevel.Error)
                dgvLogs[e.ColumnIndex, e.RowIndex].Style.BackColor = Color.MistyRose;
            if (level == LogLevel.Warn)
                dgvLogs[e.ColumnIndex, e.RowIndex].Style.BackColor = Color.Linen;
        }

        #region Выгрузка таблицы логов в разные типы файлов

        /// <summary>
        /// Text export for .csv and .txt; the file is overwritten, not appended to.
        /// </summary>
        private void SaveToTxt(string fileName) {
            // Leaves out the empty new-row line when the grid shows one; the designer turns it
            // off, so every row counts.
            int rowCount = dgvLogs.RowCount - (dgvLogs.AllowUserToAddRows ? 1 : 0);
            using (StreamWriter stream = new StreamWriter(fileName, false, _writeEncoding)) {
                for (int i = 0; i < rowCount; i++) {
                    string str = "";
                    foreach (DataGridViewColumn col in dgvLogs.Columns) {
                        if (!col.Visible) continue;
                        // Only visible columns are written, so the hidden Level ordinal does not
                        // appear. A null cell gives an empty field, and every field, including the
                        // last, ends with a semicolon. A value with a semicolon, a quote or a line
                        // break is put in quotes, and its own quotes are doubled.
                        string value = dgvLogs[col.Index, i].Value?.ToString();
                        if (value != null && value.IndexOfAny(new[] { ';', '"', '\r', '\n' }) >= 0)
                            value = "\"" + value.Replace("\"", "\"\"") + "\"";
                        str += value + ";";
                    }
                    stream.WriteLine(str);
                }
            }
        }

        private void SaveToExcel2003(string fileName) {
            SaveToExcel(new NPOI.HSSF.UserModel.HSSFWorkbook(), fileName);
        }

        private void SaveToExcel2007(string fileName) {
            SaveToExcel(new NPOI.XSSF.UserModel.XSSFWorkbook(), fileName);
        }

        /// <summary>
        /// Both Excel formats get the same layout: visible headers in bold on row 0, data from row
        /// 1, and every cell stored as text with thin borders.
        /// </summary>
        private void SaveToExcel(NPOI.SS.UserModel.IWorkbook workbook, string fileName) {
            //Создаем шрифт для использования в стиле ячеек заголовка
            NPOI.SS.UserModel.IFont fontHead = workbook.CreateFont();
            fontHead.FontHeightInPoints = 11;
            fontHead.FontName = "Calibri";
            fontHead.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

            //Создаем стиль ячейки заголовка
            NPOI.SS.UserModel.ICellStyle headerStyle = workbook.CreateCellStyle();
            headerStyle.SetFont(fontHead);
            headerStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            headerStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            headerStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            headerStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;

            //Создаем шрифт для использования в стиле ячеек с данными
            NPOI.SS.UserModel.IFont fontData = workbook.CreateFont();
            fontData.FontHeightInPoints = 11;
            fontData.FontName = "Calibri";

            //Создаем стиль ячейки с данными
            NPOI.SS.UserModel.ICellStyle dataStyle = workbook.CreateCellStyle();
            dataStyle.SetFont(fontData);
            dataStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            dataStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            dataStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            dataStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;

            int rowCount = dgvLogs.RowCount - (dgvLogs.AllowUserToAddRows ? 1 : 0);
            //Создаем лист
            NPOI.SS.UserModel.ISheet sheet = workbook.CreateSheet("Лист1");

            //Создаем заголовки колонок
            NPOI.SS.UserModel.IRow headRow = sheet.CreateRow(0);
            // Counts only visible columns so the sheet has no gaps: with Level hidden, grid
            // columns 0, 1, 3, 4 land in sheet columns 0, 1, 2, 3.
            int colIndex = 0;
            foreach (DataGridViewColumn col in dgvLogs.Columns) {
                if (!col.Visible) continue;
                NPOI.SS.UserModel.ICell cell = headRow.CreateCell(colIndex);
                cell.CellStyle = headerStyle;
                cell.SetCellValue(col.HeaderText);
                colIndex++;
            }

            //Создаем заполнение данными
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++) {
                NPOI.SS.UserModel.IRow row = sheet.CreateRow(rowIndex + 1);
                colIndex = 0;
                foreach (DataGridViewColumn col in dgvLogs.Columns) {
                    if (!col.Visible) continue;
                    object o = dgvLogs[col.Index,rowIndex].Value;
                    NPOI.SS.UserModel.ICell cell = row.CreateCell(colIndex);
                    cell.CellStyle = dataStyle;
                    // Numbers and dates are written as their ToString text, not as typed cell
                    // values.
                    cell.SetCellValue(o.ToString());
                    colIndex++;
                }
            }

            // Starts from the grid's column count, which is never less than the number of sheet
            // columns used, and walks down to 0.
            colIndex = dgvLogs.Columns.Count;

            while (colIndex >= 0) {
                sheet.AutoSizeColumn(colIndex);
                colIndex--;
            }

            // FileMode.Create replaces an existing file.
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write)) {
                workbook.Write(stream);
            }
        }

        private void SaveToXml(string fileName) {
            BindingSource bs = dgvLogs.DataSource as BindingSource;
            LogDS ds = bs.DataSource as LogDS;
            // Writes the Logs table straight from the data set, hidden Level column included,
            // ignoring the grid's column order and visibility.
            ds.Logs.WriteXml(fileName);
        }


        #endregion

        private void tsSaveLog_Click(object sender, EventArgs e) {
            try {
                SaveFileDialog sv = new SaveFileDialog();
                sv.Filter = "CSV документ (*.csv)|*.csv|Текстовый документ (*.txt)|*.txt|Книга Excel 97-2003 (*.xls)|*.xls|Книга Excel (*.xlsx)|*.xlsx|CSV документ (*.csv)|*.csv|Xml-данные (*.xml)|*.xml|Все файлы (*.*)|*.*";
                // The extension, not the chosen filter, decides the format below; the filter list
                // only suggests names.
                sv.FileName = "doc.csv";
                if (sv.ShowDialog() == DialogResult.OK) {
                    string file = sv.FileName;
                    if (string.IsNullOrEmpty(file)) return;
                    // Lower-cased so .XLSX and .xlsx go the same way.
                    switch (Path.GetExtension(file).ToLower()) {
                        case ".xml":
                            SaveToXml(file);
                            break;
                        case ".csv":
                        case ".txt":
                            SaveToTxt(file);
                            break;
                        case ".xls":
                            SaveToExcel2003(file);
                            break;
                        case ".xlsx":
                            SaveToExcel2007(file);
                            break;
                        default:
                            // Caught below and shown as an error, so nothing is written.
                            throw new NotSupportedException();
                    }
                    MessageBox.Show("Данные сохранены в файл.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            } catch (Exception ex) {
                // Shows the whole exception text, stack trace included, and the form stays open.
                MessageBox.Show(ex.ToString(), "Ошибка!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
