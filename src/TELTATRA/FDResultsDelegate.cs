/*
 * Declares a callback type in TELTATRA that hands one FriendsData instance to its handler.
 */
namespace TELTATRA
{
    public delegate void FDResultsDelegate(FriendsData fd);
}
