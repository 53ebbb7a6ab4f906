// Stands in for the host softphone's headset framework: settings read from the running
// program's appSettings by name.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using HeadSet.Log;

namespace HeadSet
{
    /// <summary>
    /// One setting with a default
    /// </summary>
    public class ValParamInfo<T>
    {
        public ValParamInfo(string name, T defaultValue, string text, string tag)
        {
            Name = name;
            DefaultValue = defaultValue;
            Value = defaultValue;
            Tag = tag;
        }

        public string Name { get; }

        public string Tag { get; }

        public T DefaultValue { get; }

        public T Value { get; set; }
    }

    /// <summary>
    /// A list of settings: a count, then one item a number (itemNameFormat takes the number, from 1)
    /// </summary>
    public class EnumParamInfo
    {
        public EnumParamInfo(string countName, int defaultCount, string text, string itemNameFormat, Dictionary<int, string> defaultValues, string tag)
        {
            CountName = countName;
            DefaultCount = defaultCount;
            ItemNameFormat = itemNameFormat;
            DefaultValues = defaultValues;
            EnumValues = defaultValues;
            Tag = tag;
        }

        public string CountName { get; }

        public int DefaultCount { get; }

        public string ItemNameFormat { get; }

        public Dictionary<int, string> DefaultValues { get; }

        public string Tag { get; }

        public Dictionary<int, string> EnumValues { get; set; }
    }

    public static class HeadSetConfig
    {
        // Loaded values by tag, then by setting name
        private static readonly Dictionary<string, Dictionary<string, string>> loaded = new Dictionary<string, Dictionary<string, string>>();

        public static void Load<T>(ref ValParamInfo<T> param)
        {
            param.Value = Read(param.Name, param.DefaultValue);
            Remember(param.Tag, param.Name, Convert.ToString(param.Value, CultureInfo.InvariantCulture));
        }

        public static void Load(ref EnumParamInfo param)
        {
            int count = Read(param.CountName, param.DefaultCount);
            var values = new Dictionary<int, string>();
            for (int i = 1; i <= count; i++)
            {
                string name = string.Format(CultureInfo.InvariantCulture, param.ItemNameFormat, i);
                param.DefaultValues.TryGetValue(i, out string defaultValue);
                string value = Read(name, defaultValue);
                if (!string.IsNullOrEmpty(value))
                {
                    values[i] = value;
                    Remember(param.Tag, name, value);
                }
            }

            param.EnumValues = values;
            Remember(param.Tag, param.CountName, count.ToString(CultureInfo.InvariantCulture));
        }

        public static void Write(string tag)
        {
            lock (loaded)
            {
                if (loaded.TryGetValue(tag, out var values))
                {
                    foreach (var value in values)
                    {
                        Logging.WriteTrace(tag, value.Key + "=" + value.Value);
                    }
                }
            }
        }

        private static T Read<T>(string name, T defaultValue)
        {
            string text = ConfigurationManager.AppSettings[name];
            if (text == null)
            {
                return defaultValue;
            }

            try
            {
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return defaultValue;
            }
        }

        private static void Remember(string tag, string name, string value)
        {
            lock (loaded)
            {
                if (!loaded.TryGetValue(tag, out var values))
                {
                    loaded[tag] = values = new Dictionary<string, string>();
                }

                values[name] = value;
            }
        }
    }
}
