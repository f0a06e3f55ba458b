/*
 * Queues Unity web requests and runs them one at a time through a single coroutine on a persistent
 * singleton component. GET, POST, GetSprite and GetTexture2D each wrap a UnityWebRequest and its
 * callbacks in a WSRequest and pass it to Call. Call puts the request in the shared static queue
 * and starts cCall if no run is active. cCall sends the request at the head, hands it to onError
 * or onSuccess, then removes and disposes it before moving on. Image downloads for a URL already
 * queued reuse that request, while CancelAll and OnLoggedOut abort and drop queued requests that
 * match their URL filters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class APICall : MonoBehaviour {
    /// <summary>
    /// Each parameter becomes "key=value&amp;", and the joined pieces follow a "?" only when at
    /// least one piece was built.
    /// </summary>
    private const string url_get_paramFormat = "{0}={1}&";
    private const string url_get_format = "{0}?{1}";
    private const string url_get_noQueryFormat = "{0}{1}";

    /// <summary>
    /// Static, and reset to empty at the start of every GET with parameters, so its value belongs
    /// only to the call that built it.
    /// </summary>
    private static string _queryString = string.Empty;
    /// <summary>
    /// The queue position cCall works on; the shown code only ever sets it to 0, so the head of
    /// _WSCalls is the request in flight.
    /// </summary>
    private static int _targetIdx = 0;
    /// <summary>
    /// Holds the texture of the most recent fresh sprite download, overwritten by each one.
    /// </summary>
    private static Texture2D _spriteTexture;
    /// <summary>
    /// imageDownload marks texture requests so that later GetSprite or GetTexture2D calls for the
    /// same URL can find and share them.
    /// </summary>
    public class WSRequest {
        public UnityWebRequest webRequest;
        public Action<UnityWebRequest> onSuccess;
        public Action<UnityWebRequest> onError;
        public bool imageDownload;
        public bool useGet = true;
    }

    /// <summary>
    /// URLs of queued image downloads; cCall removes each URL once its request's callbacks have
    /// run.
    /// </summary>
    private static List<string> _WSCall_imagesURLs = new List<string>();
    /// <summary>
    /// The queue; index 0 is the request being sent, or the next one to be sent.
    /// </summary>
    private static List<WSRequest> _WSCalls = new List<WSRequest>();

    #region Singleton
    public static APICall Instance { get; private set; }
    #endregion

    /// <summary>
    /// The first instance becomes Instance and survives scene loads; a later duplicate removes only
    /// its own APICall component and leaves its GameObject in place.
    /// </summary>
    private void Awake() {
        if (Instance == null) {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        } else {
            DestroyImmediate(GetComponent<APICall>());
        }
    }

    /// <summary>
    /// Aborts and drops every queued request whose URL contains the player statistics path,
    /// ignoring case; stepping a back after RemoveAt keeps the next entry from being skipped.
    /// </summary>
    private void OnLoggedOut() {
        for (int a = 0; a < _WSCalls.Count; a++) {
            if (_WSCalls[a].webRequest.url.IndexOf("playfabapi.com/Client/GetPlayerStatistics", StringComparison.OrdinalIgnoreCase) > -1) {
                _WSCalls[a].webRequest.Abort();
                _WSCalls.RemoveAt(a); a--;
            }
        }
    }

    #region Stack Calls
    /// <summary>
    /// True while cCall's loop runs; Call checks it so that only one coroutine drains the queue.
    /// </summary>
    private static bool _calling = false;
    /// <summary>
    /// Goes through Instance, so an APICall must have run Awake before any request is queued.
    /// </summary>
    public static void Call(WSRequest in_WSCallRequest, bool in_isHighPriority) {
        Instance.call(ref in_WSCallRequest, ref in_isHighPriority);
    }

    /// <summary>
    /// URLs containing the admin GetPlayersInSegment path are always queued at the end, whatever
    /// the caller asked.
    /// </summary>
    private void call(ref WSRequest in_WSCallRequest, ref bool in_isHighPriority) {
        if (in_WSCallRequest.webRequest.url.IndexOf(".playfabapi.com/Admin/GetPlayersInSegment") > -1) {
            in_isHighPriority = false;
        }
        // High priority inserts at index 1, behind the head, so the request already being sent
        // stays at 0. Example: queue [A,B] plus high-priority C gives [A,C,B]; on an empty queue C
        // goes to 0.
        if (in_isHighPriority) {
            _WSCalls.Insert(_WSCalls.Count > 0 ? 1 : 0, in_WSCallRequest);
        } else {
            _WSCalls.Add(in_WSCallRequest);
        }
        if (!_calling) {
            // The coroutine is started by name, so the method must keep the name cCall.
            StartCoroutine("cCall");
        }
    }

    /// <summary>
    /// Starts at 1 so the head is never moved, and moves each matching request to index 1
    /// (case-sensitive match). Example: [A,B,C] with C matching gives [A,C,B].
    /// </summary>
    public static void ChangeToHighPriority(string in_content) {
        for (int a = 1; a < _WSCalls.Count; a++) {
            if (_WSCalls[a].webRequest.url.IndexOf(in_content) > -1) {
                WSRequest _incall = _WSCalls[a];
                _WSCalls.RemoveAt(a);
                _WSCalls.Insert(_WSCalls.Count > 0 ? 1 : 0, _incall);
            }
        }
    }

    /// <summary>
    /// Values are URL-escaped but keys are not. Example: url "u" with {id:"7"} gives "u?id=7&amp;",
    /// while null or empty parameters leave "u" unchanged.
    /// </summary>
    public static void GET(string in_url, Dictionary<string, string> in_params = null, Action<UnityWebRequest> in_onSuccess = null, Action<UnityWebRequest> in_onError = null, bool in_isHighPriority = false) {
        _queryString = string.Empty;
        if (in_params != null) {
            foreach (KeyValuePair<string, string> item in in_params) {
                _queryString += string.Format(url_get_paramFormat, item.Key, WWW.EscapeURL(item.Value));
            }
        }

        WSRequest wsr = new WSRequest {
            webRequest = UnityWebRequest.Get(string.Format(!string.IsNullOrEmpty(_queryString) ? url_get_format : url_get_noQueryFormat, in_url, _queryString)),
            onSuccess = in_onSuccess,
            onError = in_onError
        };
        Call(wsr, in_isHighPriority);
    }

    /// <summary>
    /// Sends in_url exactly as given, with no query building.
    /// </summary>
    public static void GET(string in_url, Action<UnityWebRequest> in_onSuccess = null, Action<UnityWebRequest> in_onError = null, bool in_isHighPriority = false) {
        WSRequest wsr = new WSRequest {
            webRequest = UnityWebRequest.Get(in_url),
            onSuccess = in_onSuccess,
            onError = in_onError
        };
        Call(wsr, in_isHighPriority);
    }

    public static void POST(string in_url, Dictionary<string, string> in_params, Action<UnityWebRequest> in_onSuccess = null, Action<UnityWebRequest> in_onError = null, bool in_isHighPriority = false) {
        var form = new WWWForm();

        // in_params must not be null here. The form escapes the values itself.
        foreach (KeyValuePair<string, string> item in in_params) {
            form.AddField(item.Key, item.Value);
        }

        POST(in_url, form, in_onSuccess, in_onError, in_isHighPriority);
    }

    /// <summary>
    /// The dictionary overload forwards here once it has built its form.
    /// </summary>
    public static void POST(string in_url, WWWForm in_form, Action<UnityWebRequest> in_onSuccess = null, Action<UnityWebRequest> in_onError = null, bool in_isHighPriority = false) {
        WSRequest wsr = new WSRequest {
            webRequest = UnityWebRequest.Post(in_url, in_form),
            onSuccess = in_onSuccess,
            onError = in_onError
        };
        Call(wsr, in_isHighPriority);
    }

    /// <summary>
    /// If this URL is already queued as an image download, the new success callback is chained
    /// after the existing one, so a single download serves both callers. Each caller still gets its
    /// own Sprite built from the downloaded texture, with the pivot at the bottom-left corner. The
    /// later caller's in_onError and priority are not applied to the shared request.
    /// </summary>
    public static void GetSprite(string in_url, Action<Sprite> in_onSuccess = null, Action<UnityWebRequest> in_onError = null, bool in_isHighPriority = false) {

        if (_WSCall_imagesURLs.Contains(in_url)) {
            _WSCalls.ForEach((call) => {
                if (call.imageDownload && call.webRequest.url.Equals(in_url)) {
                    Action<UnityWebRequest> cOnSuccess = null;
                    if (call.onSuccess != null) {
                        cOnSuccess = call.onSuccess;
                    }
                    call.onSuccess = (request) => {
                        if (cOnSuccess != null) {
                            cOnSuccess(request);
                        }
                        if (in_onSuccess != null) {
                            Texture2D texture = DownloadHandlerTexture.GetContent(request);
                            in_onSuccess(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0)));
                        }
                    };
                }
            });
        } else {
            // Recording the URL here lets calls made before this download finishes attach to it.
            _WSCall_imagesURLs.Add(in_url);
            WSRequest wsr = new WSRequest {
                webRequest = UnityWebRequestTexture.GetTexture(in_url),
                onSuccess = response => {
                    _spriteTexture = DownloadHandlerTexture.GetContent(response);
                    if (in_onSuccess != null) {
                        in_onSuccess(Sprite.Create(_spriteTexture, new Rect(0f, 0f, _spriteTexture.width, _spriteTexture.height), new Vector2(0f, 0f)));
                    }
                },
                onError = in_onError,
                imageDownload = true
            };
            Call(wsr, in_isHighPriority);
        }
    }

    /// <summary>
    /// Shares in-flight downloads the same way GetSprite does, but passes callers the downloaded
    /// Texture2D itself.
    /// </summary>
    public static void GetTexture2D(string in_url, Action<Texture2D> in_onSuccess = null, Action<UnityWebRequest> in_onError = null, bool in_isHighPriority = false) {

        if (_WSCall_imagesURLs.Contains(in_url)) {
            _WSCalls.ForEach((call) => {
                if (call.imageDownload && call.webRequest.url.Equals(in_url)) {
                    Action<UnityWebRequest> cOnSuccess = null;
                    if (call.onSuccess != null) {
                        cOnSuccess = call.onSuccess;
                    }
                    call.onSuccess = (request) => {
                        if (cOnSuccess != null) {
                            cOnSuccess(request);
                        }
                        if (in_onSuccess != null) {
                            in_onSuccess(DownloadHandlerTexture.GetContent(request));
                        }
                    };
                }
            });
        } else {
            _WSCall_imagesURLs.Add(in_url);
            WSRequest wsr = new WSRequest {
                webRequest = UnityWebRequestTexture.GetTexture(in_url),
                onSuccess = response => {
                    if (in_onSuccess != null) {
                        in_onSuccess(DownloadHandlerTexture.GetContent(response));
                    }
                },
                onError = in_onError,
                imageDownload = true
            };
            Call(wsr, in_isHighPriority);
        }
    }

    private IEnumerator cCall() {
        // A second start while a run is active ends at once.
        if (_calling) {
            yield break;
        }
        _calling = true;

        while (_WSCalls.Count > 0) {
            UnityWebRequest request = _targetWSC.webRequest;
            string usedUrl = request.url;

            // A request that is already done is not sent again and goes straight to its callbacks.
            if (!request.isDone) {
                request.chunkedTransfer = false;
                yield return request.SendWebRequest();
            }

            try {
                // This request may have been removed from the queue by CancelAll or OnLoggedOut
                // while it was awaited.
                if (_targetWSC == null || _targetWSC.webRequest != request) {
                    continue;
                }

                if (_targetWSC != null && request != null) {
                    // An HTTP error status or a network failure goes to onError, and anything else
                    // goes to onSuccess; an exception thrown by either is logged so that the queue
                    // keeps draining.
                    if (request.isHttpError || request.isNetworkError) {
                        if (_targetWSC.onError != null) {
                            _targetWSC.onError(request);
                        }
                    } else {
                        if (_targetWSC.onSuccess != null) {
                            _targetWSC.onSuccess(request);
                        }
                    }
                }
            } catch (Exception e) {
                Debug.LogError(e);
            }

            // The URL is freed after the callbacks run, even if one threw, so later image calls
            // for it start a new download.
            _WSCall_imagesURLs.Remove(usedUrl);

            // Removal happens only after the callbacks run, so a high-priority request queued from
            // a callback sits at index 1 and becomes the next head.
            _WSCalls.RemoveAt(_targetIdx);
            _targetIdx = 0;
            request.Dispose();
        }
        _calling = false;
    }

    /// <summary>
    /// Aborts and removes every queued request except those whose URL contains ".png", ".jpg" or
    /// "scoreboard", ignoring case; a-- keeps the scan from skipping entries.
    /// </summary>
    public static void CancelAll() {
        for (int a = 0; a < _WSCalls.Count; a++) {
            if (_WSCalls[a].webRequest.url.IndexOf(".png", StringComparison.OrdinalIgnoreCase) > -1
                || _WSCalls[a].webRequest.url.IndexOf(".jpg", StringComparison.OrdinalIgnoreCase) > -1
                || _WSCalls[a].webRequest.url.IndexOf("scoreboard", StringComparison.OrdinalIgnoreCase) > -1
                ) {
                continue;
            }

            _WSCalls[a].webRequest.Abort();
            _WSCalls.RemoveAt(a); a--;
        }
    }
    #endregion

    /// <summary>
    /// Returns null when the queue has no entry at _targetIdx, which is what the check in cCall's
    /// try block tests.
    /// </summary>
    private static WSRequest _targetWSC { get { return _WSCalls.Count > _targetIdx ? _WSCalls[_targetIdx] : null; } }
}
