/*
 * Stores typed values in the app's default shared preferences. Write picks the preference kind
 * from the value's run-time type: string, bool, int, long and float are kept natively, anything
 * else is stored as a JSON string, and null removes the key. Read mirrors this by choosing the
 * getter from T, after unwrapping a nullable type. Each call fetches the preferences afresh, and
 * each write commits at once.
 */
using System;
using Android.Content;
using Android.Preferences;
using JallaTra.Core.Data;
using Newtonsoft.Json;

namespace IxroRia.Classes.Data
{
    /// <summary>
    /// Values kept in the app's default shared preferences. A missing key, or one stored with another
    /// type, reads as default(T).
    /// </summary>
    public class SettingsManager : ISettingsManager
    {
        static ISharedPreferences Prefs => PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);

        public T Read<T>(string key)
        {
            var prefs = Prefs;
            if (!prefs.Contains(key))
                return default(T);
            // For T of int? the type is int, so a value written as int reads back through GetInt,
            // and the boxed int casts to int?.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                object value;
                if (type == typeof(string)) value = prefs.GetString(key, null);
                else if (type == typeof(bool)) value = prefs.GetBoolean(key, false);
                else if (type == typeof(int)) value = prefs.GetInt(key, 0);
                else if (type == typeof(long)) value = prefs.GetLong(key, 0);
                else if (type == typeof(float)) value = prefs.GetFloat(key, 0);
                else value = JsonConvert.DeserializeObject(prefs.GetString(key, null), type);
                // A stored kind other than T, such as a string read as int, makes the getter
                // throw, and the catch below returns default(T).
                return (T)value;
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public void Write<T>(string key, T value)
        {
            var editor = Prefs.Edit();
            switch (value)
            {
                // After a null write the key is missing, so a later Read returns default(T).
                case null: editor.Remove(key); break;
                case string s: editor.PutString(key, s); break;
                case bool b: editor.PutBoolean(key, b); break;
                case int i: editor.PutInt(key, i); break;
                case long l: editor.PutLong(key, l); break;
                case float f: editor.PutFloat(key, f); break;
                default: editor.PutString(key, JsonConvert.SerializeObject(value)); break;
            }
            // Commit writes synchronously on the calling thread.
            editor.Commit();
        }
    }
}
