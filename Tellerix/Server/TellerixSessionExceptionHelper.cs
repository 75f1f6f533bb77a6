/*
 * Turns exceptions from SOAP calls into the Tellerix exception types. HandleException lets
 * non-continuable errors pass. For a SoapException it asks GetExceptionFromServerFault to parse
 * the fault detail XML into a fault type, exception code, message, row and column, then picks a
 * typed exception from the fault type. Any other exception is wrapped in a
 * TellerixSessionException after SanitizeErrorMessage removes the token that follows "session
 * key:". SanitizedSoapException re-creates a SoapException with that sanitized message while
 * keeping the original stack trace.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Web.Services.Protocols;
using System.Xml;

using Tellerix.Server.Partner;

using ErrorCheck = Tellerix.Util.Common.ErrorCheck;
using ExceptionAnalyzer = Tellerix.Util.Common.ExceptionAnalyzer;

namespace Tellerix.Server
{
    internal static class TellerixSessionExceptionHelper
    {
        #region extracting exceptions from transport

        /// <summary>
        /// Matches "session key:", the next non-space token, and optionally one more word, which is
        /// captured as remainder. For example, "Invalid session key: ABC123 expired" becomes
        /// "Invalid session key. expired", and "bad session key: XYZ" becomes "bad session key.".
        /// </summary>
        private static Regex sessionIdRegex = new Regex(@"session key:\s*\S+(?<remainder>\s+\S+)?");

        /// <summary>
        /// Carries the original fault's code, actor and detail, but with a sanitized message.
        /// </summary>
        [Serializable()]
        internal class SanitizedSoapException : SoapException
        {
            private string stackTrace;
            private string message;

            public SanitizedSoapException(SoapException se) : base(TellerixSessionExceptionHelper.SanitizeErrorMessage(se.Message), se.Code, se.Actor, se.Detail)
            {
                // Stores the original exception's trace, so the override below reports where the
                // fault was first thrown, not where this wrapper was created.
                this.stackTrace = se.StackTrace;
                this.message = TellerixSessionExceptionHelper.SanitizeErrorMessage(se.Message);
            }

            protected SanitizedSoapException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            public override string StackTrace
            {
                get
                {
                    return this.stackTrace;
                }
            }

            public override string Message
            {
                get
                {
                    return this.message;
                }
            }
        }

        /// <summary>
        /// Always throws, except for non-continuable errors and for exceptions that are already
        /// TellerixSessionException; both of those return without throwing. SOAP faults become typed
        /// server exceptions. Anything else is wrapped with a sanitized message.
        /// </summary>
        public static void HandleException(Exception ex)
        {
            ErrorCheck.NotNull(ex, "ex");

            if (ExceptionAnalyzer.IsNonContinuableError(ex))
            {
                return;
            }

            var soapException = ex as SoapException;
            if (soapException != null)
            {
                // Returns null when the detail has no usable first child, and the fallback below
                // handles that case.
                Exception serverException = GetExceptionFromServerFault(soapException.Detail, ex);

                if (serverException == null)
                {
                    // This fallback keeps the SoapException's own message.
                    serverException = new TellerixServerException(ex.Message, ex);
                }
                
                throw serverException;
            }

            if (!(ex is TellerixSessionException))
            {
                var errorMsg = ex.Message;
                errorMsg = TellerixSessionExceptionHelper.SanitizeErrorMessage(errorMsg);
                throw new TellerixSessionException(errorMsg, ex);
            }
        }

        /// <summary>
        /// A null message is returned as null. Every match in the message is replaced.
        /// </summary>
        internal static string SanitizeErrorMessage(String errorMsg)
        {
            string sanitizedMsg = errorMsg;
            if (errorMsg != null)
            {
                sanitizedMsg = sessionIdRegex.Replace(errorMsg, "session key.${remainder}");
            }
            return sanitizedMsg;
        }

        /// <summary>
        /// Returns null when the detail is null, has no first child, or that child has an empty
        /// name.
        /// </summary>
        internal static Exception GetExceptionFromServerFault(XmlNode detailNode, Exception innerException)
        {
            if (detailNode != null && detailNode.FirstChild != null && !string.IsNullOrEmpty(detailNode.FirstChild.Name))
            {
                var xmlDocument = new XmlDocument();
                // Reloads the detail into a separate document so the XPath queries below can run
                // against it with their own namespace manager.
                xmlDocument.LoadXml(detailNode.OuterXml);

                var nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
                // A plain substring test on the detail's XML decides which URI the "sf" prefix
                // maps to. Partner is the default when the enterprise URI does not appear
                // anywhere.
                if (detailNode.OuterXml.Contains("urn:fault.enterprise.soap.sforce.com"))
                {
                    nsmgr.AddNamespace("sf", "urn:fault.enterprise.soap.sforce.com");
                }
                else
                {
                    nsmgr.AddNamespace("sf", "urn:fault.partner.soap.sforce.com");
                }

                string faultType = ExtractFaultType(xmlDocument, nsmgr);
                ExceptionCode exceptionCode = ExtractExceptionCode(xmlDocument, nsmgr);
                // Falls back to the inner exception's message, or to an empty string when there is
                // no inner exception.
                string message = ExtractErrorMessage(xmlDocument, nsmgr) ?? (innerException != null ? innerException.Message : String.Empty);
                // Row and column are -1 when the element is missing or not a valid integer.
                int row = ExtractIntParam(xmlDocument, nsmgr, "//sf:row");
                int column = ExtractIntParam(xmlDocument, nsmgr, "//sf:column");

                // The comparison is case-insensitive, but it matches the literal "sf:" prefix text
                // taken from xsi:type or from the element name. A fault that uses another prefix,
                // or an empty fault type, falls to the default branch.
                switch (faultType.ToUpperInvariant())
                {
                    case "SF:LOGINFAULT":
                        return new TellerixServerLogOnException(message, innerException, exceptionCode);
                    case "SF:UNEXPECTEDERRORFAULT":
                        // Only an invalid-session fault gets a sanitized message. When the inner
                        // exception is a SoapException, it is also replaced by a
                        // SanitizedSoapException so the token is not exposed through
                        // InnerException.
                        if (exceptionCode == ExceptionCode.INVALID_SESSION_ID)
                        {
                            message = TellerixSessionExceptionHelper.SanitizeErrorMessage(message);

                            var soapEx = innerException as SoapException;
                            if (soapEx != null)
                            {
                                Exception sanitizedEx = new SanitizedSoapException(soapEx);
                                return new TellerixServerUnexpectedErrorException(message, sanitizedEx, exceptionCode);
                            }
                        }
                        // Other unexpected-error codes, and an invalid-session fault whose inner
                        // exception is not a SoapException, arrive here.
                        return new TellerixServerUnexpectedErrorException(message, innerException, exceptionCode);
                    case "SF:INVALIDNEWPASSWORDFAULT":
                        return new TellerixServerInvalidNewPasswordException(message, innerException, exceptionCode);
                    case "SF:INVALIDQUERYLOCATORFAULT":
                        return new TellerixServerInvalidQueryLocatorException(message, innerException, exceptionCode);
                    case "SF:APIQUERYFAULT":
                        // Query, field, sObject and malformed-query or search faults also carry
                        // row and column.
                        return new TellerixServerApiQueryException(message, innerException, exceptionCode, row, column);
                    case "SF:INVALIDFIELDFAULT":
                        return new TellerixServerInvalidFieldException(message, innerException, exceptionCode, row, column);
                    case "SF:INVALIDIDFAULT":
                        return new TellerixServerInvalidIdException(message, innerException, exceptionCode);
                    case "SF:INVALIDSOBJECTFAULT":
                        return new TellerixServerInvalidSObjectException(message, innerException, exceptionCode, row, column);
                    case "SF:MALFORMEDQUERYFAULT":
                        return new TellerixServerMalformedQueryException(message, innerException, exceptionCode, row, column);
                    case "SF:MALFORMEDSEARCHFAULT":
                        return new TellerixServerMalformedSearchException(message, innerException, exceptionCode, row, column);
                    default:
                        return new TellerixServerException(message, innerException, exceptionCode);
                        //break omitted intentionally, otherwise unreachable code error
                }
            }
            return null;
        }

        private static ExceptionCode ExtractExceptionCode(XmlDocument document, XmlNamespaceManager nameSpaceManager)
        {
            // Stays UNKNOWN_EXCEPTION when the element is missing or its text is not an exact,
            // case-sensitive member name of ExceptionCode.
            ExceptionCode exceptionCode = ExceptionCode.UNKNOWN_EXCEPTION;
            XmlNode exceptionCodeNode = document.DocumentElement.SelectSingleNode("//sf:exceptionCode", nameSpaceManager);
            if (exceptionCodeNode != null)
            {
                var exceptionCodeString = exceptionCodeNode.InnerXml;
                if (Enum.IsDefined(typeof (ExceptionCode), exceptionCodeString))
                {
                    exceptionCode = (ExceptionCode)Enum.Parse(typeof (ExceptionCode), exceptionCodeString);
                }
            }
            return exceptionCode;
        }

        private static string ExtractFaultType(XmlDocument document, XmlNamespaceManager nameSpaceManager)
        {
            string faultType = null;
            // Reads the xsi:type attribute of the sf:fault element. When that attribute is absent,
            // it uses the qualified name of the root's first child.
            XmlNode faultNode = document.DocumentElement.SelectSingleNode("//sf:fault", nameSpaceManager);
            if (faultNode != null)
            {
                XmlAttribute xsiType = faultNode.Attributes["xsi:type"];
                if (xsiType != null)
                {
                    faultType = xsiType.Value;
                }
            }

            if (faultType == null)
            {
                if (document.DocumentElement.FirstChild != null)
                {
                    faultType = document.DocumentElement.FirstChild.Name;
                }
            }
            // Returns an empty string instead of null so the caller's ToUpperInvariant does not
            // need a null check.
            return faultType ?? String.Empty;
        }

        private static Int32 ExtractIntParam(XmlDocument document, XmlNamespaceManager nameSpaceManager, String paramXPath)
        {
            XmlNode node = document.DocumentElement.SelectSingleNode(paramXPath, nameSpaceManager);
            if (node != null)
            {
                String intStr = node.InnerXml;
                try
                {
                    // For example, "12" parses to 12. Text such as "abc" throws FormatException,
                    // which is swallowed so the method returns -1.
                    return int.Parse(intStr, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                }
            }
            return -1;
        }

        private static string ExtractErrorMessage(XmlDocument document, XmlNamespaceManager nameSpaceManager)
        {
            XmlNode exceptionMessageNode = document.DocumentElement.SelectSingleNode("//sf:exceptionMessage", nameSpaceManager);
            if (exceptionMessageNode != null)
            {
                // InnerXml keeps markup and escaping, e.g. "<" arrives as "&lt;".
                return exceptionMessageNode.InnerXml;
            }
            // A null result lets the caller's ?? fall back to the inner exception's message.
            return null;
        }

        #endregion
    }
}
