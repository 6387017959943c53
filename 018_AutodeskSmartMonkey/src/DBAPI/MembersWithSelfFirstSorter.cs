/*
 * Orders chat members so that a membership whose host id equals its own user's id sorts ahead of
 * the others; every other pair compares equal, which leaves their relative order to the sorting
 * routine.
 */
using Autodesk.SmartMonkey.Contract;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.SmartMonkey.DBAPI
{
    public class MembersWithSelfFirstSorter : IComparer
    {
        public int Compare(object first, object second)
        {
            var membership1 = first as MembershipDecorator;
            var membership2 = second as MembershipDecorator;

            // Objects that are not a MembershipDecorator, including null, compare equal to
            // anything.
            if (membership1 == null || membership2 == null)
            {
                return 0;
            }

            if (ReferenceEquals(membership1, membership2))
            {
                return 0;
            }
            
            if (membership1.User != null && membership1.HostId == membership1.User.UserId)
            {
                return -1;
            }

            //default it going to be 0
            if (membership2.User != null && membership2.HostId == membership2.User.UserId)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
