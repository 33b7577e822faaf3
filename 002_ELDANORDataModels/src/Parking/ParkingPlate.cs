/*
 * A license plate record for a parking place, with nullable create and update times.
 */
using System;
using ELDANOR.Common;

namespace ELDANOR.Data.Models.Parking
{
    public class ParkingPlate
    {
        public int ID { get; set; }

        /// <summary>
        /// This is an obsolete alias of ID. Nothing here keeps the two in step, so code that still
        /// writes it must also set ID.
        /// </summary>
        [Obsolete("Use ID instead")]
        public int LicensePlateId { get; set; }
        public string LicensePlate { get; set; }

        public DateTime? WhenCreated { get; set; }
        public DateTime? WhenUpdated { get; set; }
        public bool NeedToBeUpdated { get; set; }

        public string ParkingPlaceDescription { get; set; }
        public string Mail { get; set; }

        /// <summary>
        /// This is an obsolete twin of PlaceID and is likewise not synchronised with it.
        /// </summary>
        [Obsolete("Use PlaceID instead")]
        public int PlaceId { get; set; }
        
        public int PlaceID { get; set; }
        public string ExternalParkingPlaceID { get; set; }
        public ELDANOR.Common.Parking System { get; set; }
    }
}
