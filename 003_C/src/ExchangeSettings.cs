/*
 * Exchange deployment variants for each version, with None at -1. Other values increase implicitly
 * from explicit anchors.
 */
namespace ELDANOR.Common
{
    public enum ExchangeSetting
    {
        None = -1,
        Exchange_2010 = 1,
        Exchange_2010_External_Mail,
        Exchange_2010_Private_Mail,
        Exchange_2010_Remote_Mailbox,
        Exchange_2013,
        Exchange_2013_External_Mail,
        Exchange_2013_Private_Mail,
        Exchange_2013_Remote_Mailbox,
        /// <summary>
        /// The explicit 10 leaves 9 unused after Exchange_2013_Remote_Mailbox (8), and the 2016 and
        /// 2019 members follow as 11 to 18.
        /// </summary>
        Office_365 = 10,
        Exchange_2016,
        Exchange_2016_External_Mail,
        Exchange_2016_Private_Mail,
        Exchange_2016_Remote_Mailbox,
        Exchange_2019,
        Exchange_2019_External_Mail,
        Exchange_2019_Private_Mail,
        Exchange_2019_Remote_Mailbox
    }
}
