/*
 * Dancer table that also serves as a UI list source, answering Count and index access by
 * enumerating its rows.
 */
using System;
using System.Linq;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Engine.UI.Data.List;

namespace Game
{
    public class DancersDataCollection : GenericTable< string, DancerData >, IDataListSource< DancerData >, IDataListSource
    {
        public int Count => Enumerable.Count<DancerData>( this );

        public event System.EventHandler<ListDataEventArgs> DataAdded;

        public event System.EventHandler<ListDataEventArgs> DataRemoved;

        public DancerData ElementAt( int index )
        {
            // Builds a full array on each call, so the index follows the table's enumeration
            // order, and an out-of-range index throws IndexOutOfRangeException.
            return Enumerable.ToArray<DancerData>( this )[index];
        }

        object IDataListSource.ElementAt( int index )
        {
            return this.ElementAt( index );
        }
    }
}
