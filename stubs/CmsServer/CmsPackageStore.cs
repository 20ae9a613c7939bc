// Stand-in for the game's content server: the packages it offers, read from a folder (zip files, or folders zipped on the fly).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

/// <summary>
/// One package as the server offers it: the members of the client's package list entry and the
/// zip bytes it downloads.
/// </summary>
public sealed class CmsPackage
{
	/// <summary>
	/// Package name: the client unpacks it into its data folder under this name (e.g. "Settings",
	/// "Store", "Localization", "Credits").
	/// </summary>
	public string Name;
	public Version Version;
	public Version MinAppVersion;
	/// <summary>
	/// Id of this build of the package, sent back by the client as "packageVersionId":
	/// name, version and the first hex digits of the SHA-256 of the package's content.
	/// </summary>
	public string PackageVersionId;
	/// <summary>
	/// SHA-256 (hex) of the package's content: the files' relative paths and bytes for a folder,
	/// the file's bytes for a zip file.
	/// </summary>
	public string ContentHash;
	public string SourcePath;
	public byte[] ZipBytes;
}

/// <summary>
/// Reads the packages folder. Each package is either a folder "&lt;Name&gt;/" (its files, zipped
/// when the package list is asked for, paths relative to that folder) or a zip file
/// "&lt;Name&gt;.zip". An optional "&lt;Name&gt;.json" beside it gives
/// {"Version": "1.0.1", "MinAppVersion": "0.0.0"} (comments allowed); without it the version is
/// 1.0.0 and any app version may use it. The client downloads a package whose version differs
/// from the one it has cached (the app's built-in Resources/CMS/packageList counts as cached).
/// The folder is read again for every package list, so packages may be added or changed while
/// the server runs; built zips are kept until their content changes or
/// the client asks to skip the server cache.
/// </summary>
internal sealed class CmsPackageStore
{
	public static readonly Version DefaultVersion = new Version( 1, 0, 0 );
	public static readonly Version DefaultMinAppVersion = new Version( 0, 0, 0 );

	// Fixed entry time, so the same files always make the same zip.
	private static readonly DateTimeOffset EntryTime = new DateTimeOffset( 2000, 1, 1, 0, 0, 0, TimeSpan.Zero );

	private readonly string folder;
	private readonly Action<string> log;
	private readonly object sync = new object();
	private readonly Dictionary<string, byte[]> zipCache = new Dictionary<string, byte[]>( StringComparer.Ordinal );
	private readonly Dictionary<string, CmsPackage> byVersionId = new Dictionary<string, CmsPackage>( StringComparer.Ordinal );

	public CmsPackageStore( string folder, Action<string> log )
	{
		this.folder = folder;
		this.log = log ?? ( s => { } );
	}

	public string Folder
	{
		get { return folder; }
	}

	/// <summary>
	/// Reads the folder and returns the packages it holds now, sorted by name.
	/// </summary>
	public List<CmsPackage> Scan( bool skipCache )
	{
		lock ( sync )
		{
			if ( skipCache )
			{
				zipCache.Clear();
			}
			List<CmsPackage> packages = new List<CmsPackage>();
			if ( string.IsNullOrEmpty( folder ) || !Directory.Exists( folder ) )
			{
				return packages;
			}

			SortedSet<string> names = new SortedSet<string>( StringComparer.Ordinal );
			foreach ( string directory in Directory.GetDirectories( folder ) )
			{
				names.Add( Path.GetFileName( directory ) );
			}
			foreach ( string zip in Directory.GetFiles( folder, "*.zip" ) )
			{
				names.Add( Path.GetFileNameWithoutExtension( zip ) );
			}

			foreach ( string name in names )
			{
				if ( name.Length == 0 || name.StartsWith( "." ) )
				{
					continue;
				}
				try
				{
					CmsPackage package = Read( name );
					if ( package != null )
					{
						packages.Add( package );
						byVersionId[package.PackageVersionId] = package;
					}
				}
				catch ( Exception e )
				{
					log( "Skipping package " + name + ": " + e.Message );
				}
			}
			return packages;
		}
	}

	/// <summary>
	/// The package build with this id, from the last scans (the folder is read again when the id
	/// is not known yet).
	/// </summary>
	public CmsPackage Find( string packageVersionId )
	{
		if ( string.IsNullOrEmpty( packageVersionId ) )
		{
			return null;
		}
		lock ( sync )
		{
			CmsPackage package;
			if ( byVersionId.TryGetValue( packageVersionId, out package ) )
			{
				return package;
			}
		}
		Scan( false );
		lock ( sync )
		{
			CmsPackage package;
			return byVersionId.TryGetValue( packageVersionId, out package ) ? package : null;
		}
	}

	private CmsPackage Read( string name )
	{
		string directory = Path.Combine( folder, name );
		string zipFile = Path.Combine( folder, name + ".zip" );
		CmsPackage package = new CmsPackage();
		package.Name = name;
		package.Version = DefaultVersion;
		package.MinAppVersion = DefaultMinAppVersion;
		ReadMetadata( Path.Combine( folder, name + ".json" ), package );

		if ( Directory.Exists( directory ) )
		{
			if ( File.Exists( zipFile ) )
			{
				log( "Package " + name + " is both a folder and a zip file; serving the folder." );
			}
			package.SourcePath = directory;
			List<KeyValuePair<string, string>> files = ListFiles( directory );
			package.ContentHash = HashFiles( files );
			package.ZipBytes = GetOrBuildZip( package.ContentHash, files );
		}
		else
		{
			package.SourcePath = zipFile;
			byte[] bytes = File.ReadAllBytes( zipFile );
			package.ContentHash = Convert.ToHexStringLower( SHA256.HashData( bytes ) );
			package.ZipBytes = bytes;
		}
		package.PackageVersionId = name + "-" + package.Version + "-" + package.ContentHash.Substring( 0, 12 );
		return package;
	}

	private void ReadMetadata( string path, CmsPackage package )
	{
		if ( !File.Exists( path ) )
		{
			return;
		}
		JsonDocumentOptions options = new JsonDocumentOptions();
		options.CommentHandling = JsonCommentHandling.Skip;
		options.AllowTrailingCommas = true;
		using ( JsonDocument document = JsonDocument.Parse( File.ReadAllText( path ), options ) )
		{
			JsonElement root = document.RootElement;
			JsonElement value;
			if ( root.TryGetProperty( "Version", out value ) )
			{
				package.Version = Version.Parse( value.GetString() );
			}
			if ( root.TryGetProperty( "MinAppVersion", out value ) )
			{
				package.MinAppVersion = Version.Parse( value.GetString() );
			}
		}
	}

	/// <summary>
	/// The files under a package folder as (relative path with '/', full path), sorted by path.
	/// </summary>
	private static List<KeyValuePair<string, string>> ListFiles( string directory )
	{
		List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
		foreach ( string file in Directory.GetFiles( directory, "*", SearchOption.AllDirectories ) )
		{
			string relative = Path.GetRelativePath( directory, file ).Replace( Path.DirectorySeparatorChar, '/' );
			files.Add( new KeyValuePair<string, string>( relative, file ) );
		}
		files.Sort( ( a, b ) => string.CompareOrdinal( a.Key, b.Key ) );
		return files;
	}

	private static string HashFiles( List<KeyValuePair<string, string>> files )
	{
		using ( IncrementalHash hash = IncrementalHash.CreateHash( HashAlgorithmName.SHA256 ) )
		{
			foreach ( KeyValuePair<string, string> file in files )
			{
				byte[] path = Encoding.UTF8.GetBytes( file.Key );
				byte[] data = File.ReadAllBytes( file.Value );
				hash.AppendData( BitConverter.GetBytes( path.Length ) );
				hash.AppendData( path );
				hash.AppendData( BitConverter.GetBytes( (long)data.Length ) );
				hash.AppendData( data );
			}
			return Convert.ToHexStringLower( hash.GetHashAndReset() );
		}
	}

	private byte[] GetOrBuildZip( string contentHash, List<KeyValuePair<string, string>> files )
	{
		byte[] zip;
		if ( zipCache.TryGetValue( contentHash, out zip ) )
		{
			return zip;
		}
		using ( MemoryStream memory = new MemoryStream() )
		{
			using ( ZipArchive archive = new ZipArchive( memory, ZipArchiveMode.Create, true ) )
			{
				foreach ( KeyValuePair<string, string> file in files )
				{
					ZipArchiveEntry entry = archive.CreateEntry( file.Key, CompressionLevel.Optimal );
					entry.LastWriteTime = EntryTime;
					using ( Stream output = entry.Open() )
					{
						byte[] data = File.ReadAllBytes( file.Value );
						output.Write( data, 0, data.Length );
					}
				}
			}
			zip = memory.ToArray();
		}
		zipCache[contentHash] = zip;
		return zip;
	}
}
