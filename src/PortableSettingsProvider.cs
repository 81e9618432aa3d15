using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;

namespace Melratra
{
    /// <summary>
    /// Keeps Properties.Settings in the portable settings file (SettingsManager.PortableSettingsFullPath)
    /// as one JSON object of setting name to serialized value. A missing file gives every setting its
    /// default, which is how -resetconfig resets them. Each save also writes the same content to the
    /// backup file, and each successful load copies the file to the previous-session file. A file
    /// that cannot be read is copied aside as SettingsCorrupted-*.json and the backup, then the
    /// previous copy, is read instead.
    /// </summary>
    internal sealed class PortableSettingsProvider : SettingsProvider
    {
        public override string ApplicationName { get; set; } = "Melratra";

        public override void Initialize(string name, NameValueCollection config)
        {
            // ApplicationSettingsBase passes no name.
            base.Initialize(string.IsNullOrEmpty(name) ? nameof(PortableSettingsProvider) : name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            var stored = Load();
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                // A stored text that no longer converts to the property's type falls back to the
                // default when the value is first read.
                if (stored != null && stored.TryGetValue(property.Name, out string serialized) && serialized != null)
                {
                    value.SerializedValue = serialized;
                }
                value.IsDirty = false;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            // Values the collection does not hold (not read in this session) keep what the file has.
            var stored = TryRead(SettingsManager.PortableSettingsFullPath) ?? new Dictionary<string, string>();
            foreach (SettingsPropertyValue value in collection)
            {
                // A value with no serialized text (neither stored nor set) is left out and keeps its
                // default.
                if (value.SerializedValue is string serialized)
                    stored[value.Name] = serialized;
                else
                    stored.Remove(value.Name);
                value.IsDirty = false;
            }

            SettingsManager.SaveToFileTransacted(SettingsManager.PortableSettingsFullPath, stored);
            SettingsManager.SaveToFileTransacted(SettingsManager.PortableSettingsBackupFullPath, stored);
        }

        static Dictionary<string, string> Load()
        {
            string path = SettingsManager.PortableSettingsFullPath;
            if (!File.Exists(path))
                return null;

            try
            {
                var stored = Read(path);
                try
                {
                    File.Copy(path, SettingsManager.PortableSettingsPreviousFullPath, true);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Could not copy settings to " + SettingsManager.PortableSettingsPreviousFullPath);
                }
                return stored;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Settings file " + path + " could not be read");
                Telemetry.TrackException(ex);
                try
                {
                    File.Copy(path, SettingsManager.PortableSettingsBackupTemporary, true);
                }
                catch (Exception exCopy)
                {
                    Log.Error(exCopy, "Could not keep a copy of the damaged settings file");
                }
            }

            return TryRead(SettingsManager.PortableSettingsBackupFullPath) ?? TryRead(SettingsManager.PortableSettingsPreviousFullPath);
        }

        static Dictionary<string, string> TryRead(string path)
        {
            try
            {
                if (File.Exists(path))
                    return Read(path);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Settings file " + path + " could not be read");
            }
            return null;
        }

        /// <summary>
        /// Throws when the file is not a JSON object, which includes an empty or cut-off file.
        /// </summary>
        static Dictionary<string, string> Read(string path)
        {
            string json;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                json = reader.ReadToEnd();
            }

            var stored = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            if (stored == null)
                throw new InvalidDataException("Settings file " + path + " holds no settings");
            return stored;
        }
    }
}
