/*
 * Fetches a language's label XML either from a local directory or from the server's resource
 * manager servlet. It reports the outcome as a LandanorResourceRequestResult holding name, label
 * flag, modification key, location and the loaded navigator. The constructor picks the mode once:
 * a well-formed absolute URI becomes a request URL ending in LanguageCode=, and anything else is
 * treated as a directory. GetLanguageResource appends the language id; in remote mode it first
 * reads a small response document and then loads the labels from the location it names. Failures
 * surface as exceptions for the caller to handle.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using log4net;
using Tellerix.Util.Common;

namespace Tellerix.Localization
{
    public class LandanorResourceRequestResult
    {
        #region Constructors

        public LandanorResourceRequestResult(String name, bool label, String modKey, String location)
        {
            Name = name;
            IsLabel = label;
            ModKey = modKey;
            Location = location;
        }

        #endregion Constructors

        #region Public Properties

        public string Name { get; private set; }
        public bool IsLabel { get; private set; }
        public string ModKey { get; private set; }
        public string Location { get; private set; }
        /// <summary>
        /// The only settable property; GetLanguageResource fills it after loading, and results
        /// built directly by callers leave it null.
        /// </summary>
        public XPathNavigator LabelXml { get; set; }

        #endregion Public Properties
    }

    public class LandanorResourceRetriever
    {
        private const string ClientName = "LANDANOR";
        private const string ClientVersion = "0003";
        private const string BaseResourceManagerRequestFormat =
            "{0}://{1}/servlet/servlet.ResourceManager?ClientName={2}&ClientVersion={3}";
        private string path;
        private readonly bool isLocal;
        private readonly ILog logger;

        public LandanorResourceRetriever(ILog logger, string location, string sessionId = null, string modKey = null)
        {
            ErrorCheck.Assert(!string.IsNullOrEmpty(location), "location");
            isLocal = true;
            path = location;
            this.logger = logger;

            if (Uri.IsWellFormedUriString(location, UriKind.Absolute))
            {
                Uri uri = new Uri(location);
                var actualHostname = uri.IsDefaultPort ? uri.Host : string.Format(CultureInfo.InvariantCulture, "{0}:{1}", uri.Host, uri.Port);
                path = string.Format(CultureInfo.InvariantCulture,
                    BaseResourceManagerRequestFormat,
                    uri.Scheme, actualHostname, ClientName, ClientVersion);

                if (!string.IsNullOrEmpty(sessionId))
                {
                    path = string.Format(CultureInfo.InvariantCulture, "{0}&SessionId={1}", path, sessionId);
                }

                if (!string.IsNullOrEmpty(modKey))
                {
                    path = string.Format(CultureInfo.InvariantCulture, "{0}&LastModifiedKey={1}", path, modKey);
                }
                path = string.Format(CultureInfo.InvariantCulture, "{0}&LanguageCode=", path);
                isLocal = false;
            }

            // Every occurrence of the session id in the logged path is replaced by asterisks.
            var loggedPath = string.IsNullOrEmpty(sessionId) ? path : path.Replace(sessionId, "********");
            this.logger.InfoFormat("Retriever initialized with local={0} path={1}", isLocal, loggedPath);
        }

        public LandanorResourceRequestResult GetLanguageResource(int languageId)
        {
            XPathDocument document;
            LandanorResourceRequestResult result;
            if (isLocal)
            {
                // Local name is <directory>\<lcid>.xml, e.g. ...\1033\1033.xml for language 1033.
                var resourceFileName =
                    string.Format(CultureInfo.InvariantCulture, @"{0}\{1}.xml", path, languageId);

                result = new LandanorResourceRequestResult(languageId.ToString(),
                    true, string.Empty, resourceFileName);
                if (File.Exists(resourceFileName))
                {
                    document = LoadDocument(resourceFileName);
                }
                else
                {
                    throw new FileNotFoundException(
                        string.Format(CultureInfo.InvariantCulture, "Local file doesn't exist at {0}", resourceFileName));
                }
            }
            else
            {
                // path already ends with LanguageCode=, so language 1033 yields
                // ...&LanguageCode=1033.
                var fullUrl = string.Format(CultureInfo.InvariantCulture, "{0}{1}", path, languageId);

                result = GetResourceResponse(LoadDocument(fullUrl).CreateNavigator());
                // Only a labelled resource with a non-empty location is loaded. Anything else
                // throws FileNotFoundException, which LoadAndCheck answers by switching to local
                // files.
                if (!string.IsNullOrEmpty(result.Location) && result.IsLabel)
                {
                    document = LoadDocument(result.Location);
                }
                else
                {
                    throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture,
                        "Remote resource is not valid location={0} label={1}", result.Location, result.IsLabel));
                }
            }

            result.LabelXml = document.CreateNavigator();

            return result;
        }

        public string Path
        {
            get { return path; }
        }

        public bool IsPathLocal
        {
            get { return isLocal; }
        }

        /// <summary>
        /// Accepts a file path or a URL, and DTDs are skipped rather than rejected. XPathDocument
        /// reads the whole content, so disposing the reader afterwards leaves the document usable.
        /// </summary>
        private static XPathDocument LoadDocument(string uri)
        {
            var settings = new XmlReaderSettings {DtdProcessing = DtdProcessing.Ignore};
            using (XmlReader reader = XmlReader.Create(uri, settings))
            {
                return new XPathDocument(reader);
            }
        }

        /// <summary>
        /// Reads the name and isLabel attributes and the text of result/resource, whose text is the
        /// label file location, plus result/lastModKey. Boolean.Parse accepts only true or false,
        /// in any case. Without a resource element the result has IsLabel false and an empty
        /// location.
        /// </summary>
        private static LandanorResourceRequestResult GetResourceResponse(XPathNavigator nav)
        {
            XPathNavigator languageResource = nav.SelectSingleNode("result/resource");
            XPathNavigator modKey = nav.SelectSingleNode("result/lastModKey");

            if (languageResource != null)
            {
                return new LandanorResourceRequestResult(
                    languageResource.GetAttribute("name", string.Empty),
                    Boolean.Parse(languageResource.GetAttribute("isLabel", string.Empty)),
                    modKey.Value,
                    languageResource.Value);
            }

            return new LandanorResourceRequestResult(string.Empty, false, modKey.Value, string.Empty);
        }
    }
}
