// Stand-in for Gcm.Client (GcmClient, GcmBroadcastReceiverBase, GcmServiceBase) and for the GCM service it
// talks to. GCM answers a registration with a REGISTRATION broadcast carrying the install's registration id
// (made once, kept in the library's preferences); messages arrive as RECEIVE broadcasts (the device's
// `push` command). The app's receiver hands each to its GcmServiceBase, which calls the app on a worker thread.
using System;
using System.Security.Cryptography;
using Android.App;
using Android.Content;

namespace Gcm.Client
{
    public static class Constants
    {
        public const string INTENT_FROM_GCM_REGISTRATION_CALLBACK = "com.google.android.c2dm.intent.REGISTRATION";
        public const string INTENT_FROM_GCM_LIBRARY_RETRY = "com.google.android.gcm.intent.RETRY";
        public const string INTENT_FROM_GCM_MESSAGE = "com.google.android.c2dm.intent.RECEIVE";
        public const string PERMISSION_GCM_INTENTS = "com.google.android.c2dm.permission.SEND";
        public const string EXTRA_REGISTRATION_ID = "registration_id";
    }

    public static class GcmClient
    {
        const string Preferences = "com.google.android.gcm", PropertyRegId = "regId";

        public static void Register(Context context, params string[] senderIds)
        {
            var prefs = context.GetSharedPreferences(Preferences, FileCreationMode.Private);
            string id = prefs.GetString(PropertyRegId, null);
            if (id == null)
            {
                id = "APA91b" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(105)).Replace('+', '-').Replace('/', '_');
                prefs.Edit().PutString(PropertyRegId, id).Commit();
            }
            var answer = new Intent(Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK);
            answer.PutExtra(Constants.EXTRA_REGISTRATION_ID, id);
            context.SendBroadcast(answer);
        }
    }

    public abstract class GcmBroadcastReceiverBase<TService> : BroadcastReceiver where TService : GcmServiceBase
    {
        /// <summary>
        /// Here the receiver only starts TService with a copy of the intent; the real receiver also
        /// holds a wake lock while the service starts.
        /// </summary>
        public override void OnReceive(Context context, Intent intent) =>
            context.StartService(new Intent(intent).SetClass(context, typeof(TService)));
    }

    public abstract class GcmServiceBase : IntentService
    {
        protected GcmServiceBase(params string[] senderIds) : base("GCMIntentService-" + string.Join(",", senderIds)) { }

        /// <summary>
        /// Only the registration id and messages are dispatched here; the real service also passes
        /// error and unregistered answers on to OnError and OnUnRegistered.
        /// </summary>
        protected override void OnHandleIntent(Intent intent)
        {
            var context = ApplicationContext;
            switch (intent.Action)
            {
                case Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK:
                    OnRegistered(context, intent.GetStringExtra(Constants.EXTRA_REGISTRATION_ID));
                    break;
                case Constants.INTENT_FROM_GCM_MESSAGE:
                    OnMessage(context, intent);
                    break;
            }
        }

        protected abstract void OnMessage(Context context, Intent intent);
        protected abstract void OnRegistered(Context context, string registrationId);
        protected abstract void OnUnRegistered(Context context, string registrationId);
        protected abstract void OnError(Context context, string errorId);
        protected virtual bool OnRecoverableError(Context context, string errorId) => true;
    }
}
