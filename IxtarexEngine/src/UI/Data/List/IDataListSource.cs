/*
 * A read-only indexed data source for lists, with a count and notifications for added and removed
 * data.
 */
using System;

namespace Ixtarex.Engine.UI.Data.List
{
    public interface IDataListSource
    {
        event EventHandler<ListDataEventArgs> DataAdded;
        event EventHandler<ListDataEventArgs> DataRemoved;
        object ElementAt(int index);
        int Count { get; }
    }
}
