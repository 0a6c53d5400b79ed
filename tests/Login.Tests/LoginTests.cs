/*
 * Tests the Windows Forms Login, CreateTables and BarcodeCounter forms against a MySQL server
 * through ODBC, calling their private event handlers and reading their private fields by
 * reflection. Each test body runs through Sta on an STA thread of its own with a fresh Login
 * shown, and Answer catches and closes the message boxes the handlers show. The constructor points
 * unixODBC at scripts/odbc and recreates course_test before each test, and the fixture drops it
 * after them all. Expected results are read back with Sql as root.
 */
namespace BarCodeScanner.Tests
{
    using System;
    using System.Data;
    using System.Data.Odbc;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    // Needs the server of scripts/db.sh (test.sh starts it); runs the forms on an STA thread under Xvfb.
    public class LoginTests : IClassFixture<LoginTests.DropCourse>
    {
        /// <summary>
        /// The root password of the test server, typed into the form and used by Sql.
        /// </summary>
        private const string Password = "scanner";
        /// <summary>
        /// The database every test recreates empty and connects to.
        /// </summary>
        private const string Course = "course_test";

        // drops the test course when the tests end, so that it stays out of the program's Database list
        public class DropCourse : IDisposable
        {
            public void Dispose()
            {
                // Connects to the mysql database, because the course database is the one being
                // dropped.
                Sql("DROP DATABASE IF EXISTS " + Course + ";", "mysql");
            }
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with an empty
        /// course_test.
        /// </summary>
        public LoginTests()
        {
            // unixODBC finds the drivers Login offers and the DSN in scripts/odbc
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder to the repository folder that holds the ODBC
            // configuration.
            while (!File.Exists(Path.Combine(dir, "scripts/odbc/odbcinst.ini")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            // Set before the first ODBC connection, which the next line opens.
            Environment.SetEnvironmentVariable("ODBCSYSINI", Path.Combine(dir, "scripts/odbc"));
            Sql("DROP DATABASE IF EXISTS " + Course + ";", "mysql");
            Sql("CREATE DATABASE " + Course + ";", "mysql");
        }

        [Fact]
        public void DatabaseListFillsFromServerAndWrongPasswordShowsServerError()
        {
            Sta(login =>
            {
                Set(login, "textPwd", Password);
                // The drop-down handler asks the server for its databases with the password typed
                // into textPwd.
                Call(login, "cbxDatabase_DropDown");
                Assert.Contains(Course, Items(login));
            });
            Sta(login =>
            {
                Set(login, "textPwd", "wrong");
                // With a wrong password the handler shows the server's error in a message box and
                // leaves the list empty.
                Assert.Contains("Access denied for user 'root'", Answer(() => Call(login, "cbxDatabase_DropDown")));
                Assert.Empty(Items(login));
            });
            // the fields as they come (an empty password) ask the server too
            Sta(login => Assert.Contains("(using password: NO)", Answer(() => Call(login, "cbxDatabase_DropDown"))));
        }

        [Fact]
        public void TestConnectionEnablesLoginAndAddNewCourse()
        {
            Sta(login =>
            {
                // Connect returns the text of the box that Test connection shows.
                Assert.Equal("Connection Successful", Connect(login, Password));
                Assert.True(Get<Button>(login, "btnOK").Enabled);
                Assert.True(Get<Button>(login, "btnNew").Enabled);
            });
        }

        [Fact]
        public void TestConnectionWithWrongPasswordShowsServerError()
        {
            Sta(login =>
            {
                // the list was filled with the right password, then the password was changed
                Set(login, "textPwd", Password);
                Call(login, "cbxDatabase_DropDown");
                // Connect types the wrong password before testing, so the server refuses it and OK
                // stays disabled.
                string message = Connect(login, "wrong");
                Assert.Contains("Access denied for user 'root'", message);
                Assert.False(Get<Button>(login, "btnOK").Enabled);
            });
        }

        [Fact]
        public void LoginStaysOnTheTestedCourse()
        {
            Sta(login =>
            {
                Connect(login, Password);
                AddCourse(login);
                // the list opened again after the test keeps the tested course
                Call(login, "cbxDatabase_DropDown");
                // OK opens the counter on the course still selected, so the scan lands in
                // course_test, which Sql reads by default.
                Scan(OpenCounter(login), "4006381333931");
                Assert.Equal(new[] { "4006381333931:1" }, Counts(Sql("SELECT barcode, counted FROM barcodes;")));
            });
            Sta(login =>
            {
                // another database picked after the test needs a test of its own
                Connect(login, Password);
                // Picking another item turns OK and New off until that database is tested.
                Get<ComboBox>(login, "cbxDatabase").SelectedItem = "mysql";
                Assert.False(Get<Button>(login, "btnOK").Enabled);
                Assert.False(Get<Button>(login, "btnNew").Enabled);
            });
        }

        [Fact]
        public void SwitchModeTogglesStudentAndProfessor()
        {
            Sta(login =>
            {
                Call(login, "labelSwitchMode_Click");
                // loginMode goes from 1 to 2 on the first click and back to 1 on the second.
                Assert.Equal(2, Get<int>(login, "loginMode"));
                Assert.Equal("LOGIN (Professor Mode)", Get<GroupBox>(login, "groupBox1").Text);
                Call(login, "labelSwitchMode_Click");
                Assert.Equal(1, Get<int>(login, "loginMode"));
                Assert.Equal("Switch to Professor Mode", Get<Label>(login, "labelSwitchMode").Text);
            });
        }

        [Fact]
        public void AddNewCourseCreatesTables()
        {
            Sta(login =>
            {
                Connect(login, Password);
                AddCourse(login);
                // The created course holds the barcodes table, and Login is shown again once
                // CreateTables closes.
                Assert.Equal("barcodes", Sql("SHOW TABLES;").Rows[0][0]);
                Assert.True(login.Visible);
            });
        }

        [Fact]
        public void CounterCountsScannedCodesAndKeepsThem()
        {
            Sta(login =>
            {
                Connect(login, Password);
                AddCourse(login);
                BarcodeCounter counter = OpenCounter(login);
                // In the starting mode (loginMode 1, student) the reset button is hidden.
                Assert.False(Get<Button>(counter, "btnReset").Visible);
                Scan(counter, "4006381333931");
                Scan(counter, "9780201379624");
                Scan(counter, "4006381333931");
                // The grid is bound to a DataTable, and the code scanned twice counts 2.
                DataTable shown = (DataTable) Get<DataGridView>(counter, "gridCounts").DataSource;
                Assert.Equal(new[] { "4006381333931:2", "9780201379624:1" }, Counts(shown));
                Call(counter, "btnClose_Click");
                Assert.True(login.Visible);
                // ORDER BY fixes the order in which the stored rows are compared; closing the
                // counter shows Login again.
                Assert.Equal(new[] { "4006381333931:2", "9780201379624:1" }, Counts(Sql("SELECT barcode, counted FROM barcodes ORDER BY barcode;")));
            });
        }

        [Fact]
        public void ProfessorResetsCounts()
        {
            Sta(login =>
            {
                Call(login, "labelSwitchMode_Click");
                Connect(login, Password);
                AddCourse(login);
                BarcodeCounter counter = OpenCounter(login);
                Scan(counter, "4006381333931");
                Assert.True(Get<Button>(counter, "btnReset").Visible);
                Get<Button>(counter, "btnReset").Focus(); // a click focuses the button
                Call(counter, "btnReset_Click");
                // Reset deletes every row of barcodes.
                Assert.Empty(Sql("SELECT * FROM barcodes;").Rows.Cast<DataRow>());
                // the scanner's next code goes into the code field, not to the button
                Assert.True(Get<TextBox>(counter, "textBarcode").Focused);
            });
        }

        [Fact]
        public void ExitClosesLogin()
        {
            Sta(login =>
            {
                // FormClosed sets the flag, so the test sees the form close within the handler
                // call.
                bool closed = false;
                login.FormClosed += delegate { closed = true; };
                Call(login, "btnExit_Click");
                Assert.True(closed);
            });
        }

        // fills the list with pwd as a user would, picks the test course and clicks Test connection
        private static string Connect(Login login, string pwd)
        {
            // Any box the drop-down shows is closed; Test becomes enabled once the course is
            // picked from the filled list.
            Set(login, "textPwd", pwd);
            Answer(() => Call(login, "cbxDatabase_DropDown"));
            Get<ComboBox>(login, "cbxDatabase").SelectedItem = Course;
            Assert.True(Get<Button>(login, "btnTest").Enabled);
            return Answer(() => Call(login, "btnTest_Click"));
        }

        private static void AddCourse(Login login)
        {
            // New hides Login and opens CreateTables, taken as the only one open; Create makes the
            // tables and Close brings Login back.
            Call(login, "btnNew_Click");
            Assert.False(login.Visible);
            CreateTables tables = Application.OpenForms.OfType<CreateTables>().Single();
            Call(tables, "btnCreate_Click");
            Call(tables, "btnClose_Click");
        }

        private static BarcodeCounter OpenCounter(Login login)
        {
            // OK hides Login and opens the counter, which must be the only BarcodeCounter open.
            Call(login, "btnOK_Click");
            Assert.False(login.Visible);
            return Application.OpenForms.OfType<BarcodeCounter>().Single();
        }

        // a keyboard-wedge scanner types the code, then Enter
        private static void Scan(BarcodeCounter counter, string code)
        {
            Set(counter, "textBarcode", code);
            // Enter on the code field counts the typed code.
            Call(counter, "textBarcode_KeyDown", new KeyEventArgs(Keys.Enter));
        }

        private static string[] Counts(DataTable table)
        {
            // Each row becomes "code:count", such as "4006381333931:2" for a code scanned twice.
            return table.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]).ToArray();
        }

        private static string[] Items(Login login)
        {
            // The combo box items are read as strings.
            return Get<ComboBox>(login, "cbxDatabase").Items.Cast<string>().ToArray();
        }

        private static DataTable Sql(string sql, string database = Course)
        {
            // Opens a new connection on each call, with the driver name from scripts/odbc; Fill
            // opens and closes it.
            using (OdbcConnection conn = new OdbcConnection("Driver={MySQL ODBC 5.1 driver};UID=root;PWD=" + Password + ";Database=" + database))
            {
                DataTable table = new DataTable();
                new OdbcDataAdapter(sql, conn).Fill(table);
                return table;
            }
        }

        // runs act and the form's pending messages (a box shown after the handler), and closes the message box it shows; returns the box's text (null: none shown)
        private static string Answer(Action act)
        {
            string text = null;
            // A Windows Forms timer ticks on this thread's message loop, so it fires only while
            // messages are pumped: in a box's modal loop or in DoEvents.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // Every 100 ms, looks for the form of type MessageBoxForm, reads its private
                // msgbox_text and closes it, which ends the modal call; if several boxes show, the
                // last text is kept.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box != null)
                {
                    text = (string) box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.Close();
                }
            };
            timer.Start();
            act();
            // Pumps the messages that act left queued, so a box posted to show after the handler
            // is caught before the timer goes.
            Application.DoEvents();
            timer.Dispose();
            return text;
        }

        // shows a Login on an STA thread, runs body, then closes every form
        private static void Sta(Action<Login> body)
        {
            Exception error = null;
            // The exception is kept and the forms are disposed whether body fails or not, so no
            // form outlives its thread.
            Thread thread = new Thread(() =>
            {
                try
                {
                    Login login = new Login();
                    login.Show();
                    body(login);
                }
                catch (Exception e)
                {
                    error = e;
                }
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    form.Dispose();
                }
            });
            // The apartment state must be set before Start, because Windows Forms needs STA.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                // Rethrown on the test thread with the same message and the original as the inner
                // exception.
                throw new Exception(error.Message, error);
            }
        }

        private static void Call(Form form, string handler, EventArgs e = null)
        {
            try
            {
                // Handlers are private instance methods, called with the form as sender and with
                // EventArgs.Empty when no arguments are given.
                form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, e ?? EventArgs.Empty });
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps the reflection wrapper so assertions see the handler's own exception.
                throw ex.InnerException;
            }
        }

        private static T Get<T>(Form form, string field)
        {
            // Reads a private instance field, either a control or a value such as loginMode.
            return (T) form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void Set(Form form, string field, string text)
        {
            // Sets the Text of any control field this way, as a user typing into it would.
            Get<Control>(form, field).Text = text;
        }
    }
}
