/*
 * Callback type in TELTATRA that passes a single integer rank to its handler.
 */
namespace TELTATRA
{
    public delegate void RankCallBack(int rank);
}
