/*
 * Shows the outcome of a confirmation action, then stores the transaction and moves on. OnCreate
 * reads the status, message, QR type and a JSON transaction from the launching intent. It picks a
 * bank header and a success or rejection icon from these values. It saves the transaction through
 * the shared data layer and pauses. It then either closes itself or goes back to ScanActivity.
 */
using System;
using RestSharp;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Android.Support.V4.View;
using Android.Graphics;
using Newtonsoft.Json.Linq;
using Android.Content.PM;

namespace SolleTec.Droid
{
    /// <summary>
    /// Locked to portrait; all work happens in OnCreate, which keeps running after its awaits.
    /// </summary>
    [Activity(ScreenOrientation =  ScreenOrientation.Portrait)]
    public class ConfirmationStatusActivity : Activity
    {
        TextView tvstatusMessage;
        ImageView ivstatus;
        SharedClient.Transaction transactiondetails;
        int headerresourceId = 0;
        ImageView ivheader;

        protected override async void OnCreate(Bundle bundle)
        {
            // Window features must be requested before content is set, so this comes ahead of
            // SetContentView.
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(bundle);
            // The Secure flag blocks screenshots and hides this screen's contents in the
            // recent-apps preview.
            Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
            SetContentView(Resource.Layout.confirmationstatusactivity);

            ivstatus = FindViewById<ImageView>(Resource.Id.ivstatus);
            tvstatusMessage = FindViewById<TextView>(Resource.Id.tvstatusmessage);
            ivheader = FindViewById<ImageView>(Resource.Id.ViewHeader);
                       
            // Maps the stored bank index to that bank's header drawable; an index outside 0 to 12
            // leaves headerresourceId at 0.
            switch (SharedPrefs.SelectedBank)
            {
                case 0:
                    headerresourceId = Resource.Drawable.ActiveBankCustomHUD;
                    break;
                case 1:
                    headerresourceId = Resource.Drawable.IxriNexCustomHUD;
                    break;
                case 2:
                    headerresourceId = Resource.Drawable.PrireNoCustomHUD;
                    break;
                case 3:
                    headerresourceId = Resource.Drawable.FenvoTixCustomHUD;
                    break;
                case 4:
                    headerresourceId = Resource.Drawable.ArabiCustomHUD;
                    break;
                case 5:
                    headerresourceId = Resource.Drawable.TellevexBankCustomHUD;
                    break;
                case 6:
                    headerresourceId = Resource.Drawable.BankAlObtavikCustomHUD;
                    break;
                case 7:
                    headerresourceId = Resource.Drawable.BankAlObviviaCustomHUD;
                    break;
                case 8:
                    headerresourceId = Resource.Drawable.BankValvitiaCustomHUD;
                    break;
                case 9:
                    headerresourceId = Resource.Drawable.BankRenvotroCustomHUD;
                    break;
                case 10:
                    headerresourceId = Resource.Drawable.RenvonexBankCustomHUD;
                    break;
                case 11:
                    headerresourceId = Resource.Drawable.RalsaVioCustomHUD;
                    break;
                case 12:
                    headerresourceId = Resource.Drawable.SaundiQuabevelCustomHUD;
                    break;
            }
            ivheader.SetImageResource(headerresourceId);

            // Every extra is read as a string; the transaction comes as JSON and is turned back
            // into a SharedClient.Transaction.
            string statusmsg = Intent.GetStringExtra("statusMessage");
            string status = Intent.GetStringExtra("actionstatus");
            string qrType = Intent.GetStringExtra("qrType");
            transactiondetails = JsonConvert.DeserializeObject<SharedClient.Transaction>(@Intent.GetStringExtra("transactiondetails"));

            // Two choices pick the icon: the status (exactly "Approve" or anything else) and the
            // QR type ("Transaction" or anything else). For example, "Reject" with "Transaction"
            // shows rejectedcheque.
            if (status.Equals("Approve"))
            {
                if (qrType.Equals("Transaction"))
                {
                    ivstatus.SetImageResource(Resource.Drawable.successcheque);
                }
                else
                {
                    ivstatus.SetImageResource(Resource.Drawable.successful);
                }
            }
            else
            {
                if (qrType.Equals("Transaction"))
                {
                    ivstatus.SetImageResource(Resource.Drawable.rejectedcheque);
                }
                else
                {
                    ivstatus.SetImageResource(Resource.Drawable.rejected);
                }
            }

            // For the "Transaction" type this replaces the bank header chosen above with one fixed
            // drawable.
            if (qrType.Equals("Transaction"))
            {
                FindViewById<ImageView>(Resource.Id.ViewHeader).SetImageResource(Resource.Drawable.SaundiQuabevelCustomHUD);
            }

            tvstatusMessage.Text = statusmsg;

            // The transaction is saved before the pause and before navigation, so it is stored
            // whatever screen follows.
            await SharedClient.App.Resolve<SharedClient.DataLayer>().AddTransaction(transactiondetails);
            await Task.Delay(2000);     //for status page.

            // A successful login and a Payment-type QR both just close this screen. Every other
            // case reopens the scanner.
            if (status.Equals("Approve") && statusmsg.Equals("You are logged in successfully"))
            {
                Finish();
            }
            else if (qrType == SharedClient.QRTypes.Payment.ToString())
            {
                Finish();
            }
            else
            {

                Intent i = new Intent(this, typeof(ScanActivity));
                // ClearTop brings an existing ScanActivity to the front and closes the activities
                // above it, instead of stacking a new scanner.
                i.AddFlags(ActivityFlags.ClearTop);
                StartActivity(i);
                Finish();
            }
            
        }
    }
}
