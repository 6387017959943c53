/*
 * Converts a bound value to a boolean. The result is true only for a ProjectDataBindingDecorator
 * whose ProjectId is non-empty. Anything else gives false: null, another type, or an exception
 * while the id is read, which is also logged.
 */
using System;
using System.Globalization;
using Autodesk.SmartMonkey.Utility;
using System.Windows;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.BinderValueConverter;

namespace Autodesk.UserControls
{
    public class ProjectToVisibility : ValueDontConvertbackConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                ProjectDataBindingDecorator projectDecorator = value as ProjectDataBindingDecorator;
                // A null value fails the as-cast and takes this branch as well.
                if (projectDecorator == null ||
                    string.IsNullOrEmpty(projectDecorator.ProjectId))
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                LogUtilities.LogWarn(this, e.ToString(), e);
                return false;
            }
        }
    }
}
