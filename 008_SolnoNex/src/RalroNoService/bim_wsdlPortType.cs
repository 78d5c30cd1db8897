using System.CodeDom.Compiler;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace SolnoNex.RalroNoService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:bim_wsdl", ConfigurationName="RalroNoService.bim_wsdlPortType")]
    public interface bim_wsdlPortType
    {
        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPIsLogged", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPIsLoggedResponse1 MAPIsLogged(MAPIsLoggedRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPIsLogged", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPIsLoggedResponse1> MAPIsLoggedAsync(MAPIsLoggedRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPLogin", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPLoginResponse1 MAPLogin(MAPLoginRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPLogin", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPLoginResponse1> MAPLoginAsync(MAPLoginRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPLogout", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPLogoutResponse1 MAPLogout(MAPLogoutRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPLogout", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPLogoutResponse1> MAPLogoutAsync(MAPLogoutRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectAclList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPProjectAclListResponse1 MAPProjectAclList(MAPProjectAclListRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectAclList", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPProjectAclListResponse1> MAPProjectAclListAsync(MAPProjectAclListRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectDelete", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPProjectDeleteResponse1 MAPProjectDelete(MAPProjectDeleteRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectDelete", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPProjectDeleteResponse1> MAPProjectDeleteAsync(MAPProjectDeleteRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectEdit", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPProjectEditResponse1 MAPProjectEdit(MAPProjectEditRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectEdit", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPProjectEditResponse1> MAPProjectEditAsync(MAPProjectEditRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectNew", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPProjectNewResponse1 MAPProjectNew(MAPProjectNewRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectNew", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPProjectNewResponse1> MAPProjectNewAsync(MAPProjectNewRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourceAclDelete", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPProjectResourceAclDeleteResponse1 MAPProjectResourceAclDelete(MAPProjectResourceAclDeleteRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourceAclDelete", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPProjectResourceAclDeleteResponse1> MAPProjectResourceAclDeleteAsync(MAPProjectResourceAclDeleteRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourceAclNew", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPProjectResourceAclNewResponse1 MAPProjectResourceAclNew(MAPProjectResourceAclNewRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourceAclNew", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPProjectResourceAclNewResponse1> MAPProjectResourceAclNewAsync(MAPProjectResourceAclNewRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourceDelete", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPProjectResourceDeleteResponse1 MAPProjectResourceDelete(MAPProjectResourceDeleteRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourceDelete", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPProjectResourceDeleteResponse1> MAPProjectResourceDeleteAsync(MAPProjectResourceDeleteRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourceEdit", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPProjectResourceEditResponse1 MAPProjectResourceEdit(MAPProjectResourceEditRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourceEdit", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPProjectResourceEditResponse1> MAPProjectResourceEditAsync(MAPProjectResourceEditRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourceUpload", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPProjectResourceUploadResponse1 MAPProjectResourceUpload(MAPProjectResourceUploadRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourceUpload", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPProjectResourceUploadResponse1> MAPProjectResourceUploadAsync(MAPProjectResourceUploadRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourcesList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPProjectResourcesListResponse1 MAPProjectResourcesList(MAPProjectResourcesListRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourcesList", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPProjectResourcesListResponse1> MAPProjectResourcesListAsync(MAPProjectResourcesListRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourcesTypeList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPProjectResourcesTypeListResponse1 MAPProjectResourcesTypeList(MAPProjectResourcesTypeListRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectResourcesTypeList", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPProjectResourcesTypeListResponse1> MAPProjectResourcesTypeListAsync(MAPProjectResourcesTypeListRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectSend", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPProjectSendResponse1 MAPProjectSend(MAPProjectSendRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectSend", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPProjectSendResponse1> MAPProjectSendAsync(MAPProjectSendRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectsList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, SupportFaults=true, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownType(typeof(itemfield))]
        [System.ServiceModel.ServiceKnownType(typeof(userfield))]
        [System.ServiceModel.ServiceKnownType(typeof(datafield))]
        MAPProjectsListResponse1 MAPProjectsList(MAPProjectsListRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="bim_wsdl#MAPProjectsList", ReplyAction="*")]
        System.Threading.Tasks.Task<MAPProjectsListResponse1> MAPProjectsListAsync(MAPProjectsListRequest request);
    }
}
