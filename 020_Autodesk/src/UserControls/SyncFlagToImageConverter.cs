/*
 * Maps an activity's sync state to a status icon loaded from a relative resource path, with one
 * image each for failed, completed and canceled. Null input and any other state return
 * Binding.DoNothing, so the target keeps its current value.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Globalization;
using SmartMonkey.Common;
using Autodesk.SmartMonkey.BinderValueConverter;
using System.Windows;

namespace Autodesk.UserControls
{
    public class SyncFlagToImageConverter : ValueDontConvertbackConverter
    {
        public override object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            ActivityComplementState syncFlag = (ActivityComplementState)value;

            // A new BitmapImage is created on every call.
            if (syncFlag == ActivityComplementState.Failed)
                return new BitmapImage(new Uri("../Resources/sync_fail.png", UriKind.Relative));
            else if (syncFlag == ActivityComplementState.Completed)
                return new BitmapImage(new Uri("../Resources/sync_complete.png", UriKind.Relative));
            else if (syncFlag == ActivityComplementState.Canceled)
                return new BitmapImage(new Uri("../Resources/sync_cancle.png", UriKind.Relative));


            // Reached for states such as processing, which leaves whatever image the target
            // already shows.
            return Binding.DoNothing;
        }
    }
}
