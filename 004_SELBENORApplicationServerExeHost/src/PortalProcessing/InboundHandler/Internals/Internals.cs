namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler.Internals
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Calendar
    {

        private CalendarAppointment[] appointmentField;

        private CalendarTask[] taskField;

        [System.Xml.Serialization.XmlElementAttribute("appointment")]
        public CalendarAppointment[] appointment
        {
            get
            {
                return this.appointmentField;
            }
            set
            {
                this.appointmentField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("task")]
        public CalendarTask[] task
        {
            get
            {
                return this.taskField;
            }
            set
            {
                this.taskField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class CalendarAppointment
    {

        private reminder[] reminderField;

        private attendeeInfo[] attendeeField;

        private string operationField;

        private string idField;

        private string memberIdField;

        private string subjectField;

        private string descriptionField;

        private System.DateTime beginOnField;

        private System.DateTime endOnField;

        private bool isFullTimeField;

        private string locationField;

        private availability availabilityField;

        private protection protectionField;

        private appointmenttype typeField;

        public CalendarAppointment()
        {
            this.isFullTimeField = false;
            this.availabilityField = availability.Busy;
            this.protectionField = protection.Private;
            this.typeField = appointmenttype.Other;
        }

        [System.Xml.Serialization.XmlElementAttribute("reminder")]
        public reminder[] reminder
        {
            get
            {
                return this.reminderField;
            }
            set
            {
                this.reminderField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("attendee")]
        public attendeeInfo[] attendee
        {
            get
            {
                return this.attendeeField;
            }
            set
            {
                this.attendeeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string operation
        {
            get
            {
                return this.operationField;
            }
            set
            {
                this.operationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string memberId
        {
            get
            {
                return this.memberIdField;
            }
            set
            {
                this.memberIdField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string subject
        {
            get
            {
                return this.subjectField;
            }
            set
            {
                this.subjectField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime beginOn
        {
            get
            {
                return this.beginOnField;
            }
            set
            {
                this.beginOnField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime endOn
        {
            get
            {
                return this.endOnField;
            }
            set
            {
                this.endOnField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool isFullTime
        {
            get
            {
                return this.isFullTimeField;
            }
            set
            {
                this.isFullTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string location
        {
            get
            {
                return this.locationField;
            }
            set
            {
                this.locationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(availability.Busy)]
        public availability availability
        {
            get
            {
                return this.availabilityField;
            }
            set
            {
                this.availabilityField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(protection.Private)]
        public protection protection
        {
            get
            {
                return this.protectionField;
            }
            set
            {
                this.protectionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(appointmenttype.Other)]
        public appointmenttype type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class reminder
    {
        private string operationField;

        private string idField;

        private remindertype typeField;

        private timerange spanTypeField;

        private int spanValueField;

        private System.DateTime calculatedDateField;

        private bool calculatedDateFieldSpecified;

        public reminder()
        {
            this.typeField = remindertype.Popup;
            this.spanTypeField = timerange.Hours;
            this.spanValueField = 1;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string operation
        {
            get
            {
                return this.operationField;
            }
            set
            {
                this.operationField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(remindertype.Popup)]
        public remindertype type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(timerange.Hours)]
        public timerange spanType
        {
            get
            {
                return this.spanTypeField;
            }
            set
            {
                this.spanTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(1)]
        public int spanValue
        {
            get
            {
                return this.spanValueField;
            }
            set
            {
                this.spanValueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime calculatedDate
        {
            get
            {
                return this.calculatedDateField;
            }
            set
            {
                this.calculatedDateField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool calculatedDateSpecified
        {
            get
            {
                return this.calculatedDateFieldSpecified;
            }
            set
            {
                this.calculatedDateFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class attendeeInfo
    {

        private string idField;

        private string nameField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }
}
