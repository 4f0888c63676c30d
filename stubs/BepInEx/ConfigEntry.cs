/*
 * Stand-in for BepInEx's config entries, written from the plug-in's callers: ConfigDefinition
 * (section and key, compared by value), ConfigDescription, ConfigEntryBase and ConfigEntry<T>.
 * Values of type bool, int, float, double, string and enums are written as invariant-culture text;
 * SetSerializedValue throws on text that does not parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        /// <summary>
        /// No check is made on the section or key here, unlike BepInEx, which throws
        /// ArgumentException when either has leading or trailing whitespace or holds characters
        /// such as '=', '[', ']', quotes or line breaks.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public bool Equals(ConfigDefinition other)
        {
            return other is not null && Section == other.Section && Key == other.Key;
        }

        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public static bool operator ==(ConfigDefinition a, ConfigDefinition b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ConfigDefinition a, ConfigDefinition b) => !(a == b);
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues)
        {
            // A null description becomes empty in this stub, where BepInEx throws
            // ArgumentNullException.
            Description = description ?? "";
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = configDescription ?? new ConfigDescription("", null);
            AcceptableValueBase acceptable = Description.AcceptableValues;
            if (acceptable != null && !settingType.IsAssignableFrom(acceptable.ValueType))
            {
                throw new ArgumentException("The acceptable values of " + definition + " are for " + acceptable.ValueType + ", not " + settingType);
            }
        }

        public string GetSerializedValue()
        {
            object value = BoxedValue;
            if (value is string text)
            {
                return Escape(text);
            }
            if (value is bool flag)
            {
                return flag ? "true" : "false";
            }
            if (value is Enum)
            {
                return value.ToString();
            }
            if (value is IFormattable number)
            {
                return number.ToString(null, CultureInfo.InvariantCulture);
            }
            throw new NotSupportedException("No text form for " + SettingType);
        }

        /// <summary>Throws (FormatException, OverflowException, ...) when the text is not a value of SettingType.</summary>
        public void SetSerializedValue(string value)
        {
            // Text that does not parse throws out of this method in this stub, unlike BepInEx,
            // which catches the error, logs a warning and leaves the value as it was.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            object parsed;
            if (SettingType == typeof(string)) parsed = Unescape(value);
            else if (SettingType == typeof(bool)) parsed = bool.Parse(value);
            else if (SettingType == typeof(int)) parsed = int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            else if (SettingType == typeof(double)) parsed = double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            else if (SettingType == typeof(float)) parsed = float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            else if (SettingType.IsEnum) parsed = Enum.Parse(SettingType, value.Trim(), true);
            else throw new NotSupportedException("No text form for " + SettingType);
            BoxedValue = parsed;
        }

        /// <summary>
        /// Only the file's SettingChanged is raised, since this stub's ConfigEntry&lt;T&gt; has no
        /// SettingChanged event of its own, unlike BepInEx's.
        /// </summary>
        protected void OnSettingChanged()
        {
            ConfigFile.OnSettingChanged(this);
        }

        // Backslash, line breaks and tabs are escaped so a text value stays on its one line.
        static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
        }

        static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    result.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 't' ? '\t' : next);
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            value = Clamp(defaultValue);
        }

        /// <summary>Setting clamps through the acceptable values; a change raises the file's SettingChanged.</summary>
        public T Value
        {
            get { return value; }
            set
            {
                T next = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(this.value, next))
                {
                    return;
                }
                this.value = next;
                OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }

        T Clamp(T candidate)
        {
            AcceptableValueBase acceptable = Description.AcceptableValues;
            return acceptable == null ? candidate : (T)acceptable.Clamp(candidate);
        }
    }
}
