namespace MegatuneII.dk.belterio.www {
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Web-reference proxy of the Pocket VMS web service; the endpoint is the application setting
    /// MegatuneII_dk_belterio_www_WebServiceVMS in the program's .config.
    /// </summary>
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [WebServiceBinding(Name="WebServiceVMSSoap", Namespace="http://tempuri.org/")]
    public partial class WebServiceVMS : SoapHttpClientProtocol {
        
        public WebServiceVMS() {
            this.Url = global::MegatuneII.Properties.Settings.Default.MegatuneII_dk_belterio_www_WebServiceVMS;
        }
        
        [SoapDocumentMethod("http://tempuri.org/SetData", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public void SetData(string data) {
            this.Invoke("SetData", new object[] { data });
        }
    }
}
