/*
 * Runs queued HTTP jobs one at a time from Unity's per-frame Update, using the handler supplied to
 * Init. Enqueue wraps a prepared request and its callbacks in a job with an increasing id, and the
 * job can be canceled through _queueIds only until it is dequeued. When a job fails for lack of a
 * connection, the app goes offline if the GameInit scene is active. Anywhere else the job is
 * retried with growing delays behind a loading panel, and the whole queue is cleared if the
 * retries run out. Jobs record their URL, method and body when created because the handler
 * disposes each request after sending, so a retry has to build a fresh one.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.EduWebservice {

public class HttpRequestQueue : MonoBehaviour {

	public enum RequestJobResultStatus { Success, Canceled, Error, Connection }

	/// <summary>
	/// Static, so it is shared by every queue and every job type; ids never repeat within a run.
	/// </summary>
	private static int _nextJobId = 1;

	private HttpRequestHandler _handler;
	/// <summary>
	/// Keeps Update from starting a second job while the first is still awaited across frames.
	/// </summary>
	private bool _working;

	private Queue<IHttpRequestJob> _queue = new Queue<IHttpRequestJob>();
	private Dictionary<int, IHttpRequestJob> _queueIds = new Dictionary<int, IHttpRequestJob>();

	/// <summary>
	/// The queue starts paused, so nothing runs until Init supplies a handler.
	/// </summary>
	private bool _paused = true;

	public int Count {
		get { return _queue.Count; }
	}

	public void Init(HttpRequestHandler handler) {
		_handler = handler;
		_paused = false;
	}

	/// <summary>
	/// Pending jobs are dropped without any of their callbacks being called; a job already running
	/// is not affected.
	/// </summary>
	public void Clear() {
		_queue.Clear();
		_queueIds.Clear();
	}

	/// <summary>
	/// Only stops new jobs from being dequeued; a running job still completes.
	/// </summary>
	public void Pause() {
		_paused = true;
	}

	public void UnPause() {
		_paused = false;
	}

	public bool IsPaused {
		get { return _paused; }
	}

	public int Enqueue<T>(UnityWebRequest call, Action<T> successCallback = null, Action<ServerError> errorCallback = null) {
		var job = new HttpRequestJob<T>(call, successCallback, errorCallback);

		_queue.Enqueue(job);
		// Add throws on a duplicate key; the static counter gives each job a fresh id.
		_queueIds.Add(job.Id, job);

		return job.Id;
	}

	public int Enqueue<T>(UnityWebRequest call, Action<T[]> successCallback = null, Action<ServerError> errorCallback = null) {
		var job = new HttpRequestJob<T>(call, successCallback, errorCallback);

		_queue.Enqueue(job);
		_queueIds.Add(job.Id, job);

		return job.Id;
	}

	/// <summary>
	/// The type argument is never used for parsing, because the empty-callback path ignores the
	/// response body.
	/// </summary>
	public int Enqueue(UnityWebRequest call, Action successCallback = null, Action<ServerError> errorCallback = null) {
		var job = new HttpRequestJob<int>(call, successCallback, errorCallback);

		_queue.Enqueue(job);
		_queueIds.Add(job.Id, job);

		return job.Id;
	}

	/// <summary>
	/// Unknown or already-dequeued ids are ignored. A canceled job stays in _queue, and Execute
	/// later returns Canceled without sending.
	/// </summary>
	public void CancelJob(int jobId) {
		if (_queueIds.ContainsKey(jobId)) {
			_queueIds[jobId].Cancel();
			_queueIds.Remove(jobId);
		}
	}

	/// <summary>
	/// Unity calls this every frame without awaiting it; the _working flag is what keeps jobs
	/// sequential.
	/// </summary>
	private async Task Update() {
		if (!_paused && !_working && _queue.Count > 0) {
			_working = true;
			var job = _queue.Dequeue();
			// The job is removed here, before it runs, so CancelJob cannot reach a job in
			// progress.
			_queueIds.Remove(job.Id);

			var result = await job.Execute(_handler);
			// Success, Canceled and Error need nothing more here, because the job has already
			// called the error callback for Error.
			if (result == RequestJobResultStatus.Connection) {
				if (SceneManager.GetActiveScene().name == "GameInit") {
					//if at main menu, put game into offline mode
					ServicesManager.Instance.GoOffline();
					// Execute does not call the error callback for connection failures, so it is
					// called here to release any waiting UI.
					job.InvokeError(); //to unlock UI
					_working = false;
					return;
				}
				else {
					//if anywhere else, pause and retry with a growing delay
					ServicesManager.Instance.MessageService.Pause();
					NotificationCenter.Instance.ShowLoadingPanel();
					// The delays run 1, 4, 7, 10 and 13 seconds: at most five retries and 35
					// seconds of waiting.
					int retry = 5;
					float seconds = 1;
					while (result == RequestJobResultStatus.Connection && retry > 0) {
						Debug.Log($"Failed, retrying in {seconds} seconds");
						await Task.Delay(TimeSpan.FromSeconds(seconds));
						result = await job.Retry(_handler);
						retry--;
						seconds += 3;
					}

					NotificationCenter.Instance.RemoveLoadingPanel();
					if (result == RequestJobResultStatus.Connection) {
						Debug.Log("Retries failed, back out to try again");
						// All remaining queued jobs are dropped without their callbacks.
						Clear();
						NotificationCenter.Instance.HandleInternetHealthCheck(false, job.Error.message); //Kickstart a global "offline" notification alert
					}
					else {
						// Reported as healthy even when the last retry ended with a non-connection
						// Error, because only connection failures keep the loop going.
						NotificationCenter.Instance.HandleInternetHealthCheck(true, null);
					}
				}
			}
			_working = false;
		}
	}

	public interface IHttpRequestJob {
		int Id { get; }

		ServerError Error { get; }

		void Cancel();

		void InvokeError();

		Task<RequestJobResultStatus> Execute(HttpRequestHandler handler);

		Task<RequestJobResultStatus> Retry(HttpRequestHandler handler);
	}

	/// <summary>
	/// Each constructor sets exactly one of the three success callbacks; that choice decides how a
	/// response body is delivered.
	/// </summary>
	private sealed class HttpRequestJob<T> : IHttpRequestJob {

		public int Id { get; private set; }

		public ServerError Error { get; private set; }

		private bool _canceled;

		private UnityWebRequest _call;

		private Action<T> _successCallback;

		private Action<T[]> _arraySuccessCallback;
		
		private Action _emptySuccessCallback;

		private Action<ServerError> _errorCallback;

		private byte[] _retryBytes;

		private string _retryUrl;

		private string _retryMethod;

		public void InvokeError() {
			if (_errorCallback != null) {
				_errorCallback(Error);
			}
		}

		public HttpRequestJob(UnityWebRequest call, Action<T> successCallback, Action<ServerError> errorCallback) {
			Id = _nextJobId++;

			_canceled = false;
			_call = call;
			_successCallback = successCallback;
			_errorCallback = errorCallback;
			// Captured now because HandleRequest disposes _call, and Retry needs these values to
			// rebuild the request.
			_retryBytes = call.uploadHandler?.data;
			_retryUrl = call.url;
			_retryMethod = call.method;
		}

		public HttpRequestJob(UnityWebRequest call, Action<T[]> successCallback, Action<ServerError> errorCallback) {
			Id = _nextJobId++;

			_canceled = false;
			_call = call;
			_arraySuccessCallback = successCallback;
			_errorCallback = errorCallback;
			_retryBytes = call.uploadHandler?.data;
			_retryUrl = call.url;
			_retryMethod = call.method;
		}

		public HttpRequestJob(UnityWebRequest call, Action successCallback, Action<ServerError> errorCallback) {
			Id = _nextJobId++;

			_canceled = false;
			_call = call;
			_emptySuccessCallback = successCallback;
			_errorCallback = errorCallback;
			_retryBytes = call.uploadHandler?.data;
			_retryUrl = call.url;
			_retryMethod = call.method;
		}

		public void Cancel() {
			_canceled = true;
		}

		public async Task<RequestJobResultStatus> Execute(HttpRequestHandler handler) {
			// Cancellation is checked both before sending and after the response arrives; if
			// cancellation happens in between, the request is still sent but its callbacks are
			// skipped.
			if (!_canceled) {
				try {
					var responseText = await handler.HandleRequest(_call);

					if (!_canceled) {
						// An empty-callback job never looks at the body; for the others an empty
						// response passes a default value or an empty array to the callback.
						if (_emptySuccessCallback != null) {
							_emptySuccessCallback();
						}
						else if (string.IsNullOrEmpty(responseText)) {
							_successCallback?.Invoke(default(T));
							_arraySuccessCallback?.Invoke(new T[0]);
						}
						else if (responseText[0] == '[') {
							if (_arraySuccessCallback != null) {
								_arraySuccessCallback(responseText.DeserializeArray<T>());
							}
						}
						else {
							if (_successCallback != null) {
								_successCallback(JsonUtility.FromJson<T>(responseText));
							}
						}
						return RequestJobResultStatus.Success;
					}
					else {
						return RequestJobResultStatus.Canceled;
					}
				}
				catch (ServerError err) {
					Error = err;
					// Connection errors return without the error callback so that Update can
					// choose between going offline and retrying.
					if (Error.error.type == ServerError.NETWORK_UNREACHABLE) {
						return RequestJobResultStatus.Connection;
					}
					else {
						if (_errorCallback != null) {
							_errorCallback(Error);
						}
						return RequestJobResultStatus.Error;
					}
				}
			}
			else {
				return RequestJobResultStatus.Canceled;
			}
		}

		public async Task<RequestJobResultStatus> Retry(HttpRequestHandler handler) {
			try {
				// The Raw builders reapply the header and timeout, and HandleRequest signs the
				// request again. Any method other than GET, PUT or POST is rebuilt as DELETE.
				if (_retryMethod == UnityWebRequest.kHttpVerbGET) {
					_call = handler.GetRaw(_retryUrl);
				}
				else if (_retryMethod == UnityWebRequest.kHttpVerbPUT) {
					_call = handler.PutRaw(_retryUrl, _retryBytes);
				}
				else if (_retryMethod == UnityWebRequest.kHttpVerbPOST) {
					_call = handler.PostRaw(_retryUrl, _retryBytes);
				}
				else {
					_call = handler.DeleteRaw(_retryUrl);
				}
				var responseText = await handler.HandleRequest(_call);

				if (_emptySuccessCallback != null) {
					_emptySuccessCallback();
				}
				else if (string.IsNullOrEmpty(responseText)) {
					_successCallback?.Invoke(default(T));
					_arraySuccessCallback?.Invoke(new T[0]);
				}
				else if (responseText[0] == '[') {
					if (_arraySuccessCallback != null) {
						_arraySuccessCallback(responseText.DeserializeArray<T>());
					}
				}
				else {
					if (_successCallback != null) {
						_successCallback(JsonUtility.FromJson<T>(responseText));
					}
				}
				// Cleared on success so that a later read of Error does not see the failure from
				// an earlier attempt.
				Error = null;
				return RequestJobResultStatus.Success;
			}
			catch (ServerError err) {
				Error = err;
				if (Error.error.type == ServerError.NETWORK_UNREACHABLE) {
					return RequestJobResultStatus.Connection;
				}
				else {
					if (_errorCallback != null) {
						_errorCallback(Error);
					}
					return RequestJobResultStatus.Error;
				}
			}
		}
	}

}

}
