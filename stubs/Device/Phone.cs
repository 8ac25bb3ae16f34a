// Stands in for the phone: it starts the app's launcher activity on the Android stand-in, does what a
// person does with the screen, the map, the location and the picture files, and shows the screen as text.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.Views.InputMethods;
using AndroidStandIn;

namespace Device
{
    public static class Phone
    {
        static Xamarin.Essentials.ShareTextRequest shownShare;
        public const string Commands = "screen | tap <id> [n] | type <id> <text> | item <id> <position> | editor <id> | date <yyyy-mm-dd> | "
            + "dialog <button> | snack | marker <title> | mapclick <lat> <lng> | location <lat> <lng> | picture <file> | back";

        /// <summary>
        /// Starts the app; its stored preferences and files live in dataDir, so a second start finds them.
        /// </summary>
        public static string Start(string dataDir)
        {
            Host.Start(typeof(Dorvedor.Droid.LoginActivity).Assembly, dataDir);
            return Screen();
        }

        /// <summary>
        /// Carries out one command, waits until the app's queued work and server calls have settled, and
        /// gives back the screen, or the reason the command could not be done.
        /// </summary>
        public static string Execute(string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }
            string Arg(int i) => i < words.Length ? words[i] : throw new ArgumentException("usage: " + Commands);
            double Number(int i) => double.Parse(Arg(i), CultureInfo.InvariantCulture);
            try
            {
                switch (words[0])
                {
                    case "screen": break;
                    case "tap": Host.Tap(Arg(1), words.Length > 2 ? int.Parse(words[2]) : 0); break;
                    case "type": Host.Type(Arg(1), words.Length > 2 ? words[2] : ""); break;
                    case "item": Host.TapItem(Arg(1), int.Parse(Arg(2))); break;
                    case "editor": Host.EditorAction(Arg(1), ImeAction.Search); break;
                    case "date": Host.PickDate(DateTime.ParseExact(Arg(1), "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                    case "dialog": Host.PressDialogButton(line.Trim().Substring(7)); break;
                    case "snack": Host.SnackbarAction(); break;
                    case "marker": Bindings.ClickMarker(line.Trim().Substring(7)); break;
                    case "mapclick": Bindings.ClickMap(Number(1), Number(2)); break;
                    case "location": Bindings.SetLocation(Number(1), Number(2)); break;
                    case "picture": Bindings.PictureFile = Path.GetFullPath(Arg(1)); break;
                    case "back": Host.Back(); break;
                    default: return "unknown command; commands: " + Commands;
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is ArgumentException || e is FormatException)
            {
                return e.Message + Environment.NewLine + Screen();
            }
            return Screen();
        }

        /// <summary>
        /// The screen once the app has settled, with the map's visible pins (icon and size), circle and camera and the share sheet when shown.
        /// </summary>
        public static string Screen()
        {
            bool settled = Host.Settle();
            var text = new StringBuilder(Host.Describe());
            var map = Bindings.Map;
            if (map != null && Host.Activity?.GetType().Name == "MapActivity")
            {
                Host.Run(() =>
                {
                    foreach (var marker in map.StandInMarkers.Where(m => m.Visible))
                    {
                        var icon = marker.StandInIcon?.StandInBitmap;
                        text.AppendLine($"pin \"{marker.Title}\" {marker.Position.Latitude:0.####},{marker.Position.Longitude:0.####} {icon} {icon?.Width}x{icon?.Height}");
                    }
                    foreach (var circle in map.StandInCircles)
                    {
                        text.AppendLine($"circle {circle.Center.Latitude:0.####},{circle.Center.Longitude:0.####} radius {circle.Radius} m");
                    }
                    var camera = map.CameraPosition;
                    text.AppendLine($"camera {camera.Target.Latitude:0.####},{camera.Target.Longitude:0.####} zoom {camera.Zoom:0.#}");
                });
            }
            var share = Bindings.LastShare;
            if (share != null && share != shownShare)
            {
                text.AppendLine($"share \"{share.Title}\": {share.Text} {share.Uri}");
                shownShare = share;
            }
            if (!settled)
            {
                text.AppendLine("(the app is still busy)");
            }
            return text.ToString();
        }
    }
}
