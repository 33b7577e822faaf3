// ELDANOR.API.ParkZone_ServiceReference: the WCF client of the ParkZone SOAP service (ServiceV01.asmx), written from its
// calls in ParkingBase.ParkZone on System.ServiceModel (the service reference the product generated is not in the files).
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace ELDANOR.API.ParkZone_ServiceReference
{
    /// <summary>
    /// The XML namespace every contract below uses, and the prefix of each SOAP action.
    /// </summary>
    internal static class Ns
    {
        public const string Service = "http://tempuri.org/";
    }

    /// <summary>
    /// DataMember Order fixes the order of the elements in the serialized XML, so changing an Order
    /// value changes the wire format.
    /// </summary>
    [DataContract(Namespace = Ns.Service)]
    public class ParkingPermit
    {
        [DataMember(Order = 0)] public int ID { get; set; }
        [DataMember(Order = 1)] public DateTime StartDate { get; set; }
        [DataMember(Order = 2)] public DateTime EndDate { get; set; }
        [DataMember(Order = 3)] public string RegNo { get; set; }
        [DataMember(Order = 4)] public string UserID { get; set; }
    }

    /// <summary>
    /// The create payload has no ID or StartDate. It carries the PermissionGroup the permit goes
    /// into, the plate, the user and Note1.
    /// </summary>
    [DataContract(Namespace = Ns.Service)]
    public class CreateParkingPermit
    {
        [DataMember(Order = 0)] public DateTime EndDate { get; set; }
        [DataMember(Order = 1)] public int PermissionGroup { get; set; }
        [DataMember(Order = 2)] public string RegNo { get; set; }
        [DataMember(Order = 3)] public string UserID { get; set; }
        [DataMember(Order = 4)] public string Note1 { get; set; }
    }

    /// <summary>
    /// Identifies the existing permit by ID and carries the replacement end date, plate, user and
    /// note.
    /// </summary>
    [DataContract(Namespace = Ns.Service)]
    public class UpdateParkingPermit
    {
        [DataMember(Order = 0)] public int ID { get; set; }
        [DataMember(Order = 1)] public DateTime NewEndDate { get; set; }
        [DataMember(Order = 2)] public string NewRegNo { get; set; }
        [DataMember(Order = 3)] public string NewUserID { get; set; }
        [DataMember(Order = 4)] public string NewNote1 { get; set; }
    }

    /// <summary>
    /// ErrorCode and ErrorText come back beside the permit, so a reply can arrive without a fault
    /// and still report an error.
    /// </summary>
    [DataContract(Namespace = Ns.Service)]
    public class PermitResult
    {
        [DataMember(Order = 0)] public int ErrorCode { get; set; }
        [DataMember(Order = 1)] public string ErrorText { get; set; }
        [DataMember(Order = 2)] public ParkingPermit ParkingPermit { get; set; }
    }

    [DataContract(Namespace = Ns.Service)]
    public class PermitsResult
    {
        [DataMember(Order = 0)] public int ErrorCode { get; set; }
        [DataMember(Order = 1)] public string ErrorText { get; set; }
        [DataMember(Order = 2)] public ParkingPermit[] ParkingPermits { get; set; }
    }

    /// <summary>
    /// Every request body pairs the service password with the operation's payload. They are fields,
    /// not properties, but serialize the same way through DataMember.
    /// </summary>
    [DataContract(Namespace = Ns.Service)]
    public class CreatePermitRequestBody
    {
        [DataMember(Order = 0)] public string password;
        [DataMember(Order = 1)] public CreateParkingPermit permit;
    }

    [DataContract(Namespace = Ns.Service)]
    public class UpdatePermitRequestBody
    {
        [DataMember(Order = 0)] public string password;
        [DataMember(Order = 1)] public UpdateParkingPermit permit;
    }

    [DataContract(Namespace = Ns.Service)]
    public class ReadPermitsForPermissionGroupRequestBody
    {
        [DataMember(Order = 0)] public string password;
        [DataMember(Order = 1)] public int permissionGroup;
    }

    /// <summary>
    /// Each response body wraps its result in a member named after the operation plus "Result", for
    /// example CreatePermitResult.
    /// </summary>
    [DataContract(Namespace = Ns.Service)]
    public class CreatePermitResponseBody { [DataMember(Order = 0)] public PermitResult CreatePermitResult; }

    [DataContract(Namespace = Ns.Service)]
    public class UpdatePermitResponseBody { [DataMember(Order = 0)] public PermitResult UpdatePermitResult; }

    [DataContract(Namespace = Ns.Service)]
    public class ReadPermitsForPermissionGroupResponseBody { [DataMember(Order = 0)] public PermitsResult ReadPermitsForPermissionGroupResult; }

    /// <summary>
    /// IsWrapped = false with a body member named after the operation makes that member the
    /// operation element itself. For example, the body is a CreatePermit element holding password
    /// and permit.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class CreatePermitRequest { [MessageBodyMember(Name = "CreatePermit", Namespace = Ns.Service, Order = 0)] public CreatePermitRequestBody Body; }

    [MessageContract(IsWrapped = false)]
    public class CreatePermitResponse { [MessageBodyMember(Name = "CreatePermitResponse", Namespace = Ns.Service, Order = 0)] public CreatePermitResponseBody Body; }

    [MessageContract(IsWrapped = false)]
    public class UpdatePermitRequest { [MessageBodyMember(Name = "UpdatePermit", Namespace = Ns.Service, Order = 0)] public UpdatePermitRequestBody Body; }

    [MessageContract(IsWrapped = false)]
    public class UpdatePermitResponse { [MessageBodyMember(Name = "UpdatePermitResponse", Namespace = Ns.Service, Order = 0)] public UpdatePermitResponseBody Body; }

    [MessageContract(IsWrapped = false)]
    public class ReadPermitsForPermissionGroupRequest { [MessageBodyMember(Name = "ReadPermitsForPermissionGroup", Namespace = Ns.Service, Order = 0)] public ReadPermitsForPermissionGroupRequestBody Body; }

    [MessageContract(IsWrapped = false)]
    public class ReadPermitsForPermissionGroupResponse { [MessageBodyMember(Name = "ReadPermitsForPermissionGroupResponse", Namespace = Ns.Service, Order = 0)] public ReadPermitsForPermissionGroupResponseBody Body; }

    /// <summary>
    /// ConfigurationName lets an endpoint in configuration be matched to this contract. ReplyAction
    /// "*" accepts a reply with any action.
    /// </summary>
    [ServiceContract(Namespace = Ns.Service, ConfigurationName = "ParkZone_ServiceReference.WebServiceSoap")]
    public interface WebServiceSoap
    {
        [OperationContract(Action = Ns.Service + "CreatePermit", ReplyAction = "*")]
        Task<CreatePermitResponse> CreatePermitAsync(CreatePermitRequest request);

        [OperationContract(Action = Ns.Service + "UpdatePermit", ReplyAction = "*")]
        Task<UpdatePermitResponse> UpdatePermitAsync(UpdatePermitRequest request);

        [OperationContract(Action = Ns.Service + "ReadPermitsForPermissionGroup", ReplyAction = "*")]
        Task<ReadPermitsForPermissionGroupResponse> ReadPermitsForPermissionGroupAsync(ReadPermitsForPermissionGroupRequest request);
    }

    /// <summary>
    /// Built from a binding and address the caller supplies, so no client configuration section is
    /// needed.
    /// </summary>
    public class WebServiceSoapClient : ClientBase<WebServiceSoap>
    {
        public WebServiceSoapClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Each helper wraps its arguments into the request message and returns the channel's task
        /// without awaiting it, so faults surface when the caller awaits.
        /// </summary>
        public Task<CreatePermitResponse> CreatePermitAsync(string password, CreateParkingPermit permit) =>
            Channel.CreatePermitAsync(new CreatePermitRequest { Body = new CreatePermitRequestBody { password = password, permit = permit } });

        public Task<UpdatePermitResponse> UpdatePermitAsync(string password, UpdateParkingPermit permit) =>
            Channel.UpdatePermitAsync(new UpdatePermitRequest { Body = new UpdatePermitRequestBody { password = password, permit = permit } });

        public Task<ReadPermitsForPermissionGroupResponse> ReadPermitsForPermissionGroupAsync(string password, int permissionGroup) =>
            Channel.ReadPermitsForPermissionGroupAsync(new ReadPermitsForPermissionGroupRequest { Body = new ReadPermitsForPermissionGroupRequestBody { password = password, permissionGroup = permissionGroup } });
    }
}
