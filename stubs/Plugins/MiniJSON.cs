// Stand-in for the MiniJSON script: objects as Hashtable, arrays as ArrayList, numbers as double;
// parsing and writing are handed on to System.Text.Json.
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public static class MiniJSON {
	/// <summary>Null when the text is not JSON.</summary>
	public static object jsonDecode(string json) {
		if (json == null) return null;
		try {
			using (JsonDocument doc = JsonDocument.Parse(json)) return Read(doc.RootElement);
		} catch (JsonException) {
			return null;
		}
	}

	static object Read(JsonElement e) {
		switch (e.ValueKind) {
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach (JsonProperty p in e.EnumerateObject()) table[p.Name] = Read(p.Value);
				return table;
			case JsonValueKind.Array:
				ArrayList list = new ArrayList();
				foreach (JsonElement item in e.EnumerateArray()) list.Add(Read(item));
				return list;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number: return e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}

	public static string jsonEncode(object json) {
		MemoryStream stream = new MemoryStream();
		using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) Write(writer, json);
		return Encoding.UTF8.GetString(stream.ToArray());
	}

	static void Write(Utf8JsonWriter w, object value) {
		if (value == null) {
			w.WriteNullValue();
		} else if (value is string s) {
			w.WriteStringValue(s);
		} else if (value is bool b) {
			w.WriteBooleanValue(b);
		} else if (value is IDictionary dict) {
			w.WriteStartObject();
			foreach (DictionaryEntry entry in dict) {
				w.WritePropertyName(entry.Key.ToString());
				Write(w, entry.Value);
			}
			w.WriteEndObject();
		} else if (value is IEnumerable items) {
			w.WriteStartArray();
			foreach (object item in items) Write(w, item);
			w.WriteEndArray();
		} else if (value is float || value is double || value is decimal) {
			w.WriteNumberValue(System.Convert.ToDouble(value));
		} else if (value is System.IConvertible) {
			w.WriteNumberValue(System.Convert.ToInt64(value));
		} else {
			w.WriteStringValue(value.ToString());
		}
	}
}
