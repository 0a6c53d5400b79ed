/*
 * Windows Forms dialog that creates the barcodes table in the database given by the connection
 * string. Closing it shows Login again.
 */
namespace BarCodeScanner
{
    using System;
    using System.ComponentModel;
    using System.Data.Odbc;
    using System.Drawing;
    using System.Windows.Forms;

    public class CreateTables : Form
    {
        private IContainer components = null;
        private Login login;
        private string connstr;
        private Label labelStatus;
        private Button btnCreate;
        private Button btnClose;

        public CreateTables(Login login, string connstr)
        {
            this.login = login;
            this.connstr = connstr;
            this.InitializeComponent();
        }

        private void btnCreate_Click(object sender, EventArgs e)
        {
            OdbcConnection conn = new OdbcConnection(this.connstr);
            try
            {
                conn.Open();
                // Because of IF NOT EXISTS, clicking again leaves an existing table and its counts
                // as they are. The barcode primary key is what lets the counter's insert find
                // repeated codes.
                OdbcCommand com = new OdbcCommand("CREATE TABLE IF NOT EXISTS barcodes (barcode VARCHAR(100) NOT NULL PRIMARY KEY, counted INT NOT NULL);", conn);
                com.ExecuteNonQuery();
                // Database is the name of the database the connection actually opened.
                this.labelStatus.Text = "Tables created in " + conn.Database + ".";
            }
            catch (Exception exception)
            {
                // Failures, such as a bad connection string, are shown in the status label instead
                // of being thrown.
                this.labelStatus.Text = exception.Message;
            }
            finally
            {
                // The connection is closed on success and on failure.
                conn.Close();
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void CreateTables_FormClosed(object sender, FormClosedEventArgs e)
        {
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
            this.labelStatus = new Label();
            this.btnCreate = new Button();
            this.btnClose = new Button();
            base.SuspendLayout();
            this.labelStatus.Location = new Point(12, 12);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new Size(310, 60);
            this.labelStatus.TabIndex = 2;
            this.labelStatus.Text = "Create the tables of the new course in the chosen database.";
            this.btnCreate.Location = new Point(12, 80);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new Size(120, 26);
            this.btnCreate.TabIndex = 0;
            this.btnCreate.Text = "&Create Tables";
            this.btnCreate.UseVisualStyleBackColor = true;
            this.btnCreate.Click += new EventHandler(this.btnCreate_Click);
            this.btnClose.Location = new Point(262, 80);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(60, 26);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            base.AutoScaleDimensions = new SizeF(7f, 16f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(334, 118);
            base.Controls.Add(this.labelStatus);
            base.Controls.Add(this.btnCreate);
            base.Controls.Add(this.btnClose);
            base.Font = new Font("Arial Unicode MS", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.Name = "CreateTables";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Add New Course";
            base.FormClosed += new FormClosedEventHandler(this.CreateTables_FormClosed);
            base.ResumeLayout(false);
        }
    }
}
