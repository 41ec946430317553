/*
 * Makes this object follow a role object. When a role is assigned, the role's hierarchy is walked
 * and each node is paired with a matching child of this object. On every post-update, the paired
 * local transforms are copied across, and then this object's world position and rotation are set
 * to the role's. The pairs are rebuilt whenever the role changes. The role is cleared on destroy,
 * on deactivate and when the role itself is destroyed, which also drops the Destroying
 * subscription. Activation and deactivation are announced to the world as routed events.
 */
using Ixtarex.Sequences;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    [Component("Animation/Cutscene/Actor")]
    [Scriptable]
    public class ActorComponent : Component
    {
        public class RoleChangedEventArgs : EventArgs
        {
            public readonly ActorComponent Actor;

            public RoleChangedEventArgs(ActorComponent actor)
            {
                Actor = actor;
            }
        }

        /// <summary>
        /// Raised after the new role is stored and the pairs are rebuilt, so handlers already see
        /// the updated bindings.
        /// </summary>
        public event EventHandler<RoleChangedEventArgs> RoleChangedEvent;

        private RoleComponent role;
        public RoleComponent Role
        {
            get { return role; }
            // Unsubscribing from the old role first stops a destroyed former role from clearing
            // the new one. Resetting firstUpdateMade lets AnimateAtFirstFrameOnly snap once more
            // to the new role.
            set
            {
                if (role != value)
                {
                    if (role != null)
                    {
                        role.Destroying -= OnRoleDestroyed;
                    }
                    role = value;
                    if (role != null)
                    {
                        role.Destroying += OnRoleDestroyed;
                    }
                    firstUpdateMade = false;
                    UpdateBindings();
                    var handler = RoleChangedEvent;
                    if (handler != null)
                    {
                        handler(this, new RoleChangedEventArgs(this));
                    }
                }
            }
        }

        public bool AnimateChildPosition { get; set; }
        public bool AnimateChildRotation { get; set; } = true;
        public bool AnimateChildScale { get; set; }
        /// <summary>
        /// When true, OnPostUpdate animates only once after each role assignment, because the Role
        /// setter resets firstUpdateMade.
        /// </summary>
        public bool AnimateAtFirstFrameOnly { get; set; }

        private bool firstUpdateMade;
        /// <summary>
        /// Pairs of role-side source and actor-side target, in depth-first order; null until a role
        /// is bound.
        /// </summary>
        private List<Tuple<GameObject, GameObject>> bindings;

        public override void OnPostUpdate()
        {
            // Example: with AnimateAtFirstFrameOnly true, the first post-update calls Animate,
            // which sets firstUpdateMade, so later frames skip it until the role changes.
            if (!AnimateAtFirstFrameOnly || !firstUpdateMade)
            {
                Animate();
            }
        }

        public void Animate()
        {
            if (Role == null)
            {
                return;
            }
            firstUpdateMade = true;
            // Begin and End bracket all child and root transform writes as one update.
            GameObject.BeginTransformUpdate();
            foreach (var tuple in bindings)
            {
                if (AnimateChildPosition)
                {
                    tuple.Item2.LocalPosition = tuple.Item1.LocalPosition;
                }
                if (AnimateChildRotation)
                {
                    tuple.Item2.LocalRotation = tuple.Item1.LocalRotation;
                }
                if (AnimateChildScale)
                {
                    tuple.Item2.LocalScale = tuple.Item1.LocalScale;
                }
            }
            // Only the root's world position and rotation follow the role; the root's scale is
            // left as it is.
            GameObject.WorldPosition = Role.GameObject.WorldPosition;
            GameObject.WorldRotation = Role.GameObject.WorldRotation;
            GameObject.EndTransformUpdate();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Going through the setter unsubscribes from the role's Destroying event and raises
            // RoleChangedEvent.
            Role = null;
        }

        public static readonly RoutedEvent<ActorActivatedEventArgs> ActorActivatedEvent = new RoutedEvent<ActorActivatedEventArgs>(RoutingStrategy.Direct);
        public static readonly RoutedEvent<ActorDeactivatedEventArgs> ActorDeactivatedEvent = new RoutedEvent<ActorDeactivatedEventArgs>(RoutingStrategy.Direct);

        public override void OnActivate()
        {
            base.OnActivate();
            World.RaiseEvent(ActorActivatedEvent, new ActorActivatedEventArgs(this));
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            // Releases the role, with unsubscription and RoleChangedEvent, before the deactivated
            // event is raised.
            Role = null;
            World.RaiseEvent(ActorDeactivatedEvent, new ActorDeactivatedEventArgs(this));
        }

        /// <summary>
        /// Depth-first: pairs the source with the target, then finds a matching target for each
        /// source child and recurses. Editor-only sources get no pair, but their children are still
        /// searched; unmatched children are skipped with their whole subtree.
        /// </summary>
        private void Bind(GameObject source, GameObject target)
        {
            if (bindings == null)
            {
                bindings = new List<Tuple<GameObject, GameObject>>();
            }
            if (!source.IsEditorOnly())
            {
                bindings.Add(new Tuple<GameObject, GameObject>(source, target));
            }
            foreach (var aux in source.Children)
            {
                var targetAux = FindTarget(aux, target);
                if (targetAux != null)
                {
                    Bind(aux, targetAux);
                }
            }
        }

        /// <summary>
        /// Exact name match wins. Otherwise it picks the first target child that has a child named
        /// like the source's first child. Example: source "Arm_L" with first child "Hand" matches
        /// target child "LeftArm" if that has a child "Hand". Returns null when neither check
        /// matches.
        /// </summary>
        private GameObject FindTarget(GameObject source, GameObject targetParent)
        {
            var targetObject = targetParent.GetChildByName(source.Name, false);
            if (targetObject != null)
            {
                return targetObject;
            }

            if (source.ChildrenCount > 0)
            {
                var sourceChildName = source.Children.First().Name;
                foreach (var targetChild in targetParent.Children)
                {
                    if (targetChild.Children.Select(y => y.Name).Contains(sourceChildName))
                    {
                        return targetChild;
                    }
                }
            }

            return null;
        }

        public void UpdateBindings()
        {
            // Without a role the list stays null; Animate returns early in that case, so the null
            // list is never iterated.
            bindings = null;
            if (role != null)
            {
                Bind(role.GameObject, GameObject);
            }
        }

        private void OnRoleDestroyed(Component role)
        {
            Role = null;
        }
    }

    public class ActorActivatedEventArgs : RoutedEventArgs
    {
        public readonly ActorComponent Actor;

        public ActorActivatedEventArgs(ActorComponent actor)
        {
            Actor = actor;
        }
    }

    public class ActorDeactivatedEventArgs : RoutedEventArgs
    {
        public readonly ActorComponent Actor;

        public ActorDeactivatedEventArgs(ActorComponent actor)
        {
            Actor = actor;
        }
    }
}
