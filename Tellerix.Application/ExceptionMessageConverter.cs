/*
 * Turns any exception into a localized, user-facing ExceptionMessages value. A static keyed
 * collection maps exception types, keyed by RuntimeTypeHandle, to converter lambdas.
 * GetExceptionErrorMessages walks from the exception's runtime type up through its base types
 * until it finds a registered converter, and falls back to a generic base message when none
 * matches. Converters look up resource ids, some of them through code tables, and read the text
 * from the error-messages section of the localized string provider. Many also attach a detail
 * built by GetMessageFromException, which converts the inner exception through the same lookup and
 * so follows the whole inner-exception chain.
 */
using Tellerix.Common;
using Tellerix.Common.Configuration;
using Tellerix.Localization;
using Tellerix.Server;
using Tellerix.Server.Partner;
using Tellerix.Synchronization;
using Tellerix.Util.Common;
using Tellerix.Util.DB;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Globalization;
using System.Net;
using System.Web.Services.Protocols;
using Tellerix.Outlook;
using Tellerix.Application.Upgrades;

namespace Tellerix.Application
{
    internal static class ExceptionMessageConverter
    {
        /// <summary>
        /// Read on every use, so formatting follows whatever culture the calling thread has at that
        /// moment; the OLCategoryException converter formats with the invariant culture instead.
        /// </summary>
        private static CultureInfo CultureInfoForMessages
        {
            get
            {
                return CultureInfo.CurrentCulture;
            }
        }

        /// <summary>
        /// Resource ids for server exception codes. A code not listed here leaves the looked-up id
        /// null, and the converter then falls back to text taken from the exception itself.
        /// INSUFFICIENT_ACCESS shares its id with the status-code table below.
        /// </summary>
        private static readonly IDictionary<Tellerix.Server.Partner.ExceptionCode, string> errorMessagesByTellerixExceptionCode =
              new SortedDictionary<ExceptionCode, string>()
              {
                  { ExceptionCode.API_CLIENT_NOT_ON_APPROVED_LIST, "TellerixServerErrorInvalidClient" },
                  { ExceptionCode.API_DISABLED_FOR_ORG, "TellerixServerErrorFunctionalityNotEnabled" },
                  { ExceptionCode.INVALID_LOGIN, "TellerixServerErrorInvalidLogon" },
                  { ExceptionCode.REQUEST_LIMIT_EXCEEDED, "TellerixServerErrorRequestLimitExceeded" },
                  { ExceptionCode.INVALID_OPERATION_WITH_EXPIRED_PASSWORD, "TellerixServerPasswordExpired" },
                  { ExceptionCode.INVALID_LOGIN_HOURS, "TellerixServerErrorRestrictedTime" },
                  { ExceptionCode.INVALID_IP_ADDRESS, "TellerixServerErrorRestrictedDomain" },
                  { ExceptionCode.INSUFFICIENT_ACCESS, "TellerixServerErrorInsufficientRightsOrReadOnly" },
                  { ExceptionCode.PASSWORD_LOCKOUT, "TellerixServerErrorPasswordLockOut" },
              };
        /// <summary>
        /// Only these two codes carry extra detail text; for every other code the converter sets
        /// AdditionalDetails to an empty string.
        /// </summary>
        private static readonly IDictionary<Tellerix.Server.Partner.ExceptionCode, string> additionalDetailsByTellerixExceptionCode =
            new SortedDictionary<ExceptionCode, string>()
            {
                { ExceptionCode.INVALID_LOGIN_HOURS, "TellerixServerErrorRestrictedTimeAdditionalDetails" },
                { ExceptionCode.INVALID_IP_ADDRESS, "TellerixServerErrorRestrictedDomainAdditionalDetails" },
            };
        /// <summary>
        /// Consulted by both the create/update and the delete converters, keyed by the exception's
        /// StatusCode rather than its ExceptionCode.
        /// </summary>
        private static readonly IDictionary<Tellerix.Server.Partner.StatusCode, string> errorMessagesByTellerixStatusCode =
            new SortedDictionary<StatusCode, string>()
            {
                { StatusCode.INSUFFICIENT_ACCESS_OR_READONLY, "TellerixServerErrorInsufficientRightsOrReadOnly" }
            };

        /// <summary>
        /// Lookup is by exact type handle and then walks up base types, so list position does not
        /// matter: a subclass with its own entry always wins over an entry for its base type.
        /// KeyedCollection rejects a second entry with the same key by throwing during static
        /// initialization, so each exception type may appear once.
        /// </summary>
        private static readonly ExceptionToMessageConverterCollection handledExceptions =
            new ExceptionToMessageConverterCollection()
            {
                new ExceptionToMessageConverter<TellerixServerException>(ex => 
                {
                    // TryGetValue leaves the id null on a miss, and GetLocalizedErrorMessage(null)
                    // returns null, which is what lets the ?? below fall back.
                    string errorMessageId;                    
                    errorMessagesByTellerixExceptionCode.TryGetValue(ex.ExceptionCode, out errorMessageId);
                    string detailsStringId;
                    additionalDetailsByTellerixExceptionCode.TryGetValue(ex.ExceptionCode, out detailsStringId);
                    // Example: INVALID_LOGIN_HOURS yields the restricted-time message plus its
                    // additional-details text; INVALID_LOGIN yields its message and an empty
                    // AdditionalDetails; an unlisted code yields the exception-derived text and
                    // empty details.
                    return new ExceptionMessages(GetLocalizedErrorMessage(errorMessageId) ?? GetMessageFromException(ex))
                    {
                        AdditionalDetails = GetLocalizedErrorMessage(detailsStringId) ?? string.Empty,
                    };
                }),
                new ExceptionToMessageConverter<TellerixServerCreateUpdateException>(ex =>
                {
                    string errorMessageId;
                    // Same fallback pattern as above, keyed by status code; only
                    // INSUFFICIENT_ACCESS_OR_READONLY has a localized message, any other status
                    // shows exception-derived text.
                    errorMessagesByTellerixStatusCode.TryGetValue(ex.StatusCode, out errorMessageId);
                    var exceptionMessages = new ExceptionMessages(GetLocalizedErrorMessage(errorMessageId) ?? GetMessageFromException(ex));
                        return exceptionMessages;
                }),
                new ExceptionToMessageConverter<TellerixServerDeleteException>(ex => 
                {
                    string errorMessageId;
                    errorMessagesByTellerixStatusCode.TryGetValue(ex.StatusCode, out errorMessageId);
                    var exceptionMessages = new ExceptionMessages(GetLocalizedErrorMessage(errorMessageId) ?? GetMessageFromException(ex));
                    return exceptionMessages;
                }),
                new ExceptionToMessageConverter<TellerixSessionException>(ex => 
                    { 
                        // Two-argument form: a fixed localized message, with the exception-derived
                        // text passed as the second value.
                        return new ExceptionMessages(GetLocalizedErrorMessage("TellerixSessionExceptionMessage"), GetMessageFromException(ex));
                    }),
                new ExceptionToMessageConverter<FieldTypeMissingFromRecordException>(ex =>
                    {
                        // Stays empty for entity types not handled by the switch, so the template
                        // is then formatted with an empty entity label.
                        string entityType = string.Empty;
                        switch (ex.SyncEntityType)
                        {
                            case TellerixOlEntityType.Contact: entityType = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORGeneral)["ContactEntityLabel_Plural"]; break;
                            case TellerixOlEntityType.Event: entityType = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORGeneral)["EventEntityLabel_Plural"]; break;
                            case TellerixOlEntityType.Task: entityType = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORGeneral)["TaskEntityLabel_Plural"]; break;
                        }
                        var fieldType = ex.FieldType;

                        // Arguments fill the template in order: the plural entity label first, the
                        // field type second.
                        return new ExceptionMessages(string.Format(
                            CultureInfoForMessages,
                            GetLocalizedErrorMessage("FieldTypeMissingFromRecordExceptionMessage"),
                            entityType,
                            fieldType));
                    }),
                new ExceptionToMessageConverter<TellerixRecordClientValidationException>(ex => 
                    {
                        return new ExceptionMessages(string.Format(
                            CultureInfoForMessages,
                            GetLocalizedErrorMessage("TellerixRecordClientValidationExceptionMessage"),
                            ex.FieldName));
                   }),
                new ExceptionToMessageConverter<TellerixLogOnConfigurationAbsentException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("SalesforceUserCredentialsNotEntered"));
                    }),
                new ExceptionToMessageConverter<OLNotRunningException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("OutlookIsNotRunning"));
                    }),
                new ExceptionToMessageConverter<FolderConfigurationNotValidException>(ex => 
                    {
                        // Events get their own fixed message. Other entity types are formatted
                        // into a shared template, where the enum value renders as its member name,
                        // for example Contact.
                        if(ex.SyncEntityType == TellerixOlEntityType.Event)
                        {
                            return new ExceptionMessages(GetLocalizedErrorMessage("EventFolderConfigurationNotValidExceptionMessage"));
                        }
                        else
                        {
                            return new ExceptionMessages(string.Format(
                                CultureInfoForMessages,
                                GetLocalizedErrorMessage("FolderConfigurationNotValidExceptionMessage"),
                                ex.SyncEntityType));
                        }
                    }),
                new ExceptionToMessageConverter<OLCategoryException>(ex => 
                    {
                        // Unlike the other templated converters, this one formats with the
                        // invariant culture, passing category name then store name.
                        return new ExceptionMessages(string.Format(
                            CultureInfo.InvariantCulture,
                            GetLocalizedErrorMessage("OlCategoryErrorMessage"),
                            ex.CategoryName, ex.StoreName));
                    }),
                new ExceptionToMessageConverter<OLSessionException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("OLSessionExceptionMessage"));
                    }),
                new ExceptionToMessageConverter<OLMapiException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("OLMapiExceptionMessage"));
                    }),
                new ExceptionToMessageConverter<OLRecordModifiedException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("OLRecordModifiedExceptionMessage"));
                    }),
                new ExceptionToMessageConverter<OLCreateUpdateException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("OLCreateUpdateExceptionMessage"));
                    }),
                new ExceptionToMessageConverter<OLFieldConversionException>(ex => 
                    {
                        // A null FieldName is replaced by a localized placeholder text so the
                        // template never receives null.
                        return new ExceptionMessages(string.Format(CultureInfoForMessages,
                            GetLocalizedErrorMessage("OLFieldConversionExceptionMessage"),
                            ex.FieldName ?? GetLocalizedErrorMessage("OLFieldConversionExceptionParameterAbsentValue")));
                    }),
                new ExceptionToMessageConverter<OLVersionNotSupportedException>(ex => 
                    {
                        // A missing version string becomes empty, so the second value is never
                        // null.
                        return new ExceptionMessages(GetLocalizedErrorMessage("OLVersionNotSupportedExceptionMessage"), ex.OLVersion ?? string.Empty);
                    }),
                new ExceptionToMessageConverter<SyncEngineException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("SyncEngineExceptionMessage"), GetMessageFromException(ex));
                    }),
                new ExceptionToMessageConverter<RecordMappingException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("RecordMappingExceptionMessage"), GetMessageFromException(ex));
                    }),
                new ExceptionToMessageConverter<FieldTypeNotValidForRecordException>(ex => 
                    {
                        return new ExceptionMessages(string.Format(CultureInfoForMessages,
                            GetLocalizedErrorMessage("FieldTypeNotValidForRecordExceptionMessage"),
                            ex.FieldMapping.name, ex.FieldMapping.clientName));
                    }),
                new ExceptionToMessageConverter<OLSyncConnectorException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("OLSyncConnectorExceptionMessage"), GetMessageFromException(ex));
                    }),
                new ExceptionToMessageConverter<SyncManagerException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("SyncManagerExceptionMessage"), GetMessageFromException(ex));
                    }),
                new ExceptionToMessageConverter<ConfigurationException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("ConfigurationExceptionMessage"), GetMessageFromException(ex));
                    }),
                new ExceptionToMessageConverter<OLFolderInvalidException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("FolderSelectedForSyncIsNotValidExceptionMessage"));
                    }),
                new ExceptionToMessageConverter<LogicalErrorException>(ex => 
                    {
                        // Reuses the sync-engine base message id but, unlike the
                        // SyncEngineBaseException converter, attaches no detail text.
                        return new ExceptionMessages(GetLocalizedErrorMessage("SyncEngineBaseExceptionMessage"));
                    }),
                new ExceptionToMessageConverter<DbException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("DbExceptionMessage"), GetMessageFromException(ex));
                    }),
                new ExceptionToMessageConverter<SyncEngineBaseException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("SyncEngineBaseExceptionMessage"), GetMessageFromException(ex));
                    }),
                new ExceptionToMessageConverter<TimeZonesMismatchException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("TimeZonesMismatchErrorMessage"));
                    }),
                new ExceptionToMessageConverter<OLRecordNotFoundException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("OLRecordNotFound"));
                    }),
                new ExceptionToMessageConverter<MultipleMatchesException>(ex => 
                    {
                        // The id is turned into a string by its own ToString before formatting, so
                        // the message culture does not affect how it is rendered.
                        return new ExceptionMessages(string.Format(CultureInfoForMessages,
                            GetLocalizedErrorMessage("MultipleMatchesErrorMessage"),
                            ex.TellerixId.ToString()));
                    }),
                new ExceptionToMessageConverter<SoapHeaderException>(ex => 
                    {
                        return new ExceptionMessages(GetLocalizedErrorMessage("SoapHeaderExceptionMessage"));
                    }),
                new ExceptionToMessageConverter<WebException>(ex => 
                    {
                        // Only name-resolution failures get a localized message; every other
                        // status shows the framework's own text.
                        switch(ex.Status)
                        {
                            case WebExceptionStatus.NameResolutionFailure:
                                {
                                    // When a URI can be recovered, its host name fills the DNS
                                    // message; otherwise the converter falls back to the
                                    // exception-derived text alone.
                                    var uri = ExceptionParamDataHelper.GetUriFromWebException(ex);
                                    if(uri != null)
                                    {
                                        return new ExceptionMessages(
                                            string.Format(CultureInfoForMessages,
                                            GetLocalizedErrorMessage("DNSFailureErrorMessage"),
                                            uri.Host));
                                    }
                                    return new ExceptionMessages(GetMessageFromException(ex));
                                }
                            default:
                                {
                                    // Main message is the raw, unlocalized ex.Message. Without an
                                    // inner exception, the detail from GetMessageFromException is
                                    // that same text again.
                                    return new ExceptionMessages(ex.Message, GetMessageFromException(ex));
                                }
                        }
                    }),
                new ExceptionToMessageConverter<UpgradeException>(ex => 
                {
                    // Here the exception-derived text is embedded in the formatted message itself
                    // rather than returned as a separate value.
                    return new ExceptionMessages(
                        string.Format(
                        CultureInfoForMessages,
                        GetLocalizedErrorMessage("UpgradeExceptionMessage"),
                        GetMessageFromException(ex)));
                }),
            };


        /// <summary>
        /// Public entry point. It never returns an unset result, because an exception with no
        /// registered converter in its type chain gets the generic base message.
        /// </summary>
        public static ExceptionMessages GetExceptionErrorMessages(Exception ex)
        {
            ErrorCheck.NotNull(ex, "ex");

            var caughtExceptionMessages = GetExceptionErrorMessagesCore(ex);
            // ExceptionMessages is a nullable value type here, so ?? unwraps the converter result
            // or substitutes the fallback.
            return caughtExceptionMessages ?? GetBaseExceptionErrorMessage(ex);
        }

        /// <summary>
        /// Generic message for unrecognized exceptions, with the exception-derived text attached;
        /// also reachable directly by other code in the assembly.
        /// </summary>
        internal static ExceptionMessages GetBaseExceptionErrorMessage(Exception ex)
        {
            return new ExceptionMessages(GetLocalizedErrorMessage("BaseExceptionMessage"), GetMessageFromException(ex));
        }

        /// <summary>
        /// Returns null, rather than the generic message, when no converter matches, so
        /// GetMessageFromException can tell a converted inner exception from an unconverted one.
        /// </summary>
        private static ExceptionMessages? GetExceptionErrorMessagesCore(Exception ex)
        {
            var exType = ex.GetType();
            // Climbs the type hierarchy. Example: a SqlException has no entry of its own, but its
            // base DbException does, so the DbException converter handles it. Exception itself is
            // not registered, so an unmatched type climbs to Object, whose BaseType is null,
            // ending the loop.
            while (exType != null && !handledExceptions.Contains(exType.TypeHandle))
            {
                exType = exType.BaseType;
            }

            if (exType != null)
            {
                // Consistency check: the loop only stops on a non-null type when that type's
                // handle is in the collection.
                ErrorCheck.Assert(
                    handledExceptions.Contains(exType.TypeHandle),
                    "Found Handled Exception still not found in handler exceptions");
                IExceptionToMessageConverter converter = handledExceptions[exType.TypeHandle];
                // The converter casts to its own type parameter; the cast holds because ex's
                // runtime type is the found type or derives from it.
                return converter.GetExceptionErrorMessages(ex);
            }

            return null;
        }

        /// <summary>
        /// Builds the detail text. With an inner exception, it uses the inner exception's converted
        /// main message, and the raw inner message only when no converter matches. Because
        /// converters call back into this method, the chain is followed to any depth. Example: a
        /// SyncManagerException wrapping a DbException gets the localized DbException text as its
        /// detail.
        /// </summary>
        private static string GetMessageFromException(Exception ex)
        {
            string errorMessage = null;

            if (ex.InnerException != null)
            {
                var innerExceptionErrorMessage = GetExceptionErrorMessagesCore(ex.InnerException);
                if (innerExceptionErrorMessage.HasValue)
                {
                    errorMessage = innerExceptionErrorMessage.Value.Message;
                }
                else
                {
                    errorMessage = (ex.InnerException).Message;
                }
            }
            // Also covers no inner exception, or an inner converter that produced a null message:
            // the outer exception's own Message is used.
            return errorMessage ?? ex.Message;
        }

        private static string GetLocalizedErrorMessage(string stringId)
        {
            // A null id means no mapping was found; returning null lets callers chain a ??
            // fallback.
            if (stringId == null)
            {
                return null;
            }

            // Every message id in this class is read from the error-messages section; only the
            // entity labels come from the general section.
            var stringsStorage = LocalizedStringProviderFactory.Instance.GetStrings(LocalizedSection.LANDANORErrorMessages);
            return stringsStorage[stringId];
        }

        /// <summary>
        /// Non-generic view, so converters for different exception types can live in one keyed
        /// collection and be called with a plain Exception.
        /// </summary>
        private interface IExceptionToMessageConverter
        {
            RuntimeTypeHandle ExceptionType { get; }
            ExceptionMessages GetExceptionErrorMessages(Exception ex);
        }

        private class ExceptionToMessageConverter<T> : IExceptionToMessageConverter
            where T : Exception
        {
            /// <summary>
            /// The conversion supplied at registration; it receives the exception already cast to
            /// T.
            /// </summary>
            private Func<T, ExceptionMessages> action;

            public ExceptionToMessageConverter(Func<T, ExceptionMessages> action)
            {
                ErrorCheck.NotNull(action, "action");
                this.action = action;
            }

            /// <summary>
            /// The key under which this converter is stored and found; it identifies T exactly, not
            /// its base types.
            /// </summary>
            public RuntimeTypeHandle ExceptionType
            {
                get
                {
                    return typeof(T).TypeHandle;
                }
            }

            public ExceptionMessages GetExceptionErrorMessages(Exception ex)
            {
                // Callers must only pass exceptions of type T or a subtype; the lookup guarantees
                // this, and any other type would fail the cast.
                return this.action((T)ex);
            }
        }

        /// <summary>
        /// Keyed by exception type handle, so Contains and the indexer look up converters by type
        /// without scanning the list.
        /// </summary>
        private class ExceptionToMessageConverterCollection : KeyedCollection<RuntimeTypeHandle, IExceptionToMessageConverter>
        {
            /// <summary>
            /// The collection initializer binds to this overload, which restricts entries to
            /// converters whose type parameter is an Exception.
            /// </summary>
            public void Add<T>(ExceptionToMessageConverter<T> item)
                   where T : Exception
            {
                base.Add(item);
            }

            /// <summary>
            /// Derives each entry's key from the converter itself, so keys and converters cannot
            /// disagree.
            /// </summary>
            protected override RuntimeTypeHandle GetKeyForItem(IExceptionToMessageConverter item)
            {
                return item.ExceptionType;
            }
       }
    }

}
