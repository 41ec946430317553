using System;
using System.Linq;
using Ixtarex.Engine;

namespace Game
{
    /// <summary>
    /// A global pseudo-random number generator.
    /// </summary>
    public class GameRandom
    {
        /// <summary>
        /// Gets a global GameRandom.
        /// </summary>
        public static readonly GameRandom NonDeterministic = new GameRandom();

        /// <summary>
        /// Gets a Float in range of [0, 1)
        /// </summary>
        public Single NextFloat => (Single)random.NextDouble();

        /// <summary>
        /// System.Random is not thread-safe, so concurrent calls on NonDeterministic can corrupt
        /// its state.
        /// </summary>
        readonly Random random;

        public GameRandom()
        {
            this.random = new Random();
        }

        public GameRandom( Int32 seed )
        {
            this.random = new Random( seed );
        }

        /// <summary>
        /// max is exclusive. min greater than max throws.
        /// </summary>
        public Int32 Next( Int32 min, Int32 max )
        {
            return this.random.Next( min, max );
        }
        public Int32 Next()
        {
            return this.random.Next();
        }
		
		public UInt32 NextUInt()
		{
			// Next() never sets the top bit, so a random bool fills it. This covers the full
			// UInt32 range.
			return (UInt32)(this.random.Next() | (NextBool ? int.MinValue : 0));
		}

        /// <summary>
        /// Gets a random number in the range [min, max).
        /// </summary>
        public Single NextFloatInRange( Single min, Single max )
        {
            // Example: min 2 and max 6 with NextFloat 0.5 gives 4. The float cast can round up to
            // max.
            return min + this.NextFloat * (max - min);
        }

        /// <summary>
        /// Return a Gaussian float between -1 and 1.
        /// </summary>
        public Single NextGaussianFloat => (Single)( ( this.random.NextDouble() + this.random.NextDouble() + this.random.NextDouble() ) * 2 / 3 - 1 );

        /// <summary>
        /// Returns a float in [0, 1) whose values are concentrated around 0.5.
        /// This implementation removes the chances of high variations from the expected average.
        /// </summary>
        public Single NextGaussian01 => (Single)( ( this.random.NextDouble() + this.random.NextDouble() + this.random.NextDouble() ) / 3 );

        /// <summary>
        /// Gets a Vector3 with components in [-1, 1].
        /// </summary>
        public Vector3 NextUnitVector3 => Quaternion.FromYawPitch(
            Angle.FromDegrees(this.NextFloatInRange(-90.0f, 90.0f)),
            Angle.FromDegrees(this.NextFloatInRange(-180.0f, 180.0f))) * Vector3.Front;

        /// <summary>
        /// Gets a Vector2 with components in [-1, 1].
        /// </summary>
        public Vector2 NextUnitVector2
        {
            get
            {
                var angle = Angle.FromDegrees(this.NextFloatInRange(-180.0f, 180.0f));
                // Sin and Cos of the same angle give a point on the unit circle.
                return new Vector2(GameMath.Sin(angle), GameMath.Cos(angle));
            }
        }

        /// <summary>
        /// Returns a random boolean value.
        /// </summary>
        public Boolean NextBool => (this.random.Next() & 1) == 1;

        /// <summary>
        /// Returns -1 or +1 at random.
        /// </summary>
        public Int32 NextSign => this.NextBool ? -1 : 1;
        }
}
