#pragma warning disable 1591

namespace AcknowledgeAlarmCommand {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="ICDNAV001-AcknowledgeAlarmCommand")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="ICDNAV001-AcknowledgeAlarmCommand", IsNullable=false)]
    public class AcknowledgeAlarmCommand {
        
        private SenderType senderField;
        
        private System.DateTime msgTimeStampField;
        
        private string msgIdField;
        
        private string alarmIdField;
        
        private string userNameField;

        private string notesField;

        /// <remarks/>
        public AcknowledgeAlarmCommand() 
        {            
        }

        /// <remarks/>
        public SenderType Sender
        {
            get { return this.senderField; }
            set { this.senderField = value; }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime MsgTimeStamp {
            get { return this.msgTimeStampField; }
            set { this.msgTimeStampField = value; }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string MsgId {
            get { return this.msgIdField; }
            set { this.msgIdField = value; }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string AlarmId {
            get { return this.alarmIdField; }
            set { this.alarmIdField = value; }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UserName {
            get { return this.userNameField; }
            set { this.userNameField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Notes {
            get { return this.notesField; }
            set { this.notesField = value; }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-CommonTypes")]
    public class SenderType {
        
        private string senderIdField;
        
        private string networkAddressField;
        
        private string networkPortField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SenderId {
            get { return this.senderIdField; }
            set { this.senderIdField = value; }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NetworkAddress {
            get { return this.networkAddressField; }
            set { this.networkAddressField = value; }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
        public string NetworkPort {
            get { return this.networkPortField; }
            set { this.networkPortField = value; }
        }

        /// <remarks/>
        public SenderType()
        {
        }
    }
}

#pragma warning restore 1591
