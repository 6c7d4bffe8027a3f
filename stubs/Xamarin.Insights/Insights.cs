// Stand-in for Xamarin.Insights (crash and event reporting): reports are written to the log
// (standard error); nothing leaves the machine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin
{
    public static class Insights
    {
        public enum Severity { Warning }

        public static bool IsInitialized { get; private set; }

        public static void Initialize(string apiKey, object appContext)
        {
            // The key and context are ignored here; only the flag is set, and no reporting session
            // starts.
            IsInitialized = true;
        }

        public static void Identify(string uid, string key, string value)
        {
            Console.Error.WriteLine($"[Insights] identify {uid} {key}={value}");
        }

        public static void Report(Exception exception, IDictionary<string, string> extraData, Severity warningLevel)
        {
            var data = extraData == null ? "" : string.Join(", ", extraData.Select(kv => kv.Key + "=" + kv.Value));
            Console.Error.WriteLine($"[Insights] {warningLevel}: {exception?.GetType().Name}: {exception?.Message} ({data})");
        }
    }
}
