// Stand-in for Android.Widget (Android host API): toasts on the console and the dialog's text field.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Text;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            Console.WriteLine("[Toast] " + text);
        }
    }

    /// <summary>A text field; what the player types into a console dialog lands in Text, through the filters.</summary>
    public class EditText : Android.Views.View
    {
        string text = "";
        IInputFilter[] filters = new IInputFilter[0];

        public EditText(Context context) : base(context) { }

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? "";
                foreach (var f in filters) text = f.Filter(text);
            }
        }

        public InputTypes InputType { get; set; }

        public void SetSelection(int index) { }

        public void SetFilters(IInputFilter[] filters)
        {
            this.filters = filters ?? new IInputFilter[0];
            Text = text;
        }
    }
}
