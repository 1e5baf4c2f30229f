#pragma warning disable 1591

namespace CameraCommand {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="ICDNAV001-CameraCommand")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="ICDNAV001-CameraCommand", IsNullable=false)]
    public class CameraCommand {
        
        private SenderType senderField;
        
        private System.DateTime msgTimeStampField;
        
        private string msgIdField;
        
        private string cameraIdField;

        private string externalCameraIdField;

        private CameraCommandTypeList commandTypeField;

        /// <remarks/>
        public CameraCommand() 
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
        public string CameraId {
            get { return this.cameraIdField; }
            set { this.cameraIdField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ExternalCameraId {
            get { return this.externalCameraIdField; }
            set { this.externalCameraIdField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public CameraCommandTypeList CommandType {
            get { return this.commandTypeField; }
            set { this.commandTypeField = value; }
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
