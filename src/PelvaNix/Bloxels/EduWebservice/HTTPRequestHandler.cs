/*
 * Builds UnityWebRequests against a root API address, sends them, and turns failed responses into
 * thrown ServerError values. The Get/Post/Put/Delete helpers put the root address and a slash in
 * front of the endpoint. Each Raw variant sets the version header and the 20-second timeout, and
 * turns off HTTP 100-continue. HandleRequest and HandleRequestWithHeaders sign write requests when
 * an Authenticator is set, send the request, run HandleErrors, then read the body and dispose the
 * request, so each request object can be sent once. CheckForNetworkError tags connection loss as
 * NETWORK_UNREACHABLE so the request queue can tell retryable failures apart.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System;
using System.Collections.Generic;
using System.Net;

namespace PelvaNix.Bloxels.EduWebservice {

public class HttpRequestHandler {

	/// <summary>
	/// Every request built here gets this timeout, including the ones the queue rebuilds for a
	/// retry.
	/// </summary>
	public const int TIMEOUT_SECONDS = 20;

	public Auth Authenticator { get; set; }

	private readonly string ROOT_API_ADDRESS;

	private readonly string CONTENT_TYPE;

	public HttpRequestHandler(string rootApiAddress, string contentType) {
		ROOT_API_ADDRESS = rootApiAddress;
		CONTENT_TYPE = contentType;

		Authenticator = null; //start off as untrusted
	}

	public UnityWebRequest Get(string endpoint) {
		// The endpoint is joined after a single slash, so an endpoint that starts with a slash
		// ends up with a doubled slash.
		return GetRaw(ROOT_API_ADDRESS + "/" + endpoint);
	}

	public UnityWebRequest GetRaw(string url) {
		UnityWebRequest request = UnityWebRequest.Get(url);
		request.SetRequestHeader("bloxels-version", Application.version);
		request.timeout = TIMEOUT_SECONDS;
		request.useHttpContinue = false;
		return request;
	}

	public UnityWebRequest Post(string endpoint) {
		return PostRaw(ROOT_API_ADDRESS + "/" + endpoint, null);
	}

	public UnityWebRequest Post(string endpoint, string json) {
		return PostRaw(ROOT_API_ADDRESS + "/" + endpoint, Encoding.UTF8.GetBytes(json));
	}

	public UnityWebRequest PostRaw(string url, byte[] bytes) {
		// A non-empty body gets a raw upload plus a buffered download. A null or empty body falls
		// back to UnityWebRequest.Post with an empty string.
		UnityWebRequest request = (bytes != null && bytes.Length > 0) ? new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST) : UnityWebRequest.Post(url, string.Empty);
		if (bytes != null && bytes.Length > 0) {
			request.downloadHandler = new DownloadHandlerBuffer();
			request.uploadHandler = new UploadHandlerRaw(bytes);
		}
		// The content type is set only when an upload handler exists.
		if (request.uploadHandler != null) {
			request.uploadHandler.contentType = CONTENT_TYPE;
		}

		request.SetRequestHeader("bloxels-version", Application.version);
		request.timeout = TIMEOUT_SECONDS;
		request.useHttpContinue = false;
		return request;
	}

	public UnityWebRequest Put(string endpoint) {
		return PutRaw(ROOT_API_ADDRESS + "/" + endpoint, null);
	}

	public UnityWebRequest Put(string endpoint, string json) {
		return PutRaw(ROOT_API_ADDRESS + "/" + endpoint, Encoding.UTF8.GetBytes(json));
	}

	public UnityWebRequest PutRaw(string url, byte[] bytes) {
		UnityWebRequest request;
		// Unlike PostRaw, an empty but non-null array still takes the raw upload path here.
		if (bytes != null) {
			request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPUT);
			request.downloadHandler = new DownloadHandlerBuffer();
			request.uploadHandler = new UploadHandlerRaw(bytes);
		}
		else {
			request = UnityWebRequest.Put(url, string.Empty);
		}

		if (request.uploadHandler != null) {
			request.uploadHandler.contentType = CONTENT_TYPE;
		}

		request.SetRequestHeader("bloxels-version", Application.version);
		request.timeout = TIMEOUT_SECONDS;
		request.useHttpContinue = false;
		return request;
	}

	public UnityWebRequest Delete(string endpoint) {
		return DeleteRaw(ROOT_API_ADDRESS + "/" + endpoint);
	}

	public UnityWebRequest DeleteRaw(string url) {
		// DELETE sends no body; the download buffer is what lets the response text be read later.
		var request = new UnityWebRequest(url, "DELETE");
		request.downloadHandler = new DownloadHandlerBuffer();
		request.SetRequestHeader("bloxels-version", Application.version);
		request.timeout = TIMEOUT_SECONDS;
		request.useHttpContinue = false;
		return request;
	}

	public async Task<(string responseText, Dictionary<string, string> headers)> HandleRequestWithHeaders(UnityWebRequest request) {
		// GET requests are never signed, even when an Authenticator is set.
		if (request.method == "POST" || request.method == "PUT" || request.method == "DELETE") {
			if (Authenticator != null) {
				Authenticator.SignRequest(request);
			}
		}

		// Exceptions from sending are only logged; whether the call failed is decided afterwards
		// from request.result in HandleErrors.
		try {
			await request.SendWebRequest();
		}
		catch (Exception e) {
			Debug.Log(e.Message);
		}

		HandleErrors(request);

		// The body and headers must be read before Dispose; after it the request can no longer be
		// used.
		var responseText = request.downloadHandler.text;
		var responseHeaders = request.GetResponseHeaders();
		request.Dispose();
		return (responseText, responseHeaders);
	}

	public async Task<string> HandleRequest(UnityWebRequest request) {
		if (request.method == "POST" || request.method == "PUT" || request.method == "DELETE") {
			if (Authenticator != null) {
				Authenticator.SignRequest(request);
			}
		}

		try {
			await request.SendWebRequest();
		}
		catch (Exception e) {
			Debug.Log(e.Message);
		}

		HandleErrors(request);

		var responseText = request.downloadHandler.text;
		request.Dispose();
		return responseText;
	}

	/// <summary>
	/// Network failures throw first; otherwise a parsable error body throws either on a non-2xx
	/// code or when its own status code is positive, so a 200 with an error payload still counts as
	/// failure.
	/// </summary>
	private void HandleErrors(UnityWebRequest request) {
		CheckForNetworkError(request);
		// Example: a 404 with an empty body gives err == null, so the ProtocolError branch throws
		// with httpStatusCode 404. A 500 whose body is a JSON object throws the parsed error
		// instead.
		var err = CheckForServerError(request);

		// an HTTP error code whose body is empty or an array still fails the call
		if (err == null && request.result == UnityWebRequest.Result.ProtocolError) {
			Debug.LogError($"got an error on call: {request.method} {request.url} ({request.responseCode})");
			throw new ServerError {
				message = request.error,
				error = new ServerError.ErrorDetails {
					httpStatusCode = (int)request.responseCode
				}
			};
		}

		if (err != null && (request.responseCode < 200 || request.responseCode >= 300)) {
			// throw on HTTP error codes
			Debug.LogError($"got an error on call: {request.method} {request.url} ({request.responseCode})");
			Debug.LogError(err);
			throw err;
		}

		// throw when server returns an error status in a 200 response
		if (err != null && err.error.httpStatusCode > 0) {
			Debug.Log($"Falling back from error " + err.error.httpStatusCode);
			throw err;
		}
	}

	private void CheckForNetworkError(UnityWebRequest request) {
		// Tagged ServerError.NETWORK_UNREACHABLE so the queue can tell connection loss apart from
		// server-side errors and retry it.
		if (request.result == UnityWebRequest.Result.ConnectionError) {
			throw new ServerError {
				message = request.error,
				error = new ServerError.ErrorDetails {
					type = ServerError.NETWORK_UNREACHABLE,
					httpStatusCode = (int)HttpStatusCode.ServiceUnavailable
				}
			};
		}
	}

	private ServerError CheckForServerError(UnityWebRequest request) {
		try {
			// An empty body means there is no error to parse.
			if (String.IsNullOrEmpty(request.downloadHandler.text)) {
				return null;
			}

			if (request.downloadHandler.text[0] == '[') { //it's json, but it's an array
				return null;
			}

			// Any JSON object body is parsed as a ServerError, success bodies included.
			// HandleErrors then filters out the ones whose status code is 0 or less on a 2xx
			// response.
			return JsonUtility.FromJson<ServerError>(request.downloadHandler.text);
		}
		catch (Exception) {
			Debug.LogError("couldn't deserialize: " + request.downloadHandler.text);
			// A body that fails to parse becomes a FIREWALL error carrying 503, so HandleErrors
			// throws it even when the HTTP status was 200.
			return new ServerError
			{
				message = request.downloadHandler.text,
				error = new ServerError.ErrorDetails
				{
					type = ServerError.FIREWALL,
					httpStatusCode = (int)HttpStatusCode.ServiceUnavailable
				}
			};
		}
	}

}

}
