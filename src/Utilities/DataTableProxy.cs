using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using CONTEST.Utilities;

namespace Utilities
{
    public class DataTableProxy : BindingList<object[]>, ITypedList, IDisposable
    {
        #region Data Members
        // storage for the attached WinForms control
        private Control ctrl;
        private DataView _view;
        private readonly Dictionary<string, ListChangedEventArgs> _updates;
        private readonly List<ListChangedEventArgs> _updatesList;
        private bool _isUpdating;
        private bool _isFlushing;
        private readonly object _synch = new object();

        // Optimization -- do not update changed items unless we are completely sure it is necessary. 
        // Optimization is generally switched off when Insert or Delete queries are made to the DataView
        // as that may lead to changes in the item indexes.
        private bool _optimizeUpdates = true;
        #endregion

        /// <summary>
        /// An implementation of the System.ComponentModel.BindingList class that provides binding services
        /// for this application.  It specifically mirrors, in caching mode, a DataView.
        /// </summary>
        /// <param name="v">The DataView to mirror.  There must be a table behind this view.</param>
        /// <param name="c">The WinForms control to which this will bind.</param>
        public DataTableProxy(DataView v, Control c)
        {
            // this will be the Windows.Forms control to which we will bind
            this.ctrl = c;

            // the data view that will empower the services
            _view = v;

            _updates = new Dictionary<string, ListChangedEventArgs>();
            _updatesList = new List<ListChangedEventArgs>();

            // the changes are announced once, by OnListChanged below, not again by the list itself
            RaiseListChangedEvents = false;

            // force an update of the view
            if (!string.IsNullOrEmpty(v.RowFilter))
            {
                // Reassigning the filter, made different by a trailing space, makes the DataView
                // re-evaluate it so the snapshot below sees current rows.
                v.RowFilter = _view.RowFilter + " ";
            }

            // create the "caching" elements
            foreach (DataRowView rowView in _view)
            {
                // The cache holds copies of the values; later DataRow edits reach them only
                // through ListChanged.
                this.Items.Add((object[])rowView.Row.ItemArray.Clone());
            }

            // Subscribed after the snapshot, so changes made while copying are not replayed.
            v.ListChanged += DefaultView_ListChanged;
        }

        /// <summary>
        /// A read-only property that returns the count of the number of updates
        /// currently buffered but not (yet) passed to the UI.
        /// </summary>
        public int UpdatesCount
        {
            get { lock (_updates) { return _updates.Count; } }
        }

        /// <summary>
        /// An indexer to pass thru to the internal binding list.
        /// </summary>
        /// <param name="i">The row index</param>
        /// <returns>The object[] (row)</returns>
        public object[] this[int i]
        {
            get
            {
                // An index past the end returns null instead of throwing; a negative index still
                // throws in the base list.
                return i < Count ? base[i] : null;
            }
            set
            {
                base[i] = value;
            }
        }

        /// <summary>
        /// Cause the updates buffered during a "batch update" to flow upward to the UI.
        /// </summary>
        public void Flush()
        {
            if (ctrl.InvokeRequired)
            {
                // Invoke blocks until the flush has run on the UI thread.
                ctrl.Invoke(new MethodInvoker(Flush));
            }
            else
            {
                // Skips while a batch is still open, when nothing is buffered, or when a handler
                // re-enters Flush during a replay.
                if (!IsUpdating && _updates.Count > 0 && !_isFlushing)
                {
                    lock (_updates)
                    {
                        try
                        {
                            _isFlushing = true;

                            // replay the updates
                            for (int i = 0; i < _updatesList.Count; i++)
                            {
                                // Count is re-read on each pass, so a Reset appended by
                                // UpdateCached during the replay is replayed in the same flush.
                                ListChangedEventArgs item = _updatesList[i];
                                UpdateCached(item);
                                this.OnListChanged(item);
                            }
                            _updates.Clear();
                            _updatesList.Clear();
                            // With the buffer empty, cached indexes match the view again.
                            _optimizeUpdates = true;
                        }
                        finally
                        {
                            _isFlushing = false;
                        }
                    }
                }
            }
        }
	
        /// <summary>
        /// Indicator if the view is in the middle of a "batch" update.  Used to determine when to call Flush.
        /// </summary>
        public bool IsUpdating
        {
            get { lock (_synch) { return _isUpdating; } }
            set { lock (_synch) { this._isUpdating = value; } }
        }

        /// <summary>
        /// Refetch _all_ of the data from the store.  Calling this without buffering
        /// is extramely expensive.
        /// </summary>
        private void ResetBinding()
        {
            // Buffered changes are dropped because the full reload below supersedes them.
            _updates.Clear();
            _updatesList.Clear();
            this.Items.Clear();
            for (int i = 0; i < _view.Count; i++)
            {
                DataRowView rowView = _view[i];
                if (rowView.Row.RowState != DataRowState.Deleted)
                {
                    this.Items.Add((object[])rowView.Row.ItemArray.Clone());
                }
                else
                {
                    // this should never happen, but can if the underlying change does not notify. 
                    rowView.Row.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Receive notification that the underlying view/store has updated.  This will synchronize
        /// the caches and (optionally) buffer the change.
        /// </summary>
        /// <param name="sender">the DataView</param>
        /// <param name="e">the Change that has happened</param>
        public void DefaultView_ListChanged(object sender, ListChangedEventArgs e)
        {
            // The key is the change type plus index, e.g. "ItemChanged5", so repeats of the same
            // change at the same row share one key.
            string dup = e.ListChangedType.ToString() + e.NewIndex;
            if (_isUpdating)
            {
                lock (_updates)
                {
                    if (!_updates.ContainsKey(dup))
                    {
                        if (e.ListChangedType == ListChangedType.Reset)
                        {
                            // A Reset reloads the cache at once, before it is queued, so the cache
                            // is current even while the batch is open.
                            this.ResetBinding();
                        }
                        
                        if (_optimizeUpdates)
                        {
                            if (e.ListChangedType == ListChangedType.ItemAdded || e.ListChangedType == ListChangedType.ItemDeleted)
                            {
                                _optimizeUpdates = false;
                            }
                        }
                        _updates.Add(dup, e);
                    }
                    // Every change is queued, duplicates included. _updates only tracks distinct
                    // keys for UpdatesCount and Flush.
                    _updatesList.Add(e);
                }
            }
            else
            {
                // this updates the buffer (i.e. the items the WinForms control will see)
                this.UpdateCached(e);
                // now inform the WinForms rendering code that the list is changed and it needs to update
                if (ctrl.InvokeRequired)
                {
                    ctrl.Invoke(new MethodInvoker(delegate { this.OnListChanged(e); }));
                }
                else
                {
                    this.OnListChanged(e);
                }
            }
        }

        /// <summary>
        /// Re-synchronize the cache with the underlying store.
        /// </summary>
        /// <param name="item">The Change that has happened.</param>
        private void UpdateCached(ListChangedEventArgs item)
        {
            try
            {
                if (item.ListChangedType == ListChangedType.ItemChanged)
                {
                    // note, no support for ItemMoved
                    int rowIndex = item.OldIndex;

                    // An index outside the cache means cache and view have diverged. The cache is
                    // rebuilt and a Reset is queued so the control redraws everything.
                    if (this.Count > rowIndex && rowIndex >= 0)
                    {
                        // apply the update values
                        if (_view[rowIndex].Row.RowState != DataRowState.Deleted)
                        {
                            DataRowView row = _view[rowIndex];
                            for (int k = 0; k < this[rowIndex].Length; k++)
                            {
                                // Position k in the cached array is filled from table column k, so
                                // the array length must equal the column count.
                                this[rowIndex][k] = row.Row[_view.Table.Columns[k].ColumnName];
                            }
                        }
                    }
                    else
                    {
                        // could not find a matching row in the datastore view... DISCONNECT!
                        // reset changes so the UI is aware that it no longer has valid data. 
                        ResetBinding();
                        _updatesList.Add(new ListChangedEventArgs(ListChangedType.Reset, -1));
                        return;
                    }
                }
                else if (item.ListChangedType == ListChangedType.ItemAdded)
                {
                    // An out-of-range or deleted row throws here, and the outer catch rebuilds the
                    // whole cache.
                    if (item.NewIndex < _view.Count && _view[item.NewIndex].Row.RowState != DataRowState.Deleted && _view[item.NewIndex] != null)
                    {
                        // just throw this into the cache
                        try
                        {
                            DataRowView row = _view[item.NewIndex];
                            // RaiseListChangedEvents is off, so Insert does not notify; the caller
                            // raises the event.
                            Insert(item.NewIndex, (object[])row.Row.ItemArray.Clone());
                        }
                        catch (Exception)
                        {
                            // Coming here may mean that ItemChanged was not handled. 
                            ClearItems();
                            foreach (DataRowView rowView in _view)
                            {
                                Items.Add((object[])rowView.Row.ItemArray.Clone());
                            }
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                }
                else if (item.ListChangedType == ListChangedType.ItemDeleted)
                {
                    if (_view.Count > item.NewIndex && _view[item.NewIndex].Row.RowState == DataRowState.Deleted)
                    {
                        // Accepting the deletion removes the row from the table, so it no longer
                        // sits in the view.
                        _view[item.NewIndex].Row.AcceptChanges();
                    }

                    // just remove from the "Binding List" 
                    if (this.Count > item.NewIndex)
                    {
                        this.RemoveAt(item.NewIndex);
                    }
                }

            }
            catch (Exception)
            {
                // full reset
                ClearItems();
                foreach (DataRowView rowView in _view)
                {
                    Items.Add((object[])rowView.Row.ItemArray.Clone());
                }
            }
        }

        /// <summary>
        /// Get an enumerator for this list.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<DataRow> GetEnumerator()
        {
            // Enumerates the live view rows, not the cached arrays.
            foreach (DataRowView rowView in _view)
            {
                yield return rowView.Row;
            }
        }

        // TypedList stuff -- Indicate the metadata for the collection
        #region ITypedList Members

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // Only the top-level list has properties; nested accessors get null.
            if (listAccessors == null)
            {
                PropertyDescriptor[] pdsc = new PropertyDescriptor[_view.Table.Columns.Count];
                for (int i = 0; i < _view.Table.Columns.Count; i++)
                {
                    // Pass DataTable column details into our custom property descriptor
                    pdsc[i] = new DTProxyPropertyDescriptor(_view.Table.Columns[i]);
                }
                return new PropertyDescriptorCollection(pdsc);
            }
            return null;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return _view.Table.TableName;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Release expensive client-side resources
        /// </summary>
        public void Dispose()
        {
            // release any references to rows (and columns) we've got
            Clear();
            // release the table view
            if (_view.Table != null)
                _view.ListChanged -= DefaultView_ListChanged;
            // After this the view has no table, so the proxy cannot be used again.
            _view.Table = null;
        }
        #endregion
    }
}
