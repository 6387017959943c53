/*
 * Two comparers for sorting project memberships: one orders by GetUserName ascending, the other
 * negates the online-status comparison so that higher status values come first.
 */
using System;
using System.Collections.Generic;

using Autodesk.SmartMonkey.DBAPI;

namespace Autodesk.SmartMonkey.ViewModels
{
    internal class MemberComparerByUserName : IComparer<MembershipDecorator>
    {
        public int Compare(MembershipDecorator x, MembershipDecorator y)
        {
            return x.GetUserName().CompareTo(y.GetUserName());
        }
    }

    internal class MemberComparerByOnlineStatus : IComparer<MembershipDecorator>
    {
        public int Compare(MembershipDecorator x, MembershipDecorator y)
        {
            return -x.GetOnlineStatus().CompareTo(y.GetOnlineStatus());
        }
    }
}
