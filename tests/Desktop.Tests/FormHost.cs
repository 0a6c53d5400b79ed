/*
 * Runs forms for tests on one background STA thread with its own message loop, started lazily and
 * shared per form type T because the field is a static of a generic class. Each host has that
 * thread create and show its form, then blocks until Shown fires. Afterwards every UI access goes
 * through Form.Invoke, and private members are reached by reflection.
 */
using System.Reflection;
using System.Windows.Forms;

namespace Desktop.Tests;

/// <summary>Shows a form on one STA thread with a message loop, shared by all tests (Mono's WinForms wants one UI thread).</summary>
internal sealed class FormHost<T> : IDisposable where T : Form
{
    private static readonly Lazy<Control> UiThread = new(() =>
    {
        Control? marshal = null;
        var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            // The control is created on the new thread so its handle belongs there and Invoke on
            // it runs delegates on this loop; ready is set only once the handle exists, because
            // Invoke needs one.
            marshal = new Control();
            marshal.CreateControl();
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return marshal!;
    });

    private readonly ManualResetEventSlim _shown = new();
    public T Form { get; private set; } = null!;

    public FormHost(Func<T> create)
    {
        UiThread.Value.Invoke(new Action(() =>
        {
            Form = create();
            Form.Shown += (_, _) => _shown.Set();
            Form.Show();
        }));
        Assert.True(_shown.Wait(20000), "form not shown");
    }

    public TR Ui<TR>(Func<TR> f) => (TR)Form.Invoke(f);

    public void Ui(Action a) => Form.Invoke(a);

    public TC Field<TC>(string name) =>
        (TC)typeof(T).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(Form)!;

    /// <summary>Starts a private handler on the UI thread and waits for the task it returns.</summary>
    public void Run(string method, int timeout = 20000)
    {
        // The handler is called on the UI thread, but its task is waited for on the calling
        // thread, so the message loop stays free to resume the handler's awaits.
        var task = Ui(() => (Task)typeof(T).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(Form, null));
        Assert.True(task.Wait(timeout), method + " did not finish");
    }

    public void Until(Func<bool> condition, string what, int timeout = 20000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeout);
        while (!Ui(condition))
        {
            Assert.True(DateTime.UtcNow < end, "timed out waiting for " + what);
            Thread.Sleep(50);
        }
    }

    /// <summary>Answers the open file dialog (Mono's dialog form) with a path, as a user types it.</summary>
    public void AnswerFileDialog(string title, string path)
    {
        Until(() => Application.OpenForms.Cast<Form>().Any(f => f.Text == title), "the file dialog");
        Ui(() =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().First(f => f.Text == title);
            // The editable combo box is taken as the file name field.
            All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            All(dialog).OfType<Button>().First(b => b.Text == "Open").PerformClick();
        });
    }

    private static IEnumerable<Control> All(Control c) =>
        c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

    public void Dispose()
    {
        // Closing a form that is already disposed throws ObjectDisposedException, which is
        // ignored.
        try { Ui(() => Form.Close()); } catch (ObjectDisposedException) { }
    }
}
