/*
 * Stores each endpoint's verb, path and login flag once at construction. Subclasses supply only
 * the base address.
 */
namespace Dravinor.Networking
{
    public abstract class WebApi
    {
        // Constants
        protected abstract string BaseUrl { get; }


        // Properties
        protected string ResourcePath { get; }
        /// <summary>
        /// Joins the parts with exactly one slash, so a BaseUrl that ends in a slash gives a double
        /// slash.
        /// </summary>
        public string Url => BaseUrl + "/" + ResourcePath;
        public WebRequestType RequestType { get; }
        public bool AuthenticationRequired { get; }


        // Constructor
        protected WebApi(WebRequestType requestType, string resourcePath, bool authenticationRequired)
        {
            RequestType = requestType;
            ResourcePath = resourcePath;
            AuthenticationRequired = authenticationRequired;
        }

    }

}
