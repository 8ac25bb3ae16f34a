// Stand-in for the Stripe Android binding (Com.Stripe.Android, Com.Stripe.Android.Model), as a billing stand-in: a card
// is declined unless AndroidStandIn.Bindings.StripeAccepts was set, and then gets a token made from it.
using System.Threading;

namespace Com.Stripe.Android
{
    public interface ITokenCallback
    {
        void OnError(Java.Lang.Exception error);

        void OnSuccess(Model.Token token);
    }

    public class Stripe : Java.Lang.Object
    {
        static int tokens;

        public Stripe(global::Android.Content.Context context)
        {
        }

        /// <summary>The answer comes later, on the UI thread.</summary>
        public void CreateToken(Model.Card card, string publishableKey, ITokenCallback callback)
        {
            bool accepts = AndroidStandIn.Bindings.StripeAccepts;
            AndroidStandIn.UiThread.Current.Post(() =>
            {
                if (accepts)
                    callback.OnSuccess(new Model.Token("tok_" + card.Last4 + "_" + Interlocked.Increment(ref tokens)));
                else
                    callback.OnError(new Java.Lang.Exception("Your card was declined."));
            });
        }
    }
}

namespace Com.Stripe.Android.Model
{
    public class Card : Java.Lang.Object
    {
        readonly string number;

        public Card(string number, Java.Lang.Integer expMonth, Java.Lang.Integer expYear, string cvc)
        {
            this.number = number?.Replace(" ", "").Replace("-", "");
        }

        /// <summary>The last four digits of the number; null when it has fewer.</summary>
        public string Last4 => number != null && number.Length >= 4 ? number.Substring(number.Length - 4) : null;
    }

    public class Token : Java.Lang.Object
    {
        internal Token(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
