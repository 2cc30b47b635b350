// Stand-in for the maker's patient manager (GPv3) and its Communication: parameters from a JSON file that the host
// names, results kept and written as JSON files into the working folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine.Events;

namespace Solvira.PatientManager
{
    public static class GPv3
    {
        internal static Dictionary<string, object> parameters = new Dictionary<string, object>();
        internal static Dictionary<string, object> results = new Dictionary<string, object>();

        // The host hands the launch parameters over: numbers, booleans and strings
        public static void Load(string file)
        {
            parameters = new Dictionary<string, object>();
            results = new Dictionary<string, object>();
            foreach (JsonProperty property in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject())
            {
                JsonElement value = property.Value;
                parameters[property.Name] = value.ValueKind == JsonValueKind.Number ? value.GetDouble() : value.ValueKind == JsonValueKind.String ? value.GetString() : (object)value.GetBoolean();
            }
        }

        public static T GetParameter<T>(string name)
        {
            if (!parameters.TryGetValue(name, out object value)) throw new KeyNotFoundException("GPv3: unknown parameter " + name);
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static T TryGetParameter<T>(string name, T defaultValue) => parameters.ContainsKey(name) ? GetParameter<T>(name) : defaultValue;
        public static void SetParameter<T>(string name, T value) => parameters[name] = value;

        public static bool TrySetParameter<T>(string name, T value)
        {
            parameters[name] = value;
            return true;
        }

        public static void SetResult<T>(string name, T value) => results[name] = value;
    }

    public static class Communication
    {
        // Invoked by the host when the assessment starts
        public static UnityEvent OnInitialization = new UnityEvent();

        public static void UpdateAllParameters() => Write("GPv3_parameters.json", GPv3.parameters);
        public static void UpdateAllResults() => Write("GPv3_results.json", GPv3.results);

        static void Write(string file, Dictionary<string, object> values)
        {
            JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals };
            File.WriteAllText(file, JsonSerializer.Serialize(values, options));
        }
    }
}
