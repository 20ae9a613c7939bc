/*
 * Keeps a local copy of server-managed content packages and talks to one HTTP API for handshakes,
 * package downloads, purchase validation, offers, uploads and reports. Start empties the
 * unpacked-data folder, may wipe the download cache after an app upgrade, seeds package infos from
 * a bundled list and starts HandshakeCoroutine. A good handshake leads to ValidateCacheCoroutine
 * and then ValidateAllPackages, which fetches outdated packages and has UnpackAllPackages decrypt
 * and extract them for GetCachedFile and GetCachedObject; a failed handshake unpacks the last
 * saved list instead. CurrentState orders the steps: coroutines check it before starting, and
 * terminal states are saved to disk.
 */
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using Ionic.Zip;
using System;
using System.IO;
using System.Linq;
using JsonFx.Json;

using UnityWWW = UnityEngine.WWW;

/// <summary>
/// Client for the Syberio CMS store downloader.
/// </summary>
[AddComponentMenu("Syberio/Helpers/CMS Client")]
public class SyberioCMSClient : SyberioExplicitSingletonComponent<SyberioCMSClient>, SyberioDebugMenu.Section
{
    /// <summary>
    /// Folder in persistentDataPath for cache ("CMSCache")
    /// </summary>
    private const string cacheFolder = "CMSCache";

    /// <summary>
    /// Folder in persistentDataPath for data ("CMSData")
    /// </summary>
    private const string dataFolder = "CMSData";

    /// <summary>
    /// Current API Version
    /// </summary>
    private const string API_Version = "0.6";

    /// <summary>
    /// Labels for the current product. 
    /// Max of 5 allowed, serialized as label0 ... label4
    /// </summary>
    public string[] ProductLabels;

    /// <summary>
    /// Hidden from the Inspector. Every encrypted response and every downloaded archive is
    /// decrypted with the key that SyberioUtils.CombineArrays builds from this buffer and
    /// DownloadBuffer2, so both need their values before the first response is parsed.
    /// </summary>
    [HideInInspector]
    /// <summary>
    /// Buffer used for decrypting bytes downloaded from the server.
    /// </summary>
    public byte[] DownloadBuffer1;
    /// <summary>
    /// Always passed to CombineArrays after DownloadBuffer1. Archives and the packageList file
    /// saved under CachePath stay encrypted on disk and are decrypted with this same key when they
    /// are unpacked later.
    /// </summary>
    [HideInInspector]
    /// <summary>
    /// Buffer used for decrypting bytes downloaded from the server.
    /// </summary>
    public byte[] DownloadBuffer2;

    /// <summary>
    /// Enumerates the states of the CMS client.
    /// </summary>
    public enum State : int
    {
        /// <summary>
        /// Validated, UpToDate and Error are the terminal values: reaching any of them through
        /// CurrentState saves SerializableData. The numeric order matters because IsBusy and the
        /// coroutine guards compare states with &gt;= and &gt;.
        /// </summary>
        Validated = 0,
        UpToDate = 1,
        Error = 2,
        Invalid = 3,
        /// <summary>
        /// Synonym for Invalid
        /// </summary>
        Busy = 3,
        /// <summary>
        /// Values above Busy mark work in progress. HandshakeCoroutine and ValidateCacheCoroutine
        /// (both unless forced) and ValidateAllPackages exit at once while the state is 4, 5 or 6.
        /// </summary>
        FetchPackageList = 4,
        ValidatePackages = 5,
        FetchPackage = 6
    }

	/// <summary>
	/// Enumerates the types of Store Kit validation results available.
	/// </summary>
	public enum ValidationResult : int
	{
		/// <summary>
		/// Validation result unknown/invalid.
		/// </summary>
		Unknown = -1,

		/// <summary>
		/// Valid receipt validation result indicator.
		/// </summary>
		Valid = 0,

		/// <summary>
		/// Invalid receipt validation result indicator.
		/// </summary>
		Invalid = 1,
	}

    /// <summary>
    /// Enumerates different available package types
    /// </summary>
    public enum PackageType : int
    {
        /// <summary>
        /// UnpackPackage handles only Zip; any other value read from a package info makes it set
        /// Error.
        /// </summary>
        Zip
    }

    /// <summary>
    /// Sync record stored at SavePath as JSON with a meta file. Start compares LastSyncAppVersion
    /// with the running app version to decide whether to wipe the cache.
    /// </summary>
    [Serializable]
    public class SerializableData
    {
        public Version LastSyncAppVersion;
        public DateTime LastSyncDateTime;
        public State LastSyncResult;

        /// <summary>
        /// Defaults describe a client that never synced: with version 0.0.0, any real AppVersion
        /// compares greater, so Start wipes a cache whose record still holds these values.
        /// </summary>
        public SerializableData()
        {
            LastSyncAppVersion = new Version("0.0.0");
            LastSyncDateTime = new DateTime(0);
            LastSyncResult = State.Invalid;
        }

        /// <summary>
        /// Lives inside CachePath, so it is deleted whenever the cache folder is wiped, and Save
        /// needs that folder to exist.
        /// </summary>
        public static String SavePath { get { return Path.Combine(CachePath, "serializableData.json"); } }

        public bool Save()
        {
            return SyberioUtils.SaveObjectToFile(this, SavePath, SyberioUtils.IOSettings.Json | SyberioUtils.IOSettings.UseMeta);
        }

        /// <summary>
        /// Returns whatever LoadObjectFromFileWithMetaFile yields; Start treats a null result as
        /// grounds to wipe the cache.
        /// </summary>
        public static SerializableData Load(out Exception outex)
        {
            return SyberioUtils.LoadObjectFromFileWithMetaFile<SerializableData>(SavePath, out outex);
        }
    }

    /// <summary>
    /// Debug toggles, also flipped from OnDebugMenuGui. DebugLogging gates Log, SkipClientCache
    /// bypasses the saved-info check so compatible packages are re-fetched, SkipServerCache and
    /// PostDiagnostic add form fields, and PostDiagnostic also makes handshake and package-list
    /// responses get logged instead of parsed.
    /// </summary>
    public bool DebugLogging = false;
    public bool SkipClientCache = false;
    public bool SkipServerCache = false;
    public bool PostDiagnostic = false;
    /// <summary>
    /// Callback to notify after a validation attempt has completed.
    /// Called on receipt of response from the server, no matter what the 
    /// result was, including if an error occurred. Therefore results may range from
    /// .Valid, all the way to .Invalid (error) through .Unknown (still in-progress).
    /// </summary>
    public Action<string, string, ValidationResponse> OnValidationComplete;

    /// <summary>
    /// Redirect response container.
    /// </summary>
    public class RedirectResponse
    {
        /// <summary>
        /// Plain JSON. HandshakeCoroutine parses it only when the raw response text contains
        /// "Redirect", and then follows the address given here.
        /// </summary>
        public string Redirect = string.Empty;
    }
    /// <summary>
    /// Response from handshake action
    /// </summary>
    public class HandshakeResponse
    {
        /// <summary>
        /// Decrypted from the handshake response and exposed through Handshake; nothing in this
        /// class reads these flags beyond logging them.
        /// </summary>
        public bool BlockApp;
        public bool IsHacked;
        public bool ResetHacked;
        public string HandshakeMessage = string.Empty;

        public override string ToString()
        {
            return JsonWriter.Serialize(this);
        }
    }
    /// <summary>
    /// Info about an individual downloaded package, as sent from the server
    /// </summary>
    public class ClientPackage
    {
        /// <summary>
        /// Name forms three paths under CachePath (the encrypted archive, Name + .json for the
        /// info, Name + .zip while unpacking) and the extract folder DataPath/Name.
        /// IsPackageNameInsideFolders therefore checks it before ValidateAllPackages or
        /// UnpackAllPackages use it.
        /// </summary>
        public string Name;
        public Version Version;
        public Version MinAppVersion;
        public PackageType Type;
        public string PackageVersionId;
        /// <summary>
        /// Reset to false at the start of each ValidateAllPackages pass. It becomes true when the
        /// package is current, is skipped as incompatible, or is written by FetchPackage.
        /// </summary>
        public bool Validated; // client use only, used during validation

        public string InfoCachePath { get { return Path.Combine(CachePath, Name) + ".json"; } }

        public override string ToString()
        {
            return JsonWriter.Serialize(this);
        }
    }
    /// <summary>
    /// Info about packages currently available, sent from the server
    /// </summary>
    public class PackageList
    {
        /// <summary>
        /// Null when the server or bundled list carries no packages; every loop over it checks for
        /// null first.
        /// </summary>
        public ClientPackage[] Packages;

        public override string ToString()
        {
            return JsonWriter.Serialize(this);
        }
    }

    /// <summary>
    /// Decrypted result of the gEO request, handed to the GetEarnedOffers callback. The three
    /// arrays come from the server as they are and are not cross-checked here.
    /// </summary>
    public class EarnedOffers
    {
        public string[] Bundles;
        public int[] CurrencyIds;
        public int[] CurrencyAmounts;

        public override string ToString()
        {
            return JsonWriter.Serialize(this);
        }
    }

    /// <summary>
    /// Filled locally for timeouts, transport errors and empty replies, or replaced wholesale by
    /// the decrypted server reply when that reply's PurchaseData matches the request.
    /// </summary>
    public class ValidationResponse
    {
        public string PurchaseData = null;
        public int ErrNo = 0;
        public string ErrMsg = null;
        public ValidationResult ValidationState = ValidationResult.Unknown;
		public bool FirstValid = false;
		public string ProductId = null;
		public string OrderId = null;
    }

    public string ServerAddress = "http://localhost";
    public string ProductId = "bsep1";
    public bool ValidateOnStart = true;
    /// <summary>
    /// Adds Compress to the settings used when writing package info files in
    /// ApplyDefaultPackageList and ValidateAllPackages.
    /// </summary>
    public bool CompressInfoFiles = true;
    /// <summary>
    /// Parsed once into AppVersionObj. It is sent in forms and compared with each package's
    /// MinAppVersion and with the last sync version.
    /// </summary>
    public string AppVersion = "0.0.0";
    /// <summary>
    /// Timeout for how long a download can take.
    /// </summary>
    public float WwwTimeout = 5f;
    /// <summary>
    /// Length in chars of the lazily created DecodeBuffer.
    /// </summary>
    public int DecodeBufferSize = 256;
    public string XDebugSessionStart = "netbeans-xdebug";

    public float Progress
    {
        // Only reflects the shared www field, which HandshakeCoroutine, ValidateCacheCoroutine and
        // FetchPackage assign. Uploads, purchase checks, offers and the fire-and-forget calls use
        // their own local requests and never show here.
        get { return www == null ? 0f : www.progress; }
    }

    /// <summary>
    /// Overwritten by every failure path. It is cleared to null only before a handshake or offers
    /// response is parsed, so an old message can remain after later successes.
    /// </summary>
    public string LastError { get; private set; }

    private State currentState = State.Invalid;
    /// <summary>
    /// Setting an equal value does nothing. On a real change to Error, Validated or UpToDate, the
    /// sync record is stamped with the app version and the time and saved before OnStateChange
    /// fires, so listeners see the saved result.
    /// </summary>
    public State CurrentState
    {
        get { return currentState; }
        private set
        {
            if (value != currentState)
            {
                currentState = value;
                if (currentState == State.Error || currentState == State.Validated || currentState == State.UpToDate)
                {
                    serializeableData.LastSyncAppVersion = AppVersionObj;
                    serializeableData.LastSyncDateTime = DateTime.Now;
                    serializeableData.LastSyncResult = currentState;
                    serializeableData.Save();
                }
                if(OnStateChange != null)
                    OnStateChange(currentState);
            }
        }
    }
    /// <summary>
    /// Invalid shares value 3 with Busy, so a fresh client before its first sync counts as busy:
    /// Invalid (3) &gt;= 3 is true, while UpToDate (1) &gt;= 3 is not. GetEarnedOffersCoroutine
    /// waits on this.
    /// </summary>
    public bool IsBusy {  get { return currentState >= State.Busy; } }

    public event Action<State> OnStateChange;

    private UnityWWW www;
    private float wwwTimeElapsed = 0;
    /// <summary>
    /// Last list decrypted from the server or from the saved packageList file; ValidateAllPackages
    /// and UnpackAllPackages both iterate it.
    /// </summary>
    private PackageList packageList = null;
    private char[] decodeBuffer = null;
    private SyberioDebugMenu.SectionHelper sectionHelper = new SyberioDebugMenu.SectionHelper("CMS Client");
    private Version appVersionObj = null;
    /// <summary>
    /// Replaced in Start by the loaded record and saved by the CurrentState setter.
    /// </summary>
    private SerializableData serializeableData = new SerializableData();

    private string Url { get { return ServerAddress + "api/"; } }

    public string OffersUrl
    {
        get
        {
            // Builds a GET URL at the server root (not under api/) from the device id and product
            // id, then adds each label as label0, label1 and so on in array order. For example,
            // labels {"a","b"} append "&label0=a&label1=b". Values are inserted without URL
            // encoding.
            string url = string.Format("{0}offers/?deviceUniqueId={1}&productId={2}", ServerAddress, SyberioUtils.DeviceId, ProductId);
            if (ProductLabels != null)
            {
                int idx = 0;
                foreach (string label in ProductLabels)
                {
                    url += "&label" + idx + "=" + label;
                    idx++;
                }
            }
            return url;
        }
    }

    public static String CachePath { get { return Path.Combine(Application.persistentDataPath, cacheFolder); } }
    public static String DataPath { get { return Path.Combine(Application.persistentDataPath, dataFolder); } }

    /// <summary>
    /// Allocated on first read with DecodeBufferSize chars. UnpackAllPackages sets it to null, so
    /// the next read allocates a fresh one.
    /// </summary>
    private char[] DecodeBuffer
    {
        get
        {
            if (decodeBuffer == null)
            {
                decodeBuffer = new char[DecodeBufferSize];
            }
            return decodeBuffer;
        }
        set { decodeBuffer = value; }
    }

    public HandshakeResponse Handshake { get; private set; }
    /// <summary>
    /// Parsed from AppVersion on first use and cached, so later edits to AppVersion are not seen. A
    /// string with fewer than two components, such as "1", makes the Version constructor throw.
    /// </summary>
    public Version AppVersionObj 
    {
        get
        {
            if (null == appVersionObj)
            {
                appVersionObj = new Version(AppVersion);
            }
            return appVersionObj;
        }
    }

    /// <summary>
    /// Prefixes the message and forwards it to Debug.Log only when DebugLogging is on. Warnings and
    /// errors elsewhere go to Unity directly and ignore this flag.
    /// </summary>
    void Log(object messageObject, UnityEngine.Object refObject = null)
    {
        if (DebugLogging)
        {
            if (null != refObject)
            {
                UnityEngine.Debug.Log("SyberioCMSClient: " + messageObject.ToString(), refObject);
            }
            else
            {
                UnityEngine.Debug.Log("SyberioCMSClient: " + messageObject.ToString());
            }
        }
    }

    /// <summary>
    /// Deletes and recreates both folders, including the sync record file in CachePath, reseeds the
    /// bundled package infos and starts a new handshake. That handshake is not forced, so it runs
    /// only from Validated, UpToDate or Invalid; while the client is in Error it exits at once.
    /// </summary>
    public void Reset()
    {
        // clear directories
        if (Directory.Exists(CachePath))
        {
            Directory.Delete(CachePath, true);
        }
        Directory.CreateDirectory(CachePath);

        if (Directory.Exists(DataPath))
        {
            Directory.Delete(DataPath, true);
        }
        Directory.CreateDirectory(DataPath);

        ApplyDefaultPackageList();
        StartCoroutine(HandshakeCoroutine());

        System.GC.Collect();
    }

    /// <summary>
    /// Unpacked data is always rebuilt from CachePath, so DataPath is emptied on every start before
    /// anything else happens.
    /// </summary>
    void Start()
    {
        if (Directory.Exists(DataPath))
        {
            Directory.Delete(DataPath, true);
        }
        Directory.CreateDirectory(DataPath);

        if(Directory.Exists(CachePath))
        {
			// load the serializable data
			Exception ex = null;
			serializeableData = SerializableData.Load(out ex);

			// The cache is wiped when no record loads or when the app is newer than the last sync.
			// App 1.3.0 against a saved 1.2.0 clears it, while equal versions or an older app keep
			// it.
			bool clearStore = (serializeableData == null) ? true : AppVersionObj > serializeableData.LastSyncAppVersion;
            if(clearStore)
            {
                Directory.Delete(CachePath, true);
                serializeableData = new SerializableData();
            }
        }

        // Reached both on a first run and right after a wipe. The bundled list seeds info files,
        // so packages it describes can be treated as current without a download.
        if (!Directory.Exists(CachePath))
        {
            Directory.CreateDirectory(CachePath);
            ApplyDefaultPackageList();
        }

        // Not forced, so it proceeds from the initial Invalid state.
        StartCoroutine(HandshakeCoroutine());

        System.GC.Collect();
    }

	public override void OnDestroy()
	{
		// Unpacked files exist only for the component's lifetime; the encrypted archives in
		// CachePath survive.
		if (Directory.Exists(DataPath))
		{
			Directory.Delete(DataPath, true);
		}

		base.OnDestroy();
	}

    void ApplyDefaultPackageList()
    {
        try
        {
            // The bundled list is read as plain JSON without the Encrypt flag, unlike server
            // responses.
            TextAsset defaultList = (TextAsset)Resources.Load("CMS/packageList", typeof(TextAsset));
            if (null == defaultList)
            {
                UnityEngine.Debug.LogError("Failed to load default package list", this);
            }
            else
            {
				using (Stream stream = new MemoryStream(defaultList.bytes))
                {
					PackageList defaults = SyberioUtils.DeserializeObjectFromStream<PackageList>(
						stream, SyberioUtils.IOSettings.Json, null, PaddingMode.PKCS7);

					// Write package infos to cache directory
					SyberioUtils.IOSettings settings = SyberioUtils.IOSettings.Json | SyberioUtils.IOSettings.UseMeta;
					if (CompressInfoFiles)
						settings |= SyberioUtils.IOSettings.Compress;
					
                    // Each info is saved with the same settings ValidateAllPackages uses for
                    // fetched infos. With SkipClientCache off, a later server list whose Version
                    // matches a bundled entry is therefore taken as up to date and not fetched.
                    if(null != defaults.Packages)
                    foreach (ClientPackage info in defaults.Packages)
                    {
                        string cachePath = info.InfoCachePath;

                        // Serialize package info
						SyberioUtils.SaveObjectToFile(info, cachePath, settings);
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Any failure, including a list that yields no object, is logged and swallowed so
            // Start and Reset go on to the handshake.
            UnityEngine.Debug.LogError("Exception occurred applying default CMS package list: " + e.Message);
        }
    }

	public T GetCachedObject<T>(string packageId, string filename, 
		string fallbackResourceName = null, SyberioUtils.IOSettings settings = SyberioUtils.IOSettings.Json)
	{
		// Returns default(T) when neither the cached file nor the fallback resource exists.
		// Deserialization errors propagate after the stream has been disposed.
		T obj = default(T);
		Stream stream = GetCachedFile(packageId, filename, fallbackResourceName);
		try
		{
			if (null != stream)
				obj = SyberioUtils.DeserializeObjectFromStream<T>(stream, settings);
		}
		finally
		{
			// ensure we close the stream, ASAP
			if (null != stream)
				stream.Dispose();
		}
		return obj;
	}

    /// <summary>
    /// Gets the cached file contents from within the cache.
    /// Remember to dispose the returned stream!
    /// </summary>
    public Stream GetCachedFile(string packageId, string filename, string fallbackResourceName = null)
    {
        // Access before UpToDate is allowed and only logged, so callers may get files unpacked
        // earlier in this session, the fallback, or null.
        if(CurrentState != State.UpToDate)
        {
            Log("Cache being accessed before store validation completed: " + packageId + "/" + filename, null);
        }

        // Lookup order is the unpacked file at DataPath/packageId/filename, then the Resources
        // fallback, then null. For example, "ui" and "strings.json" give CMSData/ui/strings.json
        // under persistentDataPath. The caller owns and must dispose the returned stream.
        string filePath = Path.Combine(Path.Combine(DataPath, packageId), filename);
        if (File.Exists(filePath))
        {
            try 
            { 
                Stream result = File.OpenRead(filePath);
                return result;
            }
            catch (Exception e)
            {
                // An existing file that cannot be opened falls through to the fallback instead of
                // failing.
                Log("Failed to open existing " + filename + " in cache: " + e, null);
            }
        }

        if (false == string.IsNullOrEmpty(fallbackResourceName))
        {
            TextAsset defaultFile = (TextAsset)Resources.Load(fallbackResourceName, typeof(TextAsset));
            if (null == defaultFile)
            {
                Debug.LogWarning("Failed to load fallback asset at " + fallbackResourceName);
                return null;
            }
            else
            {
                Log("Loaded fallback asset at " + fallbackResourceName, null);
                return new MemoryStream(defaultFile.bytes);
            }
        }

        return null;
    }

    IEnumerator HandshakeCoroutine(bool force = false)
    {
        // Unforced calls skip when work is running (states 4 to 6) or the client is in Error.
        // Redirects pass force, so the nested attempt runs regardless.
        if (!force && (currentState > State.Busy || currentState == State.Error))
        {
            yield break;
        }

        // Set up form
        WWWForm form = new WWWForm();
        // Only the handshake sends device details and product labels on top of the common fields.
        AddCommonFieldsToForm(form);
        AddDeviceFieldsToForm(form);
        AddProductLabelsToForm(form);
        form.AddField("action", "hS");

        www = new UnityWWW(Url, form);
        Log("Performing handshake from " + Url);
        yield return StartCoroutine(www.WaitWithTimout(WwwTimeout));
        // A request that is not done once WaitWithTimout finishes is treated as a timeout and
        // disposed.
        if (!www.isDone)
        {
            www.Dispose();
            LastError = "Timeout performing handshake";
            Debug.LogWarning(LastError);
            // Offline path: the package list saved by the last successful validation is decrypted
            // and unpacked, so cached content stays usable, before Error is set.
            UnpackPreviouslyDownloadedPackages();

            CurrentState = State.Error;
            yield break;
        }
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning("Error performing handshake: " + www.error);
            LastError = www.error;
            UnpackPreviouslyDownloadedPackages();

            CurrentState = State.Error;
            yield break;
        }

        // In diagnostic mode the body is only logged and no Handshake is parsed; control then
        // falls through to package validation.
        if(PostDiagnostic)
        {
            Debug.Log("Handshake diagnostic:" + www.text);
        }
        else
        {
            // reset last error before attempting to parse new response.
            LastError = null;

            RedirectResponse redirect = null;
            try 
            {
                // Explicitly test for the Redirect response
                if (false == String.IsNullOrEmpty(www.text) && www.text.Contains("Redirect"))
                {
                    redirect = JsonReader.Deserialize<RedirectResponse>(www.text);
                }
                // If not redirect, then it should be a valid HandshakeResponse
                else if(null != www.bytes && www.bytes.Length > 0)
                {
                    using (Stream stream = new MemoryStream(www.bytes))
                    {
                        byte[] key = SyberioUtils.CombineArrays(DownloadBuffer1, DownloadBuffer2);
                        Handshake = SyberioUtils.DeserializeObjectFromStream<HandshakeResponse>(stream, 
                            SyberioUtils.IOSettings.Json | SyberioUtils.IOSettings.Encrypt, key, PaddingMode.Zeros);
                    }
                    Log("Handshake completed: " + this.Handshake.ToString());
                }
            } 
            catch (Exception e)
            {
                // A decryption or parse failure leaves Handshake null, which the next block treats
                // like a missing handshake.
                Handshake = null; LastError = "Error parsing handshake response: " + e.Message;
            }
            // No Handshake signals that we should try the next redirect
            if (null == this.Handshake)
            {
                if (null != redirect && false == string.IsNullOrEmpty(redirect.Redirect))
                {
                    // follow the redirect and try again.
                    Log("Redirecting to " + redirect.Redirect);
                    ServerAddress = redirect.Redirect;
                    yield return StartCoroutine(HandshakeCoroutine(true));
                }
                else
                {
                    if (false == string.IsNullOrEmpty(LastError))
                    {
                        Debug.LogWarning(LastError);
                    }
                    else
                    {
                        Debug.LogWarning("Unknown error parsing handshake response: " + www.text);
                    }
                    UnpackPreviouslyDownloadedPackages();

                    CurrentState = State.Error;
                }
                yield break;
            }
		}

        // handshake completed
        yield return StartCoroutine(ValidateCacheCoroutine(true));
    }

    /// <summary>
    /// Device details come from PlatformQualitySettings.Instance. The raw SystemInfo model is added
    /// only when the model is not recognised as a known SKU, and platformName repeats the osName
    /// value.
    /// </summary>
    private void AddDeviceFieldsToForm(WWWForm form)
    {
        PlatformQualitySettings settings = PlatformQualitySettings.Instance;
        form.AddField("osName", settings.OperatingSystem.ToString());
        form.AddField("osVersion", settings.OperatingSystemVersion);
        form.AddField("deviceName", settings.DeviceModel.ToString());
        form.AddField("deviceFamily", settings.DeviceFamily);
        form.AddField("bundleVersion", AppVersion);
        if (settings.DeviceModel == PlatformQualitySettings.DeviceSKU.Unknown)
        {
            form.AddField("rawDeviceModel", SystemInfo.deviceModel);
        }
        form.AddField("platformName", settings.OperatingSystem.ToString());
    }

    /// <summary>
    /// Public entry point that starts an unforced validation; it returns at once while work is
    /// running or the client is in Error.
    /// </summary>
    public void ValidateCache()
    {
        StartCoroutine(ValidateCacheCoroutine());
    }

    IEnumerator ValidateCacheCoroutine(bool force = false)
    {
        // Error blocks even a forced call, since the force flag only lifts the in-progress check.
        if ((!force && currentState > State.Busy) || currentState == State.Error)
        {
            yield break;
        }

        CurrentState = State.FetchPackageList;

        WWWForm form = new WWWForm();
        AddCommonFieldsToForm(form);
        form.AddField("action", "fPL");

        www = new UnityWWW(Url, form);
        Log("Fetching package list for product " + ProductId + " from " + Url);
        yield return StartCoroutine(www.WaitWithTimout(WwwTimeout));
        if (!www.isDone)
        {
            www.Dispose();
            LastError = "Timeout fetching package list";
            Debug.LogWarning(LastError);
            CurrentState = State.Error;
            yield break;
        }
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning("Error fetching package list: " + www.error);
            LastError = www.error;
            CurrentState = State.Error;
            yield break;
        }

        // Parse, validate and save the package list
		if (PostDiagnostic)
		{
			// Diagnostic mode only logs the body; no state change follows, so CurrentState remains
			// FetchPackageList.
			Debug.Log("Package list diagnostic:" + www.text);
		}
		else
		{
			// copy bytes because we must keep them around until finished writing them!
			byte[] packageListBytes = www.bytes; 
			if (null != packageListBytes && packageListBytes.Length > 0)
			{
				try 
				{
					using (Stream stream = new MemoryStream(packageListBytes))
					{
						byte[] key = SyberioUtils.CombineArrays(DownloadBuffer1, DownloadBuffer2);
						// Decrypted with the shared key and zero padding. Exceptions are caught,
						// and the failure is reported below through LastError.
						packageList = SyberioUtils.DeserializeObjectFromStream<PackageList>(stream,
							SyberioUtils.IOSettings.Json | SyberioUtils.IOSettings.Encrypt, key, PaddingMode.Zeros);
					}
				} 
				catch (Exception e)
				{
					LastError = "Error parsing package list, perhaps php returned an error: " + e.Message + www.text;
				}
				if (null == packageList)
				{
					if (false == string.IsNullOrEmpty(LastError))
					{
						Debug.Log(LastError);
					}
					else
					{
						Debug.LogWarning("Unknown error parsing package list: " + www.text);
					}
					CurrentState = State.Error;
					yield break;
				}

				Log("Fetched package list: " + this.packageList.ToString());

				// FetchPackageList (4) > Busy (3) would trip ValidateAllPackages' guard, while
				// Invalid (3) does not. Invalid is not terminal, so this change saves nothing.
				CurrentState = State.Invalid; // reset the state so ValidateAllPackages doesn't just exit now.
				yield return StartCoroutine(ValidateAllPackages());

				// The raw encrypted bytes are written to CachePath/packageList, replacing the old
				// file, only after validation did not end in Error.
				// UnpackPreviouslyDownloadedPackages reads this file when a later handshake fails.
				if (CurrentState != State.Error)
				{
					try
					{
						String packageListPath = Path.Combine(CachePath, "packageList");
						if (File.Exists(packageListPath))
							File.Delete(packageListPath);
						using (FileStream packageListFile = File.Create(packageListPath))
						{
							packageListFile.Write(packageListBytes, 0, packageListBytes.Length);
						}
					}
					catch (Exception e)
					{
						LastError = "Error saving package list: " + e.Message + " \nwww.Text:" + www.text;
						Debug.LogWarning(LastError);
						CurrentState = State.Error;
						yield break;
					}
				} // CurrentState != State.Error
			} // null != packageListBytes && packageListBytes.Length > 0
			else
			{
				// A reply with no bytes counts as an error too.
				LastError = "Empty response fetching package list";
				Debug.LogWarning(LastError);
				CurrentState = State.Error;
			}
		} // if !PostDiagnostic

    }

    IEnumerator ValidateAllPackages()
    {
        // Same guard as the unforced validation, with no way to force it.
        if (currentState > State.Busy || currentState == State.Error)
        {
            yield break;
        }

        // A null list goes straight to unpacking, which does nothing, and then to UpToDate.
        if (null != packageList && null != packageList.Packages)
        {
            CurrentState = State.ValidatePackages;

            SyberioUtils.IOSettings settings = SyberioUtils.IOSettings.Json | SyberioUtils.IOSettings.UseMeta;
            if (CompressInfoFiles)
                settings |= SyberioUtils.IOSettings.Compress;

            foreach (ClientPackage info in packageList.Packages)
            {
                // Packages with unsafe names keep Validated false and are neither fetched nor
                // unpacked.
                info.Validated = false;
                if (!IsPackageNameInsideFolders(info.Name))
                {
                    Debug.LogWarning("Skipping package with invalid name: " + info.Name);
                    continue;
                }
                string packagePath = Path.Combine(CachePath, info.Name);

                // Check whether the package exists or is up to date
                if (false == SkipClientCache)
                {
                    Exception ex;
                    // See if we already have a package info
					ClientPackage cachedInfo = SyberioUtils.LoadObjectFromFileWithMetaFile<ClientPackage>(info.InfoCachePath, out ex);
                    // A package counts as current when its saved info has the same Version and no
                    // directory occupies its archive path. Cached 2.1 against a listed 2.1 skips
                    // the download; a listed 2.2 falls through. A failed load leaves cachedInfo
                    // null.
                    if (cachedInfo != null &&
                        cachedInfo.Version == info.Version &&
						!Directory.Exists(packagePath))
                    {
                        Log("Package " + info.Name + " up to date.");
                        info.Validated = true;
                        continue;
                    }
                }

                // Check whether the package is compatible
                if (AppVersionObj < info.MinAppVersion)
                {
                    Log("Package " + info.Name + " incompatible with current app version, skipping.");
                    info.Validated = true;
                    continue;
                }

                // FetchPackage creates a file at this path, and a file cannot coexist with a
                // directory of the same name.
                if (Directory.Exists(packagePath))
                {
                    info.Validated = false;
                    Directory.Delete(packagePath, true);
                }


                // Fetch the package
                if (false == info.Validated)
                {
                    Log("Package " + info.Name + " out of date, fetching new version.");
                    yield return StartCoroutine(FetchPackage(info));

                    // A failed fetch ends the whole pass in Error without unpacking. Otherwise the
                    // state returns from FetchPackage to ValidatePackages, and the info is saved
                    // so the next run recognises the package as current.
                    if (CurrentState == State.Error)
                    {
                        yield break;
                    }
                    CurrentState = State.ValidatePackages;

                    // Cache the package listing
                    SyberioUtils.SaveObjectToFile(info, info.InfoCachePath, settings);
                }
            }
        }

        // unpack the cached packages we just validated.
        UnpackAllPackages();

        // DONE :)
        CurrentState = State.UpToDate;
    }

    /// <summary>
    /// Unpacks every safely named package whose archive file exists, whether it was fetched now,
    /// fetched earlier, or skipped as incompatible. A failing unpack sets Error, but the loop
    /// continues.
    /// </summary>
    private void UnpackAllPackages()
    {
        if (null != packageList && null != packageList.Packages)
        {
            SyberioUtils.IOSettings settings = SyberioUtils.IOSettings.Json | SyberioUtils.IOSettings.UseMeta;
            if (CompressInfoFiles)
                settings |= SyberioUtils.IOSettings.Compress;

            foreach (ClientPackage info in packageList.Packages)
            {
                if (!IsPackageNameInsideFolders(info.Name))
                    continue;
                string archivePath = Path.Combine(CachePath, info.Name);
				if (File.Exists(archivePath))
                    UnpackPackage(info);
            }

            DecodeBuffer = null;
        }
    }

    /// <summary>
    /// If the saved file is missing, the in-memory packageList (possibly null) is unpacked instead.
    /// A decrypt failure sets Error and unpacks nothing.
    /// </summary>
    private void UnpackPreviouslyDownloadedPackages()
    {
        string packageListPath = Path.Combine(CachePath, "packageList");

        // Load and unpack the previously fetched package list
        if (File.Exists(packageListPath))
        {
            try
            {
                using (Stream packageListFile = File.Open(packageListPath, FileMode.Open))
                {
                    byte[] key = SyberioUtils.CombineArrays(DownloadBuffer1, DownloadBuffer2);
                    packageList = SyberioUtils.DeserializeObjectFromStream<PackageList>(packageListFile,
                        SyberioUtils.IOSettings.Json | SyberioUtils.IOSettings.Encrypt, key, PaddingMode.Zeros);
                }
            } 
            catch (Exception e)
            {
                LastError = "Error parsing package list: " + e.Message + www.text;
                Debug.LogWarning(LastError);
                CurrentState = State.Error;
                return;
            }
        }

        UnpackAllPackages();
    }

    /// <summary>
    /// Requests the encrypted form of one package version and stores the body unchanged at
    /// CachePath/Name, replacing any earlier file; decryption waits for UnpackPackage. Validated is
    /// set only after the write.
    /// </summary>
    IEnumerator FetchPackage(ClientPackage info)
    {
        CurrentState = State.FetchPackage;

        WWWForm form = new WWWForm();
        AddCommonFieldsToForm(form);
        form.AddField("action", "fP");
        form.AddField("packageVersionId", info.PackageVersionId);
        form.AddField("encrypted", 1);

        www = new UnityWWW(Url, form);
        yield return StartCoroutine(www.WaitWithTimout(WwwTimeout));
        if (!www.isDone)
        {
            www.Dispose();
            LastError = "Timeout fetching package " + info.Name;
            Debug.LogWarning(LastError);
            CurrentState = State.Error;
            yield break;
        }
        if (!string.IsNullOrEmpty(www.error))
        {
            LastError = "Error fetching package " + info.Name + ": " + www.error;
            Debug.LogWarning(LastError);
            CurrentState = State.Error;
            yield break;
        }

        string packagePath = Path.Combine(CachePath, info.Name);
        if (File.Exists(packagePath))
        {
            File.Delete(packagePath);
        }
        using (Stream packageFile = File.Create(packagePath))
        {
            packageFile.Write(www.bytes, 0, www.bytes.Length);
        }

        info.Validated = true;
    }

    /// <summary>
    /// Returns true on success; on failure it records LastError, sets Error and returns false. It
    /// decrypts the archive with the shared key into a temporary Name.zip, extracts the entries
    /// into DataPath/Name overwriting existing files, then deletes the temporary zip. The encrypted
    /// archive stays for future runs.
    /// </summary>
    bool UnpackPackage(ClientPackage info)
    {
        string archivePath = Path.Combine(CachePath, info.Name);

        switch (info.Type)
        {
            case PackageType.Zip:
                {
                    Log("Unpacking zip package " + info.Name + ", unzipping to " + CachePath);
                    try
                    {
                        using (Stream sourceStream = File.Open(archivePath, FileMode.Open))
                        {
                            byte[] key = SyberioUtils.CombineArrays(DownloadBuffer1, DownloadBuffer2);
                            using (Stream decryptedStream = SyberioUtils.GetDecryptedReadStream(sourceStream, key, PaddingMode.Zeros))
                            {
                                // It must be a seekable stream, so we first need to copy to a file
                                string zipPath = Path.Combine(CachePath, info.Name + ".zip");
                                using (Stream outputStream = File.Open(zipPath, FileMode.Create))
                                {
                                    SyberioUtils.CopyStream(decryptedStream, outputStream, 9632);
                                }

                                // Removes a directory that may sit at the archive path; the
                                // archive itself is a file and is unaffected.
                                if (Directory.Exists(archivePath))
                                    Directory.Delete(archivePath, true);
                                using (ZipFile zipFile = ZipFile.Read(zipPath))
                                {
                                    string extractPath = Path.Combine(DataPath, info.Name);
                                    foreach (ZipEntry entry in zipFile)
                                    {
                                        // Each entry is checked against the extract folder. Under
                                        // CMSData/pkg, an entry "../other/x" resolves outside it
                                        // and is skipped with a warning, while "img/a.png" is
                                        // extracted.
                                        if (IsPathInsideFolder(extractPath, Path.Combine(extractPath, entry.FileName)))
                                        {
                                            entry.Extract(extractPath, ExtractExistingFileAction.OverwriteSilently);
                                        }
                                        else
                                        {
                                            Debug.LogWarning("Skipping entry outside package folder in " + info.Name + ": " + entry.FileName);
                                        }
                                    }
                                }

                                File.Delete(zipPath);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LastError = "Error extracting package " + info.Name + ": " + e.Message;
                        Debug.LogWarning(LastError);
                        CurrentState = State.Error;
                        return false;
                    }
                }
                break;

            default:
                {
                    LastError = "Invalid package type in package " + info.Name + ": " + info.Type;
                    Debug.LogWarning(LastError);
                    CurrentState = State.Error;
                    return false;
                }
        }

        return true;
    }

    /// <summary>
    /// Both paths are normalised with GetFullPath, and the folder gets exactly one trailing
    /// separator. Folder /d/pkg therefore accepts /d/pkg/a but rejects /d/pkg2/a and the folder
    /// itself. The comparison is ordinal and case-sensitive, and any exception from bad characters
    /// yields false.
    /// </summary>
    private static bool IsPathInsideFolder(string folder, string path)
    {
        try
        {
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// A package name must resolve strictly inside both CachePath and DataPath. "fonts" passes,
    /// while null, empty, "." or "../x" fail, and so does a rooted name pointing elsewhere, because
    /// Path.Combine then returns that name itself.
    /// </summary>
    private static bool IsPackageNameInsideFolders(string name)
    {
        if (string.IsNullOrEmpty(name))
            return false;
        try
        {
            return IsPathInsideFolder(CachePath, Path.Combine(CachePath, name))
                && IsPathInsideFolder(DataPath, Path.Combine(DataPath, name));
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Every request carries these fields; skipCache and diagnostic are sent only when their flags
    /// are on.
    /// </summary>
    private void AddCommonFieldsToForm(WWWForm form)
    {
        if (SkipServerCache)
        {
            form.AddField("skipCache", 1);
        }
        if (PostDiagnostic)
        {
            form.AddField("diagnostic", 1);
        }
        form.AddField("apiVersion", API_Version);
        form.AddField("appVersion", AppVersionObj.ToString());
        form.AddField("deviceUniqueId", SyberioUtils.DeviceId);
        form.AddField("productId", ProductId);
    }

    /// <summary>
    /// Adds one field per entry, label0, label1 and so on, in array order.
    /// </summary>
    private void AddProductLabelsToForm(WWWForm form)
    {
        if (null != ProductLabels)
        {
            int idx = 0;
            foreach (string label in this.ProductLabels)
            {
                form.AddField("label" + idx, label);
                idx++;
            }
        }
    }

    /// <summary>
    /// Uploads the data to Syberio CMS. This data, if retrieved, will downoad as a zip file.
    /// </summary>
    public void UploadData(byte[] data, string name)
    {
        // Fire-and-forget; the outcome shows up only in LastError and CurrentState.
        StartCoroutine(UploadDataCoroutine(data, name));
    }

    IEnumerator UploadDataCoroutine(byte[] data, string name)
    {
        // A missing name becomes the app version, a new GUID and ".zip", for example
        // "1.2.0_<guid>.zip".
        if (string.IsNullOrEmpty(name))
            name = AppVersionObj.ToString() + "_" + Guid.NewGuid().ToString() + ".zip";

        WWWForm form = new WWWForm();
        AddCommonFieldsToForm(form);
        form.AddField("action", "sF");
        form.AddField("fileName", name);
        form.AddBinaryData("fileData", data);

        Log("Submitting data withe filenam " + name);

        // A local request, so Progress and the shared www field are untouched. A failure sets
        // Error, which afterwards stops unforced handshakes and all validation.
        UnityWWW upWww = new UnityWWW(Url, form);
        yield return StartCoroutine(upWww.WaitWithTimout(WwwTimeout));
        if (!upWww.isDone)
        {
            upWww.Dispose();
            LastError = "Timeout submitting data";
            Debug.LogWarning(LastError);
            CurrentState = State.Error;
            yield break;
        }
        if (!string.IsNullOrEmpty(upWww.error))
        {
            Debug.LogWarning("Error submitting data: " + upWww.error);
            LastError = upWww.error;
            CurrentState = State.Error;
        }
    }

    /// <summary>
    /// Uploads all app-specific save data to SyberioCMS. 
    /// </summary>
    public void UploadAllSaveData(string name)
    {
		// Zips the whole save-data folder to a temporary file, reads it fully into memory, hands
		// the bytes to UploadData and deletes the file. Any failure is logged, and nothing is
		// sent.
		if (InstanceExists)
		{
			try
			{
				string path = Path.Combine(Application.persistentDataPath, "SyberioCMSClientUpload.dat");
				if (File.Exists(path)) File.Delete(path);
				using (ZipFile zip = new ZipFile(path))
				{
					zip.AddDirectory(SyberioUtils.SaveDataPath);
					zip.Save();
				}
				using (FileStream fs = File.OpenRead(path))
				{
					byte[] buffer = new byte[fs.Length];
					// The temporary file can be deleted right after this, because the started
					// upload already holds the buffer.
					fs.Read(buffer, 0, (int)fs.Length);
					UploadData(buffer, name);
				}
				File.Delete(path);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Failed to upload save data to CMS: " + e.Message);
			}
		}
    }

    public void ValidateStoreKitReceipt(string receipt, Action<string, string, ValidationResponse> onComplete = null)
    {
        // Each platform entry point sends its own action code; for Amazon the userId travels in
        // the signature field.
        StartCoroutine(ValidatePurchaseCoroutine(receipt, null, "vSKR", onComplete));
    }
    public void ValidateGooglePlaySignature(string purchaseData, string signature, Action<string, string, ValidationResponse> onComplete = null)
    {
        StartCoroutine(ValidatePurchaseCoroutine(purchaseData, signature, "vGPS", onComplete));
    }
    public void ValidateAmazonToken(string token, string userId, Action<string, string, ValidationResponse> onComplete = null)
    {
        StartCoroutine(ValidatePurchaseCoroutine(token, userId, "vAPT", onComplete));
    }


    /// <summary>
    /// An empty purchaseData throws before any request is made, and no callback runs. Without an
    /// explicit callback, OnValidationComplete as it stands at this moment is used.
    /// </summary>
    IEnumerator ValidatePurchaseCoroutine(string purchaseData, string signature, string action, Action<string, string, ValidationResponse> onComplete)
    {
        if(string.IsNullOrEmpty(purchaseData))
        {
            throw new ArgumentException("Missing purchaseData");
        }
        if(null == onComplete)
        {
            onComplete = OnValidationComplete;
        }

        // Set up form
        WWWForm form = new WWWForm();
        AddCommonFieldsToForm(form);
        form.AddField("action", action);
        form.AddField("purchaseData", purchaseData);
        if (!string.IsNullOrEmpty(signature))
        {
            form.AddField("signature", signature);
        }

        Log("Attempting to validate purchase for purchaseData " + purchaseData);
        UnityWWW validateWww = new UnityWWW(Url, form);
        yield return StartCoroutine(validateWww.WaitWithTimout(WwwTimeout));

        // Starts as Unknown and carries the request's purchaseData. It is kept for timeouts,
        // transport errors, empty bodies and replies whose PurchaseData differs, so the callback
        // always receives a response object.
        ValidationResponse response = new ValidationResponse();
        response.PurchaseData = purchaseData;

        if (!validateWww.isDone)
        {
            validateWww.Dispose();
            response.ErrMsg = LastError = "Timeout performing validation";
            Debug.LogWarning(LastError);
        }
        else if (!string.IsNullOrEmpty(validateWww.error))
        {
            Debug.LogWarning("Error performing validation: " + validateWww.error);
            response.ErrMsg = LastError = validateWww.error;
        }
        else if (null != validateWww.bytes && validateWww.bytes.Length > 0)
        {
            // Response is encrypted with the shared key.
            using (Stream stream = new MemoryStream(validateWww.bytes))
            {
                byte[] key = SyberioUtils.CombineArrays(DownloadBuffer1, DownloadBuffer2);
                ValidationResponse receivedResponse = SyberioUtils.DeserializeObjectFromStream<ValidationResponse>(stream,
                    SyberioUtils.IOSettings.Json | SyberioUtils.IOSettings.Encrypt, key, PaddingMode.Zeros);

                // make sure this is a response for the expected purchase data (in case there are two simultaneous requests going on)
                if (null != receivedResponse && purchaseData == receivedResponse.PurchaseData)
                {
                    response = receivedResponse;

                    // Check for error
                    if (response.ErrNo != 0)
                    {
                        LastError = "Server error validating receipt: (" + response.ErrNo + ") " + response.ErrMsg;
                        Debug.LogWarning(LastError);
                    }
                }
            }
        }
        else
        {
            response.ErrMsg = LastError = "Empty response validating token";
            Debug.LogWarning(LastError);
        }

        Log("Validation result was " + response.ValidationState + " for purchaseData " + purchaseData);

        // Runs for every outcome that reaches this point, errors included, and passes the original
        // signature argument.
        if (null != onComplete)
        {
            onComplete(purchaseData, signature, response);
        }
    }

    /// <summary>
    /// Updates the settings for sending Push Notifications
    /// </summary>
    /// <param name="deviceToken">NSData as a blob</param>
    /// <param name="canAlert">True to send alert notifications</param>
    /// <param name="canBadge">True to send badging notifications</param>
    /// <param name="canSound">True to send sound notifications</param>
    public void UpdatePushPermissions(string deviceToken, bool canAlert, bool canBadge, bool canSound)
    {
        // Fire-and-forget: false flags are omitted rather than sent as 0, and the result is never
        // read.
        WWWForm form = new WWWForm();
        AddCommonFieldsToForm(form);
        form.AddField("action", "uPP");
        if (!string.IsNullOrEmpty(deviceToken))
        {
            form.AddField("deviceToken", deviceToken);
        }
        if (canAlert)
        {
            form.AddField("canAlert", 1);
        }
        if (canBadge)
        {
            form.AddField("canBadge", 1);
        }
        if (canSound)
        {
            form.AddField("canSound", 1);
        }

        UnityWWW uppWww = new UnityWWW(Url, form);
        StartCoroutine(uppWww.WaitWithTimout(WwwTimeout));
    }

    /// <summary>
    /// Updates the the product install to relate to a user against an auth service and id.
    /// Consult the Unity documentation to see how to obtain these from Social or other auth services.
    /// </summary>
    /// <param name="authService">Authentication service.</param>
    /// <param name="userId">User ID.</param>
    /// <param name="userName">The user name (optional).</param>
    public void UpdateProductInstallUser(string authService, string userId, string userName)
    {
        // Sends nothing unless both authService and userId are non-empty; userName is optional.
        if (!string.IsNullOrEmpty(authService) && !string.IsNullOrEmpty(userId))
        {
            WWWForm form = new WWWForm();
            AddCommonFieldsToForm(form);
            form.AddField("action", "uPIU");
            form.AddField("authService", authService);
            form.AddField("userId", userId);
            if (!string.IsNullOrEmpty(userName))
            {
                form.AddField("userName", userName);                   
            }

            UnityWWW uiuWww = new UnityWWW(Url, form);
            StartCoroutine(uiuWww.WaitWithTimout(WwwTimeout));
        }
    }

    /// <summary>
    /// Can be called if the present device was detected to be jailbroken, hacked, so that we store this
    /// data for analytics. Should always be called at least once on a hacked device.
    /// </summary>
    public void ReportHack()
    {
        // Fire-and-forget report that carries only the common fields.
        WWWForm form = new WWWForm();
        AddCommonFieldsToForm(form);
        form.AddField("action", "rH");
        UnityWWW rhWww = new UnityWWW(Url, form);
        StartCoroutine(rhWww.WaitWithTimout(WwwTimeout));
    }

    public void GetEarnedOffers(Action<EarnedOffers> onComplete, bool consumeOffers = true)
    {
        StartCoroutine(GetEarnedOffersCoroutine(onComplete, consumeOffers));
    }

    IEnumerator GetEarnedOffersCoroutine(Action<EarnedOffers> onComplete, bool consumeOffers)
    {
        // Polls once per frame while IsBusy, which includes the initial Invalid state, then sends
        // only if the client is not in Error; otherwise offers stays null.
        EarnedOffers offers = null;

        // wait until we're not busy
        while (IsBusy)
            yield return null;

        if (CurrentState != State.Error)
        {
            // Set up form
            WWWForm form = new WWWForm();
            AddCommonFieldsToForm(form);
            form.AddField("action", "gEO");
            // Consuming is the server's default; only a false request sends consumeOffers=0.
            if (false == consumeOffers)
            {
                form.AddField("consumeOffers", "0");
            }


            // This local hides the shared www field, so Progress is not affected.
            UnityWWW www = new UnityWWW(Url, form);
            Log("Getting earned offers");
            yield return StartCoroutine(www.WaitWithTimout(WwwTimeout));
            if (!www.isDone)
            {
                www.Dispose();
                LastError = "Timeout getting offers";
                Debug.LogWarning(LastError);
            }
            else if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogWarning("Error getting offers: " + www.error);
                LastError = www.error;
            }
            else
            {
                Log("Offer response was: " + www.text);

                // reset last error before attempting to parse new response.
                LastError = null;
                // An empty body leaves offers null without setting an error; decrypt failures set
                // LastError.
                try
                {
                    if (null != www.bytes && www.bytes.Length > 0)
                    {
                        using (Stream stream = new MemoryStream(www.bytes))
                        {
                            byte[] key = SyberioUtils.CombineArrays(DownloadBuffer1, DownloadBuffer2);
                            offers = SyberioUtils.DeserializeObjectFromStream<EarnedOffers>(stream,
                                SyberioUtils.IOSettings.Json | SyberioUtils.IOSettings.Encrypt, key, PaddingMode.Zeros);
                        }
                    }
                }
                catch (Exception e)
                {
                    LastError = "Error getting offers response: " + e.Message;
                }
            }
        }

        // Execute callback even if we have an error
        onComplete(offers);
    }



    #region SyberioDebugMenu.Section implementation
    /// <summary>
    /// Draws only when the section helper reports it open. Each toggle applies to the next request,
    /// and Get Offers asks without consuming them.
    /// </summary>
    public void OnDebugMenuGui()
    {
        if (sectionHelper.OnDebugMenuGui())
        {
            // The previous GUI colour is restored after each tinted label so other sections are
            // not recoloured.
            Color originalColor = GUI.color;
            GUI.color = Color.green;
            GUILayout.Label("Current State: " + currentState.ToString());
            GUI.color = originalColor;

            if ( false == string.IsNullOrEmpty(LastError) )
            {
                GUI.color = Color.red;
                GUILayout.Label("Last Error: " + LastError);
                GUI.color = originalColor;
            }

            if (GUILayout.Button("Logging: " + (DebugLogging ? "On" : "Off")))
            {
                DebugLogging = !DebugLogging;
            }

            if (GUILayout.Button("Client Cache: " + (SkipClientCache ? "Skip" : "Use")))
            {
                SkipClientCache = !SkipClientCache;
            }

            if (GUILayout.Button("Server Cache: " + (SkipServerCache ? "Skip" : "Use")))
            {
                SkipServerCache = !SkipServerCache;
            }
            if (GUILayout.Button("Post Diag: " + (PostDiagnostic ? "On" : "Off")))
            {
                PostDiagnostic = !PostDiagnostic;
            }

            if (GUILayout.Button("Get Offers"))
            {
                GetEarnedOffers(DebugEarnedOffersCallback, false);
            }

        }
    }

    /// <summary>
    /// A null result keeps the previous debug output.
    /// </summary>
    public void DebugEarnedOffersCallback(EarnedOffers offers)
    {
        if (null != offers)
        {
            sectionHelper.DebugOutput = offers.ToString();
        }
    }

    public void OnDebugInfoGui() 
    {

    }
    #endregion
}
