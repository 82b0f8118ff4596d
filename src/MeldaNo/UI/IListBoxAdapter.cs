/*
 * Abstracts a list box so the logger can add, trim and scroll rows and marshal calls to the
 * control's thread without depending on a UI framework type.
 */
using System;
using System.Collections;

namespace MeldaNo.UI
{
    public interface IListBoxAdapter
    {
        void Clear();
        void Add(object item);
        void AddRange(IEnumerable items);

        int Count { get; }

        bool IsDisposed { get; }
        bool InvokeRequired { get; }
        void Invoke(Action action);

        void AddItem(object item);
        int ItemCount { get; }
        void RemoveAt(int index);
        void SetTopIndex(int index);

    }
}
