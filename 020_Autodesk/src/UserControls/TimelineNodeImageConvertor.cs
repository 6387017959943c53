/*
 * Selects the timeline node icon from three bound values in fixed order: a decorator, the sync
 * state and the account availability. Social-network decorators get the social icon. Project
 * decorators get a processing icon while the activity is processing and the account is available,
 * and the plain project icon otherwise. A null or other decorator returns Binding.DoNothing.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Globalization;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.BinderValueConverter;
using System.Windows;
using Autodesk.SmartMonkey.DBAPI;
using SmartMonkey.Common;

namespace Autodesk.UserControls
{
    public class TimelineNodeImageConvertor : MultiValueDontConvertbackConverter
    {

        public override object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            UDADataBindingDecorator decorator = values[0] as UDADataBindingDecorator;
            // Both casts run before the decorator null check, so the second and third values must
            // be present and correctly typed even when the first is not a decorator.
            ActivityComplementState syncFlag = (ActivityComplementState)values[1];
            AvailabilityStatus accountStatus = (AvailabilityStatus)values[2];

            if (null == decorator)
                return Binding.DoNothing;

            if (decorator is UDASocialNetworkDataBindingDecorator)
                return new BitmapImage(new Uri("../Resources/timeline-node-social.png", UriKind.Relative));
            else if (decorator is UDAProjectDataBindingDecorator)
            {
                // Same processing-and-available test as ActivityBackgroundConvertor, which keeps
                // the icon and the row highlight in step.
                if (syncFlag == ActivityComplementState.Processing && accountStatus == AvailabilityStatus.Available)
                    return new BitmapImage(new Uri("../Resources/timeline-node-project-processing.png", UriKind.Relative));
                else
                    return new BitmapImage(new Uri("../Resources/timeline-node-project.png", UriKind.Relative));
            }

            return Binding.DoNothing;
        }
    }
}
