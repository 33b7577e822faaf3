/*
 * A user's parking registration: the plates held, the parking place and admin server IDs, and a
 * validity window.
 */
using System;
using System.Collections.Generic;
using ELDANOR.Common;

namespace ELDANOR.Data.Models.Parking
{
    public class Registration
    {
        public int Parking_Users_ID { get; set; }
        public int? SLI_ID { get; set; }
        public string UserIDFromParkingSystem { get; set; }
        
        public string ExternalParkingPlaceID { get; set; }
        /// <summary>
        /// Plates starts as an empty list, so callers can add to it without a null check.
        /// </summary>
        public List<string> Plates { get; set; } = new List<string>();
        public string Name { get; set; }
        
        public string Email { get; set; }
        public DateTime? WhenCreated { get; set; }
        public DateTime? WhenUpdated { get; set; }
        
        public int ParkingPlaces_ID { get; set; }
        public int ParkingAdminServers_ID { get;set; }
        public bool NeedToBeUpdated { get; set; }

        
        /// <summary>
        /// ValidFrom is non-nullable and holds DateTime.MinValue when unset, while ValidTo may be
        /// null.
        /// </summary>
        public DateTime ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        
        //Denotes which parking system this user belongs to
        public ELDANOR.Common.Parking SystemType { get; set; }
    }


}
