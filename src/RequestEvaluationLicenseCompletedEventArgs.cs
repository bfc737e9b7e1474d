using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class RequestEvaluationLicenseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    private object[] results;

    internal RequestEvaluationLicenseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }

    /// <remarks/>
    public ApplicationResult Result {
        get {
            this.RaiseExceptionIfNecessary();
            return ((ApplicationResult)(this.results[0]));
        }
    }
}
