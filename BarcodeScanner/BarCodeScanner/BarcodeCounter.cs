/*
 * Windows Forms tool that counts scanned barcodes in a database table over ODBC. Each Enter in the
 * code field adds one to that code's row, and the grid reloads all counts after every change. The
 * form hands control back to Login when it closes.
 */
namespace BarCodeScanner
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Data.Odbc;
    using System.Drawing;
    using System.Windows.Forms;

    public class BarcodeCounter : Form
    {
        private IContainer components = null;
        private Login login;
        /// <summary>
        /// ODBC connection string; each database call opens its own connection from it.
        /// </summary>
        private string connstr;
        /// <summary>
        /// A value of 2 allows resetting the counts.
        /// </summary>
        private int loginMode;
        private Label label1;
        private TextBox textBarcode;
        private DataGridView gridCounts;
        private Label labelStatus;
        private Button btnReset;
        private Button btnClose;

        public BarcodeCounter(Login login, string connstr, string password, int loginMode)
        {
            this.login = login;
            this.connstr = connstr;
            this.loginMode = loginMode;
            this.InitializeComponent();
            // only the professor may reset the counts
            this.btnReset.Visible = this.loginMode == 2;
            // With no SQL, the call only loads the current counts into the grid.
            this.update(null, null);
        }

        // a keyboard-wedge scanner types the code, then Enter
        private void textBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Suppressing the key keeps the Enter from reaching the text box.
                e.SuppressKeyPress = true;
                string code = this.textBarcode.Text.Trim();
                // Clearing before the database call leaves the field empty for the next scan, even
                // if the call fails.
                this.textBarcode.Clear();
                // Blank scans are ignored.
                if (code != "")
                {
                    this.labelStatus.Text = "Scanned " + code;
                    // The first scan of "A" inserts 1, and each later scan adds one, so three
                    // scans show 3. This relies on barcode being the table's key. The ? is
                    // positional, so the parameter's name does not matter.
                    this.update("INSERT INTO barcodes (barcode, counted) VALUES (?, 1) ON DUPLICATE KEY UPDATE counted = counted + 1;", code);
                }
            }
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            // Removes every row, so the grid reloads empty.
            this.update("DELETE FROM barcodes;", null);
            // the scanner's next code goes into the code field again
            this.textBarcode.Focus();
        }

        // runs sql (with code as its parameter) and shows the counts
        private void update(string sql, string code)
        {
            // The finally block closes this connection even when opening or the query fails.
            OdbcConnection conn = new OdbcConnection(this.connstr);
            try
            {
                conn.Open();
                if (sql != null)
                {
                    OdbcCommand com = new OdbcCommand(sql, conn);
                    if (code != null)
                    {
                        com.Parameters.AddWithValue("barcode", code);
                    }
                    com.ExecuteNonQuery();
                }
                OdbcDataAdapter da = new OdbcDataAdapter("SELECT barcode AS Barcode, counted AS Count FROM barcodes ORDER BY barcode;", conn);
                DataTable table = new DataTable();
                da.Fill(table);
                this.gridCounts.DataSource = table;
            }
            catch (Exception exception)
            {
                // On failure the grid keeps what it showed before, and the error appears in the
                // status line.
                this.labelStatus.Text = exception.Message;
            }
            finally
            {
                conn.Close();
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void BarcodeCounter_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing this form by any means shows Login again.
            this.login.Show();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.textBarcode = new TextBox();
            this.gridCounts = new DataGridView();
            this.labelStatus = new Label();
            this.btnReset = new Button();
            this.btnClose = new Button();
            ((ISupportInitialize) this.gridCounts).BeginInit();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.TabIndex = 4;
            this.label1.Text = "Barcode:";
            this.textBarcode.Location = new Point(80, 12);
            this.textBarcode.Name = "textBarcode";
            this.textBarcode.Size = new Size(248, 24);
            this.textBarcode.TabIndex = 0;
            this.textBarcode.KeyDown += new KeyEventHandler(this.textBarcode_KeyDown);
            this.gridCounts.AllowUserToAddRows = false;
            this.gridCounts.AllowUserToDeleteRows = false;
            this.gridCounts.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.gridCounts.Location = new Point(12, 44);
            this.gridCounts.Name = "gridCounts";
            this.gridCounts.ReadOnly = true;
            this.gridCounts.RowHeadersVisible = false;
            this.gridCounts.Size = new Size(316, 200);
            this.gridCounts.TabIndex = 3;
            this.labelStatus.Location = new Point(12, 250);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new Size(316, 36);
            this.labelStatus.TabIndex = 5;
            this.btnReset.Location = new Point(12, 290);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new Size(110, 26);
            this.btnReset.TabIndex = 1;
            this.btnReset.Text = "&Reset counts";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new EventHandler(this.btnReset_Click);
            this.btnClose.Location = new Point(268, 290);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(60, 26);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            base.AutoScaleDimensions = new SizeF(7f, 16f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(340, 328);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.textBarcode);
            base.Controls.Add(this.gridCounts);
            base.Controls.Add(this.labelStatus);
            base.Controls.Add(this.btnReset);
            base.Controls.Add(this.btnClose);
            base.Font = new Font("Arial Unicode MS", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.Name = "BarcodeCounter";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Barcode Counter";
            base.FormClosed += new FormClosedEventHandler(this.BarcodeCounter_FormClosed);
            ((ISupportInitialize) this.gridCounts).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
