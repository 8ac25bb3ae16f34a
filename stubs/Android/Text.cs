// Stand-in for Android.Text (Mono.Android): IEditable, SpannableStringBuilder and AfterTextChangedEventArgs.
using System;

namespace Android.Text
{
    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    /// <summary>The editable text of a TextView; ToString gives the text.</summary>
    public sealed class SpannableStringBuilder : Java.Lang.Object, IEditable
    {
        readonly string text;

        public SpannableStringBuilder(string text)
        {
            this.text = text ?? "";
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }
}
