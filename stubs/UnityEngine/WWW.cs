// Stand-in for the Unity engine: WWW over real HTTP (System.Net.Http). The request runs on a
// background task; isDone turns true when it has finished, and a coroutine yielding the WWW waits
// for that.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		private static readonly HttpClient client_ = new HttpClient( new HttpClientHandler {
			AutomaticDecompression = DecompressionMethods.None,
			UseCookies = false,
			AllowAutoRedirect = true,
		} ) { Timeout = Timeout.InfiniteTimeSpan };

		private readonly string url_;
		private readonly CancellationTokenSource cancel_ = new CancellationTokenSource();
		private volatile bool isDone_;
		private byte[] bytes_ = new byte[0];
		private string error_;
		private Dictionary<string, string> responseHeaders_ = new Dictionary<string, string>();

		public WWW( string url ) : this( url, null, null )
		{
		}

		// A body makes a POST; without one it is a GET carrying the headers.
		public WWW( string url, byte[] postData, Hashtable headers )
		{
			url_ = url;
			HttpRequestMessage request;
			try {
				request = new HttpRequestMessage( postData != null ? HttpMethod.Post : HttpMethod.Get, url );
			} catch( Exception e ) {
				error_ = e.Message;
				isDone_ = true;
				return;
			}
			if( postData != null ) {
				request.Content = new ByteArrayContent( postData );
				request.Content.Headers.ContentType = new MediaTypeHeaderValue( "application/x-www-form-urlencoded" );
			}
			if( headers != null ) {
				foreach( DictionaryEntry h in headers ) {
					string key = h.Key == null ? null : h.Key.ToString();
					string value = h.Value == null ? string.Empty : h.Value.ToString();
					if( string.IsNullOrEmpty( key ) ) {
						continue;
					}
					if( string.Equals( key, "content-type", StringComparison.OrdinalIgnoreCase ) ) {
						if( request.Content != null ) {
							request.Content.Headers.Remove( "Content-Type" );
							request.Content.Headers.TryAddWithoutValidation( "Content-Type", value );
						}
						continue;
					}
					if( !request.Headers.TryAddWithoutValidation( key, value ) && request.Content != null ) {
						request.Content.Headers.TryAddWithoutValidation( key, value );
					}
				}
			}
			Task.Run( () => run( request ) );
		}

		private async Task run( HttpRequestMessage request )
		{
			try {
				using( request )
				using( var response = await client_.SendAsync( request, HttpCompletionOption.ResponseContentRead, cancel_.Token ).ConfigureAwait( false ) ) {
					var body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait( false );
					var headers = new Dictionary<string, string>();
					headers["STATUS"] = "HTTP/" + response.Version.ToString( 2 ) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach( var h in response.Headers ) {
						headers[h.Key.ToUpperInvariant()] = string.Join( ", ", h.Value );
					}
					foreach( var h in response.Content.Headers ) {
						headers[h.Key.ToUpperInvariant()] = string.Join( ", ", h.Value );
					}
					bytes_ = body ?? new byte[0];
					responseHeaders_ = headers;
					if( !response.IsSuccessStatusCode ) {
						error_ = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			} catch( OperationCanceledException ) {
				error_ = "aborted";
			} catch( Exception e ) {
				var inner = e;
				while( inner is AggregateException && inner.InnerException != null ) {
					inner = inner.InnerException;
				}
				error_ = inner.Message;
			} finally {
				isDone_ = true;
			}
		}

		public bool isDone
		{
			get { return isDone_; }
		}

		public float progress
		{
			// Progress jumps from 0 straight to 1 when the request finishes in this stub, while
			// Unity's WWW reports the fraction downloaded as the transfer goes on.
			get { return isDone_ ? 1f : 0f; }
		}

		public byte[] bytes
		{
			get { return isDone_ ? bytes_ : new byte[0]; }
		}

		public string text
		{
			get
			{
				var b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString( b, skip, b.Length - skip );
			}
		}

		// null on success; "<status> <reason>" for an HTTP error; the failure's message otherwise.
		public string error
		{
			get { return isDone_ ? error_ : null; }
		}

		// Upper-case header names, with "STATUS" holding the status line.
		public Dictionary<string, string> responseHeaders
		{
			get { return isDone_ ? responseHeaders_ : new Dictionary<string, string>(); }
		}

		public Texture2D texture
		{
			get
			{
				var t = new Texture2D( 2, 2 );
				t.LoadImage( bytes );
				return t;
			}
		}

		// Stops a request still running.
		public void Dispose()
		{
			if( !isDone_ ) {
				try {
					cancel_.Cancel();
				} catch( ObjectDisposedException ) {
				}
			}
		}
	}
}
