/*
 * Extends HttpClient to send one request and stream the response body into the caller's
 * AdvHttpClientResponse, reporting upload and download percentages through a callback. Every
 * request gets a TimeoutProtection built from RequestTimout and the caller's token. Its token is
 * passed to the send and to each body read, and ResetTimeout is called after each chunk. Errors,
 * cancellation and non-2xx statuses end up in resp.ErrorMessage rather than as exceptions, except
 * non-cancel send failures, whose message is also stored. Afterwards the stream is rewound and
 * logged, and the callback is invoked with it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Britetec.VidosLite.ConfigManager.Net
{
	internal class HttpCli : HttpClient, IHttpClient, IDisposable
	{
		/// <summary>
		/// Read into each new TimeoutProtection, so SetTimeout affects only requests started after
		/// it.
		/// </summary>
		private TimeSpan RequestTimout { get; set; } = new TimeSpan(24, 0, 0);

		HttpRequestHeaders IHttpClient.DefaultRequestHeaders => base.DefaultRequestHeaders;

		public HttpCli(HttpMessageHandler handler)
			: base(handler)
		{
			// The base timeout is set very long so that ending a request is left to the
			// TimeoutProtection token.
			base.Timeout = new TimeSpan(24, 0, 0);
		}

		private async Task Read(System.IO.Stream target, HttpResponseMessage response, AdvHttpClient.Response callback, AdvHttpClientResponse clientResponse, ITimeoutProtection tp)
		{
			Task<System.IO.Stream> streamToReadFrom = response.Content.ReadAsStreamAsync();
			byte[] buffer = new byte[65536];
			bool isMoreToRead = true;
			long length = 0L;
			// Content-Length gives the total; when it is absent, a seekable stream's Length is
			// tried after the first chunk.
			if (response.Content.Headers.ContentLength.HasValue)
			{
				length = response.Content.Headers.ContentLength.Value;
			}
			while (true)
			{
				System.IO.Stream stream = await streamToReadFrom;
				int dataLength = await stream.ReadAsync(buffer, 0, buffer.Length, tp.GetCancellationToken());
				tp.ResetTimeout();
				if (dataLength == 0)
				{
					isMoreToRead = false;
				}
				else
				{
					await target.WriteAsync(buffer, 0, dataLength);
					if (length == 0L && stream.CanSeek)
					{
						length = stream.Length;
					}
					if (length != 0L)
					{
						// Percent comes from bytes already in target: 32768 of 65536 gives 50.
						// Only values below 100 are reported here; the final callback comes from
						// SendAsyncTask.
						clientResponse.PercentDone = (int)(target.Position * 100 / length);
						if (clientResponse.PercentDone < 100)
						{
							callback?.Invoke(clientResponse);
						}
					}
				}
				if (!isMoreToRead)
				{
					// With an unknown total, the percent is set to 100 at the end; with a known
					// total it keeps the last computed value.
					if (length == 0L)
					{
						clientResponse.PercentDone = 100;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Starts the request without awaiting it, so results reach the caller only through the
		/// callback.
		/// </summary>
		public void SendAsync(HttpRequestMessage request, AdvHttpClient.Response callback, AdvHttpClientResponse resp, CancellationToken token)
		{
			Task<AdvHttpClientResponse> task = SendAsyncTask(request, callback, resp, token);
		}

		public async Task<AdvHttpClientResponse> SendAsyncTask(HttpRequestMessage request, AdvHttpClient.Response callback, AdvHttpClientResponse resp, CancellationToken token)
		{
			using (TimeoutProtection tp = new TimeoutProtection(RequestTimout, token, callback, resp))
			{
				AdvStreamContent advStreamContent = ((request != null && request.Content is AdvStreamContent) ? ((AdvStreamContent)request.Content) : null);
				try
				{
					// While uploading, this stays 0, so the minus one keeps upload progress under
					// 100: 500 of 1000 bytes gives 49, and a full upload gives 99.
					int requestDone = 0;
					if (advStreamContent != null)
					{
						advStreamContent.Progress = delegate(long sent, long total)
						{
							tp.ResetTimeout();
							if (total > 0)
							{
								int percentDone = (int)(sent * 100 / total) - 1 + requestDone;
								resp.PercentDone = percentDone;
								callback?.Invoke(resp);
							}
						};
					}
					HttpResponseMessage httpResponseMessage = null;
					try
					{
						if (request != null)
						{
							// ResponseHeadersRead returns once headers arrive, leaving the body
							// for Read to stream in chunks.
							Task<HttpResponseMessage> task = SendAsync(request, HttpCompletionOption.ResponseHeadersRead, tp.GetCancellationToken());
							httpResponseMessage = await task;
							resp.HttpResponseMessage = httpResponseMessage;
							if (task.IsCanceled)
							{
								httpResponseMessage = null;
							}
						}
					}
					catch (Exception ex)
					{
						resp.LogError("Request send exception: " + ex.Message);
						// Cancellation is swallowed and leaves the response null, which produces
						// ErrorCanceled below; other send errors reach the outer catch.
						if (!(ex is OperationCanceledException))
						{
							throw;
						}
					}
					if (httpResponseMessage == null)
					{
						resp.ErrorMessage = AdvHttpClient.ErrorCanceled;
					}
					else
					{
						try
						{
							await Read(resp.Stream, httpResponseMessage, callback, resp, tp);
						}
						catch (Exception ex)
						{
							resp.LogError("Body reading error: " + ex.Message);
							// A body read failure is turned into status 500 with the exception
							// text, so the status check below records it as the error message.
							httpResponseMessage.StatusCode = System.Net.HttpStatusCode.InternalServerError;
							httpResponseMessage.ReasonPhrase = ex.Message;
						}
						int statusCode = (int)httpResponseMessage.StatusCode;
						if (statusCode < 200 || statusCode >= 300)
						{
							resp.ErrorMessage = httpResponseMessage.ReasonPhrase;
						}
					}
					requestDone = 1;
				}
				catch (Exception ex)
				{
					// Inner exception text is appended on a new line, because HttpClient often
					// wraps the real cause.
					string errorMessage = ex.Message;
					if (ex.InnerException != null)
					{
						errorMessage = errorMessage + "\n" + ex.InnerException.Message;
					}
					resp.ErrorMessage = errorMessage;
				}
				// Rewinds before logging and again afterwards, so the callback reads the body from
				// the start.
				resp.AdjustMemoryStream();
				resp.Stream.Flush();
				resp.Stream.Seek(0L, System.IO.SeekOrigin.Begin);
				resp.Log();
				resp.Stream.Seek(0L, System.IO.SeekOrigin.Begin);
				if (callback != null)
				{
					// The callback is skipped when the timeout protection already marked a
					// response as sent.
					if (!tp.ResponseSend)
					{
						callback(resp);
					}
					if (resp.Completed)
					{
						tp.ResponseSend = true;
					}
					// With a callback, the stream is disposed right after it returns, so the
					// callback must consume the body synchronously.
					resp.Stream.Dispose();
				}
				return resp;
			}
		}

		void IHttpClient.CancelPendingRequests()
		{
			CancelPendingRequests();
		}

		public void SetTimeout(TimeSpan timeout)
		{
			RequestTimout = timeout;
		}
	}
}
