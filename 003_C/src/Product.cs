/*
 * Product editions, ELDANOR 0 and ELDANORCloud 1, numbered implicitly.
 */
namespace ELDANOR.Common
{
    public enum Product
    {
        ELDANOR,
        ELDANORCloud
    }
}
