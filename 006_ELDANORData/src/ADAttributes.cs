/*
 * Maps each ADAttributeTypeName value to a short text label for that kind of attribute value, one
 * case per enum member.
 */
using ELDANOR.Common;

namespace ELDANOR.Data.Controllers
{
    public class ADAttributes
    {
        public static string GetADAttributeTypeString(ELDANOR.Common.ADAttributes.ADAttributeTypeName ADAttributeTypeName)
        {
            switch (ADAttributeTypeName)
            {
                case ELDANOR.Common.ADAttributes.ADAttributeTypeName.BooleanValue:
                    return "Boolean";
                case ELDANOR.Common.ADAttributes.ADAttributeTypeName.IntegerValue:
                    return "Integer";
                case ELDANOR.Common.ADAttributes.ADAttributeTypeName.StringValue:
                    return "String";
                case ELDANOR.Common.ADAttributes.ADAttributeTypeName.MultiValue:
                    return "Multi";
                // Any value not matched above, such as an integer cast to the enum with no named
                // member, returns an empty string instead of throwing.
                default:
                    return "";
            }
        }
    }
}
