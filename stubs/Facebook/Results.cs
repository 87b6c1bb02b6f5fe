// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the results its callbacks receive (IResult, ILoginResult, IGraphResult, IAppRequestResult, IShareResult).
using System.Collections.Generic;

namespace Facebook.Unity
{
    public interface IResult
    {
        /// <summary>The error message, or null when the call succeeded.</summary>
        string Error { get; }

        /// <summary>The answer parsed: JSON objects are Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;.</summary>
        IDictionary<string, object> ResultDictionary { get; }

        /// <summary>The answer as the JSON text it came in.</summary>
        string RawResult { get; }

        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
    }

    internal sealed class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
    {
        public Result(Dictionary<string, object> answer, string error, bool cancelled)
        {
            ResultDictionary = answer;
            RawResult = FB.ToJson(answer);
            Error = error;
            Cancelled = cancelled;
        }

        public string Error { get; private set; }

        public IDictionary<string, object> ResultDictionary { get; private set; }

        public string RawResult { get; private set; }

        public bool Cancelled { get; private set; }

        public override string ToString()
        {
            return RawResult;
        }
    }
}
