using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Shared helpers: reading and writing data files (JSON, optionally GZip compressed and AES
/// encrypted, with a meta file beside them), save data folders, asset quality selection, small
/// maths helpers and coroutine helpers.
/// </summary>
public static class SyberioUtils
{
	/// <summary>
	/// How a data file or stream is stored. When written, the object becomes UTF-8 JSON, then is
	/// GZip compressed (Compress), then AES encrypted (Encrypt); reading undoes this in reverse.
	/// UseMeta writes a "&lt;file&gt;.meta" beside a file recording these flags and a version, so the
	/// loader knows how to read it back.
	/// </summary>
	[Flags]
	public enum IOSettings
	{
		None		= 0,
		Json		= 1 << 0,
		UseMeta		= 1 << 1,
		Compress	= 1 << 2,
		Encrypt		= 1 << 3,
	}

	/// <summary>
	/// Contents of a meta file: the settings a data file was written with and its data version.
	/// </summary>
	public class IOMeta
	{
		public IOSettings Settings;
		public Version Version;

		public IOMeta()
		{
			Settings = IOSettings.None;
			Version = new Version( 0, 0 );
		}

		public IOMeta( IOSettings settings, Version version )
		{
			Settings = settings;
			Version = ( version != null ) ? version : new Version( 0, 0 );
		}
	}

	/// <summary>
	/// Asset variants by quality; lower quality variants carry the matching suffix from
	/// AssetQualitySuffixes after their resource path.
	/// </summary>
	public enum AssetQualityLevel
	{
		High	= 0,
		Medium	= 1,
		Low		= 2,
	}

	/// <summary>
	/// Resource path suffixes, indexed by AssetQualityLevel.
	/// </summary>
	public static readonly string[] AssetQualitySuffixes = new string[] { string.Empty, "_med", "_low" };

	/// <summary>
	/// How a trigger changes a boolean flag. NoChange is first so an unset field leaves the flag
	/// alone.
	/// </summary>
	public enum BoolFlagChangeMode
	{
		NoChange,
		True,
		False,
		Toggle,
	}

	/// <summary>
	/// A two component vector that the JSON data files can hold (x, y).
	/// </summary>
	[Serializable]
	public class SerializableVector2
	{
		public float x;
		public float y;
	}

	/// <summary>
	/// Called after a file with a meta file is read, with the version recorded in the meta file;
	/// returning false rejects the loaded object.
	/// </summary>
	public delegate bool ObjectVersionDelegate<T>( Version loadedVersion, T loadedObject );

	/// <summary>
	/// Suffix of the meta file written beside a data file.
	/// </summary>
	public const string MetaFileSuffix = ".meta";

	/// <summary>
	/// Folder under persistentDataPath that holds all save data.
	/// </summary>
	public const string SaveDataFolder = "SaveData";

	private const int AesBlockBytes = 16;
	private static readonly Version DefaultFileVersion = new Version( 1, 0 );

	private static JsonReaderSettings defaultJsonReaderSettings;
	private static JsonWriterSettings defaultJsonWriterSettings;

	public static JsonReaderSettings DefaultJsonReaderSettings
	{
		get
		{
			if ( defaultJsonReaderSettings == null )
			{
				defaultJsonReaderSettings = new JsonReaderSettings();
			}
			return defaultJsonReaderSettings;
		}
	}

	public static JsonWriterSettings DefaultJsonWriterSettings
	{
		get
		{
			if ( defaultJsonWriterSettings == null )
			{
				defaultJsonWriterSettings = new JsonWriterSettings();
			}
			return defaultJsonWriterSettings;
		}
	}

	#region Paths and device

	/// <summary>
	/// Folder holding every save file of the game (player stats, save queue, scene saves).
	/// </summary>
	public static string SaveDataPath
	{
		get { return Path.Combine( Application.persistentDataPath, SaveDataFolder ); }
	}

	public static string DeviceId
	{
		get
		{
			string id = SystemInfo.deviceUniqueIdentifier;
			return ( id != null ) ? id : string.Empty;
		}
	}

	/// <summary>
	/// UTF-8 bytes of DeviceId; used to make save keys device specific.
	/// </summary>
	public static byte[] DeviceIdBytes
	{
		get { return Encoding.UTF8.GetBytes( DeviceId ); }
	}

	#endregion

	#region Arrays and streams

	/// <summary>
	/// Returns a new array holding first's items followed by second's. A null array counts as
	/// empty.
	/// </summary>
	public static T[] CombineArrays<T>( T[] first, T[] second )
	{
		int firstLength = ( first != null ) ? first.Length : 0;
		int secondLength = ( second != null ) ? second.Length : 0;
		T[] result = new T[firstLength + secondLength];
		if ( firstLength > 0 )
		{
			Array.Copy( first, 0, result, 0, firstLength );
		}
		if ( secondLength > 0 )
		{
			Array.Copy( second, 0, result, firstLength, secondLength );
		}
		return result;
	}

	/// <summary>
	/// Returns a copy of source rotated left: every byte moves (sum of shiftBytes) places towards
	/// the front, wrapping round to the end. An empty shift gives an unchanged copy.
	/// </summary>
	public static byte[] CircularShiftLeft( byte[] source, byte[] shiftBytes )
	{
		if ( source == null )
		{
			return new byte[0];
		}

		byte[] result = new byte[source.Length];
		if ( source.Length == 0 )
		{
			return result;
		}

		long shiftSum = 0;
		if ( shiftBytes != null )
		{
			foreach ( byte b in shiftBytes )
			{
				shiftSum += b;
			}
		}

		int shift = (int)( shiftSum % source.Length );
		for ( int i = 0; i < source.Length; i++ )
		{
			result[i] = source[( i + shift ) % source.Length];
		}
		return result;
	}

	public static void CopyStream( Stream input, Stream output, int bufferSize )
	{
		byte[] buffer = new byte[bufferSize > 0 ? bufferSize : 4096];
		int read;
		while ( ( read = input.Read( buffer, 0, buffer.Length ) ) > 0 )
		{
			output.Write( buffer, 0, read );
		}
	}

	private static byte[] ReadAllBytes( Stream stream )
	{
		using ( MemoryStream memory = new MemoryStream() )
		{
			CopyStream( stream, memory, 8192 );
			return memory.ToArray();
		}
	}

	#endregion

	#region Encryption and compression

	/// <summary>
	/// AES-CBC with a 256 bit key. The key is the SHA-256 of the key bytes and the IV the MD5 of
	/// them, so key material of any length can be used.
	/// </summary>
	private static Aes CreateAes( byte[] keyBytes, PaddingMode padding )
	{
		if ( keyBytes == null || keyBytes.Length == 0 )
		{
			throw new ArgumentException( "Encryption requires key bytes." );
		}

		Aes aes = Aes.Create();
		aes.Mode = CipherMode.CBC;
		aes.Padding = padding;
		aes.Key = SHA256.HashData( keyBytes );
		aes.IV = MD5.HashData( keyBytes );
		return aes;
	}

	/// <summary>
	/// Wraps source in a stream that decrypts it as it is read. Disposing the returned stream
	/// also closes source.
	/// </summary>
	public static Stream GetDecryptedReadStream( Stream source, byte[] key, PaddingMode padding )
	{
		Aes aes = CreateAes( key, padding );
		ICryptoTransform decryptor = aes.CreateDecryptor();
		aes.Dispose();
		return new CryptoStream( source, decryptor, CryptoStreamMode.Read );
	}

	private static byte[] Encrypt( byte[] data, byte[] key, PaddingMode padding )
	{
		if ( padding == PaddingMode.Zeros || padding == PaddingMode.None )
		{
			// Zero and no padding need whole blocks; the data is filled up with zero bytes.
			int remainder = data.Length % AesBlockBytes;
			if ( remainder != 0 || data.Length == 0 )
			{
				byte[] padded = new byte[data.Length + ( AesBlockBytes - remainder )];
				Array.Copy( data, padded, data.Length );
				data = padded;
			}
		}

		using ( Aes aes = CreateAes( key, padding ) )
		using ( ICryptoTransform encryptor = aes.CreateEncryptor() )
		{
			return encryptor.TransformFinalBlock( data, 0, data.Length );
		}
	}

	private static byte[] Decrypt( byte[] data, byte[] key, PaddingMode padding )
	{
		using ( Aes aes = CreateAes( key, padding ) )
		using ( ICryptoTransform decryptor = aes.CreateDecryptor() )
		{
			return decryptor.TransformFinalBlock( data, 0, data.Length );
		}
	}

	private static byte[] Compress( byte[] data )
	{
		using ( MemoryStream memory = new MemoryStream() )
		{
			using ( GZipStream gzip = new GZipStream( memory, CompressionMode.Compress, true ) )
			{
				gzip.Write( data, 0, data.Length );
			}
			return memory.ToArray();
		}
	}

	private static byte[] Decompress( byte[] data )
	{
		using ( MemoryStream memory = new MemoryStream( data ) )
		using ( GZipStream gzip = new GZipStream( memory, CompressionMode.Decompress ) )
		{
			return ReadAllBytes( gzip );
		}
	}

	/// <summary>
	/// Applies the storage steps of settings to an already serialised buffer: compression, then
	/// encryption.
	/// </summary>
	private static byte[] EncodeBuffer( byte[] serialized, IOSettings settings, byte[] key, PaddingMode padding )
	{
		byte[] data = serialized;
		if ( ( settings & IOSettings.Compress ) == IOSettings.Compress )
		{
			data = Compress( data );
		}
		if ( ( settings & IOSettings.Encrypt ) == IOSettings.Encrypt )
		{
			data = Encrypt( data, key, padding );
		}
		return data;
	}

	/// <summary>
	/// Undoes EncodeBuffer: decryption, then decompression.
	/// </summary>
	private static byte[] DecodeBuffer( byte[] stored, IOSettings settings, byte[] key, PaddingMode padding )
	{
		byte[] data = stored;
		if ( ( settings & IOSettings.Encrypt ) == IOSettings.Encrypt )
		{
			data = Decrypt( data, key, padding );
			// Zero padding is not removed by the decryptor. Plain text never ends in NUL bytes, so
			// they are cut off here; GZip data (which may end in zeros) stops at its own end.
			if ( padding == PaddingMode.Zeros && ( settings & IOSettings.Compress ) != IOSettings.Compress )
			{
				data = TrimTrailingZeros( data );
			}
		}
		if ( ( settings & IOSettings.Compress ) == IOSettings.Compress )
		{
			data = Decompress( data );
		}
		return data;
	}

	private static byte[] TrimTrailingZeros( byte[] data )
	{
		int length = data.Length;
		while ( length > 0 && data[length - 1] == 0 )
		{
			length--;
		}
		if ( length == data.Length )
		{
			return data;
		}
		byte[] trimmed = new byte[length];
		Array.Copy( data, trimmed, length );
		return trimmed;
	}

	#endregion

	#region Serialisation

	private static void RequireJson( IOSettings settings )
	{
		if ( ( settings & IOSettings.Json ) != IOSettings.Json )
		{
			throw new NotSupportedException( "Only the Json format is supported for data files (settings: " + settings + ")." );
		}
	}

	/// <summary>
	/// Serialises obj in the format settings names (JSON), without compression or encryption;
	/// SaveBufferToFile applies those when the buffer is written.
	/// </summary>
	public static byte[] SerializeObjectToBuffer<T>( T obj, IOSettings settings )
	{
		RequireJson( settings );
		string json = JsonWriter.Serialize( obj );
		return new UTF8Encoding( false ).GetBytes( json );
	}

	private static T DeserializeObjectFromBuffer<T>( byte[] serialized, IOSettings settings )
	{
		RequireJson( settings );
		string json;
		using ( MemoryStream memory = new MemoryStream( serialized ) )
		using ( StreamReader reader = new StreamReader( memory, Encoding.UTF8, true ) )
		{
			json = reader.ReadToEnd();
		}
		json = json.TrimEnd( '\0' );
		if ( json.Trim().Length == 0 )
		{
			throw new InvalidDataException( "No data to deserialise." );
		}
		return JsonReader.Deserialize<T>( json );
	}

	/// <summary>
	/// Writes obj to stream fully encoded (JSON, then compression and encryption as settings
	/// say). The stream is left open.
	/// </summary>
	public static void SerializeObjectToStream<T>( T obj, Stream stream, IOSettings settings, byte[] key = null, PaddingMode padding = PaddingMode.PKCS7 )
	{
		byte[] data = EncodeBuffer( SerializeObjectToBuffer<T>( obj, settings ), settings, key, padding );
		stream.Write( data, 0, data.Length );
		stream.Flush();
	}

	/// <summary>
	/// Reads the rest of stream and decodes it as settings say (decryption with key and padding,
	/// decompression, JSON).
	/// </summary>
	public static T DeserializeObjectFromStream<T>( Stream stream, IOSettings settings, byte[] key = null, PaddingMode padding = PaddingMode.PKCS7 )
	{
		byte[] stored = ReadAllBytes( stream );
		return DeserializeObjectFromBuffer<T>( DecodeBuffer( stored, settings, key, padding ), settings );
	}

	#endregion

	#region Files with meta files

	private static string MetaPath( string path )
	{
		return path + MetaFileSuffix;
	}

	private static void EnsureDirectoryFor( string path )
	{
		string directory = Path.GetDirectoryName( path );
		if ( !string.IsNullOrEmpty( directory ) && !Directory.Exists( directory ) )
		{
			Directory.CreateDirectory( directory );
		}
	}

	/// <summary>
	/// Writes bytes to a temporary file first and then moves it over path, so a reader never
	/// sees a half written file.
	/// </summary>
	private static void WriteFileReplacing( string path, byte[] data )
	{
		EnsureDirectoryFor( path );
		string tempPath = path + ".tmp";
		File.WriteAllBytes( tempPath, data );
		File.Move( tempPath, path, true );
	}

	/// <summary>
	/// Writes "&lt;path&gt;.meta" recording settings and version, e.g. {"Settings":7,"Version":"1.7"}.
	/// </summary>
	public static bool SaveMetaForFile( string path, IOSettings settings, Version version )
	{
		try
		{
			Version v = ( version != null ) ? version : DefaultFileVersion;
			string text = string.Format( CultureInfo.InvariantCulture, "{{\"Settings\":{0},\"Version\":\"{1}\"}}", (int)settings, v );
			WriteFileReplacing( MetaPath( path ), new UTF8Encoding( false ).GetBytes( text ) );
			return true;
		}
		catch ( Exception e )
		{
			Debug.LogWarning( "Failed to save meta file for " + path + ": " + e.Message );
			return false;
		}
	}

	/// <summary>
	/// Reads the meta file beside path; null when it is missing or unreadable.
	/// </summary>
	public static IOMeta LoadMetaForFile( string path )
	{
		string metaPath = MetaPath( path );
		if ( !File.Exists( metaPath ) )
		{
			return null;
		}

		try
		{
			string text = File.ReadAllText( metaPath );
			Match settingsMatch = Regex.Match( text, "\"Settings\"\\s*:\\s*(-?\\d+)" );
			Match versionMatch = Regex.Match( text, "\"Version\"\\s*:\\s*\"([^\"]*)\"" );
			if ( !settingsMatch.Success || !versionMatch.Success )
			{
				return null;
			}

			IOSettings settings = (IOSettings)int.Parse( settingsMatch.Groups[1].Value, CultureInfo.InvariantCulture );
			Version version;
			if ( !Version.TryParse( versionMatch.Groups[1].Value, out version ) )
			{
				return null;
			}
			return new IOMeta( settings, version );
		}
		catch ( Exception e )
		{
			Debug.LogWarning( "Failed to read meta file " + metaPath + ": " + e.Message );
			return null;
		}
	}

	/// <summary>
	/// Writes an already serialised buffer (see SerializeObjectToBuffer) to path, compressed and
	/// encrypted with key (PKCS7 padding) as settings say, and with a meta file when UseMeta is
	/// set. Safe to call from a worker thread.
	/// </summary>
	public static bool SaveBufferToFile( byte[] buffer, string path, IOSettings settings, byte[] key, Version version )
	{
		if ( buffer == null || string.IsNullOrEmpty( path ) )
		{
			return false;
		}

		try
		{
			byte[] data = EncodeBuffer( buffer, settings, key, PaddingMode.PKCS7 );
			WriteFileReplacing( path, data );
		}
		catch ( Exception e )
		{
			Debug.LogWarning( "Failed to save " + path + ": " + e.Message );
			return false;
		}

		if ( ( settings & IOSettings.UseMeta ) == IOSettings.UseMeta )
		{
			return SaveMetaForFile( path, settings, version );
		}
		return true;
	}

	public static bool SaveObjectToFile<T>( T obj, string path, IOSettings settings, byte[] key = null, Version version = null )
	{
		byte[] buffer;
		try
		{
			buffer = SerializeObjectToBuffer<T>( obj, settings );
		}
		catch ( Exception e )
		{
			Debug.LogWarning( "Failed to serialise " + typeof( T ).Name + " for " + path + ": " + e.Message );
			return false;
		}
		return SaveBufferToFile( buffer, path, settings, key, version );
	}

	/// <summary>
	/// Loads an object from a file written with a meta file, reading it the way the meta file
	/// records. Returns default(T) and sets ex when the file, its meta file or its data cannot be
	/// read.
	/// </summary>
	public static T LoadObjectFromFileWithMetaFile<T>( string path, out Exception ex, byte[] key = null, PaddingMode padding = PaddingMode.PKCS7 )
	{
		IOMeta meta;
		return LoadObjectFromFileWithMetaFile<T>( path, out ex, out meta, meta2 => key, padding );
	}

	/// <summary>
	/// As LoadObjectFromFileWithMetaFile, with the key chosen from the loaded meta file (so a
	/// caller can pick the key by the file's version) and the meta file handed back.
	/// </summary>
	public static T LoadObjectFromFileWithMetaFile<T>( string path, out Exception ex, out IOMeta meta, Func<IOMeta, byte[]> keyForMeta, PaddingMode padding = PaddingMode.PKCS7 )
	{
		ex = null;
		meta = null;
		try
		{
			if ( !File.Exists( path ) )
			{
				throw new FileNotFoundException( "No file to load.", path );
			}

			meta = LoadMetaForFile( path );
			if ( meta == null )
			{
				throw new InvalidDataException( "Missing or unreadable meta file for " + path );
			}

			byte[] key = ( keyForMeta != null ) ? keyForMeta( meta ) : null;
			using ( FileStream stream = File.OpenRead( path ) )
			{
				return DeserializeObjectFromStream<T>( stream, meta.Settings, key, padding );
			}
		}
		catch ( Exception e )
		{
			ex = e;
			return default( T );
		}
	}

	/// <summary>
	/// Copies a data file and, when present, its meta file.
	/// </summary>
	public static bool CopyFileAndMeta( string sourcePath, string destinationPath, bool overwrite )
	{
		try
		{
			if ( !File.Exists( sourcePath ) )
			{
				return false;
			}

			EnsureDirectoryFor( destinationPath );
			File.Copy( sourcePath, destinationPath, overwrite );

			string sourceMeta = MetaPath( sourcePath );
			if ( File.Exists( sourceMeta ) )
			{
				File.Copy( sourceMeta, MetaPath( destinationPath ), overwrite );
			}
			return true;
		}
		catch ( Exception e )
		{
			Debug.LogWarning( "Failed to copy " + sourcePath + " to " + destinationPath + ": " + e.Message );
			return false;
		}
	}

	/// <summary>
	/// Copies a folder and everything below it. fileFilter, when given, picks which files are
	/// copied. Returns false when the source is missing or a copy fails.
	/// </summary>
	public static bool CopyDirectory( string sourcePath, string destinationPath, bool overwrite, Predicate<string> fileFilter )
	{
		try
		{
			if ( !Directory.Exists( sourcePath ) )
			{
				return false;
			}

			if ( !Directory.Exists( destinationPath ) )
			{
				Directory.CreateDirectory( destinationPath );
			}

			foreach ( string file in Directory.GetFiles( sourcePath ) )
			{
				if ( fileFilter != null && !fileFilter( file ) )
				{
					continue;
				}
				string target = Path.Combine( destinationPath, Path.GetFileName( file ) );
				if ( !overwrite && File.Exists( target ) )
				{
					continue;
				}
				File.Copy( file, target, true );
			}

			foreach ( string directory in Directory.GetDirectories( sourcePath ) )
			{
				if ( !CopyDirectory( directory, Path.Combine( destinationPath, Path.GetFileName( directory ) ), overwrite, fileFilter ) )
				{
					return false;
				}
			}
			return true;
		}
		catch ( Exception e )
		{
			Debug.LogWarning( "Failed to copy folder " + sourcePath + " to " + destinationPath + ": " + e.Message );
			return false;
		}
	}

	/// <summary>
	/// Removes the whole save data folder. Returns true when no save data remains.
	/// </summary>
	public static bool DeleteSaveData()
	{
		string path = SaveDataPath;
		try
		{
			if ( Directory.Exists( path ) )
			{
				Directory.Delete( path, true );
			}
			return true;
		}
		catch ( Exception e )
		{
			Debug.LogWarning( "Failed to delete save data at " + path + ": " + e.Message );
			return false;
		}
	}

	/// <summary>
	/// Extracts a zip held as a TextAsset in Resources into the save data folder. With encrypt
	/// set, every extracted data file whose meta file says it is not encrypted is encrypted with
	/// key (PKCS7) and its meta file updated, so default saves become this device's saves.
	/// </summary>
	public static bool UnzipSaveDataFromPathInResources( string resourcePath, byte[] key, bool encrypt )
	{
		TextAsset zipAsset = Resources.Load( resourcePath, typeof( TextAsset ) ) as TextAsset;
		if ( zipAsset == null || zipAsset.bytes == null || zipAsset.bytes.Length == 0 )
		{
			Debug.LogWarning( "No save data zip found in resources at " + resourcePath );
			return false;
		}

		string savePath = SaveDataPath;
		string fullSavePath = Path.GetFullPath( savePath ).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ) + Path.DirectorySeparatorChar;
		List<string> extracted = new List<string>();
		try
		{
			Directory.CreateDirectory( savePath );
			using ( MemoryStream zipStream = new MemoryStream( zipAsset.bytes ) )
			using ( Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read( zipStream ) )
			{
				foreach ( Ionic.Zip.ZipEntry entry in zip )
				{
					string target = Path.GetFullPath( Path.Combine( savePath, entry.FileName ) );
					if ( !target.StartsWith( fullSavePath, StringComparison.Ordinal ) )
					{
						Debug.LogWarning( "Skipping save data entry outside the save folder: " + entry.FileName );
						continue;
					}
					entry.Extract( savePath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently );
					if ( !entry.IsDirectory )
					{
						extracted.Add( target );
					}
				}
			}

			if ( encrypt && key != null && key.Length > 0 )
			{
				foreach ( string file in extracted )
				{
					if ( file.EndsWith( MetaFileSuffix, StringComparison.Ordinal ) )
					{
						continue;
					}
					IOMeta meta = LoadMetaForFile( file );
					if ( meta == null || ( meta.Settings & IOSettings.Encrypt ) == IOSettings.Encrypt )
					{
						continue;
					}
					byte[] data = Encrypt( File.ReadAllBytes( file ), key, PaddingMode.PKCS7 );
					WriteFileReplacing( file, data );
					if ( !SaveMetaForFile( file, meta.Settings | IOSettings.Encrypt, meta.Version ) )
					{
						return false;
					}
				}
			}
			return true;
		}
		catch ( Exception e )
		{
			Debug.LogWarning( "Failed to unzip save data from " + resourcePath + ": " + e.Message );
			return false;
		}
	}

	#endregion

	#region Asset quality

	/// <summary>
	/// Mobile devices pick by memory and screen density; desktop and editor runs (or a
	/// workstation GPU, or no platform settings) use the game's TestAssetQualityLevel.
	/// </summary>
	public static AssetQualityLevel DetermineIdealQualityLevel()
	{
		if ( Application.isMobilePlatform && PlatformQualitySettings.InstanceExists )
		{
			PlatformQualitySettings platform = PlatformQualitySettings.Instance;
			if ( platform.GPU != PlatformQualitySettings.GPUType.Workstation )
			{
				if ( platform.Memory >= 1024 || platform.IsRetinaHint )
				{
					return AssetQualityLevel.High;
				}
				if ( platform.Memory >= 512 )
				{
					return AssetQualityLevel.Medium;
				}
				return AssetQualityLevel.Low;
			}
		}

		if ( SyberioGame.InstanceExists )
		{
			return SyberioGame.Instance.TestAssetQualityLevel;
		}
		return AssetQualityLevel.High;
	}

	/// <summary>
	/// Resource path of the variant of path for the ideal quality level. With checkExists, a
	/// variant is only used when Resources has it; with fallbackToHigherQuality, missing variants
	/// fall back level by level towards High (the plain path).
	/// </summary>
	public static string GetAssetPathForIdealQuality( string path, bool checkExists = true, bool fallbackToHigherQuality = true )
	{
		if ( string.IsNullOrEmpty( path ) )
		{
			return path;
		}

		int level = (int)DetermineIdealQualityLevel();
		while ( level > (int)AssetQualityLevel.High )
		{
			string candidate = path + AssetQualitySuffixes[level];
			if ( !checkExists || Resources.Load( candidate ) != null )
			{
				return candidate;
			}
			if ( !fallbackToHigherQuality )
			{
				break;
			}
			level--;
		}
		return path;
	}

	#endregion

	#region Maths

	public static bool Approximately( float a, float b, float tolerance )
	{
		return Mathf.Abs( a - b ) <= tolerance;
	}

	/// <summary>
	/// Maps value from the range a..b onto outA..outB, clamped to the ends. a may be above b.
	/// </summary>
	public static float LerpAB( float value, float a, float b, float outA, float outB )
	{
		if ( a == b )
		{
			return ( value < a ) ? outA : outB;
		}
		float t = Mathf.Clamp01( ( value - a ) / ( b - a ) );
		return outA + ( outB - outA ) * t;
	}

	/// <summary>
	/// Maps value from min..max onto outMin..outMax, clamped; e.g. (0.625, 0.25, 1, 0, 1) gives 0.5.
	/// </summary>
	public static float LerpMinMax( float value, float min, float max, float outMin, float outMax )
	{
		return LerpAB( value, min, max, outMin, outMax );
	}

	/// <summary>
	/// A falling ramp: 1 at 0, easing down to 0 at 1 (and beyond), symmetric for negative values.
	/// </summary>
	public static float RampCurveInterpolate( float t )
	{
		float x = Mathf.Clamp01( Mathf.Abs( t ) );
		return 1.0f - x * x * ( 3.0f - 2.0f * x );
	}

	/// <summary>
	/// Grey of the colour by perceived luminance, alpha kept.
	/// </summary>
	public static Color CalculateGreyscale( Color colour )
	{
		float grey = colour.r * 0.299f + colour.g * 0.587f + colour.b * 0.114f;
		return new Color( grey, grey, grey, colour.a );
	}

	public static bool SetBool( bool current, BoolFlagChangeMode mode )
	{
		switch ( mode )
		{
			case BoolFlagChangeMode.True:
				return true;
			case BoolFlagChangeMode.False:
				return false;
			case BoolFlagChangeMode.Toggle:
				return !current;
			default:
				return current;
		}
	}

	#endregion

	#region Text

	private static readonly int[] romanValues = new int[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
	private static readonly string[] romanNumerals = new string[] { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

	/// <summary>
	/// Roman numeral of number, e.g. 4 gives "IV"; zero or less gives an empty string.
	/// </summary>
	public static string ToRoman( int number )
	{
		StringBuilder result = new StringBuilder();
		int remaining = number;
		for ( int i = 0; i < romanValues.Length && remaining > 0; i++ )
		{
			while ( remaining >= romanValues[i] )
			{
				result.Append( romanNumerals[i] );
				remaining -= romanValues[i];
			}
		}
		return result.ToString();
	}

	/// <summary>
	/// Formats seconds as "m:ss", or "h:mm:ss" from an hour up; with showHundredths the
	/// hundredths follow, e.g. "1:05.25". Negative times show as 0.
	/// </summary>
	public static string FormatTimeToLegibleString( float seconds, bool showHundredths )
	{
		if ( seconds < 0f || float.IsNaN( seconds ) )
		{
			seconds = 0f;
		}

		int totalHundredths = (int)( seconds * 100.0 );
		int hundredths = totalHundredths % 100;
		int totalSeconds = totalHundredths / 100;
		int secs = totalSeconds % 60;
		int totalMinutes = totalSeconds / 60;
		int minutes = totalMinutes % 60;
		int hours = totalMinutes / 60;

		string result = ( hours > 0 )
			? string.Format( CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", hours, minutes, secs )
			: string.Format( CultureInfo.InvariantCulture, "{0}:{1:00}", minutes, secs );
		if ( showHundredths )
		{
			result += string.Format( CultureInfo.InvariantCulture, ".{0:00}", hundredths );
		}
		return result;
	}

	#endregion

	#region Objects, meshes, platform

	/// <summary>
	/// Sets the layer of root and of every object below it.
	/// </summary>
	public static void SetLayerRecursively( GameObject root, int layer, bool includeInactive )
	{
		if ( root == null )
		{
			return;
		}
		foreach ( Transform t in root.GetComponentsInChildren<Transform>( includeInactive ) )
		{
			t.gameObject.layer = layer;
		}
	}

	/// <summary>
	/// Builds a flat grid mesh of widthSegments x heightSegments quads in the XY plane, width by
	/// height, its first vertex at offset. Vertices run row by row along x (stride
	/// widthSegments + 1); every vertex starts black and opaque.
	/// </summary>
	public static void BuildQuadMesh( MeshFilter meshFilter, int widthSegments, int heightSegments, float width, float height, Vector3 offset )
	{
		if ( meshFilter == null )
		{
			return;
		}

		widthSegments = Mathf.Max( 1, widthSegments );
		heightSegments = Mathf.Max( 1, heightSegments );
		int columns = widthSegments + 1;
		int rows = heightSegments + 1;

		Vector3[] vertices = new Vector3[columns * rows];
		Vector2[] uvs = new Vector2[vertices.Length];
		Color[] colours = new Color[vertices.Length];
		int[] triangles = new int[widthSegments * heightSegments * 6];

		for ( int j = 0; j < rows; j++ )
		{
			float v = (float)j / heightSegments;
			for ( int i = 0; i < columns; i++ )
			{
				float u = (float)i / widthSegments;
				int index = j * columns + i;
				vertices[index] = offset + new Vector3( u * width, v * height, 0.0f );
				uvs[index] = new Vector2( u, v );
				colours[index] = new Color( 0.0f, 0.0f, 0.0f, 1.0f );
			}
		}

		int t = 0;
		for ( int j = 0; j < heightSegments; j++ )
		{
			for ( int i = 0; i < widthSegments; i++ )
			{
				int bottomLeft = j * columns + i;
				int bottomRight = bottomLeft + 1;
				int topLeft = bottomLeft + columns;
				int topRight = topLeft + 1;
				triangles[t++] = bottomLeft;
				triangles[t++] = topLeft;
				triangles[t++] = topRight;
				triangles[t++] = bottomLeft;
				triangles[t++] = topRight;
				triangles[t++] = bottomRight;
			}
		}

		Mesh mesh = new Mesh();
		mesh.name = "QuadMesh";
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.colors = colours;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
		meshFilter.mesh = mesh;
	}

	/// <summary>
	/// Loads a file below StreamingAssets through WWW and waits (up to 10 seconds) until it has
	/// arrived. Paths that already are URLs are used as they are.
	/// </summary>
	public static WWW LoadStreamingAssetsFileWWW( string path )
	{
		string url = path;
		if ( !path.Contains( "://" ) )
		{
			string fullPath = Path.Combine( Application.streamingAssetsPath, path );
			url = "file://" + fullPath.Replace( '\\', '/' );
		}

		WWW www = new WWW( url );
		System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
		while ( !www.isDone && watch.Elapsed.TotalSeconds < 10.0 )
		{
			System.Threading.Thread.Sleep( 1 );
		}
		return www;
	}

	/// <summary>
	/// Opens url in the system browser; false when there is no url to open.
	/// </summary>
	public static bool OpenBrowserWindow( string url )
	{
		if ( string.IsNullOrEmpty( url ) )
		{
			return false;
		}
		Application.OpenURL( url );
		return true;
	}

	#endregion

	#region Coroutines

	/// <summary>
	/// Waits the given real seconds, unaffected by Time.timeScale (so it also runs while paused).
	/// </summary>
	public static IEnumerator WaitForRealtimeSeconds( float seconds )
	{
		float end = Time.realtimeSinceStartup + seconds;
		while ( Time.realtimeSinceStartup < end )
		{
			yield return null;
		}
	}

	/// <summary>
	/// Waits until the application has gone to the background (or lost focus) and come back
	/// after this started, e.g. after an external browser was shown, then calls onRegained.
	/// </summary>
	public static IEnumerator WaitForRegainFocus( Action onRegained )
	{
		float start = Time.realtimeSinceStartup;
		while ( SyberioGame.LastApplicationUnpauseTime <= start
			&& SyberioGame.LastApplicationGainedFocusTime <= start )
		{
			yield return null;
		}
		if ( onRegained != null )
		{
			onRegained();
		}
	}

	#endregion
}
