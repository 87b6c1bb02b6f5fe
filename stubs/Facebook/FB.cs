// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB with init, log-in, Graph calls, app requests, feed share and purchase logging, answered on this machine from FacebookStandIn's settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    /// <summary>
    /// The Facebook SDK's entry point. Every call answers at once, on the caller's thread; nothing
    /// leaves the machine. The signed-in user and their friends come from FacebookStandIn.
    /// </summary>
    public static class FB
    {
        private static HideUnityDelegate onHideUnity;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get; private set; }

        /// <summary>
        /// Init finishes at once in this stub: IsInitialized is set and onInitComplete runs on the
        /// caller's thread before Init returns, whereas the Facebook SDK completes initialization
        /// asynchronously.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            FB.onHideUnity = onHideUnity;
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            if (!Initialized("ActivateApp")) { return; }
            FacebookStandIn.AppActivations++;
        }

        /// <summary>
        /// Signs in the user FacebookStandIn names. With no user set the log-in dialog answers
        /// cancelled and the session stays signed out.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (!Initialized("LogInWithReadPermissions"))
            {
                if (callback != null) { callback(Failure(NotInitialized)); }
                return;
            }
            List<string> asked = permissions == null ? new List<string>() : permissions.ToList();

            ShowDialog();
            Dictionary<string, object> answer;
            string error = null;
            bool cancelled = false;
            if (string.IsNullOrEmpty(FacebookStandIn.UserId))
            {
                cancelled = true;
                answer = new Dictionary<string, object> { { "cancelled", true } };
            }
            else
            {
                IsLoggedIn = true;
                FacebookStandIn.AccessToken = NewId(32);
                // Every permission asked for is granted and none is declined, and no real dialog
                // appears, whereas the Facebook log-in dialog lets the user decline permissions.
                FacebookStandIn.GrantedPermissions = asked.Distinct().ToList();
                answer = new Dictionary<string, object>
                {
                    { "user_id", FacebookStandIn.UserId },
                    { "access_token", FacebookStandIn.AccessToken },
                    { "permissions", string.Join(",", FacebookStandIn.GrantedPermissions) },
                    { "granted_permissions", FacebookStandIn.GrantedPermissions.Cast<object>().ToList() },
                    { "declined_permissions", new List<object>() }
                };
            }
            HideDialog();

            if (callback != null)
            {
                callback(new Result(answer, error, cancelled));
            }
        }

        public static void LogOut()
        {
            IsLoggedIn = false;
            FacebookStandIn.AccessToken = null;
            FacebookStandIn.GrantedPermissions = new List<string>();
        }

        /// <summary>
        /// Answers Graph queries about the signed-in user: "/me" and "/me/friends", each with an
        /// optional "?fields=a,b,c" list (id, first_name, last_name, name, picture).
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            if (!Initialized("API"))
            {
                if (callback != null) { callback(Failure(NotInitialized)); }
                return;
            }
            // Graph calls never reach the network in this stub. Only GET requests for the
            // signed-in user and their friends are answered, from FacebookStandIn's settings, and
            // any other path or method gives a failure result.
            Result result = Graph(query, method, formData);
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// The feed dialog posts as the user FacebookStandIn names (the dialog uses the device's
        /// Facebook account, so the game need not be logged in). With no user it answers cancelled.
        /// </summary>
        public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            if (!Initialized("FeedShare"))
            {
                if (callback != null) { callback(Failure(NotInitialized)); }
                return;
            }
            ShowDialog();
            Result result;
            if (string.IsNullOrEmpty(FacebookStandIn.UserId))
            {
                result = new Result(new Dictionary<string, object> { { "cancelled", true } }, null, true);
            }
            else
            {
                string postId = FacebookStandIn.UserId + "_" + NewId(16);
                FacebookStandIn.Shares.Add(new FacebookStandIn.Share(
                    postId,
                    string.IsNullOrEmpty(toId) ? FacebookStandIn.UserId : toId,
                    link, linkName, linkCaption, linkDescription, picture, mediaSource));
                result = new Result(new Dictionary<string, object> { { "postId", postId } }, null, false);
            }
            HideDialog();

            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// The request dialog sends the message from the user FacebookStandIn names to each of their
        /// friends; the filters are kept with the record. With no user it answers cancelled.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<object> filters = null, FacebookDelegate<IAppRequestResult> callback = null)
        {
            if (!Initialized("AppRequest"))
            {
                if (callback != null) { callback(Failure(NotInitialized)); }
                return;
            }
            ShowDialog();
            Result result;
            if (string.IsNullOrEmpty(FacebookStandIn.UserId))
            {
                result = new Result(new Dictionary<string, object> { { "cancelled", true } }, null, true);
            }
            else
            {
                string requestId = NewId(16);
                // The request goes to every friend in FacebookStandIn.Friends, whereas the
                // Facebook request dialog lets the user choose the recipients.
                List<string> to = FacebookStandIn.Friends.Select(f => f.Id).ToList();
                FacebookStandIn.Requests.Add(new FacebookStandIn.AppRequest(
                    requestId, FacebookStandIn.UserId, message,
                    filters == null ? new List<object>() : filters.ToList(), to));
                result = new Result(new Dictionary<string, object>
                {
                    { "request", requestId },
                    { "to", to.Cast<object>().ToList() }
                }, null, false);
            }
            HideDialog();

            if (callback != null)
            {
                callback(result);
            }
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            if (!Initialized("LogPurchase")) { return; }
            FacebookStandIn.Purchases.Add(new FacebookStandIn.Purchase(
                logPurchase,
                string.IsNullOrEmpty(currency) ? "USD" : currency,
                parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters)));
        }

        internal static void ResetState()
        {
            IsInitialized = false;
            IsLoggedIn = false;
            onHideUnity = null;
        }

        private static Result Graph(string query, HttpMethod method, IDictionary<string, string> formData)
        {
            if (!IsLoggedIn)
            {
                return Failure("An active access token must be used to query information about the current user.");
            }
            if (method != HttpMethod.GET)
            {
                return Failure("Unsupported method " + method + " for " + query);
            }

            string path = query ?? string.Empty;
            string fieldList = null;
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                foreach (string pair in path.Substring(q + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    string name = eq >= 0 ? pair.Substring(0, eq) : pair;
                    if (name == "fields")
                    {
                        fieldList = Uri.UnescapeDataString(eq >= 0 ? pair.Substring(eq + 1) : string.Empty);
                    }
                }
                path = path.Substring(0, q);
            }
            if (fieldList == null && formData != null && formData.ContainsKey("fields"))
            {
                fieldList = formData["fields"];
            }
            List<string> fields = string.IsNullOrEmpty(fieldList)
                ? new List<string> { "id", "name" }
                : fieldList.Split(',').Select(f => f.Trim()).Where(f => f.Length > 0).ToList();

            path = "/" + path.Trim('/');
            if (path == "/me" || path == "/" + FacebookStandIn.UserId)
            {
                return new Result(Person(FacebookStandIn.UserId, FacebookStandIn.FirstName, FacebookStandIn.LastName, FacebookStandIn.PictureUrl, fields), null, false);
            }
            if (path == "/me/friends" || path == "/" + FacebookStandIn.UserId + "/friends")
            {
                List<object> data = FacebookStandIn.Friends
                    .Select(f => (object)Person(f.Id, f.FirstName, f.LastName, f.PictureUrl, fields))
                    .ToList();
                return new Result(new Dictionary<string, object>
                {
                    { "data", data },
                    { "summary", new Dictionary<string, object> { { "total_count", data.Count } } }
                }, null, false);
            }
            return Failure("Unknown path components: " + path);
        }

        private static Dictionary<string, object> Person(string id, string first, string last, string pictureUrl, List<string> fields)
        {
            var person = new Dictionary<string, object>();
            foreach (string field in fields)
            {
                switch (field)
                {
                    case "id": person["id"] = id ?? string.Empty; break;
                    case "first_name": person["first_name"] = first ?? string.Empty; break;
                    case "last_name": person["last_name"] = last ?? string.Empty; break;
                    case "name": person["name"] = ((first ?? string.Empty) + " " + (last ?? string.Empty)).Trim(); break;
                    case "picture":
                        person["picture"] = new Dictionary<string, object>
                        {
                            { "data", new Dictionary<string, object>
                                {
                                    { "is_silhouette", string.IsNullOrEmpty(pictureUrl) },
                                    { "url", pictureUrl ?? string.Empty }
                                }
                            }
                        };
                        break;
                }
            }
            // The Graph API always answers with the id.
            if (!person.ContainsKey("id"))
            {
                person["id"] = id ?? string.Empty;
            }
            return person;
        }

        private static Result Failure(string message)
        {
            var answer = new Dictionary<string, object>
            {
                { "error", new Dictionary<string, object> { { "message", message }, { "type", "OAuthException" } } }
            };
            return new Result(answer, message, false);
        }

        private const string NotInitialized = "Facebook object is not yet loaded. Did you call FB.Init()?";

        /// <summary>
        /// Before Init, this stub logs an error and returns false: callers then answer a failure
        /// result or do nothing. The Facebook SDK instead throws a NullReferenceException carrying
        /// this message.
        /// </summary>
        private static bool Initialized(string call)
        {
            if (!IsInitialized)
            {
                UnityEngine.Debug.LogError("FB." + call + ": " + NotInitialized);
            }
            return IsInitialized;
        }

        private static void ShowDialog()
        {
            if (onHideUnity != null)
            {
                onHideUnity(false);
            }
        }

        private static void HideDialog()
        {
            if (onHideUnity != null)
            {
                onHideUnity(true);
            }
        }

        private static string NewId(int length)
        {
            return Guid.NewGuid().ToString("N").Substring(0, Math.Min(length, 32));
        }

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        internal static string ToJson(object value)
        {
            return JsonSerializer.Serialize(value, JsonOptions);
        }
    }
}
