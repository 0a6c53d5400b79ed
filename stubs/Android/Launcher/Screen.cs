// Stand-in for an Android phone's screen: shows the app's current page, its dialogs, popups and toasts as text, and turns input lines into taps, typing and the other things a user does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    sealed class Screen
    {
        // One thing on the screen: its text and what tapping, typing, ticking, picking or sliding it does.
        sealed class Leaf
        {
            public string Text;
            public string Kind;
            public string Name;
            public Element Owner;
            public Action Tap;
            public Action<string> Set;
            // Long press; start of a drag; a drag dropped here.
            public Action Hold;
            public Action Drag;
            public Action Drop;
        }

        sealed class Dialog
        {
            public string Title;
            public string Message;
            public bool HasField;
            public string Field = "";
            public readonly List<(string Text, Action Act)> Buttons = new List<(string, Action)>();
            public Action Cancel;
        }

        readonly object gate = new object();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<BasePopup> popups = new List<BasePopup>();
        readonly List<ProgressDialog> progress = new List<ProgressDialog>();
        readonly List<string> notes = new List<string>();
        readonly Dictionary<VisualElement, IVisualElementRenderer> renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> rowViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        // The Bluetooth barcode scanner within reach: a KDC280, the model the app supports.
        readonly Plugin.BLE.ScannerDevice bluetoothScanner = new Plugin.BLE.ScannerDevice("KDC280");
        List<Leaf> targets = new List<Leaf>();
        FormsAppCompatActivity activity;
        Page shownPage;
        Action enter;
        DragStartingEventArgs dragged;

        public void Install()
        {
            FormsAppCompatActivity.ApplicationLoaded += a =>
            {
                activity = a;
                // A page that appears gets its renderers right away, as on a phone (its appearing work may need them).
                a.Application.PageAppearing += (s, page) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => Sync());
            };
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                var dialog = new Dialog { Title = args.Title, Message = args.Message };
                if (args.Accept != null)
                    dialog.Buttons.Add((args.Accept, () => args.SetResult(true)));
                if (args.Cancel != null)
                    dialog.Buttons.Add((args.Cancel, () => args.SetResult(false)));
                dialog.Cancel = () => args.SetResult(false);
                Open(dialog);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                var dialog = new Dialog { Title = args.Title };
                if (args.Destruction != null)
                    dialog.Buttons.Add((args.Destruction, () => args.SetResult(args.Destruction)));
                foreach (var button in args.Buttons ?? Enumerable.Empty<string>())
                    dialog.Buttons.Add((button, () => args.SetResult(button)));
                if (args.Cancel != null)
                    dialog.Buttons.Add((args.Cancel, () => args.SetResult(args.Cancel)));
                dialog.Cancel = () => args.SetResult(args.Cancel);
                Open(dialog);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) =>
            {
                var dialog = new Dialog { Title = args.Title, Message = args.Message, HasField = true, Field = args.InitialValue ?? "" };
                dialog.Buttons.Add((args.Accept, () => args.SetResult(dialog.Field)));
                dialog.Buttons.Add((args.Cancel, () => args.SetResult(null)));
                dialog.Cancel = () => args.SetResult(null);
                Open(dialog);
            });
            NavigationExtensions.PopupHost = popup =>
            {
                lock (gate)
                    popups.Add(popup);
                popup.Dismissed += (s, e) =>
                {
                    lock (gate)
                        popups.Remove(popup);
                };
            };
            UserDialogs.Instance = new Dialogs(this);
            Android.Media.MediaPlayer.Played += file => Note("(sound) " + file);
            Android.OS.Looper.MainLooper.UncaughtException += ex => Note("(the app threw) " + ex.GetType().Name + ": " + ex.Message);
            ((Plugin.BLE.Adapter)Plugin.BLE.CrossBluetoothLE.Current.Adapter).DevicesInRange.Add(bluetoothScanner);
            bluetoothScanner.Written += data => Note("(bluetooth) wrote " + Encoding.UTF8.GetString(data));
        }

        // A popup or dialog is open.
        public bool WaitsForUser
        {
            get
            {
                lock (gate)
                    return popups.Count > 0 || dialogs.Count > 0;
            }
        }

        void Open(Dialog dialog)
        {
            lock (gate)
                dialogs.Add(dialog);
        }

        void Close(Dialog dialog)
        {
            lock (gate)
                dialogs.Remove(dialog);
        }

        void Note(string text)
        {
            lock (gate)
                notes.Add(text);
        }

        // Acr.UserDialogs shown on this screen.
        sealed class Dialogs : UserDialogsImpl
        {
            readonly Screen screen;

            public Dialogs(Screen screen) => this.screen = screen;

            public override IDisposable Toast(ToastConfig cfg)
            {
                screen.Note("(toast) " + cfg.Message);
                return base.Toast(cfg);
            }

            public override IProgressDialog Progress(ProgressDialogConfig config) => Track(new ProgressDialog(config));

            public override IProgressDialog Loading(string title = null) => Track(new ProgressDialog(new ProgressDialogConfig { Title = title, AutoShow = true }));

            IProgressDialog Track(ProgressDialog dialog)
            {
                lock (screen.gate)
                {
                    screen.progress.RemoveAll(p => !p.IsShowing);
                    screen.progress.Add(dialog);
                }
                return dialog;
            }

            public override Task AlertAsync(string message, string title = null)
            {
                var done = new TaskCompletionSource<bool>();
                var dialog = new Dialog { Title = title, Message = message, Cancel = () => done.TrySetResult(true) };
                dialog.Buttons.Add(("OK", () => done.TrySetResult(true)));
                screen.Open(dialog);
                return done.Task;
            }
        }

        Application App => activity?.Application;

        // The phone's soft keyboard.
        Android.Views.InputMethods.InputMethodManager Keyboard => (Android.Views.InputMethods.InputMethodManager)activity.GetSystemService(Android.Content.Context.InputMethodService);

        Page VisiblePage()
        {
            var main = App?.MainPage;
            if (main == null)
                return null;
            var page = main.Navigation.ModalStack.LastOrDefault() ?? main;
            while (true)
            {
                switch (page)
                {
                    case Shell shell:
                        if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                            content.GetOrCreateContent();
                        return shell.CurrentPage;
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case FlyoutPage flyout:
                        page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                        break;
                    case TabbedPage tabbed:
                        page = tabbed.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        // What the platform does when a page comes on screen: appearing events, layout, renderers.
        // True when the page on screen changed or a renderer was made.
        public bool Sync()
        {
            var page = VisiblePage();
            var changed = page != shownPage;
            if (changed)
            {
                shownPage?.SendDisappearing();
                // Forms' navigation hides the soft keyboard when another page comes on screen.
                Keyboard.HideSoftInputFromWindow(null, 0);
                shownPage = page;
                page?.SendAppearing();
            }
            if (page == null)
                return changed;
            Enable(App.MainPage);
            Enable(page);
            foreach (var element in Descendants(page).OfType<VisualElement>())
                Enable(element);
            // The screen is laid out afresh each time it is drawn.
            page.Layout(new Rectangle(0, 0, 0, 0));
            page.Layout(new Rectangle(0, 0, Device.Info.ScaledScreenSize.Width, Device.Info.ScaledScreenSize.Height));
            foreach (var element in Descendants(page).OfType<VisualElement>())
            {
                if (renderers.ContainsKey(element))
                    continue;
                var handler = Registrar.Registered.GetHandlerType(element.GetType());
                if (handler == null || !typeof(IVisualElementRenderer).IsAssignableFrom(handler))
                    continue;
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(handler, activity);
                renderers[element] = renderer;
                renderer.SetElement(element);
                changed = true;
            }
            foreach (var pair in renderers.ToList())
            {
                if (IsAlive(pair.Key))
                {
                    var scale = Device.Info.ScalingFactor;
                    var height = Shown(pair.Key) ? (int)(pair.Key.Height * scale) : 0;
                    pair.Value.View.Layout(0, 0, (int)(pair.Key.Width * scale), Math.Max(0, height));
                    continue;
                }
                renderers.Remove(pair.Key);
                pair.Value.Dispose();
            }
            return changed;
        }

        static readonly PropertyInfo IsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        // What a platform does for an element it shows (pages run their queued alerts then).
        static void Enable(VisualElement element)
        {
            if (element != null && !(bool)IsPlatformEnabled.GetValue(element))
                IsPlatformEnabled.SetValue(element, true);
        }

        // Visible, and not squeezed to nothing by the layout of a view around it.
        static bool Shown(Element element)
        {
            for (; element != null && !(element is Page); element = element.Parent)
                if (element is VisualElement visual && (!visual.IsVisible || visual.Height == 0 || visual.Width == 0))
                    return false;
            return true;
        }

        // An element lives while its page is shown or waits in a navigation stack.
        bool IsAlive(Element element)
        {
            var page = element.Parent;
            while (page != null && !(page is Page))
                page = page.Parent;
            if (page == null)
                return false;
            var main = App?.MainPage;
            if (main == null)
                return false;
            if (page == shownPage || main.Navigation.ModalStack.Contains(page))
                return true;
            var navigation = (main as Shell)?.CurrentItem?.CurrentItem?.Navigation ?? main.Navigation;
            return navigation.NavigationStack.Contains(page);
        }

        static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var grandChild in Descendants(child))
                    yield return grandChild;
            }
        }

        public string Render()
        {
            Sync();
            var text = new StringBuilder();
            var page = shownPage;
            targets = new List<Leaf>();
            if (page == null)
                return "==== (starting) ====\n----";
            text.AppendLine($"==== {page.Title} ====");
            var shell = App.MainPage as Shell;
            if (shell != null && shell.FlyoutIsPresented)
            {
                text.AppendLine("(flyout)");
                if (shell.FlyoutHeader is View header)
                    Lines(text, Walk(header), "  ");
                foreach (var group in ((IShellController)shell).GenerateFlyoutGrouping())
                    foreach (var item in group)
                    {
                        var title = (item as BaseShellItem)?.Title ?? (item as MenuItem)?.Text;
                        text.AppendLine("  [" + title + "]");
                        var selected = item;
                        targets.Add(new Leaf { Text = title, Kind = "tap", Tap = () => { shell.FlyoutIsPresented = false; ((IShellController)shell).OnFlyoutItemSelected(selected); } });
                    }
                if (shell.FlyoutFooter is View footer)
                    Lines(text, Walk(footer), "  ");
            }
            else
            {
                var toolbar = page.ToolbarItems.Where(t => t.IsEnabled).ToList();
                if (toolbar.Count > 0)
                {
                    text.AppendLine("(toolbar) " + string.Join(" ", toolbar.Select(t => "[" + ToolbarText(t) + "]")));
                    foreach (var item in toolbar)
                    {
                        var tool = item;
                        targets.Add(new Leaf { Text = ToolbarText(item), Kind = "tap", Tap = () => ((IMenuItemController)tool).Activate() });
                    }
                }
                Lines(text, Walk(page), "");
            }
            if (Keyboard.IsAcceptingText)
                text.AppendLine("(keyboard) up");
            List<BasePopup> openPopups;
            List<Dialog> openDialogs;
            List<string> shownNotes;
            lock (gate)
            {
                openPopups = popups.ToList();
                openDialogs = dialogs.ToList();
                shownNotes = notes.ToList();
                notes.Clear();
                progress.RemoveAll(p => !p.IsShowing);
                foreach (var dialog in progress)
                    text.AppendLine($"(progress) {dialog.Config.Title}" + (dialog.Config.IsDeterministic ? $" {dialog.PercentComplete}%" : "") + (dialog.Config.CancelText != null ? $" [{dialog.Config.CancelText}]" : ""));
            }
            foreach (var popup in openPopups)
            {
                targets = new List<Leaf>();
                text.AppendLine("(popup)");
                if (popup.Content != null)
                    Lines(text, Walk(popup.Content), "  ");
            }
            foreach (var dialog in openDialogs)
            {
                targets = new List<Leaf>();
                text.AppendLine("(dialog) " + dialog.Title + (string.IsNullOrEmpty(dialog.Message) ? "" : ": " + dialog.Message));
                if (dialog.HasField)
                {
                    text.AppendLine($"  (field) = \"{dialog.Field}\"");
                    var open = dialog;
                    targets.Add(new Leaf { Text = "", Kind = "type", Set = v => open.Field = v });
                }
                text.AppendLine("  " + string.Join(" ", dialog.Buttons.Select(b => "[" + b.Text + "]")));
                foreach (var button in dialog.Buttons)
                {
                    var open = dialog;
                    var act = button.Act;
                    targets.Add(new Leaf { Text = button.Text, Kind = "tap", Tap = () => { Close(open); act(); } });
                }
            }
            foreach (var note in shownNotes)
                text.AppendLine(note);
            text.Append("----");
            return text.ToString();
        }

        void Lines(StringBuilder text, List<Leaf> leaves, string indent)
        {
            foreach (var leaf in leaves)
                if (!string.IsNullOrEmpty(leaf.Text) || leaf.Kind != null)
                    text.AppendLine(indent + Show(leaf));
        }

        static string Show(Leaf leaf)
        {
            switch (leaf.Kind)
            {
                case "type":
                    return $"(field) {leaf.Name} = \"{leaf.Text}\"";
                case "pick":
                case "slide":
                    return $"({leaf.Kind}) {leaf.Name} = {leaf.Text}";
                case "tick":
                    return leaf.Text + (string.IsNullOrEmpty(leaf.Name) ? "" : " " + leaf.Name);
                default:
                    return leaf.Text;
            }
        }

        static string ToolbarText(ToolbarItem item) => !string.IsNullOrEmpty(item.Text) ? item.Text : ImageName(item.IconImageSource);

        // An image by its file or embedded resource name, without folder and extension.
        static string ImageName(ImageSource source)
        {
            string name = null;
            switch (source)
            {
                case FileImageSource file:
                    name = file.File;
                    break;
                case UriImageSource uri:
                    name = uri.Uri?.ToString();
                    break;
                case FontImageSource font:
                    return font.Glyph;
                case StreamImageSource stream:
                    name = ResourceName(stream.Stream, 3);
                    break;
            }
            if (string.IsNullOrEmpty(name))
                return "image";
            var parts = name.Replace('/', '.').Split('.');
            return parts.Length > 1 ? parts[parts.Length - 2] : parts[0];
        }

        // The resource name an image stream was made for: the text its loader holds.
        static string ResourceName(Delegate loader, int depth)
        {
            var target = loader?.Target;
            if (target == null || depth == 0)
                return null;
            foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = field.GetValue(target);
                var name = value as string ?? ResourceName(value as Delegate, depth - 1);
                if (name != null)
                    return name;
            }
            return null;
        }

        // The leaves of an element's visible subtree, each with what the user can do with it.
        List<Leaf> Walk(Element element)
        {
            var leaves = new List<Leaf>();
            Walk(element, leaves);
            Name(leaves);
            return leaves;
        }

        // Inputs without a name of their own take the text of a label beside them.
        static void Name(List<Leaf> leaves)
        {
            for (var i = 0; i < leaves.Count; i++)
            {
                var leaf = leaves[i];
                if (leaf.Kind == null || !string.IsNullOrEmpty(leaf.Name))
                    continue;
                var label = (i > 0 && leaves[i - 1].Kind == null && !string.IsNullOrEmpty(leaves[i - 1].Text) ? leaves[i - 1] : null)
                    ?? (i + 1 < leaves.Count && leaves[i + 1].Kind == null && !string.IsNullOrEmpty(leaves[i + 1].Text) ? leaves[i + 1] : null);
                leaf.Name = label?.Text ?? "";
            }
        }

        void Walk(Element element, List<Leaf> leaves)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.Height == 0 || visual.Width == 0))
                return;
            if (element is VisualElement withRenderer && !(element is Entry) && renderers.TryGetValue(withRenderer, out var renderer))
            {
                Native(renderer, leaves);
                return;
            }
            switch (element)
            {
                case Label label:
                    var labelText = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    Add(leaves, new Leaf { Text = labelText, Owner = label, Tap = TapOf(label), Hold = HoldOf(label), Drag = DragOf(label), Drop = DropOf(label) });
                    return;
                case Button button:
                    var buttonText = !string.IsNullOrEmpty(button.Text) ? button.Text : ImageName(button.ImageSource);
                    Add(leaves, new Leaf { Text = "[" + buttonText + "]", Name = buttonText, Owner = button, Kind = "tap", Tap = button.IsEnabled ? () => ((IButtonController)button).SendClicked() : (Action)null });
                    return;
                case ImageButton imageButton:
                    var imageButtonText = ImageName(imageButton.Source);
                    Add(leaves, new Leaf { Text = "[" + imageButtonText + "]", Name = imageButtonText, Owner = imageButton, Kind = "tap", Tap = imageButton.IsEnabled ? () => imageButton.SendClicked() : (Action)null });
                    return;
                case Image image:
                    var tap = TapOf(image);
                    if (tap != null)
                    {
                        var imageText = ImageName(image.Source);
                        Add(leaves, new Leaf { Text = "[" + imageText + "]", Name = imageText, Owner = image, Kind = "tap", Tap = tap, Hold = HoldOf(image), Drag = DragOf(image), Drop = DropOf(image) });
                    }
                    return;
                case SearchBar search:
                    Add(leaves, new Leaf { Text = search.Text ?? "", Name = search.Placeholder, Owner = search, Kind = "type", Set = v => Type(search, v, () => ((ISearchBarController)search).OnSearchButtonPressed()) });
                    return;
                case Entry entry:
                    Add(leaves, new Leaf { Text = entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text ?? "", Name = HintOf(entry) ?? entry.Placeholder, Owner = entry, Kind = entry.IsReadOnly ? null : "type", Set = v => Type(entry, v, () => ((IEntryController)entry).SendCompleted()) });
                    return;
                case Editor editor:
                    Add(leaves, new Leaf { Text = editor.Text ?? "", Name = HintOf(editor) ?? editor.Placeholder, Owner = editor, Kind = "type", Set = v => Type(editor, v, () => ((IEditorController)editor).SendCompleted()) });
                    return;
                case Switch toggle:
                    Add(leaves, new Leaf { Text = toggle.IsToggled ? "(on)" : "(off)", Owner = toggle, Kind = "tick", Tap = () => toggle.IsToggled = !toggle.IsToggled });
                    return;
                case CheckBox check:
                    Add(leaves, new Leaf { Text = check.IsChecked ? "[x]" : "[ ]", Owner = check, Kind = "tick", Tap = () => check.IsChecked = !check.IsChecked });
                    return;
                case RadioButton radio:
                    Add(leaves, new Leaf { Text = (radio.IsChecked ? "(o) " : "( ) ") + radio.Content, Name = radio.Content?.ToString(), Owner = radio, Kind = "tick", Tap = () => radio.IsChecked = true });
                    return;
                case Picker picker:
                    Add(leaves, new Leaf { Text = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "", Name = picker.Title, Owner = picker, Kind = "pick", Set = v => Pick(picker, v) });
                    return;
                case DatePicker date:
                    // On a phone a DatePicker opens a calendar dialog to choose the date; here the
                    // typed text is parsed and set as the date directly, with no dialog.
                    Add(leaves, new Leaf { Text = date.Date.ToString(date.Format ?? "d", CultureInfo.CurrentCulture), Owner = date, Kind = "pick", Set = v => date.Date = DateTime.Parse(v, CultureInfo.CurrentCulture) });
                    return;
                case TimePicker time:
                    Add(leaves, new Leaf { Text = DateTime.Today.Add(time.Time).ToString(time.Format ?? "t", CultureInfo.CurrentCulture), Owner = time, Kind = "pick", Set = v => time.Time = TimeSpan.Parse(v, CultureInfo.InvariantCulture) });
                    return;
                case Slider slider:
                    Add(leaves, new Leaf { Text = slider.Value.ToString("0.##", CultureInfo.InvariantCulture), Owner = slider, Kind = "slide", Set = v => slider.Value = double.Parse(v, CultureInfo.InvariantCulture) });
                    return;
                case Stepper stepper:
                    Add(leaves, new Leaf { Text = stepper.Value.ToString("0.##", CultureInfo.InvariantCulture), Owner = stepper, Kind = "slide", Set = v => stepper.Value = double.Parse(v, CultureInfo.InvariantCulture) });
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Add(leaves, new Leaf { Text = "(busy)", Owner = busy });
                    return;
                case ProgressBar bar:
                    Add(leaves, new Leaf { Text = $"(progress) {bar.Progress:P0}", Owner = bar });
                    return;
                case ItemsView items:
                    Rows(items, leaves);
                    return;
                case ListView list:
                    Rows(list, leaves);
                    return;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title))
                            Add(leaves, new Leaf { Text = "# " + section.Title, Owner = table });
                        foreach (var cell in section)
                            Cell(cell, leaves);
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, leaves);
        }

        void Add(List<Leaf> leaves, Leaf leaf)
        {
            leaves.Add(leaf);
            if (leaf.Tap != null || leaf.Set != null || leaf.Hold != null || leaf.Drag != null || leaf.Drop != null)
                targets.Add(leaf);
        }

        // The hint of a text input layout around a field, if any.
        static string HintOf(Element element)
        {
            for (var parent = element.Parent; parent != null && !(parent is Page); parent = parent.Parent)
                if (parent.GetType().GetProperty("Hint")?.GetValue(parent) is string hint)
                    return hint;
            return null;
        }

        // The action that the view, or else the nearest view around it, gives (a gesture or command it holds).
        static Action Nearest(View view, Func<View, Action> actionOf)
        {
            for (Element element = view; element is View candidate; element = element.Parent)
            {
                var action = actionOf(candidate);
                if (action != null)
                    return action;
            }
            return null;
        }

        // A tap on a view reaches the nearest tap gesture of the view or of a view around it.
        static Action TapOf(View view) => Nearest(view, candidate =>
            candidate.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer gesture ? () => gesture.SendTapped(candidate) : (Action)null);

        // A long press reaches the nearest long-press command (TouchEffect) of the view or of a view around it.
        static Action HoldOf(View view) => Nearest(view, candidate =>
            Xamarin.CommunityToolkit.Effects.TouchEffect.GetLongPressCommand(candidate) is System.Windows.Input.ICommand command ? () =>
            {
                if (command.CanExecute(null))
                    command.Execute(null);
            } : (Action)null);

        // A drag starts at the nearest drag gesture of the view or of a view around it; the host keeps what it carries until the drop.
        Action DragOf(View view) => Nearest(view, candidate =>
            candidate.GestureRecognizers.OfType<DragGestureRecognizer>().FirstOrDefault(g => g.CanDrag) is DragGestureRecognizer gesture ? () => dragged = gesture.SendDragStarting(candidate) : (Action)null);

        // A drag that ends here passes over the nearest drop gesture of the view or of a view around it and drops there.
        Action DropOf(View view) => Nearest(view, candidate =>
            candidate.GestureRecognizers.OfType<DropGestureRecognizer>().FirstOrDefault(g => g.AllowDrop) is DropGestureRecognizer gesture ? () =>
            {
                gesture.SendDragOver(new DragEventArgs(dragged.Data));
                gesture.SendDrop(new DropEventArgs(dragged.Data.View));
            } : (Action)null);

        static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);

        // Typing: the field gets the focus and the text (its first MaxLength characters, as on a phone), and loses the focus; "enter" then presses the keyboard's done key.
        // A field with a renderer gets the focus through its native view (whose soft keyboard may open on focus).
        void Type(InputView input, string text, Action done)
        {
            var controller = (IVisualElementController)input;
            var native = renderers.ContainsKey(input);
            if (native)
                input.Focus();
            else
                controller.SetValueFromRenderer(IsFocusedKey, true);
            input.Text = text.Length > input.MaxLength ? text.Remove(input.MaxLength) : text;
            if (native)
                input.Unfocus();
            else
                controller.SetValueFromRenderer(IsFocusedKey, false);
            enter = done;
        }

        static void Pick(Picker picker, string option)
        {
            var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, option, StringComparison.OrdinalIgnoreCase))
                ?? picker.Items.FirstOrDefault(i => i.IndexOf(option, StringComparison.OrdinalIgnoreCase) >= 0));
            if (index < 0)
                throw new ArgumentException($"'{option}' is not one of: {string.Join(", ", picker.Items)}");
            // On a phone a Picker opens a dialog that lists its items, and the choice is made
            // there and confirmed; here the index is set at once and no dialog is shown.
            picker.SelectedIndex = index;
        }

        void Cell(Cell cell, List<Leaf> leaves)
        {
            switch (cell)
            {
                case SwitchCell switchCell:
                    Add(leaves, new Leaf { Text = switchCell.On ? "(on)" : "(off)", Name = switchCell.Text, Owner = cell, Kind = "tick", Tap = () => switchCell.On = !switchCell.On });
                    break;
                case EntryCell entryCell:
                    Add(leaves, new Leaf { Text = entryCell.Text ?? "", Name = entryCell.Label ?? entryCell.Placeholder, Owner = cell, Kind = "type", Set = v => { entryCell.Text = v; enter = () => ((IEntryCellController)entryCell).SendCompleted(); } });
                    break;
                case TextCell textCell:
                    Add(leaves, new Leaf { Text = textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " | " + textCell.Detail), Name = textCell.Text, Owner = cell, Kind = "tap", Tap = () => Tapped(cell) });
                    break;
                case ViewCell viewCell when viewCell.View != null:
                    var inner = Walk(viewCell.View);
                    foreach (var leaf in inner)
                        leaves.Add(leaf);
                    if (!inner.Any(l => l.Tap != null || l.Set != null))
                        Add(leaves, new Leaf { Text = "", Name = string.Join(" | ", inner.Select(Show)), Owner = cell, Kind = null, Tap = () => Tapped(cell) });
                    break;
            }
        }

        // What the platform's list does on a tap of a cell (Cell.OnTapped is the platform's to call).
        static void Tapped(Cell cell) => typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(cell, null);

        void Rows(ItemsView items, List<Leaf> leaves)
        {
            var list = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (list.Count == 0)
            {
                if (items.EmptyView is View emptyView)
                    Walk(emptyView, leaves);
                else if (items.EmptyView != null)
                    Add(leaves, new Leaf { Text = items.EmptyView.ToString(), Owner = items });
                return;
            }
            if (!rowViews.TryGetValue(items, out var cache))
                rowViews.Add(items, cache = new Dictionary<object, View>());
            foreach (var key in cache.Keys.Where(k => !list.Contains(k)).ToList())
                cache.Remove(key);
            var selectable = items as SelectableItemsView;
            foreach (var item in list)
            {
                if (!cache.TryGetValue(item, out var view))
                {
                    var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                    view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    items.AddLogicalChild(view);
                    cache[item] = view;
                }
                Row(leaves, view, item, selectable != null && (selectable.SelectedItem == item || (selectable.SelectedItems?.Contains(item) ?? false)),
                    selectable == null || selectable.SelectionMode == SelectionMode.None ? (Action)null : () =>
                    {
                        if (selectable.SelectionMode == SelectionMode.Single)
                            selectable.SelectedItem = item;
                        else if (selectable.SelectedItems.Contains(item))
                            selectable.SelectedItems.Remove(item);
                        else
                            selectable.SelectedItems.Add(item);
                    });
            }
        }

        void Rows(ListView list, List<Leaf> leaves)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                var index = i;
                if (cell is ViewCell viewCell)
                    Row(leaves, viewCell.View, cell.BindingContext, list.SelectedItem == cell.BindingContext, () => list.NotifyRowTapped(index, cell));
                else
                {
                    var row = new List<Leaf>();
                    Cell(cell, row);
                    foreach (var leaf in row)
                        Add(leaves, leaf);
                }
            }
        }

        // A list row: its leaves on one line; tapping the row's text selects it.
        void Row(List<Leaf> leaves, View view, object item, bool selected, Action select)
        {
            var inner = new List<Leaf>();
            if (view != null)
                Walk(view, inner);
            Name(inner);
            var text = (selected ? "* " : "- ") + string.Join(" | ", inner.Where(l => !string.IsNullOrEmpty(l.Text) || l.Kind != null).Select(Show));
            leaves.Add(new Leaf { Text = text, Owner = view });
            if (select != null)
                targets.Add(new Leaf { Text = text.Substring(2), Kind = "tap", Owner = view, Tap = select });
        }

        // A renderer's native views: what the camera sees, its buttons and slider, what is drawn over the preview.
        void Native(IVisualElementRenderer renderer, List<Leaf> leaves)
        {
            var view = renderer.View;
            if (view.Height <= 0)
                return;
            var scene = Android.Hardware.Camera.Scene;
            leaves.Add(new Leaf { Text = Android.Hardware.Camera.Previewing > 0 ? "(camera) sees " + (scene != null ? System.IO.Path.GetFileName(scene) : "nothing") : "(camera off)", Owner = renderer.Element });
            NativeViews(view, leaves, renderer.Element);
            var canvas = new Android.Graphics.Canvas();
            view.Draw(canvas);
            foreach (var drawn in canvas.Drawn)
                leaves.Add(new Leaf { Text = "  (drawn) " + drawn, Owner = renderer.Element });
        }

        void NativeViews(Android.Views.View view, List<Leaf> leaves, Element owner)
        {
            var name = Android.App.Application.ResourceName("Id", view.Id);
            switch (view)
            {
                case Android.Widget.ImageButton button:
                    Add(leaves, new Leaf { Text = "[" + name + "]", Name = name, Owner = owner, Kind = "tap", Tap = () => button.PerformClick() });
                    break;
                case Android.Widget.SeekBar seekBar:
                    Add(leaves, new Leaf { Text = $"{seekBar.Progress} of {seekBar.Min}..{seekBar.Max}", Name = name, Owner = owner, Kind = "slide", Set = v => seekBar.SetProgress(int.Parse(v, CultureInfo.InvariantCulture), true) });
                    break;
                case Android.Views.ViewGroup group:
                    for (var i = 0; i < group.ChildCount; i++)
                        NativeViews(group.GetChildAt(i), leaves, owner);
                    break;
            }
        }

        // One input line. Returns a line to show before the screen, or null.
        public string Command(string line, Func<Func<string>, string> onMain)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "":
                    case "show":
                        return null;
                    case "camera":
                        Android.Hardware.Camera.PointAt(rest.Length == 0 ? null : System.IO.Path.GetFullPath(rest));
                        Android.Hardware.Camera.WaitForFrame(TimeSpan.FromSeconds(5));
                        return null;
                    case "wait":
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                        return null;
                    case "bt":
                        return bluetoothScanner.Scan(rest) ? null : "(the Bluetooth scanner is not connected)";
                    default:
                        return onMain(() => OnMain(verb, rest));
                }
            }
            catch (Exception ex)
            {
                return "(error) " + (ex.InnerException ?? ex).Message;
            }
        }

        string OnMain(string verb, string rest)
        {
            Render();
            switch (verb)
            {
                case "tap":
                    Find("tap", rest).Tap();
                    return null;
                case "tick":
                    Find("tick", rest).Tap();
                    return null;
                case "hold":
                    Find("hold", rest).Hold();
                    return null;
                case "drag":
                    var onto = rest.IndexOf(" onto ", StringComparison.Ordinal);
                    if (onto < 0)
                        return "(drag TEXT onto TEXT)";
                    var drop = Find("drop", rest.Substring(onto + 6).Trim());
                    Find("drag", rest.Substring(0, onto).Trim()).Drag();
                    drop.Drop();
                    dragged = null;
                    return null;
                case "refresh":
                    var refreshView = shownPage == null ? null : Descendants(shownPage).OfType<RefreshView>().FirstOrDefault(r => Shown(r));
                    if (refreshView == null)
                        return "(nothing to refresh on this screen)";
                    refreshView.IsRefreshing = true;
                    return null;
                case "type":
                case "pick":
                case "slide":
                    var equals = rest.IndexOf(" = ", StringComparison.Ordinal);
                    var name = equals < 0 ? null : rest.Substring(0, equals).Trim();
                    var value = equals < 0 ? rest : rest.Substring(equals + 3);
                    var leaf = name == null ? targets.FirstOrDefault(t => t.Kind == verb && t.Set != null) ?? throw new ArgumentException($"nothing to {verb} on this screen") : Find(verb, name);
                    leaf.Set(value);
                    return null;
                case "enter":
                    if (enter == null)
                        return "(nothing was typed)";
                    enter();
                    enter = null;
                    return null;
                case "back":
                    return Back();
                case "flyout":
                    if (!(App?.MainPage is Shell shell))
                        return "(this app has no flyout)";
                    shell.FlyoutIsPresented = true;
                    return null;
                default:
                    return "(commands: tap TEXT [#N] | hold TEXT | drag TEXT onto TEXT | refresh | type [FIELD = ]TEXT | enter | tick TEXT | pick [FIELD = ]OPTION | slide [NAME = ]VALUE | back | flyout | camera [IMAGE FILE] | file [PATH] | bt TEXT | wait SECONDS | show | quit)";
            }
        }

        // "TEXT #N" names the N-th of several that fit TEXT.
        Leaf Find(string kind, string text)
        {
            var nth = 1;
            var hash = text.LastIndexOf(" #", StringComparison.Ordinal);
            if (hash > 0 && int.TryParse(text.Substring(hash + 2), NumberStyles.None, CultureInfo.InvariantCulture, out nth) && nth > 0)
                text = text.Substring(0, hash).TrimEnd();
            else
                nth = 1;
            bool Fits(Leaf l) => kind == "tap" ? l.Tap != null && l.Kind != "tick" : kind == "tick" ? l.Kind == "tick" : kind == "hold" ? l.Hold != null : kind == "drag" ? l.Drag != null : kind == "drop" ? l.Drop != null : l.Kind == kind && l.Set != null;
            var candidates = targets.Where(Fits).ToList();
            var byText = kind == "tap" || kind == "hold" || kind == "drag" || kind == "drop";
            string Key(Leaf l) => byText ? (l.Name ?? l.Text) : (l.Name ?? "");
            foreach (var fits in new Func<Leaf, bool>[]
            {
                l => string.Equals(Key(l), text, StringComparison.OrdinalIgnoreCase),
                l => string.Equals(l.Text, text, StringComparison.OrdinalIgnoreCase),
                l => (Key(l) ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0,
                l => (l.Text ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0,
            })
            {
                var found = candidates.Where(fits).ToList();
                if (found.Count >= nth)
                    return found[nth - 1];
                if (found.Count > 0)
                    throw new ArgumentException($"only {found.Count} '{text}' to {kind} on this screen");
            }
            throw new ArgumentException($"no '{text}' to {kind} on this screen");
        }

        // The back key: closes a dialog, popup or flyout, else goes back a page.
        string Back()
        {
            lock (gate)
            {
                var dialog = dialogs.LastOrDefault();
                if (dialog != null)
                {
                    dialogs.Remove(dialog);
                    dialog.Cancel?.Invoke();
                    return null;
                }
            }
            BasePopup popup;
            lock (gate)
                popup = popups.LastOrDefault();
            if (popup != null)
            {
                popup.LightDismiss();
                return null;
            }
            if (App?.MainPage is Shell shell && shell.FlyoutIsPresented)
            {
                shell.FlyoutIsPresented = false;
                return null;
            }
            // On a phone, Forms' activity passes a back press that the app does not handle on to
            // Android, which closes the app's activity; here nothing closes, the app keeps running
            // and only this line comes back.
            if (App?.MainPage != null && !App.MainPage.SendBackButtonPressed())
                return "(this is the app's first page: back would close it)";
            return null;
        }
    }
}
