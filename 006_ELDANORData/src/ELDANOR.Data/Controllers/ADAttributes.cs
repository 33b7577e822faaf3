using ELDANOR.Common;

namespace ELDANOR.Data.Controllers
{
    public class ADAttributes
    {
        public static string GetADAttributeTypeString(ELDANOR.Common.ADAttributes.ADAttributeTypeName ADAttributeTypeName)
        {
            switch (ADAttributeTypeName)
            {
                case ELDANOR.Common.ADAttributes.ADAttributeTypeName.Boolean:
                    return "Boolean";
                case ELDANOR.Common.ADAttributes.ADAttributeTypeName.Integer:
                    return "Integer";
                case ELDANOR.Common.ADAttributes.ADAttributeTypeName.String:
                    return "String";
                case ELDANOR.Common.ADAttributes.ADAttributeTypeName.Multi:
                    return "Multi";
                default:
                    return "";
            }
        }
    }
}
