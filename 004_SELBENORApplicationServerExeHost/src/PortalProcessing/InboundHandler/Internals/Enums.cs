using System;
using System.CodeDom.Compiler;


namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals
{
    /// <remarks/>
    [Serializable()]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public enum taskstatus {
        
        /// <remarks/>
        New,
        
        /// <remarks/>
        InProgress,
        
        /// <remarks/>
        Done,
        
        /// <remarks/>
        WaitsForSomebody,
        
        /// <remarks/>
        Deferred,
    }

    /// <remarks/>
    [Serializable()]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public enum priority {
        
        /// <remarks/>
        Low,
        
        /// <remarks/>
        Normal,
        
        /// <remarks/>
        High,
    }

    /// <remarks/>
    [Serializable()]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public enum remindertype
    {
        /// <remarks/>
        Popup,
    }

    /// <remarks/>
    [Serializable()]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public enum timerange
    {
        /// <remarks/>
        Fixed,

        /// <remarks/>
        Minutes,

        /// <remarks/>
        Hours,

        /// <remarks/>
        Days,

        /// <remarks/>
        Weeks,
    }

    /// <remarks/>
    [Serializable()]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public enum appointmenttype
    {

        /// <remarks/>
        Other,

        /// <remarks/>
        Request,

        /// <remarks/>
        Suggestion,

        /// <remarks/>
        Deadline,

        /// <remarks/>
        Birthday,
    }

    /// <remarks/>
    [Serializable()]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public enum availability
    {

        /// <remarks/>
        Available,

        /// <remarks/>
        Busy,
    }

    /// <remarks/>
    [Serializable()]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public enum protection
    {

        /// <remarks/>
        Private,

        /// <remarks/>
        Public,

        /// <remarks/>
        Client,

        /// <remarks/>
        Organization,
    }
}
