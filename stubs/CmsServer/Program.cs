// Stand-in for the game's content server: the command line that starts it.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

/// <summary>
/// dotnet run --project stubs/CmsServer -- --packages DIR (--key TEXT | --key-base64 B64) [--port N]
///   [--data DIR] [--accept-receipt PURCHASEDATA]... [--offer-bundle PRODUCTID]...
///   [--offer-currency ID:AMOUNT]... [--handshake-message TEXT] [--block-app] [--quiet]
/// Prints "Listening on http://127.0.0.1:PORT/" and serves until Ctrl+C or SIGTERM.
/// </summary>
internal static class CmsServerProgram
{
	private static int Main( string[] args )
	{
		string packagesFolder = null;
		byte[] key = null;
		int port = 0;
		string dataFolder = null;
		bool quiet = false;
		System.Collections.Generic.List<Action<CmsServer>> setup = new System.Collections.Generic.List<Action<CmsServer>>();

		try
		{
			for ( int i = 0; i < args.Length; i++ )
			{
				string arg = args[i];
				switch ( arg )
				{
					case "--packages":
						packagesFolder = Path.GetFullPath( Next( args, ref i ) );
						break;
					case "--key":
						key = CmsServer.KeyBytes( Next( args, ref i ) );
						break;
					case "--key-base64":
						key = Convert.FromBase64String( Next( args, ref i ) );
						break;
					case "--port":
						port = int.Parse( Next( args, ref i ), CultureInfo.InvariantCulture );
						break;
					case "--data":
						dataFolder = Path.GetFullPath( Next( args, ref i ) );
						break;
					case "--accept-receipt":
					{
						string receipt = Next( args, ref i );
						setup.Add( s => s.AcceptReceipt( receipt ) );
						break;
					}
					case "--offer-bundle":
					{
						string bundle = Next( args, ref i );
						setup.Add( s => s.AddEarnedBundle( bundle ) );
						break;
					}
					case "--offer-currency":
					{
						string[] parts = Next( args, ref i ).Split( ':' );
						int currencyId = int.Parse( parts[0], CultureInfo.InvariantCulture );
						int amount = int.Parse( parts[1], CultureInfo.InvariantCulture );
						setup.Add( s => s.AddEarnedCurrency( currencyId, amount ) );
						break;
					}
					case "--handshake-message":
					{
						string message = Next( args, ref i );
						setup.Add( s => s.HandshakeMessage = message );
						break;
					}
					case "--block-app":
						setup.Add( s => s.BlockApp = true );
						break;
					case "--quiet":
						quiet = true;
						break;
					default:
						throw new ArgumentException( "Unknown option " + arg );
				}
			}
			if ( packagesFolder == null || key == null || key.Length == 0 )
			{
				throw new ArgumentException( "--packages and a non-empty --key or --key-base64 are needed." );
			}
		}
		catch ( Exception e ) when ( e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is OverflowException )
		{
			Console.Error.WriteLine( e.Message );
			Console.Error.WriteLine( "Usage: CmsServer --packages DIR (--key TEXT | --key-base64 B64) [--port N] [--data DIR]"
				+ " [--accept-receipt DATA] [--offer-bundle ID] [--offer-currency ID:AMOUNT] [--handshake-message TEXT] [--block-app] [--quiet]" );
			return 2;
		}

		using ( CmsServer server = new CmsServer( packagesFolder, key, port, dataFolder ) )
		{
			if ( !quiet )
			{
				server.Log = line => Console.WriteLine( line );
			}
			foreach ( Action<CmsServer> step in setup )
			{
				step( server );
			}
			server.Start();
			Console.WriteLine( "Listening on " + server.BaseAddress );
			foreach ( CmsPackage package in server.ListPackages() )
			{
				Console.WriteLine( "Package " + package.Name + " " + package.Version + " (" + package.PackageVersionId + ", " + package.ZipBytes.Length + " bytes)" );
			}

			ManualResetEventSlim stop = new ManualResetEventSlim( false );
			Console.CancelKeyPress += ( sender, e ) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			AppDomain.CurrentDomain.ProcessExit += ( sender, e ) => stop.Set();
			stop.Wait();
			server.Stop();
		}
		return 0;
	}

	private static string Next( string[] args, ref int i )
	{
		if ( i + 1 >= args.Length )
		{
			throw new ArgumentException( "Option " + args[i] + " needs a value." );
		}
		i++;
		return args[i];
	}
}
