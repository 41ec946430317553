/*
 * Shows a rating sprite for one beat action result, animates it in and then out, and then detaches
 * the control from its parent. ShowResult hides all four sprites, picks one for PERFECT, GREAT or
 * GOOD, and starts an elastic grow-in tween. That tween's completion starts a shrink-and-drop
 * tween, whose completion removes the control. ResultSprite carries the chosen sprite through this
 * chain, so both callbacks animate whichever sprite ShowResult picked.
 */
using CSToUIGlueCore;
using Game.Gameplay;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Core;
using UserInterface.Events;

namespace UserInterface.Controls.Overlays.HUD
{
    [UIAsset("./Menus/Templates/Controls/Overlays/HUD/BeatActionResult.ui")]
    public class BeatActionResult : Control
    {
        ImageSprite ResultPerfectSprite;
        ImageSprite ResultGreatSprite;
        ImageSprite ResultGoodSprite;
        ImageSprite ResultMissSprite;
        public Sprite ResultSprite
        {
            get; set;
        }

        public BeatActionResult()
        {
        }

        public bool ShowResult(Game.Gameplay.BeatActionResult.ResultType result)
        {
            ResultPerfectSprite.Visible = false;
            ResultGreatSprite.Visible = false;
            ResultGoodSprite.Visible = false;
            ResultMissSprite.Visible = false;

            // Cleared first so that MISS, or any value without a case, leaves it null. The method
            // then starts no tween, returns false and never removes the control.
            ResultSprite = null;
            switch (result)
            {
                case Game.Gameplay.BeatActionResult.ResultType.PERFECT:
                    ResultSprite = ResultPerfectSprite;
                    break;
                case Game.Gameplay.BeatActionResult.ResultType.GREAT:
                    ResultSprite = ResultGreatSprite;
                    break;
                case Game.Gameplay.BeatActionResult.ResultType.GOOD:
                    ResultSprite = ResultGoodSprite;
                    break;
            }

            if (ResultSprite != null)
            {
                ResultSprite.Visible = true;
                // The sprite starts with zero width, a tenth of its height and opacity, and an
                // offset of X 20 and Y 10. Over 500 it springs to full size at its own origin,
                // then OnShowComplete continues the chain.
                Tween.FromTo(ResultSprite, 500, new TweenProperties
                {
                    Ease = Easing.Elastic.EaseOut,
                    OnComplete = OnShowComplete
                },
                new
                {
                    ScaleX = 0f,
                    ScaleY = 0.1f,
                    Alpha = 0.1f,
                    Y = 10,
                    X = 20
                },
                new
                {
                    ScaleX = 1f,
                    ScaleY = 1f,
                    Alpha = 1f,
                    Y = 0,
                    X = 0
                },
                null
                );
            }

            return ResultSprite != null;
        }

        void OnShowComplete(object obj)
        {
            // Runs from wherever the grow-in ended. Over 300 it shrinks and fades the sprite and
            // drops it to Y 100; X is not listed, so it keeps its value.
            Tween.To(ResultSprite, 300, new TweenProperties
            {
                Ease = Easing.Quartic.EaseIn,
                OnComplete = OnHideComplete
            },
            new
            {
                ScaleX = 0f,
                ScaleY = 0.1f,
                Alpha = 0.1f,
                Y = 100
            },
            null);
        }

        void OnHideComplete(object obj)
        {
            // The last step of the chain: the control removes itself, and the null check skips
            // this if it already has no parent.
            Parent?.RemoveChild(this);
        }

        private void InitializeEvents()
        {
        }
    }
}
