// Stand-in for the game's content server: the HTTP server answering the content client's POST actions on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

/// <summary>
/// One request the server received: its action and text fields (files are left out).
/// </summary>
public sealed class CmsRequest
{
	public DateTime Time;
	public string Action;
	public Dictionary<string, string> Fields;
	public int StatusCode;
}

/// <summary>
/// A hack report ("rH"): which install reported itself as hacked.
/// </summary>
public sealed class CmsHackReport
{
	public DateTime Time;
	public string DeviceUniqueId;
	public string ProductId;
	public string AppVersion;
}

/// <summary>
/// A file the client submitted ("sF") and where the server stored it.
/// </summary>
public sealed class CmsUploadedFile
{
	public DateTime Time;
	public string DeviceUniqueId;
	public string FileName;
	public string StoredPath;
	public int Size;
}

/// <summary>
/// Offers a device has earned and not yet fetched with consumeOffers.
/// </summary>
public sealed class CmsEarnedOffers
{
	public List<string> Bundles = new List<string>();
	public List<int> CurrencyIds = new List<int>();
	public List<int> CurrencyAmounts = new List<int>();

	public bool IsEmpty
	{
		get { return Bundles.Count == 0 && CurrencyIds.Count == 0; }
	}
}

/// <summary>
/// The content server. Start it on a port of 127.0.0.1 (0 picks a free one) with the packages
/// folder and the key it shares with the client (the client's DownloadBuffer1 followed by
/// DownloadBuffer2), point the client's ServerAddress at <see cref="BaseAddress"/>, and stop it
/// when done. It answers POSTs to "&lt;address&gt;api/" by their "action" field:
/// hS handshake, fPL package list, fP package download, sF file submit, vSKR/vGPS/vAPT receipt
/// validation, rH hack report, gEO earned offers, uPP push permissions, uPIU install user; and a
/// GET of "&lt;address&gt;offers/" shows a device's pending offers. Its answers to receipts and
/// offers come only from what a caller told it (AcceptReceipt, AddEarned...): by default no
/// receipt is valid and no offer earned.
/// </summary>
public class CmsServer : IDisposable
{
	private readonly CmsPackageStore packages;
	private readonly byte[] key;
	private readonly object sync = new object();
	private readonly List<CmsRequest> requests = new List<CmsRequest>();
	private readonly List<CmsHackReport> hackReports = new List<CmsHackReport>();
	private readonly List<CmsUploadedFile> uploadedFiles = new List<CmsUploadedFile>();
	private readonly HashSet<string> hackedDevices = new HashSet<string>( StringComparer.Ordinal );
	private readonly HashSet<string> resetHackedDevices = new HashSet<string>( StringComparer.Ordinal );
	private readonly Dictionary<string, AcceptedReceipt> acceptedReceipts = new Dictionary<string, AcceptedReceipt>( StringComparer.Ordinal );
	private readonly Dictionary<string, CmsEarnedOffers> earnedOffers = new Dictionary<string, CmsEarnedOffers>( StringComparer.Ordinal );
	private HttpListener listener;
	private Thread acceptThread;
	private int port;
	private string dataFolder;
	private bool ownsDataFolder;

	/// <summary>
	/// Device id under which offers for any device are kept: the first device to fetch them
	/// with consumeOffers gets them.
	/// </summary>
	public const string AnyDevice = "*";

	private sealed class AcceptedReceipt
	{
		public string Signature;
		public string ProductId;
		public string OrderId;
		public int TimesValidated;
	}

	/// <param name="packagesFolder">Folder of packages (see CmsPackageStore: "Name/" folders and "Name.zip" files with optional "Name.json").</param>
	/// <param name="key">The shared key bytes: the client's DownloadBuffer1 followed by its DownloadBuffer2.</param>
	/// <param name="port">Port on 127.0.0.1; 0 picks a free port at Start.</param>
	/// <param name="dataFolder">Where submitted files and the hack report log go; null makes a new temporary folder (removed at Stop).</param>
	public CmsServer( string packagesFolder, byte[] key, int port = 0, string dataFolder = null )
	{
		if ( key == null || key.Length == 0 )
		{
			throw new ArgumentException( "The shared key must not be empty.", "key" );
		}
		this.key = (byte[])key.Clone();
		this.port = port;
		this.dataFolder = dataFolder;
		packages = new CmsPackageStore( packagesFolder, s => WriteLog( s ) );
	}

	/// <param name="key">The shared key as text; its UTF-8 bytes are the key (the client's DownloadBuffer1 + DownloadBuffer2).</param>
	public CmsServer( string packagesFolder, string key, int port = 0, string dataFolder = null )
		: this( packagesFolder, KeyBytes( key ), port, dataFolder )
	{
	}

	/// <summary>
	/// The key bytes for a text key (UTF-8), as the client's buffers must hold them.
	/// </summary>
	public static byte[] KeyBytes( string key )
	{
		return Encoding.UTF8.GetBytes( key ?? string.Empty );
	}

	/// <summary>
	/// Receives the server's log lines (requests, answers, problems); null logs nothing.
	/// </summary>
	public Action<string> Log;

	/// <summary>
	/// Handshake answer: a message the game shows after the sync (empty: none).
	/// </summary>
	public string HandshakeMessage = string.Empty;

	/// <summary>
	/// Handshake answer: with a message, the game stays on the message and goes no further.
	/// </summary>
	public bool BlockApp;

	/// <summary>
	/// When set, a handshake is answered with {"Redirect": this address} (plain JSON), sending the
	/// client to another server address (ending in '/').
	/// </summary>
	public string RedirectAddress;

	public int Port
	{
		get { return port; }
	}

	/// <summary>
	/// The address to give the client as its ServerAddress: "http://127.0.0.1:PORT/".
	/// </summary>
	public string BaseAddress
	{
		get { return "http://127.0.0.1:" + port.ToString( CultureInfo.InvariantCulture ) + "/"; }
	}

	public string PackagesFolder
	{
		get { return packages.Folder; }
	}

	public string DataFolder
	{
		get { return dataFolder; }
	}

	/// <summary>
	/// Folder where submitted files are stored.
	/// </summary>
	public string UploadsFolder
	{
		get { return dataFolder == null ? null : Path.Combine( dataFolder, "uploads" ); }
	}

	public bool IsRunning
	{
		get { return listener != null && listener.IsListening; }
	}

	#region Starting and stopping

	public void Start()
	{
		if ( IsRunning )
		{
			return;
		}
		if ( dataFolder == null )
		{
			dataFolder = Path.Combine( Path.GetTempPath(), "CmsServer-" + Guid.NewGuid().ToString( "N" ) );
			ownsDataFolder = true;
		}
		Directory.CreateDirectory( dataFolder );
		Directory.CreateDirectory( UploadsFolder );

		if ( port == 0 )
		{
			port = FindFreePort();
		}
		listener = new HttpListener();
		listener.Prefixes.Add( BaseAddress );
		listener.Start();

		acceptThread = new Thread( AcceptLoop );
		acceptThread.IsBackground = true;
		acceptThread.Name = "CmsServer";
		acceptThread.Start();
		WriteLog( "Listening on " + BaseAddress + " with packages from " + PackagesFolder );
	}

	public void Stop()
	{
		HttpListener stopping = listener;
		listener = null;
		if ( stopping != null )
		{
			try
			{
				stopping.Stop();
				stopping.Close();
			}
			catch ( ObjectDisposedException )
			{
			}
		}
		if ( acceptThread != null )
		{
			acceptThread.Join( 2000 );
			acceptThread = null;
		}
		if ( ownsDataFolder && dataFolder != null && Directory.Exists( dataFolder ) )
		{
			try
			{
				Directory.Delete( dataFolder, true );
			}
			catch ( IOException )
			{
			}
			dataFolder = null;
			ownsDataFolder = false;
		}
	}

	public void Dispose()
	{
		Stop();
	}

	private static int FindFreePort()
	{
		TcpListener probe = new TcpListener( IPAddress.Loopback, 0 );
		probe.Start();
		int free = ( (IPEndPoint)probe.LocalEndpoint ).Port;
		probe.Stop();
		return free;
	}

	private void AcceptLoop()
	{
		HttpListener current = listener;
		while ( current != null && current.IsListening )
		{
			HttpListenerContext context;
			try
			{
				context = current.GetContext();
			}
			catch ( Exception )
			{
				// Stopped.
				break;
			}
			ThreadPool.QueueUserWorkItem( _ => Serve( context ) );
		}
	}

	#endregion

	#region What callers tell the server, and what it recorded

	/// <summary>
	/// Makes a receipt valid: a validation request whose purchaseData is exactly this text (and,
	/// when a signature is given here, whose signature matches) is answered Valid. Product and
	/// order id default to the "productId"/"orderId" members of purchaseData when it is JSON.
	/// </summary>
	public void AcceptReceipt( string purchaseData, string signature = null, string productId = null, string orderId = null )
	{
		if ( string.IsNullOrEmpty( purchaseData ) )
		{
			throw new ArgumentException( "purchaseData must not be empty.", "purchaseData" );
		}
		AcceptedReceipt receipt = new AcceptedReceipt();
		receipt.Signature = signature;
		receipt.ProductId = productId ?? CmsProtocol.TryReadJsonString( purchaseData, "productId" );
		receipt.OrderId = orderId ?? CmsProtocol.TryReadJsonString( purchaseData, "orderId" );
		lock ( sync )
		{
			acceptedReceipts[purchaseData] = receipt;
		}
	}

	/// <summary>
	/// Credits an earned gold bundle (a store product id) to a device (null: any device).
	/// </summary>
	public void AddEarnedBundle( string bundleProductId, string deviceUniqueId = null )
	{
		lock ( sync )
		{
			OffersFor( deviceUniqueId ?? AnyDevice ).Bundles.Add( bundleProductId );
		}
	}

	/// <summary>
	/// Credits an earned amount of an offer currency (id 0 is gold in the game) to a device (null:
	/// any device).
	/// </summary>
	public void AddEarnedCurrency( int currencyId, int amount, string deviceUniqueId = null )
	{
		lock ( sync )
		{
			CmsEarnedOffers offers = OffersFor( deviceUniqueId ?? AnyDevice );
			offers.CurrencyIds.Add( currencyId );
			offers.CurrencyAmounts.Add( amount );
		}
	}

	/// <summary>
	/// The offers still waiting for a device (its own and those for any device).
	/// </summary>
	public CmsEarnedOffers PendingOffers( string deviceUniqueId )
	{
		lock ( sync )
		{
			return CollectOffers( deviceUniqueId, false );
		}
	}

	/// <summary>
	/// Marks a device as hacked, as a hack report does: its handshakes say IsHacked.
	/// </summary>
	public void MarkHacked( string deviceUniqueId )
	{
		lock ( sync )
		{
			hackedDevices.Add( deviceUniqueId );
			resetHackedDevices.Remove( deviceUniqueId );
		}
	}

	/// <summary>
	/// Clears a device's hacked mark: its next handshake says ResetHacked (once).
	/// </summary>
	public void ClearHacked( string deviceUniqueId )
	{
		lock ( sync )
		{
			hackedDevices.Remove( deviceUniqueId );
			resetHackedDevices.Add( deviceUniqueId );
		}
	}

	public bool IsDeviceHacked( string deviceUniqueId )
	{
		lock ( sync )
		{
			return hackedDevices.Contains( deviceUniqueId );
		}
	}

	public List<CmsRequest> Requests
	{
		get { lock ( sync ) { return new List<CmsRequest>( requests ); } }
	}

	public List<CmsHackReport> HackReports
	{
		get { lock ( sync ) { return new List<CmsHackReport>( hackReports ); } }
	}

	public List<CmsUploadedFile> UploadedFiles
	{
		get { lock ( sync ) { return new List<CmsUploadedFile>( uploadedFiles ); } }
	}

	/// <summary>
	/// The packages the folder holds now, as the package list offers them.
	/// </summary>
	public List<CmsPackage> ListPackages()
	{
		return packages.Scan( false );
	}

	#endregion

	#region Serving requests

	private sealed class Answer
	{
		public int Status = 200;
		public string ContentType = "application/octet-stream";
		public byte[] Body = new byte[0];
		// Plain text of an encrypted body, for diagnostics and the log.
		public string Plain;

		public static Answer Text( int status, string text )
		{
			Answer answer = new Answer();
			answer.Status = status;
			answer.ContentType = "text/plain; charset=utf-8";
			answer.Body = CmsProtocol.Utf8( text );
			answer.Plain = text;
			return answer;
		}
	}

	private void Serve( HttpListenerContext context )
	{
		Answer answer;
		try
		{
			answer = Route( context.Request );
		}
		catch ( Exception e )
		{
			WriteLog( "Error serving " + context.Request.Url + ": " + e );
			answer = Answer.Text( 500, "Server error: " + e.Message );
		}
		try
		{
			HttpListenerResponse response = context.Response;
			response.StatusCode = answer.Status;
			response.ContentType = answer.ContentType;
			response.ContentLength64 = answer.Body.Length;
			response.OutputStream.Write( answer.Body, 0, answer.Body.Length );
			response.OutputStream.Close();
		}
		catch ( Exception e )
		{
			WriteLog( "Error answering " + context.Request.Url + ": " + e.Message );
		}
	}

	private Answer Route( HttpListenerRequest request )
	{
		string path = request.Url.AbsolutePath.TrimEnd( '/' );
		string lastSegment = path.Substring( path.LastIndexOf( '/' ) + 1 );

		if ( lastSegment == "offers" )
		{
			if ( request.HttpMethod != "GET" )
			{
				return Answer.Text( 405, "The offers page is read with GET." );
			}
			return OffersPage( CmsForm.Parse( null, null, request.Url.Query ) );
		}
		if ( lastSegment != "api" )
		{
			return Answer.Text( 404, "Not found: " + request.Url.AbsolutePath );
		}
		if ( request.HttpMethod != "POST" )
		{
			return Answer.Text( 405, "Actions are posted." );
		}

		byte[] body;
		using ( MemoryStream memory = new MemoryStream() )
		{
			request.InputStream.CopyTo( memory );
			body = memory.ToArray();
		}
		CmsForm form = CmsForm.Parse( request.ContentType, body, null );
		string action = form["action"];

		CmsRequest record = new CmsRequest();
		record.Time = DateTime.Now;
		record.Action = action;
		record.Fields = new Dictionary<string, string>( form.Fields );
		Answer answer = Act( action, form );
		record.StatusCode = answer.Status;
		lock ( sync )
		{
			requests.Add( record );
		}
		WriteLog( "POST " + request.Url.AbsolutePath + " action=" + ( action ?? "(none)" ) + " -> " + answer.Status
			+ ( answer.Plain != null ? " " + Shorten( answer.Plain ) : " (" + answer.Body.Length + " bytes)" ) );
		return answer;
	}

	private Answer Act( string action, CmsForm form )
	{
		if ( string.IsNullOrEmpty( action ) )
		{
			return Answer.Text( 400, "Missing action." );
		}
		if ( form["apiVersion"] != CmsProtocol.ApiVersion )
		{
			return Answer.Text( 400, "Unsupported apiVersion " + ( form["apiVersion"] ?? "(none)" ) + "; this server speaks " + CmsProtocol.ApiVersion + "." );
		}
		if ( string.IsNullOrEmpty( form["productId"] ) )
		{
			return Answer.Text( 400, "Missing productId." );
		}
		if ( string.IsNullOrEmpty( form["deviceUniqueId"] ) )
		{
			return Answer.Text( 400, "Missing deviceUniqueId." );
		}

		Answer answer;
		switch ( action )
		{
			case "hS":
				answer = HandshakeAction( form );
				break;
			case "fPL":
				answer = PackageListAction( form );
				break;
			case "fP":
				answer = PackageAction( form );
				break;
			case "sF":
				answer = SubmitFileAction( form );
				break;
			case "vSKR":
			case "vGPS":
			case "vAPT":
				answer = ValidateAction( form );
				break;
			case "rH":
				answer = HackReportAction( form );
				break;
			case "gEO":
				answer = EarnedOffersAction( form );
				break;
			case "uPP":
			case "uPIU":
				// Push permissions and install users are only recorded (with the request).
				answer = Answer.Text( 200, "OK" );
				break;
			default:
				answer = Answer.Text( 400, "Unknown action " + action + "." );
				break;
		}

		// With "diagnostic" the client logs the answer as text instead of reading it.
		if ( form.IsSet( "diagnostic" ) )
		{
			StringBuilder text = new StringBuilder();
			text.Append( "action=" ).Append( action ).Append( " status=" ).Append( answer.Status ).Append( '\n' );
			foreach ( KeyValuePair<string, string> field in form.Fields.OrderBy( f => f.Key, StringComparer.Ordinal ) )
			{
				text.Append( field.Key ).Append( '=' ).Append( field.Value ).Append( '\n' );
			}
			foreach ( KeyValuePair<string, byte[]> file in form.Files )
			{
				text.Append( file.Key ).Append( "=<" ).Append( file.Value.Length ).Append( " bytes>\n" );
			}
			text.Append( "answer: " ).Append( answer.Plain ?? "<" + answer.Body.Length + " bytes>" ).Append( '\n' );
			return Answer.Text( answer.Status, text.ToString() );
		}
		return answer;
	}

	private Answer Encrypted( byte[] plain )
	{
		Answer answer = new Answer();
		answer.Body = CmsProtocol.Encrypt( plain, key );
		answer.Plain = Encoding.UTF8.GetString( plain );
		return answer;
	}

	private Answer HandshakeAction( CmsForm form )
	{
		if ( !string.IsNullOrEmpty( RedirectAddress ) )
		{
			string redirect = RedirectAddress;
			Answer plain = Answer.Text( 200, Encoding.UTF8.GetString( CmsProtocol.JsonObject( w => w.WriteString( "Redirect", redirect ) ) ) );
			plain.ContentType = "application/json; charset=utf-8";
			return plain;
		}

		string device = form["deviceUniqueId"];
		bool isHacked;
		bool resetHacked;
		lock ( sync )
		{
			isHacked = hackedDevices.Contains( device );
			resetHacked = resetHackedDevices.Remove( device );
		}
		bool blockApp = BlockApp;
		string message = HandshakeMessage ?? string.Empty;
		return Encrypted( CmsProtocol.JsonObject( w =>
		{
			w.WriteBoolean( "BlockApp", blockApp );
			w.WriteBoolean( "IsHacked", isHacked );
			w.WriteBoolean( "ResetHacked", resetHacked );
			w.WriteString( "HandshakeMessage", message );
		} ) );
	}

	private Answer PackageListAction( CmsForm form )
	{
		List<CmsPackage> list = packages.Scan( form.IsSet( "skipCache" ) );
		return Encrypted( CmsProtocol.JsonObject( w =>
		{
			w.WriteStartArray( "Packages" );
			foreach ( CmsPackage package in list )
			{
				w.WriteStartObject();
				w.WriteString( "Name", package.Name );
				w.WriteString( "Version", package.Version.ToString() );
				w.WriteString( "MinAppVersion", package.MinAppVersion.ToString() );
				w.WriteString( "Type", "Zip" );
				w.WriteString( "PackageVersionId", package.PackageVersionId );
				w.WriteEndObject();
			}
			w.WriteEndArray();
		} ) );
	}

	private Answer PackageAction( CmsForm form )
	{
		string id = form["packageVersionId"];
		if ( string.IsNullOrEmpty( id ) )
		{
			return Answer.Text( 400, "Missing packageVersionId." );
		}
		CmsPackage package = packages.Find( id );
		if ( package == null )
		{
			return Answer.Text( 404, "No package " + id + "." );
		}
		Answer answer = new Answer();
		answer.ContentType = "application/octet-stream";
		answer.Body = form.IsSet( "encrypted" ) ? CmsProtocol.Encrypt( package.ZipBytes, key ) : package.ZipBytes;
		answer.Plain = null;
		return answer;
	}

	private Answer SubmitFileAction( CmsForm form )
	{
		byte[] data = form.GetFile( "fileData" );
		if ( data == null )
		{
			// A client may send the data as a plain field too.
			string text = form["fileData"];
			data = text == null ? null : Encoding.UTF8.GetBytes( text );
		}
		if ( data == null )
		{
			return Answer.Text( 400, "Missing fileData." );
		}
		string name = SafeFileName( form["fileName"] );
		if ( name == null )
		{
			name = ( form["appVersion"] ?? "0.0.0" ) + "_" + Guid.NewGuid().ToString() + ".zip";
		}
		string stored = Path.Combine( UploadsFolder, name );
		File.WriteAllBytes( stored, data );

		CmsUploadedFile upload = new CmsUploadedFile();
		upload.Time = DateTime.Now;
		upload.DeviceUniqueId = form["deviceUniqueId"];
		upload.FileName = name;
		upload.StoredPath = stored;
		upload.Size = data.Length;
		lock ( sync )
		{
			uploadedFiles.Add( upload );
		}
		return Answer.Text( 200, "OK" );
	}

	private static string SafeFileName( string name )
	{
		if ( string.IsNullOrWhiteSpace( name ) )
		{
			return null;
		}
		string file = Path.GetFileName( name.Replace( '\\', '/' ) );
		foreach ( char invalid in Path.GetInvalidFileNameChars() )
		{
			file = file.Replace( invalid, '_' );
		}
		if ( file.Length == 0 || file == "." || file == ".." )
		{
			return null;
		}
		return file;
	}

	private Answer ValidateAction( CmsForm form )
	{
		string purchaseData = form["purchaseData"];
		if ( string.IsNullOrEmpty( purchaseData ) )
		{
			return Answer.Text( 400, "Missing purchaseData." );
		}
		string signature = form["signature"];

		bool valid = false;
		bool firstValid = false;
		string productId = CmsProtocol.TryReadJsonString( purchaseData, "productId" );
		string orderId = CmsProtocol.TryReadJsonString( purchaseData, "orderId" );
		lock ( sync )
		{
			AcceptedReceipt receipt;
			if ( acceptedReceipts.TryGetValue( purchaseData, out receipt )
				&& ( receipt.Signature == null || receipt.Signature == signature ) )
			{
				valid = true;
				receipt.TimesValidated++;
				firstValid = receipt.TimesValidated == 1;
				productId = receipt.ProductId;
				orderId = receipt.OrderId;
			}
		}

		return Encrypted( CmsProtocol.JsonObject( w =>
		{
			w.WriteString( "PurchaseData", purchaseData );
			w.WriteNumber( "ErrNo", 0 );
			w.WriteNull( "ErrMsg" );
			w.WriteString( "ValidationState", valid ? "Valid" : "Invalid" );
			w.WriteBoolean( "FirstValid", firstValid );
			CmsProtocol.WriteStringOrNull( w, "ProductId", productId );
			CmsProtocol.WriteStringOrNull( w, "OrderId", orderId );
		} ) );
	}

	private Answer HackReportAction( CmsForm form )
	{
		CmsHackReport report = new CmsHackReport();
		report.Time = DateTime.Now;
		report.DeviceUniqueId = form["deviceUniqueId"];
		report.ProductId = form["productId"];
		report.AppVersion = form["appVersion"];
		lock ( sync )
		{
			hackReports.Add( report );
			hackedDevices.Add( report.DeviceUniqueId );
			resetHackedDevices.Remove( report.DeviceUniqueId );
			string line = Encoding.UTF8.GetString( CmsProtocol.JsonObject( w =>
			{
				w.WriteString( "Time", report.Time.ToString( "o", CultureInfo.InvariantCulture ) );
				w.WriteString( "DeviceUniqueId", report.DeviceUniqueId );
				w.WriteString( "ProductId", report.ProductId );
				CmsProtocol.WriteStringOrNull( w, "AppVersion", report.AppVersion );
			} ) );
			File.AppendAllText( Path.Combine( dataFolder, "hackReports.jsonl" ), line + "\n" );
		}
		return Answer.Text( 200, "OK" );
	}

	private Answer EarnedOffersAction( CmsForm form )
	{
		// consumeOffers is sent only as "0" to keep the offers; otherwise they are handed over once.
		bool consume = form["consumeOffers"] != "0";
		CmsEarnedOffers offers;
		lock ( sync )
		{
			offers = CollectOffers( form["deviceUniqueId"], consume );
		}
		return Encrypted( CmsProtocol.JsonObject( w =>
		{
			CmsProtocol.WriteStringArray( w, "Bundles", offers.Bundles );
			CmsProtocol.WriteIntArray( w, "CurrencyIds", offers.CurrencyIds );
			CmsProtocol.WriteIntArray( w, "CurrencyAmounts", offers.CurrencyAmounts );
		} ) );
	}

	private CmsEarnedOffers OffersFor( string device )
	{
		CmsEarnedOffers offers;
		if ( !earnedOffers.TryGetValue( device, out offers ) )
		{
			offers = new CmsEarnedOffers();
			earnedOffers[device] = offers;
		}
		return offers;
	}

	// Call with sync held.
	private CmsEarnedOffers CollectOffers( string device, bool consume )
	{
		CmsEarnedOffers result = new CmsEarnedOffers();
		foreach ( string owner in new string[] { device, AnyDevice } )
		{
			CmsEarnedOffers offers;
			if ( owner == null || !earnedOffers.TryGetValue( owner, out offers ) )
			{
				continue;
			}
			result.Bundles.AddRange( offers.Bundles );
			result.CurrencyIds.AddRange( offers.CurrencyIds );
			result.CurrencyAmounts.AddRange( offers.CurrencyAmounts );
			if ( consume )
			{
				earnedOffers.Remove( owner );
			}
		}
		return result;
	}

	private Answer OffersPage( CmsForm query )
	{
		string device = query["deviceUniqueId"];
		CmsEarnedOffers offers;
		lock ( sync )
		{
			offers = CollectOffers( device, false );
		}
		StringBuilder html = new StringBuilder();
		html.Append( "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>Offers</title></head><body>\n" );
		html.Append( "<h1>Offers</h1>\n<p>Product " ).Append( WebUtility.HtmlEncode( query["productId"] ?? "" ) )
			.Append( ", device " ).Append( WebUtility.HtmlEncode( device ?? "" ) ).Append( "</p>\n" );
		if ( offers.IsEmpty )
		{
			html.Append( "<p>No offers earned yet.</p>\n" );
		}
		else
		{
			html.Append( "<ul>\n" );
			foreach ( string bundle in offers.Bundles )
			{
				html.Append( "<li>Bundle " ).Append( WebUtility.HtmlEncode( bundle ) ).Append( "</li>\n" );
			}
			for ( int i = 0; i < offers.CurrencyIds.Count; i++ )
			{
				html.Append( "<li>Currency " ).Append( offers.CurrencyIds[i] ).Append( ": " ).Append( offers.CurrencyAmounts[i] ).Append( "</li>\n" );
			}
			html.Append( "</ul>\n" );
		}
		html.Append( "</body></html>\n" );
		Answer answer = Answer.Text( 200, html.ToString() );
		answer.ContentType = "text/html; charset=utf-8";
		return answer;
	}

	#endregion

	private void WriteLog( string line )
	{
		Action<string> log = Log;
		if ( log != null )
		{
			log( "CmsServer: " + line );
		}
	}

	private static string Shorten( string text )
	{
		text = text.Replace( '\n', ' ' );
		return text.Length > 300 ? text.Substring( 0, 300 ) + "..." : text;
	}
}
