/*
 * Card registration direction, CheckIn 1 or CheckOut 2, so zero matches neither.
 */
namespace ELDANOR.Common
{
    public enum CardRegistrationStatus
    {
        CheckIn = 1,
        CheckOut = 2
    }
}
