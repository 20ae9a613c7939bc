// Stand-in for JsonFx.Json (JSON library): JsonReader, JsonWriter and their settings, handing the work on to Newtonsoft.Json with JsonFx's rules for what is written and read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using NJ = Newtonsoft.Json;
using NJC = Newtonsoft.Json.Converters;
using NJS = Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
	/// <summary>Options for reading.</summary>
	public class JsonReaderSettings
	{
		public JsonReaderSettings()
		{
			AllowNullValueTypes = true;
		}

		/// <summary>Object keys without quotes are always accepted; kept for the callers that set it.</summary>
		public bool AllowUnquotedObjectKeys { get; set; }

		/// <summary>When true (the default) a null read into a number, bool or struct member leaves that member as it was; when false it is an error.</summary>
		public bool AllowNullValueTypes { get; set; }

		/// <summary>The name of the member that would carry a type name; no data here carries one.</summary>
		public string TypeHintName { get; set; }
	}

	/// <summary>Options for writing.</summary>
	public class JsonWriterSettings
	{
		public JsonWriterSettings()
		{
			Tab = "\t";
			NewLine = Environment.NewLine;
			MaxDepth = 25;
		}

		/// <summary>Indents the output over several lines.</summary>
		public bool PrettyPrint { get; set; }

		/// <summary>The indentation of one level when <see cref="PrettyPrint"/> is on.</summary>
		public string Tab { get; set; }

		/// <summary>The line break when <see cref="PrettyPrint"/> is on.</summary>
		public string NewLine { get; set; }

		/// <summary>Objects nested deeper than this are an error.</summary>
		public int MaxDepth { get; set; }

		/// <summary>The name of the member that would carry a type name; no data here carries one.</summary>
		public string TypeHintName { get; set; }
	}

	/// <summary>Leaves a public field or property out of the JSON.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public sealed class JsonIgnoreAttribute : Attribute
	{
	}

	/// <summary>Writes and reads a public field or property under another name.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Enum, AllowMultiple = false)]
	public sealed class JsonNameAttribute : Attribute
	{
		public JsonNameAttribute()
		{
		}

		public JsonNameAttribute(string jsonName)
		{
			Name = jsonName;
		}

		public string Name { get; set; }
	}

	public class JsonSerializationException : InvalidOperationException
	{
		public JsonSerializationException(string message) : base(message)
		{
		}

		public JsonSerializationException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class JsonDeserializationException : JsonSerializationException
	{
		public JsonDeserializationException(string message, int index) : base(message)
		{
			Index = index;
		}

		public JsonDeserializationException(string message, Exception innerException, int index) : base(message, innerException)
		{
			Index = index;
		}

		/// <summary>The character position of the error, or -1 when unknown.</summary>
		public int Index { get; private set; }
	}

	/// <summary>
	/// Reads JSON values one after another from a string or text. Objects are read into the type
	/// asked for by its public fields and its public properties that have a setter; untyped reads
	/// give Dictionary&lt;string, object&gt; for objects, arrays typed by their items when all items
	/// have one type (otherwise object[]), int/long/double for numbers. At the end of the input a
	/// read gives null (the default value for value types).
	/// </summary>
	public class JsonReader
	{
		readonly TextReader source;
		readonly NJ.JsonTextReader reader;
		readonly JsonReaderSettings settings;

		public JsonReader(TextReader input) : this(input, new JsonReaderSettings())
		{
		}

		public JsonReader(TextReader input, JsonReaderSettings settings)
		{
			source = input ?? new StringReader(string.Empty);
			this.settings = settings ?? new JsonReaderSettings();
			reader = new NJ.JsonTextReader(source);
			reader.SupportMultipleContent = true;
			reader.DateParseHandling = NJ.DateParseHandling.None;
			reader.FloatParseHandling = NJ.FloatParseHandling.Double;
		}

		public JsonReader(Stream input) : this(input, new JsonReaderSettings())
		{
		}

		public JsonReader(Stream input, JsonReaderSettings settings) : this(new StreamReader(input, Encoding.UTF8, true), settings)
		{
		}

		public JsonReader(string input) : this(input, new JsonReaderSettings())
		{
		}

		public JsonReader(string input, JsonReaderSettings settings) : this(new StringReader(input ?? string.Empty), settings)
		{
		}

		public JsonReader(StringBuilder input) : this(input, new JsonReaderSettings())
		{
		}

		public JsonReader(StringBuilder input, JsonReaderSettings settings) : this(input != null ? input.ToString() : string.Empty, settings)
		{
		}

		public JsonReaderSettings Settings
		{
			get { return settings; }
		}

		/// <summary>Reads the next value without a target type.</summary>
		public object Deserialize()
		{
			return Deserialize((Type)null);
		}

		/// <summary>Reads the next value as <paramref name="type"/> (untyped when null).</summary>
		public object Deserialize(Type type)
		{
			try
			{
				if (!MoveToNextValue())
				{
					return type != null && type.IsValueType ? Activator.CreateInstance(type) : null;
				}
				NJ.JsonSerializer serializer = JsonFxBridge.CreateSerializer(settings);
				return serializer.Deserialize(reader, type ?? typeof(object));
			}
			catch (NJ.JsonException e)
			{
				throw new JsonDeserializationException(e.Message, e, Position());
			}
			catch (FormatException e)
			{
				throw new JsonDeserializationException(e.Message, e, Position());
			}
		}

		public T Deserialize<T>()
		{
			object value = Deserialize(typeof(T));
			return value == null ? default(T) : (T)value;
		}

		public static object Deserialize(string value)
		{
			return new JsonReader(value).Deserialize();
		}

		public static object Deserialize(string value, Type type)
		{
			return new JsonReader(value).Deserialize(type);
		}

		public static T Deserialize<T>(string value)
		{
			return new JsonReader(value).Deserialize<T>();
		}

		bool MoveToNextValue()
		{
			while (reader.Read())
			{
				if (reader.TokenType != NJ.JsonToken.Comment)
				{
					return true;
				}
			}
			return false;
		}

		int Position()
		{
			return reader.LinePosition > 0 ? reader.LinePosition : -1;
		}
	}

	/// <summary>
	/// Writes values as JSON one after another to a text, stream or string builder. Objects are
	/// written by their public fields and their public properties that have a getter and a setter
	/// (indexers and read-only properties are left out); engine structs (Vector3, Color,
	/// Quaternion...) by their public fields only; enums by name; dictionaries as objects keyed by
	/// the keys' text; System.Version as its text; engine objects (textures, game objects...) as
	/// null.
	/// </summary>
	public class JsonWriter : IDisposable
	{
		readonly TextWriter writer;

		public JsonWriter(TextWriter output) : this(output, new JsonWriterSettings())
		{
		}

		public JsonWriter(TextWriter output, JsonWriterSettings settings)
		{
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			writer = output;
			Settings = settings ?? new JsonWriterSettings();
			if (Settings.PrettyPrint && Settings.NewLine != null)
			{
				writer.NewLine = Settings.NewLine;
			}
		}

		public JsonWriter(Stream output) : this(output, new JsonWriterSettings())
		{
		}

		public JsonWriter(Stream output, JsonWriterSettings settings) : this(new StreamWriter(output, new UTF8Encoding(false)), settings)
		{
		}

		public JsonWriter(StringBuilder output) : this(output, new JsonWriterSettings())
		{
		}

		public JsonWriter(StringBuilder output, JsonWriterSettings settings) : this(new StringWriter(output, System.Globalization.CultureInfo.InvariantCulture), settings)
		{
		}

		public JsonWriterSettings Settings { get; set; }

		/// <summary>The text the JSON goes to; flush it before reading what was written to a stream.</summary>
		public TextWriter TextWriter
		{
			get { return writer; }
		}

		/// <summary>Writes one value; further values follow it directly.</summary>
		public void Write(object value)
		{
			JsonWriterSettings settings = Settings ?? new JsonWriterSettings();
			NJ.JsonTextWriter json = new NJ.JsonTextWriter(writer);
			json.CloseOutput = false;
			json.AutoCompleteOnClose = false;
			if (settings.PrettyPrint)
			{
				json.Formatting = NJ.Formatting.Indented;
				string tab = settings.Tab ?? "\t";
				if (tab.Length > 0 && tab.Replace(tab[0].ToString(), string.Empty).Length == 0)
				{
					json.IndentChar = tab[0];
					json.Indentation = tab.Length;
				}
			}
			try
			{
				JsonFxBridge.CreateSerializer(settings).Serialize(json, value);
			}
			catch (NJ.JsonException e)
			{
				throw new JsonSerializationException(e.Message, e);
			}
			json.Flush();
		}

		public void Dispose()
		{
			writer.Dispose();
		}

		/// <summary>The JSON text of one value.</summary>
		public static string Serialize(object value)
		{
			StringBuilder output = new StringBuilder();
			using (JsonWriter writer = new JsonWriter(output))
			{
				writer.Write(value);
			}
			return output.ToString();
		}
	}

	/// <summary>The Newtonsoft.Json set-up that gives JsonFx's behaviour.</summary>
	internal static class JsonFxBridge
	{
		static readonly JsonFxContractResolver resolver = new JsonFxContractResolver();

		public static NJ.JsonSerializer CreateSerializer(JsonReaderSettings settings)
		{
			NJ.JsonSerializer serializer = Create(32);
			serializer.NullValueHandling = NJ.NullValueHandling.Include;
			if (!settings.AllowNullValueTypes)
			{
				serializer.ContractResolver = new JsonFxContractResolver(false);
			}
			return serializer;
		}

		public static NJ.JsonSerializer CreateSerializer(JsonWriterSettings settings)
		{
			return Create(settings.MaxDepth > 0 ? settings.MaxDepth : 25);
		}

		static NJ.JsonSerializer Create(int maxDepth)
		{
			NJ.JsonSerializer serializer = new NJ.JsonSerializer();
			serializer.ContractResolver = resolver;
			serializer.ObjectCreationHandling = NJ.ObjectCreationHandling.Replace;
			serializer.ConstructorHandling = NJ.ConstructorHandling.AllowNonPublicDefaultConstructor;
			serializer.MissingMemberHandling = NJ.MissingMemberHandling.Ignore;
			serializer.DateParseHandling = NJ.DateParseHandling.None;
			serializer.FloatParseHandling = NJ.FloatParseHandling.Double;
			serializer.TypeNameHandling = NJ.TypeNameHandling.None;
			serializer.MaxDepth = maxDepth;
			serializer.Culture = System.Globalization.CultureInfo.InvariantCulture;
			serializer.Converters.Add(new NJC.StringEnumConverter());
			serializer.Converters.Add(new NJC.VersionConverter());
			serializer.Converters.Add(new EngineObjectConverter());
			serializer.Converters.Add(new UntypedConverter());
			return serializer;
		}

		public static bool IsEngineObjectType(Type type)
		{
			if (typeof(UnityEngine.Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsArray)
			{
				return IsEngineObjectType(type.GetElementType());
			}
			if (type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type))
			{
				foreach (Type argument in type.GetGenericArguments())
				{
					if (typeof(UnityEngine.Object).IsAssignableFrom(argument))
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>Which members are written and read, and under which names.</summary>
	internal sealed class JsonFxContractResolver : NJS.DefaultContractResolver
	{
		static readonly string[] rectMembers = { "x", "y", "width", "height" };
		readonly bool allowNullValueTypes;

		public JsonFxContractResolver() : this(true)
		{
		}

		public JsonFxContractResolver(bool allowNullValueTypes)
		{
			this.allowNullValueTypes = allowNullValueTypes;
		}

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			List<MemberInfo> fields = new List<MemberInfo>();
			foreach (FieldInfo field in objectType.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (Skip(field, field.FieldType)) continue;
				fields.Add(field);
			}

			bool engineStruct = objectType.IsValueType && objectType.Namespace == "UnityEngine";
			if (engineStruct && fields.Count > 0)
			{
				return fields;
			}

			List<MemberInfo> properties = new List<MemberInfo>();
			foreach (PropertyInfo property in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!property.CanRead || !property.CanWrite) continue;
				if (property.GetGetMethod() == null) continue;
				if (property.GetIndexParameters().Length != 0) continue;
				if (Skip(property, property.PropertyType)) continue;
				properties.Add(property);
			}

			if (engineStruct)
			{
				// Structs kept as properties (Rect) are written by their position and size only.
				List<MemberInfo> basic = properties.FindAll(p => Array.IndexOf(rectMembers, p.Name) >= 0);
				if (basic.Count == rectMembers.Length)
				{
					return basic;
				}
			}

			List<MemberInfo> members = new List<MemberInfo>();
			Dictionary<string, int> byName = new Dictionary<string, int>();
			foreach (MemberInfo member in properties)
			{
				AddMember(members, byName, member);
			}
			foreach (MemberInfo member in fields)
			{
				AddMember(members, byName, member);
			}
			return members;
		}

		/// <summary>A member hidden by one of the same name in a derived class is left out.</summary>
		static void AddMember(List<MemberInfo> members, Dictionary<string, int> byName, MemberInfo member)
		{
			int index;
			if (byName.TryGetValue(member.Name, out index))
			{
				MemberInfo existing = members[index];
				if (existing.DeclaringType != null && member.DeclaringType != null && member.DeclaringType.IsSubclassOf(existing.DeclaringType))
				{
					members[index] = member;
				}
				return;
			}
			byName[member.Name] = members.Count;
			members.Add(member);
		}

		static bool Skip(MemberInfo member, Type memberType)
		{
			if (member.IsDefined(typeof(JsonIgnoreAttribute), true)) return true;
			if (typeof(Delegate).IsAssignableFrom(memberType)) return true;
			if (JsonFxBridge.IsEngineObjectType(memberType)) return true;
			return false;
		}

		protected override NJS.JsonProperty CreateProperty(MemberInfo member, NJ.MemberSerialization memberSerialization)
		{
			NJS.JsonProperty property = base.CreateProperty(member, memberSerialization);
			property.Ignored = false;
			JsonNameAttribute rename = (JsonNameAttribute)Attribute.GetCustomAttribute(member, typeof(JsonNameAttribute), true);
			if (rename != null && !string.IsNullOrEmpty(rename.Name))
			{
				property.PropertyName = rename.Name;
			}
			property.Readable = true;
			PropertyInfo asProperty = member as PropertyInfo;
			FieldInfo asField = member as FieldInfo;
			property.Writable = asProperty != null ? asProperty.CanWrite : (asField != null && !asField.IsInitOnly);
			Type memberType = asProperty != null ? asProperty.PropertyType : (asField != null ? asField.FieldType : null);
			if (allowNullValueTypes && memberType != null && memberType.IsValueType && Nullable.GetUnderlyingType(memberType) == null)
			{
				// A null in the text leaves a number, bool, enum or struct member as it was.
				property.NullValueHandling = NJ.NullValueHandling.Ignore;
			}
			return property;
		}
	}

	/// <summary>Engine objects cannot be put into text: they are written as null and reading leaves them as they were.</summary>
	internal sealed class EngineObjectConverter : NJ.JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(UnityEngine.Object).IsAssignableFrom(objectType);
		}

		public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer)
		{
			writer.WriteNull();
		}

		public override object ReadJson(NJ.JsonReader reader, Type objectType, object existingValue, NJ.JsonSerializer serializer)
		{
			reader.Skip();
			return existingValue;
		}
	}

	/// <summary>Values read without a type: Dictionary&lt;string, object&gt;, arrays, string, bool, int/long/double, null.</summary>
	internal sealed class UntypedConverter : NJ.JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(object);
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override void WriteJson(NJ.JsonWriter writer, object value, NJ.JsonSerializer serializer)
		{
			throw new NotSupportedException("Values are written by their own types.");
		}

		public override object ReadJson(NJ.JsonReader reader, Type objectType, object existingValue, NJ.JsonSerializer serializer)
		{
			return ReadValue(reader);
		}

		static object ReadValue(NJ.JsonReader reader)
		{
			while (reader.TokenType == NJ.JsonToken.Comment || reader.TokenType == NJ.JsonToken.None)
			{
				if (!reader.Read())
				{
					return null;
				}
			}
			switch (reader.TokenType)
			{
				case NJ.JsonToken.StartObject:
					return ReadObject(reader);
				case NJ.JsonToken.StartArray:
					return ReadArray(reader);
				case NJ.JsonToken.Integer:
					{
						object v = reader.Value;
						if (v is long)
						{
							long l = (long)v;
							if (l >= int.MinValue && l <= int.MaxValue) return (int)l;
							return l;
						}
						if (v is System.Numerics.BigInteger)
						{
							return (double)(System.Numerics.BigInteger)v;
						}
						return v;
					}
				case NJ.JsonToken.Float:
					return Convert.ToDouble(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
				case NJ.JsonToken.String:
				case NJ.JsonToken.Boolean:
				case NJ.JsonToken.Date:
				case NJ.JsonToken.Bytes:
					return reader.Value;
				case NJ.JsonToken.Null:
				case NJ.JsonToken.Undefined:
					return null;
				default:
					throw new NJ.JsonSerializationException("Unexpected token " + reader.TokenType + " when reading a value.");
			}
		}

		static Dictionary<string, object> ReadObject(NJ.JsonReader reader)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			while (reader.Read())
			{
				switch (reader.TokenType)
				{
					case NJ.JsonToken.PropertyName:
						{
							string key = (string)reader.Value;
							if (!reader.Read())
							{
								throw new NJ.JsonSerializationException("Unexpected end of text after the key '" + key + "'.");
							}
							result[key] = ReadValue(reader);
						}
						break;
					case NJ.JsonToken.Comment:
						break;
					case NJ.JsonToken.EndObject:
						return result;
				}
			}
			throw new NJ.JsonSerializationException("Unexpected end of text in an object.");
		}

		static Array ReadArray(NJ.JsonReader reader)
		{
			List<object> items = new List<object>();
			while (reader.Read())
			{
				if (reader.TokenType == NJ.JsonToken.Comment) continue;
				if (reader.TokenType == NJ.JsonToken.EndArray)
				{
					return ToArray(items);
				}
				items.Add(ReadValue(reader));
			}
			throw new NJ.JsonSerializationException("Unexpected end of text in an array.");
		}

		/// <summary>An array of the items' type when they all have the same one, otherwise object[].</summary>
		static Array ToArray(List<object> items)
		{
			Type itemType = null;
			foreach (object item in items)
			{
				if (item == null)
				{
					itemType = null;
					break;
				}
				if (itemType == null)
				{
					itemType = item.GetType();
				}
				else if (itemType != item.GetType())
				{
					itemType = null;
					break;
				}
			}
			if (itemType == null || items.Count == 0)
			{
				return items.ToArray();
			}
			Array typed = Array.CreateInstance(itemType, items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				typed.SetValue(items[i], i);
			}
			return typed;
		}
	}
}
