/*
 * Bundle of tween settings that the Tween constructor copies field by field in SetTweenProperties.
 * The tween reads these settings only at construction, so later changes to this object's fields do
 * not reach an existing tween.
 */
using System;

namespace Ixtarex.Engine.UI.Animation
{
    public class TweenProperties
    {
        /// <summary>
        /// The values object whose public members name what to tween; Tween.From uses it as the
        /// start when FromValues is null.
        /// </summary>
        private object toValues;
        private object fromValues;
        /// <summary>
        /// Measured in the ticker's milliseconds. Tween.Start plays from minus this value, so the
        /// first values apply once it elapses.
        /// </summary>
        private float delay = 0;
        private bool loop;
        private bool yoyo;
        /// <summary>
        /// Offset into the pass where loop and yoyo restarts begin, in the same unit as the
        /// duration.
        /// </summary>
        private float loopPoint = 0;
        /// <summary>
        /// -1 leaves loop and yoyo unlimited.
        /// </summary>
        private int repeat = -1;

        /// <summary>
        /// Left null, the tween keeps Tween.DefaultEase.
        /// </summary>
        private Tween.EaseDelegate ease;
        
        private Action<object> onStart;
        /// <summary>
        /// Each parameter is passed to its callback: onStart when a pass first reaches ratio 0,
        /// onComplete when it reaches 1.
        /// </summary>
        private object onStartParam;
        private Action<object> onComplete;
        private object onCompleteParam;

        public TweenProperties(object toValues = null) {
            this.toValues = toValues;
        }

        public TweenProperties(object toValues, float delay) : this(toValues) {
            this.delay = delay;
        }

        public TweenProperties(object toValues, float delay, Tween.EaseDelegate ease) : this(toValues, delay) {
            this.ease = ease;
        }

        #region Properties

        public float Delay {
            get { return delay; }
            set { delay = value; }
        }

        public object FromValues {
            get { return fromValues; }
            set { fromValues = value; }
        }

        public object ToValues {
            get { return toValues; }
            set { toValues = value; }
        }

        public Tween.EaseDelegate Ease
        {
            get { return ease; }
            set { ease = value; }
        }

        public bool Loop {
            get { return loop; }
            set { loop = value; }
        }

        public bool Yoyo {
            get { return yoyo; }
            set { yoyo = value; }
        }

        public float LoopPoint {
            get { return loopPoint; }
            set { loopPoint = value; }
        }

        public int Repeat {
            get { return repeat; }
            set { repeat = value; }
        }

        public Action<object> OnStart
        {
            get { return onStart; }
            set { onStart = value; }
        }

        public object OnStartParam
        {
            get { return onStartParam; }
            set { onStartParam = value; }
        }

        public Action<object> OnComplete
        {
            get { return onComplete; }
            set { onComplete = value; }
        }

        public object OnCompleteParam
        {
            get { return onCompleteParam; }
            set { onCompleteParam = value; }
        }

        #endregion
    }
}
