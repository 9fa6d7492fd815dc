/*
 * Callback type that pairs a bool pass flag with the Unity IAP Product it refers to.
 */
namespace TELTATRA
{
    using UnityEngine.Purchasing;

    public delegate void IAPValidationCallBack(bool pass, Product product);

}
