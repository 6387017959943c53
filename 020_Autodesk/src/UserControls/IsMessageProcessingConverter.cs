namespace Autodesk.UserControls
{
    using System;
    using System.Globalization;
    using Autodesk.SmartMonkey.BinderValueConverter;
    using Autodesk.SmartMonkey.Contract.DataContracts;
    using Autodesk.SmartMonkey.DBAPI;

    /// <summary>
    /// class IsMessageProcessingConverter
    /// </summary>
    public class IsMessageProcessingConverter : ValueDontConvertbackConverter
    {
        /// <summary>
        /// convert object
        /// </summary>
        /// <param name="value">value param</param>
        /// <param name="targetType">target type param</param>
        /// <param name="parameter">parameter value param</param>
        /// <param name="culture">culture</param>
        /// <returns>convert the object</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null status, such as an unbound or cleared value, counts as not processing instead
            // of reaching the cast below.
            if (value == null)
            {
                return false;
            }

            // Both PreProcessing and Processing mean the message is still being sent. Every other
            // status yields false.
            SendOrSaveStatus status = (SendOrSaveStatus)value;
            return status == SendOrSaveStatus.Processing || status == SendOrSaveStatus.PreProcessing;
        }
    }
}
