/*
 * Maps a grid of byte cells onto room definitions, where each cell value is an index into
 * RoomDefinitions. The first two entries are the built-in Nearest and Interpolate definitions, and
 * OnCreate appends the matching definitions found in the world after them. World positions become
 * cells by dividing horizontal X and Z by TileSize. GetTilesInfos visits every tile whose center
 * lies inside a circle and yields its squared distance and definition. The editor overrides
 * convert cell bytes to names and colors and back through the same list indices, and IFastAccess
 * reads and writes the definition properties by integer token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Game;

namespace Game
{
    [Component("Scripting/Room Grid Field")]
    public class RoomGridFieldComponent : GridFieldComponent<Byte>, IFastAccess
    {
        /// <summary>
        /// Result item of GetTilesInfos: DistanceSq is the squared distance from the query position
        /// to the tile center, not the plain distance.
        /// </summary>
        public struct TileInfo
        {
            public float DistanceSq { get; set; }
            public RoomDefinitionComponent DefinitionComponent { get; set; }
        }

        protected RoomDefinitionComponent NearestDefinition { get; private set; }
        protected RoomDefinitionComponent InterpolateDefinition { get; private set; }
        protected List<RoomDefinitionComponent> RoomDefinitions { get; private set; }

        public virtual Type definitionType { get { return typeof(RoomDefinitionComponent); } }

        /// <summary>
        /// Indices 0 and 1 are fixed here for Nearest and Interpolate, so field values 0 and 1 name
        /// them and definitions found in the world start at index 2.
        /// </summary>
        public RoomGridFieldComponent() : base()
        {
            NearestDefinition = new RoomDefinitionComponent();
            NearestDefinition.Name = "Nearest";
            NearestDefinition.Color = Color.Black;

            InterpolateDefinition = new RoomDefinitionComponent();
            InterpolateDefinition.Name = "Interpolate";
            InterpolateDefinition.Color = Color.Yellow;

            RoomDefinitions = new List<RoomDefinitionComponent>();
            RoomDefinitions.Add(NearestDefinition);
            RoomDefinitions.Add(InterpolateDefinition);

            // Marks the origin cell with index 1, the Interpolate definition.
            Field[0, 0] = 1;

            TileSize = 0.5f;
        }

        public override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnCreate()
        {
            // Only components whose runtime type equals definitionType exactly are added, so
            // subclasses of it are skipped; the list is filled before base.OnCreate and
            // RefreshClasses run, so both see the complete set.
            RoomDefinitions.AddRange(World.Root.AllComponents
                                        .Where(x => x.GetType() == definitionType)
                                        .Cast<RoomDefinitionComponent>());

            base.OnCreate();

            RefreshClasses();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void Component_Changed(object sender, EventArgs e)
        {
            RefreshClasses();
        }

        private void RefreshClasses(IEnumerable<string> newClasses = null)
        {
            OnRefreshClasses();
        }

        /// <summary>
        /// Each list position becomes a selectable cell value, e.g. three definitions give the
        /// bytes 0, 1 and 2.
        /// </summary>
        override public Byte[] Editables => RoomDefinitions.Select((x, i) => (Byte)i).ToArray();
        override public string GetValueName(Byte value) { return RoomDefinitions[value].Name; }
        /// <summary>
        /// Linear search that returns the index of the first definition with the given name; with
        /// duplicate names the earlier one wins, and an unknown name falls back to 0.
        /// </summary>
        override protected Byte GetValueFromName(string name)
        {
            Byte index = 0;
            foreach (string definitionName in RoomDefinitions.Select(c => c.Name))
            {
                if (definitionName == name)
                    return index;
                index++;
            }
            return 0;
        }
        /// <summary>
        /// Cell values with no matching definition, or a missing list, are shown grey instead of
        /// throwing.
        /// </summary>
        override public Color GetValueColor(Byte value)
        {
            if (RoomDefinitions != null && value < RoomDefinitions.Count)
                return RoomDefinitions[value].Color;
            return Color.Grey;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
        }

        /// <summary>
        /// Projects onto the horizontal plane: world X and Z become the grid's two axes, and world
        /// Y is dropped.
        /// </summary>
        protected RoomDefinitionComponent GetDefinitionComponent(Vector3 position)
        {
            return GetDefinitionComponent(new Vector2(position.X, position.Z));
        }

        /// <summary>
        /// Floors rather than truncates, so negative coordinates land in the right cell: with
        /// TileSize 0.5, position (1.3, -0.2) gives cell (2, -1), whose byte then indexes
        /// RoomDefinitions.
        /// </summary>
        protected RoomDefinitionComponent GetDefinitionComponent(Vector2 position)
        {
            return RoomDefinitions[Field[(int)Math.Floor(position.X / TileSize), (int)Math.Floor(position.Y / TileSize)]];
        }

        /// <summary>
        /// Snaps the circle's bounding square outward onto the tile grid anchored at the field's
        /// minimum corner, then tests tile centers column by column. Example with TileSize 0.5,
        /// grid minimum 0, X = 1.3 and radius 0.4: begin X is 0.9 - 0.4 = 0.5 and end X is 1.7 +
        /// 0.5 - 0.2 = 2.0, so centers 0.75, 1.25 and 1.75 are tested. A tile is yielded only if
        /// its center is strictly inside the radius, and results are produced lazily.
        /// </summary>
        protected IEnumerable<TileInfo> GetTilesInfos(Vector3 position, float radius)
        {
            Single min_x = Field.Bounds.MinX * TileSize;
            Single min_y = Field.Bounds.MinY * TileSize;

            Vector2 begin = new Vector2(position.X - radius - (position.X - radius - min_x) % TileSize, position.Z - radius - (position.Z - radius - min_y) % TileSize);
            Vector2 end = new Vector2(position.X + radius + TileSize - (position.X + radius - min_x) % TileSize, position.Z + radius + TileSize - (position.Z + radius - min_y) % TileSize);

            Single radiusSq = radius * radius;

            Vector2 current = begin;
            current.X += TileSize / 2;
            while (current.X < end.X)
            {
                current.Y = begin.Y + TileSize / 2;
                while (current.Y < end.Y)
                {
                    Single d_x = position.X - current.X;
                    Single d_z = position.Z - current.Y;
                    Single dist_sq = d_x * d_x + d_z * d_z;

                    if (dist_sq < radiusSq)
                    {
                        yield return new TileInfo()
                        {
                            DistanceSq = dist_sq,
                            DefinitionComponent = GetDefinitionComponent(current)
                        };
                    }

                    current.Y += TileSize;
                }
                current.X += TileSize;
            }
        }

        #region IFastAccess

        static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Level 0 means the token belongs to this class; higher levels are passed down with the
        /// level reduced by one. Token 4 is accepted but has no effect because definitionType has
        /// no setter.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level == 0)
            {
                switch (token)
                {
                    default:
                        throw new FastAccessException(token);

                    #region Tokens
                    case 4:
                        break;
                    case 1:
                        NearestDefinition = (Game.RoomDefinitionComponent)value;
                        break;
                    case 2:
                        InterpolateDefinition = (Game.RoomDefinitionComponent)value;
                        break;
                    case 3:
                        RoomDefinitions = (System.Collections.Generic.List<Game.RoomDefinitionComponent>)value;
                        break;
                    #endregion Tokens
                }
            }
            else
            {
                SetFastValue(token, level - 1, value);
            }
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so the lazy map build and lookup run
        /// one caller at a time. A name found here gets the caller's level packed into bits 24 and
        /// up, e.g. RoomDefinitions at level 1 becomes 3 | 1 &lt;&lt; 24 = 16777219; an unknown
        /// name is passed to GridFieldComponent&lt;Byte&gt; with level + 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        static protected new int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, int>(4)
                {
                    [new FastTokenKey("[Ixtarex.Engine.dll]Game.RoomGridFieldComponent", "NearestDefinition")] = 1,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Game.RoomGridFieldComponent", "InterpolateDefinition")] = 2,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Game.RoomGridFieldComponent", "RoomDefinitions")] = 3,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Game.RoomGridFieldComponent", "definitionType")] = 4
                };
            }
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
            {
                token = GridFieldComponent<Byte>.GetFastAccessToken(fastTokenKey, level + 1);
            }
            else
            {
                token |= (level << 24);
            }
            return token;
        }

        /// <summary>
        /// Mirrors SetFastValue: tokens 1 to 4 match the map above, and any other level-0 token
        /// throws FastAccessException.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level == 0)
            {
                switch (token)
                {
                    default:
                        throw new FastAccessException(token);

                    #region Tokens
                    case 1:
                        return NearestDefinition;
                    case 2:
                        return InterpolateDefinition;
                    case 3:
                        return RoomDefinitions;
                    case 4:
                        return definitionType;
                    #endregion Tokens
                }
            }
            else
            {
                return GetFastValue(token, level - 1);
            }
        }

        #endregion IFastAccess
    }
}
