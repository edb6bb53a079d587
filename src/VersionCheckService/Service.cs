/*
 * Client proxy for a SOAP web service with a single operation, CheckVersion, which sends a version
 * string and returns the string the service replies with.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace eBayDesktopAuction.VersionCheckService {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ServiceSoap", Namespace="http://tempuri.org/")]
    public class Service : System.Web.Services.Protocols.SoapHttpClientProtocol {
        public Service() {
            // The constructor fixes the endpoint; callers can set Url again before calling.
            this.Url = "http://updates.example/VersionChecker/service.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CheckVersion", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CheckVersion(string yourVersion) {
            // Invoke sends the wrapped literal request synchronously and blocks; the first result
            // element is cast to string.
            object[] results = this.Invoke("CheckVersion", new object[] {
                        yourVersion});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts the same call asynchronously; the callback or caller passes the returned
        /// IAsyncResult to EndCheckVersion.
        /// </summary>
        public System.IAsyncResult BeginCheckVersion(string yourVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CheckVersion", new object[] {
                        yourVersion}, callback, asyncState);
        }
        
        /// <summary>
        /// EndInvoke waits for the asynchronous call and rethrows its failure, and the reply is
        /// cast as in CheckVersion.
        /// </summary>
        public string EndCheckVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
