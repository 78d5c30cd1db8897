namespace SolnoNex.RalroNoService
{
    using System.Diagnostics;
    using System.Threading.Tasks;
    using System.ServiceModel;
    using System.Xml.Serialization;
    
 
    // HINWEIS: Für diesen generierten Code ist möglicherweise mindestens .NET Framework 4.5 oder .NET Core/Standard 2.0 erforderlich.
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class bim_wsdlPortTypeClient : System.ServiceModel.ClientBase<bim_wsdlPortType>, bim_wsdlPortType {

        public bim_wsdlPortTypeClient() {
        }

        public bim_wsdlPortTypeClient(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }

        public bim_wsdlPortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public bim_wsdlPortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public bim_wsdlPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPIsLoggedResponse1 bim_wsdlPortType.MAPIsLogged(MAPIsLoggedRequest request) {
            return base.Channel.MAPIsLogged(request);
        }
        
        public MAPIsLoggedResponse MAPIsLogged(datafield[] soapdata, string jsondata) {
            var this_retour_request = new MAPIsLoggedRequest();
            this_retour_request.soapdata = soapdata;
            this_retour_request.jsondata = jsondata;

            MAPIsLoggedResponse1 retVal = ((bim_wsdlPortType)(this)).MAPIsLogged(this_retour_request);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPIsLoggedResponse1> bim_wsdlPortType.MAPIsLoggedAsync(MAPIsLoggedRequest request) {
            return base.Channel.MAPIsLoggedAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPIsLoggedResponse1> MAPIsLoggedAsync(datafield[] soapdata, string jsondata) {
            var this_retour_request = new MAPIsLoggedRequest();
            this_retour_request.soapdata = soapdata;
            this_retour_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPIsLoggedAsync(this_retour_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPLoginResponse1 bim_wsdlPortType.MAPLogin(MAPLoginRequest request) {
            return base.Channel.MAPLogin(request);
        }
        
        public MAPLoginResponse MAPLogin(datafield[] soapdata, string jsondata) {
            MAPLoginRequest this_request = new MAPLoginRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            
            MAPLoginResponse1 retVal = ((bim_wsdlPortType)(this)).MAPLogin(this_request);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPLoginResponse1> bim_wsdlPortType.MAPLoginAsync(MAPLoginRequest request) {
            return base.Channel.MAPLoginAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPLoginResponse1> MAPLoginAsync(datafield[] soapdata, string jsondata) {
            MAPLoginRequest this_request = new MAPLoginRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPLoginAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPLogoutResponse1 bim_wsdlPortType.MAPLogout(MAPLogoutRequest request) {
            return base.Channel.MAPLogout(request);
        }
        
        public MAPLogoutResponse MAPLogout(datafield[] soapdata, string jsondata) {
            MAPLogoutRequest this_request = new MAPLogoutRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;

            MAPLogoutResponse1 retval = ((bim_wsdlPortType)(this)).MAPLogout(this_request);
            return retval.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPLogoutResponse1> bim_wsdlPortType.MAPLogoutAsync(MAPLogoutRequest request) {
            return base.Channel.MAPLogoutAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPLogoutResponse1> MAPLogoutAsync(datafield[] soapdata, string jsondata) {
            MAPLogoutRequest this_request = new MAPLogoutRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPLogoutAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPProjectAclListResponse1 bim_wsdlPortType.MAPProjectAclList(MAPProjectAclListRequest request) {
            return base.Channel.MAPProjectAclList(request);
        }
        
        public MAPProjectAclListResponse MAPProjectAclList(datafield[] soapdata, string jsondata) {
            MAPProjectAclListRequest this_request = new MAPProjectAclListRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            
            MAPProjectAclListResponse1 retval = ((bim_wsdlPortType)(this)).MAPProjectAclList(this_request);
            return retval.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPProjectAclListResponse1> bim_wsdlPortType.MAPProjectAclListAsync(MAPProjectAclListRequest request) {
            return base.Channel.MAPProjectAclListAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPProjectAclListResponse1> MAPProjectAclListAsync(datafield[] soapdata, string jsondata) {
            MAPProjectAclListRequest this_request = new MAPProjectAclListRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPProjectAclListAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPProjectDeleteResponse1 bim_wsdlPortType.MAPProjectDelete(MAPProjectDeleteRequest request) {
            return base.Channel.MAPProjectDelete(request);
        }
        
        public MAPProjectDeleteResponse MAPProjectDelete(datafield[] soapdata, string jsondata) {
            MAPProjectDeleteRequest this_request = new MAPProjectDeleteRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;

            MAPProjectDeleteResponse1 retval = ((bim_wsdlPortType)(this)).MAPProjectDelete(this_request);
            return retval.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPProjectDeleteResponse1> bim_wsdlPortType.MAPProjectDeleteAsync(MAPProjectDeleteRequest request) {
            return base.Channel.MAPProjectDeleteAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPProjectDeleteResponse1> MAPProjectDeleteAsync(datafield[] soapdata, string jsondata) {
            MAPProjectDeleteRequest this_request = new MAPProjectDeleteRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPProjectDeleteAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPProjectEditResponse1 bim_wsdlPortType.MAPProjectEdit(MAPProjectEditRequest request) {
            return base.Channel.MAPProjectEdit(request);
        }
        
        public MAPProjectEditResponse MAPProjectEdit(datafield[] soapdata, string jsondata) {
            MAPProjectEditRequest this_request = new MAPProjectEditRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;

            MAPProjectEditResponse1 retval = ((bim_wsdlPortType)(this)).MAPProjectEdit(this_request);
            return retval.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPProjectEditResponse1> bim_wsdlPortType.MAPProjectEditAsync(MAPProjectEditRequest request) {
            return base.Channel.MAPProjectEditAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPProjectEditResponse1> MAPProjectEditAsync(datafield[] soapdata, string jsondata) {
            MAPProjectEditRequest this_request = new MAPProjectEditRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPProjectEditAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPProjectNewResponse1 bim_wsdlPortType.MAPProjectNew(MAPProjectNewRequest request) {
            return base.Channel.MAPProjectNew(request);
        }
        
        public MAPProjectNewResponse MAPProjectNew(datafield[] soapdata, string jsondata) {
            MAPProjectNewRequest this_request = new MAPProjectNewRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;

            MAPProjectNewResponse1 retval = ((bim_wsdlPortType)(this)).MAPProjectNew(this_request);
            return retval.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPProjectNewResponse1> bim_wsdlPortType.MAPProjectNewAsync(MAPProjectNewRequest request) {
            return base.Channel.MAPProjectNewAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPProjectNewResponse1> MAPProjectNewAsync(datafield[] soapdata, string jsondata) {
            MAPProjectNewRequest this_request = new MAPProjectNewRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPProjectNewAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPProjectResourceAclDeleteResponse1 bim_wsdlPortType.MAPProjectResourceAclDelete(MAPProjectResourceAclDeleteRequest request) {
            return base.Channel.MAPProjectResourceAclDelete(request);
        }
        
        public MAPProjectResourceAclDeleteResponse MAPProjectResourceAclDelete(datafield[] soapdata, string jsondata) {
            MAPProjectResourceAclDeleteRequest this_request = new MAPProjectResourceAclDeleteRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;

            MAPProjectResourceAclDeleteResponse1 retval = ((bim_wsdlPortType)(this)).MAPProjectResourceAclDelete(this_request);
            return retval.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPProjectResourceAclDeleteResponse1> bim_wsdlPortType.MAPProjectResourceAclDeleteAsync(MAPProjectResourceAclDeleteRequest request) {
            return base.Channel.MAPProjectResourceAclDeleteAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPProjectResourceAclDeleteResponse1> MAPProjectResourceAclDeleteAsync(datafield[] soapdata, string jsondata) {
            MAPProjectResourceAclDeleteRequest this_request = new MAPProjectResourceAclDeleteRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPProjectResourceAclDeleteAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPProjectResourceAclNewResponse1 bim_wsdlPortType.MAPProjectResourceAclNew(MAPProjectResourceAclNewRequest request) {
            return base.Channel.MAPProjectResourceAclNew(request);
        }
        
        public MAPProjectResourceAclNewResponse MAPProjectResourceAclNew(datafield[] soapdata, string jsondata) {
            MAPProjectResourceAclNewRequest this_request = new MAPProjectResourceAclNewRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;

            MAPProjectResourceAclNewResponse1 retval = ((bim_wsdlPortType)(this)).MAPProjectResourceAclNew(this_request);
            return retval.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPProjectResourceAclNewResponse1> bim_wsdlPortType.MAPProjectResourceAclNewAsync(MAPProjectResourceAclNewRequest request) {
            return base.Channel.MAPProjectResourceAclNewAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPProjectResourceAclNewResponse1> MAPProjectResourceAclNewAsync(datafield[] soapdata, string jsondata) {
            MAPProjectResourceAclNewRequest this_request = new MAPProjectResourceAclNewRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPProjectResourceAclNewAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPProjectResourceDeleteResponse1 bim_wsdlPortType.MAPProjectResourceDelete(MAPProjectResourceDeleteRequest request) {
            return base.Channel.MAPProjectResourceDelete(request);
        }
        
        public MAPProjectResourceDeleteResponse MAPProjectResourceDelete(datafield[] soapdata, string jsondata) {
            MAPProjectResourceDeleteRequest this_request = new MAPProjectResourceDeleteRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;

            MAPProjectResourceDeleteResponse1 retval = ((bim_wsdlPortType)(this)).MAPProjectResourceDelete(this_request);
            return retval.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPProjectResourceDeleteResponse1> bim_wsdlPortType.MAPProjectResourceDeleteAsync(MAPProjectResourceDeleteRequest request) {
            return base.Channel.MAPProjectResourceDeleteAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPProjectResourceDeleteResponse1> MAPProjectResourceDeleteAsync(datafield[] soapdata, string jsondata) {
            MAPProjectResourceDeleteRequest this_request = new MAPProjectResourceDeleteRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPProjectResourceDeleteAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPProjectResourceEditResponse1 bim_wsdlPortType.MAPProjectResourceEdit(MAPProjectResourceEditRequest request) {
            return base.Channel.MAPProjectResourceEdit(request);
        }
        
        public MAPProjectResourceEditResponse MAPProjectResourceEdit(datafield[] soapdata, string jsondata) {
            MAPProjectResourceEditRequest this_request = new MAPProjectResourceEditRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;

            MAPProjectResourceEditResponse1 retval = ((bim_wsdlPortType)(this)).MAPProjectResourceEdit(this_request);
            return retval.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPProjectResourceEditResponse1> bim_wsdlPortType.MAPProjectResourceEditAsync(MAPProjectResourceEditRequest request) {
            return base.Channel.MAPProjectResourceEditAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPProjectResourceEditResponse1> MAPProjectResourceEditAsync(datafield[] soapdata, string jsondata) {
            MAPProjectResourceEditRequest this_request = new MAPProjectResourceEditRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPProjectResourceEditAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPProjectResourceUploadResponse1 bim_wsdlPortType.MAPProjectResourceUpload(MAPProjectResourceUploadRequest request) {
            return base.Channel.MAPProjectResourceUpload(request);
        }
        
        public MAPProjectResourceUploadResponse MAPProjectResourceUpload(datafield[] soapdata, string jsondata) {
            MAPProjectResourceUploadRequest this_request = new MAPProjectResourceUploadRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;

            MAPProjectResourceUploadResponse1 retval = ((bim_wsdlPortType)(this)).MAPProjectResourceUpload(this_request);
            return retval.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPProjectResourceUploadResponse1> bim_wsdlPortType.MAPProjectResourceUploadAsync(MAPProjectResourceUploadRequest request) {
            return base.Channel.MAPProjectResourceUploadAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPProjectResourceUploadResponse1> MAPProjectResourceUploadAsync(datafield[] soapdata, string jsondata) {
            MAPProjectResourceUploadRequest this_request = new MAPProjectResourceUploadRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPProjectResourceUploadAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPProjectResourcesListResponse1 bim_wsdlPortType.MAPProjectResourcesList(MAPProjectResourcesListRequest request) {
            return base.Channel.MAPProjectResourcesList(request);
        }
        
        public MAPProjectResourcesListResponse MAPProjectResourcesList(datafield[] soapdata, string jsondata) {
            MAPProjectResourcesListRequest this_request = new MAPProjectResourcesListRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;

            MAPProjectResourcesListResponse1 retval = ((bim_wsdlPortType)(this)).MAPProjectResourcesList(this_request);
            return retval.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPProjectResourcesListResponse1> bim_wsdlPortType.MAPProjectResourcesListAsync(MAPProjectResourcesListRequest request) {
            return base.Channel.MAPProjectResourcesListAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPProjectResourcesListResponse1> MAPProjectResourcesListAsync(datafield[] soapdata, string jsondata) {
            MAPProjectResourcesListRequest this_request = new MAPProjectResourcesListRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPProjectResourcesListAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPProjectResourcesTypeListResponse1 bim_wsdlPortType.MAPProjectResourcesTypeList(MAPProjectResourcesTypeListRequest request) {
            return base.Channel.MAPProjectResourcesTypeList(request);
        }
        
        public MAPProjectResourcesTypeListResponse MAPProjectResourcesTypeList(datafield[] soapdata, string jsondata) {
            MAPProjectResourcesTypeListRequest this_request = new MAPProjectResourcesTypeListRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;

            MAPProjectResourcesTypeListResponse1 retval = ((bim_wsdlPortType)(this)).MAPProjectResourcesTypeList(this_request);
            return retval.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPProjectResourcesTypeListResponse1> bim_wsdlPortType.MAPProjectResourcesTypeListAsync(MAPProjectResourcesTypeListRequest request) {
            return base.Channel.MAPProjectResourcesTypeListAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPProjectResourcesTypeListResponse1> MAPProjectResourcesTypeListAsync(datafield[] soapdata, string jsondata) {
            MAPProjectResourcesTypeListRequest this_request = new MAPProjectResourcesTypeListRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPProjectResourcesTypeListAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPProjectSendResponse1 bim_wsdlPortType.MAPProjectSend(MAPProjectSendRequest request) {
            return base.Channel.MAPProjectSend(request);
        }
        
        public MAPProjectSendResponse MAPProjectSend(datafield[] soapdata, string jsondata) {
            MAPProjectSendRequest this_request = new MAPProjectSendRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;

            MAPProjectSendResponse1 retval = ((bim_wsdlPortType)(this)).MAPProjectSend(this_request);
            return retval.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPProjectSendResponse1> bim_wsdlPortType.MAPProjectSendAsync(MAPProjectSendRequest request) {
            return base.Channel.MAPProjectSendAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPProjectSendResponse1> MAPProjectSendAsync(datafield[] soapdata, string jsondata) {
            MAPProjectSendRequest this_request = new MAPProjectSendRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPProjectSendAsync(this_request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MAPProjectsListResponse1 bim_wsdlPortType.MAPProjectsList(MAPProjectsListRequest request) {
            return base.Channel.MAPProjectsList(request);
        }
        
        public MAPProjectsListResponse MAPProjectsList(datafield[] soapdata, string jsondata) {
            MAPProjectsListRequest this_request = new MAPProjectsListRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;

            MAPProjectsListResponse1 retVal = ((bim_wsdlPortType)(this)).MAPProjectsList(this_request);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MAPProjectsListResponse1> bim_wsdlPortType.MAPProjectsListAsync(MAPProjectsListRequest request) {
            return base.Channel.MAPProjectsListAsync(request);
        }
        
        public System.Threading.Tasks.Task<MAPProjectsListResponse1> MAPProjectsListAsync(datafield[] soapdata, string jsondata)  {
            MAPProjectsListRequest this_request = new MAPProjectsListRequest();
            this_request.soapdata = soapdata;
            this_request.jsondata = jsondata;
            return ((bim_wsdlPortType)(this)).MAPProjectsListAsync(this_request);
        }
    }
}
