/*
 * Collects ODBC connection details (driver, data source name, password and database) and checks
 * them before handing a connection string to the next form. Picking a database opens its
 * drop-down, which lists the databases on the server, but it only queries again after another
 * field changes. Any field change calls textChanged, which disables Login and Add New Course. A
 * successful Test connection stores the full connection string and enables both buttons again. The
 * mode label toggles loginMode between 1 and 2, and that value goes to BarcodeCounter together
 * with the connection string.
 */
namespace BarCodeScanner
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Data.Odbc;
    using System.Drawing;
    using System.Windows.Forms;

    public class Login : Form
    {
        private IContainer components = null;
        /// <summary>
        /// Built by btnTest_Click with a Database part, or by cbxDatabase_DropDown without one.
        /// btnOK and btnNew read it, and they are enabled only after a successful test.
        /// </summary>
        private string connstr;
        private string dsn = "";
        private OdbcConnection conn;
        private string passwordString;
        private OdbcCommand com;
        private OdbcDataAdapter da;
        private DataSet ds;
        private string errorMessage;
        private string pwd = "";
        private Button btnExit;
        private Button btnOK;
        private Label label4;
        private Label label3;
        private Label label1;
        private TextBox textPwd;
        private TextBox textDsn;
        private Button btnTest;
        private GroupBox groupBox1;
        private Button btnNew;
        private Label label5;
        private ComboBox cbxDriver;
        private ComboBox cbxDatabase;
        private string driver = "";
        private string database = "";
        private Label labelSwitchMode;
        private Panel panel1;
        /// <summary>
        /// 1 is shown as Student Mode and 2 as Professor Mode; labelSwitchMode_Click sets it, and
        /// btnOK_Click passes it on.
        /// </summary>
        private int loginMode = 1;
        /// <summary>
        /// Starts true, so the first drop-down of cbxDatabase always queries the server for its
        /// database list.
        /// </summary>
        private bool databaseChanged = true;

        public Login()
        {
            this.InitializeComponent();
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            try
            {
                this.database = this.cbxDatabase.Text.Trim();
                this.dsn = this.textDsn.Text.Trim();
                this.pwd = this.textPwd.Text.Trim();
                this.driver = this.cbxDriver.Text.Trim();
                this.passwordString = this.pwd;
                // The user name is fixed in the string, and the database is the one selected in
                // cbxDatabase.
                this.connstr = "Driver={" + this.driver + "};Dsn=" + this.dsn + ";UID=root;PWD=" + this.pwd + ";Database=" + this.database;
                this.conn = new OdbcConnection(this.connstr);
                this.conn.Open();
                MessageBox.Show("Connection Successful", "Test Result", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                this.conn.Close();
                this.btnOK.Enabled = true;
                this.btnNew.Enabled = true;
                // Clearing the flag stops the next drop-down from querying again and overwriting
                // connstr with a string that has no database.
                this.databaseChanged = false;
                this.btnOK.Focus();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // Calls textChanged to disable Login and Add New Course again and to force a fresh
                // database list.
                this.textChanged();
                if (this.conn.State == ConnectionState.Open)
                {
                    this.conn.Close();
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Hide();
            // The form passes itself, the tested connection string, the password and the current
            // mode to the next form.
            BarcodeCounter form = new BarcodeCounter(this, this.connstr, this.passwordString, this.loginMode);
            form.Show();
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            this.Hide();
            CreateTables tables = new CreateTables(this, this.connstr);
            tables.Show();
        }

        private void textDsn_TextChanged(object sender, EventArgs e)
        {
            this.textChanged();
        }

        private void textPwd_TextChanged(object sender, EventArgs e)
        {
            this.textChanged();
        }

        private void textDatabase_TextChanged(object sender, EventArgs e)
        {
            this.textChanged();
        }

        private void cbxDriver_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.textChanged();
        }

        private void cbxDatabase_DropDown(object sender, EventArgs e)
        {
            if (this.databaseChanged)
            {
                try
                {
                    this.dsn = this.textDsn.Text.Trim();
                    this.pwd = this.textPwd.Text.Trim();
                    this.driver = this.cbxDriver.Text.Trim();
                    // This string has no Database part, because it only needs to reach the server
                    // to list its databases.
                    this.connstr = "Driver={" + this.driver + "};Dsn=" + this.dsn + ";UID=root;PWD=" + this.pwd;
                    this.conn = new OdbcConnection(this.connstr);
                    this.com = new OdbcCommand("SHOW Databases;", this.conn);
                    this.da = new OdbcDataAdapter(this.com);
                    this.ds = new DataSet();
                    this.da.Fill(this.ds);
                    this.cbxDatabase.Items.Clear();
                    // Adds the first column of each row as one choice; an empty result leaves the
                    // list empty.
                    for (int i = 0; i < this.ds.Tables[0].Rows.Count; i++)
                    {
                        this.cbxDatabase.Items.Add(this.ds.Tables[0].Rows[i][0].ToString());
                    }
                    this.databaseChanged = false;
                }
                catch (Exception exception)
                {
                    this.errorMessage = exception.Message;
                    // BeginInvoke shows the message only after the drop-down event handler has
                    // returned.
                    this.BeginInvoke(new MethodInvoker(() => MessageBox.Show(this.errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand)));
                }
            }
        }

        private void labelSwitchMode_Click(object sender, EventArgs e)
        {
            // Integer division: when loginMode is 1, 1/2 = 0, so the mode becomes 2 (Professor);
            // when it is 2, 2/2 = 1, so it goes back to 1.
            if ((this.loginMode / 2) == 0)
            {
                this.labelSwitchMode.Text = "Switch to Student Mode";
                this.groupBox1.Text = "LOGIN (Professor Mode)";
                this.loginMode = 2;
            }
            else
            {
                this.labelSwitchMode.Text = "Switch to Professor Mode";
                this.groupBox1.Text = "LOGIN (Student Mode)";
                this.loginMode = 1;
            }
        }

        /// <summary>
        /// Handles both TextChanged and SelectedIndexChanged of cbxDatabase. Choosing a database
        /// means the connection has to be tested again, but databaseChanged is left as it is, so
        /// the list is not fetched again.
        /// </summary>
        private void cbxDatabase_TextChanged(object sender, EventArgs e)
        {
            if (this.cbxDatabase.Text == "")
            {
                this.btnTest.Enabled = false;
                this.textChanged();
            }
            else
            {
                this.btnTest.Enabled = true;
                this.btnOK.Enabled = false;
                this.btnNew.Enabled = false;
            }
        }

        /// <summary>
        /// Shared reset for every field edit: Login and Add New Course stay disabled until a new
        /// test succeeds.
        /// </summary>
        private void textChanged()
        {
            this.btnOK.Enabled = false;
            this.btnNew.Enabled = false;
            this.databaseChanged = true;
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Login, Add New Course and Test connection start disabled. cbxDatabase is a DropDownList,
        /// so its text can only change by picking an item.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Login));
            this.btnExit = new Button();
            this.btnOK = new Button();
            this.label4 = new Label();
            this.label3 = new Label();
            this.label1 = new Label();
            this.textPwd = new TextBox();
            this.textDsn = new TextBox();
            this.btnTest = new Button();
            this.groupBox1 = new GroupBox();
            this.cbxDatabase = new ComboBox();
            this.cbxDriver = new ComboBox();
            this.label5 = new Label();
            this.btnNew = new Button();
            this.labelSwitchMode = new Label();
            this.panel1 = new Panel();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            base.SuspendLayout();
            this.btnExit.Location = new Point(260, 202);
            this.btnExit.Margin = new Padding(3, 4, 3, 4);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new Size(60, 26);
            this.btnExit.TabIndex = 9;
            this.btnExit.Text = "&Exit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new EventHandler(this.btnExit_Click);
            this.btnOK.Enabled = false;
            this.btnOK.Location = new Point(143, 202);
            this.btnOK.Margin = new Padding(3, 4, 3, 4);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(79, 26);
            this.btnOK.TabIndex = 7;
            this.btnOK.Text = "&Login";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Arial Unicode MS", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label4.Location = new Point(62, 113);
            this.label4.Name = "label4";
            this.label4.Size = new Size(67, 18);
            this.label4.TabIndex = 19;
            this.label4.Text = "Database:";
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Arial Unicode MS", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label3.Location = new Point(60, 78);
            this.label3.Name = "label3";
            this.label3.Size = new Size(69, 18);
            this.label3.TabIndex = 18;
            this.label3.Text = "Password:";
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Arial Unicode MS", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label1.Location = new Point(11, 49);
            this.label1.Name = "label1";
            this.label1.Size = new Size(118, 18);
            this.label1.TabIndex = 16;
            this.label1.Text = "Data source name:";
            this.textPwd.Location = new Point(132, 79);
            this.textPwd.Margin = new Padding(3, 4, 3, 4);
            this.textPwd.Name = "textPwd";
            this.textPwd.PasswordChar = '*';
            this.textPwd.Size = new Size(166, 24);
            this.textPwd.TabIndex = 3;
            this.textPwd.TextChanged += new EventHandler(this.textPwd_TextChanged);
            this.textDsn.Location = new Point(132, 47);
            this.textDsn.Margin = new Padding(3, 4, 3, 4);
            this.textDsn.Name = "textDsn";
            this.textDsn.Size = new Size(166, 24);
            this.textDsn.TabIndex = 2;
            this.textDsn.Text = "CSharp";
            this.textDsn.TextChanged += new EventHandler(this.textDsn_TextChanged);
            this.btnTest.Enabled = false;
            this.btnTest.Location = new Point(12, 202);
            this.btnTest.Margin = new Padding(3, 4, 3, 4);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new Size(125, 26);
            this.btnTest.TabIndex = 5;
            this.btnTest.Text = "&Test connection";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new EventHandler(this.btnTest_Click);
            this.groupBox1.Controls.Add(this.cbxDatabase);
            this.groupBox1.Controls.Add(this.cbxDriver);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.textDsn);
            this.groupBox1.Controls.Add(this.textPwd);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Location = new Point(14, 48);
            this.groupBox1.Margin = new Padding(3, 4, 3, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new Padding(3, 4, 3, 4);
            this.groupBox1.Size = new Size(306, 146);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "LOGIN (Student Mode)";
            this.cbxDatabase.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbxDatabase.FormattingEnabled = true;
            this.cbxDatabase.Location = new Point(132, 111);
            this.cbxDatabase.Margin = new Padding(3, 4, 3, 4);
            this.cbxDatabase.Name = "cbxDatabase";
            this.cbxDatabase.Size = new Size(166, 24);
            this.cbxDatabase.TabIndex = 4;
            this.cbxDatabase.DropDown += new EventHandler(this.cbxDatabase_DropDown);
            this.cbxDatabase.TextChanged += new EventHandler(this.cbxDatabase_TextChanged);
            this.cbxDatabase.SelectedIndexChanged += new EventHandler(this.cbxDatabase_TextChanged);
            this.cbxDriver.FormattingEnabled = true;
            this.cbxDriver.Items.AddRange(new object[] { "MySQL ODBC 3.51 driver", "MySQL ODBC 5.1 driver" });
            this.cbxDriver.Location = new Point(132, 17);
            this.cbxDriver.Margin = new Padding(3, 4, 3, 4);
            this.cbxDriver.Name = "cbxDriver";
            this.cbxDriver.Size = new Size(166, 24);
            this.cbxDriver.TabIndex = 1;
            this.cbxDriver.Text = "MySQL ODBC 5.1 driver";
            this.cbxDriver.SelectedIndexChanged += new EventHandler(this.cbxDriver_SelectedIndexChanged);
            this.label5.AutoSize = true;
            this.label5.Font = new Font("Arial Unicode MS", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.label5.Location = new Point(83, 19);
            this.label5.Name = "label5";
            this.label5.Size = new Size(46, 18);
            this.label5.TabIndex = 20;
            this.label5.Text = "Driver:";
            this.btnNew.Enabled = false;
            this.btnNew.Location = new Point(12, 13);
            this.btnNew.Margin = new Padding(3, 4, 3, 4);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new Size(127, 27);
            this.btnNew.TabIndex = 8;
            this.btnNew.Text = "&Add New Course";
            this.btnNew.UseVisualStyleBackColor = true;
            this.btnNew.Click += new EventHandler(this.btnNew_Click);
            this.labelSwitchMode.AutoSize = true;
            this.labelSwitchMode.Cursor = Cursors.Hand;
            this.labelSwitchMode.Font = new Font("Arial Unicode MS", 9f, FontStyle.Underline, GraphicsUnit.Point, 134);
            this.labelSwitchMode.ForeColor = SystemColors.MenuHighlight;
            this.labelSwitchMode.Location = new Point(166, 18);
            this.labelSwitchMode.Name = "labelSwitchMode";
            this.labelSwitchMode.Size = new Size(146, 16);
            this.labelSwitchMode.TabIndex = 6;
            this.labelSwitchMode.Text = "Switch to Professor Mode";
            this.labelSwitchMode.Click += new EventHandler(this.labelSwitchMode_Click);
            this.panel1.Controls.Add(this.btnExit);
            this.panel1.Controls.Add(this.labelSwitchMode);
            this.panel1.Controls.Add(this.btnTest);
            this.panel1.Controls.Add(this.btnNew);
            this.panel1.Controls.Add(this.btnOK);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Margin = new Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(337, 244);
            this.panel1.TabIndex = 10;
            base.AutoScaleDimensions = new SizeF(7f, 16f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(337, 244);
            base.Controls.Add(this.panel1);
            base.Font = new Font("Arial Unicode MS", 9f, FontStyle.Regular, GraphicsUnit.Point, 134);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (Icon) resources.GetObject("$this.Icon");
            base.Margin = new Padding(3, 4, 3, 4);
            base.MaximizeBox = false;
            base.Name = "Login";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Login";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
