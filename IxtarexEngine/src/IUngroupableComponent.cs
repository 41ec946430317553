/*
 * Tests ComponentGroup membership and signals membership changes with the component and the group.
 */
using System;

namespace Ixtarex.Engine
{
    public interface IUngroupableComponent 
    {
        bool IsGroupMember(ComponentGroup group);

        event Action<Component, ComponentGroup> GroupMembershipChanged;
    }
}
