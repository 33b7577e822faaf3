/*
 * Value kinds an AD attribute can hold, numbered from 1.
 */
namespace ELDANOR.Common.ADAttributes
{
    public enum ADAttributeTypeName
    {
        StringValue = 1,
        IntegerValue = 2,
        BooleanValue = 3,
        MultiValue = 4
    }
}
