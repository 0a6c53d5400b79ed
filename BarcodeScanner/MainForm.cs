/*
 * Runs a live camera preview that decodes barcodes in the background and shows the latest result,
 * a history list and an optional link. Load calls LoadCamerasAsync, which lists the cameras and
 * starts the first one. StartCameraAsync then runs CaptureLoop on a thread-pool task. The loop
 * hands each frame through BeginInvoke to OnFrame on the UI thread, which swaps the preview image
 * and passes results to HandleResult for debouncing, display and history. A non-null _loop marks
 * capture as running, and _cameraIndices maps each entry of the camera selection to its camera
 * index. Image files take the same OnFrame path after the camera is stopped, and a language change
 * rebuilds every text through SetTexts.
 */
using System.Drawing;
using System.Windows.Forms;
using ZXing;

namespace BarcodeScanner;

public sealed class MainForm : Form
{
    // Steuerleiste oben
    private readonly ComboBox _cameraBox;
    private readonly Label _cameraLabel;
    private readonly Button _startButton;
    private readonly Button _refreshButton;
    private readonly Button _imageButton;
    private readonly CheckBox _soundCheck;
    private readonly Label _languageLabel;
    private readonly ComboBox _languageBox;

    // Vorschau
    private readonly PictureBox _preview;

    // Ergebnis-Bereich
    private readonly Label _formatLabel;
    private readonly TextBox _contentBox;
    private readonly LinkLabel _linkLabel;
    private readonly Button _copyButton;

    // Verlauf
    private readonly ListView _history;

    // Statusleiste unten
    private readonly ToolStripStatusLabel _status;
    private readonly ToolStripStatusLabel _supportLink;

    // Übersetzte Rahmenbezeichnungen
    private readonly GroupBox _resultGroup;
    private readonly GroupBox _historyGroup;

    /// <summary>
    /// Opened on a thread-pool task, read only by CaptureLoop, closed when capture stops and
    /// disposed with the form.
    /// </summary>
    private readonly CameraService _camera;
    private readonly BarcodeDecoder _decoder;
    /// <summary>
    /// Maps decoded text to the last time it was seen, for HandleResult's 3-second suppression;
    /// entries are cleared only when an image file is decoded.
    /// </summary>
    private readonly Dictionary<string, DateTime> _recent;
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Non-null exactly while a capture run is active; ToggleCameraAsync and SetTexts use it to
    /// choose between start and stop.
    /// </summary>
    private Task? _loop;
    /// <summary>
    /// Link for the result shown in the panel, or null when its text gave none; OpenLink reads it.
    /// </summary>
    private Uri? _currentLink;
    /// <summary>
    /// Untranslated format name of the displayed result, kept so SetTexts can translate the label
    /// again after a language change; null until a first result is shown.
    /// </summary>
    private string? _currentFormat;

    // Kameraindex je Eintrag der Kamera-Auswahl
    private readonly List<int> _cameraIndices;
    /// <summary>
    /// False while SetTexts refills _languageBox, so the SelectedIndexChanged events caused by the
    /// refill do not reach LanguageChanged as user choices.
    /// </summary>
    private bool _sprachwahlAktiv;

    public MainForm()
    {
        _cameraBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
        _cameraLabel = new Label { AutoSize = true, Margin = new Padding(3, 8, 3, 3) };
        _startButton = new Button { AutoSize = true };
        _refreshButton = new Button { AutoSize = true };
        _imageButton = new Button { AutoSize = true };
        _soundCheck = new CheckBox { Checked = true, AutoSize = true };
        _languageLabel = new Label { AutoSize = true, Margin = new Padding(18, 8, 3, 3) };
        _languageBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 170 };

        _preview = new PictureBox
        {
            Dock = DockStyle.Fill,
            SizeMode = PictureBoxSizeMode.Zoom,
            BackColor = Color.FromArgb(30, 30, 30),
        };
        _formatLabel = new Label { Dock = DockStyle.Top, Height = 28, Font = new Font("Segoe UI", 11, FontStyle.Bold) };
        _contentBox = new TextBox
        {
            Dock = DockStyle.Top,
            Height = 110,
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            Font = new Font("Segoe UI", 11),
            BackColor = SystemColors.Window,
        };
        _linkLabel = new LinkLabel
        {
            Dock = DockStyle.Top,
            Height = 48,
            Font = new Font("Segoe UI", 11, FontStyle.Underline),
            Visible = false,
            AutoEllipsis = true,
            UseMnemonic = false,
        };
        _copyButton = new Button { Dock = DockStyle.Top, Height = 34, Enabled = false };

        _history = new ListView
        {
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            HideSelection = false,
        };

        _status = new ToolStripStatusLabel { Spring = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
        // Visibility is fixed once here from Unterstuetzen.Anzeigen, and OpenSupport checks the
        // same flag again before opening anything.
        _supportLink = new ToolStripStatusLabel { IsLink = true, Visible = Unterstuetzen.Anzeigen };

        _resultGroup = new GroupBox { Dock = DockStyle.Top, Height = 270, Padding = new Padding(8) };
        _historyGroup = new GroupBox { Dock = DockStyle.Fill, Padding = new Padding(8) };

        _camera = new CameraService();
        _decoder = new BarcodeDecoder();
        _recent = new Dictionary<string, DateTime>();
        _cameraIndices = new List<int>();

        Text = "Barcode Scanner";
        // If the icon cannot be extracted, the exception is swallowed and the form keeps its
        // default icon.
        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
        MinimumSize = new Size(1080, 560);
        Size = new Size(1200, 720);
        StartPosition = FormStartPosition.CenterScreen;
        Font = new Font("Segoe UI", 9.5f);

        BuildLayout();
        SetTexts();
        _status.Text = Sprache.T("Bereit.", "Ready.");

        // These async lambdas run on the UI thread, so under the WinForms synchronization context
        // the code after each await resumes there and may touch controls directly.
        _startButton.Click += async (_, _) => await ToggleCameraAsync();
        _refreshButton.Click += async (_, _) => await LoadCamerasAsync();
        _imageButton.Click += async (_, _) => await DecodeImageFileAsync();
        _copyButton.Click += (_, _) =>
        {
            // Clipboard.SetText throws on an empty string, so copying is skipped when no result
            // text exists.
            if (_contentBox.Text.Length > 0)
                Clipboard.SetText(_contentBox.Text);
            _status.Text = Sprache.T("Kopiert.", "Copied.");
        };
        _languageBox.SelectedIndexChanged += (_, _) => LanguageChanged();
        _supportLink.Click += (_, _) => OpenSupport();
        _linkLabel.LinkClicked += (_, _) => OpenLink();
        _history.DoubleClick += (_, _) => ShowHistoryEntry();
        // Starting the camera search on Load makes capture begin without user action; FormClosing
        // uses the blocking stop because the close cannot await.
        Load += async (_, _) => await LoadCamerasAsync();
        FormClosing += (_, _) => StopCameraBlocking();
    }

    private void BuildLayout()
    {
        var top = new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            Padding = new Padding(6),
            WrapContents = false,
        };
        top.Controls.Add(_cameraLabel);
        top.Controls.AddRange(new Control[] { _cameraBox, _startButton, _refreshButton, _imageButton, _soundCheck, _languageLabel, _languageBox });
        _soundCheck.Margin = new Padding(12, 7, 3, 3);

        var split = new SplitContainer
        {
            Dock = DockStyle.Fill,
            FixedPanel = FixedPanel.Panel2,
        };

        split.Panel1.Controls.Add(_preview);
        // With DockStyle.Top, controls added later are docked first, so the finished order from
        // top to bottom is format label, content box, link label, copy button.
        _resultGroup.Controls.Add(_copyButton);
        _resultGroup.Controls.Add(_linkLabel);
        _resultGroup.Controls.Add(_contentBox);
        _resultGroup.Controls.Add(_formatLabel);

        // Headers stay empty here; SetTexts fills them in the current language, for the time, type
        // and content columns.
        _history.Columns.Add("", 70);
        _history.Columns.Add("", 90);
        _history.Columns.Add("", 260);
        _historyGroup.Controls.Add(_history);

        split.Panel2.Padding = new Padding(6);
        split.Panel2.Controls.Add(_historyGroup);
        // The Fill group is added first so that the later Top group is docked first and the
        // history takes the remaining height; the same rule places split below top and above the
        // status strip.
        split.Panel2.Controls.Add(_resultGroup);

        var statusStrip = new StatusStrip();
        statusStrip.Items.Add(_status);
        statusStrip.Items.Add(_supportLink);

        Controls.Add(split);
        Controls.Add(top);
        Controls.Add(statusStrip);

        // Set on Shown, when ClientSize is final, so the right panel gets about 460 pixels; for
        // example, a client width of 1184 gives a distance of 724. Math.Max keeps the preview at
        // least 300 wide, and FixedPanel.Panel2 keeps the right width on resize.
        Shown += (_, _) => split.SplitterDistance = Math.Max(300, ClientSize.Width - 460);
    }

    private void SetTexts()
    {
        _cameraLabel.Text = Sprache.T("Kamera:", "Camera:");
        _startButton.Text = _loop == null ? "Start" : Sprache.T("Stopp", "Stop");
        _refreshButton.Text = Sprache.T("Kameras suchen", "Find cameras");
        _imageButton.Text = Sprache.T("Bild öffnen…", "Open image…");
        _soundCheck.Text = Sprache.T("Ton bei Treffer", "Beep on detection");
        _languageLabel.Text = Sprache.T("Sprache:", "Language:");
        _copyButton.Text = Sprache.T("In Zwischenablage kopieren", "Copy to clipboard");
        _supportLink.Text = Sprache.T("♥ Unterstützen", "♥ Support");
        _supportLink.ToolTipText = Sprache.T(
            "Der Barcode-Scanner bleibt kostenlos und ohne Werbung. Hier kannst du ihn freiwillig per PayPal unterstützen.",
            "Barcode-Scanner stays free and ad-free. You can support it voluntarily via PayPal.");
        _resultGroup.Text = Sprache.T("Ergebnis", "Result");
        _historyGroup.Text = Sprache.T("Verlauf (Doppelklick zum Anzeigen)", "History (double-click to show)");
        _history.Columns[0].Text = Sprache.T("Zeit", "Time");
        _history.Columns[1].Text = Sprache.T("Typ", "Type");
        _history.Columns[2].Text = Sprache.T("Inhalt", "Content");

        // Sprache.Format returns null only for a null name, and this branch is taken only when
        // _currentFormat is non-null.
        _formatLabel.Text = _currentFormat != null ? Sprache.Format(_currentFormat)! : Sprache.T("Noch kein Barcode erkannt", "No code detected yet");

        // Kamera-Auswahl neu aufbauen, die gewählte Kamera bleibt gewählt
        int gewaehlt = _cameraBox.SelectedIndex;
        // The selection was saved above because clearing the items resets SelectedIndex to -1.
        _cameraBox.Items.Clear();
        foreach (int index in _cameraIndices)
            _cameraBox.Items.Add($"{Sprache.T("Kamera", "Camera")} {index}");
        if (gewaehlt >= 0 && gewaehlt < _cameraBox.Items.Count)
            _cameraBox.SelectedIndex = gewaehlt;

        // Typ-Spalte des Verlaufs: gespeicherten Typ neu übersetzen
        foreach (ListViewItem item in _history.Items)
        {
            // The tag holds the untranslated format and the raw text set in HandleResult, which is
            // why the type column can be translated again here.
            if (item.Tag is ValueTuple<string, string> gespeichert)
                item.SubItems[1].Text = Sprache.Format(gespeichert.Item1);
        }

        _sprachwahlAktiv = false;
        _languageBox.Items.Clear();
        _languageBox.Items.AddRange(new object[]
        {
            Sprache.T("Automatisch (wie Windows)", "Automatic (Windows language)"),
            "Deutsch",
            "English",
        });
        // A stored "de" selects entry 1 and "en" entry 2; "auto" and any other value select 0.
        _languageBox.SelectedIndex = Sprache.Einstellung switch
        {
            "de" => 1,
            "en" => 2,
            _ => 0,
        };
        _sprachwahlAktiv = true;
    }

    private void LanguageChanged()
    {
        if (!_sprachwahlAktiv)
            return;
        // Entry 0 maps to Automatisch, and the Einstellung setter then deletes the saved file
        // instead of writing one.
        string neu = _languageBox.SelectedIndex switch
        {
            1 => "de",
            2 => "en",
            _ => Sprache.Automatisch,
        };
        if (neu == Sprache.Einstellung)
            return;

        Sprache.Einstellung = neu;
        // Deferred with BeginInvoke because SetTexts clears and refills _languageBox, the very
        // control whose event is being handled.
        BeginInvoke(() =>
        {
            SetTexts();
            // T already uses the new setting, so the confirmation appears in the chosen language.
            _status.Text = Sprache.T("Sprache: Deutsch", "Language: English");
        });
    }

    private async Task LoadCamerasAsync()
    {
        // Any running capture is stopped first, because the camera list and selection are about to
        // be rebuilt and capture is restarted from the new selection.
        await StopCameraAsync();

        _status.Text = Sprache.T("Suche Kameras…", "Looking for cameras…");
        // Both buttons stay disabled during the search; refresh is enabled again afterwards, and
        // start only when at least one camera was found.
        _refreshButton.Enabled = _startButton.Enabled = false;

        // The search runs off the UI thread so the form stays responsive, and the code resumes
        // here on the UI thread with the found indices.
        List<int> gefunden = await Task.Run(() => CameraService.FindCameras(5));

        _cameraIndices.Clear();
        _cameraIndices.AddRange(gefunden);

        _cameraBox.Items.Clear();
        foreach (int index in gefunden)
            _cameraBox.Items.Add($"{Sprache.T("Kamera", "Camera")} {index}");

        _refreshButton.Enabled = true;

        if (gefunden.Count == 0)
        {
            _status.Text = Sprache.T(
                "Keine Kamera gefunden. (Windows-Einstellungen → Datenschutz → Kamera prüfen)",
                "No camera found. (Check Windows Settings → Privacy → Camera)");
            return;
        }

        // The first found camera is selected and started automatically.
        _cameraBox.SelectedIndex = 0;
        _startButton.Enabled = true;
        _status.Text = Sprache.T($"{gefunden.Count} Kamera(s) gefunden.", $"{gefunden.Count} camera(s) found.");
        await StartCameraAsync();
    }

    private async Task ToggleCameraAsync()
    {
        if (_loop != null)
            await StopCameraAsync();
        else
            await StartCameraAsync();
    }

    private async Task StartCameraAsync()
    {
        // Checked against _cameraIndices as well as the box, so an empty or mismatched selection
        // never indexes past the list.
        if (_cameraBox.SelectedIndex < 0 || _cameraBox.SelectedIndex >= _cameraIndices.Count)
            return;

        int index = _cameraIndices[_cameraBox.SelectedIndex];
        // Start is disabled while Open runs on the thread pool, so a second click cannot open the
        // camera twice.
        _startButton.Enabled = false;
        bool ok = await Task.Run(() => _camera.Open(index));
        _startButton.Enabled = true;

        if (!ok)
        {
            _status.Text = Sprache.T($"Kamera {index} konnte nicht geöffnet werden.", $"Camera {index} could not be opened.");
            return;
        }

        _cts = new CancellationTokenSource();
        // The token is taken as a local value, so the loop keeps working with it even after
        // StopCameraAsync disposes and clears _cts.
        var token = _cts.Token;
        _loop = Task.Run(() => CaptureLoop(token));

        _startButton.Text = Sprache.T("Stopp", "Stop");
        _cameraBox.Enabled = false;
        _status.Text = Sprache.T("Kamera läuft – Barcode vor die Kamera halten.", "Camera running – hold a code up to the camera.");
    }

    private async Task StopCameraAsync()
    {
        if (_loop == null)
            return;

        _cts?.Cancel();
        // Capture must finish before _camera.Close below, so the loop never calls Read on a closed
        // camera; exceptions from the loop are ignored.
        try { await _loop; } catch { }
        _loop = null;
        _cts?.Dispose();
        _cts = null;
        _camera.Close();

        // Control updates are skipped once the form is disposed.
        if (!IsDisposed)
        {
            _startButton.Text = "Start";
            _cameraBox.Enabled = true;
            _status.Text = Sprache.T("Kamera gestoppt.", "Camera stopped.");
        }
    }

    private void StopCameraBlocking()
    {
        _cts?.Cancel();
        // Waits synchronously for at most 2000 ms, because the FormClosing handler cannot await;
        // exceptions wrapped by Wait are ignored.
        try { _loop?.Wait(2000); } catch { }
        _loop = null;
        _camera.Close();
    }

    private void CaptureLoop(CancellationToken token)
    {
        // With frames 0, 2, 4 decoded and 1, 3 shown without results, decoding alternates; after
        // the counter wraps to int.MinValue, the remainders 0 and -1 keep the same alternation.
        int frameCounter = 0;
        while (!token.IsCancellationRequested)
        {
            CapturedFrame? frame = _camera.Read();
            if (frame == null)
            {
                // Sleeping 30 ms when no frame is available keeps the loop from spinning.
                Thread.Sleep(30);
                continue;
            }

            // ZXing nicht bei jedem Bild aufrufen – jedes zweite Bild reicht zum Erkennen.
            Result[] results = Array.Empty<Result>();
            if (frameCounter++ % 2 == 0)
            {
                try
                {
                    // Decoder exceptions are swallowed, so the frame is still shown, with no
                    // results.
                    results = _decoder.Decode(frame.Gray, frame.Width, frame.Height);
                }
                catch
                {
                }

                if (results.Length > 0)
                    DrawMarkers(frame.Image, results);
            }

            // When stopping or disposed, the frame image is disposed here, because it will never
            // reach OnFrame.
            if (token.IsCancellationRequested || IsDisposed)
            {
                frame.Image.Dispose();
                return;
            }

            try
            {
                // Ownership of the bitmap passes to OnFrame. BeginInvoke throws
                // InvalidOperationException once the window handle is gone, in which case the
                // image is disposed and the loop ends.
                BeginInvoke(() => OnFrame(frame.Image, results));
            }
            catch (InvalidOperationException)
            {
                frame.Image.Dispose();
                break;
            }
        }
    }

    private void OnFrame(Bitmap image, Result[] results)
    {
        var alt = _preview.Image;
        _preview.Image = image;
        // The old bitmap is disposed only after the PictureBox holds the new one, so the preview
        // never paints a disposed image.
        alt?.Dispose();

        foreach (Result result in results)
            HandleResult(result);
    }

    private void HandleResult(Result result)
    {
        if (string.IsNullOrEmpty(result.Text))
            return;

        // Derselbe Code erscheint mehrfach – kleine Sperrzeit gegen Mehrfach-Einträge.
        var now = DateTime.Now;
        // Each repeat sighting refreshes the timestamp, so a code held in view stays suppressed.
        // For example, a code seen at 0 s, 2 s and 4 s is recorded only at 0 s, because 4 - 2 < 3.
        if (_recent.TryGetValue(result.Text, out DateTime previous) && now - previous < TimeSpan.FromSeconds(3))
        {
            _recent[result.Text] = now;
            return;
        }
        _recent[result.Text] = now;

        string format = BarcodeDecoder.FormatName(result.BarcodeFormat);
        ShowResult(format, result.Text);

        // Line breaks become spaces so the content column stays on one line; the full text remains
        // in the tag.
        var item = new ListViewItem(new[] { now.ToString("HH:mm:ss"), Sprache.Format(format)!, result.Text.Replace("\r", " ").Replace("\n", " ") });
        item.Tag = (format, result.Text);
        // Inserting at index 0 keeps the newest entry at the top.
        _history.Items.Insert(0, item);

        if (_soundCheck.Checked)
            System.Media.SystemSounds.Asterisk.Play();

        // Both texts are built eagerly; in German mode Format returns the name unchanged, so the
        // German message uses the raw format name.
        _status.Text = Sprache.T(format + " erkannt.", Sprache.Format(format)! + " detected.");
    }

    private void ShowResult(string format, string text)
    {
        _currentFormat = format;
        _formatLabel.Text = Sprache.Format(format)!;
        _contentBox.Text = text;
        _copyButton.Enabled = true;

        _currentLink = BarcodeDecoder.TryGetLink(text);
        if (_currentLink != null)
        {
            // Shows AbsoluteUri, the normalized form that OpenLink also opens.
            _linkLabel.Text = _currentLink.AbsoluteUri;
            _linkLabel.Visible = true;
        }
        else
        {
            _linkLabel.Visible = false;
        }
    }

    private void ShowHistoryEntry()
    {
        if (_history.SelectedItems.Count == 0)
            return;
        // Only the result panel changes; the history, _recent and the status text stay as they
        // are.
        if (_history.SelectedItems[0].Tag is ValueTuple<string, string> entry)
            ShowResult(entry.Item1, entry.Item2);
    }

    private void OpenLink()
    {
        if (_currentLink == null)
            return;
        try
        {
            Open(_currentLink.AbsoluteUri);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, Sprache.T("Link konnte nicht geöffnet werden:\n", "The link could not be opened:\n") + ex.Message,
                Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private void OpenSupport()
    {
        if (!Unterstuetzen.Anzeigen)
            return;
        try
        {
            Open(Unterstuetzen.Link);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, Sprache.T("Link konnte nicht geöffnet werden:\n", "The link could not be opened:\n") + ex.Message,
                Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>Öffnet die URL im Browser; unter Unix über xdg-open (Monos Shell-Ausführung öffnet keine URL).</summary>
    private static void Open(string url)
    {
        // On .NET, UseShellExecute defaults to false, so it is set explicitly; without it a URL is
        // not handed to the default browser.
        if (Environment.OSVersion.Platform == PlatformID.Unix)
            System.Diagnostics.Process.Start("xdg-open", "\"" + url + "\"");
        else
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
    }

    /// <summary>Zeichnet die Erkennungs-Umrandung (Ecken) in das Bild.</summary>
    private static void DrawMarkers(Bitmap image, Result[] results)
    {
        // Markers are drawn into the bitmap itself, so they become part of the preview image.
        using var graphics = Graphics.FromImage(image);
        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        using var pen = new Pen(Color.LimeGreen, 4);

        foreach (Result result in results)
        {
            ResultPoint[]? points = result.ResultPoints;
            if (points == null)
                continue;
            // Null points are dropped; three or more points form a closed outline, two form a
            // line, and fewer draw nothing.
            var pts = points.Where(p => p != null).Select(p => new PointF(p.X, p.Y)).ToArray();
            if (pts.Length >= 3)
                graphics.DrawPolygon(pen, pts);
            else if (pts.Length == 2)
                graphics.DrawLine(pen, pts[0], pts[1]);
        }
    }

    private async Task DecodeImageFileAsync()
    {
        using var dlg = new OpenFileDialog
        {
            Title = Sprache.T("Bild mit Barcode öffnen", "Open image with a code"),
            Filter = Sprache.T("Bilder", "Images") + "|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff;*.webp|" + Sprache.T("Alle Dateien", "All files") + "|*.*",
        };
        if (dlg.ShowDialog(this) != DialogResult.OK)
            return;

        // Declared outside the try block so the catch block can dispose an image that never
        // reached the preview.
        CapturedFrame? frame = null;
        try
        {
            frame = CameraService.LoadImage(dlg.FileName);
            if (frame == null)
            {
                _status.Text = Sprache.T("Bild konnte nicht gelesen werden.", "The image could not be read.");
                return;
            }

            // Decoding runs on the UI thread here, unlike in CaptureLoop.
            Result[] results = _decoder.Decode(frame.Gray, frame.Width, frame.Height);
            if (results.Length > 0)
                DrawMarkers(frame.Image, results);

            // The camera is stopped so the capture loop cannot replace this image in the preview.
            // Clearing _recent keeps codes recently seen by the camera from being suppressed in
            // the file.
            await StopCameraAsync();
            _recent.Clear();
            // OnFrame takes ownership of the bitmap, showing it and handling every result as
            // camera results are handled.
            OnFrame(frame.Image, results);

            if (results.Length == 0)
                _status.Text = Sprache.T("Kein Barcode im Bild gefunden.", "No code found in the image.");
        }
        catch (Exception ex)
        {
            // The image is disposed only if it has not already become the preview image, which the
            // PictureBox now owns.
            if (frame != null && _preview.Image != frame.Image)
                frame.Image.Dispose();
            MessageBox.Show(this, Sprache.T("Fehler beim Lesen des Bildes:\n", "Error reading the image:\n") + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Cancellation is only signalled here, with no wait for the loop; CaptureLoop checks
            // IsDisposed and stops handing over frames.
            _cts?.Cancel();
            _camera.Dispose();
            _preview.Image?.Dispose();
        }
        base.Dispose(disposing);
    }
}
