// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the stand-in's own settings and records (not Facebook's API): who signs in, their friends, and what was requested, shared and logged.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>
    /// Set by the host or a test: the Facebook user that log-in signs in and the Graph calls
    /// describe. Read by tests: the requests, shares and purchases the game made.
    /// </summary>
    public static class FacebookStandIn
    {
        /// <summary>The user's Facebook id. Null or empty: there is no user and log-in answers cancelled.</summary>
        public static string UserId;

        public static string FirstName = string.Empty;

        public static string LastName = string.Empty;

        public static string PictureUrl = string.Empty;

        /// <summary>Answered by "/me/friends".</summary>
        public static List<Friend> Friends = new List<Friend>();

        /// <summary>The session's access token while logged in, null otherwise.</summary>
        public static string AccessToken { get; internal set; }

        /// <summary>The read permissions granted at the last log-in.</summary>
        public static List<string> GrantedPermissions { get; internal set; } = new List<string>();

        /// <summary>Calls of FB.ActivateApp.</summary>
        public static int AppActivations { get; internal set; }

        public static readonly List<AppRequest> Requests = new List<AppRequest>();

        public static readonly List<Share> Shares = new List<Share>();

        public static readonly List<Purchase> Purchases = new List<Purchase>();

        /// <summary>
        /// Names the user that log-in signs in.
        /// </summary>
        public static void SetUser(string id, string firstName, string lastName, string pictureUrl)
        {
            UserId = id;
            FirstName = firstName ?? string.Empty;
            LastName = lastName ?? string.Empty;
            PictureUrl = pictureUrl ?? string.Empty;
        }

        /// <summary>
        /// Back to the start: no user, no friends, nothing recorded, FB neither initialized nor
        /// logged in.
        /// </summary>
        public static void Reset()
        {
            UserId = null;
            FirstName = string.Empty;
            LastName = string.Empty;
            PictureUrl = string.Empty;
            Friends = new List<Friend>();
            AccessToken = null;
            GrantedPermissions = new List<string>();
            AppActivations = 0;
            Requests.Clear();
            Shares.Clear();
            Purchases.Clear();
            FB.ResetState();
        }

        public sealed class Friend
        {
            public Friend(string id, string firstName, string lastName, string pictureUrl = "")
            {
                Id = id;
                FirstName = firstName ?? string.Empty;
                LastName = lastName ?? string.Empty;
                PictureUrl = pictureUrl ?? string.Empty;
            }

            public string Id { get; }
            public string FirstName { get; }
            public string LastName { get; }
            public string PictureUrl { get; }
        }

        /// <summary>An app request sent through FB.AppRequest.</summary>
        public sealed class AppRequest
        {
            internal AppRequest(string requestId, string from, string message, List<object> filters, List<string> to)
            {
                RequestId = requestId;
                From = from;
                Message = message;
                Filters = filters;
                To = to;
            }

            public string RequestId { get; }
            public string From { get; }
            public string Message { get; }
            public List<object> Filters { get; }
            public List<string> To { get; }
        }

        /// <summary>A post made through FB.FeedShare.</summary>
        public sealed class Share
        {
            internal Share(string postId, string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource)
            {
                PostId = postId;
                ToId = toId;
                Link = link;
                LinkName = linkName;
                LinkCaption = linkCaption;
                LinkDescription = linkDescription;
                Picture = picture;
                MediaSource = mediaSource;
            }

            public string PostId { get; }
            public string ToId { get; }
            public Uri Link { get; }
            public string LinkName { get; }
            public string LinkCaption { get; }
            public string LinkDescription { get; }
            public Uri Picture { get; }
            public string MediaSource { get; }
        }

        /// <summary>A purchase logged through FB.LogPurchase.</summary>
        public sealed class Purchase
        {
            internal Purchase(float amount, string currency, Dictionary<string, object> parameters)
            {
                Amount = amount;
                Currency = currency;
                Parameters = parameters;
            }

            public float Amount { get; }
            public string Currency { get; }
            public Dictionary<string, object> Parameters { get; }
        }
    }
}
