// Stand-in for the game's content server: the wire encoding of its answers (JSON bodies, AES encryption with the shared key).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

/// <summary>
/// How the content server encodes what it sends, as the content client reads it back:
/// answers are UTF-8 JSON (no BOM) whose member names are the client's field names, enums by
/// name and versions as "x.y.z" text. Encrypted answers (handshake, package list, validation,
/// offers, packages asked for with encrypted=1) are raw AES-CBC bytes, no base64: the AES key is
/// SHA-256 of the shared key bytes, the IV is MD5 of them, and the plain text is filled up with
/// zero bytes to whole 16 byte blocks (the client strips trailing zeros from JSON; zip readers
/// stop at the archive's own end).
/// </summary>
internal static class CmsProtocol
{
	public const int AesBlockBytes = 16;

	/// <summary>
	/// The API version this server speaks; the client sends it as "apiVersion".
	/// </summary>
	public const string ApiVersion = "0.6";

	public static byte[] Encrypt( byte[] plain, byte[] key )
	{
		if ( key == null || key.Length == 0 )
		{
			throw new ArgumentException( "The shared key is empty." );
		}
		int remainder = plain.Length % AesBlockBytes;
		byte[] padded = plain;
		if ( remainder != 0 || plain.Length == 0 )
		{
			padded = new byte[plain.Length + ( AesBlockBytes - remainder )];
			Array.Copy( plain, padded, plain.Length );
		}
		using ( Aes aes = CreateAes( key ) )
		using ( ICryptoTransform encryptor = aes.CreateEncryptor() )
		{
			return encryptor.TransformFinalBlock( padded, 0, padded.Length );
		}
	}

	/// <summary>
	/// Undoes Encrypt, leaving the zero fill in place (used to read back what was sent).
	/// </summary>
	public static byte[] Decrypt( byte[] cipher, byte[] key )
	{
		using ( Aes aes = CreateAes( key ) )
		using ( ICryptoTransform decryptor = aes.CreateDecryptor() )
		{
			return decryptor.TransformFinalBlock( cipher, 0, cipher.Length );
		}
	}

	private static Aes CreateAes( byte[] key )
	{
		Aes aes = Aes.Create();
		aes.Mode = CipherMode.CBC;
		// The zero fill is done by hand above, so the cipher itself adds nothing.
		aes.Padding = PaddingMode.None;
		aes.Key = SHA256.HashData( key );
		aes.IV = MD5.HashData( key );
		return aes;
	}

	/// <summary>
	/// Writes one JSON object with the members the callback writes.
	/// </summary>
	public static byte[] JsonObject( Action<Utf8JsonWriter> writeMembers )
	{
		using ( MemoryStream memory = new MemoryStream() )
		{
			JsonWriterOptions options = new JsonWriterOptions();
			// Plain text for the client's JSON reader: only what JSON requires is escaped.
			options.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
			using ( Utf8JsonWriter writer = new Utf8JsonWriter( memory, options ) )
			{
				writer.WriteStartObject();
				writeMembers( writer );
				writer.WriteEndObject();
			}
			return memory.ToArray();
		}
	}

	public static void WriteStringOrNull( Utf8JsonWriter writer, string name, string value )
	{
		if ( value == null )
		{
			writer.WriteNull( name );
		}
		else
		{
			writer.WriteString( name, value );
		}
	}

	public static void WriteStringArray( Utf8JsonWriter writer, string name, IEnumerable<string> values )
	{
		writer.WriteStartArray( name );
		foreach ( string value in values )
		{
			writer.WriteStringValue( value );
		}
		writer.WriteEndArray();
	}

	public static void WriteIntArray( Utf8JsonWriter writer, string name, IEnumerable<int> values )
	{
		writer.WriteStartArray( name );
		foreach ( int value in values )
		{
			writer.WriteNumberValue( value );
		}
		writer.WriteEndArray();
	}

	/// <summary>
	/// Reads a string member of a JSON object text (e.g. "productId" of a store's purchase data);
	/// null when the text is not a JSON object or has no such string member.
	/// </summary>
	public static string TryReadJsonString( string json, string member )
	{
		if ( string.IsNullOrEmpty( json ) )
		{
			return null;
		}
		try
		{
			using ( JsonDocument document = JsonDocument.Parse( json ) )
			{
				JsonElement value;
				if ( document.RootElement.ValueKind == JsonValueKind.Object
					&& document.RootElement.TryGetProperty( member, out value )
					&& value.ValueKind == JsonValueKind.String )
				{
					return value.GetString();
				}
			}
		}
		catch ( JsonException )
		{
		}
		return null;
	}

	public static byte[] Utf8( string text )
	{
		return new UTF8Encoding( false ).GetBytes( text ?? string.Empty );
	}
}
