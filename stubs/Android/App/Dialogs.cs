// Stand-in for Android.App Dialog, AlertDialog (with Builder) and DatePickerDialog (Mono.Android).
// Shown dialogs are recorded for the host; a button press runs its handler, then dismisses.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        internal readonly FrameLayout Content;

        public Dialog(Context context) : this(context, 0)
        {
        }

        /// <summary>
        /// The theme id is ignored here. On Android a non-zero id styles the dialog's window, and
        /// zero picks the default dialog theme.
        /// </summary>
        public Dialog(Context context, int themeResId)
        {
            Context = context;
            Content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
            Window = new StandInWindow(context);
        }

        public Context Context { get; }

        public Window Window { get; }

        bool showing;

        public void SetContentView(View view)
        {
            Content.RemoveAllViews();
            Content.AddView(view);
        }

        public void Show()
        {
            if (showing)
                return;
            showing = true;
            Host.Record(this);
        }

        public void Hide()
        {
            showing = false;
            Host.Forget(this);
        }

        public void Dismiss()
        {
            // Dismiss and Hide do the same thing here. On Android, Hide keeps the dialog for a
            // later Show, while Dismiss removes its window and raises the dismiss listener.
            Hide();
        }

        public void Cancel()
        {
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        internal readonly List<(int which, string text, EventHandler<DialogClickEventArgs> handler)> Buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();

        protected AlertDialog(Context context) : base(context)
        {
        }

        protected AlertDialog(Context context, int themeResId) : base(context, themeResId)
        {
        }

        public void SetView(View view)
        {
            SetContentView(view);
        }

        /// <summary>Stand-in: presses a button by its text or by positive/negative/neutral; false if there is none.</summary>
        internal bool Press(string button)
        {
            int which = button.ToLowerInvariant() switch { "positive" => -1, "negative" => -2, "neutral" => -3, _ => 0 };
            var found = Buttons.FirstOrDefault(b => b.which == which || string.Equals(b.text, button, StringComparison.OrdinalIgnoreCase));
            if (found.text == null)
                return false;
            found.handler?.Invoke(this, new DialogClickEventArgs(found.which));
            Dismiss();
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context) : this(context, 0)
            {
            }

            public Builder(Context context, int themeResId)
            {
                dialog = new AlertDialog(context, themeResId);
            }

            public Builder SetView(View view)
            {
                dialog.SetView(view);
                return this;
            }

            public AlertDialog Create()
            {
                // Every call returns the one dialog made with the builder, so two Create calls
                // give the same object. On Android each call makes a new AlertDialog.
                return dialog;
            }
        }
    }

    /// <summary>Its picker holds the date; OK raises DateSet with it.</summary>
    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetContentView(DatePicker);
            if (callBack != null)
                DateSet += callBack;
            Buttons.Add((-1, "OK", (sender, e) => DateSet?.Invoke(this, new DateSetEventArgs(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth))));
            Buttons.Add((-2, "Cancel", null));
        }

        public DatePicker DatePicker { get; }

        public event EventHandler<DateSetEventArgs> DateSet;

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            DatePicker.UpdateDate(year, month, dayOfMonth);
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DatePicker view, int year, int monthOfYear, int dayOfMonth)
            {
                View = view;
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public DatePicker View { get; }

            public int Year { get; }

            public int MonthOfYear { get; }

            public int DayOfMonth { get; }

            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }
    }
}
