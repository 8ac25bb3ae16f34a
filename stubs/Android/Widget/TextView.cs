// Stand-in for Android.Widget TextView, EditText, Button, CompoundButton, CheckBox, ImageView (Mono.Android), and Android.Views.InputMethods.ImeAction.
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Search = 3,
        Done = 6,
    }
}

namespace Android.Views
{
    public class KeyEvent : Java.Lang.Object
    {
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Setting the text raises AfterTextChanged, as a TextWatcher sees it on Android.</summary>
        public string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(EditableText));
            }
        }

        public string Hint { get; set; }

        /// <summary>
        /// Each call returns a new copy of the text, so edits to it never reach the view, unlike on
        /// Android, where an EditText's Editable is its own text.
        /// </summary>
        public IEditable EditableText => new SpannableStringBuilder(text);

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public virtual void OnEditorAction(ImeAction actionCode)
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null));
        }

        internal override void ApplyAttributes(AndroidStandIn.XmlAttributeSet attrs, AndroidStandIn.ResourceTable table)
        {
            string value = attrs.Value("text");
            if (value != null)
                text = value;
            Hint = attrs.Value("hint");
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; }

            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>There is no cursor off-device; an index outside the text throws, as on Android.</summary>
        public void SetSelection(int index)
        {
            if (index < 0 || index > Text.Length)
                throw new Java.Lang.Exception("setSelection " + index + " out of range for length " + Text.Length);
        }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public abstract class CompoundButton : Button
    {
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual bool Checked { get; set; }

        public virtual void Toggle()
        {
            Checked = !Checked;
        }

        /// <summary>A click toggles the checked state before the listeners run, as on Android.</summary>
        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        internal override void ApplyAttributes(AndroidStandIn.XmlAttributeSet attrs, AndroidStandIn.ResourceTable table)
        {
            base.ApplyAttributes(attrs, table);
            Checked = attrs.Value("checked") == "true";
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// No image is loaded, unlike on Android; only the name of the Drawable or Mipmap resource
        /// is recorded, or else "#" and the id in hex, such as "#7f080001".
        /// </summary>
        public virtual void SetImageResource(int resId)
        {
            var table = AndroidStandIn.ResourceTable.For(Context);
            StandInImage = table.Name("Drawable", resId) ?? table.Name("Mipmap", resId) ?? "#" + resId.ToString("x");
        }

        public virtual void SetImageBitmap(Bitmap bm)
        {
            StandInImage = bm?.ToString();
        }
    }
}
