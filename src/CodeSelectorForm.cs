/*
 * Shows a modal dialog in which the user maps each account code taken from the report's group
 * headings to a property type and, for some import kinds, a valuable flag, a subtype, a move type
 * and a balance date. GetCodeInfo fills the codesDS.Codes table and sets Options before
 * ShowDialog, because the Load handler reads Options to choose the visible columns and the date
 * panel. On OK, every grid row is copied into Result, keyed by code. The combo-box handlers carry
 * the chosen ID into the cell under Mono, where the cell does not convert a picked name into its
 * ValueMember.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System;

namespace EstateCardImport
{
	/// <summary>
	/// Форма для ввода соответствия кодов счетов видам имущества и признаку ценности, обязательных для прочих основных средств
	/// </summary>
	public class CodeSelectorForm : System.Windows.Forms.Form, ITypeSelector
	{
		/// <summary>
		/// Read by the Load and OK handlers, so it must be assigned before the form is shown. For
		/// ChangeCost, the OK handler writes the chosen date back into it.
		/// </summary>
		public ImportOptions Options
		{
			set;
			get;
		}

		private Label labelHeader;
		private Button btnOk;
		private Button btnCancel;

		/// <summary>
		/// Keyed by the Code column. If two headings yield the same code, Add throws when OK is
		/// clicked.
		/// </summary>
		public Dictionary<string, CodeInfo> Result = null;
		private DataGridView dgvCodes;
		private BindingSource estateTypesBindingSource;
		private BindingSource subTypesBindingSource;
		private BindingSource codesBindingSource;
		public CodesDS codesDS;
		private DataGridViewCheckBoxColumn DoLoad;
		private DataGridViewTextBoxColumn colCode;
		private DataGridViewTextBoxColumn colName;
		private DataGridViewComboBoxColumn colType;
		private DataGridViewCheckBoxColumn colIsValuable;
		private DataGridViewComboBoxColumn colSubType;
		private DataGridViewComboBoxColumn colMove;
		private BindingSource movesBindingSource;
		private DateTimePicker dtpOnDate;
		internal Button btnClearOnDate;
		private Label lblOnDate;
		private Panel pnlOnDate;

		private System.ComponentModel.IContainer components = null;

		public CodeSelectorForm ()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Показывает заголовки групп отчета и возвращает выбранные соответствия или null при отмене
		/// </summary>
		public Dictionary<string, CodeInfo> GetCodeInfo(IEnumerable<string> codes, ImportOptions options)
		{
			Options = options;
			// Rows are appended to codesDS.Codes without clearing it, so a second call on the same
			// form shows the earlier codes as well.
			Result = new Dictionary<string, CodeInfo>();
			foreach (string code in codes)
			{
				DataRow row = codesDS.Codes.NewRow();
				// A heading like "101.34 Машины (прочее)" gives Code "101.34" and Name "прочее". A
				// heading with no whitespace followed by more text throws before the dialog opens.
				row["Code"] = Importer.GetObjectCode(code);
				row["Name"] = Importer.GetObjectDescription(code);
				codesDS.Codes.Rows.Add(row);
			}
			return ShowDialog() == DialogResult.OK ? Result : null;
		}

        private bool CheckData()
        {
            // Returns false only while the picker shows no date, that is, when the clear button
            // has switched it away from the Long format.
            if (dtpOnDate.Format != DateTimePickerFormat.Long && dtpOnDate.Value != DateTime.MinValue)
            {
                return false;
            }
            return true;
        }

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			Result.Clear();
			foreach (CodesDS.CodesRow code in codesDS.Codes.Rows)
			{
				int moveCode = 0;
				// An empty or non-numeric MoveID leaves moveCode at 0, which is then cast to
				// MoveType.
				int.TryParse(code.MoveID, out moveCode);
				Result.Add(code.Code, new CodeInfo()
				{
					IsValuable = code.IsValuable,
					SubTypeID = code.SubTypeID,
					ObjType = (ObjectType)code.TypeID,
					DoLoad = code.DoLoad,
					MoveType = (MoveType)moveCode
				});
			}

			// Result is refilled before the date check. If the check fails, the dialog stays open
			// and the next OK clears and rebuilds Result.
			switch (Options.ImportCardType)
			{
				case ImportCardType.ChangeCost:
                    if (!CheckData())
                    {
                        // Overrides the OK set by btnOk.DialogResult so the form does not close.
                        DialogResult = DialogResult.None;
                        MessageBox.Show("Поля, выделенные жирным, должны быть заполнены!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        Options.BalanceDate = dtpOnDate.Value.Date;
                    }
					break;
			}
		}

		private void CodeSelectorForm_Load(object sender, System.EventArgs e)
		{
            // A preset date, such as the report date passed by Import, is shown in Long format so
            // CheckData accepts it without user action.
            if (Options.BalanceDate != DateTime.MinValue)
            {
                dtpOnDate.Format = DateTimePickerFormat.Long;
                dtpOnDate.Value = Options.BalanceDate.Date;
            }

			switch (Options.ImportCardType)
			{
				case ImportCardType.Leave:
				case ImportCardType.ChangeCost:
					labelHeader.Text = "Установите соответствие между номером счета и видом имущества.";
					break;
			}

			switch (Options.ImportCardType)
			{
				case ImportCardType.ChangeCost:
					pnlOnDate.Visible = true;
					break;
			}

			foreach (DataGridViewColumn column in dgvCodes.Columns)
			{
				// Headers come from the DataSet column captions, matched through each grid
				// column's DataPropertyName.
				column.HeaderText = codesDS.Codes.Columns[column.DataPropertyName].Caption;
			}
			estateTypesBindingSource.DataSource = codesDS;
			subTypesBindingSource.DataSource = codesDS;
			movesBindingSource.DataSource = codesDS;

			switch (Options.ImportCardType)
			{
				case ImportCardType.AcceptEnter:
				case ImportCardType.ReceiveCards:
				case ImportCardType.ChangeCost:
					dgvCodes.Columns["colMove"].Visible = false;
					break;
			}

			switch (Options.ImportCardType)
			{
				case ImportCardType.Leave:
				case ImportCardType.ChangeCost:
					dgvCodes.Columns["colIsValuable"].Visible = false;
					dgvCodes.Columns["colSubType"].Visible = false;
					break;
			}
			codesBindingSource.DataSource = codesDS;
		}

		private void dgvCodes_CellValueChanged(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{
			// Only the Stuff type makes the valuable flag and the subtype editable. Any other type
			// greys them out and makes them read-only.
			if (e.RowIndex >= 0 && e.ColumnIndex == colType.Index)
			{
				var val = (ObjectType)(int)dgvCodes[e.ColumnIndex, e.RowIndex].Value;
				if (val == ObjectType.Stuff)
				{
					dgvCodes["colIsValuable", e.RowIndex].ReadOnly = false;
					dgvCodes["colIsValuable", e.RowIndex].Style.BackColor = Color.White;

                    dgvCodes["colSubType", e.RowIndex].ReadOnly = false;
                    dgvCodes["colSubType", e.RowIndex].Style.BackColor = Color.White;
				}
				else
				{
					dgvCodes["colIsValuable", e.RowIndex].ReadOnly = true;
					dgvCodes["colIsValuable", e.RowIndex].Style.BackColor = Color.LightGray;

                    dgvCodes["colSubType", e.RowIndex].ReadOnly = true;
                    dgvCodes["colSubType", e.RowIndex].Style.BackColor = Color.LightGray;
				}
			}
		}

		private void dgvCodes_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
		{
			ComboBox comboBox = e.Control as ComboBox;
			if (comboBox != null)
			{
				// The grid reuses one editing control across cells, so removing the handler first
				// keeps it from being attached more than once.
				comboBox.SelectionChangeCommitted -= comboBox_SelectionChangeCommitted;
				comboBox.SelectionChangeCommitted += comboBox_SelectionChangeCommitted;
			}
		}

		private void comboBox_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// Ячейка со списком под Mono не переводит выбранное название в значение ValueMember,
			// поэтому значение переносится из списка напрямую, а редактирование завершается без разбора названия
			dgvCodes.CurrentCell.Value = ((ComboBox)sender).SelectedValue;
			// The value has already been written directly, so the edit is cancelled to stop the
			// grid from parsing the displayed name.
			dgvCodes.CancelEdit();
		}

		private void dgvCodes_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			// Под Mono название из списка не разбирается в значение: ячейка сохраняет прежнее значение
			if (dgvCodes.EditingControl is ComboBox) dgvCodes.CancelEdit();
		}

		private void dgvCodes_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			// Под Mono ячейка со строковым значением, покинутая без выбора, получает показанное название
			DataGridViewComboBoxColumn column = dgvCodes.Columns[e.ColumnIndex] as DataGridViewComboBoxColumn;
			if (column == null) return;
			// Finds the list item whose Name equals the cell text and replaces the text with that
			// item's ID.
			foreach (DataRowView item in (BindingSource)column.DataSource)
			{
				if (item["Name"].Equals(dgvCodes[e.ColumnIndex, e.RowIndex].Value))
					dgvCodes[e.ColumnIndex, e.RowIndex].Value = item["ID"];
			}
		}

		private void btnClearOnDate_Click(object sender, System.EventArgs e)
		{
			// A single-space custom format makes the picker look empty. dtpOnDate_ValueChanged
			// restores the Long format once the user picks a date, and that makes CheckData pass
			// again.
			if (dtpOnDate.Format != DateTimePickerFormat.Custom)
			{
				dtpOnDate.Text = "";
				dtpOnDate.Format = DateTimePickerFormat.Custom;
				dtpOnDate.CustomFormat = " ";
			}
		}

		private void dtpOnDate_ValueChanged(object sender, System.EventArgs e)
		{
			if (dtpOnDate.Format != DateTimePickerFormat.Long)
			{
                dtpOnDate.Format = DateTimePickerFormat.Long;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Disposes the binding sources that were created with the components container.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CodeSelectorForm));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.dgvCodes = new System.Windows.Forms.DataGridView();
            this.DoLoad = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colCode = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.estateTypesBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.codesDS = new EstateCardImport.CodesDS();
            this.colIsValuable = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colSubType = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.subTypesBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.colMove = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.movesBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.codesBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dtpOnDate = new System.Windows.Forms.DateTimePicker();
            this.btnClearOnDate = new System.Windows.Forms.Button();
            this.lblOnDate = new System.Windows.Forms.Label();
            this.pnlOnDate = new System.Windows.Forms.Panel();
            this.labelHeader = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCodes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.estateTypesBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.codesDS)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.subTypesBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.movesBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.codesBindingSource)).BeginInit();
            this.pnlOnDate.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(579, 334);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "ОК";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(660, 334);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // dgvCodes
            // 
            this.dgvCodes.AllowUserToAddRows = false;
            this.dgvCodes.AllowUserToDeleteRows = false;
            this.dgvCodes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvCodes.AutoGenerateColumns = false;
            this.dgvCodes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvCodes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.DoLoad,
            this.colCode,
            this.colName,
            this.colType,
            this.colIsValuable,
            this.colSubType,
            this.colMove});
            this.dgvCodes.DataSource = this.codesBindingSource;
            this.dgvCodes.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dgvCodes.Location = new System.Drawing.Point(15, 38);
            this.dgvCodes.MultiSelect = false;
            this.dgvCodes.Name = "dgvCodes";
            this.dgvCodes.Size = new System.Drawing.Size(719, 289);
            this.dgvCodes.TabIndex = 3;
            this.dgvCodes.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvCodes_CellValueChanged);
            this.dgvCodes.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dgvCodes_EditingControlShowing);
            this.dgvCodes.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgvCodes_DataError);
            this.dgvCodes.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvCodes_CellEndEdit);
            // 
            // DoLoad
            // 
            this.DoLoad.DataPropertyName = "DoLoad";
            this.DoLoad.HeaderText = "DoLoad";
            this.DoLoad.Name = "DoLoad";
            this.DoLoad.Width = 30;
            // 
            // colCode
            // 
            this.colCode.DataPropertyName = "Code";
            this.colCode.HeaderText = "Code";
            this.colCode.Name = "colCode";
            this.colCode.ReadOnly = true;
            this.colCode.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colName
            // 
            this.colName.DataPropertyName = "Name";
            this.colName.HeaderText = "Name";
            this.colName.Name = "colName";
            this.colName.ReadOnly = true;
            this.colName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colName.Width = 200;
            // 
            // colType
            // 
            this.colType.DataPropertyName = "TypeID";
            this.colType.DataSource = this.estateTypesBindingSource;
            this.colType.DisplayMember = "Name";
            this.colType.HeaderText = "TypeID";
            this.colType.Name = "colType";
            this.colType.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colType.ValueMember = "ID";
            // 
            // estateTypesBindingSource
            // 
            this.estateTypesBindingSource.DataMember = "EstateTypes";
            this.estateTypesBindingSource.DataSource = this.codesDS;
            // 
            // codesDS
            // 
            this.codesDS.DataSetName = "CodesDS";
            this.codesDS.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // colIsValuable
            // 
            this.colIsValuable.DataPropertyName = "IsValuable";
            this.colIsValuable.HeaderText = "IsValuable";
            this.colIsValuable.Name = "colIsValuable";
            // 
            // colSubType
            // 
            this.colSubType.DataPropertyName = "SubTypeID";
            this.colSubType.DataSource = this.subTypesBindingSource;
            this.colSubType.DisplayMember = "Name";
            this.colSubType.HeaderText = "SubTypeID";
            this.colSubType.Name = "colSubType";
            this.colSubType.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colSubType.ValueMember = "ID";
            this.colSubType.Width = 150;
            // 
            // subTypesBindingSource
            // 
            this.subTypesBindingSource.DataMember = "SubTypes";
            this.subTypesBindingSource.DataSource = this.codesDS;
            // 
            // colMove
            // 
            this.colMove.DataPropertyName = "MoveID";
            this.colMove.DataSource = this.movesBindingSource;
            this.colMove.DisplayMember = "Name";
            this.colMove.HeaderText = "MoveID";
            this.colMove.Name = "colMove";
            this.colMove.ValueMember = "ID";
            this.colMove.Width = 150;
            // 
            // movesBindingSource
            // 
            this.movesBindingSource.DataMember = "Moves";
            this.movesBindingSource.DataSource = this.codesDS;
            // 
            // codesBindingSource
            // 
            this.codesBindingSource.DataMember = "Codes";
            this.codesBindingSource.DataSource = this.codesDS;
            // 
            // dtpOnDate
            // 
            this.dtpOnDate.Location = new System.Drawing.Point(63, 1);
            this.dtpOnDate.Name = "dtpOnDate";
            this.dtpOnDate.Size = new System.Drawing.Size(200, 20);
            this.dtpOnDate.TabIndex = 4;
            this.dtpOnDate.ValueChanged += new System.EventHandler(this.dtpOnDate_ValueChanged);
            // 
            // btnClearOnDate
            // 
            this.btnClearOnDate.Image = ((System.Drawing.Image)(resources.GetObject("btnClearOnDate.Image")));
            this.btnClearOnDate.Location = new System.Drawing.Point(264, 0);
            this.btnClearOnDate.Margin = new System.Windows.Forms.Padding(0);
            this.btnClearOnDate.Name = "btnClearOnDate";
            this.btnClearOnDate.Size = new System.Drawing.Size(22, 22);
            this.btnClearOnDate.TabIndex = 108;
            this.btnClearOnDate.UseVisualStyleBackColor = true;
            this.btnClearOnDate.Click += new System.EventHandler(this.btnClearOnDate_Click);
            // 
            // lblOnDate
            // 
            this.lblOnDate.AutoSize = true;
            this.lblOnDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblOnDate.Location = new System.Drawing.Point(3, 5);
            this.lblOnDate.Name = "lblOnDate";
            this.lblOnDate.Size = new System.Drawing.Size(57, 13);
            this.lblOnDate.TabIndex = 109;
            this.lblOnDate.Text = "На дату:";
            // 
            // pnlOnDate
            // 
            this.pnlOnDate.Controls.Add(this.lblOnDate);
            this.pnlOnDate.Controls.Add(this.btnClearOnDate);
            this.pnlOnDate.Controls.Add(this.dtpOnDate);
            this.pnlOnDate.Location = new System.Drawing.Point(449, 9);
            this.pnlOnDate.Name = "pnlOnDate";
            this.pnlOnDate.Size = new System.Drawing.Size(286, 22);
            this.pnlOnDate.TabIndex = 110;
            this.pnlOnDate.Visible = false;
            // 
            // labelHeader
            // 
            this.labelHeader.AutoSize = true;
            this.labelHeader.Location = new System.Drawing.Point(12, 9);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(424, 26);
            this.labelHeader.TabIndex = 2;
            this.labelHeader.Text = "Установите соответствие между номером счета и видом имущества." +
                "\r\nДля прочего движимого имущества также установите признаки ценности и типа.";
            // 
            // CodeSelectorForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(747, 367);
            this.Controls.Add(this.pnlOnDate);
            this.Controls.Add(this.dgvCodes);
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CodeSelectorForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Соответствия";
            this.Load += new System.EventHandler(this.CodeSelectorForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvCodes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.estateTypesBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.codesDS)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.subTypesBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.movesBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.codesBindingSource)).EndInit();
            this.pnlOnDate.ResumeLayout(false);
            this.pnlOnDate.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
	}
}
