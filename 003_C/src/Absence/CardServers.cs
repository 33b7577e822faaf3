/*
 * Card server choices, numbered from 1, each with a Description display label.
 */
using System.ComponentModel;

namespace ELDANOR.Common.Absence
{
    public enum CardServers
    {
        [Description("Buanco")]
        Buanco = 1,
        [Description("inLogic")]
        inLogic = 2,
        [Description("inLogic QR")]
        inLogicQR = 3
    }
}
