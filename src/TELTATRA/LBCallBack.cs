/*
 * Callback type that delivers a PlayerData list together with a separate integer total.
 */
namespace TELTATRA
{
    using System.Collections.Generic;

    public delegate void LBCallBack(List<PlayerData> list, int total);
}
