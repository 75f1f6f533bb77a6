#region Using Directives

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

// ReSharper disable InconsistentNaming

#pragma warning disable 1591

#endregion Using Directives

namespace Tellerix.Localization
{
    #region Public Types

    [Serializable]
    [XmlRoot("result", Namespace = "", IsNullable = false)]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    public class ResultType
    {
        #region Instance Fields

        [XmlElement("section")] public SectionType[] section;

        #endregion Instance Fields
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    public class SectionType
    {
        #region Instance Fields

        [XmlElement("param")] public ParamType[] param;
        [XmlAttribute] public string name;

        #endregion Instance Fields
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    public class ParamType
    {
        #region Instance Fields

        [XmlAttribute] public string name;
        [XmlText] public string Value;

        #endregion Instance Fields
    }
}

#pragma warning restore 1591

// ReSharper restore InconsistentNaming
#endregion Public Types
