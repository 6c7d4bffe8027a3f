/*
 * Static wrapper over the app's default SharedPreferences that exposes each stored setting as a
 * property backed by a cached static field. Assigning context opens the store and one shared
 * editor; this must happen before any property is read or written, since every accessor goes
 * through sp or spEditor. String properties read the store once and reuse the cache, boolean ones
 * read it on every get, and setters write only when the value differs, committing at once. A null
 * string removes its key, and ClearAllSharedPrefData empties the store and the cached values
 * together.
 */
using Android.Content;
using Android.Preferences;
using System;
using System.Collections.Generic;
using System.Text;

namespace SolleTec.Droid
{
    public class SharedPrefs
    {
        /// <summary>
        /// Write-only: setting it replaces both the preferences object and the editor, while cached
        /// values already loaded are kept as they are.
        /// </summary>
        public static Context context
        {
            set
            {
                sp = PreferenceManager.GetDefaultSharedPreferences(value);
                spEditor = sp.Edit();
            }
        }
        private static ISharedPreferences sp;
        /// <summary>
        /// One editor is reused for every write; each setter calls Commit right away, so the change
        /// is written synchronously.
        /// </summary>
        private static ISharedPreferencesEditor spEditor;

        private static Boolean _sharesGenerated;
        private static String _share1Data;
        private static String _deviceId;
        private static String _gcmregisterId;
        private static Boolean _isPinEnabled;
        private static String _pin;
        private static String _myname;
        private static String _accountName;
        private static int _selectedBank;
        private static String _hostURL;
        private static bool _isModeSelected;


        /// <summary>
        /// Removes every key in the default store, not only those used here, and resets the cached
        /// strings and bank so the next get reads the empty store. The boolean caches are left as
        /// they are, because their getters re-read the store on every call.
        /// </summary>
        public static void ClearAllSharedPrefData()
        {
            spEditor.Clear();
            spEditor.Commit();
            _share1Data = _deviceId = _gcmregisterId = _pin = _myname = _accountName = _hostURL = null;
            _selectedBank = 0;
        }

        /// <summary>
        /// The getter reads the store each time, so the field only mirrors the last read; the
        /// setter compares with that fresh read and skips the write when nothing changes.
        /// </summary>
        public static Boolean SharesGenerated
        {
            get
            {
                _sharesGenerated = sp.GetBoolean("SharesGenerated", false);
                return (_sharesGenerated);
            }
            set
            {
                if (SharesGenerated != value)
                {
                    _sharesGenerated = value;
                    spEditor.PutBoolean("SharesGenerated", value);
                    spEditor.Commit();
                }
            }
        }

        /// <summary>
        /// Lazily cached: a null cache triggers a store read, so a missing key is re-read on every
        /// get. The setter compares with the cache, not the store; before the first get the cache
        /// is null, so any non-null value is written.
        /// </summary>
        public static String Share1Data
        {
            get
            {
                if (_share1Data == null)
                {
                    _share1Data = sp.GetString("Share1Data", null);
                }
                return (_share1Data);
            }
            set
            {
                if (value == null)
                {
                    spEditor.Remove("Share1Data");
                    spEditor.Commit();
                    _share1Data = null;
                }
                else if (_share1Data != value)
                {
                    _share1Data = value;
                    spEditor.PutString("Share1Data", value);
                    spEditor.Commit();
                }
            }
        }

        /// <summary>
        /// Same caching rules as Share1Data under the key "DeviceId"; ScanActivity sends it with
        /// every validation request.
        /// </summary>
        public static String DeviceID
        {
            get
            {
                if (_deviceId == null)
                {
                    _deviceId = sp.GetString("DeviceId", null);
                }
                return (_deviceId);
            }
            set
            {
                if (value == null)
                {
                    spEditor.Remove("DeviceId");
                    spEditor.Commit();
                    _deviceId = null;
                }
                else if (_deviceId != value)
                {
                    _deviceId = value;
                    spEditor.PutString("DeviceId", value);
                    spEditor.Commit();
                }
            }
        }
        /// <summary>
        /// Same pattern under the key "GCMRegisterationId", spelled as stored; a different key
        /// string would not find values saved under this one.
        /// </summary>
        public static String GCMRegisterationId
        {
            get
            {
                if (_gcmregisterId == null)
                {
                    _gcmregisterId = sp.GetString("GCMRegisterationId", null);
                }
                return (_gcmregisterId);
            }
            set
            {
                if (value == null)
                {
                    spEditor.Remove("GCMRegisterationId");
                    spEditor.Commit();
                    _gcmregisterId = null;
                }
                else if (_gcmregisterId != value)
                {
                    _gcmregisterId = value;
                    spEditor.PutString("GCMRegisterationId", value);
                    spEditor.Commit();
                }
            }
        }
       
        /// <summary>
        /// Stored under "PinEnabled", which differs from the property name; like the other booleans
        /// it is re-read on every get.
        /// </summary>
        public static Boolean IsPinEnabled
        {
            get
            {
                _isPinEnabled= sp.GetBoolean("PinEnabled", false);
                return (_isPinEnabled);
            }
            set
            {
                if (IsPinEnabled != value)
                {
                    _isPinEnabled = value;
                    spEditor.PutBoolean("PinEnabled", value);
                    spEditor.Commit();
                }
            }
        }
        /// <summary>
        /// Unlike the other strings, a missing key yields "" instead of null, so an absent PIN is
        /// cached as empty and not re-read. Setting null removes the key and clears the cache, and
        /// the next get returns "".
        /// </summary>
        public static String AppPin
        {
            get
            {
                if (_pin == null)
                {
                    _pin = sp.GetString("AppPin", "");
                }
                return (_pin);
            }
            set
            {
                if (value == null)
                {
                    spEditor.Remove("AppPin");
                    spEditor.Commit();
                    _pin = null;
                }
                else if (_pin != value)
                {
                    _pin = value;
                    spEditor.PutString("AppPin", value);
                    spEditor.Commit();
                }
            }
        }
        /// <summary>
        /// Set by ScanActivity from the response's user name when an activation is given an account
        /// name.
        /// </summary>
        public static String MyName
        {
            get
            {
                if (_myname == null)
                {
                    _myname = sp.GetString("MyName", null);
                }
                return (_myname);
            }
            set
            {
                if (value == null)
                {
                    spEditor.Remove("MyName");
                    spEditor.Commit();
                    _myname = null;
                }
                else if (_myname != value)
                {
                    _myname = value;
                    spEditor.PutString("MyName", value);
                    spEditor.Commit();
                }
            }
        }
        
        /// <summary>
        /// Holds the account name chosen at activation; ScanActivity checks it is not already in
        /// DataLayer before setting it.
        /// </summary>
        public static String AccountName
        {
            get
            {
                if (_accountName == null)
                {
                    _accountName = sp.GetString("AccountName", null);
                }
                return (_accountName);
            }
            set
            {
                if (value == null)
                {
                    spEditor.Remove("AccountName");
                    spEditor.Commit();
                    _accountName = null;
                }
                else if (_accountName != value)
                {
                    _accountName = value;
                    spEditor.PutString("AccountName", value);
                    spEditor.Commit();
                }
            }
        }
        /// <summary>
        /// 0 doubles as not loaded, so a stored 0 is re-read from the store on every get. The key
        /// is "SlectedBank" as written, and getter and setter must keep that exact string. The
        /// setter compares against a fresh get.
        /// </summary>
        public static int SelectedBank
        {
            get
            {
                if (_selectedBank == 0)
                {
                    _selectedBank = sp.GetInt("SlectedBank",0);
                }
                return (_selectedBank);
            }
            set
            {
                if (SelectedBank != value)
                {
                    _selectedBank = value;
                    spEditor.PutInt("SlectedBank", value);
                    spEditor.Commit();
                }
            }
        }
        /// <summary>
        /// Same caching pattern as the other strings under the key "HostURL"; null removes the
        /// stored value.
        /// </summary>
        public static String HostURL
        {
            get
            {
                if (_hostURL == null)
                {
                    _hostURL = sp.GetString("HostURL", null);
                }
                return (_hostURL);
            }
            set
            {
                if (value == null)
                {
                    spEditor.Remove("HostURL");
                    spEditor.Commit();
                    _hostURL = null;
                }
                else if (_hostURL != value)
                {
                    _hostURL = value;
                    spEditor.PutString("HostURL", value);
                    spEditor.Commit();
                }
            }
        }
        /// <summary>
        /// Re-read from the store on every get with default false, like the other booleans.
        /// </summary>
        public static Boolean IsModeSelected
        {
            get
            {
                _isModeSelected = sp.GetBoolean("IsModeSelected", false);
                return (_isModeSelected);
            }
            set
            {
                if (IsModeSelected != value)
                {
                    _isModeSelected = value;
                    spEditor.PutBoolean("IsModeSelected", value);
                    spEditor.Commit();
                }
            }
        }
        
    }
}
