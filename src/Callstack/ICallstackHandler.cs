namespace NCollector.Callstack {
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.garsalix-software.com.services", ConfigurationName="Callstack.ICallstackHandler")]
    public interface ICallstackHandler {

        [System.ServiceModel.OperationContractAttribute(Action="http://www.garsalix-software.com.services/ICallstackHandler/ReportCallstack", ReplyAction="http://www.garsalix-software.com.services/ICallstackHandler/ReportCallstackRespon" +
            "se")]
        [System.ServiceModel.FaultContractAttribute(typeof(FaultBase), Action="http://www.garsalix-software.com.services/FaultBase", Name="FaultBase", Namespace="http://schemas.datacontract.org/2004/07/Garsalix.WebSite.Services")]
        void ReportCallstack(string productIdentifier, string callstack);
    }
}
