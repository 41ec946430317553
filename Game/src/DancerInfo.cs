using Ixtarex.Engine;
using Ixtarex.Engine.Utils;

namespace Game
{
    public class DancerInfo
    {
        public string Id { get; set; }        
		public DancerData Specs { get; set; }

        /// <summary>
        /// Stats before player upgrades. DancerStats containing the difference between 
        /// the normal clone's stats and the current clone's stats with ALL the player upgrades taken 
        /// into account is stored in 'Stats'
        /// </summary>
        public DancerStats BaseStats { get; set; }
        /// <summary>
        /// Stats after player upgrades. DancerStats containing the difference between the normal clone's stats 
        /// and the current clone's stats with the player upgrades taken into account.
        /// Basically the stats that represents the difference between the player's initial clone, the "vanilla" one,
        /// and the current one with the player's upgrades.
        /// </summary>
        public DancerStats Stats { get; set; }

        public int Level { get; set; } = 1;
        public bool Locked { get; set; } = true;

        public DancerInfo( string id )
        {
            Id = id;
        }

        /// <summary>
        /// Copies only Id, Locked and Level from the saved profile. Specs, BaseStats and Stats stay
        /// null until set elsewhere.
        /// </summary>
        public DancerInfo( DancerProfileData profileData )
        {
            Id = profileData.Id;
            Locked = profileData.Locked;
            Level = profileData.Level;
        }
    }
}
