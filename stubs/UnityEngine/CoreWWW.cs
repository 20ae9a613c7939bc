// Stand-in for the Unity engine: WWW and WWWForm (real HTTP through .NET's HttpClient on a background task).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		sealed class Field
		{
			public string Name;
			public byte[] Data;
			public string FileName;
			public string MimeType;
		}

		readonly List<Field> m_Fields = new List<Field>();
		readonly string m_Boundary;
		bool m_ContainsFiles;

		public WWWForm()
		{
			m_Boundary = "----UnityForm" + Guid.NewGuid().ToString("N").Substring(0, 24);
		}

		public void AddField(string fieldName, string value)
		{
			AddField(fieldName, value, Encoding.UTF8);
		}

		public void AddField(string fieldName, string value, Encoding e)
		{
			Field f = new Field();
			f.Name = fieldName;
			f.Data = (e ?? Encoding.UTF8).GetBytes(value ?? "");
			// The part always says utf-8, even when e is another encoding; Unity names e's own
			// charset here.
			f.MimeType = "text/plain; charset=\"utf-8\"";
			m_Fields.Add(f);
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			AddBinaryData(fieldName, contents, null, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			AddBinaryData(fieldName, contents, fileName, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			m_ContainsFiles = true;
			Field f = new Field();
			f.Name = fieldName;
			f.Data = contents ?? new byte[0];
			f.FileName = fileName ?? (fieldName + ".dat");
			f.MimeType = mimeType ?? "application/octet-stream";
			m_Fields.Add(f);
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				h["Content-Type"] = m_ContainsFiles ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded";
				return h;
			}
		}

		// The body: url-encoded fields, or multipart when binary data was added.
		public byte[] data
		{
			get
			{
				MemoryStream ms = new MemoryStream();
				if (!m_ContainsFiles)
				{
					StringBuilder sb = new StringBuilder();
					foreach (Field f in m_Fields)
					{
						if (sb.Length > 0)
						{
							sb.Append('&');
						}
						sb.Append(WebUtility.UrlEncode(f.Name)).Append('=').Append(WebUtility.UrlEncode(Encoding.UTF8.GetString(f.Data)));
					}
					byte[] b = Encoding.UTF8.GetBytes(sb.ToString());
					ms.Write(b, 0, b.Length);
					return ms.ToArray();
				}
				foreach (Field f in m_Fields)
				{
					StringBuilder head = new StringBuilder();
					head.Append("--").Append(m_Boundary).Append("\r\n");
					head.Append("Content-Type: ").Append(f.MimeType).Append("\r\n");
					head.Append("Content-disposition: form-data; name=\"").Append(f.Name).Append('"');
					if (f.FileName != null)
					{
						head.Append("; filename=\"").Append(f.FileName).Append('"');
					}
					head.Append("\r\n\r\n");
					byte[] hb = Encoding.UTF8.GetBytes(head.ToString());
					ms.Write(hb, 0, hb.Length);
					ms.Write(f.Data, 0, f.Data.Length);
					ms.Write(new byte[] { 13, 10 }, 0, 2);
				}
				byte[] tail = Encoding.UTF8.GetBytes("--" + m_Boundary + "--\r\n");
				ms.Write(tail, 0, tail.Length);
				return ms.ToArray();
			}
		}
	}

	public sealed class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient();

		readonly string m_Url;
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		volatile bool m_IsDone;
		byte[] m_Bytes = new byte[0];
		string m_Error;
		string m_Text;
		Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
		bool m_Disposed;

		public WWW(string url)
		{
			m_Url = url;
			Begin(null, null);
		}

		public WWW(string url, WWWForm form)
		{
			m_Url = url;
			Begin(form.data, form.headers);
		}

		public WWW(string url, byte[] postData)
		{
			m_Url = url;
			Begin(postData ?? new byte[0], null);
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			Begin(postData, headers);
		}

		public string url
		{
			get { return m_Url; }
		}

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			// Only 0 or 1 here; Unity reports fractions while the download runs.
			get { return m_IsDone ? 1f : 0f; }
		}

		public float uploadProgress
		{
			get { return m_IsDone ? 1f : 0f; }
		}

		// The error text (e.g. "404 Not Found"), or null.
		public string error
		{
			get { return m_IsDone ? m_Error : null; }
		}

		public byte[] bytes
		{
			get { return m_IsDone ? m_Bytes : new byte[0]; }
		}

		// Bytes downloaded so far (all of them once done).
		public int size
		{
			// This gives 0 until the request is done, whereas Unity counts bytes as they arrive.
			get { return m_IsDone ? m_Bytes.Length : 0; }
		}

		public string text
		{
			get
			{
				if (!m_IsDone)
				{
					return "";
				}
				if (m_Text == null)
				{
					// The body is always decoded as UTF-8 here; Unity uses the charset from the
					// response's Content-Type header when it names one.
					m_Text = Encoding.UTF8.GetString(m_Bytes);
					if (m_Text.Length > 0 && m_Text[0] == '\uFEFF')
					{
						m_Text = m_Text.Substring(1);
					}
				}
				return m_Text;
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return m_IsDone ? m_ResponseHeaders : new Dictionary<string, string>(); }
		}

		public void Dispose()
		{
			if (m_Disposed)
			{
				return;
			}
			m_Disposed = true;
			m_Cancel.Cancel();
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public static string UnEscapeURL(string s)
		{
			return WebUtility.UrlDecode(s);
		}

		static readonly List<Task> s_InFlight = new List<Task>();

		// Waits (real time, up to maxSeconds) for the requests under way; the frame loop calls it so that runs do
		// not depend on how fast the network answers.
		internal static void WaitForRequests(float maxSeconds)
		{
			Task[] tasks;
			lock (s_InFlight)
			{
				s_InFlight.RemoveAll(t => t.IsCompleted);
				tasks = s_InFlight.ToArray();
			}
			if (tasks.Length > 0)
			{
				try
				{
					Task.WaitAll(tasks, TimeSpan.FromSeconds(maxSeconds));
				}
				catch (AggregateException)
				{
				}
			}
		}

		void Begin(byte[] postData, Dictionary<string, string> headers)
		{
			CancellationToken token = m_Cancel.Token;
			Task task = Task.Run(async () =>
			{
				try
				{
					if (m_Url != null && m_Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
					{
						string path = new Uri(m_Url).LocalPath;
						m_Bytes = File.ReadAllBytes(path);
						return;
					}
					using (HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, m_Url))
					{
						string contentType = null;
						if (headers != null)
						{
							foreach (KeyValuePair<string, string> h in headers)
							{
								if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
								{
									contentType = h.Value;
								}
								else
								{
									req.Headers.TryAddWithoutValidation(h.Key, h.Value);
								}
							}
						}
						if (postData != null)
						{
							ByteArrayContent content = new ByteArrayContent(postData);
							content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
							req.Content = content;
						}
						using (HttpResponseMessage resp = await s_Client.SendAsync(req, token).ConfigureAwait(false))
						{
							byte[] body = await resp.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
							Dictionary<string, string> rh = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
							rh["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
							foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers)
							{
								rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
							}
							foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers)
							{
								rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
							}
							m_ResponseHeaders = rh;
							m_Bytes = body;
							if (!resp.IsSuccessStatusCode)
							{
								m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
							}
						}
					}
				}
				catch (OperationCanceledException)
				{
					m_Error = "Request aborted";
				}
				catch (Exception e)
				{
					m_Error = e.InnerException != null ? e.InnerException.Message : e.Message;
					m_Bytes = new byte[0];
				}
				finally
				{
					m_IsDone = true;
				}
			});
			lock (s_InFlight)
			{
				s_InFlight.Add(task);
			}
		}
	}
}
