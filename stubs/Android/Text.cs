// Stand-in for Android.Text (Android host API): input types and input filters of a text field.
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 0x01,
        ClassPhone = 0x03,
        TextVariationEmailAddress = 0x20,
        TextVariationPassword = 0x80,
        TextVariationVisiblePassword = 0x90
    }

    public interface IInputFilter
    {
        /// <summary>The text as the field keeps it.</summary>
        string Filter(string text);
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        readonly int max;

        public InputFilterLengthFilter(int max) { this.max = max; }

        public string Filter(string text)
        {
            return text.Length > max ? text.Substring(0, max) : text;
        }
    }
}
