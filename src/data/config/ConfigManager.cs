using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Reflection;

namespace DrataZa.data.config
{
    /// <summary>
    /// Keeps every public field of ConfigFileVariables in one JSON file in the launcher's base
    /// folder, under the field's own name.
    /// </summary>
    public static class ConfigManager
    {
        private static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");
        private static readonly FieldInfo[] Fields = typeof(ConfigFileVariables).GetFields(BindingFlags.Public | BindingFlags.Static);

        /// <summary>
        /// A first start writes the defaults; every later start loads what was saved.
        /// </summary>
        public static void InitializeConfig()
        {
            if (File.Exists(ConfigPath))
                LoadConfig();
            else
                SaveConfig();
        }

        public static void LoadConfig()
        {
            JObject config = JObject.Parse(File.ReadAllText(ConfigPath));
            foreach (FieldInfo field in Fields)
            {
                // A field the file does not hold keeps its current value.
                if (config[field.Name] is JToken value)
                    field.SetValue(null, value.ToObject(field.FieldType));
            }
        }

        public static void SaveConfig()
        {
            JObject config = new JObject();
            foreach (FieldInfo field in Fields)
                config[field.Name] = JToken.FromObject(field.GetValue(null)!);
            File.WriteAllText(ConfigPath, config.ToString());
        }
    }
}
