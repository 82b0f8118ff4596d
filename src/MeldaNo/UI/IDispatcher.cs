/*
 * Abstracts running an action on an owning thread and checking thread access.
 */
using System;

namespace MeldaNo.UI
{
    public interface IDispatcher
    {
        void Invoke(Action action);
        bool CheckAccess();
    }

}
