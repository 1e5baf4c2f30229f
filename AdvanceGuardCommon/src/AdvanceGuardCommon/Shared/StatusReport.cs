namespace StatusReport {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-CommonTypes")]
    public enum AreaEnabledStatus {
        
        Enabled,
        
        Disabled,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-CommonTypes")]
    public enum AreaTypeList {
        
        General,
        
        Detection,
        
        Exclusion,
        
        Camera,
        
        Alarm,
        
        StaticTargetDetection,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-CommonTypes")]
    public enum HealthStatusTypeList {
        
        Unknown,
        
        Healthy,
        
        Warning,
        
        Unhealthy,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-CommonTypes")]
    public enum HealthInfoTypeList {
        
        Temperature,
        
        PacketRate,
        
        Rotation,
        
        RxPacketRate,
        
        MotorCurrent,
        
        EncoderErrors,
        
        ClutterFloor,
        
        Unknown,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-CommonTypes")]
    public enum ConnectionStatusTypeList {
        
        Offline,
        
        Warning,
        
        Online,
    }
}
