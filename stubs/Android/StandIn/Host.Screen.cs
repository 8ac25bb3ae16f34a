// Stand-in host hooks (not Android API): find, touch and describe what is on screen, as a user would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;

namespace AndroidStandIn
{
    /// <summary>A user action the screen does not allow (no such view, a disabled one, no dialog...): not an app crash.</summary>
    public sealed class RefusedException : InvalidOperationException
    {
        public RefusedException(string message) : base(message)
        {
        }
    }

    public static partial class Host
    {
        /// <summary>Describe shows at most this many items of a list (TapItem reaches them all).</summary>
        const int ListLimit = 20;

        /// <summary>
        /// The index-th view on screen (visible, itself and its ancestors) whose id has this name
        /// (Resource.Id.name), searching the top dialog first, then the activity. Throws when absent.
        /// </summary>
        public static View Find(string idName, int index = 0)
        {
            return Run(() =>
            {
                UiThread.Current.LayoutIfRequested();
                return Shown().Where(v => IdName(v.Id) == idName).Skip(index).FirstOrDefault();
            })
                ?? throw new RefusedException("no view '" + idName + "'" + (index > 0 ? " #" + index : "") + " on screen in " + Activity?.GetType().Name);
        }

        /// <summary>Clicks the view (PerformClick), as a tap does; a disabled view takes no tap.</summary>
        public static void Tap(string idName, int index = 0)
        {
            var view = Enabled(Find(idName, index), idName);
            BeginAction();
            Run(() =>
            {
                if (!view.PerformClick())
                    throw new RefusedException("'" + idName + "' has no click listener");
            });
        }

        /// <summary>Types the text into a text field, after clearing it, one character at a time (each raising the text-changed event).</summary>
        public static void Type(string idName, string text, int index = 0)
        {
            var field = Enabled(Find(idName, index), idName) as TextView
                ?? throw new RefusedException("'" + idName + "' is no text field");
            BeginAction();
            Run(() =>
            {
                if (field.Text.Length > 0)
                    field.Text = "";
                foreach (char c in text)
                    field.Text += c;
            });
        }

        /// <summary>Sends the keyboard's editor action (Done by default) from a text field.</summary>
        public static void EditorAction(string idName, ImeAction action = ImeAction.Done, int index = 0)
        {
            var field = Find(idName, index) as TextView
                ?? throw new RefusedException("'" + idName + "' is no text field");
            BeginAction();
            Run(() => field.OnEditorAction(action));
        }

        /// <summary>
        /// Taps the item at the position of a ListView or RecyclerView, or the tab of a TabLayout;
        /// on a ViewPager, swipes to the page (unless the pager takes no touch).
        /// </summary>
        public static void TapItem(string idName, int position)
        {
            var view = Find(idName);
            BeginAction();
            Run(() =>
            {
                switch (view)
                {
                    case ListView list:
                        list.PerformItemClick(Child(list, position, idName), position, list.Adapter.GetItemId(position));
                        break;
                    case RecyclerView _:
                    case TabLayout _:
                        Child((ViewGroup)view, position, idName).PerformClick();
                        break;
                    case ViewPager pager:
                        if (!pager.OnTouchEvent(null))
                            throw new RefusedException("'" + idName + "' takes no swipes");
                        pager.CurrentItem = position;
                        break;
                    default:
                        throw new RefusedException("'" + idName + "' is no list, tab bar or pager");
                }
            });
        }

        /// <summary>Presses a button of the top dialog, by its text or as positive / negative / neutral.</summary>
        public static void PressDialogButton(string button)
        {
            var dialog = Dialog as AlertDialog ?? throw new RefusedException("no dialog with buttons is shown");
            BeginAction();
            Run(() =>
            {
                if (!dialog.Press(button))
                    throw new RefusedException("the dialog has no button '" + button + "'; it has: " + string.Join(", ", dialog.Buttons.Select(b => b.text)));
            });
        }

        /// <summary>Sets the date of the shown date picker dialog and presses OK.</summary>
        public static void PickDate(DateTime date)
        {
            var dialog = Dialog as DatePickerDialog ?? throw new RefusedException("no date picker is shown");
            BeginAction();
            Run(() =>
            {
                dialog.UpdateDate(date.Year, date.Month - 1, date.Day);
                dialog.Press("positive");
            });
        }

        /// <summary>Presses the shown snackbar's action.</summary>
        public static void SnackbarAction()
        {
            var bar = Snackbar;
            if (bar?.ActionText == null)
                throw new RefusedException("no snackbar with an action is shown");
            BeginAction();
            Run(() => bar.PerformAction());
        }

        /// <summary>The back key: closes the top dialog, else calls the activity's OnBackPressed.</summary>
        public static void Back()
        {
            var dialog = Dialog;
            var activity = Activity ?? throw new RefusedException("no activity is running");
            BeginAction();
            Run(() =>
            {
                if (dialog != null)
                    dialog.Cancel();
                else
                    activity.OnBackPressed();
            });
        }

        /// <summary>
        /// The screen as text: the activity's class, then each view on screen (depth first, indented) that has
        /// an id, text or image: "Type #id "text"", hint, image, [x]/[ ] for checked, (disabled), [n] for list items
        /// (the first 20);
        /// then toasts since the last action, the snackbar, the top dialog with its views, and a crash.
        /// </summary>
        public static string Describe()
        {
            return Run(() =>
            {
                UiThread.Current.LayoutIfRequested();
                var text = new StringBuilder();
                var activity = Activity;
                text.AppendLine(activity == null ? "(no activity)" : activity.GetType().Name);
                if (activity != null)
                    DescribeTree(text, activity.Content, 1, null);
                lock (gate)
                {
                    foreach (var toast in recentToasts)
                        text.AppendLine("toast: \"" + toast + "\"");
                    if (snackbar != null)
                        text.AppendLine("snackbar: \"" + snackbar.Text + "\"" + (snackbar.ActionText != null ? " [" + snackbar.ActionText + "]" : ""));
                }
                var dialog = Dialog;
                if (dialog != null)
                {
                    text.Append("dialog: " + dialog.GetType().Name);
                    if (dialog is DatePickerDialog picker)
                        text.Append(" " + new DateTime(picker.DatePicker.Year, picker.DatePicker.Month + 1, picker.DatePicker.DayOfMonth).ToString("yyyy-MM-dd"));
                    if (dialog is AlertDialog alert)
                    {
                        foreach (var button in alert.Buttons)
                            text.Append(" [" + button.text + "]");
                    }
                    text.AppendLine();
                    if (!(dialog is DatePickerDialog))
                        DescribeTree(text, dialog.Content, 1, null);
                }
                if (Crash != null)
                    text.AppendLine("CRASH: " + Crash.GetType().Name + ": " + Crash.Message);
                return text.ToString();
            });
        }

        static void DescribeTree(StringBuilder text, View view, int depth, int? item)
        {
            if (!IsShown(view))
                return;
            string line = Line(view);
            if (line != null || item != null)
            {
                text.Append(' ', depth * 2);
                if (item != null)
                    text.Append("[" + item + "] ");
                text.AppendLine(line ?? view.GetType().Name);
                depth++;
            }
            if (view is ViewGroup group)
            {
                bool items = view is ListView || view is RecyclerView || view is TabLayout;
                int i = 0;
                foreach (var child in group.ShownChildren)
                {
                    if (items && i == ListLimit)
                    {
                        text.Append(' ', depth * 2).AppendLine("... (" + group.ChildCount + " items)");
                        break;
                    }
                    DescribeTree(text, child, depth, items ? i++ : (int?)null);
                }
            }
        }

        /// <summary>One view's line, or null when it has nothing to show (no id, text or image).</summary>
        static string Line(View view)
        {
            var parts = new List<string> { view.GetType().Name };
            string id = IdName(view.Id);
            if (id != null && view.Id != Android.Resource.Id.Content)
                parts.Add("#" + id);
            bool content = parts.Count > 1 || view is ProgressBar;
            if (view is TextView textView)
            {
                if (textView.Text.Length > 0 || view is EditText)
                {
                    parts.Add("\"" + textView.Text + "\"");
                    content = true;
                }
                if (!string.IsNullOrEmpty(textView.Hint) && textView.Text.Length == 0)
                {
                    parts.Add("hint=\"" + textView.Hint + "\"");
                    content = true;
                }
            }
            if (view is CompoundButton button)
                parts.Add(button.Checked ? "[x]" : "[ ]");
            if (view.StandInImage != null)
            {
                parts.Add("image=" + view.StandInImage);
                content = true;
            }
            if (view is WebView web && web.Url != null)
            {
                parts.Add("url=" + web.Url);
                content = true;
            }
            if (!view.Enabled)
                parts.Add("(disabled)");
            return content ? string.Join(" ", parts) : null;
        }

        /// <summary>The id's name in the app's Resource.Id ("content" and "text1" for the framework's), or null.</summary>
        public static string IdName(int id)
        {
            if (id == View.NoId)
                return null;
            if (id == Android.Resource.Id.Content)
                return "content";
            if (id == Android.Resource.Id.Text1)
                return "text1";
            return ResourceTable.For(null).Name("Id", id);
        }

        static bool IsShown(View view)
        {
            return view.Visibility == ViewStates.Visible && view.Alpha > 0f;
        }

        /// <summary>The views on screen: the top dialog's, then the activity's.</summary>
        static IEnumerable<View> Shown()
        {
            var roots = new List<View>();
            var dialog = Dialog;
            if (dialog != null)
                roots.Add(dialog.Content);
            if (Activity != null)
                roots.Add(Activity.Content);
            return roots.SelectMany(ShownTree).ToArray();
        }

        static IEnumerable<View> ShownTree(View view)
        {
            if (!IsShown(view))
                yield break;
            yield return view;
            if (view is ViewGroup group)
                foreach (var child in group.ShownChildren)
                    foreach (var shown in ShownTree(child))
                        yield return shown;
        }

        static View Child(ViewGroup group, int position, string idName)
        {
            return group.GetChildAt(position) ?? throw new RefusedException("'" + idName + "' has no item " + position + " (it has " + group.ChildCount + ")");
        }

        static View Enabled(View view, string idName)
        {
            if (!view.Enabled)
                throw new RefusedException("'" + idName + "' is disabled");
            return view;
        }
    }
}
