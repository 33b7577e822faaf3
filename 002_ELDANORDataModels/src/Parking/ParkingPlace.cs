/*
 * One parking place record: its ID, the parking system it belongs to, a plate limit, and external
 * identifiers.
 */
using ELDANOR.Common;

namespace ELDANOR.Data.Models.Parking
{
    public class ParkingPlace
    {
        public int ID { get; set; }       
        public ELDANOR.Common.Parking System { get; set; }    
        public string Description { get; set; }
        public int MaxLicensePlates { get; set; }
        public string ExternalParkingPlaceID { get; set; }
        public string AuthKey { get; set; }
        public string ParkingPlaceName { get; set; }
    }
}
