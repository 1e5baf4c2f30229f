namespace CameraReport {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-CommonTypes")]
    public enum CameraMoveTypeList {
        
        Track,
        
        Manual,
        
        Override,
        
        Home,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="ICDNAV001-CameraReport")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="ICDNAV001-CameraReport", IsNullable=false)]
    public class CameraReport {
        
        private CameraType[] cameraField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Camera")]
        public CameraType[] Camera {
            get { return this.cameraField; }
            set { this.cameraField = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-CameraReport")]
    public class CameraType {
        
        private string alarmKeyField;
        
        private string externalCameraIdField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AlarmKey {
            get { return this.alarmKeyField; }
            set { this.alarmKeyField = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ExternalCameraId {
            get { return this.externalCameraIdField; }
            set { this.externalCameraIdField = value; }
        }
    }
}
