// Stand-in for Unity IAP (UnityEngine.Purchasing): the store offers the products asked for and answers every purchase as failed (unpaid).
namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }
}
