/*
 * Classifies an activity as coming from a Revit version earlier than 2021 when its '|'-separated
 * context has fewer parts than the minimum for its type: 3 for OpenModel, 8 for BeginSync and 4
 * for RequestStream.
 */
using System;

namespace Autodesk.C4R.PAC.Core
{
    public static class PacUtils
    {
        public static readonly string DefaultRegion = "US";
        public static readonly string FedRampRegion = "FEDRAMP";

        public static bool IsRevitVersionEarlierThan2021(ActivityInfo activityInfo)
        {
            var contextComponents = activityInfo.ActivityContext?.Split('|');
            // A null context counts as zero parts, so those three activities return true, while
            // every other activity returns false. Example: 'a|b' for OpenModel gives 2 parts,
            // below 3, so the result is true.
            var numberOfComponentsInContext = contextComponents != null ? contextComponents.Length : 0;
            switch (activityInfo.Activity)
            {
                case Activity.OpenModel:
                    if (numberOfComponentsInContext < 3)
                        return true;
                    break;
                case Activity.BeginSync:
                    if (numberOfComponentsInContext < 8)
                        return true;
                    break;
                case Activity.RequestStream:
                    if (numberOfComponentsInContext < 4)
                        return true;
                    break;
            }

            return false;
        }
    }
}
