using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Data.List;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UserInterface.Controls.Lists
{
    [UIAsset("./Menus/Templates/Controls/Lists/ChestsList.ui")]
    [UIDesigner]
    public class ChestsList : ListView, IFastAccess
    {
        UserInterface.Controls.Buttons.ChestButton DefaultItemSprite;
        /// <summary>
        /// Maps the one field this class exposes to its token; it is filled lazily on the first
        /// call to ResolveChestsListFastToken.
        /// </summary>
        static Dictionary<FastTokenKey, Int32> __FastAccessMap;

        public ChestsList() : this(null)
        { }

        public ChestsList(Type itemType) : base(itemType)
        {
            // The data source is set when the list reaches the stage, not when it is constructed.
            AddedToStage  += OnAddedToStage;
            RemovedFromStage  += OnRemovedFromStage;

        }
        void OnAddedToStage(object sender, EventArgs e)
        {
            // A new ChestDataList is assigned each time the list is added to the stage, replacing
            // any earlier source.
            DataSource  = new ChestDataList();
        }

        void OnRemovedFromStage(object sender, EventArgs e)
        {
          

        }

        void InitializeEvents()
        {

        }

        void IFastAccess.SetFastValue(Int32 token, Int32 level, Object value)
        {
            // Level 0 means the token is resolved by this class; any higher level is passed to the
            // base with the level reduced by one.
            if (level == 0)
            {
                switch (token)
                {
                    case 0x0001: DefaultItemSprite = (UserInterface.Controls.Buttons.ChestButton)value; return;


                    // Any other token at level 0 raises FastAccessException.
                    default: throw new FastAccessException(token);
                }
            }

            base.WriteFastValue(token, level - 1, value);
        }
        Object IFastAccess.GetFastValue(Int32 token, Int32 level)
        {
            if (level == 0)
            {
                switch (token)
                {
                    case 0x0001: return DefaultItemSprite;


                    default: throw new FastAccessException(token);
                }
            }

            return base.ReadFastValue(token, level - 1);
        }

        /// <summary>
        /// A synchronized static method locks on the type, so threads that race here build the map
        /// only once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static new Int32 ResolveChestsListFastToken(FastTokenKey fastTokenKey, Int32 level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, Int32>(1)
            {
                [new FastTokenKey("[UserInterface.dll]UserInterface.Controls.Lists.ChestsList", "DefaultItemSprite")] = 0x0001,
            };

            Int32 token;

            // Unknown keys go to ListView with level plus one; a known key gets the level in its
            // top byte, so level 2 gives 0x02000001.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = ListView.ResolveFastToken(fastTokenKey, level + 1);
            else token |= level << 24;

            return token;
        }

    }
}
