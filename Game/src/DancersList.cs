/*
 * UI list source over the dancers of one player profile. It holds the profile and the characters
 * component, rebuilds the list through CharactersComponent.GetDancersList on each access, and
 * answers Count and ElementAt from that list.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.Commands;
using Ixtarex.Engine.Components;
using Ixtarex.Engine.Data;
using Ixtarex.Engine.Sequences;
using Ixtarex.Engine.Templates;
using Ixtarex.Engine.TableLoader;
using Ixtarex.Engine.UI.Data.List;
using Game;
using Game.Localization;
using Game.Player;
using Game.UI;
using Newtonsoft.Json;
using Ixtarex.OnlinePlatform;
using RSG;
using System;
using System.Collections.Generic;
using System.Linq;
using static Game.DancerStats;

namespace Game
{
    public class DancersList : IDataListSource< DancerInfo >, IDataListSource
    {   
        private Game.Player.PlayerProfileComponent profile = null;
        private CharactersComponent characters = null;

        public DancersList( Game.Player.PlayerProfileComponent profile, CharactersComponent characters )
        {
            this.profile = profile;
            this.characters = characters;
        }

        /// <summary>
        /// Null when either the profile or the characters component is null. Each read calls
        /// GetDancersList again rather than caching the list.
        /// </summary>
        public List<DancerInfo> Dancers => profile!=null ? characters?.GetDancersList( profile ) : null;

        /// <summary>
        /// Gives 0 instead of throwing when no list is available.
        /// </summary>
        public int Count => Dancers?.Count ?? 0;

        public event System.EventHandler<Ixtarex.Engine.UI.Data.List.ListDataEventArgs> DataAdded;
        
        public event System.EventHandler<Ixtarex.Engine.UI.Data.List.ListDataEventArgs> DataRemoved;

        public DancerInfo ElementAt( int index )
        {
            // Throws ArgumentNullException when Dancers is null, where Count gives 0, and
            // ArgumentOutOfRangeException for an index outside the list.
            return Dancers.ElementAt(index);
        }

        object IDataListSource.ElementAt( int index )
        {
            return this.ElementAt( index );
        }
    }
}
