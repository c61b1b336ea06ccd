// Stand-in for Unity IAP (UnityEngine.Purchasing): the store offers the products asked for and answers every purchase as failed (unpaid).
using System;

namespace UnityEngine.Purchasing
{
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }
}
