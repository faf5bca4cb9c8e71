namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [Serializable()]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [GeneratedCode("xsd", "4.0.30319.1")]
    public partial class CalendarTask {
        
        private reminder[] reminderField;
        
        private string operationField;
        
        private string idField;
        
        private string memberIdField;
        
        private string subjectField;
        
        private string descriptionField;
        
        private System.DateTime beginOnField;
        
        private bool beginOnFieldSpecified;
        
        private System.DateTime endOnField;
        
        private bool endOnFieldSpecified;
        
        private taskstatus statusField;
        
        private priority priorityField;
        
        /// <remarks/>
        public CalendarTask() {
            this.statusField = taskstatus.New;
            this.priorityField = priority.Normal;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("reminder")]
        public reminder[] reminder {
            get {
                return this.reminderField;
            }
            set {
                this.reminderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string operation {
            get {
                return this.operationField;
            }
            set {
                this.operationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string memberId {
            get {
                return this.memberIdField;
            }
            set {
                this.memberIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string subject {
            get {
                return this.subjectField;
            }
            set {
                this.subjectField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime beginOn {
            get {
                return this.beginOnField;
            }
            set {
                this.beginOnField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool beginOnSpecified {
            get {
                return this.beginOnFieldSpecified;
            }
            set {
                this.beginOnFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime endOn {
            get {
                return this.endOnField;
            }
            set {
                this.endOnField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool endOnSpecified {
            get {
                return this.endOnFieldSpecified;
            }
            set {
                this.endOnFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(taskstatus.New)]
        public taskstatus status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(priority.Normal)]
        public priority priority {
            get {
                return this.priorityField;
            }
            set {
                this.priorityField = value;
            }
        }
    }
}
