/*
 * Drives MainForm through FormHost, with waits that poll its controls. Parallel tests are switched
 * off for the assembly because these tests share FormHost's UI thread, the process environment
 * (BARCODE_CAMERAS, PATH), the static Sprache setting and the language file. Camera tests point
 * BARCODE_CAMERAS at a temporary folder whose subfolders the form lists as cameras. Scans are
 * checked through history rows, result fields and green marker pixels on the preview.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using BarcodeScanner;
using ZXing;
using ZXing.Common;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Desktop.Tests;

public sealed class MainFormTests : IDisposable
{
    private const string Link = "https://example.org/x?y=1";
    /// <summary>
    /// Each test gets a fresh folder because xUnit creates one instance of the class per test;
    /// Dispose deletes the folder with its contents.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "desktop-tests-" + Guid.NewGuid().ToString("N"))).FullName;

    public MainFormTests()
    {
        // English is set so the status texts below compare. BARCODE_CAMERAS is cleared because an
        // earlier test may have left it set for the whole process.
        Sprache.Einstellung = "en";
        Environment.SetEnvironmentVariable("BARCODE_CAMERAS", null);
    }

    public void Dispose() => Directory.Delete(_dir, true);

    private static Bitmap Code(BarcodeFormat format, string text, int width, int height) =>
        new BarcodeWriter { Format = format, Options = new EncodingOptions { Width = width, Height = height, Margin = 10 } }.Write(text);

    // A QR code with a link beside a Code 128 code, on white.
    private string TwoCodes(string path)
    {
        // The QR code covers 10..260 by 20..270 and the Code 128 code 300..680 by 80..200, so both
        // fit the 700×300 canvas without overlapping.
        using var bild = new Bitmap(700, 300);
        using (var g = Graphics.FromImage(bild))
        {
            g.Clear(Color.White);
            using var qr = Code(BarcodeFormat.QR_CODE, Link, 250, 250);
            using var code128 = Code(BarcodeFormat.CODE_128, "ABC-12345", 380, 120);
            g.DrawImage(qr, 10, 20);
            g.DrawImage(code128, 300, 80);
        }
        bild.Save(path, ImageFormat.Png);
        return path;
    }

    private static bool HasMarker(Image? image)
    {
        if (image is not Bitmap bild)
            return false;
        // Every second pixel in each direction is tested, a quarter of them. Only an exact
        // LimeGreen match counts, so a marker line at least two pixels thick is still found.
        for (int y = 0; y < bild.Height; y += 2)
            for (int x = 0; x < bild.Width; x += 2)
                if (bild.GetPixel(x, y).ToArgb() == Color.LimeGreen.ToArgb())
                    return true;
        return false;
    }

    private string Status(FormHost<MainForm> host) => host.Ui(() => host.Field<ToolStripStatusLabel>("_status").Text);

    [Fact]
    public void FindCameras_NoneFound_StatusSaysSo()
    {
        using var host = new FormHost<MainForm>(() => new MainForm());
        // The enabled refresh button is taken as the end of the search. Status(host) in the
        // message is read once, when Until is called, not at the timeout.
        host.Until(() => host.Field<Button>("_refreshButton").Enabled, "the camera search " + Status(host));
        Assert.StartsWith("No camera found.", Status(host));
        Assert.False(host.Ui(() => host.Field<Button>("_startButton").Enabled));
    }

    [Fact]
    public void LiveScanning_ShowsFramesMarkersResultAndOneHistoryRowPerCode_ThenStops()
    {
        // Cameras are named after the folders, so the list is Camera 0 and Camera 2 with no Camera
        // 1; only folder 2 holds an image.
        Directory.CreateDirectory(Path.Combine(_dir, "0"));
        Directory.CreateDirectory(Path.Combine(_dir, "2"));
        TwoCodes(Path.Combine(_dir, "2", "codes.png"));
        Environment.SetEnvironmentVariable("BARCODE_CAMERAS", _dir);

        using var host = new FormHost<MainForm>(() => new MainForm());
        var history = host.Field<ListView>("_history");
        host.Until(() => host.Field<ComboBox>("_cameraBox").Items.Count == 2, "the cameras");
        Assert.Equal(new[] { "Camera 0", "Camera 2" }, host.Ui(() => host.Field<ComboBox>("_cameraBox").Items.Cast<string>().ToArray()));

        // Camera 0 has no image and cannot be opened; pick camera 2 and start it.
        host.Until(() => Status(host) == "Camera 0 could not be opened.", "the failed start");
        host.Ui(() => host.Field<ComboBox>("_cameraBox").SelectedIndex = 1);
        // Run waits until the toggle's task completes, so the button already reads Stop
        // afterwards.
        host.Run("ToggleCameraAsync");
        Assert.Equal("Stop", host.Ui(() => host.Field<Button>("_startButton").Text));

        host.Until(() => history.Items.Count == 2, "two history rows");
        host.Until(() => HasMarker(host.Field<PictureBox>("_preview").Image), "a frame with markers");
        Thread.Sleep(1500); // the same codes stay in view: no new rows
        Assert.Equal(2, host.Ui(() => history.Items.Count));
        // SubItems[1] holds the type, and sorting makes the check independent of which code was
        // read first.
        var types = host.Ui(() => history.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).OrderBy(t => t).ToArray());
        Assert.Equal(new[] { "Code 128", "QR code" }, types);
        // The content box shows whichever code was handled last, so either value passes.
        Assert.Contains(host.Ui(() => host.Field<TextBox>("_contentBox").Text), new[] { Link, "ABC-12345" });

        host.Run("ToggleCameraAsync");
        Assert.Equal("Start", host.Ui(() => host.Field<Button>("_startButton").Text));
        Assert.Equal("Camera stopped.", Status(host));
    }

    [Fact]
    public void OpenImage_DecodesEveryCode_AndReportsNoCodeAndUnreadableFiles()
    {
        using var host = new FormHost<MainForm>(() => new MainForm());
        string title = "Open image with a code";

        // The handler shows a file dialog and finishes only when it is answered. Run therefore
        // goes to the thread pool, and this thread stays free to answer the dialog.
        var open = Task.Run(() => host.Run("DecodeImageFileAsync"));
        // AnswerFileDialog polls Application.OpenForms for the dialog by its title before typing
        // the path.
        host.AnswerFileDialog(title, TwoCodes(Path.Combine(_dir, "codes.png")));
        open.Wait();
        Assert.Equal(2, host.Ui(() => host.Field<ListView>("_history").Items.Count));
        Assert.True(host.Ui(() => HasMarker(host.Field<PictureBox>("_preview").Image)));

        using (var weiss = new Bitmap(200, 200))
        {
            using (var g = Graphics.FromImage(weiss))
                g.Clear(Color.White);
            weiss.Save(Path.Combine(_dir, "blank.png"), ImageFormat.Png);
        }
        open = Task.Run(() => host.Run("DecodeImageFileAsync"));
        host.AnswerFileDialog(title, Path.Combine(_dir, "blank.png"));
        open.Wait();
        Assert.Equal("No code found in the image.", Status(host));

        // Text saved under a .png name gives the unreadable-image status rather than the no-code
        // one.
        File.WriteAllText(Path.Combine(_dir, "broken.png"), "not an image");
        open = Task.Run(() => host.Run("DecodeImageFileAsync"));
        host.AnswerFileDialog(title, Path.Combine(_dir, "broken.png"));
        open.Wait();
        Assert.Equal("The image could not be read.", Status(host));
    }
}

public sealed class ResultTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so English is set before every one.
    /// </summary>
    public ResultTests() => Sprache.Einstellung = "en";

    [Fact]
    public void CopyLinkAndHistoryRow()
    {
        using var host = new FormHost<MainForm>(() => new MainForm());
        // HandleResult is private. It is fed ZXing Results built with only text and format; raw
        // bytes and points are null.
        var handle = typeof(MainForm).GetMethod("HandleResult", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
        host.Ui(() => handle.Invoke(host.Form, new object[] { new Result("https://example.org/a b", null, null, BarcodeFormat.QR_CODE) }));
        host.Ui(() => handle.Invoke(host.Form, new object[] { new Result("4006381333931", null, null, BarcodeFormat.EAN_13) }));

        // Copy takes the current result, the EAN-13 number handled last. That number is not a
        // link, so the link label is hidden.
        host.Ui(() => host.Field<Button>("_copyButton").PerformClick());
        Assert.Equal("4006381333931", host.Ui(() => Clipboard.GetText()));
        Assert.False(host.Ui(() => host.Field<LinkLabel>("_linkLabel").Visible));

        // Double-click the older row: the link result shows again, with its link.
        var history = host.Field<ListView>("_history");
        host.Ui(() =>
        {
            // Index 1 is the older QR row, so the test expects the newest row at index 0.
            history.Items[1].Selected = true;
            // OnDoubleClick is protected; calling it raises the DoubleClick event as a real double
            // click would.
            typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!.Invoke(history, new object[] { EventArgs.Empty });
        });
        Assert.Equal("https://example.org/a b", host.Ui(() => host.Field<TextBox>("_contentBox").Text));
        Assert.Equal("QR code", host.Ui(() => host.Field<Label>("_formatLabel").Text));
        Assert.True(host.Ui(() => host.Field<LinkLabel>("_linkLabel").Visible));
        // The space in the code text appears escaped as %20 in the link.
        Assert.Equal("https://example.org/a%20b", host.Ui(() => host.Field<LinkLabel>("_linkLabel").Text));
    }

    [Fact]
    public void LinkAndSupportLink_ReachTheOpenerWithTheExactUrl()
    {
        // A logging xdg-open first on PATH: one line per argument.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "opener-" + Guid.NewGuid().ToString("N"))).FullName;
        string log = Path.Combine(dir, "log"), path = Environment.GetEnvironmentVariable("PATH")!;
        // The script appends each argument as a line to the log, so the log shows exactly what the
        // form passed to xdg-open.
        File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\nprintf '%s\\n' \"$@\" >> " + log + "\n");
        System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(dir, "xdg-open")).WaitForExit();
        // Prepending with a colon separator puts the script ahead of any system xdg-open; this
        // only works with Unix-style PATHs.
        Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
        try
        {
            using var host = new FormHost<MainForm>(() => new MainForm());
            var handle = typeof(MainForm).GetMethod("HandleResult", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
            host.Ui(() => handle.Invoke(host.Form, new object[] { new Result("https://example.org/q?a=1&b=2", null, null, BarcodeFormat.QR_CODE) }));
            var linkLabel = host.Field<LinkLabel>("_linkLabel");
            var clicked = typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
            // BeginInvoke queues the click without blocking this thread, which then polls the log
            // file instead.
            host.Form.BeginInvoke(new Action(() => clicked.Invoke(linkLabel, new object[] { new LinkLabelLinkClickedEventArgs(linkLabel.Links[0]) })));
            host.Until(() => File.Exists(log) && File.ReadAllLines(log).Length >= 1, "the link at the opener");
            host.Form.BeginInvoke(new Action(() => host.Field<ToolStripStatusLabel>("_supportLink").PerformClick()));
            host.Until(() => File.ReadAllLines(log).Length >= 2, "the support link at the opener");
            // Both URLs must arrive as single arguments, in click order, with the ampersand in the
            // query intact.
            Assert.Equal(new[] { "https://example.org/q?a=1&b=2", Unterstuetzen.Link }, File.ReadAllLines(log));
        }
        finally
        {
            // PATH is restored even when an assertion fails, because later tests share the
            // environment.
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(dir, true);
        }
    }
}

public sealed class LanguageTests
{
    /// <summary>
    /// The test expects the chosen language in this file under the user's application data folder.
    /// </summary>
    private static readonly string Datei = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BarcodeScanner", "sprache.txt");

    [Fact]
    public void Language_SwitchesEveryTextAtOnce_AndIsRememberedAtTheNextStart()
    {
        Sprache.Einstellung = "en";
        using (var host = new FormHost<MainForm>(() => new MainForm()))
        {
            // the camera search at the start writes the status when it ends
            host.Until(() => host.Field<Button>("_refreshButton").Enabled, "the camera search");
            var handle = typeof(MainForm).GetMethod("HandleResult", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;
            host.Ui(() => handle.Invoke(host.Form, new object[] { new Result("x", null, null, BarcodeFormat.QR_CODE) }));
            Assert.Equal("QR code", host.Ui(() => host.Field<ListView>("_history").Items[0].SubItems[1].Text));

            host.Ui(() => host.Field<ComboBox>("_languageBox").SelectedIndex = 1);
            host.Until(() => host.Field<Button>("_refreshButton").Text == "Kameras suchen", "German texts");
            Assert.Equal("Sprache: Deutsch", host.Ui(() => host.Field<ToolStripStatusLabel>("_status").Text));
            // The existing history row is retranslated, not only new ones.
            Assert.Equal("QR-Code", host.Ui(() => host.Field<ListView>("_history").Items[0].SubItems[1].Text));
            Assert.Equal("Zeit", host.Ui(() => host.Field<ListView>("_history").Columns[0].Text));
            Assert.Equal("de", File.ReadAllText(Datei));
        }

        // Next start: the choice is read from the file again.
        typeof(Sprache).GetField("_einstellung", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!.SetValue(null, null);
        using (var host = new FormHost<MainForm>(() => new MainForm()))
        {
            // The static _einstellung cache was cleared just above, so this index can only come
            // from the file, as at a fresh start.
            Assert.Equal(1, host.Ui(() => host.Field<ComboBox>("_languageBox").SelectedIndex));
            Assert.Equal("Ergebnis", host.Ui(() => host.Field<GroupBox>("_resultGroup").Text));

            host.Ui(() => host.Field<ComboBox>("_languageBox").SelectedIndex = 0);
            // Index 0 is automatic. The expected button text comes from Sprache.T, so the check
            // holds whatever language automatic resolves to on this machine.
            host.Until(() => host.Field<Button>("_refreshButton").Text == Sprache.T("Kameras suchen", "Find cameras") && Sprache.Einstellung == Sprache.Automatisch, "automatic");
            Assert.False(File.Exists(Datei));
        }
    }

    [Fact]
    public void TryGetLink_AcceptsOnlyAbsoluteHttpAndHttps()
    {
        // Surrounding spaces are trimmed, and a bare host gains a trailing slash in AbsoluteUri.
        Assert.Equal("https://example.org/", BarcodeDecoder.TryGetLink(" https://example.org ")!.AbsoluteUri);
        Assert.Equal("http://example.org/a", BarcodeDecoder.TryGetLink("http://example.org/a")!.AbsoluteUri);
        // Local files, relative paths, scripts, other schemes, a plain number and an empty string
        // all give null.
        foreach (string text in new[] { "file:///etc/passwd", "/etc/passwd", "javascript:alert(1)", "ftp://example.org/x", "mailto:a@example.org", "4006381333931", "" })
            Assert.Null(BarcodeDecoder.TryGetLink(text));
    }
}
