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
}
