namespace BraleTo.SharePoint.WeatherStation.LanguagePacks.nlNL.Administration
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// This is the implementation of the exception raised when installation and feature receiver error occurs.
    /// </summary>
    [Serializable]
    public class FeatureReceiverException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureReceiverException"/> class.
        /// </summary>
        public FeatureReceiverException()
        {
        }

        /// <summary>
        /// This is the constructor which takes a message.
        /// </summary>
        /// <param name="message">The message for the Exception.</param>
        public FeatureReceiverException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// This is the constructor taking a message and an inner exception information object to be added to the exception object.
        /// </summary>
        /// <param name="message">FeatureReceiverException specific message.</param>
        /// <param name="innerException">Inner exception object.</param>
        public FeatureReceiverException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// This is the implementation of standard exception serialization object instantiation.
        /// </summary>
        /// <param name="info">Protected member holds a serialized object.</param>
        /// <param name="context">Holds contextual data about the serialized exceptions origin and destination.</param>
        protected FeatureReceiverException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
