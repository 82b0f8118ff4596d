/*
 * Wraps a WinForms ListBox behind IListBoxAdapter so TLogger can add, trim, scroll and save
 * entries without holding the control itself. Each member forwards straight to the list box or its
 * Items collection. Nothing here marshals calls, so callers must check InvokeRequired and go
 * through Invoke themselves.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace MeldaNo.UI
{
    public class ListBoxAdapter : IListBoxAdapter
    {
        private readonly ListBox _listBox;

        public ListBoxAdapter(ListBox listBox)
        {
            _listBox = listBox;
        }

        public void Clear() => _listBox.Items.Clear();
        public void Add(object item) => _listBox.Items.Add(item);
        /// <summary>
        /// Cast and ToArray copy the sequence into the object array that Items.AddRange takes; a
        /// null sequence throws from Cast.
        /// </summary>
        public void AddRange(IEnumerable items) => _listBox.Items.AddRange(items.Cast<object>().ToArray());

        public int Count => _listBox.Items.Count;

        public bool IsDisposed => _listBox.IsDisposed;
        public bool InvokeRequired => _listBox.InvokeRequired;
        public void Invoke(Action action) => _listBox.Invoke(action);

        /// <summary>
        /// AddItem and ItemCount repeat Add and Count, so both sets of interface names share one
        /// implementation.
        /// </summary>
        public void AddItem(object item) => Add(item);
        public int ItemCount => Count;
        public void RemoveAt(int index) => _listBox.Items.RemoveAt(index);
        public void SetTopIndex(int index) => _listBox.TopIndex = index;

        public void Save(string filePath)
        {
            // Writes one line per item using ToString and replaces any existing file. It reads
            // Items, so it must run on the list box's thread; the example reaches it through
            // form.Invoke.
            File.WriteAllLines(filePath, _listBox.Items.Cast<object>().Select(item => item.ToString()));
        }
    }
}
