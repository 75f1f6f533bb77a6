/*
 * Keeps one process-wide localization state: the server URL, session id, language id and the
 * per-language cache directory under the user's application data folder. It uses that state to
 * produce the label XML for the current language. Initialize must run first, because it creates
 * the logger and sets the vendor directory that every path is built from. SetLanguage then derives
 * the directories and the key-file path. LoadAndCheck asks LandanorResourceRetriever for the
 * remote resource and caches it on disk with its modification key. If that fails, it falls back to
 * the cached file and then to the 1033 file shipped beside the assembly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using log4net;
using Tellerix.Common.Configuration;
using Tellerix.Common.Factories;
using Tellerix.Util.Common;

namespace Tellerix.Localization
{
    public class LandanorLocalizationContext
    {
        #region Fields

        private const string ModKeyFileName = "modkey";
        private const string ResourceDirectoryName = "resources";

        /// <summary>
        /// Created lazily by Instance with double-checked locking; volatile makes the fully
        /// constructed object visible to threads that skip the lock.
        /// </summary>
        private static volatile LandanorLocalizationContext _instance;
        // Salesforce for Outlook stored in ApplicationData
        private String salesforceDirectoryName;
        /// <summary>
        /// Guards both singleton creation and the state changed by Initialize and LoadAndCheck.
        /// </summary>
        private static readonly object Locker = new object();
        private string server;
        private int languageId;
        /// <summary>
        /// May be null, in which case the remote request carries no SessionId parameter.
        /// </summary>
        private string sessionId;
        private string rootDirectory;
        private string resourceDirectory;
        /// <summary>
        /// File in the current language's resource directory holding the last modification key from
        /// the server; it is written after each successful remote load and sent with the next
        /// request.
        /// </summary>
        private string keyFileName;
        private ILog logger;

        #endregion Fields

        #region Public Methods

        private LandanorLocalizationContext()
        {
        }

        public static LandanorLocalizationContext Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (Locker)
                    {
                        if (_instance == null)
                        {
                            _instance = new LandanorLocalizationContext();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns this so the call can be chained off Instance. An empty or null serverUrl fails
        /// the assert before any state changes. A later call replaces server, session and language
        /// for every user of the singleton.
        /// </summary>
        public LandanorLocalizationContext Initialize(String serverUrl, String sid = null, int lcid = 1033)
        {
            ErrorCheck.Assert(!string.IsNullOrEmpty(serverUrl), "server");
            lock (Locker)
            {
                logger = InitializeLoggerFactory();
                // Must be set before SetLanguage, because GetClientLabelRootPath combines it into
                // the root path.
                salesforceDirectoryName = @"salesforce.com\Salesforce for Outlook";
                logger.InfoFormat("Initializing localization context with server: {0}, lcid: {1}", serverUrl, lcid);
                server = serverUrl;
                sessionId = sid;
                SetLanguage(lcid);
                return this;
            }
        }

        /// <summary>
        /// Returns the navigator for the current language's labels, or null when even the shipped
        /// default yields no labelled result.
        /// </summary>
        public XPathNavigator LoadAndCheck()
        {
            lock (Locker)
            {
                // The stored modification key goes with the request, so the server can tell which
                // version the client already holds.
                var retriever = new LandanorResourceRetriever(logger, server, sessionId, GetModKey());
                LandanorResourceRequestResult result;
                try
                {
                    logger.InfoFormat("Performing remote get language resource call for {0}", languageId);
                    result = retriever.GetLanguageResource(languageId);
                }
                catch (Exception e)
                {
                    logger.InfoFormat(
                        "Remote get language resource call failed due to: {0}. Setting empty result to try local.", e.Message);
                    // A result without LabelXml routes control to the local branch below. A
                    // successful remote call always sets LabelXml or throws, so null here means
                    // the remote call failed.
                    result = new LandanorResourceRequestResult(languageId.ToString(), true, string.Empty, string.Empty);
                }


                if (result.LabelXml != null)
                {
                    logger.InfoFormat("Attampting to write resource call results to: {0}\\{1}.xml", resourceDirectory, languageId);
                    var settings = new XmlWriterSettings {Indent = true};
                    // Overwrites <resourceDirectory>\<lcid>.xml, e.g. ...\resources\1033\1033.xml,
                    // which is the same name the local retriever reads back later.
                    using (XmlWriter writer = XmlWriter.Create(string.Format(CultureInfo.InvariantCulture, "{0}\\{1}.xml", resourceDirectory, languageId), settings))
                    {
                        result.LabelXml.WriteSubtree(writer);
                        writer.Close();
                    }

                    // The key is saved only after the XML was written, so an exception during the
                    // write leaves the previous key in place.
                    SetModKey(result.ModKey);

                    return result.LabelXml;
                }
                else
                {
                    var localRetriever = new LandanorResourceRetriever(logger, resourceDirectory);
                    LandanorResourceRequestResult localResult;
                    try
                    {
                        logger.InfoFormat("Performing local get language resource call for {0}", languageId);
                        localResult = localRetriever.GetLanguageResource(languageId);
                    }
                    catch (Exception ex)
                    {
                        logger.InfoFormat(
                            "Local get language resource call failed due to: {0}. Attempting to load the shipped default language (1033).", ex.Message);
                        // LoadDefaultLabels switches the context to 1033 through SetLanguage. From
                        // here on, languageId, resourceDirectory and keyFileName point at the 1033
                        // folder, and the retry below reads from there.
                        LoadDefaultLabels();

                        try
                        {
                            localResult = new LandanorResourceRetriever(logger, resourceDirectory).GetLanguageResource(LocalizedStringProvider.DefaultLanguageId);
                        }
                        catch (Exception se)
                        {
                            logger.InfoFormat("The default language file is missing from the installation.  ALL TEXT WILL BE BROKEN!", se.Message);
                            // IsLabel false makes the method return null below.
                            localResult = new LandanorResourceRequestResult(string.Empty, false, string.Empty, string.Empty);
                        }
                    }

                    return localResult.IsLabel ? localResult.LabelXml : null;
                }
            }
        }

        /// <summary>
        /// Takes no lock of its own; when called from Initialize or LoadAndCheck it runs under
        /// Locker. It needs the logger created by Initialize.
        /// </summary>
        public void SetLanguage(int lcid)
        {
            languageId = lcid;
            rootDirectory = GetClientLabelRootPath();
            resourceDirectory = GetResourceDirectory();
            keyFileName = Path.Combine(resourceDirectory, ModKeyFileName);
            logger.InfoFormat("Setting language: {0} with root={1} resource={2} key={3}",
                languageId, rootDirectory, resourceDirectory, keyFileName);
        }

        public string ResourcePath
        {
            get { return resourceDirectory; }
        }

        /// <summary>
        /// Builds &lt;ApplicationData&gt;\&lt;vendor directory&gt;\resources and creates it if
        /// absent, so callers always get an existing directory.
        /// </summary>
        public string GetClientLabelRootPath()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                salesforceDirectoryName, ResourceDirectoryName);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public void LoadDefaultLabels()
        {
            // CodeBase is a file URI; LocalPath turns it into a path, so the shipped 1033.xml is
            // looked up next to the assembly.
            var uri = new Uri(Assembly.GetExecutingAssembly().CodeBase);

            var source = Path.Combine(Path.GetDirectoryName(uri.LocalPath), "1033.xml");
            SetLanguage(LocalizedStringProvider.DefaultLanguageId);
            var dest = Path.Combine(GetResourceDirectory(), "1033.xml");
            logger.InfoFormat("Attempting to copy default localization file from source={0} to destination={1}",
                source, dest);
            try
            {
                // An existing cached 1033.xml is kept rather than replaced. A missing source means
                // nothing is copied, and the later local read throws.
                if (!File.Exists(dest) && File.Exists(source))
                {
                    File.Copy(source, dest, true);
                }
            }
            catch (Exception e)
            {
                // Copy failures are only logged; the caller still goes on to try reading the
                // destination.
                logger.InfoFormat("Failed to perform file copy operation srouce={0} destination={1} because {2}", source, dest, e.Message);
            }
        }

        /// <summary>
        /// Returns empty while no root is set. Otherwise it returns &lt;root&gt;\&lt;lcid&gt;, e.g.
        /// ...\resources\1033, created on demand.
        /// </summary>
        public string GetResourceDirectory()
        {
            if (string.IsNullOrEmpty(rootDirectory))
            {
                return string.Empty;
            }

            var path = Path.Combine(rootDirectory, languageId.ToString());
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// A missing key file or a read error gives an empty key, which the retriever treats as no
        /// key and leaves LastModifiedKey out.
        /// </summary>
        private string GetModKey()
        {
            if (!File.Exists(keyFileName))
            {
                return string.Empty;
            }

            string modKey;
            using (StreamReader sr = File.OpenText(keyFileName))
            {
                try
                {
                    modKey = sr.ReadToEnd();
                }
                catch
                {
                    modKey = string.Empty;
                }
                finally
                {
                    sr.Close();
                }
            }

            return modKey;
        }

        /// <summary>
        /// A null key is stored as an empty file; the file is overwritten, not appended to.
        /// </summary>
        private void SetModKey(string key)
        {
            if (key == null)
            {
                key = string.Empty;
            }

            using (var outputFile = new StreamWriter(keyFileName, false))
            {
                outputFile.Write(key);
                outputFile.Close();
            }
        }

        /// <summary>
        /// Configures the shared logger factory once, using the log settings path relative to the
        /// assembly folder and the user base directory, then returns the localization logger.
        /// </summary>
        internal static ILog InitializeLoggerFactory()
        {
            if (!LoggerFactory.Initialized)
            {
                // UnescapeDataString undoes URI escaping, such as %20, in the assembly path before
                // it is used as a folder.
                var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                var path = Path.GetDirectoryName(
                    Uri.UnescapeDataString(uri.Path));
                LoggerFactory.Initialize(
                    Path.Combine(path, BootstrapConfiguration.Instance.LogSettingFilePath),
                    BootstrapConfiguration.Instance.UserBaseDirectory);
            }

            return LoggerFactory.GetLogger(LoggerType.Localization);
        }

        #endregion Public Methods
    }
}
