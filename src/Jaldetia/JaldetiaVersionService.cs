#pragma warning disable 1591

namespace Jaldetia {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="JaldetiaVersionServiceSoap", Namespace="http://vendor-service.example/JaldetiaSupportService")]
    public class JaldetiaVersionService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback RequestEvaluationLicenseOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCurrentVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpgradeAvailableOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetReleaseOperationCompleted;
        
        private System.Threading.SendOrPostCallback SmartGetReleaseOperationCompleted;
        
        private System.Threading.SendOrPostCallback ValidateLicenseOperationCompleted;
        
        private System.Threading.SendOrPostCallback SmartLicenseValidateOperationCompleted;
        
        private System.Threading.SendOrPostCallback PingJaldetiaOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReportExceptionOperationCompleted;
        
        /// <remarks/>
        public JaldetiaVersionService() {
            string urlSetting = System.Configuration.ConfigurationManager.AppSettings["JaldetiaVersionServiceURL"];
            if ((urlSetting != null)) {
                this.Url = urlSetting;
            }
            else {
                this.Url = "http://vendor-service.example/Support/WS/JaldetiaVersionService.asmx";
            }
        }
        
        /// <remarks/>
        public event RequestEvaluationLicenseCompletedEventHandler RequestEvaluationLicenseCompleted;
        
        /// <remarks/>
        public event GetCurrentVersionCompletedEventHandler GetCurrentVersionCompleted;
        
        /// <remarks/>
        public event UpgradeAvailableCompletedEventHandler UpgradeAvailableCompleted;
        
        /// <remarks/>
        public event GetReleaseCompletedEventHandler GetReleaseCompleted;
        
        /// <remarks/>
        public event SmartGetReleaseCompletedEventHandler SmartGetReleaseCompleted;
        
        /// <remarks/>
        public event ValidateLicenseCompletedEventHandler ValidateLicenseCompleted;
        
        /// <remarks/>
        public event SmartLicenseValidateCompletedEventHandler SmartLicenseValidateCompleted;
        
        /// <remarks/>
        public event PingJaldetiaCompletedEventHandler PingJaldetiaCompleted;
        
        /// <remarks/>
        public event ReportExceptionCompletedEventHandler ReportExceptionCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor-service.example/JaldetiaSupportService/RequestEvaluationLicense", RequestNamespace="http://vendor-service.example/JaldetiaSupportService", ResponseNamespace="http://vendor-service.example/JaldetiaSupportService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ApplicationResult RequestEvaluationLicense(string instance, string hash, string requestData) {
            object[] results = this.Invoke("RequestEvaluationLicense", new object[] {
                        instance,
                        hash,
                        requestData});
            return ((ApplicationResult)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRequestEvaluationLicense(string instance, string hash, string requestData, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RequestEvaluationLicense", new object[] {
                        instance,
                        hash,
                        requestData}, callback, asyncState);
        }
        
        /// <remarks/>
        public ApplicationResult EndRequestEvaluationLicense(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ApplicationResult)(results[0]));
        }
        
        /// <remarks/>
        public void RequestEvaluationLicenseAsync(string instance, string hash, string requestData) {
            this.RequestEvaluationLicenseAsync(instance, hash, requestData, null);
        }
        
        /// <remarks/>
        public void RequestEvaluationLicenseAsync(string instance, string hash, string requestData, object userState) {
            if ((this.RequestEvaluationLicenseOperationCompleted == null)) {
                this.RequestEvaluationLicenseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestEvaluationLicenseOperationCompleted);
            }
            this.InvokeAsync("RequestEvaluationLicense", new object[] {
                        instance,
                        hash,
                        requestData}, this.RequestEvaluationLicenseOperationCompleted, userState);
        }
        
        private void OnRequestEvaluationLicenseOperationCompleted(object arg) {
            if ((this.RequestEvaluationLicenseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestEvaluationLicenseCompleted(this, new RequestEvaluationLicenseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor-service.example/JaldetiaSupportService/GetCurrentVersion", RequestNamespace="http://vendor-service.example/JaldetiaSupportService", ResponseNamespace="http://vendor-service.example/JaldetiaSupportService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public decimal GetCurrentVersion(string moduleCode, string databaseTypeCode) {
            object[] results = this.Invoke("GetCurrentVersion", new object[] {
                        moduleCode,
                        databaseTypeCode});
            return ((decimal)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetCurrentVersion(string moduleCode, string databaseTypeCode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetCurrentVersion", new object[] {
                        moduleCode,
                        databaseTypeCode}, callback, asyncState);
        }
        
        /// <remarks/>
        public decimal EndGetCurrentVersion(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((decimal)(results[0]));
        }
        
        /// <remarks/>
        public void GetCurrentVersionAsync(string moduleCode, string databaseTypeCode) {
            this.GetCurrentVersionAsync(moduleCode, databaseTypeCode, null);
        }
        
        /// <remarks/>
        public void GetCurrentVersionAsync(string moduleCode, string databaseTypeCode, object userState) {
            if ((this.GetCurrentVersionOperationCompleted == null)) {
                this.GetCurrentVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCurrentVersionOperationCompleted);
            }
            this.InvokeAsync("GetCurrentVersion", new object[] {
                        moduleCode,
                        databaseTypeCode}, this.GetCurrentVersionOperationCompleted, userState);
        }
        
        private void OnGetCurrentVersionOperationCompleted(object arg) {
            if ((this.GetCurrentVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCurrentVersionCompleted(this, new GetCurrentVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor-service.example/JaldetiaSupportService/UpgradeAvailable", RequestNamespace="http://vendor-service.example/JaldetiaSupportService", ResponseNamespace="http://vendor-service.example/JaldetiaSupportService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool UpgradeAvailable(string[] moduleCodes, decimal[] moduleVersions, string databaseTypeCode, decimal currentDatabaseVersion, string instance, string hash) {
            object[] results = this.Invoke("UpgradeAvailable", new object[] {
                        moduleCodes,
                        moduleVersions,
                        databaseTypeCode,
                        currentDatabaseVersion,
                        instance,
                        hash});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUpgradeAvailable(string[] moduleCodes, decimal[] moduleVersions, string databaseTypeCode, decimal currentDatabaseVersion, string instance, string hash, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpgradeAvailable", new object[] {
                        moduleCodes,
                        moduleVersions,
                        databaseTypeCode,
                        currentDatabaseVersion,
                        instance,
                        hash}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndUpgradeAvailable(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void UpgradeAvailableAsync(string[] moduleCodes, decimal[] moduleVersions, string databaseTypeCode, decimal currentDatabaseVersion, string instance, string hash) {
            this.UpgradeAvailableAsync(moduleCodes, moduleVersions, databaseTypeCode, currentDatabaseVersion, instance, hash, null);
        }
        
        /// <remarks/>
        public void UpgradeAvailableAsync(string[] moduleCodes, decimal[] moduleVersions, string databaseTypeCode, decimal currentDatabaseVersion, string instance, string hash, object userState) {
            if ((this.UpgradeAvailableOperationCompleted == null)) {
                this.UpgradeAvailableOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpgradeAvailableOperationCompleted);
            }
            this.InvokeAsync("UpgradeAvailable", new object[] {
                        moduleCodes,
                        moduleVersions,
                        databaseTypeCode,
                        currentDatabaseVersion,
                        instance,
                        hash}, this.UpgradeAvailableOperationCompleted, userState);
        }
        
        private void OnUpgradeAvailableOperationCompleted(object arg) {
            if ((this.UpgradeAvailableCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpgradeAvailableCompleted(this, new UpgradeAvailableCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor-service.example/JaldetiaSupportService/GetRelease", RequestNamespace="http://vendor-service.example/JaldetiaSupportService", ResponseNamespace="http://vendor-service.example/JaldetiaSupportService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TdsRelease GetRelease(string[] moduleCodes, decimal[] moduleVersions, string databaseTypeCode, decimal currentDatabaseVersion, string licenseKey, string hash) {
            object[] results = this.Invoke("GetRelease", new object[] {
                        moduleCodes,
                        moduleVersions,
                        databaseTypeCode,
                        currentDatabaseVersion,
                        licenseKey,
                        hash});
            return ((TdsRelease)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetRelease(string[] moduleCodes, decimal[] moduleVersions, string databaseTypeCode, decimal currentDatabaseVersion, string licenseKey, string hash, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetRelease", new object[] {
                        moduleCodes,
                        moduleVersions,
                        databaseTypeCode,
                        currentDatabaseVersion,
                        licenseKey,
                        hash}, callback, asyncState);
        }
        
        /// <remarks/>
        public TdsRelease EndGetRelease(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((TdsRelease)(results[0]));
        }
        
        /// <remarks/>
        public void GetReleaseAsync(string[] moduleCodes, decimal[] moduleVersions, string databaseTypeCode, decimal currentDatabaseVersion, string licenseKey, string hash) {
            this.GetReleaseAsync(moduleCodes, moduleVersions, databaseTypeCode, currentDatabaseVersion, licenseKey, hash, null);
        }
        
        /// <remarks/>
        public void GetReleaseAsync(string[] moduleCodes, decimal[] moduleVersions, string databaseTypeCode, decimal currentDatabaseVersion, string licenseKey, string hash, object userState) {
            if ((this.GetReleaseOperationCompleted == null)) {
                this.GetReleaseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetReleaseOperationCompleted);
            }
            this.InvokeAsync("GetRelease", new object[] {
                        moduleCodes,
                        moduleVersions,
                        databaseTypeCode,
                        currentDatabaseVersion,
                        licenseKey,
                        hash}, this.GetReleaseOperationCompleted, userState);
        }
        
        private void OnGetReleaseOperationCompleted(object arg) {
            if ((this.GetReleaseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetReleaseCompleted(this, new GetReleaseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor-service.example/JaldetiaSupportService/SmartGetRelease", RequestNamespace="http://vendor-service.example/JaldetiaSupportService", ResponseNamespace="http://vendor-service.example/JaldetiaSupportService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ReturnObject SmartGetRelease(string[] moduleCodes, decimal[] moduleVersions, string databaseTypeCode, decimal currentDatabaseVersion, string licenseKey, string hash) {
            object[] results = this.Invoke("SmartGetRelease", new object[] {
                        moduleCodes,
                        moduleVersions,
                        databaseTypeCode,
                        currentDatabaseVersion,
                        licenseKey,
                        hash});
            return ((ReturnObject)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSmartGetRelease(string[] moduleCodes, decimal[] moduleVersions, string databaseTypeCode, decimal currentDatabaseVersion, string licenseKey, string hash, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SmartGetRelease", new object[] {
                        moduleCodes,
                        moduleVersions,
                        databaseTypeCode,
                        currentDatabaseVersion,
                        licenseKey,
                        hash}, callback, asyncState);
        }
        
        /// <remarks/>
        public ReturnObject EndSmartGetRelease(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ReturnObject)(results[0]));
        }
        
        /// <remarks/>
        public void SmartGetReleaseAsync(string[] moduleCodes, decimal[] moduleVersions, string databaseTypeCode, decimal currentDatabaseVersion, string licenseKey, string hash) {
            this.SmartGetReleaseAsync(moduleCodes, moduleVersions, databaseTypeCode, currentDatabaseVersion, licenseKey, hash, null);
        }
        
        /// <remarks/>
        public void SmartGetReleaseAsync(string[] moduleCodes, decimal[] moduleVersions, string databaseTypeCode, decimal currentDatabaseVersion, string licenseKey, string hash, object userState) {
            if ((this.SmartGetReleaseOperationCompleted == null)) {
                this.SmartGetReleaseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSmartGetReleaseOperationCompleted);
            }
            this.InvokeAsync("SmartGetRelease", new object[] {
                        moduleCodes,
                        moduleVersions,
                        databaseTypeCode,
                        currentDatabaseVersion,
                        licenseKey,
                        hash}, this.SmartGetReleaseOperationCompleted, userState);
        }
        
        private void OnSmartGetReleaseOperationCompleted(object arg) {
            if ((this.SmartGetReleaseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SmartGetReleaseCompleted(this, new SmartGetReleaseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor-service.example/JaldetiaSupportService/ValidateLicense", RequestNamespace="http://vendor-service.example/JaldetiaSupportService", ResponseNamespace="http://vendor-service.example/JaldetiaSupportService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ValidateLicense(string licenseKey, string envData) {
            object[] results = this.Invoke("ValidateLicense", new object[] {
                        licenseKey,
                        envData});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginValidateLicense(string licenseKey, string envData, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ValidateLicense", new object[] {
                        licenseKey,
                        envData}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndValidateLicense(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ValidateLicenseAsync(string licenseKey, string envData) {
            this.ValidateLicenseAsync(licenseKey, envData, null);
        }
        
        /// <remarks/>
        public void ValidateLicenseAsync(string licenseKey, string envData, object userState) {
            if ((this.ValidateLicenseOperationCompleted == null)) {
                this.ValidateLicenseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnValidateLicenseOperationCompleted);
            }
            this.InvokeAsync("ValidateLicense", new object[] {
                        licenseKey,
                        envData}, this.ValidateLicenseOperationCompleted, userState);
        }
        
        private void OnValidateLicenseOperationCompleted(object arg) {
            if ((this.ValidateLicenseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ValidateLicenseCompleted(this, new ValidateLicenseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor-service.example/JaldetiaSupportService/SmartLicenseValidate", RequestNamespace="http://vendor-service.example/JaldetiaSupportService", ResponseNamespace="http://vendor-service.example/JaldetiaSupportService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ReturnObject SmartLicenseValidate(string licenseKey, string envData) {
            object[] results = this.Invoke("SmartLicenseValidate", new object[] {
                        licenseKey,
                        envData});
            return ((ReturnObject)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSmartLicenseValidate(string licenseKey, string envData, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SmartLicenseValidate", new object[] {
                        licenseKey,
                        envData}, callback, asyncState);
        }
        
        /// <remarks/>
        public ReturnObject EndSmartLicenseValidate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ReturnObject)(results[0]));
        }
        
        /// <remarks/>
        public void SmartLicenseValidateAsync(string licenseKey, string envData) {
            this.SmartLicenseValidateAsync(licenseKey, envData, null);
        }
        
        /// <remarks/>
        public void SmartLicenseValidateAsync(string licenseKey, string envData, object userState) {
            if ((this.SmartLicenseValidateOperationCompleted == null)) {
                this.SmartLicenseValidateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSmartLicenseValidateOperationCompleted);
            }
            this.InvokeAsync("SmartLicenseValidate", new object[] {
                        licenseKey,
                        envData}, this.SmartLicenseValidateOperationCompleted, userState);
        }
        
        private void OnSmartLicenseValidateOperationCompleted(object arg) {
            if ((this.SmartLicenseValidateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SmartLicenseValidateCompleted(this, new SmartLicenseValidateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor-service.example/JaldetiaSupportService/PingJaldetia", RequestNamespace="http://vendor-service.example/JaldetiaSupportService", ResponseNamespace="http://vendor-service.example/JaldetiaSupportService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool PingJaldetia() {
            object[] results = this.Invoke("PingJaldetia", new object[0]);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPingJaldetia(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PingJaldetia", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndPingJaldetia(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void PingJaldetiaAsync() {
            this.PingJaldetiaAsync(null);
        }
        
        /// <remarks/>
        public void PingJaldetiaAsync(object userState) {
            if ((this.PingJaldetiaOperationCompleted == null)) {
                this.PingJaldetiaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPingJaldetiaOperationCompleted);
            }
            this.InvokeAsync("PingJaldetia", new object[0], this.PingJaldetiaOperationCompleted, userState);
        }
        
        private void OnPingJaldetiaOperationCompleted(object arg) {
            if ((this.PingJaldetiaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PingJaldetiaCompleted(this, new PingJaldetiaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://vendor-service.example/JaldetiaSupportService/ReportException", RequestNamespace="http://vendor-service.example/JaldetiaSupportService", ResponseNamespace="http://vendor-service.example/JaldetiaSupportService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ReportException(string licenseKey, string exception) {
            object[] results = this.Invoke("ReportException", new object[] {
                        licenseKey,
                        exception});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginReportException(string licenseKey, string exception, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReportException", new object[] {
                        licenseKey,
                        exception}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndReportException(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ReportExceptionAsync(string licenseKey, string exception) {
            this.ReportExceptionAsync(licenseKey, exception, null);
        }
        
        /// <remarks/>
        public void ReportExceptionAsync(string licenseKey, string exception, object userState) {
            if ((this.ReportExceptionOperationCompleted == null)) {
                this.ReportExceptionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReportExceptionOperationCompleted);
            }
            this.InvokeAsync("ReportException", new object[] {
                        licenseKey,
                        exception}, this.ReportExceptionOperationCompleted, userState);
        }
        
        private void OnReportExceptionOperationCompleted(object arg) {
            if ((this.ReportExceptionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReportExceptionCompleted(this, new ReportExceptionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}

#pragma warning restore 1591
