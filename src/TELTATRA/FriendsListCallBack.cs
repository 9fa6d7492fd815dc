/*
 * Callback type in TELTATRA that hands its handler a List of PlayerData entries.
 */
namespace TELTATRA
{
    using System.Collections.Generic;

    public delegate void FriendsListCallBack(List<PlayerData> list);

}
