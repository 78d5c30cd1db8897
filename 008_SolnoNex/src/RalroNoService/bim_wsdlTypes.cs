/*
 * Message and data contracts for the SOAP operations under urn:bim_wsdl. Each operation has a
 * request class, wrapped under the operation's name, that inherits the soapdata field array and
 * the jsondata text from bim_wsdlRequest and adds nothing of its own. Its reply arrives in a class
 * carrying a 1 suffix, wrapped as the operation name plus Response. That class has a single body
 * part, return, whose type derives from bim_wsdlResponse and so carries state and ErrorMessage.
 * Records come back as item objects, each one a list of itemfield name and value pairs rather than
 * typed members.
 */
namespace SolnoNex.RalroNoService
{
    using System.ServiceModel;
    using System.Xml.Serialization;

    // The data types of the service client (namespace urn:bim_wsdl): every field value is Base64 text.

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class datafield
    {
        /// <summary>
        /// One named value in a request's soapdata; a request carries any number of them, in array
        /// order.
        /// </summary>
        public string name;
        public string value;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class itemfield
    {
        /// <summary>
        /// One named value of an item, so a record's fields arrive as name and value pairs.
        /// </summary>
        public string name;
        public string value;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class userfield
    {
        /// <summary>
        /// Has the same name and value shape as datafield and itemfield, under its own SOAP type.
        /// </summary>
        public string name;
        public string value;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class item
    {
        /// <summary>
        /// One record returned by the service, such as the project of MAPProjectNew or each entry
        /// of MAPProjectsList. The set of field names comes from the reply.
        /// </summary>
        public itemfield[] itemfields;
    }

    /// <summary>Parts of every request: the Base64 fields and an optional JSON text.</summary>
    public abstract class bim_wsdlRequest
    {
        /// <summary>
        /// Order 0 places the field array first in the body. The empty Namespace leaves the element
        /// unqualified, outside the urn:bim_wsdl namespace of the wrapper.
        /// </summary>
        [MessageBodyMember(Namespace="", Order=0)]
        public datafield[] soapdata;

        /// <summary>
        /// Order 1 writes the JSON text after soapdata, also unqualified.
        /// </summary>
        [MessageBodyMember(Namespace="", Order=1)]
        public string jsondata;
    }

    /// <summary>Every reply carries state ("0" is success) and the service's error text.</summary>
    public abstract class bim_wsdlResponse
    {
        /// <summary>
        /// state is text, so a success check compares strings rather than numbers.
        /// </summary>
        public string state;
        /// <summary>
        /// Holds the service's own wording and is only meaningful when state is not "0".
        /// </summary>
        public string ErrorMessage;
    }

    [MessageContract(WrapperName="MAPIsLogged", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPIsLoggedRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPIsLoggedResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPIsLoggedResponse1
    {
        /// <summary>
        /// The @ escapes the keyword, so the body element is named return. The wrapper element
        /// takes its name from WrapperName rather than from this class, which lets the class name
        /// differ from the data type.
        /// </summary>
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPIsLoggedResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPIsLoggedResponse : bim_wsdlResponse
    { }

    [MessageContract(WrapperName="MAPLogin", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPLoginRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPLoginResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPLoginResponse1
    {
        /// <summary>
        /// Check state before relying on a login reply; MAPLoginResponse adds no member beyond
        /// state and ErrorMessage.
        /// </summary>
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPLoginResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPLoginResponse : bim_wsdlResponse
    { }

    [MessageContract(WrapperName="MAPLogout", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPLogoutRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPLogoutResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPLogoutResponse1
    {
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPLogoutResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPLogoutResponse : bim_wsdlResponse
    { }

    [MessageContract(WrapperName="MAPProjectAclList", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectAclListRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPProjectAclListResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectAclListResponse1
    {
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPProjectAclListResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPProjectAclListResponse : bim_wsdlResponse
    { }

    [MessageContract(WrapperName="MAPProjectDelete", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectDeleteRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPProjectDeleteResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectDeleteResponse1
    {
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPProjectDeleteResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPProjectDeleteResponse : bim_wsdlResponse
    { }

    [MessageContract(WrapperName="MAPProjectEdit", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectEditRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPProjectEditResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectEditResponse1
    {
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPProjectEditResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPProjectEditResponse : bim_wsdlResponse
    { }

    [MessageContract(WrapperName="MAPProjectNew", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectNewRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPProjectNewResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectNewResponse1
    {
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPProjectNewResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPProjectNewResponse : bim_wsdlResponse
    {
        /// <summary>
        /// The new project as a single item. Only this reply and MAPProjectResourceUploadResponse
        /// return one item rather than an array.
        /// </summary>
        public item project;
    }

    [MessageContract(WrapperName="MAPProjectResourceAclDelete", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourceAclDeleteRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPProjectResourceAclDeleteResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourceAclDeleteResponse1
    {
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPProjectResourceAclDeleteResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPProjectResourceAclDeleteResponse : bim_wsdlResponse
    { }

    [MessageContract(WrapperName="MAPProjectResourceAclNew", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourceAclNewRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPProjectResourceAclNewResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourceAclNewResponse1
    {
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPProjectResourceAclNewResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPProjectResourceAclNewResponse : bim_wsdlResponse
    { }

    [MessageContract(WrapperName="MAPProjectResourceDelete", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourceDeleteRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPProjectResourceDeleteResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourceDeleteResponse1
    {
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPProjectResourceDeleteResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPProjectResourceDeleteResponse : bim_wsdlResponse
    { }

    [MessageContract(WrapperName="MAPProjectResourceEdit", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourceEditRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPProjectResourceEditResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourceEditResponse1
    {
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPProjectResourceEditResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPProjectResourceEditResponse : bim_wsdlResponse
    { }

    [MessageContract(WrapperName="MAPProjectResourceUpload", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourceUploadRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPProjectResourceUploadResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourceUploadResponse1
    {
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPProjectResourceUploadResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPProjectResourceUploadResponse : bim_wsdlResponse
    {
        /// <summary>
        /// The uploaded resource as one item, its fields listed in itemfields.
        /// </summary>
        public item resource;
    }

    [MessageContract(WrapperName="MAPProjectResourcesList", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourcesListRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPProjectResourcesListResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourcesListResponse1
    {
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPProjectResourcesListResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPProjectResourcesListResponse : bim_wsdlResponse
    {
        /// <summary>
        /// One item per resource. This reply and MAPProjectsListResponse are the only ones here
        /// that return arrays.
        /// </summary>
        public item[] resources;
    }

    [MessageContract(WrapperName="MAPProjectResourcesTypeList", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourcesTypeListRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPProjectResourcesTypeListResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectResourcesTypeListResponse1
    {
        /// <summary>
        /// The reply type of MAPProjectResourcesTypeList declares no list member, so only state and
        /// ErrorMessage are read from it.
        /// </summary>
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPProjectResourcesTypeListResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPProjectResourcesTypeListResponse : bim_wsdlResponse
    { }

    [MessageContract(WrapperName="MAPProjectSend", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectSendRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPProjectSendResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectSendResponse1
    {
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPProjectSendResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPProjectSendResponse : bim_wsdlResponse
    { }

    [MessageContract(WrapperName="MAPProjectsList", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectsListRequest : bim_wsdlRequest { }

    [MessageContract(WrapperName="MAPProjectsListResponse", WrapperNamespace="urn:bim_wsdl", IsWrapped=true)]
    public partial class MAPProjectsListResponse1
    {
        [MessageBodyMember(Namespace="", Order=0)]
        public MAPProjectsListResponse @return;
    }

    [SoapType(Namespace="urn:bim_wsdl")]
    public partial class MAPProjectsListResponse : bim_wsdlResponse
    {
        /// <summary>
        /// One item per project, in the order the reply gives them.
        /// </summary>
        public item[] projects;
    }
}
