// Starts the plugin as a game would: dotnet run --project example -- android|ios BIRTHDATE ID:PRICE...
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using brameren.Payment;
using brameren.gacct;

namespace Example
{
    public static class Program
    {
        private const string CURRENCY = "JPY";
        private const string TOKEN = "example-token";

        public static int Main(string[] args)
        {
            // A platform, a birth date and at least one ID:PRICE are needed; anything less returns
            // exit code 2.
            if(args.Length < 3 || (args[0] != "android" && args[0] != "ios")) {
                Console.Error.WriteLine("usage: android|ios BIRTHDATE ID:PRICE...   (e.g. android 2009-05-01 gem_100:120 gem_500:980)");
                return 2;
            }
            DateTime birth = DateTime.ParseExact(args[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Each argument is split on ':'. "gem_100:120" gives the id "gem_100" and the price
            // 120, parsed with the invariant culture, so a dot is the decimal separator.
            string[] ids = args.Skip(2).Select(arg => arg.Split(':')[0]).ToArray();
            double[] prices = args.Skip(2).Select(arg => double.Parse(arg.Split(':')[1], CultureInfo.InvariantCulture)).ToArray();

            // Start runs first so that the products below go to the native side matching the
            // chosen platform.
            Host.Start(args[0] == "ios" ? RuntimePlatform.IPhonePlayer : RuntimePlatform.Android);
            for(int i = 0; i < ids.Length; ++i) {
                Host.AddProduct(ids[i], ids[i], "Example product " + ids[i], prices[i], CURRENCY);
            }

            if(args[0] == "ios") {
                PaymentKit.InitIOS();
            } else {
                PaymentKit.InitAndroid("example-public-key", false);
            }
            PaymentKit.RequestProductDetails(ids);
            // Only the first product is bought.
            PaymentKit.StartPayment(ids[0]);
            PaymentKit.ResumePayment();

            Client.SetUserAgent("example/1.0");
            Client.SendAge("http://localhost/age", TOKEN, birth.Year, birth.Month, birth.Day);
            // Every parsed price is sent for a charge-limit check.
            Client.SendChargeLimit("http://localhost/chargelimit", TOKEN, CURRENCY, prices);
            return 0;
        }
    }
}
