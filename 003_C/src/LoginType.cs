/*
 * Login methods: AD 0, AzureAD 1 or Scrive 2, explicitly numbered.
 */
namespace ELDANOR.Common
{
    public enum LoginType
    {
        AD = 0,
        AzureAD = 1,
        Scrive = 2
    }
}
