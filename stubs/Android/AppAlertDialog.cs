// Stand-in for Android.App.AlertDialog (Android host API): dialogs shown and answered on the console.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// A dialog shown on the console: Show prints it, a background thread reads the choice (and
    /// the text of an EditText set with SetView) from standard input, and the chosen button's
    /// handler runs on the game's thread. Closed input picks the negative button, or nothing.
    /// </summary>
    public class AlertDialog : Java.Lang.Object
    {
        static readonly object consoleLock = new object();

        public class Builder
        {
            string title, message;
            View view;
            readonly List<(string text, int which, EventHandler<DialogClickEventArgs> handler)> buttons = new List<(string, int, EventHandler<DialogClickEventArgs>)>();

            public Builder(Context context) { }

            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            /// <summary>
            /// The icon id is ignored here, unlike Android, which shows the icon beside the title.
            /// </summary>
            public Builder SetIcon(int iconId) { return this; }
            public Builder SetView(View view) { this.view = view; return this; }
            /// <summary>
            /// The flag is ignored here: in Android, false keeps back and outside taps from closing
            /// the dialog, while here closed input still ends it.
            /// </summary>
            public Builder SetCancelable(bool cancelable) { return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { return SetButton(text, -1, handler); }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { return SetButton(text, -2, handler); }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { return SetButton(text, -3, handler); }

            /// <summary>One button of each kind: setting it again replaces it.</summary>
            Builder SetButton(string text, int which, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.RemoveAll(b => b.which == which);
                buttons.Add((text, which, handler));
                buttons.Sort((a, b) => b.which.CompareTo(a.which));
                return this;
            }

            public AlertDialog Show()
            {
                var dialog = new AlertDialog();
                var shown = buttons.ToArray();
                var edit = view as Android.Widget.EditText;
                string t = title, m = message;
                var thread = new Thread(() => dialog.Run(t, m, edit, shown)) { IsBackground = true, Name = "AlertDialog" };
                thread.Start();
                return dialog;
            }
        }

        void Run(string title, string message, Android.Widget.EditText edit, (string text, int which, EventHandler<DialogClickEventArgs> handler)[] buttons)
        {
            int chosen = -1;
            lock (consoleLock)
            {
                Console.WriteLine("[Dialog] " + title);
                Console.WriteLine("[Dialog] " + message);
                for (int i = 0; i < buttons.Length; i++)
                    Console.WriteLine("[Dialog]   " + (i + 1) + ") " + buttons[i].text);
                bool closed = false;
                if (edit != null)
                {
                    Console.WriteLine("[Dialog] text (empty line keeps \"" + edit.Text + "\"):");
                    string text = Console.In.ReadLine();
                    if (text == null) closed = true;
                    else if (text.Length > 0) edit.Text = text;
                }
                while (!closed && chosen < 0 && buttons.Length > 0)
                {
                    Console.WriteLine("[Dialog] button (number or text, empty line = 1):");
                    string line = Console.In.ReadLine();
                    if (line == null) { closed = true; break; }
                    line = line.Trim();
                    if (line.Length == 0) chosen = 0;
                    else if (int.TryParse(line, out int n) && n >= 1 && n <= buttons.Length) chosen = n - 1;
                    else chosen = Array.FindIndex(buttons, b => string.Equals(b.text, line, StringComparison.OrdinalIgnoreCase));
                }
                // On closed input this stub runs the negative button's handler, unlike Android,
                // where cancelling a dialog calls its cancel listener and no button handler.
                if (closed) chosen = Array.FindIndex(buttons, b => b.which == -2);
            }
            if (chosen < 0) return;
            var button = buttons[chosen];
            Application.SynchronizationContext.Post(_ => button.handler?.Invoke(this, new DialogClickEventArgs(button.which)), null);
        }
    }
}
