/*
 * Pairs an in-app purchase product with the validation callback to run for it.
 */
using UnityEngine.Purchasing;
using UnityEngine;

namespace TELTATRA
{
	public class IAPCallData
	{
		public IAPValidationCallBack iapCallB;
		public Product iapProduct;
		
		public IAPCallData (IAPValidationCallBack cb, Product p)
		{
			iapProduct=p;
			iapCallB = cb;
		}
	}
}
