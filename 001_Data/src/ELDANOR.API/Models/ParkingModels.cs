// ELDANOR.API.Models: the parking providers' request and response models, written from their uses in ParkingBase.cs.
using System;
using System.Collections.Generic;

namespace ELDANOR.API.Models
{
    /// <summary>
    /// Body sent to create a CityParking user. to_time is nullable, so it may be left out, and
    /// always_active is an int flag, not a bool.
    /// </summary>
    public class CityParkingUser
    {
        public string registration_no { get; set; }
        public string user_name { get; set; }
        public DateTime from_time { get; set; }
        public DateTime? to_time { get; set; }
        public string email_address { get; set; }
        public string id_number { get; set; }
        public int always_active { get; set; }
        public string reference_id { get; set; }
    }

    /// <summary>
    /// Nested reply shapes for CityParking: Response carries a single Data with error_message, and
    /// ListResponse carries a list of Data with error_status.
    /// </summary>
    public class CityParkingResponse
    {
        public class Response
        {
            public Data data { get; set; }
            public string error_message { get; set; }
        }

        public class ListResponse
        {
            public List<Data> data { get; set; }
            public string error_status { get; set; }
        }

        public class Data
        {
            public string response_key { get; set; }
            public string reference_id { get; set; }
            /// <summary>
            /// The user's fields as the provider returns them, beside the keys response_key and
            /// reference_id.
            /// </summary>
            public BasicInfo basic_info { get; set; }
        }

        public class BasicInfo
        {
            public string registration_no { get; set; }
            public string user_name { get; set; }
            public DateTime from_time { get; set; }
            public DateTime? to_time { get; set; }
            public string id_number { get; set; }
            public string email_address { get; set; }
        }
    }

    public class QPark
    {
        public class Token
        {
            public string access_token { get; set; }
            /// <summary>
            /// Setting expires_in also sets Expires to local now plus that many seconds. For
            /// example, a token read at 10:00 with expires_in 3600 gets Expires 11:00, so Expires
            /// is fixed when the value is assigned.
            /// </summary>
            public int expires_in { get => _expires_in; set { _expires_in = value; Expires = DateTime.Now.AddSeconds(value); } }
            private int _expires_in;
            public DateTime Expires { get; set; }
        }

        public class User
        {
            public long id { get; set; }
            public string licensePlate { get; set; }
            public DateTime periodBegin { get; set; }
            public DateTime? periodEnd { get; set; }
            public string shortNote { get; set; }
        }

        /// <summary>
        /// Content adds email to User. Licenses.content is a list of these.
        /// </summary>
        public class Content : User
        {
            public string email { get; set; }
        }

        public class Licenses
        {
            public List<Content> content { get; set; }
        }

        public class Error
        {
            public string detail { get; set; }
        }
    }

    public class COPARK
    {
        public class Permit
        {
            public string plate_number { get; set; }
            public string registration_id { get; set; }
            public DateTime valid_from { get; set; }
            public DateTime? valid_to { get; set; }
            public string external_id { get; set; }
            public string email { get; set; }
        }

        public class Meta
        {
            public int total { get; set; }
        }

        /// <summary>
        /// A page of COPARK registrations, with meta.total giving the count the provider reports.
        /// </summary>
        public class Permits
        {
            public List<Permit> registrations { get; set; }
            public Meta meta { get; set; }
        }

        public class GetResponse
        {
            public Permit registration { get; set; }
        }

        public class ResponseMessage
        {
            public string error { get; set; }
            /// <summary>
            /// Nullable, so a missing success or updated stays null instead of reading as false.
            /// </summary>
            public bool? success { get; set; }
            public bool? updated { get; set; }
        }
    }
}

namespace ELDANOR.API.Models.Apcoa
{
    /// <summary>
    /// Unlike the other providers' models, validTo here is not nullable. createdDate and
    /// updatedDate may be absent.
    /// </summary>
    public class Permit
    {
        public string id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public int groupId { get; set; }
        public string additionalReference { get; set; }
        public DateTime validFrom { get; set; }
        public DateTime validTo { get; set; }
        public DateTime? createdDate { get; set; }
        public DateTime? updatedDate { get; set; }
        /// <summary>
        /// Each plate is stored as typedValue together with its countryCode.
        /// </summary>
        public List<Vehicleregistration> vehicleRegistrations { get; set; }
    }

    public class Vehicleregistration
    {
        public string typedValue { get; set; }
        public string countryCode { get; set; }
    }

    public class Permits
    {
        public List<Permit> permits { get; set; }
        public int total { get; set; }
    }

    public class ErrorResponse
    {
        public string message { get; set; }
    }
}
