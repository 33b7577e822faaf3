/*
 * Carries the absence message sent with a check-out.
 */
namespace ELDANOR.Data.Models.App.CheckInOut
{
    public class CheckOutRequest
    {
        public string AbsenceMessage { get; set; }
    }
}
