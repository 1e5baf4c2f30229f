namespace AlarmReport {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-CommonTypes")]
    public enum AlarmSeverityTypeList {
        
        Threat,
        
        Warning,
        
        Friend,
        
        Unknown,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-CommonTypes")]
    public enum AlarmStateTypeList {
        
        AlarmOn,
        
        AlarmOff,
        
        Dismissed,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-CommonTypes")]
    public enum AlarmCategoryList {
        
        Rule,
        
        System,
        
        Health,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-CommonTypes")]
    public enum RuleSubTypeList {
        
        Person,
        
        Stopped,
        
        Slow,
        
        Debris,
        
        Reversing,
        
        Queue,
        
        ERA,
        
        Enforcement,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="ICDNAV001-AlarmReport")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="ICDNAV001-AlarmReport", IsNullable=false)]
    public class AlarmReport {
        
        private AlarmType[] alarmField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Alarm")]
        public AlarmType[] Alarm {
            get { return this.alarmField; }
            set { this.alarmField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-AlarmReport")]
    public class AlarmType {
        
        private string alarmKeyField;
        
        private AlarmCategoryList categoryField;
        
        private AlarmStateTypeList stateField;
        
        private bool acknowledgedField;
        
        private object payloadField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AlarmKey {
            get { return this.alarmKeyField; }
            set { this.alarmKeyField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public AlarmCategoryList Category {
            get { return this.categoryField; }
            set { this.categoryField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public AlarmStateTypeList State {
            get { return this.stateField; }
            set { this.stateField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Acknowledged {
            get { return this.acknowledgedField; }
            set { this.acknowledgedField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("HighwaysAlarmSourcePayload", typeof(HighwaysAlarmSourcePayload))]
        public object Payload {
            get { return this.payloadField; }
            set { this.payloadField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-AlarmReport")]
    public class HighwaysAlarmSourcePayload {
    }
}
