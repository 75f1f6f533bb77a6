/*
 * Carries the LinkInfo of a clicked record link to event handlers, checked for null once in the
 * constructor and exposed read-only.
 */
using System;
using Tellerix.Util.Common;

namespace Tellerix.Application
{
    public class RecordLinkClickedEventArgs : EventArgs
    {
        private readonly LinkInfo linkInfo;

        public RecordLinkClickedEventArgs(LinkInfo linkInfo)
        {
            ErrorCheck.NotNull(linkInfo, "linkInfo");
            this.linkInfo = linkInfo;
        }

        public LinkInfo LinkInfo
        {
            get { return linkInfo; }
        }
    }
}
