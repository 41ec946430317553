using System;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Represents the an object that has a collision matrix for the different collision layers in the engine.
    /// </summary>
    public class CollisionMatrix
    {
        /// <summary>
        /// The collision matrx itself.
        /// </summary>
        [TemplateIgnore(false)]
        public int[] Data = new int[16];
        /// <summary>
        /// Invoked when one of the data in the matrix has changed.
        /// </summary>
        public event Action Changed;
        /// <summary>
        ///  Allows to get or set a collision mask (32 bit) indicating all the collision layers that this <see cref="CollisionLayer"/> will interact with.
        /// </summary>
        public CollisionMask this[CollisionLayer index]
        {
            // A layer outside 0 to 15 throws IndexOutOfRangeException.
            get => (CollisionMask)Data[(int)index];
            set
            {
                // Each of the 16 layers goes through the pair setter so the partner row is updated
                // too; Changed fires 16 times, and mask bits above 15 are ignored.
                for (int i = 0; i < 16; i++)
                {
                    this[index, (CollisionLayer)i] = ((int)value & 1 << i) != 0;
                }
            }
        }

        /// <summary>
        /// Defines if the two collision layers may interact with one another.
        /// </summary>
        public bool this[CollisionLayer indexA, CollisionLayer indexB]
        {
            get
            {
                return (Data[(int)indexA] & (1 << (int)indexB)) != 0;
            }
            set
            {
                if (value == true)
                {
                    // Both rows are written so the table stays symmetric; when both layers are the
                    // same, one bit is simply set twice.
                    Data[(int)indexA] |= (1 << (int)indexB);
                    Data[(int)indexB] |= (1 << (int)indexA);
                }
                else
                {
                    Data[(int)indexA] &= ~(1 << (int)indexB);
                    Data[(int)indexB] &= ~(1 << (int)indexA);
                }
                Changed?.Invoke();
            }
        }
    }
}
