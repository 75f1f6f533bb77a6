#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using Tellerix.Common.Configuration;
using Tellerix.Localization.Properties;
using Tellerix.Util.Common;

#endregion Using Directives

namespace Tellerix.Localization
{
    #region Public Types

    /// <summary>
    /// Defines effecient container for localization for sections
    /// This is a wrapper around dictionary - reduces loads of code duplication
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    [DebuggerDisplay("Count = {Count}")]
    [SuppressMessage("Microsoft.Naming", "CA1711", Justification = "This name makes more sense")]
    public sealed class LocalizedStringDictionary
    {
        /// <summary>
        /// Create an instance of LocalizedStringDictionary with given dictionary as template
        /// </summary>
        /// <param name="dictionaryToWrap"></param>
        public LocalizedStringDictionary(IDictionary<string, string> dictionaryToWrap)
        {
            ErrorCheck.NotNull(dictionaryToWrap, "dictionaryToWrap");
            source = dictionaryToWrap;
        }

        /// <summary>
        /// Number of strings available
        /// </summary>
        public int Count
        {
            get { return source.Count; }
        }

        /// <summary>
        /// default getter, given the key, just returns the data as a string
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065", Justification = "Need to throw exception when label not found")]
        public string this[string key]
        {
            get
            {
                ErrorCheck.NotEmpty(key, "key");
                string resultString = null;
                source.TryGetValue(key, out resultString);
                // A key missing from the section, or one whose param had no text, yields
                // "<<Unknown Label:key>>" instead of throwing, so missing labels show up in the UI
                // rather than crash it.
                return resultString ??
                       string.Format(CultureInfo.InvariantCulture, "<<Unknown Label:{0}>>", key);
            }
        }

        private readonly IDictionary<String, String> source;
    }

    /// <summary>
    /// Defines sections for strings
    /// </summary>
    // ReSharper disable InconsistentNaming
    public enum LocalizedSection
    // ReSharper restore InconsistentNaming
    {
        /// <summary>
        /// Member names must match the section name attributes in the label XML, compared
        /// case-insensitively, so renaming a member changes which section it loads.
        /// </summary>
        LANDANOR,
        LANDANORGeneral,
        SFOUIAboutBox,
        SFOUIWizard,
        SFOUIWizardCompleteStep,

        [SuppressMessage("Microsoft.Naming", "CA1726", Justification = "Need to match XML")]
        SFOUIWizardLoginStep,
        SFOUIWizardFolderSelectionStep,
        SFOUIWizardSyncPrivateItemsSelectionStep,
        SFOUIErrorMessageBox,
        SFOUISyncErrorDetails,
        SFOUISysTray,
        LANDANORErrorMessages,
        LANDANORAddin,
        LANDANORInstaller,
        SFOUICustomOAuthEndpoint,
        LANDANORMassDeleteWarning,
        outlooksidepanel
    }

    /// <summary>
    /// Exposes main infrastructure for serving localized strings - singleton
    /// </summary>
    public sealed class LocalizedStringProvider
    {
        // keep it public so that other parties can disclose the language info
        public const int DefaultLanguageId = 1033;

        private readonly int currentLanguageId;
        private readonly LandanorLocalizationContext localizationContext;

        private readonly SortedDictionary<LocalizedSection, LocalizedStringDictionary> localizedStringsMap =
            new SortedDictionary<LocalizedSection, LocalizedStringDictionary>();

        public LocalizedStringProvider(string server, int languageId, string sessionId)
        {
            currentLanguageId = languageId;
            // The context is a process-wide singleton; this call replaces its server, session and
            // language for every user of it.
            localizationContext = LandanorLocalizationContext.Instance.Initialize(server, sessionId, languageId);
            LoadLocalizedStrings();
        }

        /// <summary>
        /// Gets the current language id of the strings
        /// </summary>
        public int CurrentLanguageId
        {
            get { return currentLanguageId; }
        }

        /// <summary>
        /// Get the strings from a particular section
        /// </summary>
        public LocalizedStringDictionary GetStrings(LocalizedSection section)
        {
            return localizedStringsMap[section];
        }

        private ResultType LoadXmlSetting()
        {
            XPathNavigator nav = localizationContext.LoadAndCheck();
            ErrorCheck.NotNull(nav, "nav");
            // The navigator is null when neither the server, the cache nor the shipped file
            // produced labels.
            return LoadSettingsFromStream(nav.ReadSubtree());
        }

        private static ResultType LoadSettingsFromStream(System.Xml.XmlReader xmlStream)
        {
            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof (ResultType));
            // Deserialize throws InvalidOperationException when the document does not match
            // ResultType.
            var resultType = xmlSerializer.Deserialize(xmlStream) as ResultType;
            ErrorCheck.Assert(resultType.IsNotNull(), "resultType is null");
            return resultType;
        }

        private void LoadLocalizedStrings()
        {
            ResultType resultType = LoadXmlSetting();
            ErrorCheck.Assert(resultType != null, "An Error occurred in loading Language");
            foreach (var sectionEnum in Enum.GetValues(typeof (LocalizedSection)))
            {
                var localizedSection = (LocalizedSection) sectionEnum;
                // If the file repeats a section name, only the first occurrence is used.
                int index = Array.FindIndex(resultType.section,
                    x =>
                    String.Compare(x.name, localizedSection.ToString(), StringComparison.OrdinalIgnoreCase) == 0);

                // use something less dependend on win 3.5
                var dictionary = new SortedDictionary<String, String>(StringComparer.OrdinalIgnoreCase);
                // The wrapper keeps this dictionary by reference, so the params added below after
                // wrapping are visible through locString.
                var locString = new LocalizedStringDictionary(dictionary);
                // A section absent from the file still gets an empty dictionary, so every lookup
                // in it returns the placeholder.
                if (index != -1)
                {
                    SectionType section = resultType.section[index];
                    if (section.param != null)
                    {
                        foreach (ParamType param in section.param)
                        {
                            // Keys are case-insensitive; a repeated param name, or two differing
                            // only in case, makes Add throw and aborts the whole load.
                            dictionary.Add(param.name, param.Value);
                        }
                    }
                }

                localizedStringsMap.Add(localizedSection, locString);
            }
        }
    }

    public static class LocalizedStringProviderFactory
    {
        private static volatile LocalizedStringProvider _localizedStringProvider;
        private static readonly object LocalizedStringProviderLock = new Object();

        /// <summary>
        /// Only SetLocalizedStringsLanguageId sets this; the lazily built default provider leaves
        /// it at 0.
        /// </summary>
        public static int CurrentLanguageId { get; set; }

        /// <summary>
        /// The singleton instance of LocalizedStringProvider
        /// Gets the instance for localized string provider with default resource url and lcid
        /// </summary>
        /// <value>The instance.</value>
        public static LocalizedStringProvider Instance
        {
            get
            {
                if (_localizedStringProvider == null)
                {
                    lock (LocalizedStringProviderLock)
                    {
                        // Rechecked under the lock so two threads racing past the first check
                        // build only one provider; volatile makes the assigned instance visible to
                        // the unlocked read.
                        if (_localizedStringProvider == null)
                        {
                            // do not manage to localize this part, as LocalizedString is referenced everywhere, 
                            // chicken and egg problem
                            _localizedStringProvider = new LocalizedStringProvider(DefaultResourceUrl,
                                LocalizedStringProvider.DefaultLanguageId, null);
                        }
                    }
                }

                return _localizedStringProvider;
            }
        }

        public static int WindowsLanguageId
        {
            get { return CultureInfo.CurrentUICulture.LCID; }
        }

        public static string DefaultResourceUrl
        {
            get
            {
                return BootstrapConfiguration.Instance.DefaultResourceUrl;
            }
        }

        public static void SetLocalizedStringsLanguageId(string server, int languageId, string sessionId = null)
        {
            lock (LocalizedStringProviderLock)
            {
                // The new provider, including its download, is built under the lock, so concurrent
                // calls run one after another; callers already holding the old provider keep using
                // it.
                _localizedStringProvider = new LocalizedStringProvider(server, languageId, sessionId);
                CurrentLanguageId = languageId;
            }
        }
    }

    #endregion Public Types
}
