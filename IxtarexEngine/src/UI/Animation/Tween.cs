/*
 * Animates public fields or properties of a target object over time, driven by the shared Ticker.
 * Start calls Play with the delay as a negative time; Play seeks and subscribes OnTick, and each
 * tick turns elapsed time into a 0-1 ratio. On first need, SetFromTo reads start and end values
 * into the from and to dictionaries keyed by target and picks one interpolator per member, routing
 * names registered with TweenPlugin to that plugin. InterpolateValues eases the ratio and calls
 * the interpolators, while OnTick handles callbacks, yoyo, loop and repeat. Kill releases
 * everything, and an invoked TweenCancellationToken calls Kill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.Engine.UI.Animation.Plugin;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Animation
{
    public class Tween
    {
        #region Events

        public delegate void CompleteDelegate(object sender);
        public event CompleteDelegate Complete;

        #endregion

        #region Constants

        private delegate void InterpolatorDelegate(FieldOrPropertyInfo targetPropertyInfo, double ratio, double linearRatio);
        public delegate double EaseDelegate(double t, double b, double c, double d);
        public delegate void DelayedDelegate(object param = null);

        #endregion

        #region Variables

        /// <summary>
        /// Duration, delay and loopPoint are compared with this ticker's elapsed milliseconds, so
        /// they share its unit.
        /// </summary>
        private Ticker ticker = Ticker.Instance;

        private object target;
        private float duration;
        private float delay;

        private object fromValues;
        private object toValues;
        
        private bool loop;
        private bool yoyo;
        private float loopPoint = 0;
        private int repeatCount;
        /// <summary>
        /// Repeat -1 means no limit; otherwise loop or yoyo stops once repeatCount reaches it.
        /// </summary>
        private int repeat = -1;
        /// <summary>
        /// When set, the next OnTick applies values even while still inside the delay, clamping the
        /// ratio to 0.
        /// </summary>
        internal bool immediateRender;

        private TweenProperties properties;

        private FieldOrPropertyInfo[] targetPropertyInfos;
        private object parameters;

        private InterpolatorDelegate[] interpolatorDelegates;

        private EaseDelegate ease;

        private Action<object> onStart;
        private object onStartParam;
        private Action<object> onComplete;
        private object onCompleteParam;

        private float startTime;
        private float endTime;
        private float pausedTime;

        private bool isRunning;
        /// <summary>
        /// Keeps the tween from being killed on completion or on a missing target, so it can be
        /// replayed.
        /// </summary>
        internal bool keepAlive = false;

        /// <summary>
        /// Guard flags that make onStart and the completion callbacks run once per pass; Seek
        /// resets them.
        /// </summary>
        internal bool firstUpdateApplied = false;
        internal bool lastUpdateApplied = false;

        private bool paused;
        private bool reversed;
        private bool yoyoReversed;

        /// <summary>
        /// Cached start and end values, keyed first by target and then by member name. Entries for
        /// a side given explicitly survive a replay; entries read from the target are dropped by
        /// ClearTargetValues.
        /// </summary>
        internal Dictionary<object, Dictionary<string, object>> from;
        internal Dictionary<object, Dictionary<string, object>> to;

        internal TweenCancellationToken cancellationToken;

        #endregion

        #region Constructor

        public Tween(object target = null, float duration = 0, TweenProperties properties = null, object param = null, TweenCancellationToken cancellationToken = null) {
            // With an already-invoked token nothing is stored, not even the token, so the tween
            // has no target and its first OnTick stops and kills it.
            if (cancellationToken != null && cancellationToken.HasBeenInvoked == true) return;
            this.target = target;
            this.duration = duration;
            this.parameters = param;

            // DefaultEase stays unless the properties supply their own ease.
            ease = DefaultEase;

            if(properties != null) SetTweenProperties(properties);

            this.cancellationToken = cancellationToken;
            if (cancellationToken != null) cancellationToken.CancellationEvent += this.CancellationToken_CancellationEvent;

            FlashEngine.Instance.OnObjectCreated(this);
        }

        #endregion

        #region Static functions

        public static Tween To(object target, float duration, TweenProperties properties, TweenCancellationToken cancellationToken = null) {
            Tween shortcut = new Tween(target, duration, properties, null, cancellationToken);
            shortcut.Start();

            return shortcut;
        }

        public static Tween To(object target, float duration, TweenProperties properties, object toValues, TweenCancellationToken cancellationToken = null) {
            Tween shortcut = new Tween(target, duration, properties, null, cancellationToken);
            shortcut.ToValues = toValues;
            shortcut.Start();

            return shortcut;
        }

        public static Tween To(object target, float duration, object vars, TweenCancellationToken cancellationToken = null) {
            return To(target, duration, new TweenProperties(vars), cancellationToken);
        }

        public static Tween To(object target, float duration, object vars, float delay, TweenCancellationToken cancellationToken = null) {
            return To(target, duration, new TweenProperties(vars, delay), cancellationToken);
        }

        public static Tween To(object target, float duration, object vars, float delay, EaseDelegate ease, TweenCancellationToken cancellationToken = null) {
            return To(target, duration, new TweenProperties(vars, delay, ease), cancellationToken);
        }

        public static Tween From(object target, float duration, TweenProperties properties, TweenCancellationToken cancellationToken = null) {
            Tween shortcut = new Tween(target, duration, properties, null, cancellationToken);

            // Without explicit from-values, the given values become the start and the end is read
            // from the target's current state, because SetFromTo falls back to the target's member
            // when toValues is null.
            if (properties.FromValues == null) {
                shortcut.FromValues = properties.ToValues;
                shortcut.ToValues = null;
            }

            shortcut.Start();

            return shortcut;
        }

        public static Tween From(object target, float duration, TweenProperties properties, object fromValues, TweenCancellationToken cancellationToken = null) {
            Tween shortcut = new Tween(target, duration, properties, null, cancellationToken);
            shortcut.FromValues = fromValues;
            shortcut.Start();

            return shortcut;
        }

        public static Tween FromTo(object target, float duration, TweenProperties properties, object fromValues, object toValues, TweenCancellationToken cancellationToken = null) {
            Tween shortcut = new Tween(target, duration, properties, null, cancellationToken);
            shortcut.FromValues = fromValues;
            shortcut.ToValues = toValues;
            shortcut.Start();

            return shortcut;
        }

        public static Tween DelayedCall(float delay, DelayedDelegate delayed, object param = null, TweenCancellationToken cancellationToken = null) {
            // The target is the delegate itself, and the values object is a bare object with no
            // public fields or properties, so nothing is interpolated. Once the delay plus the one
            // substitute unit used for a zero duration have passed, completion kills the tween
            // with complete true, and Kill invokes the delegate with param.
            Tween shortcut = new Tween(delayed, 0f, new TweenProperties(new object(), delay), param, cancellationToken);
            shortcut.Start();

            return shortcut;
        }

        /// <summary>
        /// Quadratic ease-out of p = t / d, computed as -p(p - 2). Only t and d affect the result;
        /// InterpolateValues passes 0, 1, 1, so p = 0.5 gives 0.75 and p = 1 gives 1.
        /// </summary>
        public static double DefaultEase(double t, double b, double c, double d) {
            double postFix = t /= d;
            return -1.0 * postFix * (postFix - 2.0);
        }

        #endregion

        #region Public functions

        private void SetTweenProperties(TweenProperties tweenProperties) {
            properties = tweenProperties;

            if (properties.Ease != null) ease = properties.Ease;

            FromValues = properties.FromValues;
            ToValues = properties.ToValues;
            yoyo = properties.Yoyo;
            loop = properties.Loop;
            loopPoint = properties.LoopPoint;
            repeat = properties.Repeat;
            delay = properties.Delay;
            onStart = properties.OnStart;
            onStartParam = properties.OnStartParam;
            onComplete = properties.OnComplete;
            onCompleteParam = properties.OnCompleteParam;
        }

        public void Play(float time = 0) {
            // Don't play if the TweenCancellationToken has been invoked previously
            if (cancellationToken != null && cancellationToken.HasBeenInvoked == true) return;

            this.paused = false;
            this.yoyoReversed = false;
            repeatCount = 0;
            // Seeking to a negative time puts startTime in the future, which is how the delay is
            // kept; a positive time starts part way through.
            this.Seek(time);
            // Sides taken from the target are discarded so the next tick re-reads them from its
            // current state.
            ClearTargetValues();
            // Removing before adding keeps a single subscription when Play is called again on a
            // running tween.
            ticker.Tick -= OnTick;
            ticker.Tick += OnTick;
            this.isRunning = true;

            if (immediateRender == true)
            {
                // Renders straight away so the target shows its start values before the first
                // ticker tick.
                OnTick();
            }
        }

        public void Start() {
            this.immediateRender = true;
            this.Play(delay * -1);
        }

        public void Stop() {
            pausedTime = 0;

            ticker.Tick -= OnTick;
            this.isRunning = false;
        }

        public void Pause() {
            if (isRunning == false) return;

            // Stores how far into the pass the tween is, which Resume hands back to Play as the
            // seek time.
            this.pausedTime = ticker.GetElapsedTime() - this.startTime;
            ticker.Tick -= OnTick;
            this.isRunning = false;
            this.paused = true;
        }

        public void Resume() {
            if (paused == true) {
                bool yoyoR = this.yoyoReversed;
                // Cached start and end values are kept so the tween continues from where it paused.
                Dictionary<string, object> fromT = null, toT = null;
                if (target != null) { from?.TryGetValue(target, out fromT); to?.TryGetValue(target, out toT); }
                this.Play(pausedTime);
                // Play resets yoyoReversed to false and clears cached values, so both are restored
                // here to continue the same leg with the same endpoints; repeatCount is not kept.
                this.yoyoReversed = yoyoR;
                if (target != null && fromT != null && from != null) from[target] = fromT;
                if (target != null && toT != null && to != null) to[target] = toT;
            }
        }

        public void Reverse() {
            this.reversed = !this.reversed;
        }

        public void Update() {
            OnTick();
        }

        public bool IsRunning() {
            return this.isRunning;
        }

        public void Kill(bool complete = false) {
            ticker.Tick -= OnTick;

            // Only a tween that was running or paused can be completed. With complete true,
            // missing values are filled and snapped to ratio 1, and a delayed call fires its
            // delegate.
            if (this.IsRunning() == true || this.paused == true) {
                this.isRunning = false;

                if (complete == true && target != null) {
                    SetFromTo(false, false);
                    InterpolateValues(1D);

                    if (target.GetType() == typeof(DelayedDelegate)) ((DelayedDelegate) target).DynamicInvoke(new object[] { parameters });
                }
            }
            
            // Dropping all references makes any later tick see a null target and stop.
            this.targetPropertyInfos = null;
            this.interpolatorDelegates = null;
            this.target = this.fromValues = this.toValues = this.onStartParam = this.onCompleteParam = null;
            this.from = this.to = null;
            this.onStart = this.onComplete = null;

            if (cancellationToken != null) cancellationToken.CancellationEvent -= this.CancellationToken_CancellationEvent;
        }
        #endregion

        #region Private functions

        internal void ClearTargetValues() {
            // Only sides without explicit values are removed, so they are read again from the
            // target.
            if (fromValues == null && from != null && from.ContainsKey(target)) {
                from.Remove(target);
            }

            if (toValues == null && to != null && to.ContainsKey(target)) {
                to.Remove(target);
            }
        }

        /// <summary>
        /// Rebuilds the member list and interpolators on every call. setFrom and setTo choose
        /// whether cached values are replaced, and each is forced on when the target has no entry
        /// yet.
        /// </summary>
        internal void SetFromTo(bool setFrom = true, bool setTo = true) {
            if (this.target == null)
                return;

            if (from == null || !from.ContainsKey(target)) setFrom = true;
            if (to == null || !to.ContainsKey(target)) setTo = true;

            if (from == null) from = new Dictionary<object, Dictionary<string, object>>();
            if (to == null) to = new Dictionary<object, Dictionary<string, object>>();

            if (setFrom == true) {
                Dictionary<string, object> targetDictFrom = new Dictionary<string, object>();
                from[target] = targetDictFrom;
            }

            if (setTo == true) {
                Dictionary<string, object> targetDictTo = new Dictionary<string, object>();
                to[target] = targetDictTo;
            }

            // Members come from toValues' type, or from fromValues' type when toValues is null; at
            // least one must be set.
            FieldOrPropertyInfo[] props = (toValues != null ? toValues.GetType().GetFieldsOrProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static).ToArray() : null) ??
                (fromValues != null ? fromValues.GetType().GetFieldsOrProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static).ToArray() : null);
            targetPropertyInfos = new FieldOrPropertyInfo[props.Length];
            interpolatorDelegates = new InterpolatorDelegate[props.Length];

            for (int i = 0, l = props.Length; i < l; i++) {
                FieldOrPropertyInfo srcProp = props[i];
                bool isPluginProperty = TweenPlugin.IsPluginProperty(srcProp.Name);

                FieldOrPropertyInfo targetProp;
                if (isPluginProperty == true) {
                    TweenPlugin plugin = TweenPlugin.GetPlugin(srcProp.Name);
                    targetProp = srcProp;
                    // The plugin receives the named member from each values object, or null for a
                    // side not given, and returns the boxed values its SetValue later
                    // interpolates.
                    plugin.SetFromTo(target, this, fromValues == null ? null : NorvavanReflection.Get(fromValues, srcProp.Name),
                        toValues == null ? null : NorvavanReflection.Get(toValues, srcProp.Name),
                        out object fromValue, out object toValue);
                    
                    // Existing entries are kept unless a side is forced, which is what lets
                    // Resume's restored values survive.
                    if (setFrom == true || !from[target].ContainsKey(srcProp.Name)) from[target][srcProp.Name] = fromValue;
                    if (setTo == true || !to[target].ContainsKey(srcProp.Name)) to[target][srcProp.Name] = toValue;

                } else {

                    targetProp = target.GetType().GetFieldOrProperty(srcProp.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);

                    if (setFrom == true || !from[target].ContainsKey(srcProp.Name)) {
                        if (fromValues != null) {
                            // Values are converted to the runtime type of the target's current
                            // value so the unboxing casts in the interpolators match; an int 100
                            // for a float member is stored as 100f.
                            from[target][srcProp.Name] = Convert.ChangeType(srcProp.GetValue(fromValues), targetProp.GetValue(target).GetType());
                        } else {
                            from[target][srcProp.Name] = targetProp.GetValue(target);
                        }
                    }

                    if (setTo == true || !to[target].ContainsKey(srcProp.Name)) {
                        if (toValues != null) {
                            to[target][srcProp.Name] = Convert.ChangeType(srcProp.GetValue(toValues), targetProp.GetValue(target).GetType());
                        } else {
                            to[target][srcProp.Name] = targetProp.GetValue(target);
                        }
                    }
                }

                targetPropertyInfos[i] = targetProp;
                // Plugin members use the plugin; other members get an interpolator chosen by the
                // target member's declared type: int, float or double.
                if (isPluginProperty == true) interpolatorDelegates[i] = this.PluginInterpolator;
                else if (targetProp.FieldOrPropertyType == typeof(int)) interpolatorDelegates[i] = this.IntegerInterpolator;
                else if (targetProp.FieldOrPropertyType == typeof(float)) interpolatorDelegates[i] = this.FloatInterpolator;
                else if (targetProp.FieldOrPropertyType == typeof(double)) interpolatorDelegates[i] = this.DoubleInterpolator;
            }
        }

        private void OnTick(object sender = null, EventArgs e = null) {
            if (target == null)
            {
                if (IsRunning() == true)
                {
                    Stop();
                }

                // A tween whose target is gone, for example after Kill, stops here and is killed
                // unless KeepAlive is set.
                if (!KeepAlive) Kill();

                return;
            }

            // When a Tween's duration is set to 0 it would generate NaN events every tick and throw as as starTime := this 
            // would be equal to computed time causing DivideByZero
            float duration = this.duration;
            if (duration == 0)
            {
                duration = 1F;
            }
            float time = ticker.GetElapsedTime();
            // Example: duration 500, startTime 1000 and time 1250 give 0.5; during the delay the
            // ratio is negative.
            double elapsedRatio = (time - startTime) / duration;
            double timeRatio = elapsedRatio;
            if (timeRatio < 0)
            {
                if (immediateRender == true)
                {
                    immediateRender = false;
                    timeRatio = 0;
                }
                else
                {
                    return;
                }
            }
            else if (immediateRender == true)
            {
                immediateRender = false;
            }

            // elapsedRatio stays unclamped so completion can be detected; only the value used for
            // interpolation is capped at 1.
            timeRatio = timeRatio > 1 ? 1D : timeRatio;

            if (from == null || !from.ContainsKey(target) || to == null || !to.ContainsKey(target)) SetFromTo(false, false);

            // Each flag inverts the ratio, so a reversed tween on its backward yoyo leg plays
            // forward.
            if (yoyoReversed == true) timeRatio = 1D - timeRatio;
            if (reversed == true) timeRatio = 1D - timeRatio;

            // On the backward leg the pass ends early at the loop point. With duration 1000 and
            // loopPoint 200 it finishes at elapsed 0.8, where the value sits at ratio 0.2.
            if (yoyoReversed == true && loopPoint != 0 && elapsedRatio >= 1F - loopPoint / duration) elapsedRatio = 1D;

            // Restart or kill happens on the tick after the one that applied the final values, so
            // the end state shows for at least one tick.
            if (elapsedRatio >= 1D && lastUpdateApplied == true) {
                if (yoyo == true || loop == true)
                    repeatCount++;

                if (yoyo == true) {
                    yoyoReversed = !yoyoReversed;

                    if (yoyoReversed == true) {
                        // The overshoot past endTime becomes the starting offset of the backward
                        // leg, so no time is lost.
                        this.Seek(time - endTime);
                    } else {
                        // The backward leg ended loopPoint early, so the forward leg resumes at
                        // loopPoint plus the time overshot past that point.
                        float diff = time - (endTime - loopPoint);
                        this.Seek(loopPoint + diff);
                    }
                } else if (loop == true) {
                    // Loop restarts from loopPoint plus the overshoot and re-renders immediately.
                    this.immediateRender = true;
                    this.Seek(time - endTime + loopPoint);
                } else if (keepAlive == false) this.Kill(true);
            } else {
                InterpolateValues(timeRatio);

                if (elapsedRatio >= 0D && firstUpdateApplied == false) {
                    firstUpdateApplied = true;
                    if(onStart != null) onStart.Invoke(onStartParam);
                }

                if (elapsedRatio >= 1D && lastUpdateApplied == false) {
                    lastUpdateApplied = true;
                    Complete?.Invoke(this);
                    if (onComplete != null) onComplete.Invoke(onCompleteParam);
                    // Example with loop and Repeat 2: repeatCount is 0, 1 and 2 at the three
                    // completions, so the third ends the tween. Only a delayed call is killed with
                    // complete true.
                    if ((yoyo == false && loop == false) || (repeat != -1 && repeatCount >= repeat)) {
                        if(keepAlive == false) Kill(target?.GetType()==typeof(DelayedDelegate));
                    }
                }
            }
        }

        /// <summary>
        /// Sets startTime so that time units of the pass have already elapsed; negative values mean
        /// waiting. Seeking to or before the start lets onStart fire again, and seeking to or
        /// before the end lets completion fire again.
        /// </summary>
        internal void Seek(float time) {
            float currTime = ticker.GetElapsedTime();
            this.startTime = currTime - time;
            this.endTime = this.startTime + duration;

            if (time <= 0) {
                this.firstUpdateApplied = false;
            }

            if (time <= this.duration) {
                this.lastUpdateApplied = false;
            }
        }

        private void CancellationToken_CancellationEvent(object sender, TweenCancellationEventArgs e) {
            this.Kill(e.Complete);
        }

        private void InterpolateValues(double timeRatio) {
            // The eased ratio drives the values, while the linear ratio is passed on to plugins.
            double easedTimeRatio = ease(timeRatio, 0, 1, 1);

            for (int i = 0, l = interpolatorDelegates?.Length ?? 0; i < l; i++)
                interpolatorDelegates[i].Invoke(targetPropertyInfos[i], easedTimeRatio, timeRatio);
        }

        private void PluginInterpolator(FieldOrPropertyInfo targetPropertyInfo, double ratio, double linearRatio) {
            string propertyName = targetPropertyInfo.Name;
            TweenPlugin.GetPlugin(propertyName).SetValue(target, this, from[target][propertyName], to[target][propertyName], ratio, linearRatio);
        }

        private void IntegerInterpolator(FieldOrPropertyInfo targetPropertyInfo, double ratio, double linearRatio) {
            int from = (int) this.from[target][targetPropertyInfo.Name];
            int change = (int) this.to[target][targetPropertyInfo.Name] - from;

            // The cast truncates toward zero: going from 0 to 10, ratio 0.55 gives 5.
            int value = from + (int) (change * ratio);
            targetPropertyInfo.SetValue(target, value);
        }

        private void FloatInterpolator(FieldOrPropertyInfo targetPropertyInfo, double ratio, double linearRatio) {
            float from = (float) this.from[target][targetPropertyInfo.Name];
            float change = (float) this.to[target][targetPropertyInfo.Name] - from;

            double newValue = from + change * ratio;

            targetPropertyInfo.SetValue(target, (float)newValue);
        }

        private void DoubleInterpolator(FieldOrPropertyInfo targetPropertyInfo, double ratio, double linearRatio) {
            double from = (double) this.from[target][targetPropertyInfo.Name];
            double change = (double) this.to[target][targetPropertyInfo.Name] - from;

            double newValue = from + change * ratio;
            targetPropertyInfo.SetValue(target, newValue);
        }

        #endregion

        #region Properties

        public object Target {
            get { return target; }
            // Changes are ignored once the cancellation token has fired; FromValues and ToValues
            // follow the same rule.
            set { if (cancellationToken == null || cancellationToken.HasBeenInvoked == false) target = value; }
        }

        public float Delay {
            get { return delay; }
            set { delay = value; }
        }

        public float Duration {
            get { return duration; }
            set { duration = value; }
        }

        public object FromValues {
            get { return fromValues; }
            set {
                if(cancellationToken == null || cancellationToken.HasBeenInvoked == false) {
                    fromValues = value;

                    // Dropping the cached entry makes the next tick rebuild the values from the
                    // new object.
                    if (from != null && from.ContainsKey(target)) from.Remove(target);
                }
            }
        }

        public object ToValues {
            get { return toValues; }
            set {
                if (cancellationToken == null || cancellationToken.HasBeenInvoked == false) {
                    toValues = value;

                    if (to != null && to.ContainsKey(target)) to.Remove(target);
                }
            }
        }

        public EaseDelegate Ease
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
            set {
                yoyo = value;

                // Turning yoyo off also leaves the backward leg.
                if (yoyo == false)
                    yoyoReversed = false;
            }
        }

        public float LoopPoint {
            get { return loopPoint; }
            set { loopPoint = value; }
        }

        public bool Paused {
            get { return paused; }
            set { paused = value; }
        }

        public int Repeat {
            get { return repeat; }
            set { repeat = value; }
        }

        public bool Reversed {
            get { return reversed; }
            set { reversed = value; }
        }

        public float ProgressRatio {
            // Fraction of the current pass, unclamped. Writing 0.25 to a 400-unit pass seeks to
            // 100.
            get { return (this.ticker.GetElapsedTime() - this.startTime) / (endTime - startTime); }
            set { this.Seek(value * (this.endTime - this.startTime)); }
        }

        public Action<object> OnStart {
            get { return onStart; }
            set { onStart = value; }
        }

        public object OnStartParam
        {
            get { return onStartParam; }
            set { onStartParam = value; }
        }

        public Action<object> OnComplete {
            get { return onComplete; }
            set { onComplete = value; }
        }

        public object OnCompleteParam
        {
            get { return onCompleteParam; }
            set { onCompleteParam = value; }
        }

        public bool KeepAlive {
            get { return keepAlive; }
            set { keepAlive = value; }
        }

        #endregion
    }
}
