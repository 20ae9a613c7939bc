// Stand-in for the game's content server: reading the client's posted forms (url-encoded fields, or multipart with files).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

/// <summary>
/// The fields of one posted form. Text fields come from an application/x-www-form-urlencoded
/// body (or the query string), or from multipart/form-data parts; a multipart part may also
/// carry file bytes (the client's "fileData").
/// </summary>
public sealed class CmsForm
{
	private readonly Dictionary<string, string> fields = new Dictionary<string, string>( StringComparer.Ordinal );
	private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>( StringComparer.Ordinal );

	public IReadOnlyDictionary<string, string> Fields
	{
		get { return fields; }
	}

	public IReadOnlyDictionary<string, byte[]> Files
	{
		get { return files; }
	}

	/// <summary>
	/// The text of a field, or null when it was not sent.
	/// </summary>
	public string this[string name]
	{
		get
		{
			string value;
			return fields.TryGetValue( name, out value ) ? value : null;
		}
	}

	public byte[] GetFile( string name )
	{
		byte[] data;
		return files.TryGetValue( name, out data ) ? data : null;
	}

	/// <summary>
	/// True when the field was sent as "1" (the client's flags: skipCache, diagnostic, encrypted...).
	/// </summary>
	public bool IsSet( string name )
	{
		string value = this[name];
		return value != null && value.Trim() == "1";
	}

	public static CmsForm Parse( string contentType, byte[] body, string query )
	{
		CmsForm form = new CmsForm();
		if ( !string.IsNullOrEmpty( query ) )
		{
			form.ParseUrlEncoded( query.TrimStart( '?' ) );
		}
		if ( body == null || body.Length == 0 )
		{
			return form;
		}
		string boundary = GetBoundary( contentType );
		if ( boundary != null )
		{
			form.ParseMultipart( body, boundary );
		}
		else
		{
			form.ParseUrlEncoded( Encoding.UTF8.GetString( body ) );
		}
		return form;
	}

	private void ParseUrlEncoded( string text )
	{
		foreach ( string pair in text.Split( '&', StringSplitOptions.RemoveEmptyEntries ) )
		{
			int equals = pair.IndexOf( '=' );
			string name = WebUtility.UrlDecode( equals < 0 ? pair : pair.Substring( 0, equals ) );
			string value = equals < 0 ? string.Empty : WebUtility.UrlDecode( pair.Substring( equals + 1 ) );
			fields[name] = value;
		}
	}

	private static string GetBoundary( string contentType )
	{
		if ( contentType == null || contentType.IndexOf( "multipart/", StringComparison.OrdinalIgnoreCase ) < 0 )
		{
			return null;
		}
		foreach ( string parameter in contentType.Split( ';' ) )
		{
			string trimmed = parameter.Trim();
			if ( trimmed.StartsWith( "boundary=", StringComparison.OrdinalIgnoreCase ) )
			{
				return trimmed.Substring( "boundary=".Length ).Trim().Trim( '"' );
			}
		}
		return null;
	}

	private void ParseMultipart( byte[] body, string boundary )
	{
		byte[] delimiter = Encoding.ASCII.GetBytes( "--" + boundary );
		int position = IndexOf( body, delimiter, 0 );
		while ( position >= 0 )
		{
			int partStart = position + delimiter.Length;
			// "--" right after a delimiter ends the body.
			if ( partStart + 1 < body.Length && body[partStart] == '-' && body[partStart + 1] == '-' )
			{
				break;
			}
			partStart = SkipLineBreak( body, partStart );
			int next = IndexOf( body, delimiter, partStart );
			if ( next < 0 )
			{
				break;
			}
			int partEnd = next;
			// The line break before a delimiter belongs to the delimiter.
			if ( partEnd >= 2 && body[partEnd - 2] == '\r' && body[partEnd - 1] == '\n' )
			{
				partEnd -= 2;
			}
			else if ( partEnd >= 1 && body[partEnd - 1] == '\n' )
			{
				partEnd -= 1;
			}
			ReadPart( body, partStart, partEnd );
			position = next;
		}
	}

	private void ReadPart( byte[] body, int start, int end )
	{
		int headerEnd = IndexOf( body, Encoding.ASCII.GetBytes( "\r\n\r\n" ), start );
		int dataStart;
		if ( headerEnd >= 0 && headerEnd < end )
		{
			dataStart = headerEnd + 4;
		}
		else
		{
			headerEnd = IndexOf( body, Encoding.ASCII.GetBytes( "\n\n" ), start );
			if ( headerEnd < 0 || headerEnd >= end )
			{
				return;
			}
			dataStart = headerEnd + 2;
		}
		string headers = Encoding.UTF8.GetString( body, start, headerEnd - start );
		string name = null;
		bool isFile = false;
		foreach ( string line in headers.Split( '\n' ) )
		{
			string header = line.Trim();
			if ( !header.StartsWith( "Content-Disposition:", StringComparison.OrdinalIgnoreCase ) )
			{
				continue;
			}
			foreach ( string parameter in header.Split( ';' ) )
			{
				string trimmed = parameter.Trim();
				if ( trimmed.StartsWith( "name=", StringComparison.OrdinalIgnoreCase ) )
				{
					name = trimmed.Substring( 5 ).Trim( '"' );
				}
				else if ( trimmed.StartsWith( "filename=", StringComparison.OrdinalIgnoreCase ) )
				{
					isFile = true;
				}
			}
		}
		if ( name == null )
		{
			return;
		}
		byte[] data = new byte[Math.Max( 0, end - dataStart )];
		Array.Copy( body, dataStart, data, 0, data.Length );
		if ( isFile )
		{
			files[name] = data;
		}
		else
		{
			fields[name] = Encoding.UTF8.GetString( data );
		}
	}

	private static int SkipLineBreak( byte[] body, int position )
	{
		if ( position < body.Length && body[position] == '\r' )
		{
			position++;
		}
		if ( position < body.Length && body[position] == '\n' )
		{
			position++;
		}
		return position;
	}

	private static int IndexOf( byte[] haystack, byte[] needle, int start )
	{
		if ( start > haystack.Length )
		{
			return -1;
		}
		int found = haystack.AsSpan( start ).IndexOf( needle );
		return found < 0 ? -1 : start + found;
	}
}
