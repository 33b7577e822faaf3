/*
 * IMS metadata kinds, with Office365 as the single member at value 0.
 */
using System.ComponentModel;

namespace ELDANOR.Common.IMS
{
    public enum MetadataTypes
    {
        [Description("Office 365")]
        Office365
    }
}
