namespace Tellerix.Addin
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Office.Core;

    /// <summary>
    /// A control of the add-in's command bar: what it shows, when it is enabled and what a click does.
    /// </summary>
    public interface IControlWrapper
    {
        CommandBarControl CommandBarControl { get; set; }

        string Name { get; }

        string TipText { get; }

        string Tag { get; }

        MsoControlType Type { get; }

        MsoButtonStyle Style { get; }

        DateTime LastTimeExecuted { get; }

        IList<IControlWrapper> Children { get; }

        void RefreshConfiguration();

        bool RefreshEnabled();

        void Execute();
    }
}
