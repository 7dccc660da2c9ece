using System.IO;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace System
{
	/// <summary>
	/// Hilfsklasse um das Speichern und Laden von serialisierten Objekten zu ermöglichen.
	/// </summary>
	public class SerializationHelper
	{
		/// <summary>
		/// Serialisiert das übergebene Objekt in ein XML.
		/// </summary>
		/// <param name="o">Das zu serialisierende Objekt.</param>
		/// <returns>Das serialisierte Objekt als String.</returns>
		public static string Serialize(object o)
		{
			// Serializes by the runtime type, so Deserialize must be given that same type; a null
			// object throws here.
			var xmlSerializer = new XmlSerializer(o.GetType());
			var memoryStream = new MemoryStream();
			xmlSerializer.Serialize(memoryStream, o);
			memoryStream.Position = 0;
			var bytes = new byte[memoryStream.Length];
			memoryStream.Read(bytes, 0, bytes.Length);
			memoryStream.Close();
			// XmlSerializer writes UTF-8, so the bytes are decoded as UTF-8; Deserialize encodes
			// the text back the same way.
			return Encoding.UTF8.GetString(bytes);
		}

		/// <summary>
		/// Deserialisiert ein XML in das gewünschte Objekt.
		/// </summary>
		/// <param name="type">Der Type des zu verwendenden Objekts.</param>
		/// <param name="xml">Das zu deserialisierende XML.</param>
		/// <returns>Das neu erstellte Objekt.</returns>
		public static object Deserialize(Type type, string xml)
		{
			var memoryStream = new MemoryStream();
			// Must match the encoding used by Serialize.
			var bytes = Encoding.UTF8.GetBytes(xml);
			memoryStream.Write(bytes, 0, bytes.Length);
			memoryStream.Position = 0;
			object o;
			var xmlSerializer = new XmlSerializer(type);
			o = xmlSerializer.Deserialize(memoryStream);
			memoryStream.Close();
			return o;
		}

		/// <summary>
		/// Serialisiert das übergebene Objekt als JSON in die angegebene Datei; ein fehlender
		/// Ordner wird angelegt, eine bestehende Datei überschrieben.
		/// </summary>
		public static void JsonSerializeToFile(object o, string path)
		{
			var directory = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(directory))
				Directory.CreateDirectory(directory);
			File.WriteAllText(path, JsonConvert.SerializeObject(o, Formatting.Indented), Encoding.UTF8);
		}

		/// <summary>
		/// Liest ein Objekt aus einer JSON-Datei. Eine fehlende oder unlesbare Datei ergibt
		/// default(T), die Aufrufer prüfen auf null.
		/// </summary>
		public static T JsonDeserializeFromFile<T>(string path)
		{
			try
			{
				return JsonConvert.DeserializeObject<T>(File.ReadAllText(path, Encoding.UTF8));
			}
			catch (Exception)
			{
				return default(T);
			}
		}

		/// <summary>
		/// Serialisiert das übergebene Objekt in ein XML und gibt es als String zurück.
		/// </summary>
		public static string XmlSerializeToString<T>(T o)
		{
			using (var writer = new StringWriter())
			{
				new XmlSerializer(typeof(T)).Serialize(writer, o);
				return writer.ToString();
			}
		}

		/// <summary>
		/// Deserialisiert ein mit XmlSerializeToString erzeugtes XML in das gewünschte Objekt.
		/// </summary>
		public static T XmlDeserializeFromString<T>(string xml)
		{
			using (var reader = new StringReader(xml))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
			}
		}
	}
}
