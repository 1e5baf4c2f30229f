#pragma warning disable 1591

namespace RequestStatusCommand {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="ICDNAV001-RequestStatusCommand")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="ICDNAV001-RequestStatusCommand", IsNullable=false)]
    public class RequestStatusCommand {
        
        private System.DateTime msgTimeStampField;
        
        private string msgIdField;
        
        private string typeField;
        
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
        public string Type {
            get { return this.typeField; }
            set { this.typeField = value; }
        }
    }
}

#pragma warning restore 1591
