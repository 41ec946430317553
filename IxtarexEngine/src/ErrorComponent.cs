/*
 * Holds an error's message, details, optional exception and attached data for display, and clears
 * CanSave so it is not saved. A missing message or details falls back to the exception's message
 * or full string.
 */
using Ixtarex.Util;
using System;

namespace Ixtarex.Engine
{
    [Component("Error", true)]
    [Ixtarex.Templates.TemplateIgnore(true)]
    public class ErrorComponent : Component
    {
        /// <summary>
        /// With neither a message nor an exception, Message stays null, and Details is null unless
        /// given.
        /// </summary>
        public ErrorComponent(Exception exception, string message = null, string details = null, object data = null)
        {
            SetFlag(FlagsType.CanSave, false);
            Exception = exception;
            Message = message ?? Exception?.Message;
            Details = details ?? Exception?.ToString();
            Data = data;
        }

        /// <summary>
        /// Passes a null exception, so ExceptionString and Exception stay null.
        /// </summary>
        public ErrorComponent(string message, string details = null, object data = null) : this(null, message, details, data)
        {
        }

        [InfoText]
        public string Message { get; private set; }
        [InfoText]
        public string Details { get; private set; }
        [System.ComponentModel.Browsable(false)]
        public object Data { get; private set; }

        [InfoText]
        public string ExceptionString { get { return Exception?.ToString(); } }
        [System.ComponentModel.Browsable(false)]
        public Exception Exception { get; private set; }
    }
}
