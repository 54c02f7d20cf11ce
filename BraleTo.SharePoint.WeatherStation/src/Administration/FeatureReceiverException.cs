/*
 * Declares an exception type that only forwards to the base Exception constructors and adds no
 * state, giving callers a distinct type to throw and catch.
 */
using System;
using System.Runtime.Serialization;

namespace BraleTo.SharePoint.WeatherStation.Administration
{
    [Serializable]
    public class FeatureReceiverException : Exception
    {
        public FeatureReceiverException() : base()
        {
        }
        
        public FeatureReceiverException(string message) : base(message)
        {
        }

        public FeatureReceiverException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which the Serializable attribute relies on.
        /// </summary>
        protected FeatureReceiverException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
