namespace CommandReport {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="ICDNAV001-CommonTypes")]
    public enum CommandStatusList {
        
        Success,
        
        Failure,
    }
}
